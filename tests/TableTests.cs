using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The single-player table: the Main scene against the dealer bot.
/// </summary>
public abstract class TableTest : GameTest
{
    protected GameManager gm;
    protected CardSetManager Me => gm.playerCardManager;
    protected CardSetManager Bot => gm.opponent1.cardSetManager;

    /// <summary>
    /// Loads the table and steps until the first hands lie dealt.
    /// </summary>
    protected void OpenTable()
    {
        Load("Main");
        gm = Get<GameManager>();
        WaitForDeal();
    }

    protected void WaitForDeal() =>
        RunUntil(() => gm.state == GameManagerState.DealDone && Me.cards.All(c => c.state == CardState.NotSelected), 30, "the deal");

    /// <summary>
    /// Gives the hand's cards the types of the digits (CardType values), as a deal would.
    /// </summary>
    protected static void SetHand(CardSetManager hand, string types)
    {
        for (int i = 0; i < 5; i++) hand.cards[i].SetCardType((CardType)(types[i] - '0'));
    }

    /// <summary>
    /// Plays the dealt round out with the given hands held (the dealer's five of a kind makes it
    /// hold too) and steps until the coins are settled.
    /// </summary>
    protected void PlayRound(string mine, string dealer)
    {
        SetHand(Me, mine);
        SetHand(Bot, dealer);
        Engine.PressKey(KeyCode.Space);
        RunUntil(() => gm.state == GameManagerState.WaitAfterCoins, 60, "the coins");
    }

    protected static string Sprite(Component c) => c.GetComponent<Image>().sprite.name;

    protected int Played(string clip) => gm.audioSource.oneShots.Count(c => c.name == clip);

    protected int Coins => GameSettings.instance.coins;

    protected int SavedCoins => (int)JObject.Parse(File.ReadAllText(Path.Combine(dataPath, "settings.json")))["coins"];
}

public class TableTests : TableTest
{
    [Fact]
    public void T1_RoundDealsSelectsDrawsAndShowsTheResult()
    {
        OpenTable();
        Assert.All(Bot.cards, c => Assert.Equal("Back", Sprite(c)));
        Assert.All(Me.cards, c => Assert.Equal(c.GetCardType().ToString(), Sprite(c)));

        // Four Clouds: the dealer redraws its fifth card and holds at least four of a kind.
        SetHand(Bot, "00001");
        // Each key toggles its card once more, so only the clicked card stays selected.
        Click("Card1");
        foreach (KeyCode key in new[] { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5,
            KeyCode.C, KeyCode.V, KeyCode.B, KeyCode.N, KeyCode.M })
        {
            Engine.PressKey(key);
            Run(0.15f);
        }
        Assert.Equal(new[] { 0 }, Me.cards.Where(c => c.state == CardState.Selected).Select(c => c.index));

        Click("drawHoldButton");
        Assert.Equal(CardState.FlipThenMoveToTop, Me.cards[0].state);
        Assert.Null(Find("drawHoldButton"));
        Assert.Equal(1, Played("drawHoldClip"));
        // The redrawn card comes back as a Star: a full house of Stars over Mushrooms.
        RunUntil(() => Me.state == CardSetManagerState.MoveOutOfViewCardsFromTop, 5, "the redraw");
        SetHand(Me, "51515");
        RunUntil(() => Bot.cards[4].state == CardState.FlipThenMoveToTop, 5, "the dealer's redraw");

        RunUntil(() => gm.state == GameManagerState.ShowResults, 10, "the results");
        Assert.Equal("55511", string.Concat(Me.cards.OrderBy(c => c.transform.localPosition.x).Select(c => (int)c.GetCardType())));
        Assert.All(Bot.cards, c => Assert.Equal(c.GetCardType().ToString(), Sprite(c)));
        Assert.Equal("Full House", gm.playerFeed.text.text);
        Assert.Matches("(Four|Five) of a Kind", gm.opponent1.feed.text.text);

        RunUntil(() => gm.state == GameManagerState.ShowWinLoose, 5, "the result");
        Run(0.1f);
        Assert.True(gm.winLoose.loose.activeSelf);
        Assert.False(gm.winLoose.win.activeSelf || gm.winLoose.draw.activeSelf);
        Assert.Equal(1, Played("loseClip"));
    }

    [Fact]
    public void T2_BetsAndCoins()
    {
        Settings(x => x.coins = 4);
        OpenTable();
        Assert.Equal(3, Coins);
        Assert.Equal("Bet: 1", gm.betMultiplierText.text);

        // E and the bet button raise the bet while coins remain; with none left, the buzzer.
        Engine.PressKey(KeyCode.E);
        Run(0.1f);
        Click("betButton");
        Click("betButton");
        Engine.PressKey(KeyCode.E);
        Run(0.1f);
        Assert.Equal("Bet: 4", gm.betMultiplierText.text);
        Assert.Equal(0, Coins);
        Assert.Equal(1, Played("buzzerClip"));

        // A win pays bet x score (4 x 16), counted up one coin at a time, and no more (a coin
        // counted twice would overshoot).
        List<int> shown = new List<int> { 0 };
        SetHand(Me, "55555");
        SetHand(Bot, "44444");
        Engine.PressKey(KeyCode.Space);
        RunUntil(() =>
        {
            if (shown.LastOrDefault() != Coins) shown.Add(Coins);
            return gm.state == GameManagerState.WaitAfterCoins;
        }, 60, "the coins");
        Assert.Equal(Enumerable.Range(0, 65), shown);
        Assert.Equal("64", gm.playerCoins.text.text);

        // Up to 5, then the buzzer; a draw returns the bet.
        WaitForDeal();
        for (int i = 0; i < 5; i++)
        {
            Engine.PressKey(KeyCode.E);
            Run(0.1f);
        }
        Assert.Equal("Bet: 5", gm.betMultiplierText.text);
        Assert.Equal(59, Coins);
        Assert.Equal(2, Played("buzzerClip"));
        PlayRound("33333", "33333");
        Assert.Equal(64, Coins);

        // A loss keeps the bet; the coins are saved.
        WaitForDeal();
        PlayRound("01234", "22222");
        Assert.Equal(63, Coins);
        Assert.Equal(63, SavedCoins);
    }

    [Fact]
    public void T3_StarsBlinkCollapseAndRaiseTheBet()
    {
        Settings(x => x.coins = 100);
        OpenTable();
        SetHand(Me, "55555");
        SetHand(Bot, "44444");
        Engine.PressKey(KeyCode.Space);
        RunUntil(() => gm.state == GameManagerState.ShowWinLoose, 10, "the result");
        Run(0.1f);
        Assert.Equal(StarState.BlinkThreeTimesThenVisible, gm.starHandler.smallStars[0].currentState);
        Assert.Equal(1, Played("starGetSound"));
        for (int i = 0; i < 4; i++)
        {
            WaitForDeal();
            PlayRound("55555", "44444");
        }

        // Five stars collapse into the big star's 5, and the next bet is 2.
        RunUntil(() => gm.starHandler.bigStar.gameObject.activeSelf, 5, "the collapse");
        Assert.Equal("5", gm.starHandler.bigStar.text.text);
        Assert.All(gm.starHandler.smallStars, s => Assert.False(s.GetComponent<Image>().enabled));
        int coins = Coins;
        WaitForDeal();
        Assert.Equal("Bet: 2", gm.betMultiplierText.text);
        Assert.Equal(coins - 2, Coins);
        Assert.Equal(Coins.ToString(), gm.playerCoins.text.text);

        // A loss takes one: four small stars again.
        PlayRound("01234", "22222");
        Assert.Equal(4, gm.starHandler.smallStars.Count(s => s.GetComponent<Image>().enabled));
        Assert.False(gm.starHandler.bigStar.gameObject.activeSelf);
    }

    [Fact]
    public void T4_GameOverWhenTheBetCannotBePaid()
    {
        // The bet is taken with no coins: game over, not a round that never ends.
        Settings(x => x.coins = 0);
        Load("Main");
        gm = Get<GameManager>();
        HashSet<Cards> left = new HashSet<Cards>();
        RunUntil(() =>
        {
            left.UnionWith(Me.cards.Where(c => c.transform.localPosition.x < -1000));
            return gm.gameOverUI.activeSelf;
        }, 10, "the game-over screen");
        Assert.Equal(5, left.Count);
        Assert.Equal(1, Played("gameOverClip"));
        RunUntil(() => Find("MenuController") != null, 10, "the menu");
        Run(0.1f);
        Assert.Equal("10", Get<MenuController>().playerCoins.text.text);
        Assert.Equal(10, SavedCoins);
    }

    [Fact]
    public void T5_PauseContinueAndQuit()
    {
        OpenTable();
        Engine.PressKey(KeyCode.E);
        Run(0.1f);
        Assert.Equal(8, Coins);

        Engine.PressKey(KeyCode.Escape);
        Run(0.1f);
        Assert.NotNull(Find("pauseMenu"));
        Engine.PressKey(KeyCode.Escape);
        Run(0.1f);
        Assert.Null(Find("pauseMenu"));

        Engine.PressKey(KeyCode.Escape);
        Run(0.1f);
        Click("continueButton");
        Run(0.6f);
        Assert.Null(Find("pauseMenu"));

        // Quit returns the round's unsettled bet of 2.
        Engine.PressKey(KeyCode.Escape);
        Run(0.1f);
        Click("quitButton");
        Assert.Equal(10, Coins);
        Run(0.3f);
        Assert.NotNull(Find("GameManager"));
        RunUntil(() => Find("MenuController") != null, 5, "the menu");
        Assert.Equal(10, SavedCoins);
    }

    // With -freeze a loss plays the freeze; CommandLineArguments reads this process's own
    // arguments, which a test cannot set, so that part is not tested here.
    [Fact]
    public void T6_CameraTogglesOnceDealingBegan()
    {
        Load("Main");
        gm = Get<GameManager>();
        Animation cam = gm.cameraUpanims[0];
        Run(0.5f);
        Assert.Equal("Cam Up", cam.lastPlayed);
        Engine.PressKey(KeyCode.Tab);
        Run(0.1f);
        Assert.Equal("Cam Up", cam.lastPlayed);

        RunUntil(() => gm.state == GameManagerState.Deal, 5, "the deal");
        Run(1);
        Assert.Equal("Cam Down", cam.lastPlayed);
        Engine.PressKey(KeyCode.Tab);
        Run(0.1f);
        Assert.Equal("Cam Up", cam.lastPlayed);
        Click("luigiToggle");
        Assert.Equal("Cam Down", cam.lastPlayed);
    }

    [Fact]
    public void T7_CompactLayout()
    {
        Settings(x => x.dsMode = true);
        Load("Main");
        Run(0.1f);
        DSModeHandler ds = Get<DSModeHandler>();
        Assert.Equal(384, ds.canvasScaler.referenceResolution.x);
        Assert.All(ds.animators, a => Assert.False(a.enabled));
        Assert.False(ds.dorriraCameraShake.enabled);
        Assert.Null(Find("luigiToggle"));
    }

    [Fact]
    public void T8_WaiterWalksThenStares()
    {
        Load("Main");
        Transform toad = Get<ToadWaiter>().transform;
        Animator animator = Find("toadAnimator").GetComponent<Animator>();
        Vector3 corner = Find("WayPoint1").transform.position;
        float nearest = float.MaxValue;
        // The scene's stare delay is 0: the waiter stares first, then walks.
        Run(0.5f);
        Assert.False(animator.GetBool("Walk"));
        RunUntil(() => animator.GetBool("Walk"), 5, "walking");
        RunUntil(() =>
        {
            nearest = Mathf.Min(nearest, Vector3.Distance(toad.position, corner));
            return !animator.GetBool("Walk");
        }, 40, "a stare");
        Assert.True(nearest < 0.5f, "the waiter did not reach its path's next point");
        Vector3 at = toad.position;
        Run(1);
        Assert.False(animator.GetBool("Walk"));
        Assert.Equal(at, toad.position);
    }
}
