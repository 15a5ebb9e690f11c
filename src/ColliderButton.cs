/*
 * Makes a collider act as a button driven by InputProvider interactions. While idle, each frame it
 * tries to claim an interaction that intersects the collider and raises Pressed. While holding a
 * claim, it waits for that interaction to end and raises Released only if the final raycast still
 * hits this collider.
 */
using System;
using UnityEngine;


public class ColliderButton : MonoBehaviour
{
	public event EventHandler Pressed;
	public event EventHandler Released;
	
	protected InputProvider input;
	protected Collider collider;
	/// <summary>
	/// Id of the claimed interaction, or null while idle; only one interaction is tracked at a
	/// time.
	/// </summary>
	protected int? claimedID;
	
	
	protected void Awake()
	{
		input = GameObject.FindWithTag("Provider").GetComponent<InputProvider>();
		collider = GetComponent<Collider>();
		if (collider == null)
		{
			Debug.LogError(string.Format("The ColliderButton on {0} lacks a collider. It is consequently disabled.", name));
			enabled = false;
		}
	}
	
	protected void OnDisable()
	{
		// A button hidden by its own press (the hub's personalize star) lets the press go.
		claimedID = null;
	}
	
	protected void Update()
	{
		int outID;
		if (claimedID.HasValue)
		{
			var interaction = input.GetInteraction(claimedID.Value);
			if (interaction.phase == InteractionPhase.Ended)
			{
				RaycastHit hit;
				if (input.Raycast(claimedID.Value, out hit))
				{
					if (hit.collider == collider)
						OnReleased(EventArgs.Empty);
				}
				// The claim is dropped whether or not the release lands on the button, so dragging
				// off the button cancels the press without raising Released.
				claimedID = null;
			}
		}
		else if (input.ClaimIntersectingInteraction(collider, out outID, true))
		{
			claimedID = outID;
			OnPressed(EventArgs.Empty);
		}
	}
	
	private void OnPressed(EventArgs e)
	{
		if (Pressed != null)
			Pressed(this, e);
	}
	
	private void OnReleased(EventArgs e)
	{
		if (Released != null)
			Released(this, e);
	}
}
