/// <summary>
/// Holds a level's identifier, band, description, sort position, notes and status as settable
/// properties. Each constructor sets all six properties, filling those it takes no argument for
/// with empty strings or 0, so no string property starts null unless a null is passed in. ToString
/// reports id, description, sort and status but leaves out band and notes.
/// </summary>
public class Level
{
    public Level()
    {
        this.LevelId = string.Empty;
        this.BandId = 0;
        this.Description = string.Empty;
        this.SortLevel = 0;
        this.Notes = string.Empty;
        this.Status = string.Empty;
    }

    public Level(string LevelId, string Description)
    {
        this.LevelId = LevelId;
        this.BandId = 0;
        this.Description = Description;
        this.SortLevel = 0;
        this.Notes = string.Empty;
        this.Status = string.Empty;
    }

    public Level(string LevelId, string Description, int SortLevel)
    {
        this.LevelId = LevelId;
        this.BandId = 0;
        this.Description = Description;
        this.SortLevel = SortLevel;
        this.Notes = string.Empty;
        this.Status = string.Empty;
    }

    public Level(string LevelId, int BandId, string Description, int SortLevel, string Notes, string Status)
    {
        this.LevelId = LevelId;
        this.BandId = BandId;
        this.Description = Description;
        this.SortLevel = SortLevel;
        this.Notes = Notes;
        this.Status = Status;
    }

    public string LevelId { get; set; }

    public int BandId { get; set; }

    public string Description { get; set; }

    public int SortLevel { get; set; }

    public string Notes { get; set; }

    public string Status { get; set; }

    public override string ToString()
    {
        // For example new Level("L1", "Intro", 2) prints as "id: L1, description: Intro, sort: 2,
        // status: ".
        return string.Format("id: {0}, description: {1}, sort: {2}, status: {3}", this.LevelId, this.Description, this.SortLevel, this.Status);
    }
}
