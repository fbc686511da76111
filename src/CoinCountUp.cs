/*
 * Animates coins flying to or from a target coin sprite to count an amount up or down. Setting
 * CountUp splits the sign off countTo and builds a coin pool. Update then releases one coin, or in
 * multiplayer one per source, each time the move interval passes. In single player the amount is
 * worked off in batches of up to twenty, and a new batch starts once every coin of the last one
 * has settled. Multiplayer makes one coin per unit and ends when all have been sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CoinCountUp : MonoBehaviour
{
    public GameObject coinPrefab;

    public List<Coin> coins;
    
    public float longTimeBetweenCoinMoves = 0.1f;
    public float shortTimeBetweenCoinMoves = 0.3f;

    public int countTo = 100;

    public List<CoinSprite> sourceCoins = new List<CoinSprite>();
    public List<NumberHandler> coinUIs = new List<NumberHandler>();
    public CoinSprite coinSpriteToUse;

    /// <summary>
    /// With +1, coins fly to the target and count up; with -1, they fly back from it and subtract.
    /// Only the single-player branch reads it.
    /// </summary>
    private int sign = 1;

    [SerializeField]
    public CoinCountUpState state = CoinCountUpState.None;

    private float lastCoinMoveTime = 0;
    public int lastCoin = 0;

    private int coinPositionIndexTouse = 0;

    public bool multiplayer = false;
    public int thisCount = 0;
    private bool useFastThisCount = false;

    // Start is called before the first frame update
    public void Start()
    {

    }

    public void UpdateState(CoinCountUpState state)
    {
        this.state = state;

        switch (state)
        {
            case CoinCountUpState.CountUp:
                // Example: countTo -7 gives sign -1 and countTo 7.
                this.sign = countTo < 0 ? -1 : 1;
                this.countTo = Mathf.Abs(countTo);
                ResetCoinsToDefaultPos(true);
                break;
            case CoinCountUpState.HideAll:
                for (int i = 0; i < coins.Count; i ++)
                {
                    coins[i].UpdateState(CoinState.Hidden);
                }
                UpdateState(CoinCountUpState.Done);
                break;
        }
    }

    public void ResetCoinsToDefaultPos(bool isFirst)
    {
        lastCoin = 0;

        if (isFirst)
        {
            // Old children and the list are wiped, so the pool is rebuilt from scratch for each
            // new count.
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }

            coins.Clear();

            if (multiplayer)
            {
                for (int i = 0; i < countTo; i++)
                {
                    GameObject obj = Instantiate(coinPrefab, transform);
                    // One coin per unit, cycling through the source positions: with 3 sources,
                    // coin 4 starts at source 1. Each coin starts hidden.
                    obj.transform.position = sourceCoins[i % sourceCoins.Count].transform.position;
                    coins.Add(obj.GetComponent<Coin>());
                    coins[i].position = obj.transform.position;
                    coins[i].UpdateState(CoinState.Hidden);
                    coins[i].coinPosition = coinSpriteToUse.transform.position;
                }
            }
            else
            {
                for (int i = 0; i < 20; i++)
                {
                    GameObject obj = Instantiate(coinPrefab, transform);
                    // Lays coins out in five columns by four rows, 30 apart. Coin 7 sits at column
                    // 2, row 1, local (-15, 15).
                    obj.transform.localPosition = new Vector3(-75 + (i % 5) * 30, 45 + (i / 5) * -30, 0);
                    coins.Add(obj.GetComponent<Coin>());
                    coins[i].position = obj.transform.position;
                    if (coinSpriteToUse != null)
                    {
                        coins[i].coinPosition = coinSpriteToUse.transform.position;
                    }
                }
            }
        }

        if (multiplayer)
        {
            useFastThisCount = true;
            return;
        }

        if (countTo <= 0)
        {
            UpdateState(CoinCountUpState.Done);
            return;
        }

        // Batch trace: countTo 45 runs batches of 20, 20 and 5, then the next reset finds 0 and
        // sets Done. useFastThisCount is true while more remains after a batch, so only the last
        // batch uses the other interval.
        thisCount = 20;

        if (countTo - thisCount < 0)
        {
            thisCount = countTo;
        }

        countTo -= thisCount;


        useFastThisCount = countTo > 0 || multiplayer;

        Debug.Log("Is first: " + isFirst + ": This count up: " + thisCount + ", remaining: " + countTo);

        for (int i = 0; i < coins.Count; i++)
        {
            coins[i].useFast = useFastThisCount;
            coins[i].UpdateState(CoinState.BeAtNormalPosition);
            // Every coin is placed and reactivated first, then those past the batch are hidden.
            // With thisCount 5, only coins 0 to 4 show.
            if (i >= thisCount)
            {
                coins[i].UpdateState(CoinState.Hidden);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (state == CoinCountUpState.CountUp)
        {
            // Fast counts wait shortTimeBetweenCoinMoves and others wait longTimeBetweenCoinMoves.
            // lastCoinMoveTime is reset after every tick, including ticks that only wait.
            if (Time.time - lastCoinMoveTime > (useFastThisCount ? shortTimeBetweenCoinMoves : longTimeBetweenCoinMoves))
            {
                if (multiplayer)
                {
                    if (lastCoin >= countTo)
                    {
                        UpdateState(CoinCountUpState.Done);
                        return;
                    }

                    bool first = true;
                    // Each tick takes one coin from every source whose shown value is still above
                    // zero. Every coin flies and counts; only the first of the tick sounds.
                    for (int i = 0; i < sourceCoins.Count; i++)
                    {
                        // coinUIs is indexed alongside sourceCoins, so it needs at least as many
                        // entries.
                        if (coinUIs[i].value > 0)
                        {
                            try
                            {
                                coinUIs[i].SetInstant(Mathf.Max(0, coinUIs[i].value - 1));
                                coins[lastCoin].UpdateState(first ? CoinState.MoveFromDefaultPosToCoinThenHideAndCountUp : CoinState.MoveFromDefaultPosToCoinThenHideAndCountUpWithoutSFX);
                                first = false;
                            }
                            catch (Exception e)
                            {
                                Debug.Log("Error: " + e.Message);
                            }

                            // The index moves on even when the move threw, so a failing coin is
                            // skipped rather than retried.
                            lastCoin++;
                        }
                    }
                }
                else if (lastCoin < thisCount)
                {
                    coins[lastCoin].UpdateState(sign == -1 ? CoinState.MoveFromCointPosToDefaultPos : CoinState.MoveFromDefaultPosToCoinThenHideAndCountUp);
                    lastCoin++;
                } else
                {
                    // A coin counts as settled once it is Hidden or None, the end states of both
                    // kinds of flight.
                    bool found = false;
                    foreach (Coin coin in coins)
                    {
                        if (coin.state != CoinState.Hidden && coin.state != CoinState.None)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found == false)
                    {
                        ResetCoinsToDefaultPos(false);
                    }
                    
                }

                lastCoinMoveTime = Time.time;
            }
        }
    }

    public void SetTargetCoins(CoinSprite toUse)
    {
        // A null sprite leaves the current target and scale unchanged.
        if (toUse == null) return;

        coinSpriteToUse = toUse;

        for (int i = 0; i < coins.Count; i ++)
        {
            coins[i].coinPosition = coinSpriteToUse.transform.position;
            coins[i].SetScale(coinSpriteToUse.scale);
        }
    }
}
