using UnityEngine;

/// <summary>
/// A set of pages covering a topic and skill.
/// </summary>
public class Journal {
    /// <summary>
    /// Compiles a journal in advance for presentation.
    /// </summary>
    /// <param name="id">A value to distinguish the journal from other entries.</param>
    /// <param name="topic">The subject matter that the pages correspond to (e.g., "JetPack").</param>
    /// <param name="skill">The juncture or area being addressed (e.g., "Tips and Skills").</param>
    /// <param name="skillID">The index of the level being addressed (e.g., 1).</param>
    /// <param name="pages">Pages that will show up in the journal outside of the first page.</param>
    public Journal(int id, string topic, string skill, int skillID, Texture2D[] pages) {
        // The pages array is stored as given, so outside changes to it appear in the journal.
        ID = id;
        TopicName = topic;
        SkillName = skill;
        ContextSkillID = skillID;
        // Pages leave out the first page, which is built from the topic and skill texts.
        Pages = pages;
    }
    /// <summary>
    /// An ID to distinguish this journal from other entries.
    /// </summary>
    public int ID { get; protected set; }
    /// <summary>
    /// The subject matter addressed in this journal (e.g., "JetPack").
    /// </summary>
    /// <value>Used to set the texts of the journal.</value>
    public string TopicName { get; protected set; }
    /// <summary>
    /// The area of the TopicName being addressed (e.g., "Tips and Skills").
    /// </summary>
    /// <value>Used to set the texts of the journal.</value>
    public string SkillName { get; protected set; }
    /// <summary>
    /// Which skill level the information on the back of the page refers to.
    /// </summary>
    /// <value>Used to set the texts of the journal.</value>
    public int ContextSkillID { get; protected set; }
    /// <summary>
    /// The images that will be shown  after the first page.
    /// </summary>
    /// <value>Used to set the overlays of the journal.</value>
    public Texture2D[] Pages { get; protected set; }
}
