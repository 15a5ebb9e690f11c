/*
 * Runs the question cycle between server and clients. Each client preloads a random question as
 * soon as its curriculum's questions arrive. The server's AskQuestion targets one player's
 * connection. That client shows the preloaded question through a presenter, sends its answer back
 * as an AnswerMessage and preloads the next one. The preloadingQuestion/preloadedQuestion pair,
 * the loadingQuestion flag and QuestionPresented together gate when a new question may be shown.
 * The server records each answer in the match and re-raises PlayerAnsweredQuestion for remote
 * players.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class QuestionController : NetworkBehaviour
{
    /// <summary>
    /// Seconds given to the single Timer that PreloadQuestion hands to each question load.
    /// </summary>
    private const float QuestionTextureTimeoutDuration = 3f;

    /// <summary>
    /// Triggered when the system begins preparing to ask a question.
    /// </summary>
    public event EventHandler<AskingQuestionEventArgs> AskingQuestion;

    /// <summary>
    /// Triggered when the player has been asked a question.
    /// </summary>
    public event EventHandler<AskedQuestionEventArgs> AskedQuestion;

    /// <summary>
    /// Triggered when the player answers a question.
    /// </summary>
    public event EventHandler<PlayerAnsweredQuestionEventArgs> PlayerAnsweredQuestion;

    /// <summary>
    /// Set when AskQuestionWhenLoaded shows a question and cleared by the PlayerAnsweredQuestion
    /// handler; while it has a value TargetAskQuestion ignores new requests.
    /// </summary>
    public MultipleChoiceQuestion? QuestionPresented { get; protected set; }

    public Curriculum SelectedCurriculum { get; protected set; }

    private VelocityMatch match;
    private VelocityServer server;
    private VelocityClient client;
    private CurriculumProvider curricula;
    private Avatar localAvatar;

    /// <summary>
    /// The remote question whose textures are being fetched; it is paired with preloadedQuestion,
    /// which the load callback fills when they finish.
    /// </summary>
    private RemoteMultipleChoiceQuestion? preloadingQuestion;
    private MultipleChoiceQuestion? preloadedQuestion;
    /// <summary>
    /// AnswerQuestion reads the last entry to fill the pack, skill and texture format of its
    /// report, so entries must be added before answers arrive.
    /// </summary>
    private List<RemoteMultipleChoiceQuestion> askedQuestions;

    private Rect reservedQuestionArea;
    private Rect questionArea;
    private Rect[] choiceAreas;

    /// <summary>
    /// Start time of the current question, written into the QuestionReport.
    /// </summary>
    private DateTime timeAsked;

    /// <summary>
    /// Filled once at client start, one presenter per resolutionProfile; two presenters with the
    /// same profile make Dictionary.Add throw.
    /// </summary>
    private Dictionary<string, QuestionAnswerPresenter> presentersByResolutionProfile;

    /// <summary>
    /// True while AskQuestionWhenLoaded waits for textures, so a second TargetAskQuestion in that
    /// window is dropped.
    /// </summary>
    private bool loadingQuestion;
    private Timer timeoutTimer;
    /// <summary>
    /// Stored by TargetAskQuestion and echoed back in SendAnswer and the answered event.
    /// </summary>
    private PointsSource sourceOfPresentedQuestion;
    private int indexOfSectionPresentingQuestion;

    public override void OnStartServer()
    {
        server = FindObjectOfType<VelocityServer>();

        // match arrives through a callback, and the answer handler below dereferences it, so
        // answers must not arrive before the match is provided.
        FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>(providedMatch =>
        {
            match = providedMatch;
        });

        // This listener receives answer messages from clients and reports them to the match.
        NetworkServer.RegisterHandler((short)CustomNetworkMsgType.AnswerQuestion, networkMessage =>
        {
            var message = networkMessage.ReadMessage<AnswerMessage>();
            // message.player is the sender's localAvatar.GameName; a name missing from
            // PlayersByName makes the indexer throw.
            var avatar = match.PlayersByName[message.player].Avatar;

            match.AddAnswer(avatar.GameName, message.source, message.isCorrect, avatar.GetComponent<MobilitySuit>());

            // A host's own answer was raised already by its client (AnswerQuestion), on this same object.
            if (!avatar.isLocalPlayer)
            {
                // The report is null because only the answering client builds it.
                OnPlayerAnsweredQuestion(new PlayerAnsweredQuestionEventArgs(avatar,
                                                                             message.sectionIndex,
                                                                             message.color,
                                                                             message.isCorrect,
                                                                             message.source,
                                                                             null));
            }
        });
    }

    public override void OnStartClient()
    {
        client = FindObjectOfType<VelocityClient>();
        curricula = FindObjectOfType<CurriculumProvider>();

        FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>(match =>
        {
            this.match = match;
            // With no match curriculum, the local player's profile pack, topic and skills are used
            // instead.
            SelectedCurriculum = match.MatchCurriculum
                                 ?? new Curriculum(client.LocalPlayerProfile.PackId,
                                                   "-1",
                                                   "-1",
                                                   client.LocalPlayerProfile.TopicId,
                                                   client.LocalPlayerProfile.SkillIds);

            // Preloading starts only once the curriculum's questions have arrived, so a
            // TargetAskQuestion before then finds no preloadingQuestion.
            curricula.RequestQuestions(SelectedCurriculum.PackId,
                                       SelectedCurriculum.TopicId,
                                       SelectedCurriculum.SkillIds,
                                       onLoad: () => PreloadQuestion());

            // localAvatar is set only from the local player's join; the coroutine and
            // AnswerQuestion both use it.
            match.PlayerJoined += (sender, e) =>
            {
                if (e.IsLocalPlayer)
                {
                    localAvatar = e.Player.Avatar;
                }
            };
        });

        timeoutTimer = new Timer(FindObjectOfType<TimeProvider>(), QuestionTextureTimeoutDuration);
        askedQuestions = new List<RemoteMultipleChoiceQuestion>();
        presentersByResolutionProfile = new Dictionary<string, QuestionAnswerPresenter>();

        foreach (var presenter in FindObjectsOfType<QuestionAnswerPresenter>())
        {
            presentersByResolutionProfile.Add(presenter.resolutionProfile, presenter);
        }

        // The HasValue check makes this act once per shown question. It clears the question,
        // preloads the next, appends the report, and writes the serialized game report to
        // PlayerPrefs; the PlayerPrefs.Save in AskQuestionWhenLoaded then persists it.
        PlayerAnsweredQuestion += (sender, e) =>
        {
            if (QuestionPresented.HasValue)
            {
                QuestionPresented = null;
                PreloadQuestion();
                client.GameReport.AddQuestionReport(e.Report);
                PlayerPrefs.SetString("VL_UnfinishedGameReport", client.GameReport.ToString());
            }
        };
    }

    private void PreloadQuestion()
    {
        // On failure the errback calls PreloadQuestion again, so failing questions are skipped by
        // drawing another random one.
        var question = curricula.RandomQuestion();

        preloadingQuestion = question;

        // The shared timer is reset so the new load gets the full timeout.
        timeoutTimer.Clear();

        question.Load(curricula.GetQuestionHeight(isFullScreen: true),
                      curricula.GetAnswerHeight(isFullScreen: true),
                      loadingBehavior: this,
                      timeoutTimer: timeoutTimer,
                      callback: loadedQuestion => preloadedQuestion = loadedQuestion,
                      errback: failedURLs =>
                      {
                          Debug.LogWarning(failedURLs.ToEnumeratedString("Failed to load the following textures (skipping question)"));
                          PreloadQuestion();
                      });
    }

    /// <summary>
    /// This function is called on the server to ask a specified client a question. Before this function is
    /// called, the server should spawn a terminal in the world.
    /// </summary>
    /// <param name="avatar"></param>
    [Server]
    public void AskQuestion(Avatar avatar, int sectionIndex, PointsSource source)
    {
        // The server does not know which question the client will show, so it passes a default
        // question.
        OnAskingQuestion(new AskingQuestionEventArgs(avatar, default(RemoteMultipleChoiceQuestion)));
        // The connection is looked up by the avatar's GameName, so the RPC body runs only on that
        // player's client.
        TargetAskQuestion(server.ActiveConnectionsByGameName[avatar.GameName], sectionIndex, source);
    }

    [TargetRpc]
    private void TargetAskQuestion(NetworkConnection connection, int sectionIndex, PointsSource source)
    {
        // A request that arrives while a question is shown or loading is discarded along with its
        // section and source.
        if (!QuestionPresented.HasValue && !loadingQuestion)
        {
            sourceOfPresentedQuestion = source;
            indexOfSectionPresentingQuestion = sectionIndex;
            StartCoroutine(AskQuestionWhenLoaded());
        }
    }

    private IEnumerator AskQuestionWhenLoaded()
    {
        loadingQuestion = true;

        // Requires a preload to be in progress; Nullable.Value throws if preloadingQuestion is
        // null.
        OnAskingQuestion(new AskingQuestionEventArgs(localAvatar, preloadingQuestion.Value));

        // Wait for question textures to fully load.
        while (!preloadedQuestion.HasValue)
        {
            // Waits one frame at a time until the load callback sets preloadedQuestion.
            yield return null;
        }

        // Shuffle answers every time the question is asked.
        preloadedQuestion.Value.RandomizeAnswerOrder();
        // Set before the presenter opens, so an answer press can read it.
        QuestionPresented = preloadedQuestion.Value;

        // Present question.
        var presenter = presentersByResolutionProfile[curricula.DetermineResolutionProfile()];
        presenter.PresentQuestion(preloadedQuestion.Value);

        // Load and present journal.
        preloadingQuestion.Value.LoadJournal(curricula, onLoad: j => presenter.ReadyJournal(j));

        // Add reference to loaded question.
        askedQuestions.Add(preloadingQuestion.Value);
        timeAsked = DateTime.Now;

        // Clear temporary question storage variables.
        preloadingQuestion = null;
        // Both slots are cleared so the answer handler's PreloadQuestion can start fresh.
        preloadedQuestion = null;
        // Together with the cleared QuestionPresented after answering, this lets the next
        // TargetAskQuestion through.
        loadingQuestion = false;

        // Trigger event.
        OnAskedQuestion(new AskedQuestionEventArgs(localAvatar, QuestionPresented.Value));

        PlayerPrefs.Save(); // To ensure an unfinished game report is recorded when asking a question.
        Resources.UnloadUnusedAssets();
        GC.Collect(); // Free up memory.
    }

    /// <summary>
    /// This function is called client-side by QuestionAnswerPresenter when the question GUI is opened and the player
    /// presses an answer button.
    /// </summary>
    public void AnswerQuestion(int answerID, PowerColor answerColor)
    {
        // Both reads require a shown question; QuestionPresented.Value throws when none is shown.
        var presentingQuestion = askedQuestions.Last();
        var question = QuestionPresented.Value;
        var reportSource = QuestionSource.Velocity;
        var report = new QuestionReport(question.questionID,
                                        question.correctAnswerID,
                                        answerID,
                                        question.answerIDs,
                                        timeAsked,
                                        DateTime.Now,
                                        reportSource,
                                        presentingQuestion.packID,
                                        presentingQuestion.skillID,
                                        presentingQuestion.textureUrlFormat);

        // Correctness is decided on the client and sent as a bool.
        var isCorrect = question.correctAnswerID == answerID;
        // Sends first, then raises the local event, whose handler clears QuestionPresented and
        // starts the next preload.
        SendAnswer(localAvatar.GameName, indexOfSectionPresentingQuestion, isCorrect, answerColor, sourceOfPresentedQuestion);
        OnPlayerAnsweredQuestion(new PlayerAnsweredQuestionEventArgs(localAvatar,
                                                                     indexOfSectionPresentingQuestion,
                                                                     answerColor,
                                                                     isCorrect,
                                                                     sourceOfPresentedQuestion,
                                                                     report));
    }

    [Client]
    private void SendAnswer(string gameName, int sectionIndex, bool answerIsCorrect, PowerColor answerColor, PointsSource source)
    {
        var message = new AnswerMessage();
        message.player = gameName;
        message.isCorrect = answerIsCorrect;
        message.color = answerColor;
        message.source = source;
        message.sectionIndex = sectionIndex;
        client.SendMessage((short)CustomNetworkMsgType.AnswerQuestion, message);
    }

    private void OnAskingQuestion(AskingQuestionEventArgs e)
    {
        if (AskingQuestion != null)
        {
            AskingQuestion(this, e);
        }
    }

    private void OnAskedQuestion(AskedQuestionEventArgs e)
    {
        if (AskedQuestion != null)
        {
            AskedQuestion(this, e);
        }
    }

    private void OnPlayerAnsweredQuestion(PlayerAnsweredQuestionEventArgs e)
    {
        if (PlayerAnsweredQuestion != null)
        {
            PlayerAnsweredQuestion(this, e);
        }
    }
}
