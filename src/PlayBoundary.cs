/*
 * Enforces the play area on the server and shows a countdown on the affected client. The trigger
 * collider is enabled only on the server. When a MobilitySuit leaves the area, a server timer of
 * maxSecondsOutOfBounds starts; if it runs out, the suit is regressed in whichever CourseSection
 * currently holds it. When the suit leaves or re-enters, target RPCs tell that player's client to
 * start or pause a local timer, which only drives the on-screen text and its CanvasGroup fade.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlayBoundary : NetworkBehaviour
{
  [SerializeField]
  private float maxSecondsOutOfBounds;

  [SerializeField]
  private Transform respawnLocation;

  [SerializeField]
  private Text playBoundaryText;

  private VelocityServer server;
  private TimeProvider time;
  private CanvasGroup playBoundaryCanvasGroup;

  private System.Collections.Generic.Dictionary<MobilitySuit, Timer> outOfBoundsTimerBySuit;
  private Timer localOutOfBoundsTimer;

  private CourseSection[] sections;

  private void Awake()
  {
    server = FindObjectOfType<VelocityServer>();
    time = FindObjectOfType<TimeProvider>();
    outOfBoundsTimerBySuit = new System.Collections.Generic.Dictionary<MobilitySuit, Timer>();

    // The collider is made a trigger so that OnTriggerEnter and OnTriggerExit fire instead of
    // physical collisions.
    Collider collider = GetComponent<Collider>();
    if (collider != null)
    {
      collider.isTrigger = true;
    }

    // Every instance creates the local display timer, but only the RPCs start it, and they run on
    // the targeted client.
    localOutOfBoundsTimer = new Timer(time);

    sections = FindObjectsOfType<CourseSection>();
  }

  public override void OnStartClient()
  {
    // Clients turn the collider off so only the server (a host too) detects boundary crossings.
    GetComponent<Collider>().enabled = isServer;
  }

  private void Start()
  {
    if (playBoundaryText != null)
    {
      playBoundaryCanvasGroup = playBoundaryText.GetComponentInParent<CanvasGroup>();
    }
  }

  private void Update()
  {
    if (localOutOfBoundsTimer.IsTicking && localOutOfBoundsTimer.Duration.HasValue)
    {
      // The remaining time is rounded up; for example, a duration of 10 with 3.2 elapsed shows 7
      // as "00:07", and the format pads to two digits.
      var secondsleft = Mathf.CeilToInt((float)localOutOfBoundsTimer.Duration - localOutOfBoundsTimer.ElapsedTime);
      if (playBoundaryText != null)
      {
        playBoundaryText.text = string.Format("Turn back or be teleported back to base in: 00:{0:00}", secondsleft);
      }
      if(playBoundaryCanvasGroup != null && playBoundaryCanvasGroup.alpha != 1.0f)
      {
        playBoundaryCanvasGroup.alpha = 1.0f;
      }
    }
    else
    {
      // Each check runs before writing, so the text and alpha are assigned only when they change,
      // not every frame.
      if (playBoundaryText != null && playBoundaryText.text != string.Empty)
      {
        playBoundaryText.text = string.Empty;
      }
      if(playBoundaryCanvasGroup != null && playBoundaryCanvasGroup.alpha != 0.0f)
      {
        playBoundaryCanvasGroup.alpha = 0.0f;
      }
    }
  }

  private void OnTriggerExit(Collider other)
  {
    MobilitySuit suit = other.GetComponentInChildren<MobilitySuit>();
    if (suit != null)
    {
      // A new server timer is created for each exit; its Stopped handler captures this suit.
      var outOfBoundsTimer = new Timer(time, maxSecondsOutOfBounds);
      outOfBoundsTimer.Stopped += (object sender, System.EventArgs e) =>
        {
          // Regression applies only if some section still lists the suit as a current player;
          // otherwise the timeout has no effect.
          CourseSection section = sections.Where(s => s.CurrentPlayers.Contains(suit)).FirstOrDefault();
          if (section != null)
          {
            section.RegressPlayer(suit, RegressionSource.PlayBoundary);
          }
        };
      outOfBoundsTimer.Start();
      // Dictionary.Add throws if the suit already has an entry, so a second exit before
      // re-entering fails here. The entry stays after the timer expires and is removed only when
      // the suit re-enters.
      outOfBoundsTimerBySuit.Add(suit, outOfBoundsTimer);
      // The player's connection is looked up by the avatar's game name, so only that player's
      // client shows the countdown.
      TargetStartOutOfBoundsCountdown(server.ActiveConnectionsByGameName[suit.Avatar.GameName], maxSecondsOutOfBounds, NetworkTransport.GetNetworkTimestamp());
    }
  }

  private void OnTriggerEnter(Collider other)
  {
    MobilitySuit suit = other.GetComponentInChildren<MobilitySuit>();
    if (suit != null && outOfBoundsTimerBySuit.ContainsKey(suit))
    {
      // The server timer is cleared before the entry is removed, so its Stopped handler no longer
      // leads to regression for this exit.
      outOfBoundsTimerBySuit[suit].Clear();
      outOfBoundsTimerBySuit.Remove(suit);
      TargetStopOutOfBoundsCountdown(server.ActiveConnectionsByGameName[suit.Avatar.GameName]);
    }
  }

  [TargetRpc]
  private void TargetStartOutOfBoundsCountdown(NetworkConnection connection, float seconds, int timestamp)
  {
    // Reset then StartOver restarts the display countdown from the full duration on each exit.
    localOutOfBoundsTimer.Reset(seconds);
    localOutOfBoundsTimer.StartOver();
  }

  [TargetRpc]
  private void TargetStopOutOfBoundsCountdown(NetworkConnection connection)
  {
    // The local timer is only paused, not cleared; the Update check on IsTicking then hides the
    // text.
    if (localOutOfBoundsTimer.IsTicking)
    {
      localOutOfBoundsTimer.Pause();
    }
  }
}
