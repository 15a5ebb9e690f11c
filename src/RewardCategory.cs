/// <summary>
/// Reward categories start at Avatar=1; 8 is skipped, HairBack=9 through PowerUp=19.
/// </summary>
public enum RewardCategory {
  Avatar = 1,
  Donation,
  Hair,
  Background,
  Eye,
  Ear,
  Extras,
  HairBack = 9,
  Head,
  Mouth,
  Neck,
  Nose,
  Preset,
  Shirt,
  Eyebrow,
  Iris,
  Spacesuit,
  PowerUp
}
