/*
 * Plays the opening animation. Coloured rings fall one after another onto a stack while a glow
 * plane crossfades to each ring's glow, and branding images crossfade on a separate plane in
 * parallel. Every step runs on Timers driven by the provider's TimeProvider, and each Stopped
 * handler queues the next step. When the branding run ends, it opens the main menu if browser
 * authentication has already arrived, otherwise the authentication menu. A stored bypass flag
 * skips the sequence and moves straight to the main menu.
 */
using UnityEngine;

public class IntroductionSequence : MonoBehaviour
{
    public MainMenu mainMenu;
    public AuthenticationMenu authenticationMenu;
    
    public Texture2D[] ringColorSequence;
    public Color[] ringGlowSequence;
    public Texture2D[] brandingSequence;
    public Texture2D transparency;
    public Color transparent;

    public GameObject staticRing;
    public GameObject dynamicRing;
    public GameObject glowPlane;
    public float fallDuration;
    public float glowTransitionDuration;

    public GameObject brandingPlane;
    public float delayBeforeBranding;
    public float brandingImageDuration;
    public float brandingTransitionDuration;

    public GameObject profileInitLabel;
    
    public Vector3 unstackedScale;
    TimeProvider time;
    Vector3 stackedScale;

    GameService gameService;
    PlayerProfile playerProfile;
    BrowserIntermediary browserIntermediary;
    string userName = string.Empty;
    string passWord = string.Empty;
    bool isAuthenticated;
    bool alreadyOnMainMenu;
    bool startupSequenceComplete;
    FullScreenManager fullScreenManager;

    void Awake()
    {
        GameObject provider = GameObject.FindWithTag("Provider");
        // Music volume is restored from PlayerPrefs, defaulting to 0.5 when never saved.
        provider.GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat("VL_MostRecentMusicVolume", 0.5f);
        provider.GetComponent<AudioSource>().Play();

        time = provider.GetComponent<TimeProvider>();
        playerProfile = provider.GetComponent<PlayerProfile>();
        browserIntermediary = GameObject.FindWithTag("PersistentProvider").GetComponent<BrowserIntermediary>();
        // Authentication that arrives while the sequence is still running only records the name
        // and flag; the end of the branding timer then opens the menu. alreadyOnMainMenu stops a
        // repeated event from opening it twice. After the bypass path in Start,
        // startupSequenceComplete stays false, so this handler never opens the menu.
        browserIntermediary.BrowserAuthenticated += (sender, e) =>
        {
            playerProfile.GameName = e.GameName;
			isAuthenticated = true;
            
            if (!alreadyOnMainMenu && startupSequenceComplete)
            {
                OpenMainMenu();
            }
        };
    }

    void OpenMainMenu()
    {
        profileInitLabel.SetActive(false);
        mainMenu.TransitionFromMenu(null, 0.1f, authenticationMenu);
        GameObject.FindWithTag("RingAnimation").GetComponent<MenuRingStack>()
                  .StackRing(mainMenu.ringColor, mainMenu.glowColor);
        alreadyOnMainMenu = true;
    }

    void Start()
    {
        // The scene's static ring scale is where each fall ends; unstackedScale is where it
        // starts.
        stackedScale = staticRing.transform.localScale;

        if(StateStore.Get<bool>("Bypass Authentication Menu"))
        {
            mainMenu.TransitionFromMenu(null, 0.1f, authenticationMenu);
            brandingPlane.GetComponent<Renderer>().material.SetTexture("_ToTex", transparency);
            brandingPlane.GetComponent<Renderer>().material.SetFloat("_Transition", 1);
            GameObject.FindWithTag("RingAnimation").GetComponent<MenuRingStack>().StackRing(mainMenu.ringColor, mainMenu.glowColor);
        }
        else
        {
            StartSequence();
        }
    }

    public void StartSequence()
    {
        StackGlowingRings();
        CrossfadeBranding();
    }

    void StackGlowingRings()
    {
        staticRing.GetComponent<Renderer>().material.SetFloat("_Transition", 1);
        dynamicRing.GetComponent<Renderer>().material.SetFloat("_Transition", 1);

        // Copies the texture the dynamic ring just landed with onto the static ring, so the stack
        // shows the latest colour. The dynamic ring then gets the next colour and jumps back to
        // unstackedScale, while the glow's old target becomes its source and the glow transition
        // restarts at 0.
        var resetFallState = new System.Action<Texture2D, Color>((nextColor, nextGlow) =>
        {
            staticRing.GetComponent<Renderer>().enabled = true;
            staticRing.GetComponent<Renderer>().material.SetTexture(
                "_ToTex", dynamicRing.GetComponent<Renderer>().material.GetTexture("_ToTex"));
            dynamicRing.GetComponent<Renderer>().material.SetTexture("_ToTex", nextColor);
            dynamicRing.transform.localScale = unstackedScale;

            glowPlane.GetComponent<Renderer>().material.SetColor(
                "_FromColor", glowPlane.GetComponent<Renderer>().material.GetColor("_ToColor"));
            glowPlane.GetComponent<Renderer>().material.SetColor("_ToColor", nextGlow);
            glowPlane.GetComponent<Renderer>().material.SetFloat("_Transition", 0);
        });

        // No ring has landed yet, so the static ring is hidden right after this call, and the glow
        // source is replaced with transparent so the first glow fades in from nothing.
        resetFallState(ringColorSequence[0], ringGlowSequence[0]);

        glowPlane.GetComponent<Renderer>().material.SetColor("_FromColor", transparent);

        staticRing.GetComponent<Renderer>().enabled = false;

        // With three colours, the first fall uses index 0 and each Stopped advances to 1, then 2.
        // After the third fall nextInSequence is 3, equal to Length, and the timer is not
        // restarted. ringGlowSequence must be at least as long as ringColorSequence.
        int nextInSequence = 1;
        Timer fallTimer = new Timer(time, fallDuration);
        fallTimer.Ticked += (sender, e) =>
        {
            dynamicRing.transform.localScale = fallTimer.Progress.Value
                              .Lerp(unstackedScale, stackedScale);
            dynamicRing.transform.localScale = fallTimer.Progress.Value
                              .Smooth()
                              .Lerp(unstackedScale, stackedScale);
            // The glow moves only during the last glowTransitionDuration seconds of each fall.
            // With fallDuration 2 and glowTransitionDuration 0.5, elapsed 1.75 gives 0.5, and
            // before 1.5 the material is left untouched.
            float glowProgress = fallTimer.ElapsedTime
                .InverseLerp(fallDuration - glowTransitionDuration, fallDuration);

            if (glowProgress > 0)
            {
                glowPlane.GetComponent<Renderer>().material.SetFloat("_Transition", glowProgress);
            }
        };
        fallTimer.Stopped += (sender, e) =>
        {
            if (nextInSequence < ringColorSequence.Length)
            {
                resetFallState(ringColorSequence[nextInSequence], ringGlowSequence[nextInSequence]);
                nextInSequence++;
                fallTimer.StartOver();
            }
        };
        fallTimer.Start();
    }

    /// <summary>
    /// The delay timer waits, then fadeInTimer fades from transparency to image 0. Each brandTimer
    /// cycle holds the current image for brandingImageDuration, then crossfades to the next over
    /// brandingTransitionDuration. With three images, the cycles end on images 1 and 2 and then on
    /// transparency, and the fourth Stopped finishes the sequence. At least two images are needed,
    /// since index 1 is read when the fade-in ends.
    /// </summary>
    void CrossfadeBranding()
    {
        var readyNextBrandingImage = new System.Action<Texture2D>(nextImage =>
        {
            brandingPlane.GetComponent<Renderer>().material.SetTexture(
                "_FromTex", brandingPlane.GetComponent<Renderer>().material.GetTexture("_ToTex"));
            brandingPlane.GetComponent<Renderer>().material.SetTexture("_ToTex", nextImage);
            brandingPlane.GetComponent<Renderer>().material.SetFloat("_Transition", 0);
        });

        readyNextBrandingImage(brandingSequence[0]);

        brandingPlane.GetComponent<Renderer>().material.SetTexture("_FromTex", transparency);
        
        int nextInSequence = 2;
        Timer brandTimer = new Timer(time, brandingImageDuration + brandingTransitionDuration);
        brandTimer.Ticked += (sender, e) =>
        {
            // The value stays at or below 0 during the hold and rises over the transition. With a
            // 2 s hold and 1 s transition, elapsed 2.5 gives 0.5.
            float transitionProgress = brandTimer.ElapsedTime.InverseLerp(brandingImageDuration, brandTimer.Duration.Value);

            if (transitionProgress > 0)
            {
                brandingPlane.GetComponent<Renderer>().material.SetFloat("_Transition", transitionProgress);
            }
        };
        brandTimer.Stopped += (sender, e) =>
        {
            if (nextInSequence <= brandingSequence.Length)
            {
                bool isFadingOut = nextInSequence == brandingSequence.Length;
                readyNextBrandingImage(isFadingOut ? transparency : brandingSequence[nextInSequence]);
                nextInSequence++;
                brandTimer.StartOver();
            }
            else
            {
                // Set first so that authentication arriving later opens the main menu from the
                // event handler.
                startupSequenceComplete = true;
                // Authentication that finished during the sequence opens the main menu here.
                if (isAuthenticated)
                {
                    OpenMainMenu();
                }
                else
                {
                    authenticationMenu.TransitionFromMenu();
                }
            }
        };

        Timer fadeInTimer = new Timer(time, brandingTransitionDuration);
        fadeInTimer.Ticked += (sender, e) =>
        {
            brandingPlane.GetComponent<Renderer>().material.SetFloat(
                "_Transition", fadeInTimer.Progress.Value);
        };
        fadeInTimer.Stopped += (sender, e) =>
        {
            readyNextBrandingImage(brandingSequence[1]);
            brandTimer.Start();
        };
        
        Timer delayTimer = new Timer(time, delayBeforeBranding);
        delayTimer.Stopped += (sender, e) =>
        {
            fadeInTimer.Start();
        };
        delayTimer.Start();
    }
}
