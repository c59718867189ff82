/*
 * Collects triangles as unshared vertices, three per triangle with indices 0, 1, 2, 3 and so on,
 * and stores one smoothing group per triangle. MergeVertices then rewrites the indices so that
 * equal positions in the same smoothing group share one vertex. The vertices list is not
 * compacted: duplicates remain but are no longer referenced. The lookup tables are static, so
 * every instance shares them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Merge key: both the exact Vector3 components and the smoothing group must match. The hash is the
/// vector hash plus the group.
/// </summary>
struct VertexSmoothingPair : IEquatable<VertexSmoothingPair>
{
    public Vector3 vertex;
    public int smoothingGroup;
    #region IEquatable implementation

    bool IEquatable<VertexSmoothingPair>.Equals(VertexSmoothingPair other)
    {
        return vertex.Equals(other.vertex) && smoothingGroup == other.smoothingGroup;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;
        if (obj.GetType() != typeof(VertexSmoothingPair))
            return false;
        return ((IEquatable<VertexSmoothingPair>)this).Equals((VertexSmoothingPair) obj);
    }

    public override int GetHashCode()
    {
        return vertex.GetHashCode() + smoothingGroup;
    }
    #endregion
}
public class MeshData
{
    public int						currentIndex;
    public List<Vector3>			vertices	= new List<Vector3>(12000);
    public List<int>				indices		= new List<int>(12000);
    public List<int>				smoothingGroups = new List<int>(4000);

    static Dictionary<VertexSmoothingPair, int> vertexMappings = new Dictionary<VertexSmoothingPair, int>();
    /// <summary>
    /// Grows to the largest vertex count seen so far and is never shrunk.
    /// </summary>
    static int[]					indexMappings = new int[1];
    #region Logic
    public void AddTriangle(Vector3 v0, Vector3 v1, Vector3 v2, int smoothingGroup = 0) {
        vertices.Add(v0);
        vertices.Add(v1);
        vertices.Add(v2);

        indices.Add(currentIndex);
        indices.Add(currentIndex+1);
        indices.Add(currentIndex+2);
        currentIndex += 3;

        smoothingGroups.Add(smoothingGroup);
    }

    public void Clear() {
        currentIndex = 0;
        vertices.Clear();
        indices.Clear();
        smoothingGroups.Clear();
    }

    public void MergeVertices() {
        vertexMappings.Clear();
        // Vertex i belongs to triangle i / 3, which gives its smoothing group.
        if (indexMappings.Length < vertices.Count)
            indexMappings = new int[vertices.Count];

        for (int i = 0; i < vertices.Count; i++) {
            var		SmoothingPair = new VertexSmoothingPair{
                vertex = vertices[i],
                smoothingGroup = smoothingGroups[i/3]
            };
            int		index;
            // The first occurrence of a key keeps its own index, and later copies point to it.
            if (vertexMappings.TryGetValue(SmoothingPair, out index))
                indexMappings[i] = index;
            else {
                vertexMappings[SmoothingPair] = i;
                indexMappings[i] = i;
            }
        }

        // This relies on indices[i] being i before the merge, which AddTriangle guarantees. For
        // example, triangles A B C and C B D in one group give the indices 0, 1, 2, 2, 1, 5.
        for (int i = 0; i < indices.Count; i++) {
            indices[i] = indexMappings[i];
        }
    }
    #endregion
}
