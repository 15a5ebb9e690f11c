using UnityEngine;

/// <summary>
/// Defines a scheme for controlling the player.
/// </summary>
public interface IControlScheme {
  /// <summary>
  /// Gets or sets a value indicating whether or not control of the player is locked.
  /// </summary>
  /// <value><c>true</c> if control of the player is locked; otherwise, <c>false</c>.</value>
  bool IsLocked { get; set; }

  /// <summary>
  /// Movement input from the scheme, read separately from look input.
  /// </summary>
  Vector2 MoveInput { get; }
  /// <summary>
  /// Look input, kept as its own vector apart from movement.
  /// </summary>
  Vector2 LookInput { get; }
}
