// Stand-in for UnityEngine.Light, Flare, LensFlare, FlareLayer, QualitySettings, Gizmos (engine stand-in): settings kept, nothing drawn.
namespace UnityEngine
{
    public enum LightType { Directional = 1, Point = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
    }

    public class Flare : Object { }

    public class LensFlare : Behaviour
    {
        public Flare flare { get; set; }
    }

    public class FlareLayer : Behaviour { }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
    }

    // Gizmos only show in the editor's scene view; the calls keep the colour and draw nothing.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
