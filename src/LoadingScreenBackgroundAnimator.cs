/*
 * Animates a loading background by sliding its material's _UVXScale between minUVXScale and
 * maxUVXScale, and hides itself on a dedicated server or when the local player joins the match. A
 * Timer of animCyclePeriod adds or subtracts stepValue on each tick, and on each stop restarts
 * itself until OnDisable clears animateBackground, after which the value returns to minUVXScale.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenBackgroundAnimator : MonoBehaviour
{
	TimeProvider	time;
	[SerializeField]
	float			minUVXScale;
	[SerializeField]
	float			animCyclePeriod	= 1.0f;
	[SerializeField]
	float			maxUVXScale		= 1f;
	[SerializeField]
	float			stepValue		= 0.015f;
	float			uvXScale;
	bool			animateBackground	= true;
	bool			animateForward		= true;
	int				angle;
	Material		material;


	#region Lifecycle Management
	void Awake()
	{
		//We are disabling the background if the current game instance happens to be a dedicated server.
		if (FindObjectOfType<GameServer>() != null)
			gameObject.SetActive(false);

		time				= FindObjectOfType<TimeProvider>();
		material			= GetComponent<RawImage>().material;
		material.SetFloat("_UVXScale", minUVXScale);

		// Turn off if/when the local player joins the match.
		FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match =>
		{
			match.PlayerJoined	+= (sender, e) =>
			{
				if (e.IsLocalPlayer)
					gameObject.SetActive(false);
			};
		});
	}

	void Start()
	{
		var backgroundTimer = new Timer(time, animCyclePeriod);
		backgroundTimer.Ticked += (sender, e) =>
		{
			uvXScale = material.GetFloat("_UVXScale");

			// Direction only flips once a bound is reached or passed, so with min 0, max 1 and
			// step 0.015 the value climbs to about 1.005 before falling.
			if (uvXScale >= maxUVXScale)
				animateForward	= false;
			if (uvXScale <= minUVXScale)
				animateForward	= true;

			if (animateForward)
				material.SetFloat("_UVXScale", uvXScale + stepValue);
			else
				material.SetFloat("_UVXScale", uvXScale - stepValue);
		};
		backgroundTimer.Stopped += (sender, e) =>
		{
			if (animateBackground)
				backgroundTimer.StartOver();
			else
				material.SetFloat("_UVXScale", minUVXScale);
		};
		backgroundTimer.Start();
	}
	#endregion

	void OnDisable()
	{
		animateBackground	= false;
	}
}
