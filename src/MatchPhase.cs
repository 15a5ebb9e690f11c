/*
 * Names the phases of a match, from needing players to over.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public enum MatchPhase
{
    PlayersRequired,
    PlayersJoining,
    Countdown,
    Play,
    PlayFinishing,
    Over
}
