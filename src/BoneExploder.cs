/*
 * Breaks a lander's skinned mesh into rigid pieces when it dies. Start groups bones that share a
 * triangle into connected pieces and records, per bone, a bind-space box around its vertices.
 * Explode and ExplodeAndAbsorb each clone the mesh object and run ExplodeCoroutine on the clone.
 * The coroutine turns each group into a Rigidbody with box colliders. It then either lets the
 * pieces scatter and fall away, or pulls them into a target transform, and finally destroys the
 * clone. Start must run before either explode call, since BoneGroups and their bounds are built
 * there.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class BoneExploder : MonoBehaviour {

	public float AbsorbDelay;
	public float AbsorbTime = 0.05f;
	private Lander Lander;
	
	/// <summary>
	/// Groups of bone indices that form one rigid piece; every bone starts in its own group, and
	/// Merge removes groups until each remaining group is a connected set.
	/// </summary>
	private List<BoneGroup> BoneGroups = new List<BoneGroup>();
	
	private void Start() {
		Lander = GetComponent<Lander>();

		GameObject meshObject = Lander.MeshObject;
		SkinnedMeshRenderer meshRenderer = meshObject.GetComponentInChildren<SkinnedMeshRenderer>();
		for (int i = 0; i < meshRenderer.bones.Length; i++) {
			BoneGroups.Add(new BoneGroup {Bones = new List<int> {i}});
		}
		
		Mesh mesh = meshRenderer.sharedMesh;
		BoneWeight[] boneWeights = mesh.boneWeights;
		int[] triangles = mesh.triangles;
		Vector3[] vertices = mesh.vertices;
		// Each triangle links its three corners pairwise, so a triangle whose corners lie on bones
		// 2, 2 and 5 joins the groups holding bones 2 and 5.
		for (int i = 0; i < triangles.Length; i += 3) {
			Merge(mesh, triangles, boneWeights, i, i + 1);
			Merge(mesh, triangles, boneWeights, i + 2, i);
			Merge(mesh, triangles, boneWeights, i + 1, i + 2);
		}
		
		Matrix4x4[] bonePoses = mesh.bindposes;
		foreach (BoneGroup boneGroup in BoneGroups) {
			boneGroup.BoneBounds = new List<Bounds>();
			// BoneBounds is filled in the same order as Bones, so BoneBounds[j] belongs to
			// Bones[j] when the colliders are built.
			for (int i = 0; i < boneGroup.Bones.Count; i++) {
				Bounds bounds = new Bounds();
				for (int j = 0; j < mesh.vertexCount; j++) {
					// Only the first bone weight counts, so a vertex belongs to exactly one bone
					// here, matching the Bone1 skin quality used on the exploded copy.
					int boneIndex = boneWeights[j].boneIndex0;
					if (boneIndex == boneGroup.Bones[i]) {
						// The bind pose maps the mesh-space vertex into the bone's local space, so
						// the box can be placed as a collider on the bone transform itself.
						Vector3 vertex = bonePoses[boneIndex].MultiplyPoint(vertices[j]);
						bounds.min = Vector3.Min(bounds.min, vertex);
						bounds.max = Vector3.Max(bounds.max, vertex);
					}
				}
				boneGroup.BoneBounds.Add(bounds);
			}
		}
	}
	
	/// <summary>
	/// Joins the groups that own the primary bones of two triangle corners; corners on the same
	/// bone, or bones already in one group, change nothing.
	/// </summary>
	private void Merge(Mesh mesh, int[] triangles, BoneWeight[] boneWeights, int corner0, int corner1) {
		int boneIndex0 = boneWeights[triangles[corner0]].boneIndex0;
		int boneIndex1 = boneWeights[triangles[corner1]].boneIndex0;
		if (boneIndex0 == boneIndex1) {
			return;
		}
		BoneGroup boneGroup0 = FindBoneGroup(boneIndex0);
		BoneGroup boneGroup1 = FindBoneGroup(boneIndex1);
		if (boneGroup0 != boneGroup1) {
			// Group 0 absorbs group 1's bones and group 1 is dropped, so every bone index stays in
			// exactly one group.
			boneGroup0.Merge(boneGroup1);
			BoneGroups.Remove(boneGroup1);
		}
	}

	private class BoneGroup {

		public List<int> Bones;
		public List<Bounds> BoneBounds;
				
		public void Merge(BoneGroup other) {
			Bones.AddRange(other.Bones);
		}
		
	}
	
	/// <summary>
	/// Linear search through all groups; returns null when no group holds the bone.
	/// </summary>
	private BoneGroup FindBoneGroup(int bone) {
		for (int i = 0; i < BoneGroups.Count; i++) {
			for (int j = 0; j < BoneGroups[i].Bones.Count; j++) {
				if (BoneGroups[i].Bones[j] == bone) {
					return BoneGroups[i];
				}
			}
		}
		return null;
	}
	
	public void Explode(Vector3 collisionVelocity) {
		GameObject copy = Instantiate(Lander.MeshObject);
		copy.AddComponent<BaseMonoBehaviour>().StartCoroutine(ExplodeCoroutine(copy, collisionVelocity, null));
	}
	
	public void ExplodeAndAbsorb(Vector3 collisionVelocity, Transform absorb) {
		GameObject copy = Instantiate(Lander.MeshObject);
		copy.AddComponent<BaseMonoBehaviour>().StartCoroutine(ExplodeCoroutine(copy, collisionVelocity, absorb));
	}
	
	/// <summary>
	/// Runs on a component added to the clone, so it keeps going after this lander's own renderers
	/// are hidden; the clone is destroyed at the end on both paths.
	/// </summary>
	private IEnumerator ExplodeCoroutine(GameObject copy, Vector3 collisionVelocity, Transform absorb) {
		// Removing the Animator stops it from driving the bones, which are about to be handed to
		// physics.
		Destroy(copy.GetComponent<Animator>());
		SkinnedMeshRenderer meshRenderer = copy.GetComponentInChildren<SkinnedMeshRenderer>();
		meshRenderer.quality = SkinQuality.Bone1;
		meshRenderer.updateWhenOffscreen = true; // otherwise the object will sometimes freeze below the floor
		copy.transform.position = Lander.MeshObject.transform.parent.position;
		
		List<GameObject> groups = new List<GameObject>();
		
		for (int i = 0; i < BoneGroups.Count; i++) {
			GameObject go = new GameObject();
			groups.Add(go);
			if (Application.isEditor) {
				go.name = "Group" + i;
			}
			go.layer = LayerMask.NameToLayer("ExplodedCharacter");
			go.transform.parent = copy.transform;
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;

			float mass = 0;
			for (int j = 0; j < BoneGroups[i].Bones.Count; j++) {
				int bone = BoneGroups[i].Bones[j];
				Transform boneTransform = meshRenderer.bones[bone];
				// Reparenting moves the bone, and everything under it, into the group object so
				// the group's single Rigidbody carries it.
				boneTransform.parent = go.transform;
				foreach (Collider c in boneTransform.GetComponentsInChildren<Collider>()) {
					Destroy(c);
				}

				if (boneTransform.name == "CascoSelfie") {
					boneTransform.gameObject.SetActive(false);
				}
				else {
					BoxCollider box = boneTransform.gameObject.AddComponent<BoxCollider>();
					Bounds bounds = BoneGroups[i].BoneBounds[j];
					box.center = bounds.center;
					// The collider is 70% of the bone's vertex box, and its volume feeds the mass:
					// a 1×2×0.5 box becomes 0.7×1.4×0.35, adding 0.343.
					box.size = bounds.size * 0.7f;
					mass += box.size.x * box.size.y * box.size.z;

					boneTransform.gameObject.layer = go.layer;
				}
			}
			
			// Joints and bodies copied from the original would fight the one Rigidbody per group,
			// so they are removed.
			foreach (CharacterJoint cj in go.GetComponentsInChildren<CharacterJoint>()) {
				Destroy(cj);
			}
			foreach (Rigidbody rb in go.GetComponentsInChildren<Rigidbody>()) {
				Destroy(rb);
			}

			Rigidbody partRb = go.AddComponent<Rigidbody>();
			partRb.mass = mass;
			// Pieces fly back opposite to the impact at twice its speed.
			partRb.velocity = -collisionVelocity * 2;
			partRb.constraints = 0;

			if (absorb != null) {
				partRb.useGravity = false;
				partRb.drag = 1.0f;
				
				const int maxVel = 5;
				// With absorbing, speed is capped at 5 while direction is kept, so a speed of 12
				// becomes 5.
				if (partRb.velocity.magnitude > maxVel) {
					partRb.velocity = partRb.velocity.normalized * maxVel;
				}
			}
		}
		copy.AddComponent<ReoffsetObjectWithoutStart>();
		
		if (absorb == null) {
			// Particles keep emitting for 3 seconds, then emission stops and the loop waits until
			// they die out, for at most 20 seconds.
			yield return new WaitForSeconds(3.0f);
			
			List<ParticleSystem> particles = copy.GetComponentsInChildren<ParticleSystem>().ToList();
			for (int i = 0; i < particles.Count; i++) {
				ParticleSystem.EmissionModule emission = particles[i].emission;
				emission.enabled = false;
			}
			float startTime = Time.time;
			while (Time.time - startTime < 20.0f) {
				bool anyParticle = false;
				for (int i = 0; i < particles.Count; i++) {
					anyParticle = anyParticle || particles[i].particleCount > 0;
				}
				if (!anyParticle) {
					break;
				}
				yield return null;
			}
			// Pads the wait so at least 5 seconds pass after emission stops, even if particles die
			// sooner.
			while (Time.time - startTime < 5.0f) {
				yield return null;
			}
			
			if (absorb == null) {
				foreach (GameObject go in groups) {
					Rigidbody rb = go.GetComponent<Rigidbody>();
					// Pieces stop colliding and are woken so that gravity carries them through the
					// floor before the clone is destroyed.
					rb.detectCollisions = false;
					rb.WakeUp();
				}
				yield return new WaitForSeconds(2.0f);
			}
		}
		else {
			// The target is stored with the world Offset added, and the current Offset is taken
			// off each step, so a change of Offset during the pull shifts the target along with
			// the world.
			Vector3 absorbPosition = absorb.position + new Vector3(Game.Instance.Offset, 0);
			
			List<ParticleSystem> particles = copy.GetComponentsInChildren<ParticleSystem>().ToList();
			for (int i = 0; i < particles.Count; i++) {
				ParticleSystem.EmissionModule emission = particles[i].emission;
				emission.enabled = false;
			}
			
			float startTime = Time.time;
			WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
			while (Time.time - startTime < 4.0f) {
				foreach (GameObject go in groups) {
					if (!go.activeInHierarchy) {
						continue;
					}

					Rigidbody rb = go.GetComponent<Rigidbody>();
					Vector3 delta = absorbPosition - new Vector3(Game.Instance.Offset, 0, 0) - (rb.centerOfMass + go.transform.position);
					delta.z = 0;
					// A velocity part pointing away from the target is removed, so pieces never
					// move away from it.
					if (Vector3.Dot(rb.velocity, delta.normalized) < 0) {
						rb.velocity -= delta.normalized * Vector3.Dot(rb.velocity, delta.normalized);
					}

					// Pieces shrink as they near the target: at distance 0.6 the scale is 0.5, and
					// at 0.1 or less it is 0 and the piece is deactivated.
					go.transform.localScale = Vector3.one * Mathf.Clamp01(delta.magnitude - 0.1f);
					if (delta.magnitude > 0.1f) {
						// The per-step speed gain grows as distance falls: at 0.5 units each fixed
						// step adds 1 unit/s toward the target, flattened to the XY plane.
						rb.AddForce(delta.normalized * (0.5f / delta.magnitude), ForceMode.VelocityChange);
					} else {
						go.SetActive(false);
					}
				}
				yield return waitForFixedUpdate;
			}
		}

		Destroy(copy);
	}
}
