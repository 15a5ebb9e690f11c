using UnityEngine;


/// <summary>
/// A star-shaped button of the menu hubs. When its menu opens, the ring stack slides it to the left
/// edge of the view, where it stands as a back arrow; pressing it again slides it back into the star.
/// Pressed is raised as for any <see cref="ColliderButton"/>; the menus swap its handlers.
/// </summary>
public class StarButton : ColliderButton
{
	private TimeProvider time;
	private Timer slideTimer;
	private Vector3? starPosition;
	
	
	/// <summary>
	/// The button's world-space box (its collider's), by which the ring stack keeps it inside the
	/// view.
	/// </summary>
	public Bounds bounds
	{
		get { return (collider != null ? collider : GetComponent<Collider>()).bounds; }
	}
	
	/// <summary>
	/// Slides the button from where it stands to the target position over the given seconds,
	/// turning the star into an arrow. Its place in the star is kept for
	/// <see cref="SlideBackIntoStar"/>.
	/// </summary>
	public void SlideIntoArrow(Vector3 targetPosition, float seconds)
	{
		// A second slide while already out keeps the star's original place.
		if (!starPosition.HasValue)
			starPosition = transform.position;
		Slide(targetPosition, 1f, seconds);
	}
	
	/// <summary>
	/// Slides the button back to its place in the star over the given seconds, turning the arrow
	/// back into a star. Does nothing if it has not slid out.
	/// </summary>
	public void SlideBackIntoStar(float seconds)
	{
		if (!starPosition.HasValue)
			return;
		Vector3 target = starPosition.Value;
		starPosition = null;
		Slide(target, 0f, seconds);
	}
	
	/// <summary>
	/// Moves the button to the target with eased progress, and crossfades its material's
	/// "_Transition" (0 star, 1 arrow) where the material has one. A slide still running stops where
	/// it is, and the new one starts from there.
	/// </summary>
	private void Slide(Vector3 targetPosition, float targetShape, float seconds)
	{
		if (time == null)
			time = GameObject.FindWithTag("Provider").GetComponent<TimeProvider>();
		if (slideTimer != null)
			slideTimer.Pause();
		
		Vector3 startPosition = transform.position;
		Renderer shape = GetComponent<Renderer>();
		bool hasShape = shape != null && shape.material.HasProperty("_Transition");
		float startShape = hasShape ? shape.material.GetFloat("_Transition") : targetShape;
		
		Timer timer = new Timer(time, seconds);
		timer.Ticked += (sender, e) =>
		{
			float progress = timer.Progress.Value.Smooth();
			transform.position = progress.Lerp(startPosition, targetPosition);
			if (hasShape)
				shape.material.SetFloat("_Transition", progress.Lerp(startShape, targetShape));
		};
		slideTimer = timer;
		timer.Start();
	}
}
