/*
 * Holds the record of one played game: its name, profile, score, start time and duration, a
 * finalized flag, and lists of QuestionReport and ScoreReport. ToString writes a bracketed text
 * form with each nested report's ToString inside parentheses. Parse splits that form on the same
 * field labels and hands each nested chunk to QuestionReport.Parse or ScoreReport.Parse. The first
 * constructor starts a game in progress, and the second rebuilds a saved report. AddEndTime
 * measures from GameStartTime, so any SetStartTime call must come before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


// 3) FORMAT OF A GAME REPORT
public class GameReport {
	public bool isIncomplete = false; // was this report saved because the game was not completed? (if so, this is an unfinished report)

	public GameReport(
		string gameName, int profileID, int gameID, 
		DateTime startTime,
		params QuestionReport[] questionReports
	) {
		this.GameName = gameName;
		this.ProfileID = profileID;
		this.GameID = gameID;

		this.GameStartTime = startTime;
		this.GameDuration = TimeSpan.Zero;

		// In this constructor GameScore stays 0 and the flag stays false until AddGameScore and
		// FinalizeScores are called.
		this.ScoresAreFinal = false;


		// Nested reports go through AddQuestionReport, so both constructors fill the list the same
		// way.
		this.QuestionReports = new List<QuestionReport>();
		foreach (QuestionReport qr in questionReports) {
			AddQuestionReport(qr);
		}

		this.ScoreReports = new List<ScoreReport>();
	}


	public GameReport(
		string gameName, int profileID, int gameScore, int gameID, 
		DateTime startTime, TimeSpan duration, bool final,
		QuestionReport[] questionReports,
		ScoreReport[] scoreReports
	) {
		this.GameName = gameName;
		this.ProfileID = profileID;
		this.GameScore = gameScore;
		this.GameID = gameID;

		this.GameStartTime = startTime;
		this.GameDuration = duration;

		this.ScoresAreFinal = final;


		this.QuestionReports = new List<QuestionReport>();
		foreach (QuestionReport qr in questionReports) {
			AddQuestionReport(qr);
		}

		// The List constructor copies the array, so later Add or Clear calls leave the caller's
		// array untouched.
		this.ScoreReports = new List<ScoreReport>(scoreReports);
	}


	public string GameName {
		get; protected set;
	}

	public int ProfileID {
		get; set;
	}

	public int GameScore {
		get; protected set;
	}

	public int GameID {
		get; protected set;
	}


	public DateTime GameStartTime {
		get; protected set;
	}

	public TimeSpan GameDuration {
		get; protected set;
	}

	public bool ScoresAreFinal {
		get; protected set;
	}


	public List<QuestionReport> QuestionReports {
		get; protected set;
	}

	public List<ScoreReport> ScoreReports {
		get; protected set;
	}
	

	public void AddQuestionReport (QuestionReport report) {
		QuestionReports.Add(report);
	}

	public void AddScoreReport (ScoreReport report) {
		ScoreReports.Add(report);
	}

	public void ClearScoreReports () {
		ScoreReports.Clear();
	}

	public void FinalizeScores () {
		ScoresAreFinal = true;
	}

	public void SetStartTime (DateTime startTime) {
		GameStartTime = startTime;
	}

	/// <summary>
	/// For example, a start of 10:00:00 and an end of 10:03:30 give a duration of 00:03:30. An end
	/// before the start gives a negative span.
	/// </summary>
	public void AddEndTime (DateTime endTime) {
		GameDuration = endTime - GameStartTime;
	}

	public void AddGameScore(int gameScore)
	{
		GameScore = gameScore;
	}
	
	public static GameReport Parse (string representation) {
		//  format: "[GameReport: GameName={0}, ProfileID={1}, GameScore={2}, GameID={3}, GameStartTime={4}, GameDuration={5}, ScoresAreFinal={6}, QuestionReports={7}, ScoreReports={8}]"
		string[] fields = null;
		// The split works on labels, not positions, so fields[1] holds the ProfileID value and
		// fields[2] the GameScore value, matching the order the constructor expects.
		try {
			// "sub-split"
			fields = representation.Split(
				new string[]{"[GameReport: GameName=", ", GameScore=", ", ProfileID=", ", GameID=", ", GameStartTime=", ", GameDuration=", ", ScoresAreFinal=", ", QuestionReports=(", "), ScoreReports=(", ")]"}
			);
			
			// the "sub-split" includes the first and last elements of the format we don't want, so remove them
			fields = fields.Subarray(1, 9);
			
			// split reports lists into each report chunk
			List<QuestionReport> questionReports = new List<QuestionReport>();
			// Splitting on the opening label strips it from each chunk, so the label is put back
			// before parsing. A trailing ", " is trimmed, and an empty "()" list gives no chunks.
			foreach(string s in fields[7].Split(StringSplitOptions.RemoveEmptyEntries, new string[]{"[QuestionReport: "})) {
				string qrstring = "[QuestionReport: " + s;
				if(qrstring.EndsWith(", ")) {
					qrstring = qrstring.Substring(0, qrstring.Length - (", ").Length);
				}
				questionReports.Add(QuestionReport.Parse(qrstring));
			}
			
			List<ScoreReport> scoreReports = new List<ScoreReport>();
			foreach(string s in fields[8].Split(StringSplitOptions.RemoveEmptyEntries, new string[]{"[ScoreReport: "})) {
				string srstring = "[ScoreReport: " + s;
				if(srstring.EndsWith(", ")) {
					srstring = srstring.Substring(0, srstring.Length - (", ").Length);
				}
				scoreReports.Add(ScoreReport.Parse(srstring));
			}
			
			// This uses the full constructor, so the parsed duration, score and finalized flag are
			// restored as saved rather than reset.
			return new GameReport(
				fields[0], 
				int.Parse(fields[1]), 
				int.Parse(fields[2]),
				int.Parse(fields[3]),
				DateTime.Parse(fields[4]),
				TimeSpan.Parse(fields[5]),
				bool.Parse(fields[6]),
				questionReports.ToArray(),
				scoreReports.ToArray()
			);
		} catch(Exception e) {
			// Any failure ends here: a missing label, a bad number, date or bool, or a nested
			// parse error. It is logged and rethrown as ArgumentException with the original
			// exception inside.
			Debug.LogError(fields.ToEnumeratedString<string[]>(representation));
			throw new ArgumentException("String cannot be parsed into a GameReport.", "representation", e);
		}
	}

	/// <summary>
	/// The question reports as the game service's 118 command takes them: per question, in order,
	/// "QuestionID|ChosenAnswerID|CorrectAnswerID|seconds to answer|PackID|SkillID", all joined by "|".
	/// </summary>
	public string ToPipedServiceString () {
		// The int cast truncates toward zero, so an answer given 4.8 seconds after the question is
		// asked is sent as 4.
		return "|".Join(QuestionReports.Select(report => "|".Join(
			report.QuestionID, report.ChosenAnswerID, report.CorrectAnswerID,
			(int) (report.AnswerTimestamp - report.QuestionTimestamp).TotalSeconds,
			report.PackID, report.SkillID)).ToArray());
	}

	/// <summary>
	/// The label order written here differs from the separator order in Parse, which is fine
	/// because Parse matches labels rather than positions.
	/// </summary>
	public override string ToString () {
		return string.Format(
			"[GameReport: GameName={0}, ProfileID={1}, GameScore={2}, GameID={3}, GameStartTime={4}, GameDuration={5}, ScoresAreFinal={6}, QuestionReports={7}, ScoreReports={8}]", 
			GameName, 
			ProfileID, 
			GameScore, 
			GameID, 
			GameStartTime, 
			GameDuration, 
			ScoresAreFinal, 
			string.Format("({0})", QuestionReports.JoinWith(" ")),
			string.Format("({0})", ScoreReports.JoinWith(" "))
		);
	}
}
