/*
 * Turns Head each frame, after other updates, toward the platform one past the lander's current
 * one. It computes pitch and yaw, clamps them to AngleMin and AngleMax, and applies them on top of
 * the rest pose captured in Awake.
 */
using UnityEngine;

public class HeadTurner : MonoBehaviour {

  public Transform Head;

  public Vector3 AngleMin = new Vector3(-45, -45);

  public Vector3 AngleMax = new Vector3(45, 45);

  public Quaternion startRotation;

  private void Awake() {
    startRotation = Head.localRotation;
  }

  private void LateUpdate() {
    Transform target = null;
    var nextPlatform = WorldGenerator.Instance.PlatformGenerator.GetInstance(
      SaveGame.Instance.LanderPlatform + 1);
    if (nextPlatform) {
      target = nextPlatform.transform;
    }
    if (target == null) {
      return;
    }
    Vector3 direction = target.position - Head.transform.position;
    // Pitch is the angle between the direction and its horizontal projection, signed by height.
    // For direction (3, 4, 0) that is about 53.1 degrees, which the clamp below cuts to 45.
    var euler = new Vector3(
      Vector3.Angle(direction, new Vector3(direction.x, 0, direction.z)) *
        Mathf.Sign(direction.y),
      Util.AngleInPlane(Vector3.forward, direction, Vector3.up));
    Debug.Log(euler);
    euler.x = Mathf.Clamp(euler.x, AngleMin.x, AngleMax.x);
    euler.y = Mathf.Clamp(euler.y, AngleMin.y, AngleMax.y);
    // Yaw about world up is applied after pitch about x, and the result is multiplied onto
    // startRotation, so the clamp limits count from the rest pose.
    var rot = Quaternion.AngleAxis(euler.y, Vector3.up) *
      Quaternion.AngleAxis(euler.x, Vector3.right);
    Head.localRotation = rot * startRotation;
    Debug.DrawLine(Head.transform.position,
      Head.transform.position + rot * Vector3.back * 4, Color.red);
  }
}
