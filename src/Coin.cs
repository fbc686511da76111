/*
 * Moves one coin sprite between its resting spot (position) and a counter spot (coinPosition) as a
 * small state machine. UpdateState sets the state and the start point, target and start time, and
 * composite states chain into simpler ones by calling UpdateState again. Update then interpolates
 * the flight each frame. When a flight ends, MoveToTargetThenHideAndCountUp hides the coin and
 * credits it through GameManager, while MoveToTarget just stops.
 */
using UnityEngine;

public class Coin : MonoBehaviour
{
    public Vector3 startPos;
    public Vector3 targetPos;
    public Vector3 position;
    public Vector3 coinPosition;
    public AudioClip coinClip;

    public float moveToTargetStartTime = 0;
    public float moveToTargetLength;

    /// <summary>
    /// Decides whether the finishing flight plays coinClip. Any outside UpdateState call sets it,
    /// and the inner chained calls keep it because they pass fromOutside false.
    /// </summary>
    private bool sfx = false;

    public CoinState state;

    public bool useFast = true;

    // Start is called before the first frame update
    void Start()
    {

    }

    public void UpdateState(CoinState state, bool fromOutside = true)
    {
        gameObject.SetActive(true);
        this.state = state;

        if (fromOutside)
        {
            sfx = true;
        }
        
        switch (state)
        {
            case CoinState.MoveToTarget:
                startPos = transform.position;
                moveToTargetStartTime = Time.time;
                break;
            case CoinState.MoveToTargetThenHideAndCountUp:
                startPos = transform.position;
                moveToTargetStartTime = Time.time;
                break;
            case CoinState.MoveFromDefaultPosToCoinThenHideAndCountUp:
                transform.position = position;
                targetPos = coinPosition;
                UpdateState(CoinState.MoveToTargetThenHideAndCountUp, false);
                break;
            // Traced from outside: sfx becomes true and is cleared here. The chain then places the
            // coin at position, targets coinPosition and ends in MoveToTargetThenHideAndCountUp,
            // with sfx still false.
            case CoinState.MoveFromDefaultPosToCoinThenHideAndCountUpWithoutSFX:
                sfx = false;
                UpdateState(CoinState.MoveFromDefaultPosToCoinThenHideAndCountUp, false);
                break;
            case CoinState.MoveFromCointPosToDefaultPos:
                transform.position = coinPosition;
                targetPos = position;
                GameManager.soundsToPlay.Add(coinClip);
                GameManager.SubtractCoin();
                UpdateState(CoinState.MoveToTarget);
                break;
            case CoinState.BeAtNormalPosition:
                transform.position = position;
                break;
            case CoinState.Hidden:
                gameObject.SetActive(false);
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (state == CoinState.MoveToTarget || state == CoinState.MoveToTargetThenHideAndCountUp)
        {
            // Elapsed fraction of the flight: with moveToTargetLength 0.5, a quarter second in
            // gives 0.5, halfway. Lerp clamps values past 1, so a late frame lands exactly on
            // target.
            float percent = (Time.time - moveToTargetStartTime) / moveToTargetLength;

            transform.position = Vector3.Lerp(startPos, targetPos, percent);

            if (percent >= 1)
            {
                if (state == CoinState.MoveToTargetThenHideAndCountUp)
                {
                    // Hiding deactivates the object, which stops further Update calls, so each
                    // coin is credited once.
                    UpdateState(CoinState.Hidden, false);
                    if (sfx)
                    {
                        GameManager.soundsToPlay.Add(coinClip);
                    }
                    GameManager.AddCoinToWinner();
                } else
                {
                    UpdateState(CoinState.None);
                }
            }
        }
    }

    public void SetScale(Vector3 scale)
    {
        this.transform.localScale = scale;
    }
}
