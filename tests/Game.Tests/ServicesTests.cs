/*
 * Calls the game's outside services through the main menu's providers and checks the answers. Each
 * test starts from a fresh engine with the Main Menu scene loaded. A request is given callbacks
 * that set a local variable, and Play.Until runs the game until one of them fires. Tests that
 * change shared state, such as the rewards manifest or the current culture, restore it in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The game's outside calls (game service, rewards, curriculum), through the main menu's providers, against the services stand-in.</summary>
	[Collection("services")]
	public class ServicesTests
	{
		/// <summary>
		/// Taking the fixture makes xUnit start the services process and set the URL redirect
		/// before any scene loads.
		/// </summary>
		public ServicesTests(ServicesStandIn services)
		{
			Play.Fresh();
			Engine.LoadSceneNow("Main Menu");
		}

		/// <summary>
		/// Looked up on every use, so it always reads the provider object of the scene loaded now.
		/// </summary>
		static GameService Service { get { return GameObject.FindWithTag("Provider").GetComponent<GameService>(); } }

		[Fact]
		public void SignInGivesTheProfileOrTheServicesError()
		{
			string profile = null, error = null;
			Service.RequestUserAuthentication("ada", "ada12345", true, answer => profile = answer, message => error = message);
			// The wait ends on either callback, so a rejected sign-in fails an assertion instead
			// of timing out.
			Play.Until(() => profile != null || error != null);
			Assert.Null(error);
			Assert.Contains("AdaRacer", profile);

			// Only profile is cleared: error is still null, as the first half asserted.
			profile = null;
			Service.RequestUserAuthentication("ada", "wrong", true, answer => profile = answer, message => error = message);
			Play.Until(() => profile != null || error != null);
			Assert.Null(profile);
			// The error message names the service command that failed.
			Assert.Contains("Command 040 (ValidatePlayer) failed", error);
		}

		[Fact]
		public void AHeartbeatRegistersTheRoomAndTheListShowsIt()
		{
			var room = new GameRoom { roomName = "Heartbeat Room", status = 1, maxPlayers = 8, mission = "Space Arena Client", port = 28077, internalAddress = "127.0.0.1", externalAddress = "127.0.0.1", levelId = "G5", topicId = 12 };
			string answer = null;
			// Both callbacks write answer, so a failure also ends the wait and then fails the
			// prefix check.
			Service.SendGameStatus(room, new Version(1, 0), text => answer = text, message => answer = message);
			Play.Until(() => answer != null);
			Assert.StartsWith("o=@|", answer);

			List<GameRoom> rooms = null;
			Service.RequestGameServers("AdaRacer", new Version(1, 0), (count, listed) => rooms = listed.ToList(), message => throw new Exception(message));
			Play.Until(() => rooms != null);
			// The room is found again by the port it was registered with.
			var listedRoom = rooms.Single(r => r.port == 28077);
			Assert.Equal("Heartbeat Room", listedRoom.roomName);
			Assert.Equal(8, listedRoom.maxPlayers);
			// The heartbeat registered the room with no players, so the list reports zero.
			Assert.Equal(0, listedRoom.playerCount);
		}

		[Fact]
		public void AGameReportIsStored()
		{
			var report = new GameReport("AdaRacer", 1001, 77, DateTime.Now);
			// The end time is nine seconds after the start time. The stored row checked below
			// reads 5001, then 2 and 1, then 9 for those seconds, then 5 and 101.
			report.AddQuestionReport(new QuestionReport(5001, 1, 2, new[] { 1, 2, 3, 4 }, DateTime.Now.AddSeconds(-9), DateTime.Now, QuestionSource.Velocity, 5, 101, "{0}"));
			report.AddGameScore(120);
			string answer = null;
			Service.SendGameReport(report, Mission.Velocity, text => answer = text, message => answer = message);
			Play.Until(() => answer != null);
			Assert.StartsWith("o=@|", answer);

			// Read back through the same URL redirect, from the services process's store of
			// reports.
			var stored = new WWW("https://game.service.example/reports");
			Play.Until(() => stored.isDone);
			Assert.Contains("5001|2|1|9|5|101", stored.text);
		}

		[Fact]
		public void RewardsAreBoughtWhileTokensLastAndEquippedRewardsAreKept()
		{
			var rewards = RewardsService.rewardsService;
			var repel = rewards.GetReward(3806);
			int? balance = null;
			rewards.RequestTokenBalance("GraceSpeed", tokens => balance = tokens, e => throw e);
			Play.Until(() => balance != null);
			// GraceSpeed starts this test with 40 tokens, and one purchase must leave 40 minus the
			// reward's price.
			Assert.Equal(40, balance);

			string bought = null, refused = null;
			rewards.PurchaseRewards("GraceSpeed", new Dictionary<Reward, int> { [repel] = 1 }, text => bought = text, message => refused = message);
			Play.Until(() => bought != null || refused != null);
			Assert.Null(refused);
			Dictionary<Reward, int> owned = null;
			rewards.RequestLocker("GraceSpeed", (tokens, items) => { balance = tokens; owned = items; }, e => throw e);
			Play.Until(() => owned != null);
			Assert.Equal(40 - repel.TokenPrice, balance);
			Assert.Equal(1, owned[repel]);

			bought = null;
			// The second purchase of the same reward is expected to be refused.
			rewards.PurchaseRewards("GraceSpeed", new Dictionary<Reward, int> { [repel] = 1 }, text => bought = text, message => refused = message);
			Play.Until(() => bought != null || refused != null);
			Assert.NotNull(refused);

			var preset = rewards.GetReward(3434);
			var suit = rewards.GetReward(3760);
			string saved = null;
			rewards.SaveEquippedRewards("GraceSpeed", new[] { preset, suit }, text => saved = text, message => throw new Exception(message));
			Play.Until(() => saved != null);
			List<Reward> equipped = null;
			rewards.RequestEquippedRewards("GraceSpeed", items => equipped = items, e => throw e);
			Play.Until(() => equipped != null);
			// The equipped rewards come back in the order they were saved.
			Assert.Equal(new[] { preset, suit }, equipped);
		}

		[Fact]
		public void TheCatalogueParsesAndATopicsQuestionsLoadWithTheirImages()
		{
			var catalogue = new WWW("https://cache.lessons.example/curriculum/curriculum.xml");
			Play.Until(() => catalogue.isDone);
			// Nested maps: curriculum, then level, then topic with its skills. Each Single asserts
			// there is exactly one.
			var curricula = CurriculumProvider.ParseCurricula(XDocument.Parse(catalogue.text));
			var levels = curricula.Single().Value;
			var topic = levels.Single().Value.Single();
			Assert.True(topic.Value.Count >= 3);

			var provider = UnityEngine.Object.FindObjectOfType<CurriculumProvider>();
			var loaded = false;
			provider.RequestQuestions(topic.Key.PackId, topic.Key.TopicId, topic.Value.Select(skill => skill.SkillId), () => loaded = true);
			Play.Until(() => loaded);
			var remote = provider.RandomQuestion();
			MultipleChoiceQuestion? question = null;
			remote.Load(provider.GetQuestionHeight(false), provider.GetAnswerHeight(false), provider, q => question = q);
			Play.Until(() => question != null);
			// The question image and every answer image load at the heights the provider asked
			// for.
			Assert.Equal(provider.GetQuestionHeight(false), question.Value.question.height);
			Assert.All(question.Value.answers, answer => Assert.Equal(provider.GetAnswerHeight(false), answer.height));
		}

		[Fact]
		public void TheTokenBalanceIsReadAlikeInACultureWithADecimalComma()
		{
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			// German formatting uses a decimal comma. The balance must still read as 100. The
			// finally block restores the culture even if the assertion fails.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				int? balance = null;
				RewardsService.rewardsService.RequestTokenBalance("CommaRacer", tokens => balance = tokens, e => throw e);
				Play.Until(() => balance != null);
				Assert.Equal(100, balance);
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void AManifestWithAMissingLinkOrABadPresetKeepsItsOtherRewards()
		{
			var rewards = RewardsService.rewardsService;
			// Each case parses the bundled text again, so its edits don't add up. The finally
			// block reloads the full manifest for the tests after this one.
			var bundled = ResourceProvider.Load<TextAsset>("RewardsManifest").text;
			// Single throws if the id is missing or appears twice, which stops a case that edits
			// the wrong reward.
			XElement Reward(XDocument xml, int id) => xml.Descendants("reward").Single(r => (string)r.Attribute("id") == id.ToString());
			try
			{
				// A head that lists no neck.
				var xml = XDocument.Parse(bundled);
				// Without its child links, 3551 loses its neck while 3550 keeps its own.
				Reward(xml, 3551).Elements("childreward").Remove();
				rewards.UpdateManifest(xml);
				Assert.Null(rewards.GetReward<HeadReward>(3551).Neck);
				Assert.NotNull(rewards.GetReward<HeadReward>(3550).Neck);

				// A hair's back and a head's neck that are inactive.
				xml = XDocument.Parse(bundled);
				Reward(xml, 3545).SetAttributeValue("active", "False");
				Reward(xml, 3555).SetAttributeValue("active", "False");
				rewards.UpdateManifest(xml);
				Assert.Null(rewards.GetReward<HairReward>(3540).HairBack);
				Assert.Null(rewards.GetReward<HeadReward>(3550).Neck);
				// Inactive parts drop out of their parents, but the base reward 3500 remains.
				Assert.NotNull(rewards.GetReward(3500));

				// A preset without a shirt: only that preset is left out.
				xml = XDocument.Parse(bundled);
				// Removing one required child from preset 3434 drops that preset alone; the child
				// reward 3600 stays.
				Reward(xml, 3434).Elements("childreward").Single(c => (string)c.Attribute("id") == "3600").Remove();
				rewards.UpdateManifest(xml);
				Assert.Null(rewards.GetReward(3434));
				Assert.NotNull(rewards.GetReward(3600));
			}
			finally
			{
				rewards.UpdateManifest(XDocument.Parse(bundled));
			}
		}

		[Fact]
		public void ChangesMadeFromTheCurrentEquippedAndOwnedRewardsKeepTheRest()
		{
			var profile = GameObject.FindWithTag("Provider").GetComponent<PlayerProfile>();
			// The base kit's parts and the classic suit; then the shirt is changed.
			profile.EquippedRewardIds = new[] { 3500, 3510, 3520, 3530, 3540, 3550, 3580, 3590, 3600, 3760 };
			// Each setter takes any sequence, so the new shirt 3601 ends up last and the other ids
			// keep their order.
			profile.EquippedRewardIds = profile.EquippedRewardIds.Where(id => id != 3600).Concat(new[] { 3601 });
			Assert.Equal(new[] { 3500, 3510, 3520, 3530, 3540, 3550, 3580, 3590, 3760, 3601 }, profile.EquippedRewardIds);

			profile.OwnedRewardIds = new Dictionary<int, int> { [3806] = 2, [3807] = 1 };
			// Only 3806 is decremented, from 2 to 1; 3807 keeps its count.
			profile.OwnedRewardIds = profile.OwnedRewardIds.Select(pair => new KeyValuePair<int, int>(pair.Key, pair.Key == 3806 ? pair.Value - 1 : pair.Value));
			Assert.Equal(new Dictionary<int, int> { [3806] = 1, [3807] = 1 }, profile.OwnedRewardIds);
		}

		[Fact]
		public void ADictionaryWithANullValueIsListed()
		{
			var text = new Dictionary<string, object> { ["reward"] = null }.ToDictionaryString("Rewards");
			// The name and a colon come first, then a line with a tab, a bullet, the key in
			// brackets and "null".
			Assert.Equal("Rewards:\n\t• [reward] null", text);
		}

		[Fact]
		public void ANewTopicsOwnQuestionsAreAskedAQuestionWithoutItsImageLoadsAndAMissingTopicIsReported()
		{
			var provider = UnityEngine.Object.FindObjectOfType<CurriculumProvider>();
			var loaded = false;
			provider.RequestQuestions(5, 12, new[] { 101 }, () => loaded = true);
			Play.Until(() => loaded);
			// Draws one question from skill 101 before the next request replaces the set.
			provider.RandomQuestion();
			loaded = false;
			provider.RequestQuestions(5, 12, new[] { 102 }, () => loaded = true);
			Play.Until(() => loaded);
			// All four draws come from skill 102, so none of the earlier request's questions are
			// drawn.
			var asked = Enumerable.Range(0, 4).Select(i => provider.RandomQuestion()).ToList();
			Assert.All(asked, question => Assert.Equal(102, question.skillID));

			// The question's own image is missing: the question still loads, with its answers.
			var remote = asked[0];
			// The question's image path is pointed at an id the content has no image for.
			remote.questionPath = string.Format(remote.textureUrlFormat, 9999);
			MultipleChoiceQuestion? question = null;
			remote.Load(provider.GetQuestionHeight(false), provider.GetAnswerHeight(false), provider, q => question = q);
			Play.Until(() => question != null);
			Assert.Equal(provider.GetAnswerHeight(false), question.Value.answers[0].height);

			// A topic the content service does not have: its download error is reported.
			var logs = new List<string>();
			Action<LogType, string> logged = (type, text) => logs.Add(type + " " + text);
			// The handler is removed in finally so it doesn't outlive this test.
			Debug.Logged += logged;
			try
			{
				// The completion callback isn't awaited, because the test waits for the logged
				// error instead.
				provider.RequestQuestions(5, 99, new[] { -1 }, () => loaded = true);
				Play.Until(() => logs.Any(log => log.StartsWith("Error Error loading topic XML at https://content.learning.example/curriculum/pack_5/topics/topic_99.xml")));
				Assert.DoesNotContain(logs, log => log.StartsWith("Exception"));
			}
			finally
			{
				Debug.Logged -= logged;
			}
		}

		[Fact]
		public void AJournalsPagesAreInTheirNumbersOrder()
		{
			var provider = UnityEngine.Object.FindObjectOfType<CurriculumProvider>();
			RemoteJournal journal = null;
			provider.RequestRemoteJournal(5, 103, loaded => journal = loaded);
			Play.Until(() => journal != null);
			// Pages are compared by the last part of their URLs. Page 10 must follow page 9, where
			// a text sort would put it after page 1.
			Assert.Equal(Enumerable.Range(1, 10).Select(page => "compare_fractions_" + page), journal.PageURLs.Select(url => url.Split('/').Last()));
		}
	}
}
