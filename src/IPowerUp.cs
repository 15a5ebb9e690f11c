using System;

/// <summary>
/// Defines a power up.
/// </summary>
public interface IPowerUp {
  /// <summary>
  /// Occurs when the power up has started its cool down after use.
  /// </summary>
  event EventHandler CoolingDown;

  /// <summary>
  /// Occurs when the cool down is finished and the power up is ready.
  /// </summary>
  event EventHandler CooledDown;

  /// <summary>
  /// Gets the cooldown timer.
  /// </summary>
  Timer CooldownTimer { get; }

  /// <summary>
  /// Gets the background sprite icon name for the power up.
  /// </summary>
  string BackgroundSpriteName { get; }

  /// <summary>
  /// Gets the fill sprite icon name for the power up.
  /// </summary>
  string FillSpriteName { get; }

  /// <summary>
  /// Gets the outline sprite icon name for the power up.
  /// </summary>
  string OutlineSpriteName { get; }

  /// <summary>
  /// Uses the power up.
  /// </summary>
  void Use ();
}
