/*
 * Drives a lander right two units per physics step, kinematic and immune to floor deaths.
 */
using UnityEngine;

public class ForwardLander : MonoBehaviour {

    // Use this for initialization
    void Start () {
		var lander = GetComponent<Lander>();
		lander.CustomMovement = true;
		lander.Invincible = true;
	}
	
	void FixedUpdate () {
		transform.position += Vector3.right * 2;
	}
}
