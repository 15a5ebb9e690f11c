/*
 * Gives the match to callers once it exists: ProvideMatch calls back at once if OnMatchReadied has
 * stored a match, otherwise queues the callback, and OnMatchReadied runs queued callbacks in
 * request order, logging any that throw so the rest still run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MatchProvider : MonoBehaviour
{
	Queue<Action<Match>>	provisionQueue;
	Match					availableMatch;

	#region Lifecycle Management
	void Awake()
	{
		provisionQueue		= new Queue<Action<Match>>();
	}
	#endregion

	public void OnMatchReadied(Match match)
	{
		availableMatch = match;
		while (provisionQueue.Count > 0)
		{
			var onProvisioned	= provisionQueue.Dequeue();
			try
			{
				onProvisioned(availableMatch);
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("Failed to provide match to a queued request.\n" +
					"[Exception] {0}", e);
			}
		}
	}

	public void ProvideMatch<T>(Action<T> onMatchAvailable) where T : Match
	{
		if (availableMatch	!= null)
			onMatchAvailable(availableMatch as T);
		else
			provisionQueue.Enqueue(match => onMatchAvailable(match as T));
	}
}
