/// <summary>
/// Regression relief kinds; None is zero, followed by Mercy and Reprieve.
/// </summary>
public enum RegressionRelief { None, Mercy, Reprieve }
