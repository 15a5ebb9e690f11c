/*
 * Downloads curriculum XML over HTTP, parses it into questions, journals and curriculum trees, and
 * deals questions out one at a time. RequestQuestions starts a coroutine that fetches a topic
 * file, flattens its subtopic, skill and item levels into one list, filters it by skill id,
 * shuffles it and then calls back. RandomQuestion then draws from that shuffled pool and moves
 * each drawn question to a used list, so it needs a finished load first. The static parsers do not
 * touch component state. The height and resolution-profile helpers choose fixed sizes from the
 * current screen dimensions, and Awake uses the profile to pick the child presenter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

public class CurriculumProvider : MonoBehaviour {
    /// <summary>
    /// Format of the 4x4 placeholder textures that downloaded question and answer images are loaded
    /// into.
    /// </summary>
    public const TextureFormat RemoteTextureFormat = TextureFormat.ARGB32;
    /// <summary>
    /// Six slots: pack, topic, subtopic, skill and item ids, plus a last slot that ParseTopic fills
    /// with a literal "{0}" so the result can be formatted again with an answer or item id.
    /// </summary>
    private const string QuestionTextureUrlFormat = "https://content.learning.example/curriculum/pack_{0}/images/{1}/{2}/{3}/{4}/{5}";
    /// <summary>
    /// Slots are the pack id and the image name read from a journal page element.
    /// </summary>
    private const string JournalTextureUrlFormat = "https://content.learning.example/curriculum/pack_{0}/journal/{1}";

    /// <summary>
    /// Questions not yet dealt, in shuffled order; RandomQuestion moves each one it deals into
    /// usedQuestions.
    /// </summary>
    private List<RemoteMultipleChoiceQuestion> unusedQuestions;
    private List<RemoteMultipleChoiceQuestion> usedQuestions;
    /// <summary>
    /// Shared by the shuffle in AwaitQuestions and by the answer shuffle in ParseQuestionAsset.
    /// </summary>
    private System.Random random;
    private PlayerProfile playerProfile;

    /// <summary>
    /// The child presenter whose resolutionProfile matches the current screen shape, or null if
    /// none matches.
    /// </summary>
    public QuestionAnswerPresenter Presenter { get; protected set; }

    private void Awake()
    {
        // The presenter is chosen once, here, so a later change of screen shape does not switch
        // presenters.
        this.Presenter = this.GetComponentsInChildren<QuestionAnswerPresenter>().FirstOrDefault(p => p.resolutionProfile == this.DetermineResolutionProfile());
        this.usedQuestions = new List<RemoteMultipleChoiceQuestion>();
        this.unusedQuestions = new List<RemoteMultipleChoiceQuestion>();
        this.random = new System.Random();
        // Expects an object tagged Provider that carries a PlayerProfile to exist when this
        // component wakes.
        this.playerProfile = GameObject.FindWithTag("Provider").GetComponent<PlayerProfile>();
    }

    /// <summary>
    /// Starts downloading the topic XML for this pack and topic. onLoad runs only after the pool
    /// has been rebuilt, and it does not run if the download reports an error.
    /// </summary>
    public void RequestQuestions(int packID, int topicID, IEnumerable<int> skillIds, Action onLoad)
    {
        var www = new WWW(string.Format("https://content.learning.example/curriculum/pack_{0}/topics/topic_{1}.xml", packID, topicID));
        this.StartCoroutine(this.AwaitQuestions(www, packID, skillIds, onLoad));
    }

    private IEnumerator AwaitQuestions(WWW request, int packID, IEnumerable<int> skillIds, Action onLoad)
    {
        // Polls once per frame until the download finishes.
        while (!request.isDone) {
            yield return null;
        }

        // On error this logs and stops without calling onLoad, and it leaves the previous question
        // pool untouched.
        if (!string.IsNullOrEmpty(request.error)) {
            Debug.LogError(string.Format("Error loading topic XML at {0}:\n{1}", request.url, request.error));
            yield break;
        }

        // The parsed result is nested subtopic, then skill, then item, and the two SelectMany
        // calls flatten it into one sequence of questions.
        var questions = CurriculumProvider.ParseTopic(XDocument.Parse(request.text), packID);
        // A -1 in skillIds is a wildcard: {3, -1} keeps every question, while {3, 7} keeps only
        // questions whose skillID is 3 or 7.
        bool includeAllSkills = skillIds.Contains(-1);
        this.unusedQuestions = questions
            .SelectMany(subtopic => subtopic.Value).SelectMany(skill => skill.Value)
            .Select(item => item.Value)
            .Where(question => includeAllSkills || skillIds.Contains(question.skillID))
            .ToList();
        // Emptying the used list keeps questions from an earlier topic from being recycled into
        // this pool.
        this.usedQuestions.Clear();

        // Each question is given one random key to be ordered by, which shuffles the order.
        this.unusedQuestions = this.unusedQuestions.OrderBy(question => this.random.Next()).ToList();
        // Runs on the frame the finished download is first seen, after both lists hold the new
        // topic.
        onLoad();
    }

    /// <summary>
    /// Downloads the pack's journal XML and hands the journal for skillID to onLoad. The error
    /// callback only logs, and ParseJournal throws inside the success callback when no journal
    /// matches.
    /// </summary>
    public void RequestRemoteJournal(int packID, int skillID, Action<RemoteJournal> onLoad) {
        var journalXmlUrl = string.Format("https://content.learning.example/curriculum/pack_{0}/journal/journal.xml", packID);
        this.RequestText(new WWW(journalXmlUrl), text =>
        {
            onLoad(CurriculumProvider.ParseJournal(XDocument.Parse(text), packID, skillID));
        }, errorMessage => {
            Debug.LogError(string.Format("Error loading journal XML at {0}:\n{1}", journalXmlUrl, errorMessage));
        });
    }

    /// <summary>
    /// Deals the next question from the shuffled pool rather than picking at random each time. When
    /// the pool is empty, every used question goes back in the order it was dealt, with no
    /// reshuffle. Example: with pool [A, B], calls return A, then B, then A again. With no
    /// questions loaded at all, First() throws InvalidOperationException.
    /// </summary>
    public RemoteMultipleChoiceQuestion RandomQuestion()
    {
        if (this.unusedQuestions.Count == 0) {
            this.unusedQuestions.AddRange(this.usedQuestions);
            this.usedQuestions.Clear();
        }

        var question = this.unusedQuestions.First();
        this.unusedQuestions.Remove(question);
        this.usedQuestions.Add(question);
        return question;
    }

    public Texture2D[] LoadQuestionTextures(string curriculumName, int questionID)
    {
        return new Texture2D[0];
    }

    /// <summary>
    /// Builds a question with 4x4 placeholder textures and starts one download per image into those
    /// same texture objects. It calls onLoad once every download has finished. Example: three
    /// choices give a count of 4, each finished download subtracts 1, and onLoad fires when the
    /// count reaches 0.
    /// </summary>
    private IEnumerator AwaitQuestion(RemoteMultipleChoiceQuestion remoteQuestion, Action<MultipleChoiceQuestion> onLoad)
    {
        var standinTextures = new Texture2D[remoteQuestion.choicePaths.Length];
        for (var i = 0; i < standinTextures.Length; i++) standinTextures[i] = new Texture2D (4, 4, CurriculumProvider.RemoteTextureFormat, false);
        var question = new MultipleChoiceQuestion (remoteQuestion.questionID, new Texture2D (4, 4, CurriculumProvider.RemoteTextureFormat, false), remoteQuestion.correctAnswerID, remoteQuestion.answerIDs, standinTextures);
        var awaitedTextureCount = 1 + remoteQuestion.choicePaths.Length; // 1 for question + 1 for each possible answer

        this.StartCoroutine (this.AwaitTexture (new WWW (remoteQuestion.questionPath), question.question, () => {
            awaitedTextureCount--;
        }));

        // Choice path i is loaded into answer texture i, so the choice paths and the question's
        // answers must have the same order and length.
        for (var i = 0; i < remoteQuestion.choicePaths.Length; i++) this.StartCoroutine (this.AwaitTexture (new WWW (remoteQuestion.choicePaths [i]), question.answers [i], () => awaitedTextureCount--));
        while (awaitedTextureCount > 0) yield return null;
        onLoad (question);
    }

    /// <summary>
    /// Waits for the request, loads its image data into targetTexture, which LoadImageIntoTexture
    /// resizes to the image, and then signals the caller.
    /// </summary>
    private IEnumerator AwaitTexture(WWW request, Texture2D targetTexture, Action onLoad)
    {
        while (!request.isDone) yield return null;
        request.LoadImageIntoTexture (targetTexture);
        onLoad ();
    }

    /// <summary>
    /// Reads one question per line from a text asset whose fields are split by backticks. Field 0
    /// is the question id, field 1 fills the question-path slot, and fields 2 onward are the
    /// answers, with field 2 the correct one. Pack, skill and answer ids are all 0.
    /// </summary>
    private List<RemoteMultipleChoiceQuestion> ParseQuestionAsset(TextAsset asset)
    {
        var assetEntries = new List<RemoteMultipleChoiceQuestion>();

        using (var reader = new StringReader(asset.text))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Any line that fails to parse, such as one with a non-numeric id or fewer than
                // three fields, is skipped by the empty catch.
                try
                {
                    var toks = line.Split('`');
                    var answers = new List<string>(toks.Length - 2);
                    for (var i = 2; i < toks.Length; i++)
                    {
                        answers.Add(toks[i]);
                    }

                    var finalAnswers = new string[answers.Count];
                    for (var i = 0; i < toks.Length - 2; i++)
                    {
                        // Draws answers without replacement, which gives a uniform shuffle of the
                        // answers.
                        var index = random.Next(answers.Count);
                        finalAnswers[i] = answers[index];
                        answers.RemoveAt(index);
                    }

                    // IndexOf finds where the correct answer (field 2) landed after the shuffle.
                    // Example: "12`Q`A`B`C" shuffled to [C, A, B] gives a correct id of 1. If two
                    // answers share the same text, the first match wins.
                    assetEntries.Add(new RemoteMultipleChoiceQuestion(0, 0, int.Parse(toks[0]), toks[1], Array.IndexOf(finalAnswers, toks[2]), new int[finalAnswers.Length], finalAnswers, string.Empty));
                }
                catch (Exception)
                {
                }
            }
        }

        return assetEntries;
    }

    /// <summary>
    /// Groups each Skill element under its topic (its parent), level (grandparent) and subject
    /// (great-grandparent). An existing Subject, Level or Topic key is reused when its id matches,
    /// so each one appears once, and two skills in one topic give one Topic key with a list of two.
    /// Any exception ends parsing and returns what was built so far, dropping the failing skill and
    /// every skill after it.
    /// </summary>
    public static Dictionary<Subject, Dictionary<Level, Dictionary<Topic, List<Skill>>>> ParseCurricula(XDocument xml) {
        var result = new Dictionary<Subject, Dictionary<Level, Dictionary<Topic, List<Skill>>>>();
        var skillElements = xml.Descendants("Skill").Select(element => element);

        try
        {
            foreach (var skillElement in skillElements)
            {
                var subjectElement = skillElement.Parent.Parent.Parent;
                // Keys are matched by id with a linear scan over the keys already built.
                var matchingSubjects = result.Keys.Where(s => s.SubjectId == subjectElement.Attribute("subjectId").Value);
                var subject = matchingSubjects.FirstOrDefault();
                if (subject == null)
                {
                    subject = new Subject(
                        subjectId: subjectElement.Attribute("subjectId").Value,
                        name: subjectElement.Attribute("name").Value);
                    result.Add(subject, new Dictionary<Level, Dictionary<Topic, List<Skill>>>());
                }

                var levelElement = skillElement.Parent.Parent;
                var matchingLevels = result[subject].Keys.Where(l => l.LevelId == levelElement.Attribute("levelId").Value);
                var level = matchingLevels.FirstOrDefault();
                if (level == null)
                {
                    level = new Level(
                        LevelId: levelElement.Attribute("levelId").Value,
                        Description: levelElement.Attribute("name").Value,
                        SortLevel: Int32.Parse((levelElement.Attribute("LevelSortLevel").Value)));
                    result[subject].Add(level, new Dictionary<Topic, List<Skill>>());
                }

                var topicElement = skillElement.Parent;
                // Topic ids are compared as integers after parsing the attribute.
                var matchingTopics = result[subject][level].Keys.Where(t => t.TopicId == int.Parse(topicElement.Attribute("topicId").Value));
                var topic = matchingTopics.FirstOrDefault();
                if (topic == null)
                {
                    topic = new Topic(
                        TopicId: int.Parse(topicElement.Attribute("topicId").Value),
                        LevelId: level.LevelId,
                        SubjectId: subject.SubjectId,
                        SourceId: "TDv4",
                        PackId: int.Parse(topicElement.Attribute("packId").Value),
                        Name: topicElement.Attribute("name").Value,
                        SortLevel: int.Parse(topicElement.Attribute("topicSortLevel").Value));
                    result[subject][level].Add(topic, new List<Skill>());
                }

                var skill = new Skill(
                        skillId: int.Parse(skillElement.Attribute("skillId").Value),
                        subtopicId: int.Parse(skillElement.Attribute("subtopicId").Value),
                        skillName: skillElement.Attribute("name").Value,
                        credibility: 0);
                    result[subject][level][topic].Add(skill);
            }
        } catch (Exception e)
        {
            Debug.Log("Exception in ParseCurricula " + e.ToString());
        }

        return result;
    }

    /// <summary>
    /// Builds a map from subtopic name to skill name to item id to question, with one entry per
    /// Items element. Subtopic data comes from the element's grandparent and skill data from its
    /// parent. Subtopics and skills are keyed by name, so two with the same name merge. A repeated
    /// item id under one skill makes Dictionary.Add throw.
    /// </summary>
    public static Dictionary<string, Dictionary<string, Dictionary<int, RemoteMultipleChoiceQuestion>>> ParseTopic(XDocument xml, int packID)
    {
        var result = new Dictionary<string, Dictionary<string, Dictionary<int, RemoteMultipleChoiceQuestion>>>();

        var topicId = xml.Root.Attribute("TopicId").Value;

        var itemsElements = xml.Descendants("Items").Select(element => element);
        foreach (var itemsElement in itemsElements)
        {
            var subtopicName = itemsElement.Parent.Parent.Attribute("SubTopicName").Value;
            var subtopicId = int.Parse(itemsElement.Parent.Parent.Attribute("SubTopicId").Value);
            if (!result.ContainsKey(subtopicName)) {
                result.Add(subtopicName, new Dictionary<string, Dictionary<int, RemoteMultipleChoiceQuestion>>());
            }

            var skillName = itemsElement.Parent.Attribute("SkillName").Value;
            var skillId = int.Parse(itemsElement.Parent.Attribute("SkillId").Value);
            if (!result[subtopicName].ContainsKey(skillName))
            {
                result[subtopicName].Add(skillName, new Dictionary<int, RemoteMultipleChoiceQuestion>());
            }

            var itemId = int.Parse(itemsElement.Attribute("ItemId").Value);

            var correctAnswer = 0;
            var answerList = new List<int>(4);
            var externalPathList = new List<string>(4);
            // Fills five slots and leaves {0} for later. Example: pack 2, topic 5, subtopic 8,
            // skill 13 and item 40 give a path ending in .../5/8/13/40/{0}. Formatting it with
            // answer id 3 then gives .../40/3.
            var formattedUrl = string.Format(QuestionTextureUrlFormat, packID, topicId, subtopicId, skillId, itemId, "{0}");
            var answersElements = itemsElement.Descendants("Answers").Select(element => element);
            foreach (var answersElement in answersElements)
            {
                var answerId = int.Parse(answersElement.Attribute("AnswerId").Value);
                answerList.Add(answerId);
                externalPathList.Add(string.Format(formattedUrl, answerId));
                // Only the value "1" marks an answer correct. If several are marked, the last one
                // wins; if none is marked, correctAnswer stays 0 and a warning follows.
                if (answersElement.Attribute("Correct").Value == "1") correctAnswer = answerId;
            }

            if (correctAnswer == 0) Debug.LogWarning(string.Format("Question {0} does not specify a correct answer.", itemId));
            // The question image uses the item id in the final slot, for example .../40/40.
            var question = new RemoteMultipleChoiceQuestion(packID, skillId, itemId, string.Format(formattedUrl, itemId), correctAnswer, answerList.ToArray(), externalPathList.ToArray(), formattedUrl);
            result[subtopicName][skillName].Add(itemId, question);
        }

        return result;
    }

    /// <summary>
    /// Returns the first j element whose ContextSkillId equals skillID, with its page image URLs in
    /// page order, and throws ArgumentException when none matches. Every j element needs a
    /// ContextSkillId attribute for the filter to read.
    /// </summary>
    public static RemoteJournal ParseJournal(XDocument xml, int packID, int skillID) {
        var pagesElements = xml.Descendants("j").Where(element => element.Attribute("ContextSkillId").Value == skillID.ToString());
        if (pagesElements.Count() > 0)
        {
            var journalElement = pagesElements.First();
            var pageElements = journalElement.Descendants("p").Select(element =>
            new KeyValuePair<int, string>(
            int.Parse(element.Attribute("PageNumber").Value),
            string.Format(CurriculumProvider.JournalTextureUrlFormat, packID, element.Attribute("JournalImage").Value)));
            // Pages are sorted by PageNumber as numbers, so page 2 comes before page 10. A duplicate
            // page number throws.
            var sorted = new SortedDictionary<int, string>();
            foreach (var pair in pageElements)
            {
                sorted.Add(pair.Key, pair.Value);
            }

            return new RemoteJournal(
                id: int.Parse(journalElement.Attribute("JournalId").Value),
                topic: journalElement.Attribute("JournalTopic").Value,
                skill: journalElement.Attribute("JournalSkill").Value,
                skillID: int.Parse(journalElement.Attribute("ContextSkillId").Value),
                pageURLs: sorted.Select(pair => pair.Value).ToArray());
        }

        throw new ArgumentException(string.Format("No journal found for skill {0} in pack {1}.", skillID, packID), "xml");
    }

    /// <summary>
    /// Picks a fixed pixel height. A fullscreen side-by-side screen, where height divided by width
    /// is below 0.65, is banded by width; any other screen is banded by height. Example: a
    /// fullscreen 1920x1080 screen has a ratio of 0.5625 and a width in 1866–2405, so it gets 465.
    /// The same screen not fullscreen is banded by its height of 1080, which falls in 957–1096, so
    /// it gets 405.
    /// </summary>
    public int GetQuestionHeight(bool isFullScreen) {
        var screenWidth = Screen.width;
        var screenHeight = Screen.height;
        var screenRatio = (float)screenHeight / (float)screenWidth;
        
        if (screenRatio < 0.65 && isFullScreen == true) {
            if (screenWidth < 1134) return 264;
            if (screenWidth >= 1134 && screenWidth < 1206) return 282;
            if (screenWidth >= 1206 && screenWidth < 1626) return 300;
            if (screenWidth >= 1626 && screenWidth < 1866) return 405;
            if (screenWidth >= 1866 && screenWidth < 2406) return 465;
            return 600;
        } else {
            if (screenHeight < 670) return 264;
            if (screenHeight >= 670 && screenHeight < 712) return 282;
            if (screenHeight >= 712 && screenHeight < 957) return 300;
            if (screenHeight >= 957 && screenHeight < 1097) return 405;
            if (screenHeight >= 1097 && screenHeight < 1412) return 465;
            return 600;
        }
    }

    /// <summary>
    /// Uses the same bands and conditions as GetQuestionHeight, and each result is one third of
    /// that method's result: 264 gives 88, 465 gives 155 and 600 gives 200.
    /// </summary>
    public int GetAnswerHeight(bool isFullScreen) {
        var screenWidth = Screen.width;
        var screenHeight = Screen.height;
        var screenRatio = (float)screenHeight / (float)screenWidth;
        
        if (screenRatio < 0.65 && isFullScreen == true) {
            if (screenWidth < 1134) return 88;
            if (screenWidth >= 1134 && screenWidth < 1206) return 94;
            if (screenWidth >= 1206 && screenWidth < 1626) return 100;
            if (screenWidth >= 1626 && screenWidth < 1866) return 135;
            if (screenWidth >= 1866 && screenWidth < 2406) return 155;
            return 200;
        } else {
            if (screenHeight < 670) return 88;
            if (screenHeight >= 670 && screenHeight < 712) return 94;
            if (screenHeight >= 712 && screenHeight < 957) return 100;
            if (screenHeight >= 957 && screenHeight < 1097) return 135;
            if (screenHeight >= 1097 && screenHeight < 1412) return 155;
            return 200;
        }
    }

    /// <summary>
    /// Uses the same 0.65 height-to-width threshold as the height methods but ignores fullscreen.
    /// Example: 1920x1080 gives 0.5625, so "Side by Side"; 1024x768 gives 0.75, so "Stacked". These
    /// strings must match a presenter's resolutionProfile for Awake to find one.
    /// </summary>
    public string DetermineResolutionProfile()
    {
        var screenWidth = Screen.width;
        var screenHeight = Screen.height;
        var screenRatio = (float)screenHeight / (float)screenWidth;

        if (screenRatio < 0.65) {
            return "Side by Side";
        } else {
            return "Stacked";
        }
    }
}
