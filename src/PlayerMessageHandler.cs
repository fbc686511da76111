using TMPro;
using UnityEngine;

/// <summary>
/// One chat line, instantiated from a prefab: the sender's name in their colour, then the message.
/// </summary>
public class PlayerMessageHandler : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI messageText;

    public void SetText(string name, string message, Color colour)
    {
        nameText.text = name;
        nameText.color = colour;
        messageText.text = message;
    }
}
