/*
 * Gradient directions: Vertical, Horizontal and two diagonals; Vertical is zero, the default.
 */
namespace UnityEngine.UI.Extensions {
  public enum GradientDir { Vertical, Horizontal, DiagonalLeftToRight, DiagonalRightToLeft }
}
