using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component to represent a player on the board.
/// </summary>
public class PlayerToken : MonoBehaviour
{
    [SerializeField] private Image playerBodyImage;
    [SerializeField] private Text positionText;
    [SerializeField] private Color localPlayerColor;
    [SerializeField] private Color remotePlayerColor;

    private bool representsLocalPlayer;
    private int position;

    /// <summary>
    /// Gets the avatar this token represents, or null.
    /// </summary>
    public Avatar RepresentedAvatar { get; protected set; }

    /// <summary>
    /// True if this component represents the local player; false if not.
    /// </summary>
    public bool RepresentsLocalPlayer
    {
        get { return representsLocalPlayer; }
        set
        {
            // Text and body always share one colour, chosen by whether the token is local or
            // remote.
            positionText.color = value ? localPlayerColor : remotePlayerColor;
            playerBodyImage.color = value ? localPlayerColor : remotePlayerColor;
            representsLocalPlayer = value;
        }
    }

    /// <summary>
    /// The playerToken's position on the board, where 0 represents the starting position.
    /// </summary>
    public int Position
    {
        get { return position; }
        set
        {
            // Positions of 0 or below show no number. For example, 3 shows "3" and the start
            // square shows nothing.
            positionText.text = (value > 0 ? value.ToString() : string.Empty);
            position = value;
        }
    }

    /// <summary>
    /// Causes the token to represent the specified avatar.
    /// </summary>
    /// <param name="avatar">The avatar being represented.</param>
    public void Represent(Avatar avatar)
    {
        RepresentedAvatar = avatar;
        name = string.Format("Player Token ({0})", avatar.GameName);
        // This matches on GameName, so any avatar sharing the local player's game name is also
        // coloured as local. If no PlayerProfile exists in the scene, FindObjectOfType returns
        // null and this line throws.
        RepresentsLocalPlayer = avatar.GameName == FindObjectOfType<PlayerProfile>().GameName;
        // Activated last, so the token first appears with its name and colour already set.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Disables the token without destroying it, allowing for pooling later on.
    /// </summary>
    public void Clear()
    {
        RepresentedAvatar = null;
        name = "Player Token";
        // Position text and colours are left as they were. Represent resets the colour, but the
        // caller must set Position again after reuse.
        gameObject.SetActive(false);
    }
}
