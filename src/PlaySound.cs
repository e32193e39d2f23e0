/*
 * Plays the named sound effect through SoundManager when Play is called.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour 
{
	public string sfx;
	
	public void Play()
	{
        SoundManager.PlaySFX(sfx);
    }
}
