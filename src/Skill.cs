/// <summary>
/// A skill of a topic, the finest grouping of the curriculum that questions are chosen by.
/// SortLevel is 0 unless set, so skills then sort by name.
/// </summary>
public class Skill
{
    public Skill(int skillId, int subtopicId, string skillName, int credibility)
    {
        this.SkillId = skillId;
        this.SubtopicId = subtopicId;
        this.Name = skillName;
        this.Credibility = credibility;
        this.SortLevel = 0;
    }

    public int SkillId { get; set; }
    public int SubtopicId { get; set; }
    public string Name { get; set; }
    public int Credibility { get; set; }
    public int SortLevel { get; set; }

    public override string ToString()
    {
        return string.Format("id: {0}, name: {1}, subtopic: {2}", this.SkillId, this.Name, this.SubtopicId);
    }
}
