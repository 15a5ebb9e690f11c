/*
 * Shows the player's saved game reports as a list of buttons, and on selection opens a swipeable
 * report: a summary panel followed by one page per incorrectly answered question. Awake builds two
 * pools, one for list buttons and one for question pages, so later visits reuse objects instead of
 * creating them. Reports are read from PlayerPrefs, filtered to the current profile, and any
 * unparsable entry is deleted from storage. The flow runs TransitionFromMenu (list shown), then
 * LoadSelectedGameReport (list cleared, report built by a coroutine), then UnloadGameReport (pages
 * returned, list rebuilt), and finally TransitionTo to leave. The report buttons list holds
 * exactly the buttons currently fetched from the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class ReviewMenu : MonoBehaviour, IMenu
{
    public StarButton reviewButton;
    public Texture2D ringColor;
    public Color glowColor;

    // Prefabs
    [SerializeField]
    private Transform pooledQuestionReportPresenterPanelParent;
    [SerializeField]
    private GameObject reportButtonPrefab;

    // Report List
    [SerializeField]
    private GameObject reportListPanelGameObject;
    [SerializeField]
    private GameObject reportListContentPanelGameObject;
    [SerializeField]
    private GameObject noReportsTextGameObject;

    // Report Content
    [SerializeField]
    private GameObject reportPanelGameObject;
    [SerializeField]
    private GameObject reportContentPanelGameObject;
    [SerializeField]
    private GameObject questionReportPresenterPrefab;
    [SerializeField]
    private GameObject reportSummaryPrefab;
    [SerializeField]
    private ScrollRectSnapper scrollRectSnapper;
    [SerializeField]
    private GameObject leftChevronGameObject;
    [SerializeField]
    private GameObject rightChevronGameObject;

    // Report Here Button
    [SerializeField]
    private GameObject reviewButtonGameObject;

    /// <summary>
    /// Clock passed to each Timer that TransitionFromMenu creates.
    /// </summary>
    private TimeProvider time;
    private PlayerProfile playerProfile;
    private Journal journal;
    private Pool<Button> reportButtonPool;
    /// <summary>
    /// Kept in step by the pool callbacks: fetching a button adds it here and releasing it removes
    /// it.
    /// </summary>
    private List<Button> reportButtons;
    private Pool<GameObject> questionReportPresenterPool;
    private Transform pooledGameReportButtonParent;

    /// <summary>
    /// Heights in pixels passed to QuestionReport.LoadQuestion for each incorrectly answered
    /// question.
    /// </summary>
    private int questionHeight = 300;
    private int answerHeight = 100;
    private int widgetWidth;
    private int widgetHeight;

    public event EventHandler<MenuTransitionEventArgs> TransitioningToMenu;

    private void Awake()
    {
        // Each snap hides the left chevron on the first page and the right chevron on the last, so
        // they only appear where there is a page to move to.
        scrollRectSnapper.Snapped += (sender, e) =>
        {
            leftChevronGameObject.SetActive(!e.ContentIsFirst);
            rightChevronGameObject.SetActive(!e.ContentIsLast);
        };

        noReportsTextGameObject.SetActive(false);

		reportButtons = new List<Button>(10);
        pooledGameReportButtonParent = new GameObject("Unused Game Report Buttons").transform;
        pooledGameReportButtonParent.SetParent(pooledQuestionReportPresenterPanelParent.parent);
        // The second lambda clears a button and parks it, inactive, under the hidden parent; the
        // third adds it to reportButtons and attaches it to the visible list.
        reportButtonPool = new Pool<Button>(
            () => Instantiate(reportButtonPrefab).GetComponent<Button>(),
            releasedReportButton =>
            {
                reportButtons.Remove(releasedReportButton);
                releasedReportButton.name = "Report Button";
                releasedReportButton.onClick.RemoveAllListeners();
                releasedReportButton.GetComponentInChildren<Text>().text = string.Empty;
                releasedReportButton.transform.SetParent(pooledGameReportButtonParent, false);
                releasedReportButton.gameObject.SetActive(false);
            },
            fetchedReportButton =>
            {
                reportButtons.Add(fetchedReportButton);
                fetchedReportButton.transform.SetParent(reportListContentPanelGameObject.transform, false);
                fetchedReportButton.gameObject.SetActive(true);
            },
            capacity: 64);
        // NOTE: This pooling operation is a slowdown for the game, but is used to ensure the game doesn't lag after transitioning from this Menu.
        foreach (Button button in reportListContentPanelGameObject.GetComponentsInChildren<Button>(true))
            if (button.name != "No Reports Text")
                reportButtonPool.Release(button);

        // Question pages are parked inactive under the pooled parent, and are activated and moved
        // into the report content panel when fetched.
        questionReportPresenterPool = new Pool<GameObject>(
            () =>
            {
                GameObject questionReportPresenterGameObject = Instantiate(questionReportPresenterPrefab);
                return questionReportPresenterGameObject;
            },
            questionReportPresenterGameObject =>
            {
                questionReportPresenterGameObject.transform.SetParent(pooledQuestionReportPresenterPanelParent, false);
                questionReportPresenterGameObject.name = "Question Report Presenter Panel";
                questionReportPresenterGameObject.SetActive(false);
            },
            questionReportPresenterGameObject =>
            {
                questionReportPresenterGameObject.SetActive(true);
                questionReportPresenterGameObject.transform.SetParent(reportContentPanelGameObject.transform, false);
            },
            capacity: 64);
        // NOTE: This pooling operation is a slowdown for the game, but is used to ensure the game doesn't lag after transitioning from this Menu.
        if (pooledQuestionReportPresenterPanelParent != null)
            foreach (QuestionReportPresenter questionReportPresenter in pooledQuestionReportPresenterPanelParent.GetComponentsInChildren<QuestionReportPresenter>())
                questionReportPresenterPool.Release(questionReportPresenter.gameObject);

        // playerProfile must be assigned before RemoveOldGameReports, which compares each report's
        // ProfileID against it.
        GameObject providerGameObject = GameObject.FindWithTag("Provider");
        time = providerGameObject.GetComponent<TimeProvider>();
        // Leaving for another menu deactivates this one as well.
        TransitioningToMenu += (sender, e) => gameObject.SetActive(false);
        playerProfile = providerGameObject.GetComponent<PlayerProfile>();
        RemoveOldGameReports();
        // The menu stays hidden until TransitionFromMenu's timer stops and activates it.
        gameObject.SetActive(false);
    }

    public void LeftChevronPressed()
    {
        scrollRectSnapper.SnapToPreviousChild();
    }

    public void RightChevronPressed()
    {
        scrollRectSnapper.SnapToNextChild();
    }

    public void ReadyJournal(Journal j)
    {
        this.journal = j;
    }

    /// <summary>
    /// Keeps at most ten stored reports for the current profile and leaves other profiles' reports
    /// in place. The profile's reports are taken in stored order and the earliest extras are
    /// dropped. For example, with 13 matches, startIndex is 3 and the first three are removed from
    /// the full array before it is written back.
    /// </summary>
    private void RemoveOldGameReports()
    {
        if (PlayerPrefs.HasKey("VL_GameReports"))
        {
            const int maxProfileGameReports = 10;
            List<string> gameReports = new List<string>();
            string[] playerPrefGameReports = PlayerPrefsX.GetStringArray("VL_GameReports", "|", new string[0]);
            foreach (string gameReport in playerPrefGameReports)
            {
                GameReport parsedReport;
                try
                {
                    parsedReport = GameReport.Parse(gameReport);
                }
                catch (ArgumentException e)
                {
                    Debug.LogWarning(string.Format("ReviewMenu - Skipping invalid game report.\n{0}\n{1}", gameReport, e));
                    // The unparsable entry leaves the stored list read here.
                    RemoveCorruptReport(gameReport, "VL_GameReports");
                    continue;
                }

                // Other profiles' reports are not counted, so they are never purged here.
                if (parsedReport.ProfileID == playerProfile.ProfileId)
                    gameReports.Add(gameReport);
            }

            // NOTE: Purge old reports.
            if (gameReports.Count > maxProfileGameReports)
            {
                List<string> gameReportsValidForProfile = new List<string>(playerPrefGameReports);
                int startIndex = gameReports.Count - maxProfileGameReports;
                for (int x = 0; x < startIndex; x++)
                {
                    // List.Remove deletes only the first equal string, so each duplicate entry
                    // counts separately.
                    gameReportsValidForProfile.Remove(gameReports[x]);
                }

                PlayerPrefsX.SetStringArray("VL_GameReports", gameReportsValidForProfile.ToArray(), "|");
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// Rebuilds the button list from the unfinished report and the saved reports, keeping the
    /// current profile's only, newest first. It only adds buttons. RemoveExistingReportsFromList,
    /// called by LoadSelectedGameReport and TransitionTo, empties the list.
    /// </summary>
    private void ShowSavedGameReports()
    {
        List<GameReport> gameReports = new List<GameReport>();
        GameReport gameReport;

        // An unfinished game is stored under its own key and appears in the list flagged as
        // incomplete.
        string incompleteGameReport = PlayerPrefs.GetString("VL_UnfinishedGameReport", string.Empty);
        if (!string.IsNullOrEmpty(incompleteGameReport))
        {
            try
            {
                gameReport = GameReport.Parse(incompleteGameReport);
                gameReport.isIncomplete = true;
                if (gameReport.ProfileID == playerProfile.ProfileId)
                    gameReports.Add(gameReport);
            }
            catch (ArgumentException e)
            {
                Debug.LogWarningFormat("Failed to parse unfinished game report. Removing it.\n[Report] {0}\n[Exception] {1}", incompleteGameReport, e);
                // A corrupt unfinished report is deleted so it is not retried on the next visit.
                PlayerPrefs.DeleteKey("VL_UnfinishedGameReport");
            }
        }

        string[] savedGameReports = PlayerPrefsX.GetStringArray("VL_GameReports", "|", new string[0]);
        foreach (string savedGameReport in savedGameReports)
        {
            try
            {
                gameReport = GameReport.Parse(savedGameReport);
                if (gameReport.ProfileID == playerProfile.ProfileId)
                    gameReports.Add(gameReport);
            }
            catch (ArgumentException e)
            {
                Debug.LogWarningFormat("Failed to parse saved game report. Removing it.\n[Report] {0}\n[Exception] {1}", savedGameReport, e);
                RemoveCorruptReport(savedGameReport, "VL_GameReports");
            }
        }

        reportListPanelGameObject.SetActive(true);
        if (gameReports.Count == 0)
        {
            noReportsTextGameObject.SetActive(true);
        }
        else
        {
            // Shown by an earlier visit with no reports, the text leaves with this list.
            noReportsTextGameObject.SetActive(false);
            // Descending by start time, so the most recent game is first.
            gameReports.Sort((x, y) => y.GameStartTime.CompareTo(x.GameStartTime));

            int siblingIndex = 0;
            foreach (GameReport report in gameReports)
            {
                Button reportButton = reportButtonPool.Fetch();
                // Pooled buttons can come back in any child order, so each button is placed
                // explicitly at its sorted position.
                reportButton.transform.SetSiblingIndex(siblingIndex++);
                reportButton.onClick.AddListener(() => LoadSelectedGameReport(report));

                string gameDuration;
                if (report.isIncomplete)
                    gameDuration = "(incomplete game)";
                else
                {
                    // Whole games under one minute show seconds. Otherwise total minutes are
                    // rounded, e.g. 1 min 40 s is 1.67, which rounds to 2 ("for about 2 minutes").
                    int roundedMinuteCount = report.GameDuration.TotalMinutes < 1 ? 0 : Mathf.RoundToInt(Convert.ToSingle(report.GameDuration.TotalMinutes));
                    // A value of 1 covers durations from one minute to just under one and a half,
                    // since 1.5 rounds to 2.
                    switch (roundedMinuteCount)
                    {
                        case 0:
                            // Seconds is the 0 to 59 component, which is the whole duration here
                            // because it is under a minute.
                            gameDuration = string.Format("for {0} seconds", report.GameDuration.Seconds);
                            break;
                        case 1:
                            gameDuration = "for about a minute";
                            break;
                        default:
                            gameDuration = string.Format("for about {0} minutes", roundedMinuteCount);
                            break;
                    }
                }

                reportButton.name = string.Format("Report Button for Match {0} on {1}", report.GameID, report.GameStartTime);

                // Shows the short date and a 12-hour time, for example "3:05 PM", followed by the
                // duration phrase.
                reportButton.GetComponentInChildren<Text>().text = string.Format("{0:d} at {0:h:mm tt} {1}.", report.GameStartTime, gameDuration);
            }
        }
    }

    /// <summary>
    /// Reads the array stored under reportsKey, removes the first entry equal to theReport, and
    /// writes it back with an immediate save. The default key differs from the one the calls here
    /// pass, "VL_GameReports".
    /// </summary>
    public void RemoveCorruptReport(string theReport, string reportsKey = "VL_UnsentGameReports")
    {
        List<string> gameReports = new List<string>(PlayerPrefsX.GetStringArray(reportsKey, "|", new string[0]));
        gameReports.Remove(theReport);
        PlayerPrefsX.SetStringArray(reportsKey, gameReports.ToArray(), "|");
        PlayerPrefs.Save();
    }

    private void RemoveExistingReportsFromList()
    {
        // Terminates only because the release callback removes the button from reportButtons.
        while (reportButtons.Count > 0)
            reportButtonPool.Release(reportButtons.First());
    }

    /// <summary>
    /// Hides the list and the review button and starts building the chosen report. The report panel
    /// appears only once the coroutine has loaded every needed question.
    /// </summary>
    public void LoadSelectedGameReport(GameReport gameReport)
    {
        reviewButtonGameObject.SetActive(false);
        StartCoroutine(AwaitGameReport(gameReport));
        reviewButton.GetComponent<Collider>().enabled = false; // NOTE: This will disable the Collider and ObjectInteracter scripts that are attached.

        RemoveExistingReportsFromList();
        reportListPanelGameObject.SetActive(false);
    }

    /// <summary>
    /// Counts correct and incorrect answers, starts an asynchronous load for each incorrect
    /// question, and yields frames until every load has called back. It then builds the summary and
    /// one pooled page per loaded question, in answer order.
    /// </summary>
    private IEnumerator AwaitGameReport(GameReport gameReport)
    {
        int correctAnswerCount = 0;
        int incorrectAnswerCount = 0; // NOTE: There might not be a report for each QuestionReport.
        int loadedQuestionCount = 0;

        int questionCount = gameReport.QuestionReports.Count;
        // Sized for the case where every question was wrong. Only the first incorrectAnswerCount
        // slots get filled, and the rest stay null.
        MultipleChoiceQuestion[] incorrectlyAnsweredQuestions = new MultipleChoiceQuestion[questionCount];
        QuestionReport[] incorrectlyAnsweredQuestionReports = new QuestionReport[questionCount];

        foreach (QuestionReport questionReport in gameReport.QuestionReports)
        {
            if (questionReport.ChosenAnswerID == questionReport.CorrectAnswerID)
                correctAnswerCount++;
            else
            {
                Action incrementLoadCount = () => loadedQuestionCount++;
                Action loadingAction = () =>
                {
                    // loadingAction runs at once, before the increment below, so index is this
                    // question's slot. For example, the third wrong answer gets index 2 even if
                    // its callback arrives later.
                    int index = incorrectAnswerCount;
                    questionReport.LoadQuestion(
                        questionHeight,
                        answerHeight,
                        this,
                        question =>
                        {
                            incorrectlyAnsweredQuestions[index] = question;
                            incorrectlyAnsweredQuestionReports[index] = questionReport;
                            incrementLoadCount();
                        });
                };
                loadingAction();

                incorrectAnswerCount++;
            }
        }

        // Wait until all incorrect questions are loaded.
        while (loadedQuestionCount < incorrectAnswerCount)
            yield return null;

        // Add the summary panel.
        reportPanelGameObject.SetActive(true);
        // Added before any question page, so the summary is the first child and the first page the
        // snapper shows.
        GameObject reportSummaryGameObject = Instantiate(reportSummaryPrefab);
        reportSummaryGameObject.SetActive(true);
        reportSummaryGameObject.transform.SetParent(reportContentPanelGameObject.transform, false);
        ReportSummary reportSummary = reportSummaryGameObject.GetComponent<ReportSummary>();
        // The "00" prefix places the summary before the question pages, which are named "01", "02"
        // and onward.
        reportSummary.gameObject.name = "00 GameSummary";
        reportSummary.questionsAnswered.text = questionCount.ToString();
        reportSummary.correctAnswers.text = correctAnswerCount.ToString();
        reportSummary.incorrectAnswers.text = string.Format("{0}", incorrectAnswerCount);
        if (incorrectAnswerCount > 0)
            reportSummary.swipeToReviewTextGameObject.SetActive(true);
        else
            reportSummary.swipeToReviewTextGameObject.SetActive(false);
        if (questionCount == 0)
            reportSummary.percentCorrect.text = "n/a";
        else
            reportSummary.percentCorrect.text = string.Format("{0}", Mathf.RoundToInt((float) correctAnswerCount / questionCount * 100));
        reportSummary.totalScore.text = gameReport.GameScore.ToString();
        reportSummary.SetupLeaderboard(gameReport.ScoreReports);
        reportSummary.gameReport = gameReport;

        if (gameReport.isIncomplete)
            reportSummary.reportInformation.text = string.Format("{0:d} at {0:h:mm tt} (incomplete game).", gameReport.GameStartTime);
        else
            reportSummary.reportInformation.text = string.Format("{0:d} at {0:h:mm tt} for {1} minutes and {2} seconds.", gameReport.GameStartTime, (int)gameReport.GameDuration.TotalMinutes, gameReport.GameDuration.Seconds);

        // Add the incorrectly answered questions.
        for (int i = 0; i < incorrectlyAnsweredQuestions.Length; ++i)
        {
            MultipleChoiceQuestion question = incorrectlyAnsweredQuestions[i];
            QuestionReport questionReport = incorrectlyAnsweredQuestionReports[i];

            if (questionReport == null)
                continue; // NOTE: Skip this onebecause it's an unused portion of the array of questions.

            GameObject questionReportPresenterGameObject = questionReportPresenterPool.Fetch();
            QuestionReportPresenter questionReportPresenter = questionReportPresenterGameObject.GetComponent<QuestionReportPresenter>();
            // The one-based slot number, zero-padded, for example slot 0 is named "01".
            questionReportPresenterGameObject.name = string.Format("{0:D2}", i + 1);

            if (questionReportPresenter != null)
                questionReportPresenter.questionReport = questionReport;

            // Copies the question texture and its first four answer textures into the page's
            // images.
            questionReportPresenter.questionImage.texture = question.question;
            questionReportPresenter.answerImages[0].texture = question.answers[0];
            questionReportPresenter.answerImages[1].texture = question.answers[1];
            questionReportPresenter.answerImages[2].texture = question.answers[2];
            questionReportPresenter.answerImages[3].texture = question.answers[3];
        }

        // The right chevron appears only when question pages follow the summary. The snapper's
        // handler updates it after later snaps.
        rightChevronGameObject.SetActive(incorrectAnswerCount > 0);
    }

    /// <summary>
    /// Returns to the list: snaps back to the summary, empties the content panel, re-enables the
    /// review button, and rebuilds the report buttons.
    /// </summary>
    public void UnloadGameReport()
    {
        scrollRectSnapper.SnapToFirstChild();

        // Remove all QuestionReportPresenters and table report children from the panel.
        while (reportContentPanelGameObject.transform.childCount > 0)
        {
            // Every branch moves child 0 out of the panel. Releasing reparents it to the pooled
            // parent, and the other branch unparents it.
            Transform childTransform = reportContentPanelGameObject.transform.GetChild(0);
            if (childTransform.GetComponent<QuestionReportPresenter>() != null)
                questionReportPresenterPool.Release(childTransform.gameObject);
            else
            {
                // Destroy takes effect only at the end of the frame, so without unparenting first
                // the child count would never drop and the loop would not end.
                childTransform.parent = null;
                Destroy(childTransform.gameObject);
            }
        }

        reportPanelGameObject.SetActive(false);
        reviewButtonGameObject.SetActive(true);
        reviewButton.GetComponent<Collider>().enabled = true; // NOTE: This will enable the Collider and ObjectInteracter scripts that are attached.

        ShowSavedGameReports();
    }

    /// <summary>
    /// Returns a started timer. When it stops, the list panel is resized and the menu with its
    /// saved reports is shown.
    /// </summary>
    public Timer TransitionFromMenu(Action<float> transitioner, float seconds, IMenu previousMenu)
    {
        Timer timer = new Timer(time, seconds);
        timer.Stopped += (sender, e) =>
        {
            RectTransform rectTransform = reportListPanelGameObject.GetComponent<RectTransform>();
            // Width in canvas units is the screen width minus height/2.5, divided by the canvas
            // scale. For example, at 1920x1080 with scale 1 this is 1920 - 432 = 1488.
            rectTransform.sizeDelta = new Vector2((Screen.width - (Screen.height / 2.5f)) / reportListPanelGameObject.GetComponentInParent<Canvas>().scaleFactor, rectTransform.sizeDelta.y);

            gameObject.SetActive(true);
            reportListPanelGameObject.SetActive(true);
            ShowSavedGameReports();
        };

        timer.Start();

        return timer;
    }

    /// <summary>
    /// Releases the list buttons to the pool first, then raises TransitioningToMenu, whose handler
    /// from Awake also deactivates this menu, then hides both panels.
    /// </summary>
    public void TransitionTo(IMenu menu, Timer timer)
    {
        RemoveExistingReportsFromList();
        OnTransitioningToMenu(new MenuTransitionEventArgs(menu, timer));

        reportListPanelGameObject.SetActive(false);
        reportPanelGameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    private void OnTransitioningToMenu(MenuTransitionEventArgs e)
    {
        if (TransitioningToMenu != null)
            TransitioningToMenu(this, e);
    }
}
