using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PlayerNamesController : MonoBehaviour
{
    /// <summary>
    /// One text per seat, indexed by PlayerNumber.
    /// </summary>
    public List<TextMeshProUGUI> names = new List<TextMeshProUGUI>();

    /// <summary>
    /// Every seat is cleared first, so a player who left loses their name.
    /// </summary>
    public void UpdateUsernames(List<LobbyPlayer> players)
    {
        foreach (TextMeshProUGUI name in names)
        {
            name.text = "";
        }

        foreach (LobbyPlayer player in players)
        {
            names[(int)player.playerNumber].text = player.name;
            names[(int)player.playerNumber].color = player.GetColor();
        }
    }
}
