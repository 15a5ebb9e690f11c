/// <summary>
/// Statistics use explicit sparse codes, from TotalScore=1 up to Disconnect=60.
/// </summary>
public enum Statistic {
  TotalScore = 1,
  TimeOnTask = 7,
  Ranking = 35,
  TeamId = 50,
  TeamTotalScore = 52,
  TeamRanking = 55,
  Disconnect = 60
}
