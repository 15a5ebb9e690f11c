/*
 * Each frame, every joined player's suit is checked against a fall height. A suit below it is sent
 * back by the course section that currently lists it, or warped to a fixed transform when no
 * section does. The suit list is filled and emptied by match join and leave handlers, which are
 * attached once the match is provided.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GlobalBounds : MonoBehaviour
{
    [SerializeField] private float bottomLimit;
    [SerializeField] private CourseSection[] sections;
    [SerializeField] private Transform finishedWarpDestination;
    private List<MobilitySuit> suits;

    void Awake()
    {
        suits = new List<MobilitySuit>();
        FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match =>
        {
            match.PlayerJoined += (sender, e) => suits.Add(e.Player.Avatar.GetComponent<MobilitySuit>());
            // Removal compares suits, so every entry equal to the leaving avatar's suit is
            // dropped, including duplicates.
            match.PlayerLeaving += (sender, e) => suits.RemoveAll(suit => suit == e.Player.Avatar.GetComponent<MobilitySuit>());
        });
    }

    void Update()
    {
        foreach (var suit in suits)
        {
            Transform player = suit.GetComponent<Transform>();
            if (player.position.y < bottomLimit)
            {
                // When several sections list the suit, the first in array order wins; null means
                // no section holds it.
                CourseSection targetedSection = sections.Where(s => s.CurrentPlayers.Contains(suit)).FirstOrDefault();
                if(targetedSection != null)
                {
                    targetedSection.RegressPlayer(suit, RegressionSource.PlayBoundary);
                }
                else
                {
                    // Position and rotation are both copied from the warp transform.
                    suit.OverridePosition(finishedWarpDestination.position);
                    suit.OverrideRotation(finishedWarpDestination.rotation);
                }
            }
        }
    }
}
