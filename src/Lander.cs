/*
 * Player-controlled lander. Only the current lander is simulated, as set by Game.Ready and
 * Game.CurrentLander. Update reads GameInput, toggles thruster particles and builds thrusterForce,
 * and FixedUpdate applies that force and burns fuel. Collision callbacks decide between landing on
 * a Platform and dying on a Floor or a hard platform hit. Die hands the visuals to BoneExploder
 * and asks Game for a replay, and Reset puts the lander back on the saved platform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Lander : BaseMonoBehaviour {
	
	private const float MaxY = 48;
	
	public GameObject MeshObject;
	public Animator Animator;
	
	public int BounceCount;

	public bool InfiniteFuel;
	
	public string WorldCustomizer;
	
	private bool DebugLog;
	
    public ParticleSystem LeftParticles;
    public ParticleSystem RightParticles;
    public ParticleSystem Explosion;
    public ParticleSystem LaunchExplosion;
    public AudioSource LaunchSound;
    public AudioSource ExplosionSound;
    public AudioSource LandSound;
	public AudioSource TapSound;
	
	private BoneExploder BoneExploder;
    private List<GuiView> LaunchViews;

    [HideInInspector]
    public bool IsDead;

    [HideInInspector]
    public float Fuel;

    [HideInInspector]
    public Rigidbody Rigidbody;
	public bool FallingFast;
	protected float FallingFastTime;
	
	private Vector3 lastRigidbodyVelocity;
    
	public Vector3 LeftThruster = new Vector3(1, 1, 0);
    public Vector3 RightThruster = new Vector3(-1, 1, 0);
	private Vector3 thrusterForce;
    public float Factor = 5;
    public Vector3 LaunchForce = new Vector3(3, 9, 0);
    public float MaxFuel = 1;
    public float FuelPerFrame = 0.01f;

	public float FallingFastMinThreshold = 4.7f;
	public float FallingFastMaxThreshold = 5;
	
    public int MaxBounces = 20;

	public Vector3 SelfieOffset = Vector3.zero;

	protected float FallingFastTimeThreshold = 0.08f;

	private bool waitForLanding;
	private bool previousLeft;
	private bool previousRight;

	public virtual bool Thrusters {
		get { return LeftThrusterOn || RightThrusterOn; }
	}

	public virtual bool LeftThrusterOn {
		get { return !IsDead && LeftParticles != null && LeftParticles.emission.enabled; }
	}

	public virtual bool RightThrusterOn {
		get { return !IsDead && RightParticles != null && RightParticles.emission.enabled; }
	}

	/// <summary>
	/// Converts fuel to seconds at full pressure: Fuel 1, step 0.02 and FuelPerFrame 0.01 give 2
	/// seconds; zero consumption reports a fixed 10.
	/// </summary>
	public virtual float ThrusterTimeLeft {
		get {
			if (FuelPerFrame == 0) {
				return 10;
			}
			return Fuel * Time.fixedDeltaTime / FuelPerFrame;
		}
	}

    protected override void Awake() {
        base.Awake();
        if (Rigidbody == null) {
            Rigidbody = GetComponent<Rigidbody>();
		}
		if (Rigidbody == null) {
			Debug.LogError("Character " + name + "doesn't have a Rigidbody");
		}
		if (Animator == null) {
			Animator = GetComponentInChildren<Animator>();
		}
		if (Animator != null) {
			Animator.applyRootMotion = false;
		}
		// Ensures the lander follows world reoffsets, adding the variant without Start only when
		// no ReoffsetObject is already present.
		if (GetComponent<ReoffsetObject>() == null) {
			gameObject.AddComponent<ReoffsetObjectWithoutStart>();
		}
		BoneExploder = GetComponent<BoneExploder>();

		Util.ChangeLayer(MeshObject.transform, LayerMask.NameToLayer("Lander"));
	}
	
	protected override void Start() {
        // Views allowed to be visible while launching; any other visible GuiView blocks CanLaunch.
        LaunchViews = new List<GuiView> {Gui.Views.FuelBar, Gui.Views.SelfieArea, Gui.Views.CreditCounter, Gui.Views.ComboCounter, Gui.Views.MenuPlatform, Gui.Views.TutorialFuelBar, Gui.Views.TutorialLanding, Gui.Views.ArrivalMessage, Gui.Views.StartTutorial, Gui.Views.StartTutorialAppleTV, Gui.Views.SuppliesArrivalMessage, Gui.Views.ArrivalHUD, Gui.Views.TutorialTicket, Gui.Views.TutorialTicketAppleTV, Gui.Views.ArriveHurryMessage, Gui.Views.AchievementMessage, Gui.Views.Intro, Gui.Views.CharacterOffScreen};
		SetEmissionEnabled(LeftParticles, false);
		SetEmissionEnabled(RightParticles, false);
		
		Fuel = MaxFuel;
    }
	
	public void UpdateNow() {
		Update();
	}
	
	protected bool IsCurrentLander {
		get {
			return Game.Instance.Ready && Game.Instance.CurrentLander == this;
		}
	}
	
    protected virtual void Update() {
		// Physics drives the body only for the current lander without CustomMovement; all other
		// landers stay kinematic.
		Rigidbody.isKinematic = !IsCurrentLander || CustomMovement;
		if (!IsCurrentLander) {
			return;
		}
		
		UpdateFallingFast();

		if (!IsDead) {
			// Falling below y = 0 kills the lander even without a floor collision.
			if (transform.position.y < 0) {
				Die(Vector3.zero);
			}
		}

        // Emission is cleared every frame and re-enabled only while the matching input is held, so
        // the particles also act as the thruster on/off state read by LeftThrusterOn and the
        // Animator.
        SetEmissionEnabled(LeftParticles, false);
		SetEmissionEnabled(RightParticles, false);
		
		thrusterForce = Vector3.zero;
        if (!IsDead && Fuel > 0) {
			if (!Game.Instance.OnPlatform) {
                SetEmissionEnabled(LeftParticles, GameInput.Instance.Left);
				if (GameInput.Instance.Left) {
					// Pressure scales each thruster, so half pressure gives half of LeftThruster ×
					// Factor.
					thrusterForce += LeftThruster * Factor * GameInput.Instance.LeftPressure;
				}
                SetEmissionEnabled(RightParticles, GameInput.Instance.Right);
				if (GameInput.Instance.Right) {
					thrusterForce += RightThruster * Factor * GameInput.Instance.RightPressure;
				}
            } else if (GameInput.Instance.Launch) {
                Launch();
            }
        }
		
		if (!Game.Instance.OnPlatform) {
			// Tap sound plays only on the frame a button goes from released to pressed, using the
			// previous frame's input saved at the end.
			if (!previousLeft && GameInput.Instance.Left && TapSound != null) {
				TapSound.Play();
			}
			if (!previousRight && GameInput.Instance.Right && TapSound != null) {
				TapSound.Play();
			}
		}
			
		UpdateAnimator();
		
		previousLeft = GameInput.Instance.Left;
		previousRight = GameInput.Instance.Right;
    }
	
	public bool CustomMovement;	
	public bool Invincible;

	protected virtual void FixedUpdate() {
		if (!IsCurrentLander) {
			return;
		}

		CorrectPosition();
		// Acceleration mode ignores mass, so thrusterForce is a direct acceleration.
		Rigidbody.AddForce(thrusterForce, ForceMode.Acceleration);
		
		if (thrusterForce != Vector3.zero && !InfiniteFuel) {
			// Burn uses the stronger of the two pressures, not their sum: FuelPerFrame 0.01 at
			// pressure 0.5 uses 0.005, and the clamp keeps Fuel from going negative.
			float fuelUsed = FuelPerFrame * Mathf.Max(GameInput.Instance.LeftPressure, GameInput.Instance.RightPressure);
			Fuel = Mathf.Max(0, Fuel - fuelUsed);
		}
	}
	
	protected void CorrectPosition() {
		// Caps height at MaxY by moving the body back to 48 through physics.
		if (Rigidbody.position.y > MaxY) {
			Rigidbody.MovePosition(new Vector3(Rigidbody.position.x, MaxY, Rigidbody.position.z));
		}
	}

    protected void UpdateAnimator() {
		if (Animator != null && Animator.isInitialized) {
			if (GameInput.HasInstance()) {
				Animator.SetBool("button_left", GameInput.Instance.Left);
				Animator.SetBool("button_right", GameInput.Instance.Right);
			}
			Animator.SetBool("falling_fast", FallingFast);
			if (Rigidbody != null) {
				// Maps horizontal speed to 0..1: vx = −5 gives 0, 0 gives 0.5, and 5 or more gives
				// 1.
				Animator.SetFloat("direction", Mathf.Clamp01(Rigidbody.velocity.x / 10 + 0.5f));
			}
			if (LeftParticles != null) {
				Animator.SetBool("thruster_left", LeftParticles.emission.enabled);
			}
			if (RightParticles != null) {
				Animator.SetBool("thruster_right", RightParticles.emission.enabled);
			}
		}
	}

	protected void UpdateFallingFast() {
		// Saved for the collision log, which runs after physics may already have changed the
		// velocity.
		lastRigidbodyVelocity = Rigidbody.velocity;
	
		if (IsDead || Game.Instance.OnPlatform || Rigidbody.velocity.y >= 0) {
			FallingFast = false;
		}
		else {
			// Hysteresis: the flag turns on above 5 while descending and off only at 4.7 or below,
			// so a speed of 4.8 keeps its current state and the flag does not flicker near one
			// threshold.
			if (!FallingFast && Rigidbody.velocity.magnitude > FallingFastMaxThreshold) {
				FallingFast = true;
				// Start time of the fast fall, compared with FallingFastTimeThreshold on a
				// platform hit.
				FallingFastTime = Time.fixedTime;
			}
			else if (FallingFast && Rigidbody.velocity.magnitude <= FallingFastMinThreshold) {
				FallingFast = false;
			}
		}
	}
	
	protected void SetEmissionEnabled(ParticleSystem particleSystem, bool enabled) {
		if (particleSystem == null) {
			return;
		}
		ParticleSystem.EmissionModule emission = particleSystem.emission;
		emission.enabled = enabled;
	}
	
	public virtual void ClearParticles() {
		LeftParticles.Clear();
		RightParticles.Clear();
	}
	
	protected virtual void OnCollisionEnter(Collision collision) {
		if (IsDead || !IsCurrentLander) {
			return;
		}

		// An Invincible lander skips floor deaths and falls through to the platform check.
		if (collision.gameObject.GetComponent<Floor>() != null && !Invincible) {
			Die(collision.relativeVelocity, collision.gameObject.GetComponent<Floor>());
		}
		else {
			Platform platform = collision.gameObject.GetComponent<Platform>();
			if (platform != null) {
				// A hit counts as a crash only after falling fast for more than 0.08 seconds, so a
				// brief speed spike on touchdown still lands.
				if (FallingFast && Time.fixedTime - FallingFastTime > FallingFastTimeThreshold) {
					if (DebugLog) {
						Debug.Log(System.DateTime.Now + " Explode on platform " + platform.Index + " collision.velocity=" + collision.relativeVelocity.magnitude + " rb.velocity=" + lastRigidbodyVelocity.magnitude);
					}
					Die(collision.relativeVelocity);
					if (platform.Index == 3 && SaveGame.Instance.LanderPlatform == 2 && SaveGame.Instance.Loop == 0) {
						Gui.Views.TutorialLanding.DoTutorial();
					}
				}
				else {
					// Only a contact from above lands; a side or underside hit sets
					// waitForLanding, and OnCollisionStay lands once the contact normal turns
					// upward, while OnCollisionExit clears the flag.
					if (collision.contacts[0].normal.y > 0) {
						Land(platform);
					}
					else {
						waitForLanding = true;
					}
				}
			}
		}
	}
	
	protected virtual void OnCollisionStay(Collision collision) {
		if (IsDead || Game.Instance.OnPlatform || !IsCurrentLander) {
			return;
		}

		Platform platform = collision.gameObject.GetComponent<Platform>();
		if (waitForLanding && platform != null) {
			if (collision.contacts[0].normal.y > 0) {
				Land(platform);
			}
		}
	}
	
	protected virtual void OnCollisionExit(Collision collision) {
		if (!IsCurrentLander) {
			return;
		}
		
		if (waitForLanding && collision.collider.GetComponent<Platform>() != null) {
			waitForLanding = false;
		}
	}

	private void Land(Platform platform) {
		waitForLanding = false;
		Fuel = MaxFuel;
		// Sound plays only when landing on a platform other than the saved one.
		if (LandSound && platform.Index != SaveGame.Instance.LanderPlatform) {
            LandSound.Play();
		}
        Game.Instance.OnLand(platform);
		
		if (Animator != null) {
			Animator.SetBool("flying", false);
		}
		
		BounceCount = 0;
		// Slides the lander onto its resting spot over half a second instead of snapping.
		StartCoroutine(MoveToPosition(GetPositionInPlatform(platform.Index)));
		if (DebugLog) {
			Debug.Log(System.DateTime.Now + " land on platform " + platform.Index);
		}
	}
	
	public void Reoffset(int amount) {
		transform.AbsoluteTranslate(-amount, 0, 0);
	}
	
	/// <summary>
	/// Platform numbers start at 1 and are shifted down to index PrePosition. The prefab's collider
	/// bounds are moved to the platform's position, less the world Offset. The lander then takes
	/// the platform's x and is raised by the gap between platform top and lander bottom, for
	/// example a top of 2 and a lander bottom of 1.5 raise y by 0.5.
	/// </summary>
	public Vector3 GetPositionInPlatform(int platform) {
		Bounds landerBounds = GetComponent<Collider>().bounds;

		platform -= 1;
		if (platform < 0 || platform >= WorldGenerator.Instance.PlatformGenerator.PrePosition.Values.Length) {
			Debug.LogError("GetPositionInPlatform can't find platform " + platform);
		}
		Vector3 platformPosition = WorldGenerator.Instance.PlatformGenerator.PrePosition.Values[platform].Position - new Vector3(Game.Instance.Offset, 0);
		Bounds platformBounds = WorldGenerator.Instance.PlatformGenerator.Prefab.GetComponentInChildren<Collider>().bounds;
		platformBounds.center = platformBounds.center - WorldGenerator.Instance.PlatformGenerator.Prefab.transform.position + platformPosition;
		Vector3 position = transform.position;
		position.x = platformPosition.x;
		position.y += platformBounds.max.y - landerBounds.min.y;
		return position;
	}
	
	/// <summary>
	/// Interpolates in Offset-added coordinates and takes off the current Offset each frame, so a
	/// reoffset mid-move does not throw the lander off. The move stops early if the lander leaves
	/// the platform.
	/// </summary>
	private IEnumerator MoveToPosition(Vector3 endPosition) {
		float duration = 0.5f;
		float startTime = Time.time;
		Vector3 startPosition = transform.position + new Vector3(Game.Instance.Offset, 0);
		endPosition += new Vector3(Game.Instance.Offset, 0);
		while (Time.time - startTime < duration && Game.Instance.OnPlatform) {
			float t = (Time.time - startTime) / duration;
			t = Tween.CubicEaseOut(t, 0, 1, 1);
			transform.position = Vector3.Lerp(startPosition, endPosition, t) - new Vector3(Game.Instance.Offset, 0);
			yield return null;
		}
	}

	public void Launch() {
		if (!CanLaunch()) {
			return;
		}
		
		// Launch sets the velocity directly instead of adding force, so every launch starts with
		// the same speed whatever the motion was before.
		Rigidbody.velocity = LaunchForce;
		Game.Instance.OnLaunch();
        LaunchExplosion.Play();
        LaunchSound.Play();
		if (Animator != null) {
			Animator.SetBool("flying", true);
		}
	}
	
	private bool CanLaunch() {
		foreach (GuiView view in Gui.Views.All) {
			if (view.Visible && !LaunchViews.Contains(view)) {
				return false;
			}
		}
		if (Arrival.Instance.WaitingForTap) {
			return false;
		}
		if (Gui.Views.MenuPlatform.BackButton.gameObject.activeInHierarchy) {
			return false;
		}
		if (Gui.Instance.OnlyTouchView != null && Gui.Instance.OnlyTouchView.gameObject.activeInHierarchy) {
			return false;
		}
		return true;
	}

    public void Die(Vector3 collisionVelocity, Floor floor = null) {
		if (floor != null && floor.SFX != null) {
			floor.SFX.Play();
		}

        // A death without a floor, such as a platform crash or falling below zero, always
        // explodes.
        if (floor == null || floor.DeathMode == FloorDeathMode.Explode) {
	        if (BoneExploder != null) {
		        BoneExploder.Explode(collisionVelocity);
	        }
	        Explosion.Play();
            ExplosionSound.Play();
	        if (SaveGame.Instance.LanderPlatform > 2) {
		        Game.Instance.MainCamera.Shake();
	        }
        }
        else if (floor.DeathMode == FloorDeathMode.Absorb) {
	        if (BoneExploder != null) {
		        BoneExploder.ExplodeAndAbsorb(collisionVelocity, floor.transform);
	        }
	        Game.Instance.MainCamera.ShakeAbsorb();
        }

        // Particle renderers stay on so the explosion and thruster particles remain visible after
        // the body is hidden.
        foreach (Renderer r in MeshObject.GetComponentsInChildren<Renderer>()) {
            if (!(r is ParticleSystemRenderer)) {
                r.enabled = false;
            }
        }
		IsDead = true;
        Game.Instance.Replay(0.66f);
    }
	
	public virtual void Reset() {
		foreach (Renderer r in MeshObject.GetComponentsInChildren<Renderer>()) {
			r.enabled = true;
		}
		BounceCount = 0;
		IsDead = false;
		FallingFast = false;
		Rigidbody.velocity = Vector3.zero;
		Rigidbody.angularVelocity = Vector3.zero;
		Game.Instance.OnPlatform = true;
		transform.position = GetPositionInPlatform(SaveGame.Instance.LanderPlatform);
		transform.localRotation = Quaternion.identity;
		Fuel = MaxFuel;
	}
	
	public virtual float CalculateDeltaV() {
		// Burn time in seconds at 60 frames per second, times one thruster's acceleration. MaxFuel
		// 1 and FuelPerFrame 0.01 give about 1.67 s, and |(1,1,0)| × 5 ≈ 7.07 gives about 11.8.
		float differentialTime = MaxFuel / FuelPerFrame / 60;
		return LeftThruster.magnitude * Factor * differentialTime;
	}
	
	/// <summary>
	/// Net acceleration for a given thruster combination at full pressure, gravity included.
	/// </summary>
	public Vector3 Acceleration(bool left, bool right) {
		Vector3 acceleration = Physics.gravity;
		if (left) {
			acceleration += LeftThruster * Factor;
		}
		if (right) {
			acceleration += RightThruster * Factor;
		}
		return acceleration;
	}
}
