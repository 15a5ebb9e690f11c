/*
 * Shows the curriculum notification on clients whose match has a curriculum, keeps it up until a
 * 3-second timer stops, then fades its CanvasGroup out and hides the panel.
 */
using UnityEngine;

public class CurriculumNotificationPanel : MonoBehaviour {

    private CanvasGroup canvasGroup;
    private TimeProvider time;

    void Awake()
    {
        time = FindObjectOfType<TimeProvider>();
        canvasGroup = GetComponent<CanvasGroup>();

        // The panel starts hidden, so a match callback that runs right away can still show it.
        gameObject.SetActive(false);

        FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match =>
        {
            // Only clients with a curriculum see the panel; otherwise it stays hidden.
            if (match.isClient && match.MatchCurriculum != null)
            {
                gameObject.SetActive(true);
                var activeTimer = new Timer(time, 3f, 0f);
                // The fade begins when the display timer stops.
                activeTimer.Stopped += (sender, e) => 
                {
                    FadeOutCurriculumNotification();
                };
                activeTimer.Start();
            }
        });
    }

    /// <summary>
    /// FadeOutCurriculumNotification gradually fades out the current curriculum notification.
    /// </summary>
    private void FadeOutCurriculumNotification()
    {
        var fadeTimer = new Timer(time, 2.5f, 0f);

        fadeTimer.Ticked += (sender, e) =>
        {
            // Each tick lowers alpha by 0.05 and restarts the timer, so from full opacity it takes
            // about 20 ticks to reach zero, after which the panel is deactivated.
            if (canvasGroup.alpha > 0f)
            {
                canvasGroup.alpha -= 0.05f;
                fadeTimer.StartOver(0f);
            }
            else
            {
                gameObject.SetActive(false);
            }
        };

        fadeTimer.Start();
    }
}
