/*
 * Holds one pilot's race outcome; time begins at infinity, above any real finish time.
 */
using System;
using UnityEngine;

[Serializable]
public class RaceResult
{
  public int pilotId;
  public int position;
  public float time;
  public bool endedRace;
  public int points;
  public int totalPoints;

  public RaceResult(int pilotId)
  {
    this.pilotId = pilotId;
    this.time = Mathf.Infinity;
  }
}
