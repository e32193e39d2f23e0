/*
 * Serializable pair of a pilot id and the points that pilot scored.
 */
using System;
using UnityEngine;

[Serializable]
public class PilotResult
{
    public int pilotId;
    public int points;
}
