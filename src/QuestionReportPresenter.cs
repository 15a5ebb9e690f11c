using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is responsible for rendering a QuestionReport that is saved 
/// in GameReport. This prefab instance has variables that must be set by
/// GameReport when instantiated.
/// </summary>
public class QuestionReportPresenter : MonoBehaviour {

    public QuestionReport questionReport;

    //Declared as a gameObject since the text-mesh is active/deactive, rendering the text as well.
    public GameObject journalDisplayGameObject;
    public GameObject leftChevron;
    public GameObject rightChevron;
    public Text pageCountText;

    [SerializeField]
    private GameObject journalPagePrefab;

    [SerializeField]
    private GameObject journalPageParent;

    public RawImage questionImage;
    public RawImage[] answerImages;

    private CurriculumProvider curriculum;

    private Journal journal;

    // Use this for initialization
    void Start() {

        // Needs an object tagged "Provider" that holds a CurriculumProvider.
        GameObject provider = GameObject.FindWithTag("Provider");
        this.curriculum = provider.GetComponent<CurriculumProvider>();

        // The journal loads asynchronously. Until onLoad runs, HelpButtonPressed only logs.
        this.questionReport.LoadJournal(curriculum, onLoad: 
            j => this.ReadyJournal(j));

    }

    public void ReadyJournal(Journal j) {
        this.journal = j;
    }

    private void RemoveExistingJournalPages() {
        
        foreach(Transform child in journalPageParent.transform){
            // Destroy takes effect at the end of the frame, so the children are still present
            // until then.
            Destroy(child.gameObject);
        }
    }

    public void HelpButtonPressed() {

        // Pages are named from 1 in the order of journal.Pages.
        int page = 1;
        //Show Journal UI
        //Add Journal Pages in Journal UI

        if (journal != null) {

            this.journalDisplayGameObject.SetActive(true);

            foreach (Texture2D pageImage in journal.Pages) {
           
                GameObject journalPageInstance = Instantiate(this.journalPagePrefab);
                journalPageInstance.transform.SetParent(journalPageParent.transform,false);
                RawImage journalPageImage = journalPageInstance.GetComponent<RawImage>();

                //Set name for the page
                journalPageInstance.name = page.ToString();
                journalPageImage.texture = pageImage;

                page++;
            }    
        }
        else {
            
            Debug.Log("Journal not yet loaded.");
        }
    }

    public void HelpCloseButtonPressed() {
        RemoveExistingJournalPages();
        journalDisplayGameObject.SetActive(false);
    }

    /// <summary>
    /// This method clears the report.
    /// The report is set to null and the name is set to default.
    /// </summary>
    public void Clear() {
        this.gameObject.name = "Q&A Report";
        // Afterwards Start would fail on the null report, so Clear is meant for instances already
        // started.
        this.questionReport = null;
    }
}
