using System;

/// <summary>
/// Defines a menu that users can easily transition to and from.
/// </summary>
public interface IMenu {
  /// <summary>
  /// Occurs when transitioning to the menu.
  /// </summary>
  event EventHandler<MenuTransitionEventArgs> TransitioningToMenu;

  /// <summary>
  /// Begin the transition from the menu.
  /// </summary>
  /// <param name="transitioner">A method to invoke during the transition (and upon its completion).</param>
  /// <param name="seconds">The seconds before the transition completes.</param>
  /// <param name="previousMenu">The previous menu prior to this one.</param>
  Timer TransitionFromMenu (Action<float> transitioner, float seconds, IMenu previousMenu);
}
