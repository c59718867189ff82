/*
 * Starts the game from the splash scene. It creates GooglePlayManager, runs its login-and-load
 * coroutine, loads the Game scene additively and waits until Game is Ready. It then fades the
 * splash tint alpha from 0.5 to 0 over 0.6 s and unloads the Splash scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour
{
	IEnumerator Start()
	{
		Debug.Log("loading scene");
		
		GooglePlayManager.Create();
		// Polls each frame until the created manager can be found as the instance.
		while (!GooglePlayManager.HasInstance()) {
			yield return null;
		}
		var play = GooglePlayManager.Instance;
		play.StartCoroutine(play.LoginAndLoad());
		SceneManager.LoadScene("Game", LoadSceneMode.Additive);

		while (!Game.HasInstance() || !Game.Instance.Ready)
		{
			yield return null;
		}

		var renderer = GetComponentInChildren<Renderer>();
		float startTime = Time.time;
		float length = 0.6f;
		while (Time.time - startTime < length)
		{
			float t = (Time.time - startTime) / length;
			t = Tween.CubicEaseInOut(t, 0, 1, 1);
			renderer.material.SetColor("_TintColor", Color.Lerp(new Color(.5f, .5f, .5f, .5f), new Color(.5f, .5f, .5f, 0), t));
			yield return null;
		}
		
		SceneManager.UnloadScene("Splash");
	}
}
