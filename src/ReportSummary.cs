using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;


public class ReportSummary : MonoBehaviour {
	//	stats

	public Text questionsAnswered;
	public Text correctAnswers;
	public Text incorrectAnswers;
	public Text percentCorrect;
	public Text totalScore;

	public GameObject swipeToReviewTextGameObject;


	//	leaderboard

	public Text[] rankTexts;
	public Text[] gameNameTexts;
	public Text[] scoreTexts;

	//	report info

	public Text reportInformation;

	public GameReport gameReport;

	[SerializeField]
	private Button deleteThisReportButton;
	[SerializeField]
	private Text deleteThisReportText;

	/// <summary>
	/// Fills the leaderboard rows in list order and only when every report fits in both the name
	/// and score rows; otherwise nothing is shown.
	/// </summary>
	public void SetupLeaderboard (List<ScoreReport> scoreReports) {
		if (scoreReports.Count <= gameNameTexts.Length && scoreReports.Count <= scoreTexts.Length) {
			int idx = 0;
			foreach (ScoreReport scoreReport in scoreReports) {
				// Ranks are 1-based and padded to two digits, so the first row reads "01".
				rankTexts[idx].text = (idx+1).ToString("D2"); //  sets rank based on order in array, prepends 0s to numbers without 2 leading digits
				gameNameTexts[idx].text = scoreReport.GameName;
				scoreTexts[idx].text = scoreReport.Score.ToString();
				idx ++;
			}
		}
	}

	/// <summary>
	/// Deletes the shown report from PlayerPrefs and unloads it from the review menu.
	/// </summary>
	public void RemoveSelectedGameReport () {
		deleteThisReportText.text = "Deleting saved game report...";
		deleteThisReportButton.interactable = false;

		// is this report one that got quit early?
		if (gameReport.isIncomplete) {
			// if we're in the middle of a report, clear playerpref of it
			PlayerPrefs.DeleteKey("VL_UnfinishedGameReport");
		} else {
			// complete reports are stored in a string array in playerprefs
			List<string> existingGameReports = PlayerPrefsX.GetStringArray("VL_GameReports", "|").ToList();
			// Reports are matched by their ToString text, so only an entry whose serialized text
			// is identical is removed.
			existingGameReports.Remove(gameReport.ToString());
			PlayerPrefsX.SetStringArray("VL_GameReports", existingGameReports.ToArray(), "|");
		}
		// Writes the change to disk at once so the report does not come back after a crash.
		PlayerPrefs.Save();

		deleteThisReportText.text = "Delete this game report";
		deleteThisReportButton.interactable = true;
		
		//  unload report (since it was just deleted):
		ReviewMenu reviewMenu = GameObject.FindWithTag("ReviewMenu").GetComponent<ReviewMenu>();
		if (reviewMenu != null)
			reviewMenu.UnloadGameReport();
	}
}
