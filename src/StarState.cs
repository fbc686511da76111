/*
 * Names how a star is shown; Hidden, being zero, is default.
 */
using DG.Tweening;
using UnityEngine;

public enum StarState
{
    Hidden,
    Visible,
    BlinkThreeTimesThenVisible,
    CollapseToMinus32
}
