using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


// 2) FORMAT OF A QUESTION REPORT
public class QuestionReport {
	/// <summary>
	/// Stores answers by ID, not by on-screen position, so a report stays valid however the choices
	/// were shuffled.
	/// </summary>
	public QuestionReport(
		int question, int correct, int chosen, int[] answers, 
		DateTime asked, DateTime answered, QuestionSource source,
		int packID, int skillID, string urlFormat
	) {
		this.QuestionID = question;
		this.CorrectAnswerID = correct;
		this.ChosenAnswerID = chosen;
		this.AnswerIDsAsPresented = answers;

		this.QuestionTimestamp = asked;
		this.AnswerTimestamp = answered;

		this.Source = source;

		this.PackID = packID;
		this.SkillID = skillID;

		this.TextureUrlFormat = urlFormat;
	}


	public int QuestionID {
		get; protected set;
	}


	public int CorrectAnswerID { // The answer ID of the correct answer, so that the question can be process by Parents (Advisors). Can be turned into a literal Answer Index using the question data once downloaded.
		// DO NOT save the reports based on radio button index.
		get; protected set;
	}

	public int ChosenAnswerID { // Answer ID of the chosen answer, so that the question can be process by Parents.
		get; protected set;
	}

	public int[] AnswerIDsAsPresented { // Array of Ints representing the randomized order of the set of possible answers in this question.
		get; protected set;
	}


	public DateTime QuestionTimestamp { // Timestamp of when the question was asked, in order to track time spent on each question.
		get; protected set;
	}

	public DateTime AnswerTimestamp { // Timestamp of when the question was answered. Also, to track time spent on each question.
		get; protected set;
	}

	public QuestionSource Source { // What type of encounter with this question.
		get; protected set;
	}


	public int PackID {
		get; protected set;
	}

	public int SkillID {
		get; protected set;
	}

	public string TextureUrlFormat {
		get; protected set;
	}


	/// <summary>
	/// Reverses ToString; the quoted TextureUrlFormat comes last, so its text must not hold the
	/// closing marker.
	/// </summary>
	public static QuestionReport Parse (string representation) {
		//  format: "[QuestionReport: QuestionID={0}, CorrectAnswerID={1}, ChosenAnswerID={2}, AnswerIDsAsPresented={3}, QuestionTimestamp={4}, AnswerTimestamp={5}, Source={6}, PackID={7}, SkillID={8}, TextureUrlFormat={9}]";
		string[] fields = null;
		try {
			// "sub-split"
			fields = representation.Split(
				StringSplitOptions.RemoveEmptyEntries, 
				new string[]{"[QuestionReport: QuestionID=", ", CorrectAnswerID=", ", ChosenAnswerID=", ", AnswerIDsAsPresented=(", "), QuestionTimestamp=", ", AnswerTimestamp=", ", Source=", ", PackID=", ", SkillID=", ", TextureUrlFormat=\"", "\"]"}
			);


			List<int> answers = new List<int>();
			// Answer IDs are written joined by ", " inside parentheses, e.g. "(3, 8, 1)" gives 3,
			// 8 and 1.
			foreach (string s in fields[3].Split(new string[]{", "})) {
				answers.Add(int.Parse(s));
			}


			return new QuestionReport(
				int.Parse(fields[0]), 
				int.Parse(fields[1]), 
				int.Parse(fields[2]), 
				answers.ToArray(), 
				DateTime.Parse(fields[4]), 
				DateTime.Parse(fields[5]),
				(QuestionSource) Enum.Parse(typeof(QuestionSource), fields[6]),
				int.Parse(fields[7]),
				int.Parse(fields[8]),
				fields[9]
			);
		} catch (Exception e) {
			Debug.LogError(fields.ToEnumeratedString<string[]>(representation));
			throw new ArgumentException("String cannot be parsed into a QuestionReport.", "representation", e);
		}
	}


	/// <summary>
	/// Rebuilds the question from this report's IDs, with answers in the order they were shown.
	/// </summary>
	public void LoadQuestion (int questionTextureHeight, int answerTextureHeight, MonoBehaviour loadingBehavior, Action<MultipleChoiceQuestion> onLoad) {
		loadingBehavior.StartCoroutine(
			AwaitQuestion(
				string.Format("_{0}h.png", questionTextureHeight), string.Format("_{0}h.png", answerTextureHeight),
				loadingBehavior, onLoad
			)
		);
	}

	public void LoadJournal (CurriculumProvider curriula, Action<Journal> onLoad) {
		curriula.RequestRemoteJournal(PackID, SkillID, remoteJournal => remoteJournal.Load(curriula, onLoad));
	}


	private IEnumerator AwaitQuestion (
		string questionPathSuffix, string answerPathSuffix,
		MonoBehaviour loadingBehavior,
		Action<MultipleChoiceQuestion> onLoad
	) {
		Texture2D[] standinTextures = new Texture2D[AnswerIDsAsPresented.Length];
		for (int i = 0; i < standinTextures.Length; i ++) {
			standinTextures[i] = new Texture2D(4, 4, TextureFormat.ARGB32, false);
		}
		MultipleChoiceQuestion question = new MultipleChoiceQuestion(
			QuestionID,
			new Texture2D(4, 4, TextureFormat.ARGB32, false),
			CorrectAnswerID,
			AnswerIDsAsPresented,
			standinTextures
		);
		// Counts the question image plus one per answer.
		int awaitedTextureCount = 1 + standinTextures.Length;

		loadingBehavior.StartCoroutine(
			AwaitTexture(
				new WWW(string.Format(TextureUrlFormat, QuestionID + questionPathSuffix)),
				question.question, () => awaitedTextureCount --
			)
		);
		for (int i = 0; i < standinTextures.Length; i ++) {
			loadingBehavior.StartCoroutine(
				AwaitTexture(
					new WWW(string.Format(TextureUrlFormat, AnswerIDsAsPresented[i] + answerPathSuffix)),
					question.answers[i], () => awaitedTextureCount --
				)
			);
		}

		while (awaitedTextureCount > 0) {
			yield return null;
		}

		onLoad(question);
	}

	/// <summary>
	/// Waits for the download and then loads it into the target, success or not, so the count
	/// always drops.
	/// </summary>
	private IEnumerator AwaitTexture (WWW request, Texture2D targetTexture, Action onLoad) {
		while (!request.isDone) {
			yield return null;
		}
		request.LoadImageIntoTexture(targetTexture);
		request.Dispose();
		onLoad();
	}


	public override string ToString () {
		return string.Format("[QuestionReport: QuestionID={0}, CorrectAnswerID={1}, ChosenAnswerID={2}, AnswerIDsAsPresented={3}, QuestionTimestamp={4}, AnswerTimestamp={5}, Source={6}, PackID={7}, SkillID={8}, TextureUrlFormat={9}]", QuestionID, CorrectAnswerID, ChosenAnswerID, string.Format("({0})", AnswerIDsAsPresented.JoinWith(", ")), QuestionTimestamp, AnswerTimestamp, Source, PackID, SkillID, string.Format("\"{0}\"", TextureUrlFormat));
	}
}
