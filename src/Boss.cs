/*
 * Spawns a ball from BallPrefab at this object's position every Period seconds and launches it at
 * StartVelocity as a non-kinematic rigidbody. Each ball gets AutoDestroyBall, which destroys it
 * once no camera renders it.
 */
using UnityEngine;
using System.Collections;

public class BallCannon : MonoBehaviour
{
	public GameObject BallPrefab;
	public Vector3 StartVelocity = Vector3.up;
	public float Period = 0.5f;

	void Start ()
	{
		StartCoroutine(Fire());
	}

	IEnumerator Fire()
	{
		while (true)
		{
			GameObject ball = GameObject.Instantiate(BallPrefab);
			ball.AddComponent<AutoDestroyBall>();
			ball.transform.position = transform.position;
			Rigidbody rb = ball.GetComponent<Rigidbody>();
			rb.velocity = StartVelocity;
			rb.isKinematic = false;
			yield return new WaitForSeconds(Period);
		}
	}
}

public class AutoDestroyBall : MonoBehaviour
{
	void Update ()
	{
		if (!GetComponent<Renderer>().isVisible)
			Destroy(gameObject);
	}
}
