/*
 * Holds the scale that CoinCountUp gives to coins flying to this sprite.
 */
using UnityEngine;

public class CoinSprite : MonoBehaviour
{
    public Vector3 scale;
}
