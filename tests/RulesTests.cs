using System.Linq;
using Bot;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the table rests on, each case its own branch. Hands are digits of CardType values.
/// </summary>
public class RulesTests : TableTest
{
    /// <summary>
    /// The hand's score, its deciding types (highest first) and the order the cards are laid out.
    /// </summary>
    [Theory]
    [InlineData("55555", Score.FiveOfAKind, "5", "55555")]
    [InlineData("05555", Score.FourOfAKind, "5", "55550")]
    [InlineData("10101", Score.FullHouse, "10", "11100")]
    [InlineData("20212", Score.ThreeOfAKind, "2", "22201")]
    [InlineData("41014", Score.TwoPair, "41", "11440")]
    [InlineData("30325", Score.Pair, "3", "33025")]
    [InlineData("52140", Score.None, "", "01245")]
    public void OrderCardsAndCalculateScore(string hand, Score score, string deciding, string laidOut)
    {
        Load("Main");
        CardSetManager cards = Get<GameManager>().playerCardManager;
        SetHand(cards, hand);
        cards.OrderCardsAndCalculateScore();
        Assert.Equal(score, cards.score);
        Assert.Equal(deciding, string.Concat(cards.highestCard.Select(x => (int)x)));
        Assert.Equal(laidOut, string.Concat(cards.cards.OrderBy(c => c.index).Select(c => (int)c.GetCardType())));
    }

    /// <summary>
    /// The higher hand wins; equal hands go by the first deciding type that differs, which the
    /// compare display shows (the player's in red); the same types draw.
    /// </summary>
    [Theory]
    [InlineData("00123", "01234", "me", -1, -1)]
    [InlineData("44110", "44001", "me", 1, 0)]
    [InlineData("22233", "33322", "bot1", 2, 3)]
    [InlineData("55555", "55555", "", -1, -1)]
    public void IsPlayerWinner(string mine, string dealer, string winner, int red, int green)
    {
        Load("Main");
        gm = Get<GameManager>();
        Engine.Step(1 / 30f);
        SetHand(Me, mine);
        SetHand(Bot, dealer);
        Me.OrderCardsAndCalculateScore();
        Bot.OrderCardsAndCalculateScore();
        Assert.Equal(winner == "me", gm.IsPlayerWinner());
        Assert.Equal(winner == "me" ? GameManager.playerId : winner, gm.winnerId);
        Assert.Equal(red, gm.cardCompare.red.FindIndex(x => x.activeSelf));
        Assert.Equal(green, gm.cardCompare.green.FindIndex(x => x.activeSelf));
    }

    /// <summary>
    /// The dealer redraws every card outside its strongest group; with none, five random picks.
    /// </summary>
    [Theory]
    [InlineData("44444", "")]
    [InlineData("04444", "0")]
    [InlineData("22201", "34")]
    [InlineData("41014", "2")]
    [InlineData("30325", "134")]
    [InlineData("52140", null)]
    public void OpponentAIRedraws(string hand, string redraw)
    {
        Load("Main");
        CardSetManager cards = Get<GameManager>().opponent1.cardSetManager;
        SetHand(cards, hand);
        var picks = OpponentAI.GetCardsToDrawNew(cards.cards);
        if (redraw == null) Assert.True(picks.Count == 5 && picks.All(x => x >= 0 && x < 5));
        else Assert.Equal(redraw, string.Concat(picks));
    }
}
