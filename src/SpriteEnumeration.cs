using UnityEngine;

/// <summary>
/// A serialized list of sprites, enumerated by the rewards service to find reward art by name.
/// </summary>
public class SpriteEnumeration : ValueEnumeration<Sprite> {
}
