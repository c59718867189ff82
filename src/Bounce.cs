/*
 * Bounces the current lander off this object. Once the lander has used all its allowed bounces,
 * touching this object kills it. Otherwise, at most once every 0.15 s, it plays the bounce sound,
 * counts a bounce and kicks the lander along its incoming direction reflected about the nearest of
 * four axis-aligned sides. A smaller, opposite impulse goes to ApplyForceTo if set, or else to
 * this object's own rigidbody. Contacts from anything other than the current lander are ignored.
 */
using UnityEngine;

public class Bounce : MonoBehaviour
{
    public float MinForce = 4f;
    public float ForceFactor = 6f;
    public float MaxForce = 10f;
    public Rigidbody ApplyForceTo; // rigidbody which will receive force in opposite direction if it was applied
    public float OtherForceScaling = 0.2f;

    private Vector3[] cubeNormals = new Vector3[] { Vector3.left, Vector3.right, Vector3.up, Vector3.down };

    /// <summary>
    /// Starting far in the past means the first bounce is never blocked by the 0.15 s cooldown.
    /// </summary>
    private float lastTimeApplied = -150f;

    public void OnCollisionEnter(Collision collision) {
        if (!Game.HasInstance() || Game.Instance.CurrentLander == null) {
            return;
        }

        // The limit check comes before the cooldown, so a lander that has used up its bounces dies
        // even on a contact just after its last bounce.
        if (collision.gameObject == Game.Instance.CurrentLander.gameObject && Game.Instance.CurrentLander.BounceCount >= Game.Instance.CurrentLander.MaxBounces) {
            Game.Instance.CurrentLander.Die(-collision.relativeVelocity);
            return;
        }

        if (collision.gameObject != Game.Instance.CurrentLander.gameObject) {
            return;
        }

        Rigidbody rigidbody = collision.gameObject.GetComponent<Rigidbody>();
        if (rigidbody != null && collision.relativeVelocity != Vector3.zero)
        {
            if (Time.time - lastTimeApplied < 0.15) {
                return;
            }

            lastTimeApplied = Time.time;
            
            Game.Instance.Bounce.Play();
            Game.Instance.CurrentLander.BounceCount++;
            

            float impactSpeed = collision.relativeVelocity.magnitude;

            Vector3 normal = Vector3.up;
            // Snaps the first contact's normal to whichever of left, right, up or down is nearest
            // in angle, starting from up. For example, a normal of (0.3, 0.95, 0) is about 17°
            // from up and 72° from right, so it stays up.
            Vector3 contactNormal = collision.contacts[0].normal;
            foreach (Vector3 v in cubeNormals)
            {
                if (Vector3.Angle(contactNormal, v) < Vector3.Angle(contactNormal, normal))
                {
                    normal = v;
                }
            }

            // Dividing by impactSpeed, which the check above keeps non-zero, gives a unit vector,
            // so the kick's size comes only from mult.
            Vector3 force = Vector3.Reflect(collision.relativeVelocity / impactSpeed, normal);
            // With the default values, impact speed 1 gives 6; speed 0.5 gives 3, which is raised
            // to 4; speed 3 gives 18, which is capped at 10.
            float mult = Mathf.Clamp(impactSpeed * ForceFactor, MinForce, MaxForce);

            rigidbody.AddForce(force * mult, ForceMode.VelocityChange);

            Rigidbody counterBody = GetComponent<Rigidbody>();
            if (ApplyForceTo)
            {
                counterBody = ApplyForceTo;
            }
            if (counterBody)
            {
                // The lander's kick uses VelocityChange and ignores its mass, while this counter
                // push is an Impulse and so is divided by the receiving body's mass.
                counterBody.AddForce(-force * mult * OtherForceScaling, ForceMode.Impulse);
            }
            
        }
    }
}
