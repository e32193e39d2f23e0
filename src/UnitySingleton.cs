/*
 * Gives a component type one shared instance: the getter falls back to searching the scene, and
 * Awake keeps the first instance across scene loads while destroying any later one.
 */
using UnityEngine;

public class UnitySingleton<T> : MonoBehaviour where T: Component
{
	private static T _instance;

	public static T instance 
	{
		get 
		{	
			if (_instance == null) 
			{
				_instance = FindObjectOfType<T>();

				if (_instance == null) 
				{
					return null;
				}
			}

			return _instance;
		}
	}
	
	protected virtual void Awake () 
	{
		DontDestroyOnLoad(gameObject);

		if (_instance == null) 
		{
			_instance = this as T;
		} 
		else 
		{
			Destroy(gameObject);
		}
	}
}
