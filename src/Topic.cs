/// <summary>
/// A data record for a topic, with numeric TopicId and PackId, string level, subject and source
/// ids, a name, a sort order, notes and a status. Each constructor sets more of the fields, and any
/// field it leaves out defaults to 0 or an empty string rather than null. ToString prints the id,
/// name, sort order, status and pack, and leaves out the level, subject, source and notes.
/// </summary>
public class Topic {

	public Topic(){

		this.TopicId = 0;
		this.LevelId = string.Empty;
		this.SubjectId = string.Empty;
		this.SourceId = string.Empty;
		this.PackId = 0;
		this.Name = string.Empty;
		this.SortLevel = 0;
		this.Notes = string.Empty;
		this.Status = string.Empty;

	}
	/// <summary>
	/// SortLevel defaults to 0, so topics built this way share one sort position.
	/// </summary>
	public Topic(int TopicId, string LevelId, string SubjectId, string SourceId, int PackId, string Name){
		
		this.TopicId = TopicId;
		this.LevelId = LevelId;
		this.SubjectId = SubjectId;
		this.SourceId = SourceId;
		this.PackId = PackId;
		this.Name = Name;
		this.SortLevel = 0;
		this.Notes = string.Empty;
		this.Status = string.Empty;
	}
	
	public Topic(int TopicId, string LevelId, string SubjectId, string SourceId, int PackId, string Name, int SortLevel){
		
		this.TopicId = TopicId;
		this.LevelId = LevelId;
		this.SubjectId = SubjectId;
		this.SourceId = SourceId;
		this.PackId = PackId;
		this.Name = Name;
		this.SortLevel = SortLevel;
		this.Notes = string.Empty;
		this.Status = string.Empty;
	}

	public Topic(int TopicId, string LevelId, string SubjectId, string SourceId, int PackId, string Name, int SortLevel, string Notes, string Status){
		
		this.TopicId = TopicId;
		this.LevelId = LevelId;
		this.SubjectId = SubjectId;
		this.SourceId = SourceId;
		this.PackId = PackId;
		this.Name = Name;
		this.SortLevel = SortLevel;
		this.Notes = Notes;
		this.Status = Status;
		
	}
	
	public int TopicId { get; set; }
	public string LevelId { get; set; }
	public string SubjectId { get; set; }
	public string SourceId { get; set; }
	public int PackId { get; set; }
	public string Name { get; set; }
	public int SortLevel { get; set; }
	public string Notes { get; set; }
	public string Status { get; set; }
	
	public override string ToString ()
	{
		// The status is printed before the pack, unlike the constructors' argument order.
		return string.Format ("id: {0}, name: {1}, sort: {2}, status: {3}, pack: {4}", this.TopicId, this.Name, this.SortLevel, this.Status, this.PackId);
	}

}
