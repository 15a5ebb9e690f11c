/*
 * Tracks which players are in one section of an obstacle course, moves them on to the next section
 * and sends them back when they fail. Per-player state lives in four dictionaries that Add fills
 * and Remove clears together, and they are only created once the match callback in Awake runs.
 * Answers at this section's terminal mark a player as having answered. Answers at the next
 * section's terminal either transfer the player or, if wrong, regress them, with a mercy count
 * that moves them forward anyway after enough failures. Regressions warp the player to a free spot
 * near a checkpoint, and each progress, regression or warp event is forwarded over the network to
 * that player's client.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sections form a chain through nextSection, and Start adds each section to its successor's
/// PreviousSections so the chain can also be walked backwards.
/// </summary>
public abstract class CourseSection : MonoBehaviour
{
    [SerializeField]
    private int sectionIndex;

    [SerializeField]
    private QuestionTerminal terminal;

    [SerializeField]
    private Transform entryCheckpoint;

    [SerializeField]
    private Transform exitCheckpoint;

    [SerializeField]
    private CourseSection nextSection;

    /// <summary>
    /// Number of counted regressions (those not caused by wrong answers) at which RegressPlayer
    /// sends the player to the next section's entry instead of back; with 3, the third such
    /// regression does it.
    /// </summary>
    [SerializeField]
    private int mercyCompletionAfterRegressionCount;

    /// <summary>
    /// Number of wrong answers at the next section's terminal after which the player is transferred
    /// anyway; with 3, the first two wrong answers regress the player and the third moves them on.
    /// </summary>
    [SerializeField]
    private int mercyAdvancementAfterIncorrectAnswerCount;

    /// <summary>
    /// Cooldown after a warp during which RegressPlayer ignores further regressions, so one failure
    /// cannot cause several warps.
    /// </summary>
    [SerializeField]
    private float secondsPreventingRewarp;

    private QuestionController questionController;

    /// <summary>
    /// Its keys double as the set of players currently in this section (see CurrentPlayers); all
    /// four dictionaries hold the same keys.
    /// </summary>
    private Dictionary<MobilitySuit, bool> questionAnsweredByPlayerSuit;
    private Dictionary<MobilitySuit, int> regressionCountByPlayerSuit;
    private Dictionary<MobilitySuit, int> incorrectAnswerCountByPlayerSuit;
    private Dictionary<MobilitySuit, float> lastWarpTimeByPlayerSuit;

    /// <summary>
    /// Find a free spot near each checkpoint so that warped players do not land inside one another.
    /// </summary>
    private PlacementFinder entryPlacement;
    private PlacementFinder exitPlacement;

    public event EventHandler<PlayerProgressedEventArgs> PlayerProgressed;

    public event EventHandler<PlayerRegressedEventArgs> PlayerRegressed;

    public event EventHandler<PlayerWarpedEventArgs> PlayerWarped;

    public int SectionIndex
    {
        get
        {
            return this.sectionIndex;
        }
    }

    public List<CourseSection> PreviousSections { get; set; }

    public CourseSection NextSection
    {
        get
        {
            return this.nextSection;
        }
    }

    /// <summary>
    /// A live view of the dictionary's keys, so it changes as players are added or removed.
    /// </summary>
    public ICollection<MobilitySuit> CurrentPlayers
    {
        get
        {
            return this.questionAnsweredByPlayerSuit.Keys;
        }
    }

    public abstract TravelPower TravelPower { get; }

    protected virtual void Awake()
    {
        this.PreviousSections = new List<CourseSection>();

        // Everything that needs the match is set up in this callback, including the dictionaries,
        // so Add, Remove and the answer handler depend on it having run.
        FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>(match =>
        {
            this.questionController = match.GetComponent<QuestionController>();
            this.questionController.PlayerAnsweredQuestion += (sender, e) =>
            {
                var suit = e.Answerer.GetComponent<MobilitySuit>();

                // An answer at this section's own terminal is only recorded for players already in
                // the section.
                if (e.SectionIndex == this.sectionIndex)
                {
                    if (this.questionAnsweredByPlayerSuit.ContainsKey(suit))
                    {
                        this.questionAnsweredByPlayerSuit[suit] = true;
                    }
                }
                else if (e.SectionIndex == this.nextSection.sectionIndex && this.CurrentPlayers.Contains(suit))
                {
                    // Answers at the next section's terminal decide whether a player still in this
                    // section moves on.
                    if (e.AnswerIsCorrect)
                    {
                        this.TransferToNextSection(suit, e.AnswerColor);
                    }
                    else
                    {
                        // The count restarts at 0 in the next section, because Remove drops this
                        // entry when the player is transferred.
                        ++this.incorrectAnswerCountByPlayerSuit[suit];

                        if (this.incorrectAnswerCountByPlayerSuit[suit] >= this.mercyAdvancementAfterIncorrectAnswerCount)
                        {
                            this.TransferToNextSection(suit, e.AnswerColor);
                            // Raised after the transfer with Reprieve relief, naming the next
                            // section.
                            this.OnPlayerWarped(new PlayerWarpedEventArgs(suit.Avatar, RegressionRelief.Reprieve, this.NextSection));
                        }
                        else
                        {
                            // A player whose progress color is None keeps it; any other player
                            // takes the color of the answer they gave.
                            if (suit.ProgressColor != PowerColor.None)
                            {
                                suit.SetProgressColor(e.AnswerColor);
                            }

                            // IncorrectAnswer regressions do not count toward the regression mercy
                            // limit.
                            this.RegressPlayer(suit, RegressionSource.IncorrectAnswer);
                        }
                    }
                }
            };

            // Configure networked patterns for course section events.

            this.PlayerProgressed += (sender, e) =>
            {
                // Only the client that owns the avatar receives each of these messages.
                var playerProgressedMessage = new PlayerProgressedMessage();
                playerProgressedMessage.gameName = e.GameName;
                playerProgressedMessage.triggersCompleted = e.TriggersCompleted;
                playerProgressedMessage.triggersRequired = e.TriggersRequired;
                playerProgressedMessage.sectionIndex = e.SectionIndex;
                NetworkServer.SendToClientOfPlayer(e.Avatar.gameObject, (short)CustomNetworkMsgType.PlayerProgressedInSection, playerProgressedMessage);
            };
            this.PlayerRegressed += (sender, e) =>
            {
                var playerRegressedMessage = new PlayerRegressedMessage();
                playerRegressedMessage.gameName = e.GameName;
                playerRegressedMessage.mercyLimitReached = e.MercyLimitReached;
                playerRegressedMessage.triggersRequired = e.TriggersRequired;
                playerRegressedMessage.sectionIndex = e.SectionIndex;
                NetworkServer.SendToClientOfPlayer(e.Avatar.gameObject, (short)CustomNetworkMsgType.PlayerRegressedInSection, playerRegressedMessage);
            };
            this.PlayerWarped += (sender, e) =>
            {
                var playerWarpedMessage = new PlayerWarpedMessage();
                playerWarpedMessage.gameName = e.GameName;
                playerWarpedMessage.relief = e.Relief;
                playerWarpedMessage.sectionIndex = e.SectionIndex;
                NetworkServer.SendToClientOfPlayer(e.Avatar.gameObject, (short)CustomNetworkMsgType.PlayerWarpedInSection, playerWarpedMessage);
            };

            // Allow sections to recognize when players rejoin.

            match.PlayerLeaving += (sender, e) =>
            {
                var suit = e.Player.Avatar.GetComponent<MobilitySuit>();

                // Only a player in this section is removed, and the match records this section
                // under the avatar's game name.
                if (this.CurrentPlayers.Contains(suit))
                {
                    this.Remove(suit);
                    match.AddRejoinSectionForPlayer(suit.Avatar.GameName, this);
                }
            };

            // Initialize zero data.

            this.questionAnsweredByPlayerSuit = new Dictionary<MobilitySuit, bool>();
            this.regressionCountByPlayerSuit = new Dictionary<MobilitySuit, int>();
            this.incorrectAnswerCountByPlayerSuit = new Dictionary<MobilitySuit, int>();
            this.lastWarpTimeByPlayerSuit = new Dictionary<MobilitySuit, float>();

            // The terminal should know what section it's in.

            if (this.terminal != null)
            {
                this.terminal.sectionIndex = this.sectionIndex;
            }

            // Candidate spots are spaced one avatar diameter apart so that neighbouring spots do
            // not overlap.
            var searchRadius = match.GetAvatarDiameter();

            // Both delegates read the checkpoint position and the match's players when invoked,
            // not when Awake runs; players without an avatar are skipped and the rest contribute
            // their CharacterController bounds as occupied space.
            this.entryPlacement = new PlacementFinder(
                () =>
                    EnumerateHexagonalPositions(this.entryCheckpoint.position.WithoutY(), searchRadius * Vector2.right, 2)
                    .Select(position => position.WithY(this.entryCheckpoint.position.y)),
                () =>
                    match.PlayersByName.Values
                    .Where(player => player.Avatar != null)
                    .Select(player => player.Avatar.GetComponent<CharacterController>().bounds));

            this.exitPlacement = new PlacementFinder(
                () =>
                    EnumerateHexagonalPositions(this.exitCheckpoint.position.WithoutY(), searchRadius * Vector2.right, 2)
                    .Select(position => position.WithY(this.exitCheckpoint.position.y)),
                () =>
                    match.PlayersByName.Values
                    .Where(player => player.Avatar != null)
                    .Select(player => player.Avatar.GetComponent<CharacterController>().bounds));
        });
    }

    protected virtual void Start()
    {
        // Relies on Unity running every Awake, which creates PreviousSections, before any Start,
        // and needs nextSection to be assigned.
        this.nextSection.PreviousSections.Add(this);
    }

    protected virtual void Update()
    {
    }

    public virtual void Add(MobilitySuit suit, PowerColor progressColor)
    {
        // Dictionary.Add throws if the suit is already present, so a player must be removed before
        // being added again.
        this.questionAnsweredByPlayerSuit.Add(suit, false);
        this.regressionCountByPlayerSuit.Add(suit, 0);
        this.incorrectAnswerCountByPlayerSuit.Add(suit, 0);
        // Because the last warp time starts at 0, a regression within the first
        // secondsPreventingRewarp seconds of game time is ignored.
        this.lastWarpTimeByPlayerSuit.Add(suit, 0f);

        suit.SetProgressColor(progressColor);

        this.SetTravelPowerEnabled(suit, true);
    }

    protected virtual void Remove(MobilitySuit suit)
    {
        // Removing a suit that is not present leaves each dictionary unchanged.
        this.questionAnsweredByPlayerSuit.Remove(suit);
        this.regressionCountByPlayerSuit.Remove(suit);
        this.incorrectAnswerCountByPlayerSuit.Remove(suit);
        this.lastWarpTimeByPlayerSuit.Remove(suit);

        this.SetTravelPowerEnabled(suit, false);
    }

    public virtual void TransferToNextSection(MobilitySuit suit, PowerColor progressColor)
    {
        // With no next section the player simply leaves this section.
        this.Remove(suit);

        if (this.nextSection != null)
        {
            this.nextSection.Add(suit, progressColor);
        }
    }

    public void WarpPlayerToCheckpoint(MobilitySuit suit, Checkpoint checkpoint)
    {
        Vector3 warpPosition;
        Quaternion warpRotation;
        switch (checkpoint)
        {
            case Checkpoint.Entry:
                // When FindPlacement yields null, the checkpoint's own position is used.
                warpPosition =
                    this.entryPlacement.FindPlacement(suit.GetComponent<Collider>())
                    ?? this.entryCheckpoint.position;
                warpRotation = this.entryCheckpoint.rotation;
                break;
            case Checkpoint.Exit:
                warpPosition =
                    this.exitPlacement.FindPlacement(suit.GetComponent<Collider>())
                    ?? this.exitCheckpoint.position;
                warpRotation = this.exitCheckpoint.rotation;
                break;
            default:
                // Any other Checkpoint value puts the player at the world origin.
                warpPosition = Vector3.zero;
                warpRotation = Quaternion.identity;
                break;
        }

        suit.OverridePosition(warpPosition);
        suit.OverrideRotation(warpRotation);
        // Velocity is cleared so the player does not carry momentum out of the warp.
        suit.OverrideVelocity(Vector3.zero);
    }

    public virtual void RegressPlayer(MobilitySuit suit, RegressionSource source)
    {
        // Example: with a 2-second cooldown, a regression 1.5 seconds after the last warp returns
        // here without changing counts, progress or position.
        if (Time.time - this.lastWarpTimeByPlayerSuit[suit] < this.secondsPreventingRewarp)
        {
            return;
        }

        var countsTowardMercy = source != RegressionSource.IncorrectAnswer;

        if (countsTowardMercy)
        {
            ++this.regressionCountByPlayerSuit[suit];
        }

        // Stamped before either branch below, so the cooldown applies after mercy warps as well as
        // ordinary ones.
        this.lastWarpTimeByPlayerSuit[suit] = Time.time;

        this.ResetPlayerProgress(suit);

        // Mercy sends the player to the next section's entry and turns off this section's travel
        // power, but leaves them registered in this section.
        if (countsTowardMercy && this.regressionCountByPlayerSuit[suit] >= this.mercyCompletionAfterRegressionCount)
        {
            this.nextSection.WarpPlayerToCheckpoint(suit, Checkpoint.Entry);
            this.OnPlayerWarped(new PlayerWarpedEventArgs(suit.Avatar, RegressionRelief.Mercy, this));
            this.SetTravelPowerEnabled(suit, false);
        }
        else
        {
            // Otherwise the player stays in this section, is warped to one of its checkpoints and
            // keeps its travel power.
            this.WarpPlayerToCheckpoint(suit, this.questionAnsweredByPlayerSuit[suit] ? Checkpoint.Exit : Checkpoint.Exit);
            this.OnPlayerWarped(new PlayerWarpedEventArgs(suit.Avatar, RegressionRelief.None, this));
            this.SetTravelPowerEnabled(suit, true);
        }
    }

    protected abstract void ResetPlayerProgress(MobilitySuit suit);

    public abstract bool PlayerClearedObstacles(MobilitySuit suit);

    /// <summary>
    /// Uses the same threshold as RegressPlayer; a player not in this section yields false.
    /// </summary>
    protected bool PlayerRegressionsExceedMercyLimit(MobilitySuit suit)
    {
        int count;
        return this.regressionCountByPlayerSuit.TryGetValue(suit, out count) && count >= this.mercyCompletionAfterRegressionCount;
    }

    protected void SetTravelPowerEnabled(MobilitySuit suit, bool enabled)
    {
        // Sections whose travel power is None leave the suit untouched.
        if (this.TravelPower != TravelPower.None)
        {
            suit.SetTravelPowerEnabled(this.TravelPower, enabled);
        }
    }

    protected void OnPlayerProgressed(PlayerProgressedEventArgs e)
    {
        // Copying the delegate first means a handler removed between the null check and the call
        // cannot cause a null invocation.
        var evt = this.PlayerProgressed;

        if (evt != null)
        {
            evt(this, e);
        }
    }

    protected void OnPlayerRegressed(PlayerRegressedEventArgs e)
    {
        var evt = this.PlayerRegressed;

        if (evt != null)
        {
            evt(this, e);
        }
    }

    protected void OnPlayerWarped(PlayerWarpedEventArgs e)
    {
        var evt = this.PlayerWarped;

        if (evt != null)
        {
            evt(this, e);
        }
    }

    /// <summary>
    /// Yields origin, then rings of a hexagonal grid: ring r has 6 edges with r points each,
    /// starting at each 60° vertex, and ring 0 adds nothing, so maxRings m gives 1 + 3m(m − 1)
    /// points. Example: origin (0,0), orientation (d,0) and m = 2 give (0,0), then (d,0), (d/2,
    /// 0.87d), (−d/2, 0.87d), (−d,0), (−d/2, −0.87d), (d/2, −0.87d).
    /// </summary>
    static IEnumerable<Vector2> EnumerateHexagonalPositions(Vector2 origin, Vector2 scaledOrientation, int maxRings)
    {
        yield return origin;

        for (var ringCount = 0; ringCount < maxRings; ++ringCount)
        {
            for (var edgeCount = 0; edgeCount < 6; ++edgeCount)
            {
                // The 2D step is rotated about the Z axis by 60° per edge, then scaled by the ring
                // number.
                var leadingVertex = origin + ringCount * (Quaternion.AngleAxis(60f * edgeCount, Vector3.forward) * scaledOrientation.WithZ(0)).WithoutZ();
                var trailingVertex = origin + ringCount * (Quaternion.AngleAxis(60f * (edgeCount + 1), Vector3.forward) * scaledOrientation.WithZ(0)).WithoutZ();

                for (var positionCount = 0; positionCount < ringCount; ++positionCount)
                {
                    // t = k/r steps from the leading vertex toward the trailing one without
                    // reaching it, since the trailing vertex is the next edge's first point.
                    yield return Vector2.Lerp(leadingVertex, trailingVertex, (float)positionCount / ringCount);
                }
            }
        }
    }
}
