using UnityEngine;
using System;

/// <summary>
/// A virtual stick on a screen field. A touch (or mouse press, through InputProvider) that begins
/// inside the viable origin rect is claimed; while it lasts, Value is how far it has slid from
/// where it began, measured in radii of viewportHeightRelativeRadius screen heights and clamped to
/// a length of 1. A touch that ends within maxTapDuration seconds without sliding beyond maxTapSlide
/// radii raises Tapped instead. Disabling the field lets go of its touch and reads zero.
/// </summary>
public class SlideFieldControl : MonoBehaviour
{
	public float viewportHeightRelativeRadius;
	public Rect viableOriginViewportRect;
	public float maxTapDuration;
	public float maxTapSlide;

	protected InputProvider input;
	protected Timer tapTimer;
	protected int? slideID;
	protected bool slidBeyondTap;

	public event EventHandler Tapped;

	/// <summary>
	/// The slide, from (0, 0) when still or untouched to length 1 at one radius or more; up and
	/// right are positive, as on the screen.
	/// </summary>
	public Vector2 Value { get; protected set; }

	/// <summary>
	/// Where the claimed touch began, in screen pixels; null while untouched.
	/// </summary>
	public Vector2? SlideOrigin { get; protected set; }

	public Rect ViableOriginScreenRect
	{
		get {
			// Converts viewport fractions to pixels, e.g. x 0.1 on a 1920-wide screen gives 192.
			return new Rect(
				this.viableOriginViewportRect.x * Screen.width,
				this.viableOriginViewportRect.y * Screen.height,
				this.viableOriginViewportRect.width * Screen.width,
				this.viableOriginViewportRect.height * Screen.height);
		}
	}

	void Reset()
	{
		this.viewportHeightRelativeRadius = 0.2f;
		this.viableOriginViewportRect = new Rect(0.1f, 0.1f, 0.8f, 0.8f);
		this.maxTapDuration = 0.25f;
		this.maxTapSlide = 0.25f;
	}

	void Start()
	{
		this.input = GameObject.FindWithTag("Provider").GetComponentInChildren<InputProvider>();
		if (this.input == null)
		{
			this.enabled = false;
		}

		TimeProvider timeProvider = GameObject.FindWithTag("Provider").GetComponent<TimeProvider>();
		this.tapTimer = new Timer(timeProvider);
	}

	void OnDisable()
	{
		// A touch held while the field is switched off is let go, and is not taken up again when
		// the field comes back.
		this.EndSlide(false);
	}

	void Update()
	{
		int interactionID;

		// Only one touch is tracked at a time.
		if (this.slideID == null && this.input.ClaimContainedInteraction(this.ViableOriginScreenRect, out interactionID, true))
		{
			this.slideID = interactionID;
			this.SlideOrigin = this.input.GetInteraction(interactionID).position;
			this.slidBeyondTap = false;
			this.tapTimer.StartOver();
		}

		if (this.slideID != null)
		{
			Interaction interaction = this.input.GetInteraction((int)this.slideID);
			this.Value = this.MeasureSlide(interaction.position - (Vector2)this.SlideOrigin);
			if (this.Value.magnitude > this.maxTapSlide)
			{
				this.slidBeyondTap = true;
			}

			// The ended interaction is still readable this frame; InputProvider removes it in the
			// next one.
			if (interaction.phase == InteractionPhase.Ended)
			{
				// A touch held for maxTapDuration or longer, or slid away, is a slide, not a tap.
				this.EndSlide(!this.slidBeyondTap && this.tapTimer.ElapsedTime < this.maxTapDuration);
			}
		}
	}

	Vector2 MeasureSlide(Vector2 screenOffset)
	{
		// For example, a radius of 0.2 on a 1080-high screen is 216 pixels, so a slide of 108
		// pixels to the right reads (0.5, 0).
		float radius = this.viewportHeightRelativeRadius * Screen.height;
		if (radius <= 0f)
		{
			return Vector2.zero;
		}

		return Vector2.ClampMagnitude(screenOffset / radius, 1f);
	}

	void EndSlide(bool tapped)
	{
		this.slideID = null;
		this.SlideOrigin = null;
		this.Value = Vector2.zero;

		if (tapped)
		{
			this.OnTap(EventArgs.Empty);
		}
	}

	public void OnTap(EventArgs e)
	{
		if (this.Tapped != null)
		{
			this.Tapped(this, e);
		}
	}
}
