/*
 * Pairs a display name with a Unity Color, set by the constructor and changeable only by
 * subclasses.
 */
using UnityEngine;

public class RewardColor
{
    public RewardColor(string name, Color color)
    {
        Name = name;
        Color = color;
    }

    public string Name { get; protected set; }
    public Color Color { get; protected set; }

    public override string ToString()
    {
        return $"[RewardColor: Name={Name}, Color={Color}]";
    }
}
