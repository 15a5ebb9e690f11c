/// <summary>
/// Question sources run Unknown=0 to Swarm=3, then TowerStorm=9, Velocity=10.
/// </summary>
public enum QuestionSource {
	Unknown,
	Meltdown,
	GoopGun,
	Swarm,
	TowerStorm = 9,
	Velocity = 10
}
