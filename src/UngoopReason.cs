/// <summary>
/// Reasons goop ends; DurationExpired is zero and therefore the default.
/// </summary>
public enum UngoopReason { DurationExpired, CleansingAgentFailed, CleansingAgentSucceeded }
