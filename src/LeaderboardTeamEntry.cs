/*
 * Shows one team's name and score in a leaderboard row; the score is stored only as text, so Score
 * parses it back and gives 0 for blank text. Awake blanks both texts, while colours keep whatever
 * the scene set.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardTeamEntry : MonoBehaviour
{
	#region Inspector Fields
	[SerializeField]
	Text			teamNameText;
	[SerializeField]
	Text			scoreText;
	[SerializeField]
	Image			backgroundImage;
	#endregion


	#region Properties
	public string TeamName
	{
		get { return teamNameText.text; }
		set { teamNameText.text = value; }
	}

	public int Score
	{
		get
		{
			var score	= 0;
			return int.TryParse(scoreText.text, out score) ? score : 0;
		}

		set { scoreText.text = value.ToString(); }
	}

	public Color TextColor
	{
		get { return teamNameText.color; }
		set
		{
			teamNameText.color	= value;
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
		Clear();
	}
	#endregion

	public void Clear()
	{
		teamNameText.text	= string.Empty;
		scoreText.text		= string.Empty;
	}
}
