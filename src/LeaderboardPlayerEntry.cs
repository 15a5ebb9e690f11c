/*
 * Displays one player row of the leaderboard: name, rank, score, suit image, background and a
 * portrait built from stacked image layers. Rank and Score hold no field of their own; they parse
 * the displayed text back and give 0 when it is blank, as after Clear. Portrait layers come from a
 * pool of Image objects under portraitParent and are tracked in a stack, so Clear and SetPortrait
 * can return every shown layer to the pool before reuse. Awake builds the pool and then clears the
 * row, so every row starts blank.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardPlayerEntry : MonoBehaviour
{
	#region Inspector Fields
	[SerializeField]
	Text							gameNameText;
	[SerializeField]
	Text							rankText;
	[SerializeField]
	Text							scoreText;
	[SerializeField]
	Image							backgroundImage;
	[SerializeField]
	Image							suitImage;
	[SerializeField]
	RectTransform					portraitParent;
	#endregion

	Stack<Image>					portraitImageLayers;
	Pool<Image>						portraitImageLayerPool;


	#region Properties
	public string GameName
	{
		get { return gameNameText.text; }
		set { gameNameText.text = value; }
	}

	public int Rank
	{
		get
		{
			var rank = 0;
			return int.TryParse(rankText.text, out rank) ? rank : 0;
		}

		set { rankText.text = value.ToString(); }
	}

	public int Score
	{
		get
		{
			var score = 0;
			return int.TryParse(scoreText.text, out score) ? score : 0;
		}

		set { scoreText.text = value.ToString(); }
	}

	public Sprite Suit
	{
		get { return suitImage.sprite; }
		set
		{
			suitImage.sprite	= value;
			suitImage.enabled	= true;
		}
	}

	public Color TextColor
	{
		get { return gameNameText.color; }
		set
		{
			gameNameText.color	= value;
			rankText.color		= value;
			scoreText.color		= value;
		}
	}

	public Color BackgroundColor
	{
		get { return backgroundImage.color; }
		set { backgroundImage.color = value; }
	}
	#endregion

	#region Lifecycle Management
	void Awake()
	{
		// Prepare to pool portrait images...
		portraitImageLayers			= new Stack<Image>(10);
		// The first lambda creates a layer stretched over portraitParent; the second blanks and
		// hides a layer, the third names and shows it again.
		portraitImageLayerPool		= new Pool<Image>(() =>
			{
				var image			= new GameObject("Portrait Layer").AddComponent<Image>();
				image.transform.SetParent(portraitParent, false);
				image.rectTransform.anchorMin	= new Vector2(0f, 0f);
				image.rectTransform.anchorMax	= new Vector2(1f, 1f);
				image.rectTransform.offsetMin	= new Vector2(0f, 0f);
				image.rectTransform.offsetMax	= new Vector2(1f, 1f);
				return image;
			},
			(image) =>
			{
				image.name			= "Pooled Portrait Layer";
				image.sprite		= null;
				image.gameObject.SetActive(false);
			},
			(image) =>
			{
				image.name			= "Portrait Layer";
				image.gameObject.SetActive(true);
			},
			64);

		Clear();
	}
	#endregion

	public void Clear()
	{
		gameNameText.text	= string.Empty;
		rankText.text		= string.Empty;
		scoreText.text		= string.Empty;
		suitImage.sprite	= null;
		suitImage.enabled	= false;

		while (portraitImageLayers.Count > 0)
			portraitImageLayerPool.Release(portraitImageLayers.Pop());
	}

	// Takes a set of sprites, each a "layer" of the player's portrait, and sets them all
	// in the given order, skipping missing layers.
	public void SetPortrait(IEnumerable<Sprite> portraitSpriteLayers)
	{
		// Before Awake the stack and pool are null, so a call then changes nothing; a null sprite
		// list also leaves the old portrait in place.
		if (portraitImageLayers == null || portraitImageLayerPool == null || portraitSpriteLayers == null)
			return;

		try
		{
			// Discard any previous portrait layers.
			while (portraitImageLayers.Count > 0)
				portraitImageLayerPool.Release(portraitImageLayers.Pop());

			// Set the portrait.
			foreach (var spriteLayer in portraitSpriteLayers)
			{
				// Unity's Object test skips null and destroyed sprites alike.
				if (!spriteLayer)
					continue;

				// Set the next layer.
				var image = portraitImageLayerPool.Fetch();
				image.sprite = spriteLayer;
				portraitImageLayers.Push(image);
			}
		}
		catch (Exception e)
		{
			// The error is logged, not thrown; layers pushed before it stay shown.
			Debug.LogErrorFormat("Failed to set portrait.\n{0}", e);
		}
	}
}
