/// <summary>
/// Travel powers; None is zero, then SuperSpeed, SuperJump and JetPack.
/// </summary>
public enum TravelPower { None, SuperSpeed, SuperJump, JetPack }
