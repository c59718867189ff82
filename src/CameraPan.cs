/*
 * Takes camera motion over from the main camera and moves it by a constant velocity, Speed units
 * per second, on every physics step.
 */
using UnityEngine;

public class CameraPan : MonoBehaviour
{
    public Vector3 Speed = Vector3.right;
    
	void Start () {
        Game.Instance.MainCamera.CustomMovement = true;
    }

    void FixedUpdate () {
        Game.Instance.MainCamera.transform.position += Speed * Time.fixedDeltaTime;
    }
}
