using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A player's answer to a question (message 55, client to server): who answered, whether it was
/// right, the colour chosen, where the question came from and the section that asked it (-1 for a
/// cleansing-agent question).
/// </summary>
public class AnswerMessage : MessageBase
{
    public string player;
    public bool isCorrect;
    public PowerColor color;
    public PointsSource source;
    public int sectionIndex;

    public AnswerMessage() { }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(player);
        writer.Write(isCorrect);
        // Both enums travel as full 32-bit ints, and the section index as a plain int, so -1 keeps
        // its sign.
        writer.Write((int)color);
        writer.Write((int)source);
        writer.Write(sectionIndex);
    }

    public override void Deserialize(NetworkReader reader)
    {
        // The read order must match the write order: player, correctness, colour, source, section.
        player = reader.ReadString();
        isCorrect = reader.ReadBoolean();
        color = (PowerColor)reader.ReadInt32();
        source = (PointsSource)reader.ReadInt32();
        sectionIndex = reader.ReadInt32();
    }
}
