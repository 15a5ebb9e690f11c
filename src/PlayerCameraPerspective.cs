/// <summary>
/// First- or third-person camera; FirstPerson is zero, the default value.
/// </summary>
public enum PlayerCameraPerspective {  FirstPerson, ThirdPerson }
