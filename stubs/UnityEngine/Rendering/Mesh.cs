// Stand-in for UnityEngine.Mesh, MeshFilter, BoneWeight (engine stand-in): geometry kept as arrays, bounds computed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0;
        public float weight0;
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        BoneWeight[] weights = new BoneWeight[0];
        Matrix4x4[] poses = new Matrix4x4[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Bounds bounds { get; set; }
        public int vertexCount { get { return verts.Length; } }
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public BoneWeight[] boneWeights { get { return (BoneWeight[])weights.Clone(); } set { weights = (BoneWeight[])value.Clone(); } }
        public Matrix4x4[] bindposes { get { return (Matrix4x4[])poses.Clone(); } set { poses = (Matrix4x4[])value.Clone(); } }
        public int[] triangles { get { return subMeshes.SelectMany(s => s).ToArray(); } set { subMeshes = new List<int[]> { (int[])value.Clone() }; RecalculateBounds(); } }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); if (value >= 0 && value < subMeshes.Count) subMeshes.RemoveRange(value, subMeshes.Count - value); }
        }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetTriangles(List<int> tris, int submesh)
        {
            // An index past the current count grows the submesh list here; Unity logs an error and
            // sets nothing when the submesh index is out of range.
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            subMeshes[submesh] = tris.ToArray();
            RecalculateBounds();
        }

        public void Clear()
        {
            verts = new Vector3[0];
            weights = new BoneWeight[0];
            for (int i = 0; i < subMeshes.Count; i++) subMeshes[i] = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Nothing reads normals here (nothing is lit or drawn).
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        // The getter returns the assigned mesh itself (no per-filter copy).
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }
}
