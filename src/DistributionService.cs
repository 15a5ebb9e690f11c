/// <summary>
/// Distribution stores; None is zero, so a default-initialized value reads None.
/// </summary>
public enum DistributionService { None, AppStore, GooglePlay, AmazonAppstore }
