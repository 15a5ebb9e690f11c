/// <summary>
/// Drop curves valued None=0, Linear=1, Quadratic=2; default is None.
/// </summary>
public enum Drop { None, Linear, Quadratic }
