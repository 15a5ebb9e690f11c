/*
 * Assigns each custom network message a distinct short code, numbered consecutively from 48 to 67,
 * with related requests and responses given adjacent values.
 */
using System.Net.Sockets;
using UnityEngine.UI;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using UnityEngine.Assertions;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public enum CustomNetworkMsgType : short
{
    /// <summary>
    /// Codes start at 48, just above the message codes UNET reserves for its own built-in messages
    /// (MsgType.Highest is 47).
    /// </summary>
    PlayerRequest = 48,
    DenialResponse = 49,

    ApprovalRequest = 50,
    ApprovalResponse = 51,

    StartGame = 52,
    ClientIsReady = 53,

    MatchCurriculum = 54,
    AnswerQuestion = 55,

    ReadyToDisconnect = 56,

    LatencyMeasurement = 57,

    PlayerProgressedInSection = 58,
    PlayerRegressedInSection = 59,
    PlayerWarpedInSection = 60,

    SetPlayerCounts = 61,

    StartCountDownMessage = 62,

    BoosterShow = 63,
    GoopStartSpewing = 64,
    GoopStopSpewing = 65,

    AvatarTeamChanged = 66,

    JetPackSetThrusterState = 67,
};
