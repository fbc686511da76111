/*
 * Names four player slots, P1 to P4, valued zero to three.
 */
using UnityEngine;
using System.Linq.Expressions;
using TMPro;

public enum PlayerNumber
{
    P1,
    P2,
    P3,
    P4
}
