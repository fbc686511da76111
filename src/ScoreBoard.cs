using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The payout table. Flash blinks the row of a winning hand until Reset.
/// </summary>
public class ScoreBoard : MonoBehaviour
{
    /// <summary>
    /// One row per hand, top to bottom in the order of Order.
    /// </summary>
    public List<GameObject> rows = new List<GameObject>();
    public float timeBetweenFlashes = 0.2f;

    private static readonly Score[] Order = { Score.FiveOfAKind, Score.FourOfAKind, Score.FullHouse, Score.ThreeOfAKind, Score.TwoPair, Score.Pair };
    private int flashIndex = -1;
    private float lastFlashTime;

    public void Reset()
    {
        flashIndex = -1;
        rows.ForEach(x => x.SetActive(true));
    }

    /// <summary>
    /// Score.None has no row, so nothing blinks.
    /// </summary>
    public void Flash(Score score)
    {
        Reset();
        flashIndex = Array.IndexOf(Order, score);
    }

    private void Update()
    {
        if (flashIndex >= 0 && Time.time - lastFlashTime >= timeBetweenFlashes)
        {
            rows[flashIndex].SetActive(!rows[flashIndex].activeSelf);
            lastFlashTime = Time.time;
        }
    }
}
