using System;
using UnityEngine;

/// <summary>
/// Where an opponent's seat sits at the table; Opponent.SetOpponentPosition applies it to the seat.
/// </summary>
[Serializable]
public class OpponentPosition
{
    public Vector3 position;
    public Vector3 rotation;
    public Vector3 scale = new Vector3(1, 1, 1);
}
