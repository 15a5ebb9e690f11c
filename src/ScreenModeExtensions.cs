/// <summary>Extensions for <see cref="ScreenMode"/>.</summary>
public static class ScreenModeExtensions
{
    /// <summary>
    /// True only for ScreenMode.Windowed; any other value of the enum gives false.
    /// </summary>
    public static bool IsWindowed(this ScreenMode mode)
    {
        return mode == ScreenMode.Windowed;
    }

    /// <summary>
    /// Likewise true only for ScreenMode.FullScreen.
    /// </summary>
    public static bool IsFullScreen(this ScreenMode mode)
    {
        return mode == ScreenMode.FullScreen;
    }
}
