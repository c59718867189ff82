// Stand-in for UnityEngine.Collider2D and BoxCollider2D (engine stand-in): world rectangles that point queries (GUI taps) hit.

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.TransformPoint(new Vector3(offset.x, offset.y, 0f)), Vector3.zero); } }

        public bool OverlapPoint(Vector2 point)
        {
            var b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        // The box through the transform: the corners' world rectangle, flat at the object's depth.
        public override Bounds bounds
        {
            get
            {
                Vector3 lo = Vector3.positiveInfinity, hi = Vector3.negativeInfinity;
                for (int i = 0; i < 4; i++)
                {
                    var p = transform.TransformPoint(new Vector3(offset.x + size.x * ((i & 1) - 0.5f), offset.y + size.y * ((i >> 1) - 0.5f), 0f));
                    lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p);
                }
                var b = new Bounds();
                b.SetMinMax(new Vector3(lo.x, lo.y, transform.position.z), new Vector3(hi.x, hi.y, transform.position.z));
                return b;
            }
        }
    }
}
