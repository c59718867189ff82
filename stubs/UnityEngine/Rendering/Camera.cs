// Stand-in for UnityEngine.Camera (engine stand-in): real perspective/orthographic projection along the transform's +z; Render draws nothing.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }

    public class Camera : Behaviour
    {
        float? aspectSet;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                float x0 = Mathf.Clamp01(r.x), y0 = Mathf.Clamp01(r.y);
                float x1 = Mathf.Clamp01(r.x + r.width), y1 = Mathf.Clamp01(r.y + r.height);
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
        }

        public float aspect
        {
            // A set aspect stays until it is set again; Unity also offers ResetAspect to return to
            // the pixel-rect ratio, which this stub lacks.
            get { if (aspectSet.HasValue) return aspectSet.Value; var p = pixelRect; return p.height > 0 ? p.width / p.height : 1f; }
            set { aspectSet = value; }
        }

        public static Camera[] allCameras
        {
            get { return FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray(); }
        }

        public void Render() { }

        // Camera space: x right, y up, z forward (distance along the view direction).
        internal Vector3 ToLocal(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
        Vector3 ToWorld(Vector3 local) { return transform.position + transform.rotation * local; }
        // Half extents of the view at distance 1 (perspective) or absolute (orthographic).
        internal Vector2 HalfSize
        {
            get
            {
                float hy = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                return new Vector2(hy * aspect, hy);
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = ToLocal(position);
            Vector2 h = HalfSize;
            float sx = orthographic ? h.x : h.x * l.z, sy = orthographic ? h.y : h.y * l.z;
            return new Vector3(0.5f + 0.5f * l.x / sx, 0.5f + 0.5f * l.y / sy, l.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 h = HalfSize;
            float sx = orthographic ? h.x : h.x * position.z, sy = orthographic ? h.y : h.y * position.z;
            return ToWorld(new Vector3((position.x - 0.5f) * 2f * sx, (position.y - 0.5f) * 2f * sy, position.z));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : (origin - transform.position);
            return new Ray(origin, dir.normalized);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        // A world box is seen unless all its corners lie outside one of the frustum's six planes.
        internal bool Sees(Bounds b)
        {
            Vector2 h = HalfSize;
            float n = nearClipPlane, f = farClipPlane;
            var outside = new bool[6];
            for (int i = 0; i < 6; i++) outside[i] = true;
            Vector3 at = transform.position;
            Quaternion back = Quaternion.Inverse(transform.rotation);
            for (int c = 0; c < 8; c++)
            {
                Vector3 corner = new Vector3((c & 1) == 0 ? b.min.x : b.max.x, (c & 2) == 0 ? b.min.y : b.max.y, (c & 4) == 0 ? b.min.z : b.max.z);
                Vector3 l = back * (corner - at);
                float wx = orthographic ? h.x : h.x * l.z, wy = orthographic ? h.y : h.y * l.z;
                if (l.z >= n) outside[0] = false;
                if (l.z <= f) outside[1] = false;
                if (l.x <= wx) outside[2] = false;
                if (-l.x <= wx) outside[3] = false;
                if (l.y <= wy) outside[4] = false;
                if (-l.y <= wy) outside[5] = false;
            }
            return !outside.Any(o => o);
        }
    }
}
