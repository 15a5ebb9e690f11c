using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Specialization of GameClient for the Velocity game.
/// Handles coordination of models, controllers, and views in a way that is specific to this experience, while also being generic enough for reuse on other games.
/// This is the main "traffic controller" of the Velocity game.
/// </summary>
public class VelocityClient : GameClient
{
	public const string PrefsPrefix = "VL_"; // Common prefix added to player prefs

	/// <summary>
	/// Lock taken in Start that holds the controls until the match starts or the local player joins
	/// a match already in play; it is released at most once and then nulled.
	/// </summary>
	private Requisition initialRequiredControlsLock;


	#region Properties

	/// <summary>
	/// The version associated with the game.  Indicates backward-incompatible changes between versions.
	/// </summary>
	public static readonly Version Version = new Version( 1, 1, 0 );


	/// <summary>
	/// Whether the local player is allowed to ask questions during this game.
	/// </summary>
	public bool AllowsQuestionAsking { get; set; }

	/// <summary>
	/// Whether the local player is allowed to shoot gooping-projectiles during this game.
	/// </summary>
	public bool AllowsGooping { get; set; }

	#endregion

	#region Unity event methods

	protected override void Awake()
	{
		base.Awake();

		this.AllowsQuestionAsking = true;
		this.AllowsGooping = true;

		// Select the initial control scheme based on local player profile settings, if any.
		switch( LocalPlayerProfile.ControlScheme )
		{
			case "MouseAndKeyboard":
			{
				this.ControlScheme = FindObjectOfType<MouseAndKeyboardControlScheme>();
				this.Controls = Controls.MouseAndKeyboard;
				if( LocalPlayerProfile.InvertedMouseLook == 1 )
				{
					( this.ControlScheme as MouseAndKeyboardControlScheme ).invertLook = true;
				}
				break;
			}

			case "TiltAndTurn":
			{
				this.ControlScheme = FindObjectOfType<TiltControlScheme>();
				this.Controls = Controls.TiltAndTurn;
				break;
			}

			case "SlideAndTap":
			{
				this.ControlScheme = FindObjectOfType<DualFieldControlScheme>();
				this.Controls = Controls.SlideAndTap;
				break;
			}

			// If anything else is specified, or no preference is specified (i.e. guest), use the default control scheme.
			default:
			{
				this.ControlScheme = FindObjectOfType<DualFieldControlScheme>();
				this.Controls = Controls.Default;
				break;
			}
		}

		// Local player controls default to locked until the game starts.
		this.ControlsLock = new Availability(
			()=>
				this.ControlScheme.IsLocked = false,
			()=>
				this.ControlScheme.IsLocked = true
		);


		// The report is only read, created or saved once a match is provided, because matching it
		// to an unfinished one needs the game room id.
		FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>(( match )=>
			{
				bool continuingGameReport = false;
				// A leftover report means an earlier session never reached MatchEnded; an early
				// disconnect deletes it, so this covers sessions that stopped after the countdown.
				string unfinishedGameReportXml = PlayerPrefs.GetString( PrefsPrefix + "UnfinishedGameReport", null );
				if( !string.IsNullOrEmpty( unfinishedGameReportXml ) )
				{
					try
					{
						GameReport unfinishedGameReport = GameReport.Parse( unfinishedGameReportXml );

						// Continue with the previous game report if it's from the same game and same player.
						if( unfinishedGameReport.GameID == match.GameRoom.gameRoomId &&
							unfinishedGameReport.GameName == LocalPlayerProfile.GameName )
						{
							this.GameReport = unfinishedGameReport;
							continuingGameReport = true;
						}
						// Otherwise, track an unfinished game report.
						else
						{
							// We assume the game ended at the last answer time (if there were any answers) or the game start time.
							DateTime gameEndTime;
							if( unfinishedGameReport.QuestionReports.Count > 0 )
							{
								gameEndTime = unfinishedGameReport.QuestionReports.Last().AnswerTimestamp;
							}
							else
							{
								gameEndTime = unfinishedGameReport.GameStartTime;
							}
							unfinishedGameReport.AddEndTime( gameEndTime );

							// Add the unfinished game report to unsent game reports.
							List<string> unsentGameReports = PlayerPrefsX.GetStringArray( PrefsPrefix + "UnsentGameReports", "|" ).ToList();
							unsentGameReports.Add( unfinishedGameReport.ToString() );
							PlayerPrefsX.SetStringArray( PrefsPrefix + "UnsentGameReports", unsentGameReports.ToArray(), "|" );

							// Add unfinished game report to general game report history.
							List<string> allGameReports = PlayerPrefsX.GetStringArray( PrefsPrefix + "GameReports", "|" ).ToList();
							allGameReports.Add( unfinishedGameReport.ToString() );
							PlayerPrefsX.SetStringArray( PrefsPrefix + "GameReports", allGameReports.ToArray(), "|" );

							PlayerPrefs.Save();
							// Clearing the report sends the flow to the new-report branch below,
							// so a stale report is never continued into another game.
							this.GameReport = null;
						}
					}
					catch( ArgumentException exception )
					{
						// Only ArgumentException is caught here; the bad value is then overwritten
						// because a report is always saved just below.
						Debug.LogWarning( string.Format( "Deleting invalid unfinished game report.\n{0}", exception ) );
					}
				}

				// Starting a new game report...
				if( this.GameReport == null )
				{
					this.GameReport = new GameReport(
						gameName: LocalPlayerProfile.GameName,
						profileID: LocalPlayerProfile.ProfileId,
						gameID: match.GameRoom.gameRoomId,
						startTime: DateTime.Now
					);
				}
				// Saved right away so that a crash before MatchEnded leaves a report that the next
				// launch can recover.
				PlayerPrefs.SetString( PrefsPrefix + "UnfinishedGameReport", this.GameReport.ToString() );
				PlayerPrefs.Save();

				// Capture relevant match events.
				match.PlayerJoined += ( sender, e )=>
					{
						if( e.IsLocalPlayer )
						{
							// Let the authentication menu know that it can be bypassed.
							StateStore.Set<bool>( "Bypass Authentication Menu", true );

							// If the match had already started, resume play if we were waiting for it.
							if( ( match.Phase == MatchPhase.Play ||
								match.Phase == MatchPhase.PlayFinishing ) && this.initialRequiredControlsLock != null )
							{
								// Covers joining mid-match, when MatchStarted has already fired
								// and would never release the initial lock.
								this.initialRequiredControlsLock.Relinquish();
								this.initialRequiredControlsLock = null;
							}

							// Once the local player has joined, disable this object's audio listener.
							AudioListener audioListener = GetComponent < AudioListener >();
							if( audioListener != null )
							{
								audioListener.enabled = false;
							}
						}
					};

				match.MatchStarted += ( sender, e )=>
					{
						// Wait until the match is ready to start before resuming play.
						// The lock is established in Start so it can always be relinquished here.
						if( this.initialRequiredControlsLock != null )
						{
							this.initialRequiredControlsLock.Relinquish();
							this.initialRequiredControlsLock = null;
						}

						// Start tracking the game report.
						if( this.GameReport != null &&
							!continuingGameReport )
						{
							this.GameReport.SetStartTime( DateTime.Now );
						}
					};

				match.PlayerScored += ( sender, e )=>
					{
						// Update the game report.
						this.GameReport.ClearScoreReports(); // Just in case any current scores were already added.
						foreach( KeyValuePair<string, int> playerScore in match.GetPlayerScores() )
						{
							this.GameReport.AddScoreReport( new ScoreReport( playerScore.Key, playerScore.Value ) );
						}
					};

				match.MatchEnded += ( sender, e )=>
					{
						// Stop tracking the game report.
						this.GameReport.AddEndTime( DateTime.Now );
						int? localPlayerScore = match.GetPlayerScore( LocalPlayerProfile.GameName );
						// A null score means the local player has no entry, so the score is not
						// added or finalized, but the report is still saved.
						if( localPlayerScore != null )
						{
							this.GameReport.AddGameScore( localPlayerScore.Value );
							this.GameReport.FinalizeScores();
						}

						// Save the game report.
						List<string> allGameReports = PlayerPrefsX.GetStringArray( PrefsPrefix + "GameReports", "|" ).ToList();
						allGameReports.Add( this.GameReport.ToString() );
						PlayerPrefsX.SetStringArray( PrefsPrefix + "GameReports", allGameReports.ToArray(), "|" );
						List<string> unsentGameReports = PlayerPrefsX.GetStringArray( PrefsPrefix + "UnsentGameReports", "|" ).ToList();
						unsentGameReports.Add( this.GameReport.ToString() );
						PlayerPrefsX.SetStringArray( PrefsPrefix + "UnsentGameReports", unsentGameReports.ToArray(), "|" );
						PlayerPrefs.DeleteKey( PrefsPrefix + "UnfinishedGameReport" );

						PlayerPrefs.Save();

						// Release and show the cursor, and lock the controls.
						Cursor.lockState = CursorLockMode.None;
						Cursor.visible = true;
						this.ControlScheme.IsLocked = true;

						// Disconnect from the game server if no rematch is expected or its port is already known.
						if( !match.ExpectsRematch ||
							match.RematchPort > 0 )
						{
							this.Disconnect();
						}
						// Otherwise, wait a bit to see if a rematch port arrives.
						else
						{
							Timer rematchWaitTimer = Timer.StartNew( FindObjectOfType<TimeProvider>(), 15f );
							// Each tick checks for the port and stops the timer early once it
							// arrives; otherwise Stopped disconnects when the wait runs out.
							rematchWaitTimer.Ticked += ( waitSender, waitArgs )=>
							{
								if( match.RematchPort > 0 )
								{
									rematchWaitTimer.Clear();
									this.Disconnect();
								}
							};
							rematchWaitTimer.Stopped += ( waitSender, waitArgs )=>
							{
								this.Disconnect();
							};
						}
					};

				// Wipe the unfinished game report if we get disconnected early.
				this.Disconnected += ( sender, e )=>
					{
						// A disconnect before play has started has no progress worth recovering,
						// so the unfinished report is discarded. From Play onward it is kept for
						// recovery.
						if( match.Phase == MatchPhase.PlayersRequired ||
							match.Phase == MatchPhase.PlayersJoining ||
							match.Phase == MatchPhase.Countdown )
						{
							PlayerPrefs.DeleteKey( PrefsPrefix + "UnfinishedGameReport" );
						}
					};
			}
		);
	}

	protected override void Start()
	{
		base.Start();

		// Hold up play until requirements are retrieved & everything else is ready.
		this.initialRequiredControlsLock = ControlsLock.Require();

		// Get the controls requirements.
		GameService gameService = FindObjectOfType<GameService>();
		this.RequestXml(
			new WWW( gameService.RequirementsUrl ),
			( requirementsXml )=>
			{
				StateStore.Set<XDocument>( "Requirements", requirementsXml );

				// Once the controls requirements are retrieved, connect to the match.
				this.Connect();
			},
			( exception )=>
			{
				Debug.LogWarning( string.Format( "Failed to retrieve requirements XML.\n[URL] {0}\n[Exception] {1}", gameService.RequirementsUrl, exception ) );

				// Even if there was a failure, connect to the match.
				this.Connect();
			}
		);
	}

	#endregion

	#region Virtual methods

	protected override Version GetVersion()
	{
		return Version;
	}

	#endregion
}
