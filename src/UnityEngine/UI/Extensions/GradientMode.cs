/*
 * Gradient modes Global and Local; Global is zero, the default.
 */
namespace UnityEngine.UI.Extensions {
  public enum GradientMode { Global, Local }
}
