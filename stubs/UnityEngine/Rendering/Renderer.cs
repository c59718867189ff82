// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer (engine stand-in): materials, world bounds, camera visibility with OnBecameVisible/Invisible.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public enum SkinQuality { Bone1 = 1 }

    public class Renderer : Component
    {
        static readonly HashSet<Renderer> visible = new HashSet<Renderer>(ReferenceEqualityComparer.Instance);
        Material[] shared = new Material[0];
        Dictionary<string, object> block;

        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { var m = (Material[])shared.Clone(); if (m.Length == 0) m = new Material[1]; m[0] = value; shared = m; }
        }
        // The first get makes this renderer's own copy of its shared material (a blank one when it has none).
        public Material material
        {
            get
            {
                Material m = sharedMaterial;
                if (m != null && ReferenceEquals(m.owner, this)) return m;
                var copy = m != null ? new Material(m) { name = m.name + " (Instance)" } : new Material(Shader.Find("Standard")) { name = "Default (Instance)" };
                copy.owner = this;
                sharedMaterial = copy;
                return copy;
            }
            set { sharedMaterial = value; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties == null ? null : new Dictionary<string, object>(properties.values);
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.values = block == null ? new Dictionary<string, object>() : new Dictionary<string, object>(block);
        }

        internal virtual Mesh BoundsMesh { get { return null; } }

        // World axis-aligned box of the mesh; a renderer without a mesh is a point at its position.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
                for (int c = 0; c < 8; c++)
                {
                    Vector3 p = transform.TransformPoint(new Vector3((c & 1) == 0 ? local.min.x : local.max.x,
                        (c & 2) == 0 ? local.min.y : local.max.y, (c & 4) == 0 ? local.min.z : local.max.z));
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public bool isVisible { get { return visible.Contains(this); } }

        // Host calls this once a frame after LateUpdate: what an enabled camera would draw becomes visible.
        internal static void UpdateVisibility()
        {
            Camera[] cameras = Camera.allCameras;
            var live = FindObjectsOfType<Renderer>();
            var liveSet = new HashSet<Renderer>(live, ReferenceEqualityComparer.Instance);
            visible.RemoveWhere(r => !liveSet.Contains(r));
            foreach (Renderer r in live)
            {
                bool now = false;
                if (r.enabled && r.gameObject.activeInHierarchy)
                {
                    int layerBit = 1 << r.gameObject.layer;
                    Bounds b = r.bounds;
                    now = cameras.Any(c => (c.cullingMask & layerBit) != 0 && c.Sees(b));
                }
                if (now == visible.Contains(r)) continue;
                if (now) visible.Add(r); else visible.Remove(r);
                r.gameObject.SendMessage(now ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh BoundsMesh { get { var f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public SkinQuality quality { get; set; }
        public bool updateWhenOffscreen { get; set; }
        /// <summary>
        /// Bounds come from the mesh's bind-pose box placed by this renderer's transform, so bones
        /// and updateWhenOffscreen never move them; Unity's skinned bounds follow the bones.
        /// </summary>
        internal override Mesh BoundsMesh { get { return sharedMesh; } }
    }
}
