/// <summary>
/// Sources of regression (e.g., failure, forfeit, etc).
/// </summary>
public enum RegressionSource {
	/// <summary>
	/// ObstacleFailure is zero and therefore the default when unset.
	/// </summary>
	ObstacleFailure,
	PlayBoundary,
	IncorrectAnswer
};
