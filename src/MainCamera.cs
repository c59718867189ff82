/*
 * Frames the lander and nearby points of interest with a tiltable perspective or orthographic
 * camera. Target collects interest points, estimates a distance from the gap between platforms,
 * then searches along z for the nearest position whose view still holds them all. CorrectedTarget
 * keeps the bottom of the view above a floor. To measure views, Target, ContainsAll and
 * CorrectedTarget move the transform, and Target restores it before returning. FixedUpdate smooths
 * toward the target. Update applies touch or gyroscope tilt and shifts the position so the
 * game-plane centre stays put.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MainCamera : MonoBehaviour {
	public Camera Camera;
	public CameraHorizontalFov HorizontalFov;
	public Transform CustomTarget;
	public Vector3 CustomTargetDelta;
	public bool CustomMovement;
	public List<Transform> CustomInterests;
	public List<PrefabGenerator> GeneratorInterests;

	public float MinY = 3.39f;
	public float LastPlatformMinY = -1.26f;
	
	// Use this for initialization
	void Awake () {
		Camera = GetComponentInChildren<Camera>();
		HorizontalFov = GetComponentInChildren<CameraHorizontalFov>();
		startRotation = transform.rotation;
	}
	
	void Start () {
		transform.position = Target();
	}

	// Returns the point and its corners projected to the game plane
	public Bounds GamePlaneBounds {
		get {
			if (Camera.orthographic)
			{
				Vector3 center = Camera.ViewportToWorldPoint( new Vector3(0.5f, 0.5f, 0));
				Vector3 topRight = Camera.ViewportToWorldPoint( new Vector3(1, 1, 0));
				return new Bounds (center, (topRight-center) * 2);
			}
			else 
			{
				// In perspective, each viewport corner is cast onto the z = 0 plane, and the box
				// spans the min and max of those four points, which also covers a tilted view.
				Vector3 bottomLeft = ViewportPointInGamePlane( new Vector3(0, 0));
				Vector3 topLeft = ViewportPointInGamePlane( new Vector3(0, 1));
				Vector3 bottomRight = ViewportPointInGamePlane( new Vector3(1, 0));
				Vector3 topRight = ViewportPointInGamePlane( new Vector3(1, 1));
				
				Vector3 max = new Vector3(Mathf.Max(Mathf.Max(Mathf.Max(bottomLeft.x, topLeft.x), bottomRight.x), topRight.x), Mathf.Max(Mathf.Max(Mathf.Max(bottomLeft.y, topLeft.y), bottomRight.y), topRight.y));
				Vector3 min = new Vector3(Mathf.Min(Mathf.Min(Mathf.Min(bottomLeft.x, topLeft.x), bottomRight.x), topRight.x), Mathf.Min(Mathf.Min(Mathf.Min(bottomLeft.y, topLeft.y), bottomRight.y), topRight.y));
				return new Bounds ((min + max) / 2, max - min);
			}
		}
	}

	// Returns the bounds for a plane parallel to Camera at the given Z coordinate
	public Bounds GamePlaneBoundsAt(float z) 
	{
		// Takes the view centre, moves it to the wanted z, and reads that point's viewport depth,
		// so the corners are measured on that plane.
		Vector3 center = Camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, Camera.nearClipPlane));
		Vector3 newPosition = new Vector3(center.x, center.y, z);
		
		float depth = Camera.WorldToViewportPoint(newPosition).z;
		
		Vector3 bottomLeft = Camera.ViewportToWorldPoint( new Vector3(0, 0, depth));
		Vector3 topRight = Camera.ViewportToWorldPoint( new Vector3(1, 1, depth));

		return new Bounds ((bottomLeft + topRight) / 2, topRight - bottomLeft);
	}

	// Projects a point to the game plane
	private Vector3 ViewportPointInGamePlane(Vector3 point) 
	{
		Ray ray = Camera.ViewportPointToRay(point);
		// Solves origin.z + t * direction.z = 0; for example, origin z -10 with direction z 0.5
		// gives t = 20.
		float distance = -ray.origin.z / ray.direction.z; // points to zero, where the game plane is
		return ray.origin + distance * ray.direction;
	}

	public void AddColliderInterests(Collider collider)
	{
		colliderInterests.Add(collider);
	}

	public void RemoveColliderInterests(Collider collider)
	{
		colliderInterests.Remove(collider);
	}

	public float ZFactor = 1.5f;
	public float OnPlatformDownMargin = 2;
	public bool InterestInCoinsAndSelfies = true;

	List<Collider> colliderInterests = new List<Collider>();

	public Vector3 TargetForInterests() {
		return Vector3.zero;
	}

	// Target Camera position
	public Vector3 Target() 
	{
		if (CustomTarget != null)
		{
			return CustomTarget.position + CustomTargetDelta;
		}

		if (Game.Instance.CurrentLander == null)
		{
			return transform.position;
		}

		Vector3 targetPosition;
		Vector3 savedPosition = transform.position;

		// interests is a field, cleared on each call; Reoffset shifts the points it holds.
		interests.Clear();
		// Beyond the first platform, the camera frames interests; otherwise it follows the lander
		// at its current z.
		if (SaveGame.Instance.LanderPlatform > 1) 
		{
			interests.Add (Game.Instance.CurrentLander.transform.position);

			for (int i = 0; i < CustomInterests.Count; i++)
			{
				Vector3 newInterest = CustomInterests[i].position;
				newInterest.z = 0;
				interests.Add(newInterest);
			}

			Vector3 mostRightX = WorldGenerator.Instance.PlatformGenerator.GetInstancePosition(SaveGame.Instance.LanderPlatform + 1);

			// A zero vector is treated here as no position.
			if (mostRightX != Vector3.zero)
			{
				interests.Add (mostRightX);
			}

			Vector3 mostLeftX = WorldGenerator.Instance.PlatformGenerator.GetInstancePosition(SaveGame.Instance.LanderPlatform);

			if (mostRightX != Vector3.zero && InterestInCoinsAndSelfies)
			{
				foreach (PrefabGenerator generator in this.GeneratorInterests) 
				{
					foreach (PrefabGeneratorInstance instance in generator.CurrentInstances) 
					{
						Vector3 position = instance.transform.position;
						// Generator instances count only when their x lies after the current
						// platform and up to the next one.
						if (position.x > mostLeftX.x && position.x <= mostRightX.x)
						{
							interests.Add (position);
						}
					}
				}

				foreach (Collider collider in colliderInterests) 
				{
					Bounds bounds = collider.bounds;
					if (bounds.center.x < mostLeftX.x || bounds.center.x >= mostRightX.x) 
					{
						continue;
					}

					// A collider adds both corners, with the top raised one unit.
					interests.Add (bounds.min);
					interests.Add (bounds.max + new Vector3 (0, 1));
				}
			}

			if (Game.Instance.OnPlatform)
			{
				interests.Add (Game.Instance.CurrentLander.transform.position + Vector3.down * OnPlatformDownMargin);
			}

			if (SaveGame.Instance.LanderPlatform == GameVars.LastPlatform) {
				Vector3 lastPlatformPosition = Game.Instance.CurrentLander.transform.position;
				lastPlatformPosition.x += 10;
				lastPlatformPosition.y = 5;
				interests.Add(lastPlatformPosition);
			}

			// interests[0] is always the lander, so the list is never empty here.
			Bounds interestsBounds = new Bounds(interests[0], Vector3.zero);
			for (int i = 0; i < interests.Count; i++) {
				interestsBounds.Encapsulate(interests[i]);
			}
			targetPosition = interestsBounds.center;

			if (mostLeftX != Vector3.zero && mostRightX != Vector3.zero)
			{
				// For example, platforms 20 apart with ZFactor 1.5 and a 90 degree horizontal FOV
				// (tan 45 = 1) give z = -30.
				targetPosition.z = -ZFactor * Vector3.Distance (mostLeftX, mostRightX) / Mathf.Tan (HorizontalFov.HorizontalFieldOfView / 2f * Mathf.Deg2Rad);
			}
			else
			{
				targetPosition.z = MinZ / 2f;
			}

			// Worst case
			if (SaveGame.Instance.LanderPlatform == GameVars.LastPlatform)
			{
				targetPosition.z = LastPlatformMinZ;
			} 
			else if (!ContainsAll (new Vector3(targetPosition.x, targetPosition.y, MinZ), interests)) {
				targetPosition.z = MinZ;
			}
			else if (!ContainsAll (targetPosition, interests)) 
			{
				// Bisection between MinZ, which fits, and the estimate, which does not. Seven
				// halvings shrink the gap to 1/128: from -200 to -30, that is about 1.33 units.
				float min = MinZ;
				float max = targetPosition.z;
				for (int i = 0; i < 7; i++)
				{
					float z = (min + max) / 2;
					if (ContainsAll (new Vector3(targetPosition.x, targetPosition.y, z), interests)) 
					{
						min = z;
					} 
					else
					{
						max = z;
					}
				}

				targetPosition.z = (max + min) / 2;
			}

			// Keeps the camera no further back than MinZ.
			targetPosition.z = Mathf.Max(MinZ, targetPosition.z);
		}
		else
		{
			targetPosition=Game.Instance.CurrentLander.transform.position;
			targetPosition.z = transform.position.z;
		}

		targetPosition = CorrectedTarget(targetPosition);

		transform.position = savedPosition;
		return targetPosition;
	}

	List<Vector3> interests = new List<Vector3>();

	/// <summary>
	/// Places the camera at the corrected target and requires a one-unit margin on all four sides
	/// of each interest. The z extent is set to 1 so only points near the game plane are judged, by
	/// x and y.
	/// </summary>
	bool ContainsAll(Vector3 target, List<Vector3> interests)
	{
		transform.position = CorrectedTarget(target);
		Bounds bounds = GamePlaneBounds;
		bounds.extents = new Vector3 (bounds.extents.x, bounds.extents.y, 1);
		bool all = true;
		for (int i=0; i<interests.Count; i++) {
			all = all && bounds.Contains(interests[i] + Vector3.up);
			all = all && bounds.Contains(interests[i] + Vector3.down);
			all = all && bounds.Contains(interests[i] + Vector3.left);
			all = all && bounds.Contains(interests[i] + Vector3.right);
		}
		
		return all;
	}

	Vector3 CorrectedTarget(Vector3 target) {
		transform.position = target;
		Bounds bounds = GamePlaneBounds;

		// When tilted, the game-plane centre drifts from the camera's x and y; adding the gap once
		// moves that centre toward the target.
		Vector3 deltaCenter = target - bounds.center;
		target.x += deltaCenter.x;
		target.y += deltaCenter.y;
		transform.position = target;

		// Shifts the measured bounds by the same amount instead of measuring again.
		bounds.center = bounds.center + new Vector3(deltaCenter.x, deltaCenter.y);
		float minY = SaveGame.Instance.LanderPlatform == GameVars.LastPlatform ? LastPlatformMinY : MinY;

		// For example, with minY 3.39 and a view bottom at 1, the target is raised 2.39.
		if (bounds.min.y < minY)
		{
			target.y += minY - bounds.min.y;
		}

		return target;
	}

	public void JumpToTarget() 
	{
		transform.position = Target();
		// Clears the smoothing velocity so old motion does not carry over after the jump.
		currentVelocity = Vector3.zero;
	}

	Vector3 currentVelocity;
	public float MaxSpeed = 10;
	public float MaxZSpeed = 100;
	public float SmoothTime = 0.2f;
	public float MinZ = -200;
	public float LastPlatformMinZ = -200;

	void FixedUpdate () {
		if (CustomMovement || !Game.Instance.Ready)
		{
			return;
		}

		Vector3 target = Target ();

		// Both calls damp all three axes. Only x and y from the first (capped at MaxSpeed) and z
		// from the second (capped at MaxZSpeed) are kept, and the second works on a copy so its
		// velocity is dropped.
		Vector3 dummySpeed = currentVelocity;

		Vector3 xy = Vector3.SmoothDamp (transform.position, target, ref currentVelocity, SmoothTime, MaxSpeed);
		Vector3 z = Vector3.SmoothDamp (transform.position, target, ref dummySpeed, SmoothTime, MaxZSpeed);
		transform.position = new Vector3 (xy.x, xy.y, z.z);
	}

	Quaternion startRotation;
	Quaternion previousGyro;
	public Vector3 RotationRange = Vector3.zero;
	public Vector3 RotationFactor = Vector3.zero;

	Vector2 previousTvTouch;
	public float RotationTVFactor = 0.03f;
	
	Vector3 rotationOffset;

	IEnumerator resetRotationCoroutine;
	// Update is called once per frame
	void Update () 
	{
		// Measured before the rotation changes; the last line uses it to keep the game-plane
		// centre in place.
		Bounds gamePlaneBounds = GamePlaneBounds;

		if ((CustomMovement || !Game.Instance.Ready)) {
			return;		
		}

		if (Application.platform == RuntimePlatform.tvOS && Input.touchCount > 0)
		{
			if (Gui.Instance.FocusView == null || !Gui.Instance.FocusView.gameObject.activeInHierarchy)
			{
				Touch touch = Input.GetTouch(0);
				if (touch.phase == TouchPhase.Began) {
					previousTvTouch = touch.position;
					if (resetRotationCoroutine != null) {
						StopCoroutine(resetRotationCoroutine);
						resetRotationCoroutine = null;
					}
				}

				Vector2 delta = touch.position - previousTvTouch;

				// A vertical swipe turns about the up axis and a horizontal swipe about the right
				// axis.
				rotationOffset = rotationOffset + new Vector3(RotationFactor.x * delta.y, RotationFactor.y * delta.x,0) * RotationTVFactor;

				previousTvTouch = touch.position;

				if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
					if (resetRotationCoroutine != null) {
						StopCoroutine(resetRotationCoroutine);
					}

					// When the touch ends, the tilt eases back to zero.
					StartCoroutine(resetRotationCoroutine = ResetRotationCoroutine());
				}
		}
		}

		if (SystemInfo.supportsGyroscope && Application.platform != RuntimePlatform.tvOS) {
			// previousGyro holds the inverse of last frame's attitude, so this gives the change
			// since then.
			var gyroReferenceFrame = (previousGyro * Input.gyro.attitude);
		
		Vector3 vectorFW = gyroReferenceFrame * Vector3.back;
		Vector3 vectorR = gyroReferenceFrame * Vector3.right;

		Vector3 rotationDelta = new Vector3(Util.AngleInPlane(vectorFW, Vector3.back, new Vector3(0,1,0)), Util.AngleInPlane(vectorFW, Vector3.back, new Vector3(1,0,0)), Util.AngleInPlane(vectorR, Vector3.right, new Vector3(0,0,1)));
		rotationDelta = new Vector3(RotationFactor.x * rotationDelta.x, RotationFactor.y * rotationDelta.y, RotationFactor.z * rotationDelta.z);

			previousGyro = Quaternion.Inverse (Input.gyro.attitude);

		rotationOffset = rotationOffset + rotationDelta;
		}

		// With the default zero RotationRange, no tilt is applied.
		rotationOffset = new Vector3(Mathf.Clamp(rotationOffset.x, -RotationRange.x, RotationRange.x), Mathf.Clamp(rotationOffset.y, -RotationRange.y, RotationRange.y), Mathf.Clamp(rotationOffset.z, -RotationRange.z, RotationRange.z));

		Quaternion rotation = Quaternion.AngleAxis(rotationOffset.x, Vector3.up) * Quaternion.AngleAxis(rotationOffset.y, Vector3.right) * Quaternion.AngleAxis(rotationOffset.z, Vector3.back);
		transform.rotation = rotation * startRotation;

		transform.position += gamePlaneBounds.center - GamePlaneBounds.center;
	}

	IEnumerator ResetRotationCoroutine() {

		// Real time keeps the 0.3 second ease independent of Time.timeScale.
		float startTime = Time.realtimeSinceStartup;
		float duration = 0.3f;

		Vector3 startRotation = rotationOffset;
		Vector3 targetRotation = Vector3.zero;		
		
		while (Time.realtimeSinceStartup - startTime < duration) {
			
			float percent = (Time.realtimeSinceStartup - startTime) / duration;
			percent = Tween.CubicEaseInOut (percent, 0, 1, 1);
			
			rotationOffset = Vector3.Lerp(startRotation, targetRotation, percent);
			
			yield return null;
		}
		
		// Setting the value at the end makes it exactly zero, since the loop can stop short of
		// percent 1.
		rotationOffset = targetRotation;	
		resetRotationCoroutine = null;
	}


	public void Shake ()
	{
		Animation anim = GetComponent<Animation>();
		// Picks shake1 or shake2 with even odds.
		anim.Play(Random.value > 0.5f ? "shake1" : "shake2");
	}
	
	public void ShakeAbsorb ()
	{
		Animation anim = GetComponent<Animation>();
		anim.Play("shake3");
	}
	
	public void Reoffset(int amount) {
		for (int i=0; i<this.interests.Count; i++) {		
			// Moves every stored interest amount units toward negative x.
			this.interests[i] = this.interests[i] - Vector3.right * amount;
			}
	}

}
