/// <summary>
/// Two deployment targets; Development is zero, so it is the default value.
/// </summary>
public enum DeploymentEnvironment { Development, Production }
