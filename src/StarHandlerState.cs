/*
 * Names the actions a star handler can take, with None as default.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public enum StarHandlerState
{
    None,
    AddStar,
    RemoveStar,
    CollapseToMinus32,
    UpdateBetMultiplier,
}
