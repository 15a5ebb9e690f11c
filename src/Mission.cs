/// <summary>
/// Mission kinds; Unknown is zero, so unset values read Unknown.
/// </summary>
public enum Mission { Unknown, Swarm, SwarmSmall, ObstacleCourse, Meltdown, TowerStorm, Velocity }
