using System;
using Bot;
using TMPro;
using UnityEngine;

/// <summary>
/// One seat at the table and the player in it: the seat's objects, the player's id, name and coins,
/// and the round's progress flags that GameManager waits on. An empty seat has an empty id.
/// </summary>
[Serializable]
public class Opponent
{
    public CardSetManager cardSetManager;
    public PlayerFeed feed;
    public CoinSprite coinSprite;
    public NumberHandler coinUI;
    public GameObject seat;
    public TextMeshProUGUI nameText;

    public string id = "";
    public string name = "";
    public int coins;
    public int reportedCoins;

    public bool participatingThisRound = true;
    public bool completedDrawHold;
    public bool recievedCards;
    public bool isReadyForNewRound;

    /// <summary>
    /// Seats a player here and returns this seat. Offline the coins are not shown, since a bot's
    /// coins are reset to reportedCoins each round.
    /// </summary>
    public Opponent GetWithName(string name, bool online, Color colour, string id, PlayerNumber playerNumber)
    {
        this.name = name;
        this.id = id;
        nameText.text = name;
        nameText.color = colour;
        coinUI.gameObject.SetActive(online);
        coinSprite.gameObject.SetActive(online);
        return this;
    }

    public void Init(bool isOpponent, Player player)
    {
        cardSetManager.isOpponent = isOpponent;
        cardSetManager.player = player;
    }

    public void SetActive(bool active)
    {
        seat.SetActive(active);
    }

    public void SetCoinsInstant(int coins)
    {
        this.coins = coins;
        coinUI.SetInstant(coins);
    }

    public void AddCoinsInstant(int coins)
    {
        SetCoinsInstant(this.coins + coins);
    }

    /// <summary>
    /// The bot selects what OpponentAI would redraw and draws. An empty seat does nothing, as its
    /// finished draw would find no opponent to mark.
    /// </summary>
    public void DrawBot()
    {
        if (string.IsNullOrEmpty(id))
            return;

        cardSetManager.SetSelectedCards(OpponentAI.GetCardsToDrawNew(cardSetManager.cards));
        cardSetManager.UpdateState(CardSetManagerState.DrawSelectedCardsNew);
    }

    public void Reset()
    {
        completedDrawHold = false;
        recievedCards = false;
        isReadyForNewRound = false;
        feed.Reset();
    }

    public void DisableUI()
    {
        feed.gameObject.SetActive(false);
        coinUI.gameObject.SetActive(false);
        coinSprite.gameObject.SetActive(false);
        nameText.gameObject.SetActive(false);
    }

    public void SetOpponentPosition(OpponentPosition position)
    {
        seat.transform.localPosition = position.position;
        seat.transform.rotation = Quaternion.Euler(position.rotation.x, position.rotation.y, position.rotation.z);
        seat.transform.localScale = position.scale;
    }

    public void SetCardSeperation(float seperation)
    {
        cardSetManager.SetCardSeperation(seperation);
    }

    /// <summary>
    /// The deciding card types as digits, highest group first, e.g. "41" for a two pair of Marios
    /// and Mushrooms. IsPlayerWinner compares these strings and reads them digit by digit. A hand
    /// without a group gives "", as its highestCard is left over from an earlier round.
    /// </summary>
    public string GetHighestCardScore()
    {
        if (cardSetManager.score == Score.None)
            return "";

        string result = "";
        foreach (CardType type in cardSetManager.highestCard)
        {
            result += (int)type;
        }
        return result;
    }
}
