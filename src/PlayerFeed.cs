/*
 * Turns a hand's Score into its display name on a text label and shows the label; Reset hides it
 * again. Any score without its own case, such as Score.None, reads "No Pair".
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Names a revealed hand next to its cards.
/// </summary>
public class PlayerFeed : MonoBehaviour
{
    public TextMeshProUGUI text;

    public void Show(Score score)
    {
        text.text = score switch
        {
            Score.FiveOfAKind => "Five of a Kind",
            Score.FourOfAKind => "Four of a Kind",
            Score.FullHouse => "Full House",
            Score.ThreeOfAKind => "Three of a Kind",
            Score.TwoPair => "Two Pair",
            Score.Pair => "One Pair",
            _ => "No Pair"
        };
        text.gameObject.SetActive(true);
    }

    public void Reset()
    {
        text.gameObject.SetActive(false);
    }
}
