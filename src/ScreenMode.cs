/// <summary>
/// Screen modes; Windowed is zero and therefore the default value.
/// </summary>
public enum ScreenMode {
  Windowed,
  FullScreen
}
