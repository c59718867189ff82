/*
 * Each frame draws two debug predictions of this rigidbody's flight, TimeLength seconds long. The
 * green line comes from stepping position and velocity frame by frame with drag; the red line
 * comes from the closed-form Trajectory. It also draws a red cross where the closed form reaches
 * the height of the next platform's top, and a green horizontal line at that height. Acceleration
 * is gravity, plus the held thrusters scaled by Factor when UseLanderAcceleration is on.
 */
using UnityEngine;

public class TrajectoryDraw : MonoBehaviour {
    private Rigidbody Rigidbody;
    private Lander lander;

    public float TimeLength = 5f;

    public bool UseLanderAcceleration = false;
    /// <summary>
    /// Offset from the platform prefab's root to the top centre of its collider's bounds.
    /// </summary>
    private Vector3 targetOffset;

    private void Start()
    {
        Rigidbody = GetComponent<Rigidbody>();
        lander = GetComponent<Lander>();

        GameObject platform = WorldGenerator.Instance.PlatformGenerator.Prefab;
        Collider collider = platform.GetComponentInChildren<Collider>();
        Vector3 center = collider.bounds.center;
        // Raising the bounds centre by half the height reaches the top face; for example, centre y
        // 0.5 with extent 0.5 gives 1.
        center.y += collider.bounds.extents.y;
        targetOffset = center - platform.transform.position;
    }
	
	private void Update () {
        DrawTrajectory(Color.green, true);
        DrawTrajectoryContinuous(Color.red);
    }

    private Vector3 Acceleration()
    {
        Vector3 a = Physics.gravity;

        // Thrust is added only when the flag is on and a Lander is present; each held side adds
        // its thruster vector times Factor.
        if (lander != null && UseLanderAcceleration)
        {
            if (GameInput.Instance.Left)
            {
                a += lander.LeftThruster * lander.Factor;
            }

            if (GameInput.Instance.Right)
            {
                a += lander.RightThruster * lander.Factor;
            }
        }

        return a;
    }

    /// <summary>
    /// Euler-steps position and velocity from the rigidbody's current state and draws every step;
    /// with a 0.02 s fixed step and TimeLength 5, that is 250 segments. Acceleration() is called on
    /// each step, but input does not change within one call.
    /// </summary>
    private void DrawTrajectory(Color color, bool drag)
    {
        Vector3 currentPosition = Rigidbody.position;
        Vector3 previousPosition = currentPosition;
        Vector3 currentVelocity = Rigidbody.velocity;
        Vector3 platform = WorldGenerator.Instance.PlatformGenerator.GetInstancePosition(SaveGame.Instance.LanderPlatform + 1);
        platform += targetOffset;

        // test with linear iteration
        for (int i = 0; i < Mathf.FloorToInt(TimeLength / Time.fixedDeltaTime); i++)
        {
            currentPosition += currentVelocity * Time.fixedDeltaTime;
            currentVelocity += Acceleration() * Time.fixedDeltaTime;
            if (drag)
            {
                // With drag on, this matches Trajectory.Step, so the green line can be compared
                // directly with the red closed-form one.
                currentVelocity *= (1f - Time.fixedDeltaTime * Rigidbody.drag);
            }

            Debug.DrawLine(previousPosition, currentPosition, color);
            previousPosition = currentPosition;
        }
    }

    // check out http://www.mathhelpforum.com/math-help/differential-equations/153815-solving-1st-order-linear-ivp.html for an explnation
    private void DrawTrajectoryContinuous(Color color)
    {
        Trajectory trajectory = new Trajectory(Rigidbody, Acceleration());
        trajectory.DebugDraw(TimeLength, Time.fixedDeltaTime, color);

        // target is some point on platform
        Vector3 target = WorldGenerator.Instance.PlatformGenerator.GetInstancePosition(SaveGame.Instance.LanderPlatform + 1);
        target += targetOffset;
        // TimeToHeight returns 0 when it finds no non-negative time, in which case the cross lands
        // on the current position.
        float time = trajectory.TimeToHeight(target.y);

        // A 200-unit horizontal line marks the target height.
        Debug.DrawLine(target + new Vector3(-100f, 0f), target + new Vector3(100f, 0f), Color.green);
        DebugDrawCross(trajectory.Position(time), color);
    }

    /// <summary>
    /// Draws an X made of two 0.4-unit diagonals centred on position.
    /// </summary>
    private void DebugDrawCross(Vector3 position, Color color)
    {
        Debug.DrawLine(position + new Vector3(-0.2f, -0.2f), position + new Vector3(0.2f, 0.2f), color);
        Debug.DrawLine(position + new Vector3(-0.2f, 0.2f), position + new Vector3(0.2f, -0.2f), color);
    }
}
