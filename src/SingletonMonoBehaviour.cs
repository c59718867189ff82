using UnityEngine;
using System;

/// <summary>
/// Base for single-instance components. The instance is looked up on first use and cached.
/// </summary>
public class SingletonMonoBehaviour<T> : BaseMonoBehaviour
	where T : UnityEngine.Object
{
	// A reference to the instance of the singleton
	protected static T instance = null;

	// Ensure that we don't have two instances
	protected override void Awake()
	{
		base.Awake();
		// Only logs; the duplicate stays alive and the cached reference is unchanged.
		if (instance != null && instance != this as T)
			Debug.LogError("There are two instances of " + typeof(T).FullName + "!");
	}
	
	// Clear out reference
	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The reference is cleared only when the cached object itself is destroyed, so destroying
		// a duplicate keeps it.
		if (instance == this as T)
			instance = null;
	}

	// Public getter for instance
	public static T Instance
	{
		get
		{
			return GetInstance();
		}
	}

	// Make this sucker!
	public static T GetInstance()
	{
		// If we have it, return it
		if (instance != null)
			return instance;

		// Find an instance in the scene
		instance = FindObjectOfType(typeof(T)) as T;
		// Instance throws when none exists; HasInstance checks without throwing.
		if (instance == null)
			throw new InvalidOperationException("There is no " + typeof(T).FullName + "!");

		return instance;
	}

	// Check if we have a singleton
	public static bool HasInstance()
	{
		// If we have it, return it
		if (instance != null)
			return true;

		// Find an instance in the scene
		instance = FindObjectOfType(typeof(T)) as T;
		// This also caches whatever it finds.
		return instance != null;
	}
}
