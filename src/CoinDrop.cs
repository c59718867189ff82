/*
 * When the current lander enters this trigger, waits for it to settle on a platform, then takes
 * over the screen. Input is disabled, and the object is parented to the main camera and eased to
 * TargetCameraPosition. Its Mesh spins until the player clicks and the OpenBox animation ends. The
 * object is then deactivated, and input and the secondary camera are restored.
 */
using UnityEngine;
using System.Collections;

public class CoinDrop : MonoBehaviour {

	public GameObject Mesh;
	public int Coins = 70;
	public Vector3 TargetCameraPosition = new Vector3 (0, 0, 10);
	public float RotateSpeed = 50;
	
	void OnTriggerEnter (Collider other)
	{
		if(Game.Instance.CurrentLander != null && other.gameObject == Game.Instance.CurrentLander.gameObject)
			StartCoroutine (GiveCoins ());
	}

	IEnumerator GiveCoins()
	{
		while (!Game.Instance.OnPlatform)
		{
			// Gives up without touching input if the lander dies before landing.
			if (Game.Instance.CurrentLander.IsDead)
				yield break;
			yield return null;
		}

		GameInput.Instance.Enabled = false;
		Gui.Instance.SecondaryCamera = Game.Instance.MainCamera.Camera;
		transform.parent = Game.Instance.MainCamera.transform;
		float startTime = Time.time;
		Vector3 startPosition = transform.localPosition;
		float duration = 0.5f;
		while (Time.time - startTime < duration)
		{
			// t is the fraction of the 0.5 s elapsed, reshaped by the easing curve before the
			// lerp.
			float t = (Time.time - startTime) / duration;
			t = Tween.CubicEaseInOut(t, 0, 1, 1);
			transform.localPosition = Vector3.Lerp(startPosition, TargetCameraPosition, t);
			RotateStep();
			yield return null;

		}

		bool clicked = false;
		GetComponent<GuiButton>().Click = () => { clicked = true; };
		while (!clicked)
		{
			RotateStep ();
			yield return null;
		}

		bool done = false;
		GetComponent<GuiView>().Play("OpenBox", () => { done = true; });
		while (!done)
		{
			RotateStep ();
			yield return null;
		}

		gameObject.SetActive(false);

		GameInput.Instance.Enabled = true;
		Gui.Instance.SecondaryCamera = null;
	}

	void RotateStep ()
	{
		// Spin rate is RotateSpeed degrees per second about the local up axis, so it does not
		// depend on frame rate.
		Mesh.transform.localRotation *= Quaternion.AngleAxis(RotateSpeed * Time.deltaTime, Vector3.up);
	}
}
