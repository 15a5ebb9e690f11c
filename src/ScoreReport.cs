/*
 * Pairs a game name with a score and round-trips through the text form "[ScoreReport:
 * GameName=..., Score=...]". GameReport embeds this form in its own ToString and parses it back
 * one chunk at a time.
 */
using System;

using UnityEngine;


// 3.5) FORMAT OF A SCORE REPORT
public class ScoreReport {
	public ScoreReport(string name, int score) {
		this.GameName = name;
		this.Score = score;
	}


	public string GameName {
		get; protected set;
	}

	public int Score {
		get; protected set;
	}
	

	public static ScoreReport Parse (string representation) {
		//  format: "[ScoreReport: GameName={0}, Score={1}]"
		string[] fields = null;
		try {
			//  split the report's fields
			fields = representation.Split(
				StringSplitOptions.RemoveEmptyEntries, 
				new string[]{"[ScoreReport: GameName=", ", Score=", "]"}
			);

			// For example, "[ScoreReport: GameName=Quiz, Score=120]" splits into "Quiz" and "120".
			return new ScoreReport(fields[0], int.Parse(fields[1]));
		} catch(Exception e) {
			Debug.LogError(fields.ToEnumeratedString<string[]>(representation));
			throw new ArgumentException("String cannot be parsed into a ScoreReport.", "representation", e);
		}
	}

	public override string ToString () {
		return string.Format("[ScoreReport: GameName={0}, Score={1}]", GameName, Score);
	}
}
