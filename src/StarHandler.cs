/*
 * Tracks earned stars as up to five small stars plus a numbered big star that holds the banked
 * total, and turns that total into an automatic bet. Small stars report the end of their blink
 * through BlinkDone. After the fifth, BlinkDone banks them and starts a collapse that Update
 * animates and CollapseDone finishes. The bet code reads and changes coins and text on
 * GameManager.instance directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class StarHandler : MonoBehaviour
{
    public List<Star> smallStars;
    public NumberHandler bigStar;

    public int starCount = 0;
    /// <summary>
    /// This is one plus one step for each five banked stars, capped at 5. For example, starCount 12
    /// gives 12 / 5 + 1 = 3, and a starCount of 20 or more gives 5.
    /// </summary>
    public int betAmount
    {
        get
        {
            int result = starCount / 5 + 1;

            return result < 5 ? result : 5;
        }
    }

    public AudioClip starGetSound;
    public AudioClip starCollapseSound;

    /// <summary>
    /// Counts the small stars now shown, from 0 to 5. It is also the index of the next small star
    /// that AddStar lights.
    /// </summary>
    private int smallStarCount = 0;
    private float collapseLength = 0.7f;
    private float collapseStartTime;

    public StarHandlerState currentState = StarHandlerState.None;

    public VerticalLayoutGroup smallStarLayoutGroup;

    private void Awake()
    {
        foreach (Star star in smallStars)
        {
            star.OnBlinkDone.AddListener(BlinkDone);
        }
    }

    /// <summary>
    /// Shows the new banked total on the big star and moves the row back to its rest position
    /// before hiding the small stars.
    /// </summary>
    private void CollapseDone()
    {
        bigStar.SetInstant(starCount);
        bigStar.gameObject.SetActive(true);
        smallStarLayoutGroup.transform.localPosition = new Vector3(smallStarLayoutGroup.transform.localPosition.x, 0f, smallStarLayoutGroup.transform.localPosition.z);
        smallStarLayoutGroup.spacing = 0f;
        foreach (Star smallStar in smallStars)
        {
            smallStar.UpdateState(StarState.Hidden);
        }
    }

    public void Reset()
    {
        starCount = 0;
        smallStarCount = 0;
        foreach (Star smallStar in smallStars)
        {
            smallStar.UpdateState(StarState.Hidden);
        }
        bigStar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs at the end of every small star's blink, but banks only once five are shown. Those five
    /// move into starCount and the small count starts again at zero.
    /// </summary>
    private void BlinkDone()
    {
        if (smallStarCount >= 5)
        {
            starCount += smallStarCount;
            smallStarCount = 0;
            GameManager.soundsToPlay.Add(starCollapseSound);
            UpdateState(StarHandlerState.CollapseToMinus32);
        }
    }

    public void UpdateState(StarHandlerState state)
    {
        // The state is replaced before the switch, and Update animates only CollapseToMinus32 and
        // UpdateBetMultiplier, so entering any other state stops a running collapse or bet
        // count-up.
        currentState = state;
        switch (state)
        {
            case StarHandlerState.AddStar:
                // smallStarCount must be below the number of small stars here, or the index is out
                // of range.
                smallStars[smallStarCount].UpdateState(StarState.BlinkThreeTimesThenVisible);
                smallStarCount++;
                GameManager.soundsToPlay.Add(starGetSound);
                break;
            case StarHandlerState.CollapseToMinus32:
                collapseStartTime = Time.time;
                break;
            case StarHandlerState.RemoveStar:
                if (smallStarCount > 0 || starCount > 0)
                {
                    smallStarCount--;
                    // Removing from an empty row breaks one banked group of five: four small stars
                    // reappear and starCount drops by 5. For example, starCount 10 with no small
                    // stars becomes 5 with four shown, and at 0 the big star is hidden.
                    if (smallStarCount < 0)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            smallStars[i].UpdateState(StarState.Visible);
                        }

                        starCount -= 5;

                        smallStarCount = 4;

                        if (starCount <= 0)
                        {
                            starCount = 0;
                            bigStar.gameObject.SetActive(false);
                        }

                        bigStar.SetInstant(starCount);
                    }
                    else
                    {
                        smallStars[smallStarCount].UpdateState(StarState.Hidden);
                    }
                }
                break;

            case StarHandlerState.UpdateBetMultiplier:
                // Starts from zero and adds the first coin at once. Update then adds one every 0.4
                // s until betMultiplier reaches betAmount.
                GameManager.instance.currentLobby.betMultiplier = 0;
                AddOneCoin();
                lastBetAddTime = Time.time;
                break;

            default:
                break;
        }
    }

    private float lastBetAddTime = -10f;
    private float timeBetweenBetAdds = 0.4f;

    private void AddOneCoin()
    {
        GameManager.instance.currentLobby.betMultiplier += 1;
        GameManager.instance.betMultiplierText.text = "Bet: " + GameManager.instance.currentLobby.betMultiplier.ToString();
        // Each bet step costs one coin. If coins fall below zero, the game ends instead of the
        // coin display updating.
        GameManager.instance.myCoins -= 1;
        GameManager.instance.giveBackBetOnQuit = true;

        if (GameManager.instance.myCoins < 0)
        {
            GameManager.instance.GameOver(); // no coins to bet, game over
        }
        else
        {
            GameManager.instance.playerCoins.Set(GameManager.instance.myCoins);
            GameManager.instance.audioSource.PlayOneShot(GameManager.instance.autoBetClip);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(currentState == StarHandlerState.CollapseToMinus32)
        {
            // Lerp clamps t, so over 0.7 s the row's y position and its spacing both move from 0
            // to -32 and then stay there.
            float t = (Time.time - collapseStartTime) / collapseLength;
            smallStarLayoutGroup.transform.localPosition = new Vector3(smallStarLayoutGroup.transform.localPosition.x, Mathf.Lerp(0f, -32f, t), smallStarLayoutGroup.transform.localPosition.z);
            smallStarLayoutGroup.spacing = Mathf.Lerp(0f, -32f, t);

            if (t >= 1f)
            {
                CollapseDone();
                UpdateState(StarHandlerState.None);
            }
        }

        if(currentState == StarHandlerState.UpdateBetMultiplier && GameManager.instance.currentLobby.betMultiplier < this.betAmount && Time.time - lastBetAddTime >= timeBetweenBetAdds)
        {
            AddOneCoin();
            lastBetAddTime = Time.time;
        }
    }
}
