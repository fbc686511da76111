using TMPro;
using UnityEngine;

public class RoundHandler : MonoBehaviour
{
    public TextMeshProUGUI text;

    /// <summary>
    /// Shows the round as "current/total", e.g. "2/5".
    /// </summary>
    public void SetRound(int current, int total)
    {
        text.text = current + "/" + total;
    }
}
