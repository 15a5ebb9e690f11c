using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Announces short messages to a group of players in this process, e.g. "Ann gooped Bob!" to the
/// "Scoring" group when the server (or a host) sees a gooping. Each message is logged with its
/// group and shown in messageText (a line of the HUD) for displayDuration seconds, the newest
/// replacing the one before.
/// </summary>
public class MessageController : MonoBehaviour
{
    public Text messageText;
    public float displayDuration = 3f;

    private Coroutine clearing;

    private void Awake()
    {
        if (messageText != null)
        {
            messageText.text = string.Empty;
        }
    }

    /// <summary>
    /// Sends text to the players of a group. The data travels with the message for listeners that
    /// need it; nothing here reads it.
    /// </summary>
    public void SendMessageEventToGroup(string group, string text, object data = null)
    {
        Debug.Log(string.Format("[{0}] {1}", group, text));

        if (messageText != null)
        {
            messageText.text = text;
            if (clearing != null)
            {
                StopCoroutine(clearing);
            }
            // Cleared only if the component is running; otherwise the text stays until the next one.
            clearing = isActiveAndEnabled ? StartCoroutine(ClearAfterDisplay()) : null;
        }
    }

    private IEnumerator ClearAfterDisplay()
    {
        yield return new WaitForSeconds(displayDuration);
        messageText.text = string.Empty;
        clearing = null;
    }
}
