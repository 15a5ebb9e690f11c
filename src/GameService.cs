using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Client for the game web service. Requests are pipe-delimited text sent as
/// "o=&lt;GameId&gt;|&lt;3-digit command&gt;|&lt;content&gt;".
/// </summary>
public abstract class GameService :
	MonoBehaviour
{
	const string TestConnectionUrl = "https://cache.obrono.com/crossdomain.xml";

	#region Instance Properties

	public DeploymentEnvironment Environment { get {
			// Production is used unless the state store says otherwise.
			var environment = StateStore.Get<DeploymentEnvironment>("Deployment Environment", DeploymentEnvironment.Production);

			return environment;
		} }
	public abstract string GameId { get; }
	public abstract int ProductId { get; }
	public string ServiceUrl { get { 
			string serviceUrl;
			// A custom URL in the state store overrides the one chosen by environment.
			if(!StateStore.TryGetValue<string>("Custom Game Service URL", out serviceUrl))
				serviceUrl = GetServiceUrl(this.Environment);
			return serviceUrl;
		} }
	public string ServiceReferenceName { get {
			// An empty custom URL counts as unset here, while ServiceUrl's TryGetValue would still
			// use it; the two can disagree.
			if(StateStore.Get<string>("Custom Game Service URL", string.Empty) != string.Empty)
				return "custom";
			return this.Environment == DeploymentEnvironment.Production ? "prod" : "dev";
	} }
	public string RequirementsUrl { get { return GetRequirementsUrl(this.Environment); } }
	public string GameplayHost { get { return GetGameplayHost(this.Environment); } }
	public string StoreUrl { get { return GetStoreUrl(DistributionService.None); } }

	#endregion

	#region Instance Methods

	/// <summary>
	/// Gets the endpoint URL to which to send commands to the game service.
	/// </summary>
	/// <returns>The service URL.</returns>
	/// <param name="environment">Environment.</param>
	protected abstract string GetServiceUrl (DeploymentEnvironment environment);

	/// <summary>
	/// Gets the requirements URL.
	/// </summary>
	/// <returns>The requirements URL.</returns>
	/// <param name="environment">Environment.</param>
	protected abstract string GetRequirementsUrl (DeploymentEnvironment environment);

	/// <summary>
	/// Gets the name of the gameplay host.
	/// </summary>
	/// <returns>The gameplay host.</returns>
	/// <param name="environment">Environment.</param>
	protected abstract string GetGameplayHost (DeploymentEnvironment environment);

	/// <summary>
	/// Gets the URL to which to send respective user to enjoy the game themselves.
	/// </summary>
	/// <returns>The store URL.</returns>
	/// <param name="store">Store.</param>
	protected abstract string GetStoreUrl (DistributionService store);

	/// <summary>
	/// Determines if there is an open connection to the game service.
	/// </summary>
	/// <param name="callback">Action to execute in the presence of a connection.</param>
	public void TestConnection (Action<bool> callback) {
		// Any successful fetch counts as online; any failure reports false.
		this.Request(new WWW(TestConnectionUrl), www =>	callback(true),
			exception => callback(false)
		);
	}

	/// <summary>
	/// Asks the game's service to validate the player's credentials.
	/// </summary>
	/// <param name="username">Username.</param>
	/// <param name="password">Password.</param>
	/// <param name="includeProfileData">Whether to include the player's profile data in the response.</param>
	/// <param name="callback">Success callback giving the response to the command.</param>
	/// <param name="errback">Failure callback giving information about encountered errors.</param>
	public void RequestUserAuthentication (string username, string password,
			bool includeProfileData, Action<string> callback, Action<string> errback)
	{
		SendCommand(GameServiceCommand.ValidatePlayer,
			"|".Join(username, password, includeProfileData ? 1 : 0),
			callback, errback
		);
	}

	/// <summary>
	/// Requests the game servers for the specified version, on behalf of the player with the specified game name.
	/// </summary>
	/// <param name="gameName">The player's game name.</param>
	/// <param name="version">Version.</param>
	/// <param name="callback">Success callback giving the response to the command.</param>
	/// <param name="errback">Failure callback giving information about encountered errors.</param>
	public void RequestGameServers (string gameName, Version version,
			Action<string> callback, Action<string> errback)
	{
		SendCommand(GameServiceCommand.SelectSomeGameServers,
			"|".Join(gameName, this.ProductId, -99, version),
			callback, errback
		);
	}

	/// <summary>
	/// Requests the game servers for the specified version, on behalf of the player with the specified game name.
	/// </summary>
	/// <param name="gameName">The player's game name.</param>
	/// <param name="version">Version.</param>
	/// <param name="callback">Callback.</param>
	/// <param name="errback">Errback.</param>
	public void RequestGameServers (string gameName, Version version,
			Action<int, IEnumerable<GameRoom>> callback, Action<string> errback)
	{
		SendCommand(GameServiceCommand.SelectSomeGameServers,
			"|".Join(gameName, this.ProductId, -99, version), 
			responseText => { 
				try {
					var parsedMatches = ParseMatches(responseText);
					callback(parsedMatches.Count, parsedMatches);
				} catch(Exception exception) { errback(exception.ToString()); }
			},
			errback
		);
	}

	List<GameRoom> ParseMatches(string matchesText)
	{
		// Index 1 holds the room count and rooms start at index 2. Each room is 19 fields, so room
		// i starts at 19*i+2, e.g. room 1 starts at index 21. Too few fields throws
		// IndexOutOfRange.
		var components = matchesText.Split('|');

		int count = int.Parse(components[1]);
		var results = new List<GameRoom>(count);

		for(int i = 0; i < count; ++i)
		{
			const int componentLength = 19;

			const int idOffset = 0,
				TitleOffset = 1,
				TypeOffset = 2,
				PasswordProtectedOffset = 3,
				StatusOffset = 4,
				DedServerOffset = 5,
				ConnectedCountOffset = 6,
				MaximumPlayersOffset = 7,
				AdvertisedAccessOffset = 8,
				AdvertisedMapOffset = 9,
				GameLengthOffset = 10,
				WorldIdOffset = 11,
				MissionOffset = 12,
				TopicIdOffset = 13,
				LevelIdOffset = 14,
				ExternalIpOffset = 15,
				InternalIpOffset = 16,
				PortOffset = 17,
				ClientsOffset = 18;
			
			// Field 8, advertised access, and field 9, advertised map, are skipped.
			int startIndex = componentLength * i + 2;
			int gameLengthInMinutes;

			results.Add(new GameRoom {
				gameRoomId = int.Parse(components[startIndex + idOffset]),
				roomName = components[startIndex + TitleOffset],
				roomType = int.Parse(components[startIndex + TypeOffset]),
				passwordProtected = components[startIndex + PasswordProtectedOffset] != "0",
				status = int.Parse(components[startIndex + StatusOffset]),
				dedServer = bool.Parse(components[startIndex + DedServerOffset]),
				playerCount = int.Parse(components[startIndex + ConnectedCountOffset]),
				maxPlayers = int.Parse(components[startIndex + MaximumPlayersOffset]),

				// the advertised game length is not always an integer value
				gameLengthInMinutes = int.TryParse(components[startIndex + GameLengthOffset], out gameLengthInMinutes) ?
					gameLengthInMinutes :
					0,

				worldId = int.Parse(components[startIndex + WorldIdOffset]),
				mission = components[startIndex + MissionOffset],
				topicId = int.Parse(components[startIndex + TopicIdOffset]),
				levelId = components[startIndex + LevelIdOffset],
				externalAddress = components[startIndex + ExternalIpOffset],
				internalAddress = components[startIndex + InternalIpOffset],
				port = int.Parse(components[startIndex + PortOffset]),
				clientNames = components[startIndex + ClientsOffset].Replace(",", ", ")
			});
		}

		return results;
	}

	/// <summary>
	/// Asks the game's service to create a new game room.
	/// </summary>
	/// <param name="callback">Success callback giving the response to the command.</param>
	/// <param name="errback">Failure callback giving information about encountered errors.</param>
	public void RequestNewGameRoom (string roomName, string mapName, int duration,
			string password, int adminStartOverride, Version productVersion,
			int maxPlayers, string webService, int playerThreshold, string teamMode,
			int worldId, int packId, int topicId, IEnumerable<int> skillIds,
			Action<string> callback, Action<string> errback)
	{
		SendCommand(GameServiceCommand.CreateGameRoom,
			"|".Join(
				roomName, mapName, duration, password, adminStartOverride, productVersion,
				maxPlayers, webService, playerThreshold, teamMode, worldId, packId, topicId, 
				skillIds.JoinWith(",")
			),
			callback, errback
		);
	}

	public void RequestEndGameRoom (string ipAddress, int port,
			Action<string> callback, Action<string> errback)
	{
		SendCommand(GameServiceCommand.EndGameRoom,
			"|".Join(ipAddress, port),
			callback, errback
		);
	}
	
	/// <summary>
	/// Asks the game's service to send the player a password reminder e-mail.
	/// </summary>
	/// <param name="username">Username.</param>
	/// <param name="callback">Success callback giving the response to the command.</param>
	/// <param name="errback">Failure callback giving information about encountered errors.</param>
	public void RequestPasswordReminderEmail (string username,
		Action<string> callback, Action<string> errback)
	{
		SendCommand(GameServiceCommand.SendPassword, username,
			callback, errback
		);
	}

	/// <summary>
	/// Sends the player's updated profile to the game's service.
	/// </summary>
	/// <param name="callback">Success callback giving the response to the command.</param>
	/// <param name="errback">Failure callback giving information about encountered errors.</param>
	public void SendUpdatedPlayerProfile (string publisher, string platform, int profileId,
			string username, string password, string email, string first, string last,
			string gamename, string gender, string grade,
			Action<string> callback, Action<string> errback)
	{
		SendCommand(GameServiceCommand.UpdatePlayer,
			"|".Join(publisher, platform, profileId, username,
				password, email, first, last, gamename, gender, grade),
			callback, errback
		);
	}

	/// <summary>
	/// Sends the status of the game room to the game's service.
	/// </summary>
	/// <param name="gameRoom">Game room.</param>
	/// <param name="version">Version.</param>
	/// <param name="callback">Success callback giving the response to the command.</param>
	/// <param name="errback">Failure callback giving information about encountered errors.</param>
	public void SendGameStatus (GameRoom gameRoom, Version version,
		Action<string> callback, Action<string> errback)
	{
		SendCommand(GameServiceCommand.UpdateGameServer,
			"|".Join(gameRoom, "Version", version),
			callback, errback
		);
	}

	/// <summary>
	/// Sends the final data of a played game to the game's service.
	/// </summary>
	/// <param name="report">Report of the played game.</param>
	/// <param name="mission">Mission played.</param>
	/// <param name="callback">Success callback giving the response to the command.</param>
	/// <param name="errback">Failure callback giving information about encountered errors.</param>
	public void SendGameReport (GameReport report, Mission mission,
			Action<string> callback, Action<string> errback)
	{
		const GameServiceCommand command = GameServiceCommand.SendGameReport;
		const String delimiter = "|";

		var missionId = (int) mission;
		// Truncated to whole seconds; e.g. 90.7s is sent as 90.
		var gameTimeInSeconds = (int) report.GameDuration.TotalSeconds;

		// The field order and constants are positional. A duration of 0 seconds sets the flag
		// after Disconnect to 1.
		SendCommand(command,
			delimiter.Join(
				(int) ReportSection.Information, report.GameName, string.Empty, missionId, (int) Statistic.TimeOnTask, gameTimeInSeconds,
				missionId, (int) Statistic.TotalScore, report.GameScore, missionId, (int) Statistic.Disconnect, gameTimeInSeconds == 0 ? 1 : 0,
				(int) ReportSection.Statistics, report.GameName, report.ToPipedServiceString(), string.Empty, "|"
			),
			callback, errback
		);
	}

	/// <summary>
	/// Sends the specified command to the game's service.
	/// </summary>
	/// <param name="command">Command to execute.</param>
	/// <param name="content">Data to include with the command.</param>
	/// <param name="callback">Success callback giving the response to the command.</param>
	/// <param name="errback">Failure callback giving information about encountered errors.</param>
	void SendCommand (GameServiceCommand command, string content,
		Action<string> callback, Action<string> errback)
	{
		// The command number is zero-padded to three digits, e.g. 7 becomes "007".
		var commandId = ((int) command).ToString("D3");
		var requestString = "o={0}|{1}|{2}".Format(GameId, commandId, content);
		var body = Encoding.UTF8.GetBytes(requestString);

		this.RequestText(new WWW(ServiceUrl, body),
			responseText => {
				// The service returns errors inside a normal response, prefixed "o=$", with the
				// code in field 1 and a message in field 2. Only transport failures reach errback
				// directly. A refused profile update goes to its callback, which shows the refusal.
				if(responseText.StartsWith("o=$") && command != GameServiceCommand.UpdatePlayer) {

					var components = responseText.Split(new [] { "|" }, StringSplitOptions.None);
					errback("Command {0} ({1}) failed at {2} game service with {3} ({4}).\n[URL] {5}\n[Request] {6}\n[Response] {7}"
						.Format(commandId, command, this.Environment,
							components.Length >= 2 ? "error {0}".Format(components[1]) : "an unknown error",
							components.Length >= 3 ? components[2] : "unexpected error format",
							this.ServiceUrl,
							requestString,
							responseText
						));
					return;
				}
				callback(responseText);
			},
			errback
		);
	}

	#endregion
}
