using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	/// <summary>The client's menus, through the "Main Menu" scene as the player's table builds it, driven as the player drives them.</summary>
	[Collection("services")]
	public class MenuTests
	{
		readonly ServicesStandIn services;

		public MenuTests(ServicesStandIn services)
		{
			this.services = services;
			Play.Fresh();
			Engine.LoadSceneNow("Main Menu");
		}

		/// <summary>
		/// Single throws on no match or on two, so every lookup also checks that the name is unique
		/// on screen.
		/// </summary>
		static T Widget<T>(string name) where T : Component { return Object.FindObjectsOfType<T>().Single(w => w.name == name); }

		/// <summary>
		/// Unlike Widget, this never throws, so it can test for absence.
		/// </summary>
		static bool Shown<T>(string name) where T : Component { return Object.FindObjectsOfType<T>().Any(w => w.name == name); }

		static string TextOf(string name) { return Widget<Text>(name).text; }

		static PlayerProfile Profile { get { return Object.FindObjectOfType<PlayerProfile>(); } }

		static GameService Service { get { return Object.FindObjectOfType<GameService>(); } }

		/// <summary>A UI control pressed (then 0.2 s: menus move in 0.1 s).</summary>
		static void Click(string name)
		{
			Assert.True(Widget<Selectable>(name).Press(), "cannot click " + name);
			Play.Frames(12);
		}

		/// <summary>Text typed in an input field (then a frame: what it removes goes at the frame's end).</summary>
		static void Type(string name, string text)
		{
			Assert.True(Widget<InputField>(name).TypeText(text), "cannot type in " + name);
			Play.Frames(1);
		}

		/// <summary>A 3D menu button, pointed at through the camera and clicked with the mouse: the player's "click".</summary>
		static void Point(string name)
		{
			// Checks that the button exists, and only once, before the player's own "click" looks
			// it up by name.
			Widget<ColliderButton>(name);
			UnityPlayer.Player.Run("click " + name);
			Play.Frames(12);
		}

		/// <summary>The introduction (rings fall, branding fades), then the sign-in form.</summary>
		static void SignIn(string user, string password, bool remember = false)
		{
			// Ten half-second frames, 5 s in all, cover the introduction.
			Play.Frames(10, 0.5f);
			Type("Username", user);
			Type("Password", password);
			// A click flips the toggle, so it is clicked only when it differs from the wanted
			// state.
			if (Widget<Toggle>("Remember Me Toggle").isOn != remember)
				Click("Remember Me Toggle");
			// The handlers go on before the click so that none of the answers sign-in brings is
			// missed.
			int balances = 0, owned = 0, equipped = 0;
			Profile.TokenBalanceChanged += (profile, balance) => balances++;
			Profile.OwnedRewardsChanged += (profile, rewards) => owned++;
			Profile.EquippedRewardsChanged += (profile, rewards) => equipped++;
			Click("Sign In Button");
			// The main menu welcomes the player and asks for the player's rewards: balance, owned and equipped.
			Play.Until(() => TextOf("Welcome Text").StartsWith("Welcome ") && balances >= 2 && owned >= 1 && equipped >= 1);
		}

		/// <summary>Quits the game and starts it again on the same saved PlayerPrefs.</summary>
		static void Restart()
		{
			Engine.Quit();
			// The path is read before Play.Fresh and set again after it, so the restarted game
			// reads the prefs the first run saved.
			var saved = Application.persistentDataPath;
			Play.Fresh();
			Application.persistentDataPath = saved;
			Engine.LoadSceneNow("Main Menu");
		}

		static void ChooseFractions()
		{
			// Sets the profile directly instead of through the curriculum menu; pack 5 is the one
			// the curriculum menu gives topic 12.
			Profile.SubjectId = "MH";
			Profile.LevelId = "G5";
			Profile.TopicId = 12;
			Profile.PackId = 5;
			Profile.SkillIds = new[] { 101, 102 };
		}

		/// <summary>A room as its dedicated server's heartbeat (8020) registers it.</summary>
		static void Register(string name, int port, int players = 1, bool password = false, int type = 0, string clientNames = "GraceSpeed")
		{
			// Status 1 and room for more players make the room open unless a test passes a
			// password or a full player count.
			var room = new GameRoom { roomName = name, roomType = type, passwordProtected = password, status = 1, dedServer = true, playerCount = players,
				maxPlayers = 8, clientNames = clientNames, mission = "Space Arena Client", port = port, internalAddress = "127.0.0.1", externalAddress = "127.0.0.1" };
			string answer = null;
			// Both callbacks fill the answer, so the wait also ends on an error, and the assertion
			// then shows the message.
			Service.SendGameStatus(room, VelocityClient.Version, text => answer = text, message => answer = message);
			Play.Until(() => answer != null);
			Assert.StartsWith("o=@|", answer);
		}

		/// <summary>The player wears the first preset and that suit, as saved before.</summary>
		static void Wear(string gameName, int suit)
		{
			var rewards = RewardsService.rewardsService;
			var preset = (PresetReward)rewards.GetReward(3434);
			string worn = null;
			// Nine preset parts and the suit, ten rewards in all, as many as the defaults worn in
			// the appearance test.
			rewards.SaveEquippedRewards(gameName, new Reward[] { preset.Background, preset.Ear, preset.Extra, preset.Eye, preset.Hair, preset.Head, preset.Mouth,
				preset.Nose, preset.Shirt, rewards.GetReward(suit) }, text => worn = text, message => throw new Exception(message));
			Play.Until(() => worn != null);
		}

		/// <summary>The review list's report buttons, in their order.</summary>
		static string[] ReportButtons()
		{
			// FindObjectsOfType gives no defined order, so the buttons are sorted by sibling index
			// to match the order shown.
			return Object.FindObjectsOfType<Button>().Where(button => button.name.StartsWith("Report Button for Match"))
				.OrderBy(button => button.transform.GetSiblingIndex()).Select(button => button.name).ToArray();
		}

		static bool InScene(string scene) { return SceneManager.GetActiveScene().name == scene; }

		[Fact]
		public void AWrongPasswordShowsTheServicesErrorTheReminderAnswersAndSignOutReturnsToSignIn()
		{
			Play.Frames(10, 0.5f);
			Type("Username", "ada");
			Type("Password", "nope");
			Click("Sign In Button");
			// Waits for the progress text to give way to the service's answer.
			Play.Until(() => TextOf("Sign In Message") != "Signing in...");
			Assert.Equal("Invalid username or password", TextOf("Sign In Message"));

			Click("Password Reminder Button");
			Play.Until(() => TextOf("Sign In Message") != "Sending a password reminder...");
			Assert.Equal("Password reminder sent to ada@example.com", TextOf("Sign In Message"));

			Type("Password", "ada12345");
			Click("Sign In Button");
			Play.Until(() => TextOf("Welcome Text") == "Welcome AdaRacer!");
			Assert.False(Shown<InputField>("Username"));

			Click("Sign Out Button");
			Play.Frames(10, 0.5f);
			Assert.True(Widget<Button>("Sign In Button").IsInteractable());
			// Signing out empties the welcome text.
			Assert.Equal(string.Empty, TextOf("Welcome Text"));
		}

		[Fact]
		public void TheCurriculumChosenIsKeptInTheProfileAfterARestart()
		{
			SignIn("ada", "ada12345", remember: true);
			Point("Curriculum Button");
			Play.Until(() => Shown<Toggle>("MH"));
			Click("MH");
			Click("G5");
			Click("12");
			Click("Select All Skills Button");
			Assert.Equal("Deselect all", TextOf("Select All Skills Button Label"));

			Restart();
			SignIn("ada", "ada12345", remember: true);
			Assert.Equal("MH", Profile.SubjectId);
			Assert.Equal("G5", Profile.LevelId);
			Assert.Equal(12, Profile.TopicId);
			Assert.Equal(5, Profile.PackId);
			// Order is ignored; 103 is there because "Select all" takes every skill of the topic,
			// not only ChooseFractions' 101 and 102.
			Assert.Equal(new[] { 101, 102, 103 }, Profile.SkillIds.OrderBy(id => id));
			Point("Curriculum Button");
			Play.Until(() => Shown<Toggle>("103"));
			Assert.All(new[] { "MH", "G5", "12", "101", "102", "103" }, name => Assert.True(Widget<Toggle>(name).isOn, name));
			Assert.False(Shown<Text>("Curriculum Not Set Message"));
		}

		[Fact]
		public void PlayWithoutACurriculumOpensTheCurriculumMenu()
		{
			SignIn("ada", "ada12345");
			Point("Play Button");
			Assert.Equal("Choose a subject, level, topic and skills to play.", TextOf("Curriculum Not Set Message"));
			Assert.False(Shown<Button>("Play Now Button"));
		}

		[Fact]
		public void PlayNowJoinsTheFirstOpenRoom()
		{
			SignIn("ada", "ada12345");
			ChooseFractions();
			// Only the third room is open: the first has a password and the second has 8 of its 8
			// players.
			Register("Locked race", 28201, password: true);
			Register("Packed race", 28202, players: 8);
			Register("Open race", 28203);
			List<GameRoom> rooms = null;
			Service.RequestGameServers("AdaRacer", VelocityClient.Version, (count, listed) => rooms = listed.ToList(), message => throw new Exception(message));
			Play.Until(() => rooms != null);
			var host = Service.GameplayHost;

			Point("Play Button");
			Click("Play Now Button");
			Play.Until(() => InScene("Space Arena Client"));
			Assert.Equal(host, StateStore.Get<string>("Join Host"));
			// The service may also list rooms from other tests, so the expected port is the first
			// open room in the service's own order, not a fixed 28203.
			Assert.Equal(rooms.First(room => room.status < 2 && room.playerCount < room.maxPlayers && !room.passwordProtected).port, StateStore.Get<int>("Join Port"));
		}

		[Fact]
		public void TheRoomListShowsRoomsFiltersByAWordAndJoinsWithAPasswordAndATeam()
		{
			SignIn("ada", "ada12345");
			ChooseFractions();
			Register("Comet club", 28211, password: true, type: VisorData.GameModeType.CTF);
			Register("Meteor dash", 28212);
			Register("Asteroid crowd", 28213, players: 8);
			// A full room is still listed when the player is among its client names; the one
			// without her is not.
			Register("Asteroid friends", 28214, players: 8, clientNames: "GraceSpeed,AdaRacer");

			Point("Play Button");
			Point("Search Rooms Button");
			Play.Until(() => Shown<Text>("Room Name") && Object.FindObjectsOfType<Text>().Any(text => text.text == "Asteroid friends"));
			var listed = Object.FindObjectsOfType<Text>().Where(text => text.name == "Room Name").Select(text => text.text).ToList();
			Assert.Contains("Comet club", listed);
			Assert.Contains("Meteor dash", listed);
			Assert.DoesNotContain("Asteroid crowd", listed);

			// "COMET" finds "Comet club", so the filter ignores case.
			Type("RoomFilter", "COMET");
			Assert.Equal("Comet club", Widget<Text>("Room Name").text);
			Click("Gameroom Button(Clone)");
			Assert.Equal("Gameroom is password protected.", TextOf("Room Password Headline"));
			Assert.Equal("This is a team game.", TextOf("Team Headline"));
			Type("RoomPassword", "secret");
			// The test expects team button "2" to join as "Red".
			Click("2");
			Click("Join Room Button");
			Play.Until(() => InScene("Space Arena Client"));
			Assert.Equal(28211, StateStore.Get<int>("Join Port"));
			Assert.Equal("secret", StateStore.Get<string>("Join Password"));
			Assert.Equal("Red", StateStore.Get<string>("Join Team"));
		}

		[Fact]
		public void CreateRoomStartsARoomAndJoinsIt()
		{
			SignIn("ada", "ada12345");
			ChooseFractions();
			Point("Play Button");
			Point("Search Rooms Button");
			Click("Create Room Button");
			Assert.Equal("Creating new room...", TextOf("Create Room Button Label"));
			// Creating a room starts a server process, hence the longer wait.
			Play.Until(() => InScene("Space Arena Client"), 90f);
			var port = StateStore.Get<int>("Join Port");
			Assert.True(services.ServerPids.ContainsKey(port));
			// The room's server goes: it would keep its port.
			using (var server = System.Diagnostics.Process.GetProcessById(services.ServerPids[port]))
				server.Kill(true);
		}

		[Fact]
		public void ReviewListsThePlayersReportsAndShowsASummaryAndTheWrongAnswers()
		{
			// The doubled braces come out of string.Format as "{0}", left for a later format.
			const string images = "https://content.learning.example/curriculum/pack_5/images/12/31/{0}/{1}/{{0}}";
			var start = new DateTime(2026, 12, 1, 9, 30, 0);
			// A question's four answers are item * 10 + 1 to 4; for item 5001 they run 50011 to
			// 50014, and an answer is wrong when the chosen one is not the correct one.
			Func<int, int, int, int, int, QuestionReport> question = (item, correct, chosen, skill, second) => new QuestionReport(item, correct, chosen,
				Enumerable.Range(1, 4).Select(i => item * 10 + i).ToArray(), start.AddSeconds(second), start.AddSeconds(second + 9), QuestionSource.Velocity, 5, skill,
				string.Format(images, skill, item));
			var older = new GameReport("AdaRacer", 1001, 120, 77, start, TimeSpan.FromSeconds(200), true,
				new[] { question(5001, 50011, 50012, 101, 10), question(5002, 50022, 50022, 101, 30), question(5003, 50033, 50031, 102, 50) },
				new[] { new ScoreReport("AdaRacer", 120), new ScoreReport("GraceSpeed", 90) });
			var newer = new GameReport("AdaRacer", 1001, 60, 78, start.AddDays(1), TimeSpan.FromSeconds(40), true, new QuestionReport[0], new ScoreReport[0]);
			var someoneElses = new GameReport("GraceSpeed", 1002, 90, 77, start, TimeSpan.FromSeconds(200), true, new QuestionReport[0], new ScoreReport[0]);
			// The other player's report is stored too and must not be listed for AdaRacer.
			PlayerPrefsX.SetStringArray("VL_GameReports", new[] { older.ToString(), someoneElses.ToString(), newer.ToString() }, "|");

			SignIn("ada", "ada12345");
			Point("Review Button");
			// The newer match comes first.
			Assert.Equal(new[] { "Report Button for Match 78 on " + start.AddDays(1), "Report Button for Match 77 on " + start }, ReportButtons());

			Click("Report Button for Match 77 on " + start);
			Play.Until(() => Shown<Text>("Questions Answered"));
			// 5001 and 5003 were answered wrong and 5002 right: 3 answered, 1 correct, 2
			// incorrect, and 1 of 3 shows as 33 percent.
			Assert.Equal(new[] { "3", "1", "2", "33", "120" }, new[] { "Questions Answered", "Correct Answers", "Incorrect Answers", "Percent Correct", "Total Score" }.Select(TextOf));
			var wrong = Object.FindObjectsOfType<QuestionReportPresenter>().OrderBy(presenter => presenter.name).ToArray();
			Assert.Equal(new[] { "01", "02" }, wrong.Select(presenter => presenter.name));
			Assert.Equal(new[] { 5001, 5003 }, wrong.Select(presenter => presenter.questionReport.QuestionID));
			Assert.All(wrong, presenter => Assert.Equal(300, presenter.questionImage.texture.height));
		}

		[Fact]
		public void ADeletedReportLeavesTheListAndStaysGoneAfterARestart()
		{
			var start = new DateTime(2026, 12, 1, 9, 30, 0);
			var reports = new[] { 77, 78 }.Select(match => new GameReport("AdaRacer", 1001, 60, match, start, TimeSpan.FromSeconds(40), true, new QuestionReport[0], new ScoreReport[0]));
			PlayerPrefsX.SetStringArray("VL_GameReports", reports.Select(report => report.ToString()).ToArray(), "|");
			SignIn("ada", "ada12345");
			Point("Review Button");
			Click("Report Button for Match 77 on " + start);
			Click("Delete Report Button");
			Assert.Equal(new[] { "Report Button for Match 78 on " + start }, ReportButtons());

			Restart();
			SignIn("ada", "ada12345");
			Point("Review Button");
			// The deletion was saved, so the report stays out of the list after a restart.
			Assert.Equal(new[] { "Report Button for Match 78 on " + start }, ReportButtons());
		}

		[Fact]
		public void APowerUpBoughtLowersTheBalanceAndItsSlotIsKeptAfterARestart()
		{
			SignIn("ada", "ada12345", remember: true);
			Point("Personalize Button");
			Point("Power-ups Button");
			var balance = int.Parse(TextOf("Power-ups Token Balance"));
			var shields = int.Parse(TextOf("Shields Owned"));
			Click("Buy Shield Button");
			// Four half-second frames, 2 s, outlast the one-second window in which clicks are
			// bought together.
			Play.Frames(4, 0.5f);
			Play.Until(() => TextOf("Shields Owned") == (shields + 1).ToString());
			// A shield costs 10 tokens.
			Assert.Equal((balance - 10).ToString(), TextOf("Power-ups Token Balance"));
			Click("Shield Left Slot Toggle");

			Restart();
			SignIn("ada", "ada12345", remember: true);
			Point("Personalize Button");
			Point("Power-ups Button");
			Assert.True(Widget<Toggle>("Shield Left Slot Toggle").isOn);
			Assert.Equal("Assigned", TextOf("Shield Left Slot Toggle Label"));
		}

		[Fact]
		public void ABuyButtonIsRefusedBelowItsPrice()
		{
			SignIn("ada", "ada12345");
			Point("Personalize Button");
			Point("Power-ups Button");
			// Repel costs 25: at 24 its button refuses the press while the shield's stays usable,
			// and at 25 it is usable again.
			Profile.TokenBalance = 24;
			Assert.False(Widget<Button>("Buy Repel Button").Press());
			Assert.True(Widget<Button>("Buy Shield Button").IsInteractable());
			Profile.TokenBalance = 25;
			Assert.True(Widget<Button>("Buy Repel Button").IsInteractable());
		}

		[Fact]
		public void PowerUpsCostingMoreThanTheBalanceAreRefusedWithADialog()
		{
			SignIn("ada", "ada12345");
			Point("Personalize Button");
			Point("Power-ups Button");
			var balance = int.Parse(TextOf("Power-ups Token Balance"));
			// Clicks within a second are bought together.
			for (var shields = 0; shields <= balance / 10; shields++)
				Assert.True(Widget<Button>("Buy Shield Button").Press());
			Play.Frames(4, 0.5f);
			Play.Until(() => Shown<Text>("Modal Heading"));
			Assert.Equal("Purchase Rewards Error!", TextOf("Modal Heading"));
			Click("Modal Cancel Button");
			Assert.False(Shown<Text>("Modal Heading"));
			// The refused batch leaves the balance as it was.
			Assert.Equal(balance.ToString(), TextOf("Power-ups Token Balance"));
		}

		[Fact]
		public void AnAppearanceItemBoughtIsSavedAndLowersTheBalance()
		{
			Wear("AdaRacer", 3760);
			SignIn("ada", "ada12345");
			Point("Personalize Button");
			Point("Appearance Button");
			Click("Show Categories Button");
			Click("Suit Button");
			var balance = Profile.TokenBalance;
			Click("3761");
			Assert.Equal("Buy & Save", TextOf("Save Buy Button Label"));
			// Suit 3761 costs 30 tokens.
			Assert.Equal("Total: 30 tokens", TextOf("Cart Total"));
			Click("Save Buy Button");
			Play.Until(() => Profile.EquippedRewardIds.Contains(3761));
			Assert.Equal(balance - 30, Profile.TokenBalance);

			// Bought once, it is owned: worn again after another suit, it is only saved.
			Click("3760");
			Click("Save Buy Button");
			Play.Until(() => Profile.EquippedRewardIds.Contains(3760));
			Click("3761");
			Assert.Equal("Save", TextOf("Save Buy Button Label"));
			Click("Save Buy Button");
			Play.Until(() => Profile.EquippedRewardIds.Contains(3761));
			Assert.Equal(balance - 30, Profile.TokenBalance);

			List<Reward> saved = null;
			RewardsService.rewardsService.RequestEquippedRewards("AdaRacer", rewards => saved = rewards, e => throw e);
			Play.Until(() => saved != null);
			Assert.Contains(3761, saved.Select(reward => reward.RewardId));
		}

		[Fact]
		public void TheSuitWornBuildsTheSignedInPlayersAvatarInHerMatch()
		{
			// As the main menu first asks for her rewards, her suit is named after the manifest's name of the suit she wears.
			Wear("GraceSpeed", 3756);
			SignIn("grace", "grace123");
			MatchTests.HostFromTheMenus();
			Play.Until(() => MatchTests.Joined("GraceSpeed"));
			var avatar = MatchTests.Match.LocalPlayer.Avatar;
			Assert.Equal(new[] { "Female", "Classic" }, new[] { avatar.ModelName, avatar.SkinName });
			Assert.NotNull(avatar.AvatarModel);
		}

		[Fact]
		public void TheControlSchemeAndMusicVolumeAreKeptAfterARestart()
		{
			SignIn("ada", "ada12345", remember: true);
			Point("Personalize Button");
			Point("Controls Button");
			Click("Control_Toggle_ThumbControls");
			Assert.True(Widget<Slider>("Music Volume Slider").SlideTo(0.2f));
			Assert.Equal(0.2f, GameObject.FindWithTag("Provider").GetComponent<AudioSource>().volume);

			Restart();
			// One frame lets the introduction's music start.
			Play.Frames(1);
			// The introduction's music plays at the most recent volume.
			Assert.Equal(0.2f, GameObject.FindWithTag("Provider").GetComponent<AudioSource>().volume);
			SignIn("ada", "ada12345", remember: true);
			Point("Personalize Button");
			Point("Controls Button");
			Assert.True(Widget<Toggle>("Control_Toggle_ThumbControls").isOn);
			Assert.False(Widget<Toggle>("Control_Toggle_MouseControl_Standard").isOn);
			Assert.Equal(0.2f, Widget<Slider>("Music Volume Slider").value);
			// The thumb controls toggle is saved as "SlideAndTap".
			Assert.Equal("SlideAndTap", Profile.ControlScheme);
		}

		[Fact]
		public void TheProfileEditIsSentToTheGameServiceWhichRefusesAShortGameName()
		{
			SignIn("alan", "alan1234");
			Point("Personalize Button");
			Point("Appearance Button");
			Click("Edit Profile Button");
			Assert.Equal("AlanAdmin", Widget<InputField>("GameName").text);
			// The service, not the form, refuses the three-letter name and answers with the
			// dialog.
			Type("GameName", "Al1");
			Type("OldPassword", "alan1234");
			Click("Save Profile Button");
			Play.Until(() => Shown<Text>("Modal Heading"));
			Assert.Equal("GameName too short!", TextOf("Modal Heading"));
			Click("Modal Default Button");
			Type("GameName", "AlanTuring");
			Type("Email", "alan@turing.example");
			// Changing the email disables saving until the old password is typed again.
			Assert.False(Widget<Button>("Save Profile Button").IsInteractable());
			Type("OldPassword", "alan1234");
			Click("Save Profile Button");
			Play.Until(() => Shown<Text>("Profile Game Name"));
			Assert.Equal("AlanTuring", TextOf("Profile Game Name"));
			Assert.Equal("alan@turing.example", Profile.EmailAddress);

			string answer = null;
			Service.RequestUserAuthentication("alan", "alan1234", true, text => answer = text, message => answer = message);
			Play.Until(() => answer != null);
			// The authentication answer carries the profile fields as pipe-separated name and
			// value pairs.
			Assert.Contains("|GameName|AlanTuring|", answer);
			Assert.Contains("|EmailAddress|alan@turing.example|", answer);
		}

		[Fact]
		public void TheHubsPersonalizeStarOpensPersonalizeAgainAfterComingBack()
		{
			var exceptions = new List<string>();
			Action<LogType, string> logged = (type, text) => { if (type == LogType.Exception) exceptions.Add(text); };
			// The handler comes off in finally, so later tests never add to this list.
			Debug.Logged += logged;
			try
			{
				SignIn("ada", "ada12345");
				Point("Personalize Button");
				Point("Personalize Back Button");
				Point("Personalize Button");
				Assert.True(Shown<ColliderButton>("Power-ups Button"));
				Assert.Empty(exceptions);
			}
			finally
			{
				Debug.Logged -= logged;
			}
		}

		/// <summary>Runs the action with the game's outside requests failing, as offline.</summary>
		void Offline(Action action)
		{
			// Requests go to port 1 on the local host, where they fail; finally puts back the
			// services' port even when the action throws.
			Environment.SetEnvironmentVariable("UNITY_URL_REDIRECT", "http://127.0.0.1:1");
			try
			{
				action();
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_URL_REDIRECT", "http://127.0.0.1:" + services.Port);
			}
		}

		[Fact]
		public void TheCurriculumMenuOpenedBeforeTheCatalogueArrivesListsTheSubjectsWhenItDoes()
		{
			Offline(() =>
			{
				Engine.Quit();
				Play.Fresh();
				// Back from a match: the hub opens without signing in.
				StateStore.Set("Bypass Authentication Menu", true);
				Engine.LoadSceneNow("Main Menu");
				// Ten 0.1 s frames let the hub open before the catalogue can have arrived.
				Play.Frames(10, 0.1f);
				Point("Curriculum Button");
				Assert.False(Shown<Toggle>("MH"));
			});
			// Back outside Offline, the requests reach the services again, and the menu already
			// open must fill in.
			Play.Until(() => Shown<Toggle>("MH"));
		}

		[Fact]
		public void ABrowserSignInDuringTheIntroductionOpensTheMainMenuWhenItEnds()
		{
			Play.Frames(2);
			// The sign-in arrives while the introduction is still playing.
			GameObject.FindWithTag("PersistentProvider").SendMessage("OnBrowserAuthenticated", new BrowserAuthenticatedEventArgs("AdaRacer"));
			Play.Frames(10, 0.5f);
			Play.Until(() => TextOf("Welcome Text") == "Welcome AdaRacer!");
			Assert.False(Shown<InputField>("Username"));
		}

		[Fact]
		public void ADialogWithOnlyADefaultButtonShowsNoCancelButton()
		{
			ModalPanel.Instance().Display(Color.black, "Rename", "Your new game name?", "Game name", "OK", () => { });
			Assert.True(Shown<InputField>("ModalInput"));
			Assert.True(Shown<Button>("Modal Default Button"));
			Assert.False(Shown<Button>("Modal Cancel Button"));
		}

		[Fact]
		public void AButtonThatClicksOnPressIgnoresThePressWhenNotInteractable()
		{
			var button = new GameObject("Press Button").AddComponent<SubclassOfButton>();
			var clicks = 0;
			button.onClick.AddListener(() => clicks++);
			button.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
			button.interactable = false;
			// A press made once the button is not interactable adds no click.
			button.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
			Assert.Equal(1, clicks);
		}

		[Fact]
		public void DirectConnectWithoutAPortKeepsTheDialogOpen()
		{
			SignIn("ada", "ada12345");
			ChooseFractions();
			Point("Play Button");
			Point("Search Rooms Button");
			Click("Direct Connect Button");
			Type("RoomPort", "");
			Click("Join Room Button");
			Assert.True(Widget<Button>("Join Cancel Button").IsInteractable());
			Assert.True(Widget<Button>("Join Room Button").IsInteractable());
			Assert.True(InScene("Main Menu"));
		}

		[Fact]
		public void ARoomJoinedAfterACancelledDirectConnectIsJoinedAtItsOwnPort()
		{
			SignIn("ada", "ada12345");
			ChooseFractions();
			Register("Nebula sprint", 28221);
			Point("Play Button");
			Point("Search Rooms Button");
			Play.Until(() => Object.FindObjectsOfType<Text>().Any(text => text.text == "Nebula sprint"));
			Type("RoomFilter", "Nebula");
			Click("Direct Connect Button");
			// The cancelled direct connect must leave no port behind for the next join.
			Click("Join Cancel Button");
			Click("Gameroom Button(Clone)");
			Play.Until(() => InScene("Space Arena Client"));
			Assert.Equal(28221, StateStore.Get<int>("Join Port"));
		}

		[Fact]
		public void ARoomThatCouldNotBeCreatedCanBeCreatedAgain()
		{
			SignIn("ada", "ada12345");
			ChooseFractions();
			Point("Play Button");
			Point("Search Rooms Button");
			Offline(() =>
			{
				Click("Create Room Button");
				Play.Until(() => TextOf("Create Room Button Label") != "Creating new room...");
			});
			Assert.Equal("Create a gameroom", TextOf("Create Room Button Label"));
			Assert.True(Widget<Button>("Create Room Button").IsInteractable());
			// The test expects a room request to be due again after the failed creation.
			Assert.True(RoomResultsMenu.requestRooms);
		}

		[Fact]
		public void APowerUpBoughtWhileAnotherPurchaseIsOnItsWayIsBoughtOnce()
		{
			SignIn("ada", "ada12345");
			Point("Personalize Button");
			Point("Power-ups Button");
			var shields = int.Parse(TextOf("Shields Owned"));
			Assert.True(Widget<Button>("Buy Shield Button").Press());
			// Three half-second frames, 1.5 s, pass the one-second window, so the first purchase
			// is already sent.
			Play.Frames(3, 0.5f);
			// The first purchase has gone out; the second click goes in a request of its own.
			Assert.True(Widget<Button>("Buy Shield Button").Press());
			Play.Frames(3, 0.5f);
			Play.Until(() => TextOf("Shields Owned") == (shields + 2).ToString());
			Dictionary<Reward, int> owned = null;
			RewardsService.rewardsService.RequestOwnedRewards("AdaRacer", rewards => owned = rewards, e => throw e);
			Play.Until(() => owned != null);
			// Each press bought exactly one shield: two more than before, not three or one.
			Assert.Equal(shields + 2, owned.Single(pair => pair.Key.RewardId == 3804).Value);
		}

		[Fact]
		public void TheAppearanceMenuKeepsThePortraitAndProfileWhenDefaultsAreWornWhileItIsOpen()
		{
			SignIn("ada", "ada12345");
			Point("Personalize Button");
			Point("Appearance Button");
			Assert.True(Shown<Text>("Profile Game Name"));
			// Nothing worn any more at the service: the rewards asked again give an empty list, and the defaults are worn.
			string worn = null;
			RewardsService.rewardsService.SaveEquippedRewards("AdaRacer", new Reward[0], text => worn = text, message => throw new Exception(message));
			Play.Until(() => worn != null);
			Object.FindObjectOfType<PersonalizeMenu>().RefreshProfileRewards();
			// An empty list at the service puts on the ten default rewards.
			Play.Until(() => Profile.EquippedRewardIds.Count() == 10);
			// Lets the menus finish moving before the portrait and profile are checked.
			Play.Frames(12);
			Assert.True(Shown<Text>("Profile Game Name"));
			Assert.NotNull(GameObject.Find("Portrait Panel"));
		}

		[Fact]
		public void TheNoReportsTextLeavesOnceThereAreReports()
		{
			SignIn("ada", "ada12345");
			Point("Review Button");
			Assert.True(Shown<Text>("No Reports Text"));
			// Pressed again, the review menu is left, so the next press opens it on the reports
			// just stored.
			Point("Review Button");
			var start = new DateTime(2026, 12, 1, 9, 30, 0);
			PlayerPrefsX.SetStringArray("VL_GameReports", new[] { new GameReport("AdaRacer", 1001, 60, 77, start, TimeSpan.FromSeconds(40), true, new QuestionReport[0], new ScoreReport[0]).ToString() }, "|");
			Point("Review Button");
			Assert.Equal(new[] { "Report Button for Match 77 on " + start }, ReportButtons());
			Assert.False(Shown<Text>("No Reports Text"));
		}
	}
}
