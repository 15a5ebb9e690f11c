/*
 * Names kinds of movement enhancement, with None meaning no enhancement.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public enum MobilityEnhancement
{
    None,
    SpeedBoost,
    JumpBoost,
    GlideBoost,
    Warp
}
