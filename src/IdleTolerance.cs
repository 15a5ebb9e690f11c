/// <summary>
/// Two idle tolerance levels: Default is zero and Low is one.
/// </summary>
public enum IdleTolerance {
  Default,
  Low
};
