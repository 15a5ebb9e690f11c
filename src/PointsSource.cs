/// <summary>
/// Byte-backed points sources valued Unknown=0 through FinishLine=3, default Unknown.
/// </summary>
public enum PointsSource : byte {
	Unknown,
	Terminal,
	CleansingAgent,
	FinishLine
}
