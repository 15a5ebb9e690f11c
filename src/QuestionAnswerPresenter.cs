using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a question and its answer choices on screens of the shape named by resolutionProfile,
/// and hands the chosen answer to the QuestionController. While a question is shown, the journal
/// of its skill can be opened once it has loaded. Answer i is given the i-th power color.
/// </summary>
public class QuestionAnswerPresenter : MonoBehaviour {

    public string resolutionProfile;

    [SerializeField]
    private GameObject questionPanel;
    [SerializeField]
    private RawImage questionImage;
    [SerializeField]
    private RawImage[] answerImages;
    [SerializeField]
    private Button[] answerButtons;
    [SerializeField]
    private Button journalButton;
    [SerializeField]
    private GameObject journalDisplayGameObject;
    [SerializeField]
    private RawImage journalPageImage;
    [SerializeField]
    private Text pageCountText;

    private static readonly PowerColor[] answerColors = { PowerColor.Blue, PowerColor.Red, PowerColor.Green, PowerColor.Yellow };

    private MultipleChoiceQuestion question;
    private bool isPresenting;
    private Journal journal;
    private int journalPage;

    void Awake() {
        for (int i = 0; i < answerButtons.Length; i++) {
            int answerIndex = i;
            answerButtons[i].onClick.AddListener(() => Answer(answerIndex));
        }
        journalButton.onClick.AddListener(OpenJournal);
        questionPanel.SetActive(false);
        journalDisplayGameObject.SetActive(false);
    }

    public void PresentQuestion(MultipleChoiceQuestion question) {
        this.question = question;
        this.isPresenting = true;
        this.journal = null;
        questionImage.texture = question.question;
        for (int i = 0; i < answerButtons.Length; i++) {
            answerButtons[i].gameObject.SetActive(i < question.answers.Length);
            if (i < question.answers.Length && i < answerImages.Length) {
                answerImages[i].texture = question.answers[i];
            }
        }
        journalButton.interactable = false;
        journalDisplayGameObject.SetActive(false);
        questionPanel.SetActive(true);
    }

    public void ReadyJournal(Journal journal) {
        this.journal = journal;
        journalButton.interactable = isPresenting && journal.Pages.Length > 0;
    }

    /// <summary>
    /// Answers with the choice shown at the given position; does nothing when no question is shown.
    /// </summary>
    public void Answer(int answerIndex) {
        if (!isPresenting) {
            return;
        }
        isPresenting = false;
        questionPanel.SetActive(false);
        journalDisplayGameObject.SetActive(false);
        FindObjectOfType<QuestionController>().AnswerQuestion(question.answerIDs[answerIndex], answerColors[answerIndex % answerColors.Length]);
    }

    public void OpenJournal() {
        if (journal == null || journal.Pages.Length == 0) {
            Debug.Log("Journal not yet loaded.");
            return;
        }
        journalDisplayGameObject.SetActive(true);
        ShowJournalPage(0);
    }

    public void NextJournalPage() {
        if (journal != null) {
            ShowJournalPage((journalPage + 1) % journal.Pages.Length);
        }
    }

    public void CloseJournal() {
        journalDisplayGameObject.SetActive(false);
    }

    private void ShowJournalPage(int page) {
        journalPage = page;
        journalPageImage.texture = journal.Pages[page];
        pageCountText.text = string.Format("{0} / {1}", page + 1, journal.Pages.Length);
    }
}
