using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Lets the player choose a subject, then a level, topic and skills from the downloaded curriculum.
/// Each choice clears the choices below it and rebuilds the lists under it.
/// </summary>
public class CurriculumMenu : MonoBehaviour, IMenu {
	
	public event EventHandler<MenuTransitionEventArgs> TransitioningToMenu;
    PlayerProfile playerProfile;

    public Texture2D ringColor;
    public Color glowColor;

    // Curriculum data structure
    Dictionary<Subject, Dictionary<Level, Dictionary<Topic, List<Skill>>>> curricula;

    // Message shown when the curriculum has not been set
    public GameObject curriculumNotSetMessage;

    TimeProvider time;
    public GameObject curriculumPanelGameObject;
    [SerializeField]
    private GameObject curriculumRadioButtonPrefab;
    [SerializeField]
    private GameObject curriculumTogglePrefab;
    [SerializeField]
    private GameObject subjectsContentPanelGameObject;
    [SerializeField]
    private GameObject levelsContentPanelGameObject;
    [SerializeField]
    private GameObject topicsContentPanelGameObject;
    [SerializeField]
    private GameObject skillsContentPanelGameObject;
    [SerializeField]
    private GameObject selectAllSkillsButtonGameObject;
    bool togglingSkillSelection = false;
    

	void Awake () {
		GameObject provider = GameObject.FindWithTag("Provider");
		time = provider.GetComponent<TimeProvider>();
		playerProfile = provider.GetComponent<PlayerProfile>();

		// The download runs as a coroutine on the TimeProvider, so it keeps going while this
		// object is inactive. Until it finishes, curricula stays null and the subject list is not
		// built.
		time.StartCoroutine(LoadCurriculum());

		RemoveExistingSubjects();
		RemoveExistingLevels();
		RemoveExistingTopics();
		RemoveExistingSkills();
		
		// make sure the whole menu is NOT visible
		gameObject.SetActive(false);
		curriculumPanelGameObject.SetActive(false);
	}

	/// <summary>
	/// A failed request starts a new download straight away, with no limit on retries and no delay
	/// between them.
	/// </summary>
	IEnumerator LoadCurriculum() {
		
		// Load the versions xml
		WWW request = new WWW("https://cache.lessons.example/curriculum/curriculum.xml");
		// Wait until done
		while (!request.isDone) yield return null;
    	// The request is already done when it is handed on. The success handler reads
    	// request.text, not its parameter. A parse error from XDocument.Parse happens outside the
    	// try block.
    	time.Request(request, 
    	delegate(WWW success) {
			// Convert it to a XDoc
			XDocument parsableCurriculumFile = XDocument.Parse(request.text);
			
			// Parse all of the different curricula in the file
			try {
				curricula = CurriculumProvider.ParseCurricula(parsableCurriculumFile);
			} catch (Exception e) {
				Debug.Log("Exception when calling ParseCurricula " + e);
			}

			// A menu opened before the download finished is filled now.
			if (curricula != null && curriculumPanelGameObject.activeSelf)
				ReadSubjects();
		}, 
		delegate(string failure) {
			time.StartCoroutine(LoadCurriculum());
		});
	}

	IEnumerator Wait(WWW request) {

		// Wait until done
		while (!request.isDone) yield return null;
		
		// Convert it to a XDoc
		XDocument xml = XDocument.Parse(request.text);

		// Parse all of the different curricula in the file
		try {
			curricula = CurriculumProvider.ParseCurricula(xml);
		} catch (Exception e) {
			Debug.Log("Exception when calling ParseCurricula " + e);
		}

	}


	/// <summary>
	/// A selection is complete only when the subject and level ids are non-empty, the topic and
	/// pack ids are above zero, and at least one skill is chosen. The return value and the "not
	/// set" message always agree.
	/// </summary>
	public bool ValidateCurriculumSelection() {
		bool isValid = true;	// Inititally each selection is valid. We will set this to false if the selected subject, level, topic and skills say it is invalid.
		
		if (playerProfile.SubjectId == string.Empty)
			isValid = false;
		if (playerProfile.LevelId == string.Empty )
			isValid = false;
		if (playerProfile.TopicId <= 0)
			isValid = false;
		if (playerProfile.PackId <= 0)
			isValid = false;
		if (playerProfile.SkillIds.Length == 0)
			isValid = false;
		
		// If there is a curriculum not set message, turn on the opposite value of isValid
		// (i.e. message will display when the curriculum has not been selected
		if (curriculumNotSetMessage != null)
			curriculumNotSetMessage.SetActive(!isValid);
		
		return isValid;
	}

	public void ReadSubjects() {
		List<Subject> subjects = new List<Subject>();
		// Throws if the curriculum has not loaded yet. TransitionFromMenu and the download check
		// curricula for null before calling this.
		subjects = curricula.Keys.ToList();
		RemoveExistingSkills();
		RemoveExistingTopics();
		RemoveExistingLevels();
		RemoveExistingSubjects();
		PopulateSubjectsMenu(subjects);
	}

	public void SubjectSelected(Subject selectedSubject, bool status) {

		// ToggleGroup also calls this with false for the radio button being switched off, and that
		// call is ignored.
		if (status) {
			// Determine if the newly selected subject is the same as the one that is already selected
			if (playerProfile.SubjectId != selectedSubject.SubjectId) {
				
				// Since this is a different subject, reset all of the other options
				playerProfile.SubjectId = selectedSubject.SubjectId;
				// Everything below the subject is cleared so that no level, topic or skill from
				// another subject survives.
				playerProfile.LevelId = string.Empty;
				playerProfile.TopicId = 0;
				playerProfile.PackId = 0;
				playerProfile.SkillIds = new int[0];
				
				ReadLevels(selectedSubject);
				
				// Now validate what we have...this will disable the Start Training button if necessary.
				ValidateCurriculumSelection();
			}
		}
	}

	public void ReadLevels(Subject subject) {
		List<Level> levels = new List<Level>();
		// Keys are looked up by Subject object, so the argument must be the same key instance or
		// compare equal to it.
		levels = curricula[subject].Keys.ToList();
		RemoveExistingSkills();
		RemoveExistingTopics();
		RemoveExistingLevels();
		PopulateLevelsMenu(subject, levels);
	}

	public void LevelSelected(Subject selectedSubject, Level selectedLevel, bool status) {
		
		if (status) {
			
			// Picking the level that is already selected changes nothing, so the saved topic and
			// skills are kept.
			if (playerProfile.LevelId != selectedLevel.LevelId) {
				
				// Since this is a different level
				playerProfile.LevelId = selectedLevel.LevelId;
				playerProfile.TopicId = 0;
				playerProfile.PackId = 0;
				playerProfile.SkillIds = new int[0];
				
				ReadTopics(selectedSubject, selectedLevel);
				
				// Now validate what we have...this will disable the Start Training button if necessary.
				ValidateCurriculumSelection();
			}
		}		
	}

	public void ReadTopics(Subject subject, Level level) {
		List<Topic> topics = new List<Topic>();
		topics = curricula[subject][level].Keys.ToList();
		RemoveExistingSkills();
		RemoveExistingTopics();
		PopulateTopicsMenu(subject, level, topics);
	}
	
	public void TopicSelected(Subject selectedSubject, Level selectedLevel, Topic selectedTopic, bool status) {
		
		if (status)
		{
			// Verify that we are not selecting the same topic as we currently have selected
			if (playerProfile.TopicId != selectedTopic.TopicId)
			{
				// Since this is a different topic
				playerProfile.TopicId = selectedTopic.TopicId;
				// The pack comes from the topic, so a topic choice sets both ids at once.
				playerProfile.PackId = selectedTopic.PackId;
				playerProfile.SkillIds = new int[0];
				
				ReadSkills(selectedSubject, selectedLevel, selectedTopic);	
				
				// Now validate what we have...this will disable the Start Training button if necessary.
				ValidateCurriculumSelection();
			}
		}
	}
	
	public void ReadSkills(Subject subject, Level level, Topic topic)  {
		List<Skill> skills = new List<Skill>();
		skills = curricula[subject][level][topic].ToList();
		RemoveExistingSkills();
		PopulateSkillsMenu(subject, level, topic, skills);
	}

	public void SkillSelectionChanged() {
		
		// Only evaluate if we are NOT toggling selections. i.e. do nothing if we are pushing the toggle button
		if (!togglingSkillSelection) {
			
			// Start with a new list for Skill Ids
			
			List<int> skillIds = new List<int>();
			// childCount may still include cells passed to Destroy this frame, because Destroy is
			// deferred until the end of the frame.
			int numCellContents = skillsContentPanelGameObject.transform.childCount;
			int numSkillsSelected = 0;
			
			// Calculate the skills that are selected
			foreach (Transform cellTransform in skillsContentPanelGameObject.transform) {
				if (cellTransform.gameObject.GetComponentInChildren<Toggle>().isOn == true) {
					numSkillsSelected++;
					
					int skillIdTemp = 0;
					// The skill id is read back from the cell's name, which PopulateSkillsMenu
					// sets. A name that does not parse adds 0.
					int.TryParse(cellTransform.gameObject.name, out skillIdTemp); 
					skillIds.Add(skillIdTemp);
				}
			}
			
			// Determine what is going to happen to the select all button
			bool allSkillIdsSelected = false;
			// With no skill cells, 0 equals 0, so the button reads "Deselect all".
			if (numSkillsSelected == numCellContents) {
				allSkillIdsSelected = true;
			}
			
			selectAllSkillsButtonGameObject.GetComponentInChildren<Text>().text = allSkillIdsSelected ? "Deselect all" : "Select all"; 
			
			// Now set the SkillIds property.
			playerProfile.SkillIds = skillIds.ToArray();
					
			ValidateCurriculumSelection();
		}
		
	}
	
	/// <summary>
	/// Chooses the action from the button label, so the label text must match "Deselect all"
	/// exactly.
	/// </summary>
	public void ToggleAllSkills ()
	{
		// Set the flag to say that we are toggling skills, so that the toggle method does not evaluate while we are in the middle of toggling
		togglingSkillSelection = true;
		
		// Read the text in the select/deselect button to determine what action to take
		string selectButtonText = selectAllSkillsButtonGameObject.GetComponentInChildren<Text>().text;
		
		// Start with a new list of selected skills
		foreach (Transform cellTransform in skillsContentPanelGameObject.transform) {
			Toggle skillToggle = cellTransform.gameObject.GetComponentInChildren<Toggle>();
			if (selectButtonText == "Deselect all") {
				skillToggle.isOn = false;
			} else {
				skillToggle.isOn = true;	
			}
		}
		
		togglingSkillSelection = false;
		SkillSelectionChanged();
	}
	
	public void ReadItems() {

	}
	
	// ============================ SUBJECT, LEVEL, TOPIC AND SKILLS SETUP ===================================
	
	// Clear the menu of subject entries
	void RemoveExistingSubjects() {
		// Removing existing subjects in the subject list
		foreach (Transform item in subjectsContentPanelGameObject.transform) {
			// Destroy is deferred until the end of the frame, so the old children are still
			// counted until then.
			Destroy(item.gameObject);
		}
	}
	
	void PopulateSubjectsMenu(List<Subject> subjects) {
		

		float radioButtonMaxWidth = 0.0f; 
		
		// Now cycle through the subjects 
		foreach (Subject s in subjects) {
			// Create the radio button curriculum item
			var curriculumRadioItem = Instantiate(curriculumRadioButtonPrefab);
			
			// Capture the subject for the call back method
			Subject mySubject = s;

			Text radioButtonText = curriculumRadioItem.GetComponentInChildren<Text>();
			// Set the text field
			radioButtonText.text = s.Name;
			
			// The widest label is tracked here but not used after the loop.
			radioButtonMaxWidth = Mathf.Max(radioButtonMaxWidth, radioButtonText.preferredWidth / curriculumPanelGameObject.GetComponentInParent<Canvas>().scaleFactor);
			
			// Set the GameObject's name to the subject id (this will help us later for processing the ongoing list of selected subjects and levels)
			curriculumRadioItem.name = s.SubjectId;
			
			// Now add the status change listener if there is a Toggle object in the CurriculumRadioButton object
			Toggle radioButtonToggle = curriculumRadioItem.GetComponent<Toggle>();
			
			// if this is the subject selected but not loaded, then turn on the toggle and read the associated levels
			string currentSubjectId = playerProfile.SubjectId;
			// Restores a saved subject by switching its toggle on and building its levels in the
			// same pass. The levels are built before the listener is added, so SubjectSelected
			// does not fire and the saved choices below it are not cleared.
			if (!String.IsNullOrEmpty(currentSubjectId)) {
				if (mySubject.SubjectId == currentSubjectId) {
					radioButtonToggle.isOn = true;
					ReadLevels(mySubject);
				}
			}
			
			// Now setup the call back method
			radioButtonToggle.onValueChanged.AddListener(delegate(bool status) {
				SubjectSelected(mySubject, status);
			});
			
			// Now set the item parent so that it shows up in the subject content panel
			curriculumRadioItem.transform.SetParent(subjectsContentPanelGameObject.transform, false);
			
			// Also set the toggle group so that only one radio button can be selected at a time
			ToggleGroup radioButtonToggleGroup = subjectsContentPanelGameObject.GetComponent<ToggleGroup>();
			radioButtonToggle.group = radioButtonToggleGroup;
		}
	}
	
	// Clear the menu of level entries
	void RemoveExistingLevels() {
		// Removing existing levels in the levels list
		foreach (Transform item in levelsContentPanelGameObject.transform) {
			Destroy(item.gameObject);
		}
	}
	
	void PopulateLevelsMenu(Subject subject, List<Level> levels) {

		// Levels are sorted by SortLevel, and ties are broken by LevelId so the order is stable.
		var sorted = levels.OrderBy(level => level.SortLevel).ThenBy(level => level.LevelId);
		
		float radioButtonMaxWidth = 0.0f;
		
		// Now cycle through the levels 
		foreach (Level l in sorted) {
			// Create the radio button curriculum item
			var curriculumRadioItem = Instantiate(curriculumRadioButtonPrefab);
			
			// Capture the level for the call back method
			Level myLevel = l;

			Text radioButtonText = curriculumRadioItem.GetComponentInChildren<Text>();
			// Set the text field
			radioButtonText.text = l.LevelId;
			
			radioButtonMaxWidth = Mathf.Max(radioButtonMaxWidth, radioButtonText.preferredWidth / curriculumPanelGameObject.GetComponentInParent<Canvas>().scaleFactor);
			
			// Set the GameObject's name to the level id (this will help us later for processing the ongoing list of selected subjects and levels)
			curriculumRadioItem.name = l.LevelId;
			
			// Now add the status change listener if there is a Toggle object in the CurriculumRadioButton object
			Toggle radioButtonToggle = curriculumRadioItem.GetComponent<Toggle>();
			
			// if this is the level selected but not loaded, then turn on the toggle and read the associated topics
			string currentLevelId = playerProfile.LevelId;
			// Same restore pattern one tier down. Turning the toggle on before the listener is
			// attached keeps the saved topic.
			if (!String.IsNullOrEmpty(currentLevelId)) {
				if (myLevel.LevelId == currentLevelId) {
					radioButtonToggle.isOn = true;
					ReadTopics(subject, myLevel);
				}
			}
			
			// Now setup the call back method
			radioButtonToggle.onValueChanged.AddListener(delegate(bool status) {
				LevelSelected(subject, myLevel, status);
			});
			
			// Now set the item parent so that it shows up in the level content panel
			curriculumRadioItem.transform.SetParent(levelsContentPanelGameObject.transform, false);
			
			// Also set the toggle group so that only one radio button can be selected at a time
			ToggleGroup radioButtonToggleGroup = levelsContentPanelGameObject.GetComponent<ToggleGroup>();
			radioButtonToggle.group = radioButtonToggleGroup;
		}
		
	}
	
	// Clear the menu of topic entries
	void RemoveExistingTopics() {
		// Removing existing topics in the topics list
		foreach (Transform item in topicsContentPanelGameObject.transform) {
			Destroy(item.gameObject);
		}
	}
	
	void PopulateTopicsMenu(Subject subject, Level level, List<Topic> topics) {
		
		var sorted = topics.OrderBy(topic => topic.SortLevel).ThenBy(topic => topic.Name);
		
		float radioButtonMaxWidth = 0.0f;
		
		// Now cycle through the topics 
		foreach (Topic t in sorted) {
			
			// Capture the topic for the call back method
			Topic myTopic = t;
			var curriculumRadioItem = Instantiate(curriculumRadioButtonPrefab);

			Text radioButtonText = curriculumRadioItem.GetComponentInChildren<Text>();
			// Set the text field
			radioButtonText.text = t.Name;
			
			radioButtonMaxWidth = Mathf.Max(radioButtonMaxWidth, radioButtonText.preferredWidth / curriculumPanelGameObject.GetComponentInParent<Canvas>().scaleFactor);
			
			// Set the GameObject's name to the topic id (this will help us later for processing the ongoing list of selected subjects and levels)
			curriculumRadioItem.name = t.TopicId.ToString();
			
			// Now add the status change listener if there is a Toggle object in the CurriculumRadioButton object
			Toggle radioButtonToggle = curriculumRadioItem.GetComponent<Toggle>();
			
			// if this is the topic selected but not loaded, then turn on the toggle and read the associated skills
			int currentTopicId = playerProfile.TopicId;
			
			// There is no empty check here: a TopicId of 0 only matches a topic whose id is 0.
			if (myTopic.TopicId == currentTopicId) {
				radioButtonToggle.isOn = true;
				ReadSkills(subject, level, myTopic);
			}
			
			// Now setup the call back method
			radioButtonToggle.onValueChanged.AddListener(delegate(bool status) {
				TopicSelected(subject, level, myTopic, status);
			});
			
			// Now set the item parent so that it shows up in the topic content panel
			curriculumRadioItem.transform.SetParent(topicsContentPanelGameObject.transform, false);
			
			// Also set the toggle group so that only one radio button can be selected at a time
			ToggleGroup radioButtonToggleGroup = topicsContentPanelGameObject.GetComponent<ToggleGroup>();
			radioButtonToggle.group = radioButtonToggleGroup;
		}
		
	}
	
	// Clear the menu of skill entries
	void RemoveExistingSkills() {
		// Removing existing skills in the skill list
		foreach (Transform item in skillsContentPanelGameObject.transform) {
			// The select-all button stays disabled from here until PopulateSkillsMenu finishes.
			Destroy(item.gameObject);
		}
		
		// Turn off the select all button until we run the read skills method
		Text selectAllButtonText = selectAllSkillsButtonGameObject.GetComponentInChildren<Text>();
		if (selectAllButtonText != null)
			selectAllButtonText.text = "Select all";
		selectAllSkillsButtonGameObject.GetComponent<Button>().interactable = false;
		
	}
	
	void PopulateSkillsMenu(Subject subject, Level level, Topic topic, List<Skill> skills) {
		
		var sorted = skills.OrderBy(skill => skill.SortLevel).ThenBy(skill => skill.Name);
		
		// Set the width of each text and the number that are already selected
		int skillIdCount = 0;
		bool allSkillIdsSelected = false;
		
		float checkboxMaxWidth = 0.0f;
	
		// Now cycle through the items 
		foreach (Skill skill in sorted) {
			// Create the checkbox curriculum item
			var curriculumCheckItem = Instantiate(curriculumTogglePrefab);

			Text checkboxText = curriculumCheckItem.GetComponentInChildren<Text>();
			// Set the text field. Need to change Component / Isolation to Component/ Isolation for line breaks
			var checkboxSkillName = skill.Name.Replace("/", "/ ");
			checkboxText.text = checkboxSkillName;
			
			checkboxMaxWidth = Mathf.Max(checkboxMaxWidth, checkboxText.preferredWidth / curriculumPanelGameObject.GetComponentInParent<Canvas>().scaleFactor);
			
			// Set the GameObject's name to the skill id (this will help us later for processing the ongoing list of selected subjects and levels)
			curriculumCheckItem.name = skill.SkillId.ToString();
			
			// Now add the status change listener if there is a Toggle object in the CurriculumRadioButton object
			Toggle checkboxToggle = curriculumCheckItem.GetComponent<Toggle>();
			Skill mySkill = skill;
			
			// if this is the skill selected but not loaded, then turn on the toggle and count it for the "Select All" button
			int[] currentSkillIds = playerProfile.SkillIds;
			// A saved id listed twice is counted twice. The count can then reach skills.Count
			// while other skills are still unchecked.
			foreach (int currentSkillId in currentSkillIds) {
				if (currentSkillId == mySkill.SkillId) {
					checkboxToggle.isOn = true;
					skillIdCount++;
				}
			}
			
			// Now setup the call back method
			checkboxToggle.onValueChanged.AddListener(delegate(bool status) {
				SkillSelectionChanged();
			});
			
			// Now set the item parent so that it shows up in the skill content panel
			curriculumCheckItem.transform.SetParent(skillsContentPanelGameObject.transform, false);
			
		}
		
		// Determine what is going to happen to the select all button
		if (skillIdCount == skills.Count) {
			allSkillIdsSelected = true;	
		}
		
		// Turn on the select all button now
		selectAllSkillsButtonGameObject.GetComponentInChildren<Text>().text = allSkillIdsSelected ? "Deselect all" : "Select all"; 
		selectAllSkillsButtonGameObject.GetComponent<Button>().interactable = true;
	}

	// This function performs the animation to move the menu into view so that the user can get to it.
	// It is called from the main menu when the user touches Curriculum
	public Timer TransitionFromMenu(Action<float> transitioner, float seconds, IMenu previousMenu) {


		Timer transitionTimer = new Timer(time, seconds, 0);

		transitionTimer.Stopped += delegate(object sender, EventArgs e) {

			// adjust the size of the curriculum panel rect so that it encloses the entire screen
			RectTransform r = curriculumPanelGameObject.GetComponent<RectTransform>();
			// Same width rule as the controls panel: the screen width minus height / 2.5, in
			// canvas units.
			r.sizeDelta = new Vector2((Screen.width - Screen.height / 2.5F)/ curriculumPanelGameObject.GetComponentInParent<Canvas>().scaleFactor, r.sizeDelta.y);

			// Start out with everything turned on
			gameObject.SetActive(true); 
			curriculumPanelGameObject.SetActive(true);

			// Always a good idea to make sure what we have loaded is valid.
			ValidateCurriculumSelection();

			// If the download has not finished yet, the menu opens with no subjects, and the
			// download fills it when it completes.
			if (curricula != null)
				ReadSubjects();
 
		};

		transitionTimer.Start();
		return transitionTimer;
	}

	// Transition from the menu. This method will be called when the transition animation is complete, after your foreground and background transitions have both stopped
	public void TransitionTo(IMenu menu, Timer timer) {

		OnTransitioningToMenu(new MenuTransitionEventArgs(menu, timer));
		
		// Remove the existing skills, topics, levels, and subjects
		RemoveExistingSkills();
		RemoveExistingTopics();
		RemoveExistingLevels();
		RemoveExistingSubjects();
		
		// Close the settings panels
		curriculumPanelGameObject.SetActive(false);
	}

	void OnTransitioningToMenu(MenuTransitionEventArgs e) {
		if (TransitioningToMenu != null)
			TransitioningToMenu(this, e);
	}
	
}
