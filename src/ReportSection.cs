/// <summary>
/// Report sections have explicit negative values: Information=-1 and Statistics=-4; zero is
/// unnamed.
/// </summary>
public enum ReportSection {
  Information = -1,
  Statistics = -4,
};
