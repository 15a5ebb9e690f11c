using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class QuestionTerminal : MonoBehaviour
{
    public int sectionIndex;

    // Server only:
    private QuestionController controller;
    private CourseSection section;
    private CourseSection[] allSections;

    private void Awake()
    {
        var provider = GameObject.FindWithTag("Provider");

        section = GetComponentInParent<CourseSection>();
        allSections = FindObjectsOfType<CourseSection>();

        FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match =>
        {
            // The trigger is enabled only on the server, so OnTriggerEnter, and with it
            // AskQuestion, runs only there.
            GetComponent<Collider>().enabled = match.isServer;
            controller = FindObjectOfType<QuestionController>();
        });
    }

    private void OnTriggerEnter(Collider other)
    {
        // Players can only answer questions at a terminal in their current course section. 
        // This is necessary for terminals that are on the border of two sections, so a player can only answer
        // the question once.
        // 
        // However, in the event that a player cleared an obstacle in one section, chose to go the wrong way,
        // came back into the other section, and entered the terminal, the player will be sent back to the
        // section they obstacle jumped in.
        if (other.tag == "Player")
        {
            var suit = other.gameObject.GetComponentInChildren<MobilitySuit>();
            // The first section listing this suit counts; it is null when no section holds the
            // player.
            var playerSection = allSections.Where(s => s.CurrentPlayers.Contains(suit)).FirstOrDefault();

            // Make sure there is a suit and the suit is present in a section.
            if (suit != null && playerSection != null)
            {
                // This section must be ahead of the section the player was just in to ensure they don't take the short cut.
                // If the player was not in a section, they are regressing, and the regression rules have priority over
                // the terminal rules.
                if (section.PreviousSections.Contains(playerSection) && playerSection.PlayerClearedObstacles(suit))
                {
                    // Have server ask question to client, add them down as done, and warp them to the exit
                    // checkpoint now that they are in the right section.
                    controller.AskQuestion(suit.Avatar, sectionIndex, PointsSource.Terminal);
                    // The player is warped to the exit checkpoint right after the ask is sent.
                    section.WarpPlayerToCheckpoint(suit, Checkpoint.Exit);
                }
                // Players taking a shortcut when it means entering the wrong section is considered a fail. 
                else if (playerSection != section)
                {
                    // A player already in this section falls through both branches and nothing
                    // happens.
                    playerSection.RegressPlayer(suit, RegressionSource.ObstacleFailure);
                }
            }
        }
    }
}
