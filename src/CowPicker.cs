/*
 * When something with an Abductable component hits this object while the current lander is alive,
 * it counts a cow pickup, tops up the lander's fuel, plays the optional sound, and shrinks the
 * object away before deactivating it.
 */
using UnityEngine;
using System.Collections;

public class CowPicker : MonoBehaviour
{
	public AudioSource PickSFX;

	protected bool ColliderIsAbductable(Collider other)
	{
		var abductable = other.GetComponent<Abductable>();
		return abductable != null;
	}

	void OnCollisionEnter(Collision collision)
	{
		var coll = collision.collider;
		if (ColliderIsAbductable(coll))
		{
			var lander = Game.Instance.CurrentLander;
			if (!lander.IsDead)
			{
				Game.Instance.PickedUpCow();
				// Fuel only goes up: with a max of 100, fuel 30 becomes 50 and fuel 70 stays 70.
				lander.Fuel = Mathf.Max(lander.Fuel, lander.MaxFuel / 2);
				StartCoroutine(FadeOutObject(coll.gameObject));
				if (PickSFX != null)
				{
					PickSFX.Play();
				}
			}
		}
	}

	IEnumerator FadeOutObject(GameObject target)
	{
		var startTime = Time.time;
		var startScale = target.transform.localScale;
		var duration = 0.3f;
		while ((Time.time - startTime) < duration)
		{
			var value = (Time.time - startTime) / duration;
			value = Tween.QuadEaseIn(value, 0, 1, 1);

			target.transform.localScale = (1 - value) * startScale;
			yield return null;
		}
		target.transform.localScale = startScale;
		target.SetActive(false);

		yield break;
	}
}
