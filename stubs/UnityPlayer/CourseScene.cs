// Stand-in for the engine's scene files: the course of "Space Arena Server" (sections, terminals, landings, launcher, warper, bounds) and the question presenter of "Space Arena Client".
using UnityEngine;
using UnityEngine.UI;

namespace UnityPlayer
{
	public static partial class Scenes
	{
		/// <summary>The lanes of a landing row, left to right: the colours the presenter gives answers 1 to 4.</summary>
		static readonly PowerColor[] lanes = { PowerColor.Blue, PowerColor.Red, PowerColor.Green, PowerColor.Yellow };

		/// <summary>
		/// The course, along +z, 100 m ahead of the spawn points (z 0-2: a free run-up; course coordinates below); answers
		/// the starting section, the launcher section, where the race starts behind the line. Each section from its base z:
		/// entry checkpoint, terminal (+2), exit checkpoint (+4), landing rows from +8 every 6. Jetpack (z 4): rows on pillars 6 high (a jump reaches 5). Super speed (z 40):
		/// rows on the ground. Super jump (z 76): take-off and completion pads on pillars 10 high. Then a gap (z 96-106)
		/// that the warp zone crosses, and the launcher section (z 106), whose pad throws the player back over the course
		/// to the completion landing just before the line (z -8): the finish line. Only the server scene holds it: a host's
		/// client shares the server's objects (a second course would double its terminals), and a client of another process
		/// has no spawned objects to race with.
		/// </summary>
		static CourseSection Course()
		{
			var course = Make("Course", null).transform;
			course.position = new Vector3(0f, 0f, 100f);
			Block("Ground", course, new Vector3(0f, -0.5f, -8f), new Vector3(20f, 1f, 208f));
			Block("Launcher Ground", course, new Vector3(0f, -0.5f, 115f), new Vector3(20f, 1f, 18f));

			var jetPack = Section<JetPackSection>("Jet Pack Section", course, 0, 4f);
			var rows = new JetPackSectionLanding[5][];
			for (var row = 0; row < 5; row++)
				rows[row] = Row(jetPack.transform, "Row " + (row + 1), 12f + 6f * row, 6f);
			jetPack.Set("firstRowLandings", rows[0]).Set("secondRowLandings", rows[1]).Set("thirdRowLandings", rows[2])
				.Set("fourthRowLandings", rows[3]).Set("completionLandings", rows[4]);

			var superSpeed = Section<SuperSpeedSection>("Super Speed Section", course, 1, 40f);
			for (var row = 0; row < 5; row++)
				rows[row] = Row(superSpeed.transform, "Row " + (row + 1), 48f + 6f * row, 0f);
			superSpeed.Set("firstRowLandings", rows[0]).Set("secondRowLandings", rows[1]).Set("thirdRowLandings", rows[2])
				.Set("fourthRowLandings", rows[3]).Set("completionLandings", rows[4]);

			var superJump = Section<SuperJumpSection>("Super Jump Section", course, 2, 76f);
			superJump.Set("takeOffLandings", Row(superJump.transform, "Take-off", 84f, 10f))
				.Set("completionLandings", Row(superJump.transform, "Completion", 90f, 10f));

			var warpDestination = Make("Warp Destination", course).transform;
			warpDestination.localPosition = new Vector3(0f, 1f, 108f);
			var warper = Trigger("Warp Zone", course, new Vector3(0f, 2f, 94f), new Vector3(20f, 4f, 2f), typeof(Warper)).GetComponent<Warper>();
			warper.destinations = new[] { warpDestination };

			var launcherSection = Section<LauncherSection>("Launcher Section", course, 3, 106f);
			var launcher = Trigger("Launcher", launcherSection.transform, new Vector3(0f, 0.5f, 118f), new Vector3(4f, 1f, 4f), typeof(Launcher));
			launcher.AddComponent<AudioSource>();
			// Launched at 45 degrees toward the start, 35 m/s carries a player some 125 m under the movement's 9.8 m/s².
			var guide = Make("Trajectory Guide", launcher.transform).transform;
			guide.localPosition = new Vector3(0f, 30f, -30f);
			launcher.GetComponent<Launcher>().Set("trajectoryGuide", guide).Set("bonusSpeed", 35f);
			launcherSection.Set("completionLanding", Trigger("Completion Landing", launcherSection.transform, new Vector3(0f, 0.5f, -8f), new Vector3(10f, 1f, 6f), typeof(JetPackSectionLanding)).GetComponent<JetPackSectionLanding>());

			jetPack.Set("nextSection", superSpeed);
			superSpeed.Set("nextSection", superJump);
			superJump.Set("nextSection", launcherSection);
			launcherSection.Set("nextSection", jetPack);

			var sections = new CourseSection[] { jetPack, superSpeed, superJump, launcherSection };
			var boundary = Trigger("Play Boundary", course, new Vector3(0f, 15f, 10f), new Vector3(40f, 90f, 250f), typeof(PlayBoundary));
			var countdown = Make("Play Boundary Countdown", boundary.transform, typeof(CanvasGroup));
			boundary.GetComponent<PlayBoundary>().Set("maxSecondsOutOfBounds", 3f)
				.Set("playBoundaryText", Make("Play Boundary Text", countdown.transform, typeof(Text)).GetComponent<Text>());
			var finished = Make("Finished Warp Destination", course).transform;
			finished.localPosition = new Vector3(0f, 1f, -8f);
			Make("Global Bounds", course, typeof(GlobalBounds)).GetComponent<GlobalBounds>()
				.Set("bottomLimit", -20f).Set("sections", sections).Set("finishedWarpDestination", finished);
			return launcherSection;
		}

		/// <summary>A section from its base z: its terminal across the track between its two checkpoints.</summary>
		static T Section<T>(string name, Transform course, int index, float z) where T : CourseSection
		{
			var section = Make(name, course, typeof(T)).GetComponent<T>();
			var terminal = Trigger("Question Terminal", section.transform, new Vector3(0f, 2f, z + 2f), new Vector3(20f, 4f, 1f), typeof(QuestionTerminal));
			var entry = Make("Entry Checkpoint", section.transform).transform;
			entry.localPosition = new Vector3(0f, 1f, z);
			var exit = Make("Exit Checkpoint", section.transform).transform;
			exit.localPosition = new Vector3(0f, 1f, z + 4f);
			return section.Set("sectionIndex", index)
				.Set("terminal", terminal.GetComponent<QuestionTerminal>())
				.Set("entryCheckpoint", entry)
				.Set("exitCheckpoint", exit)
				.Set("mercyCompletionAfterRegressionCount", 3)
				.Set("mercyAdvancementAfterIncorrectAnswerCount", 3)
				.Set("secondsPreventingRewarp", 1f);
		}

		/// <summary>A row of four landings at z, one a lane (x -7.5, -2.5, 2.5, 7.5: 2 m apart), on pillars of that height (0: on the ground).</summary>
		static JetPackSectionLanding[] Row(Transform section, string name, float z, float height)
		{
			var row = Make(name, section).transform;
			var landings = new JetPackSectionLanding[lanes.Length];
			for (var lane = 0; lane < lanes.Length; lane++)
			{
				var x = 5f * lane - 7.5f;
				if (height > 0f)
					Block(lanes[lane] + " Pillar", row, new Vector3(x, height / 2f, z), new Vector3(3f, height, 3f));
				landings[lane] = Trigger(lanes[lane] + " Landing", row, new Vector3(x, height + 0.5f, z), new Vector3(3f, 1f, 3f), typeof(JetPackSectionLanding))
					.GetComponent<JetPackSectionLanding>().Set("color", lanes[lane]);
			}
			return landings;
		}

		/// <summary>A solid box (centre in course coordinates, size in metres).</summary>
		static GameObject Block(string name, Transform parent, Vector3 center, Vector3 size)
		{
			var block = Make(name, parent, typeof(BoxCollider));
			block.transform.localPosition = center;
			block.GetComponent<BoxCollider>().size = size;
			return block;
		}

		/// <summary>A trigger box (centre in course coordinates, size in metres) with the given behaviour.</summary>
		static GameObject Trigger(string name, Transform parent, Vector3 center, Vector3 size, System.Type behaviour)
		{
			var trigger = Make(name, parent, typeof(BoxCollider), behaviour);
			trigger.transform.localPosition = center;
			var box = trigger.GetComponent<BoxCollider>();
			box.size = size;
			box.isTrigger = true;
			return trigger;
		}

		/// <summary>The client scene's question panel: the presenter for a landscape screen (1280x720 is "Side by Side"), its answer buttons "Answer 1" to "Answer 4", the "Journal" button and the journal's page display.</summary>
		static void QuestionPresenter()
		{
			var canvas = Make("Question Canvas", null, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
			var panel = Make("Question Panel", canvas.transform, typeof(RectTransform));
			var answers = new Button[lanes.Length];
			var images = new RawImage[lanes.Length];
			for (var i = 0; i < answers.Length; i++)
			{
				answers[i] = Make("Answer " + (i + 1), panel.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
				images[i] = Make("Answer Image", answers[i].transform, typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
			}
			var journal = Make("Journal Display", canvas.transform, typeof(RectTransform));
			Make("Question Answer Presenter", canvas.transform, typeof(QuestionAnswerPresenter)).GetComponent<QuestionAnswerPresenter>()
				.Set("resolutionProfile", "Side by Side")
				.Set("questionPanel", panel)
				.Set("questionImage", Make("Question Image", panel.transform, typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>())
				.Set("answerImages", images)
				.Set("answerButtons", answers)
				.Set("journalButton", Make("Journal", panel.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>())
				.Set("journalDisplayGameObject", journal)
				.Set("journalPageImage", Make("Journal Page", journal.transform, typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>())
				.Set("pageCountText", Make("Page Count", journal.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
		}
	}
}
