using UnityEngine;
//this script tests that the message controller is sending messages to a group once the match starts

public class AdHocMessageTester : MonoBehaviour
{
    GameObject game;
    TimeProvider time;
    MessageController messageController;
    int i = 1;

    void Start()
    {
        game = GameObject.FindWithTag("Provider");
        time = game.GetComponent<TimeProvider>();
        messageController = game.GetComponent<MessageController>();
        // The callback runs once a match is available; the timer is only created when that match
        // starts.
        FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match =>
        {
            //part of the match that has to do with messages
            match.MatchStarted += (sender, e) =>
            {
                Timer testTimer = new Timer(time, duration: 1);
                testTimer.Stopped += (ttSender, tte) =>
                {
                    // Sends messages 1 through 100, one per second; after the hundredth the timer
                    // is not restarted and stays stopped.
                    if (i < 101)
                    {
                        Debug.Log(string.Format("This is message {0}!", i));
                        messageController.SendMessageEventToGroup("Scoring", string.Format("This is message {0}!", i));
                        testTimer.StartOver();
                        i++;
                    }
                };
                testTimer.Start();
            };
        });
    }

}
