/*
 * Turns a short press that begins inside a screen region into a Tapped event. While no tap is in
 * progress, Update claims an input interaction that starts within ViableOriginScreenRect and hands
 * it to the EndureTap coroutine. The coroutine records the position, restarts the timer, waits for
 * the interaction to end, and raises Tapped only if the press was shorter than maxTapDuration. A
 * non-null TapPosition marks a tap in progress, so only one tap is tracked at a time.
 */
using UnityEngine;
using System;
using System.Collections;

public class TapFieldControl : MonoBehaviour
{
	public float viewportHeightRelativeRadius;
	public Rect viableOriginViewportRect;
	public float maxTapDuration;

	protected InputProvider input;
	protected Timer tapTimer;

	public event EventHandler Tapped;

	public Vector2? TapPosition { get; protected set; }

	/// <summary>
	/// Scales the viewport-fraction rect to pixels; for example, (0.1, 0.1, 0.8, 0.8) on a
	/// 1920x1080 screen gives x=192, y=108, w=1536, h=864.
	/// </summary>
	public Rect ViableOriginScreenRect
	{
		get {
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

	void Update()
	{
		int interactionID;

		if (this.TapPosition == null && this.input.ClaimContainedInteraction(this.ViableOriginScreenRect, out interactionID, true))
		{
			this.StartCoroutine(this.EndureTap(interactionID));
		}
	}

	IEnumerator EndureTap(int interactionID)
	{
		this.TapPosition = this.input.GetInteraction(interactionID).position;
		this.tapTimer.StartOver();

		while (this.input.GetInteraction(interactionID).phase != InteractionPhase.Ended)
		{
			yield return null;
		}

		// Presses held at or beyond maxTapDuration end silently, so long holds don't count as
		// taps.
		if (this.tapTimer.ElapsedTime < this.maxTapDuration)
		{
			this.OnTap(EventArgs.Empty);
		}
		this.TapPosition = null;

		yield break;
	}

	public void OnTap(EventArgs e)
	{
		if (this.Tapped != null)
		{
			this.Tapped(this, e);
		}
	}
}
