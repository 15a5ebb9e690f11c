/*
 * Animates a menu's ring stack: a dynamic ring that slides sideways and scales onto a static ring,
 * and a glow plane whose colour cross-fades. Awake copies the rings, glow plane and scales from an
 * IntroductionSequence on the same object, and Start finds the menu camera, which the slide
 * methods use. Most public methods first reset the shader cross-fade on a material. Every public
 * method then starts a Timer whose Ticked handler drives transition amounts or transforms with
 * smoothed progress. SlideLeft keeps the button it moved so that SlideCenter can send it back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MenuRingStack : MonoBehaviour
{
    public GameObject StaticRing { get; set; }
    public GameObject DynamicRing { get; set; }
    public GameObject glowPlane;

    public float fallDuration;
    public float glowTransitionDuration;
    public float slideLeftDuration;
    public float slideCenterDuration;
    public float stackDuration;
    public float fractionOffscreen;
    public float marginFromLeft;
    public int spinCount;

    public Transform adHocLeftTriangle;
    public Transform adHocRightTriangle;

    private Camera mainCamera;
    private StarButton slidButton;
    private Vector3 unstackedScale;
    private Vector3 stackedScale;
    private float offscreenHorizontalPosition;

    private Vector3 planeUnzoomedScale;
    private Vector3 planeZoomedScale;
    private TimeProvider time;

    void Awake()
    {
        // An object tagged "Provider" with a TimeProvider must exist. Every Timer below is built
        // on it.
        time = GameObject.FindWithTag("Provider").GetComponent<TimeProvider>();

        IntroductionSequence seq = gameObject.GetComponent<IntroductionSequence>();

        // Without an IntroductionSequence nothing is assigned here, and the private scales stay
        // zero.
        if (seq != null)
        {
            StaticRing = seq.staticRing;
            DynamicRing = seq.dynamicRing;
            glowPlane = seq.glowPlane;

            this.unstackedScale = seq.unstackedScale;
            // This captures the static ring's size at Awake, which ZoomRing uses as its unzoomed
            // size. StackRing and UnstackRing read the live scale instead.
            this.stackedScale = seq.staticRing.transform.localScale;

            // These are the glow plane sizes for ZoomRing. The zoomed size is 1.5 times the
            // unzoomed one on X and Z.
            this.planeUnzoomedScale = new Vector3(120, 1, 60);
            this.planeZoomedScale = new Vector3(180, 1, 90);
        }

    }
    // Use this for initialization
    void Start()
    {
        mainCamera = GameObject.Find("Main Menu Camera").GetComponent<Camera>();
    }

    void UpdateOffscreenHorizontalPosition()
    {
        // The result is the screen's left edge in world X minus (fractionOffscreen - 0.55) ring
        // half-widths. For example, fractionOffscreen 0.75 and extents.x 2 give the edge minus
        // 0.4.
        this.offscreenHorizontalPosition = mainCamera.ScreenToWorldX(0) - (this.fractionOffscreen - 0.55f) * DynamicRing.GetComponent<Renderer>().bounds.extents.x;
    }

    /// <summary>
    /// The old target texture becomes the source and the new one the target. Transition 0 then
    /// still shows the old texture, and raising it toward 1 blends to the new one.
    /// </summary>
    void ResetTextureTransition(Material material, Texture2D newTexture)
    {
        material.SetTexture("_FromTex", material.GetTexture("_ToTex"));
        material.SetTexture("_ToTex", newTexture);
        material.SetFloat("_Transition", 0);
    }

    void ResetColorTransition(Material material, Color newColor)
    {
        // If either colour property is missing, only a warning is logged and _Transition is left
        // as it was.
        if (material.HasProperty("_ToColor") && material.HasProperty("_FromColor"))
        {
            material.SetColor("_FromColor", material.GetColor("_ToColor"));
            material.SetColor("_ToColor", newColor);
            material.SetFloat("_Transition", 0);
        }
        else
            Debug.LogWarning("This material doesn't have the properties you're trying to set!");
    }

    void SetTransition(Material material, float amount)
    {
        material.SetFloat("_Transition", amount);
    }

    public void SlideLeft(Texture2D ringColor, Color glowColor, StarButton button)
    {
        this.UpdateOffscreenHorizontalPosition();
        
        ResetTextureTransition(DynamicRing.GetComponent<Renderer>().material, ringColor);
        ResetColorTransition(glowPlane.GetComponent<Renderer>().material, glowColor);
        

        // Ring texture, glow colour and X position advance together from 0 toward the offscreen
        // position. The slide always starts from X = 0, not from the current position.
        Timer slideTimer = new Timer(time, slideLeftDuration);
        slideTimer.Ticked += (sender, e) =>
        {
            SetTransition(DynamicRing.GetComponent<Renderer>().material, slideTimer.Progress.Value.Smooth());
            SetTransition(glowPlane.GetComponent<Renderer>().material, slideTimer.Progress.Value.Smooth());

            transform.position = transform.position
                .ReplaceX(slideTimer.Progress.Value.Smooth().Lerp(0, this.offscreenHorizontalPosition));
        };
        slideTimer.Start();

        if (button != null)
        {
            // The button's left edge ends up marginFromLeft inside the viewport's left edge,
            // centred vertically, and it moves over the same duration as the ring.
            Vector3 topLeftPosition = button.transform.position
                .ReplaceX(mainCamera.ViewportToWorldX(0) + button.bounds.extents.x + marginFromLeft)
                .ReplaceY(mainCamera.ViewportToWorldY(0.5f));

            button.SlideIntoArrow(topLeftPosition, slideLeftDuration);

            // This is stored so SlideCenter can return the button.
            slidButton = button;
        }
        
    }

    public void SlideCenter(Texture2D ringColor, Color glowColor)
    {
        // The offscreen position is recomputed here because this slide runs from it back to X = 0.
        this.UpdateOffscreenHorizontalPosition();
        
        ResetTextureTransition(DynamicRing.GetComponent<Renderer>().material, ringColor);
        ResetColorTransition(glowPlane.GetComponent<Renderer>().material, glowColor);

        Timer slideTimer = new Timer(time, slideCenterDuration);
        slideTimer.Ticked += (sender, e) =>
        {
                SetTransition(DynamicRing.GetComponent<Renderer>().material, slideTimer.Progress.Value.Smooth());
                SetTransition(glowPlane.GetComponent<Renderer>().material, slideTimer.Progress.Value.Smooth());

                transform.position = transform.position
                    .ReplaceX(slideTimer.Progress.Value.Smooth().Lerp(this.offscreenHorizontalPosition, 0));
        };
        slideTimer.Start();
        
        

        // Clearing the button after sending it back means a second SlideCenter does not move it
        // again.
        if (slidButton != null)
        {
            slidButton.SlideBackIntoStar(slideCenterDuration);
            slidButton = null;
        }
    }


    public void StackRing(Texture2D ringColor, Color glowColor)
    {

        // The static ring takes the texture the dynamic ring was blending toward, and transition 1
        // shows it at once. The dynamic ring then takes the new texture, resets to the unstacked
        // size and shrinks onto the static ring.
        ResetTextureTransition(StaticRing.GetComponent<Renderer>().material, (Texture2D)DynamicRing.GetComponent<Renderer>().material.GetTexture("_ToTex"));
        SetTransition(StaticRing.GetComponent<Renderer>().material, 1);

        ResetTextureTransition(DynamicRing.GetComponent<Renderer>().material, ringColor);
        SetTransition(DynamicRing.GetComponent<Renderer>().material, 1);
        DynamicRing.transform.localScale = unstackedScale;

        ResetColorTransition(glowPlane.GetComponent<Renderer>().material, glowColor);
        

        Timer stackTimer = new Timer(time, stackDuration);

        stackTimer.Ticked += (sender, e) =>
        {        
                // The target scale is read from the static ring on every tick, so a change to it
                // during the animation is followed.
                DynamicRing.transform.localScale = stackTimer.Progress.Value.Smooth().Lerp(unstackedScale, StaticRing.transform.localScale);
                SetTransition(glowPlane.GetComponent<Renderer>().material, stackTimer.Progress.Value.Smooth());
        };
        stackTimer.Start();
        
    }

    public void UnstackRing(Texture2D ringColor, Color glowColor)
    {
        
        // The static ring shows the new texture immediately while the dynamic ring grows from the
        // static size out to the unstacked size.
        ResetTextureTransition(StaticRing.GetComponent<Renderer>().material, ringColor);
        SetTransition(StaticRing.GetComponent<Renderer>().material, 1);

        ResetColorTransition(glowPlane.GetComponent<Renderer>().material, glowColor);

        Timer stackTimer = new Timer(time, stackDuration);
        stackTimer.Ticked += (sender, e) =>
        {
                DynamicRing.transform.localScale = stackTimer.Progress.Value.Smooth().Lerp(StaticRing.transform.localScale, unstackedScale);
                SetTransition(glowPlane.GetComponent<Renderer>().material, stackTimer.Progress.Value.Smooth());
        };
        stackTimer.Stopped += (sender, e) =>
        {
                // When the timer stops, the dynamic ring takes the same texture and snaps back to
                // the static ring's scale, so the two coincide again.
                ResetTextureTransition(DynamicRing.GetComponent<Renderer>().material, ringColor);
                SetTransition(DynamicRing.GetComponent<Renderer>().material, 1);
                DynamicRing.transform.localScale = StaticRing.transform.localScale;
        };       
         stackTimer.Start();
        

    }

    /// <summary>
    /// Each fader gets 1 minus smoothed progress on every tick, running from 1 down to 0. The timer
    /// reuses slideLeftDuration.
    /// </summary>
    public void FadeOut(params Action<float>[] faders)
    {
        Timer fadeTimer = new Timer(time, slideLeftDuration);
        fadeTimer.Ticked += (sender, e) =>
        {
                foreach (Action<float> f in faders)
                {
                    f(1 - fadeTimer.Progress.Value.Smooth());
                }
        };
        fadeTimer.Start();
    }

    /// <summary>
    /// This mirrors FadeOut, passing smoothed progress from 0 up to 1 over slideLeftDuration.
    /// </summary>
    public void FadeIn(params Action<float>[] faders)
    {

        Timer fadeTimer = new Timer(time, slideLeftDuration);
        fadeTimer.Ticked += (sender, e) =>
        {
                foreach (Action<float> f in faders)
                {
                    f(fadeTimer.Progress.Value.Smooth());
                }
        };
        fadeTimer.Start();
    }



    /// <summary>
    /// Both rings move between stackedScale and half of unstackedScale, and the glow plane between
    /// its two stored sizes. The zoomIn flag picks the direction, and every start value is a stored
    /// scale, not the current one.
    /// </summary>
    public void ZoomRing(bool zoomIn)
    {
        
        Timer zoomTimer = new Timer(time, stackDuration);
        zoomTimer.Ticked += (sender, e) =>
        {        
            if(zoomIn) {
                StaticRing.transform.localScale = zoomTimer.Progress.Value.Smooth().Lerp(
                    this.stackedScale,
                    this.unstackedScale/2);
                
                DynamicRing.transform.localScale = zoomTimer.Progress.Value.Smooth().Lerp(
                    this.stackedScale,
                    this.unstackedScale/2);

                glowPlane.transform.localScale = zoomTimer.Progress.Value.Smooth().Lerp(
                    this.planeUnzoomedScale,
                    this.planeZoomedScale);
            } else {
                    StaticRing.transform.localScale = zoomTimer.Progress.Value.Smooth().Lerp(this.unstackedScale/2,
                        this.stackedScale);
                
                    DynamicRing.transform.localScale = zoomTimer.Progress.Value.Smooth().Lerp(this.unstackedScale/2,
                        this.stackedScale);

                    glowPlane.transform.localScale = zoomTimer.Progress.Value.Smooth().Lerp(
                        this.planeZoomedScale,
                        this.planeUnzoomedScale);
            }
        };
        zoomTimer.Start();
    }


}
