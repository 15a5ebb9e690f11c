/// <summary>
/// Profile types count from one: Consumer=1 through Parent=4, zero unnamed.
/// </summary>
public enum PlayerProfileType { Consumer = 1, Student, Admin, Parent }
