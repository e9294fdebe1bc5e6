/*
 * Renders one shoutbox chat line as "[time] name: message", with the name coloured and every "<"
 * in name or message kept from opening a TextMeshPro rich-text tag.
 */
using TMPro;
using UnityEngine;

public class ChatMessageItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI messageText;

    // Call this when spawning a new item
    public void SetMessage(ChatMessage msg, string time)
    {
        messageText.text = $"[{time}] <color=#E2D54A>{EscapeRichText(msg.uname)}</color>: {EscapeRichText(msg.msg)}";
    }

    private static string EscapeRichText(string text)
    {
        return string.IsNullOrEmpty(text) ? text : text.Replace("<", "<noparse><</noparse>");
    }
}
