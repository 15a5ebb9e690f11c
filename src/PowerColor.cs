/// <summary>
/// Byte-backed power colors: None=0, then Blue=1 through Yellow=4.
/// </summary>
public enum PowerColor : byte {
	None,
	Blue,
	Red,
	Green,
	Yellow
}
