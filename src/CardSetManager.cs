/*
 * Runs one hand of cards through a state machine. UpdateState sets a state and performs its entry
 * actions once, and Update polls the cards' own states each frame, moving to the next state when
 * their animations report completion. The usual path is NewRound, Deal, which becomes
 * MoveAllCardsFromTop, Select, DrawSelectedCardsNew, MoveOutOfViewCardsFromTop,
 * OrderCardsAndCalculareScore, ShowCards and Done. Sounds are queued in GameManager.soundsToPlay,
 * only for the non-opponent hand except for the select clicks. The shared GameManager.currentDeals
 * counter is only changed through SetDealing.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Events;

public class CardSetManager : MonoBehaviour
{
    public bool isOpponent;
    public List<Cards> cards = new List<Cards>();
    public Player player;

    public float timeBetweenFlips = 0.3f;
    public float timeBetweenMoves = 0.2f;
    public float timeBetweenFlashes = 0.125f;

    public CardSetManagerState state;

    public UnityEvent onCardSelectedChanged = new UnityEvent();
    public UnityEvent onHideDrawHoldButtonRequested = new UnityEvent();
    public UnityEvent onShowDrawHoldButtonRequested = new UnityEvent();
    public UnityEvent onDrawHoldFinished = new UnityEvent();

    public AudioClip upClip;
    public AudioClip downClip;
    public AudioClip sortClip;
    public AudioClip revealClip;
    public AudioClip flipMultipleLowClip;
    public AudioClip flipMultipleHighClip;
    public AudioClip flipClip;

    public Score score;
    /// <summary>
    /// Holds the card types of the scoring groups, with the higher-ranked group first. For a full
    /// house it holds the three's type and then the pair's type.
    /// </summary>
    public List<CardType> highestCard = new List<CardType>();
    /// <summary>
    /// Holds the card slot lists of each scoring group, in the same order as highestCard.
    /// FlashHighestCards reads it, and it stays empty when there is no score.
    /// </summary>
    public List<List<int>> highestCards = new List<List<int>>();
    /// <summary>
    /// Chooses which entry of highestCards blinks. An index past the end makes the flash state do
    /// nothing.
    /// </summary>
    public int highestCardsIndex = 0;
    /// <summary>
    /// Cursor over the cards for the staggered move states. Each of those states resets it to 0
    /// when it is entered.
    /// </summary>
    private int lastFlippedCard = 0;
    /// <summary>
    /// Time of the last staggered move, compared against timeBetweenFlips or timeBetweenMoves.
    /// </summary>
    private float lastFlipTime;

    private float lastFlashTime;

    /// <summary>
    /// Number of cards sent away by the last DrawSelectedCardsNew. It decides whether the redraw
    /// counts as dealing.
    /// </summary>
    private int cardsToDraw = 0;

    /// <summary>
    /// True while this hand holds one increment of GameManager.currentDeals. SetDealing keeps the
    /// two in step.
    /// </summary>
    private bool dealing = false;

    public int selectedCards
    {
        get
        {
            // Recounted by a full scan on every read.
            return cards.Where(x => x.state == CardState.Selected).Count();
        }
    }

    public void Start()
    {
        for(int i = 0; i < cards.Count; i++)
        {
            // Binds each card to its slot, to this hand and to the player, and starts it hidden
            // and out of view.
            cards[i].index = i;
            cards[i].isOpponent = isOpponent;
            cards[i].player = player;
            cards[i].show = false;
            cards[i].UpdateState(CardState.OutOfView);
            // Clearing the listeners first means that a second call to Start does not add a second
            // CardClicked handler to the same card.
            cards[i].OnClick.RemoveAllListeners();
            cards[i].OnClick.AddListener(CardClicked);
        }
    }

    public void CardClicked(int index)
    {
        // Clicks only count in Select and only on the non-opponent hand. Any card state other than
        // NotSelected is switched to NotSelected.
        if(state == CardSetManagerState.Select && !isOpponent)
        {
            if(cards[index].state == CardState.NotSelected)
            {
                cards[index].UpdateState(CardState.Selected);
                GameManager.soundsToPlay.Add(upClip);
            }
            else
            {
                cards[index].UpdateState(CardState.NotSelected);
                GameManager.soundsToPlay.Add(downClip);
            }       

            onCardSelectedChanged.Invoke();
        }
    }

    /// <summary>
    /// Sets the state and performs its entry actions. Deal calls back in with MoveAllCardsFromTop,
    /// so state ends as MoveAllCardsFromTop and never stays Deal.
    /// </summary>
    public void UpdateState(CardSetManagerState state)
    {
        this.state = state;
        switch (this.state)
        {
            case CardSetManagerState.MoveAllCardsFromTop:
                lastFlippedCard = 0;
                // Claims a slot in the shared deal counter, which Update releases once the last
                // card has moved in.
                SetDealing(true);
                break;
            case CardSetManagerState.MoveCardsLeft:
                lastFlippedCard = 0;
                break;
            case CardSetManagerState.MoveOutOfViewCardsFromTop:
                lastFlippedCard = 0;
                // Counts as dealing only if cards were actually drawn. With 0 drawn, nothing comes
                // in, and Update does not wait for the dealing animation.
                SetDealing(cardsToDraw > 0);
                break;
            case CardSetManagerState.DrawSelectedCardsNew:
                cardsToDraw = 0;
                foreach (Cards card in cards)
                {
                    if (card.state == CardState.Selected)
                    {
                        // Each selected card flips and leaves upward, and cardsToDraw counts how
                        // many will need replacing.
                        card.UpdateState(CardState.FlipThenMoveToTop);
                        cardsToDraw++;
                    }
                }

                if (!isOpponent)
                {
                    // One card plays the single flip clip and several play the multi-flip clip.
                    // When none are drawn no sound plays.
                    if (cardsToDraw == 1)
                    {
                        GameManager.soundsToPlay.Add(flipClip);
                    }
                    else if (cardsToDraw > 1)
                    {
                        GameManager.soundsToPlay.Add(flipMultipleLowClip);
                    }
                }

                onHideDrawHoldButtonRequested.Invoke();
                break;

            case CardSetManagerState.NewRound:

                for (int i = 0; i < cards.Count; i++)
                {
                    // Each slot gets a fresh random type and its slot-order index, and its sorted
                    // flag is cleared so the next scoring starts clean.
                    cards[i].SetCardType(GetRandomCardType());
                    cards[i].sorted = false;
                    cards[i].index = i;
                    cards[i].UpdateState(CardState.Reset);
                    cards[i].UpdateState(CardState.OutOfView);
                }

                // The score is cleared here, while highestCard and highestCards keep their old
                // values until the next scoring.
                score = Score.None;

                break;

            case CardSetManagerState.Deal:
                UpdateState(CardSetManagerState.MoveAllCardsFromTop);
                break;

            case CardSetManagerState.Select:
                // Fired on entry so that listeners see the current selection count before the
                // first click.
                onCardSelectedChanged.Invoke();
                onShowDrawHoldButtonRequested.Invoke();
                break;

            case CardSetManagerState.OrderCardsAndCalculareScore:
                OrderCardsAndCalculateScore();

                // The cards move to the positions given by the index values that were just
                // assigned.
                foreach (Cards card in cards)
                    card.UpdateState(CardState.MoveToNewPosition);

                if (!isOpponent)
                {
                    GameManager.soundsToPlay.Add(sortClip);
                }
                break;

            case CardSetManagerState.ShowCards:
                foreach (Cards card in cards)
                {
                    // The opponent's cards are revealed by flipping them, while the player's cards
                    // are already face up and are only marked done.
                    if (isOpponent)
                    {
                        card.show = true;
                        card.UpdateState(CardState.FlipThenDone);
                    }
                    else
                    {
                        card.UpdateState(CardState.Done);
                    }
                }

                if (!isOpponent)
                {
                    GameManager.soundsToPlay.Add(revealClip);
                }
                break;
        }
    }

    /// <summary>
    /// Groups the card slots by type, sizes the groups to choose a score, and rewrites each card's
    /// index so that scoring groups come first and the remaining cards follow in type order.
    /// </summary>
    public void OrderCardsAndCalculateScore()
    {
        Dictionary<CardType, List<int>> typeIndexes = new Dictionary<CardType, List<int>>();

        // Only type values 0 to 5 are counted, which matches the range returned by
        // GetRandomCardType.
        for (int i = 0; i < 6; i++) //fill dict
        {
            CardType type = (CardType)i;
            typeIndexes.Add(type, new List<int>());
            for (int j = 0; j < cards.Count; j++)
            {
                if (cards[j].GetCardType() == type)
                {
                    typeIndexes[type].Add(j);
                }
            }
        }

        highestCards = new List<List<int>>();

        List<List<int>> pairs = new List<List<int>>(); // cards sets that are of length two
        List<List<int>> threes = new List<List<int>>(); // cards sets that are of length three
        List<List<int>> fours = new List<List<int>>(); // cards sets that are of length four
        List<List<int>> fives = new List<List<int>>(); // cards sets that are of length five

        // Groups of size 0 or 1 are left out. Every list is a copy, so sorting it later does not
        // touch typeIndexes.
        foreach (KeyValuePair<CardType, List<int>> pair in typeIndexes)
        {
            if (pair.Value.Count == 2)
            {
                pairs.Add(new List<int>(pair.Value));
            }

            if (pair.Value.Count == 3)
            {
                threes.Add(new List<int>(pair.Value));
            }

            if (pair.Value.Count == 4)
            {
                fours.Add(new List<int>(pair.Value));
            }

            if (pair.Value.Count == 5)
            {
                fives.Add(new List<int>(pair.Value));
            }
        }

        // This local score shadows the field and is copied to it only after every check has run.
        Score score = Score.None;
        int index = 0;

        // With two pairs, the pair whose type is greater becomes the medium pair and is placed
        // after the low pair. For example, a type-4 pair in slots 1 and 2, a type-1 pair in slots
        // 0 and 3 and a lone card give the type-1 cards indexes 0 and 1, the type-4 cards indexes
        // 2 and 3, and the lone card index 4.
        if (pairs.Count == 2)
        {
            score = Score.TwoPair;

            List<int> mediumIndexes = new List<int>(pairs[1]);
            List<int> lowIndexes = new List<int>(pairs[0]);

            if(cards[pairs[0][0]].GetCardType() > cards[pairs[1][0]].GetCardType())
            {
                mediumIndexes = new List<int>(pairs[0]);
                lowIndexes = new List<int>(pairs[1]);
            }

            highestCard = new List<CardType>() { cards[mediumIndexes[0]].GetCardType(), cards[lowIndexes[0]].GetCardType() };

            mediumIndexes.Sort();
            lowIndexes.Sort();

            highestCards = new List<List<int>>()
            {
                mediumIndexes,
                lowIndexes,
            };

            for (int i = 0; i < lowIndexes.Count; i++)
            {
                cards[lowIndexes[i]].index = index;
                cards[lowIndexes[i]].sorted = true;
                index++;
            }

            for (int i = 0; i < mediumIndexes.Count; i++)
            {
                cards[mediumIndexes[i]].index = index;
                cards[mediumIndexes[i]].sorted = true;
                index++;
            }
        }

        // A three plus one pair is a full house, with the three placed first. The else branch
        // handles a single pair. With two pairs neither branch runs, because that case was already
        // handled above.
        if (threes.Count == 1 && pairs.Count == 1)
        {
            score = Score.FullHouse;

            threes[0].Sort();
            pairs[0].Sort();

            highestCard = new List<CardType>() { cards[threes[0][0]].GetCardType(), cards[pairs[0][0]].GetCardType() };

            highestCards = new List<List<int>>()
            {
                threes[0],
                pairs[0],
            };

            for (int i = 0; i < threes[0].Count; i++)
            {
                cards[threes[0][i]].index = index;
                cards[threes[0][i]].sorted = true;
                index++;
            }

            for (int i = 0; i < pairs[0].Count; i++)
            {
                cards[pairs[0][i]].index = index;
                cards[pairs[0][i]].sorted = true;
                index++;
            }
        }
        else if (pairs.Count == 1)
        {
            score = Score.Pair;
            pairs[0].Sort();

            highestCard = new List<CardType>() { cards[pairs[0][0]].GetCardType()};
            highestCards = new List<List<int>>()
            {
                pairs[0],
            };

            for (int i = 0; i < pairs[0].Count; i++)
            {
                cards[pairs[0][i]].index = index;
                cards[pairs[0][i]].sorted = true;
                index++;
            }
        }

        // Needing zero pairs keeps this from overwriting a full house.
        if (threes.Count == 1 && pairs.Count == 0)
        {
            score = Score.ThreeOfAKind;
            threes[0].Sort();

            highestCard = new List<CardType>() { cards[threes[0][0]].GetCardType() };
            highestCards = new List<List<int>>()
            {
                threes[0],
            };

            for (int i = 0; i < threes[0].Count; i++)
            {
                cards[threes[0][i]].index = index;
                cards[threes[0][i]].sorted = true;
                index++;
            }
        }

        if (fours.Count == 1)
        {
            score = Score.FourOfAKind;
            fours[0].Sort();

            highestCard = new List<CardType>() { cards[fours[0][0]].GetCardType() };
            highestCards = new List<List<int>>()
            {
                fours[0],
            };

            for (int i = 0; i < fours[0].Count; i++)
            {
                cards[fours[0][i]].index = index;
                cards[fours[0][i]].sorted = true;
                index++;
            }
        }

        // Five of a kind sets no index or sorted flag, so all five cards pass through the loop
        // below. OrderBy is stable, so with equal types they keep their slot order.
        if (fives.Count == 1)
        {
            score = Score.FiveOfAKind;

            highestCards = new List<List<int>>()
            {
                fives[0],
            };

            highestCard = new List<CardType>() { cards[fives[0][0]].GetCardType() };
        }

        this.score = score;

        //sort the rest
        foreach (int unsortedIndex in cards.Where(x => x.sorted == false).OrderBy(x => x.GetCardType()).ToList().ConvertAll(x => cards.IndexOf(x)))
        {
            // The cards not marked sorted take the following positions in ascending type, and
            // IndexOf maps each one back to its slot. For example, a pair in slots 1 and 3 takes
            // indexes 0 and 1, and the other three cards get 2, 3 and 4 by type.
            cards[unsortedIndex].index = index;
            index++;
        }

        Debug.Log("Score for " + (isOpponent ? "Opponent" : "Player") + " is " + score);
    }

    /// <summary>
    /// Applies a complete selection by slot number and is ignored outside Select. Only cards whose
    /// state changes are updated and play a sound. Numbers outside the card range are ignored. It
    /// does not raise onCardSelectedChanged.
    /// </summary>
    public void SetSelectedCards(List<int> selectedCards, bool playAudio = true)
    {
        if (state != CardSetManagerState.Select)
            return;

        for (int i = 0; i < cards.Count; i++)
        {
            if (selectedCards.Contains(i) && cards[i].state != CardState.Selected)
            {
                cards[i].UpdateState(CardState.Selected);
                if (playAudio)
                {
                    GameManager.soundsToPlay.Add(upClip);
                }
            }
            else if (!selectedCards.Contains(i) && cards[i].state != CardState.NotSelected)
            {
                cards[i].UpdateState(CardState.NotSelected);
                if (playAudio)
                {
                    GameManager.soundsToPlay.Add(downClip);
                }
            }
        }
    }

    public void SetDealing(bool dealing)
    {
        // Repeating the current value does nothing, so each increment is matched by exactly one
        // decrement.
        if (dealing == this.dealing)
            return;

        this.dealing = dealing;

        if(dealing)
        {
            GameManager.currentDeals++;
            GameManager.UpdateLuigiDeal();
        }
        else
        {
            GameManager.currentDeals--;
            GameManager.UpdateLuigiDeal();
        }
    }

    private void Update()
    {
        if (state == CardSetManagerState.MoveCardsLeft)
        {
            // Every timeBetweenMoves seconds the next card is sent left. Completion is only
            // checked inside this time gate, and it needs every card to report OutOfView before
            // the state becomes None.
            if (Time.time - lastFlipTime > timeBetweenMoves)
            {
                if (lastFlippedCard < cards.Count)
                {
                    cards[lastFlippedCard].UpdateState(CardState.MoveLeft);
                    lastFlippedCard++;
                    lastFlipTime = Time.time;
                }

                if (lastFlippedCard >= cards.Count)
                {
                    if(cards.All(x => x.state == CardState.OutOfView))
                    {
                        UpdateState(CardSetManagerState.None);
                    }
                }
            }
        }

        if (state == CardSetManagerState.MoveAllCardsFromTop)
        {
            // Waits for the shared dealing animation, then brings in one card every
            // timeBetweenFlips seconds. After the last card it enters Select and then gives back
            // its deal slot.
            if (GameManager.IsDealingAnimationReady())
            {
                if (Time.time - lastFlipTime > timeBetweenFlips)
                {
                    cards[lastFlippedCard].UpdateState(CardState.MoveFromTop);
                    lastFlippedCard++;
                    lastFlipTime = Time.time;

                    if (lastFlippedCard >= cards.Count)
                    {
                        UpdateState(CardSetManagerState.Select);
                        SetDealing(false);
                    }
                }
            }
        }

        if (state == CardSetManagerState.MoveOutOfViewCardsFromTop)
        {
            // When the redraw is not counted as dealing, cards come in without waiting for the
            // dealing animation. Each tick skips the cards that are still in place and brings in
            // the next out-of-view one.
            if (Time.time - lastFlipTime > timeBetweenFlips)
            {
                //skip until we find a card that is out of view
                if (GameManager.IsDealingAnimationReady() || !dealing)
                {
                    while (lastFlippedCard < cards.Count && cards[lastFlippedCard].state != CardState.OutOfView)
                    {
                        lastFlippedCard++;
                    }

                    if (lastFlippedCard < cards.Count && cards[lastFlippedCard].state == CardState.OutOfView)
                    {
                        cards[lastFlippedCard].UpdateState(CardState.MoveFromTop);
                    }

                    // Advances even when no card was found, which only moves a cursor that is
                    // already past the end.
                    lastFlippedCard++;
                    lastFlipTime = Time.time;
                }
            }

            // Skipping cards that are in place outside the timer lets the end be detected without
            // waiting for another tick.
            while (lastFlippedCard < cards.Count && cards[lastFlippedCard].state != CardState.OutOfView)
            {
                lastFlippedCard++;
            }

            if (lastFlippedCard >= cards.Count)
            {
                SetDealing(false);
            }

            if (lastFlippedCard >= cards.Count)
            {
                // The hand is finished once every card has settled as Done or NotSelected. It then
                // waits for the opponent and raises onDrawHoldFinished.
                if (cards.Where(x => x.state == CardState.Done || x.state == CardState.NotSelected).Count() == cards.Count)
                {
                    UpdateState(CardSetManagerState.WaitingForOpponentDrawHold);
                    onDrawHoldFinished.Invoke();
                }
            }
        }

        if (state == CardSetManagerState.DrawSelectedCardsNew)
        {
            // Waits until no card is still leaving. Only then do the out-of-view cards get new
            // random types, so a card's type never changes while it is visible.
            if (cards.Where(x => x.state == CardState.MoveToTop || x.state == CardState.FlipThenMoveToTop || x.state == CardState.WaitBeforeMoveToTop).Count() == 0)
            {
                for (int i = 0; i < cards.Count; i++)
                {
                    if (cards[i].state == CardState.OutOfView)
                    {
                        cards[i].SetCardType(GetRandomCardType());
                    }
                }
                UpdateState(CardSetManagerState.MoveOutOfViewCardsFromTop);
            }
        }

        if (state == CardSetManagerState.OrderCardsAndCalculareScore)
        {
            // Every card must report None after its move before the reveal starts.
            if (cards.Where(x => x.state == CardState.None).Count() == cards.Count)
            {
                UpdateState(CardSetManagerState.ShowCards);   
            }
        }

        if (state == CardSetManagerState.ShowCards)
        {
            if (cards.Where(x => x.state == CardState.Done).Count() == cards.Count)
            {
                UpdateState(CardSetManagerState.Done);
            }
        }

        if (state == CardSetManagerState.FlashHighestCards)
        {
            // Every timeBetweenFlashes seconds, each card in the chosen group toggles its whole
            // GameObject. lastFlashTime only advances when some card toggled.
            if(highestCards.Count > 0)
            {
                if (Time.time - lastFlashTime >= timeBetweenFlashes)
                {
                    for (int i = 0; i < cards.Count; i++)
                    {
                        if (highestCardsIndex < highestCards.Count && highestCards[highestCardsIndex].Contains(i))
                        {
                            cards[i].gameObject.SetActive(!cards[i].gameObject.activeInHierarchy);
                            lastFlashTime = Time.time;
                        }
                    }
                }
            }
        }
    }

    public CardType GetRandomCardType()
    {
        // The integer overload of Random.Range excludes its maximum, so the result is 0 to 5.
        return (CardType)Random.Range(0, 6);
    }

    /// <summary>
    /// Passes the same spacing to each card, and each card uses it when it positions itself.
    /// </summary>
    public void SetCardSeperation(float seperation)
    {
        foreach(Cards card in cards)
        {
            card.spaceBetweenCards = seperation;
        }
    }
}
