/// <summary>
/// A subject of the curriculum catalogue, such as math; the top grouping above levels.
/// </summary>
public class Subject
{
    public Subject(string subjectId, string name)
    {
        this.SubjectId = subjectId;
        this.Name = name;
    }

    public string SubjectId { get; set; }
    public string Name { get; set; }

    public override string ToString()
    {
        return string.Format("id: {0}, name: {1}", this.SubjectId, this.Name);
    }
}
