/*
 * Exposes the inspector-assigned parts and settings of one avatar model as read-only properties,
 * such as its arm joints, arm look limits, animation and default portrait, skin and appearance
 * reward ids.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class AvatarModel : MonoBehaviour
{
    [SerializeField]
    private Transform goopSoakerParent;
    [SerializeField]
    private Transform rightArmJoint;
    [SerializeField]
    private Transform leftArmJoint;
    /// <summary>
    /// Arm aiming limits and offset are only stored here; other code reads them through the
    /// properties below.
    /// </summary>
    [SerializeField]
    private float minArmLookAngle;
    [SerializeField]
    private float maxArmLookAngle;
    [SerializeField]
    private float armLookOffset;
    [SerializeField]
    private string defaultPortraitName;
    [SerializeField]
    private string defaultSkinName;
    [SerializeField]
    private List<int> defaultAppearanceRewardIds;
    [SerializeField]
    private Animation characterAnimation;

    public Transform GoopSoakerParent { get { return goopSoakerParent; } }
    public Transform RightArmJoint { get { return rightArmJoint; } }
    public Transform LeftArmJoint { get { return leftArmJoint; } }
    public float MinArmLookAngle { get { return minArmLookAngle; } }
    public float MaxArmLookAngle { get { return maxArmLookAngle; } }
    public float ArmLookOffset { get { return armLookOffset; } }
    public string DefaultPortraitName { get { return defaultPortraitName; } }
    public string DefaultSkinName { get { return defaultSkinName; } }
    /// <summary>
    /// Returns the serialized list itself, so changes made by callers alter this model's defaults.
    /// </summary>
    public List<int> DefaultAppearanceRewardIds { get { return defaultAppearanceRewardIds; } }
    public Animation CharacterAnimation { get { return characterAnimation; } }
}
