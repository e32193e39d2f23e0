/*
 * Plays the sound effect named in sfx through SoundManager on this game object whenever Play is
 * called.
 */
using UnityEngine;

public class Collidable : MonoBehaviour
{
    public GameObject collisionFx;
    public string sfx;
    
    private AudioSource audioSource;

	private void Awake()
	{
		
	}

	public void Play(Vector3 sfxPosition)
	{
		SoundManager.PlaySFX(gameObject, sfx);
	}
}
