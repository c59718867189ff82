/*
 * Builds side-view terrain from one-dimensional noise. generateHeights samples terrainNoise once
 * per block into the heights table, and GenerateMesh then walks adjacent block pairs. It emits a
 * front wall where two blocks share a depth and side walls where the depth steps. Every triangle
 * goes through AddTriangle, which feeds the render MeshData and, when one is given, the collider
 * mesh. The heights table is shared state that is refilled on each GenerateMesh call, and the
 * virtual Initialize and getVertexWithVerticalNoise are hooks for supplying the noise module and
 * displacing vertices.
 */
using UnityEngine;

using Random = System.Random;
using LibNoise;

public class TerrainLayer
{
    protected IModule terrainNoise;

    /// <summary>
    /// Each row is one block. Column 0 holds the surface height, 1 the border noise mapped to 0..1,
    /// 2 the depth (used negated as z), and 3 a flag set to 1 where the depth differs from the
    /// previous block. Each GenerateMesh call fills blocks+4 rows, so blocks can be at most 496.
    /// </summary>
    protected float[,] heights = new float[500, 4];
    protected bool GenerateBorders;
    public float BaseDepth = 3f;
    public float HeightScale = 10f;
    public System.Func<float, float> HeightFactorFunc = (x) => 1f;
    public Vector3 Offset = Vector3.zero;
    public int NoiseStartX = 0;
    public float NoiseOffset = 1f;

    public float MeshVerticalStep = 0.5f;
    public float MeshBase;

    public bool FrontColliders;
    protected float ExtendedTopHeight = 2f;
    protected float ExtendedTopFactor;
    protected float BackAddedHeightIncrease = 0.3f;
    /// <summary>
    /// This is the noise-input step per block, 1/256, so 256 blocks span one unit of noise input.
    /// </summary>
    private float precision = 0.00390625f;

    public virtual void Initialize() { }

    public virtual Vector3 getVertexWithVerticalNoise(float x, float y, float z, float start, float height)
    {
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Collider triangles are added in both windings so they work from either side. A null mesh is
    /// skipped, which lets callers target only the render mesh or only the collider.
    /// </summary>
    private void AddTriangle(MeshData data, MeshData collider, Vector3 v1, Vector3 v2, Vector3 v3, int smoothingGroup = 0)
    {
        if (data != null)
        {
            data.AddTriangle(v1, v2, v3, smoothingGroup);
        }
        if (collider != null)
        {
            collider.AddTriangle(v1, v2, v3);
            collider.AddTriangle(v2, v1, v3);
        }
    }

    private void createVerticalStrip(MeshData data, MeshData colliderMesh, int i, int width, float[,] heights, float start)
    {
        float meshStep = MeshVerticalStep;
        // The strip is built up to the taller of the two columns.
        float yEnd = heights[i + 1, 0];
        if (heights[i, 0] > heights[i + 1, 0])
            yEnd = heights[i, 0];
        float prevY = 0;
        float prevY2 = 0;
        float pos = -heights[i, 2];
        float z = pos;
        float z2 = pos;
        // z2 moves one unit forward when the next pair changes depth, and z does the same when
        // this block starts a new depth. This makes the wall's edges match the z that
        // createSideStrips uses at those blocks.
        if (heights[i + 1, 2] != heights[i + 2, 2])
            z2 = pos + 1;
        if (heights[i, 3] > 0)
            z += 1;
        float xHeight = heights[i, 0];
        float xHeight2 = heights[i + 1, 0];
        int smooth = i;
        float yi = MeshBase;
        // Slices climb from MeshBase in MeshVerticalStep steps, and the Min clamps flatten slices
        // above the shorter column. For example, heights 2 and 1 with step 0.5 and base 0 give
        // four slices, the last two collapsing to y=1 on the right edge. If MeshBase is at or
        // above yEnd, the loop never runs and prevY and prevY2 stay 0.
        while (yi < yEnd)
        {
            float height = Mathf.Min(yi + meshStep, heights[i, 0]);
            float height2 = Mathf.Min(yi + meshStep, heights[i + 1, 0]);
            float yBottom1 = Mathf.Min(yi, height);
            float yBottom2 = Mathf.Min(yi, height2);
            AddTriangle(data, null, getVertexWithVerticalNoise(i, yBottom1, z, start, xHeight), getVertexWithVerticalNoise(i, height, z, start, xHeight), getVertexWithVerticalNoise(i + 1f, yBottom2, z2, start, xHeight2), smooth);
            AddTriangle(data, null, getVertexWithVerticalNoise(i + 1f, yBottom2, z2, start, xHeight2), getVertexWithVerticalNoise(i, height, z, start, xHeight), getVertexWithVerticalNoise(i + 1f, height2, z2, start, xHeight2), smooth);
            prevY = height;
            prevY2 = height2;
            yi += meshStep;
        }

        // The collider needs no slicing, so a single quad covers MeshBase up to the final tops.
        if(FrontColliders)
        {
            float yEnd1 = prevY;
            float yEnd2 = prevY2;
            float ym1 = Mathf.Min(MeshBase, yEnd1);
            float ym2 = Mathf.Min(MeshBase, yEnd2);
            AddTriangle(null, colliderMesh, getVertexWithVerticalNoise(i, ym1, z, start, xHeight), getVertexWithVerticalNoise(i, yEnd1, z, start, xHeight), getVertexWithVerticalNoise(i + 1f, ym2, z2, start, xHeight2), smooth);
            AddTriangle(null, colliderMesh, getVertexWithVerticalNoise(i + 1f, ym2, z2, start, xHeight2), getVertexWithVerticalNoise(i, yEnd1, z, start, xHeight), getVertexWithVerticalNoise(i + 1f, yEnd2, z2, start, xHeight2), smooth);
        }

        Vector3 v1 = getVertexWithVerticalNoise(i, prevY, z, start, xHeight);
        Vector3 v2 = getVertexWithVerticalNoise(i + 1f, prevY2, z2, start, xHeight2);
        // The lip above the wall is ExtendedTopHeight tall, less half of any forward z offset,
        // times ExtendedTopFactor. That factor has no initializer, so the lip is flat unless it is
        // set. With the base vertex hook, Offset.z 0, factor 1 and height 2, a lip at z = pos is 2
        // tall and one at pos+1 is 1.5.
        float height1 = -(v1.z - pos - Offset.z) * 0.5f + ExtendedTopHeight;
        float height2b = -(v2.z - pos - Offset.z) * 0.5f + ExtendedTopHeight;
        height1 *= ExtendedTopFactor;height2b *= ExtendedTopFactor;
        AddTriangle(data, null, v1, v1 + Vector3.up * height1, v2, smooth);
        AddTriangle(data, null, v2, v1 + Vector3.up * height1, v2 + Vector3.up * height2b, smooth);
        // A fixed group value keeps the cap apart from the wall's per-block group i.
        smooth = 1000000;
        Vector3 v1b = v1 + Vector3.up * height1;
        Vector3 v2b = v2 + Vector3.up * height2b;
        // The cap slopes from the lip top back to the Offset.z plane and rises a further 0.3 at
        // the back. It goes into both the mesh and the collider.
        Vector3 v1c = v1b + Vector3.up * 0.3f;
        v1c.z = Offset.z;
        Vector3 v2c = v2b + Vector3.up * 0.3f;
        v2c.z = Offset.z;
        AddTriangle(data, colliderMesh, v1c, v2b, v1b, smooth);
        AddTriangle(data, colliderMesh, v1c,v2c,v2b, smooth);
    }

    private void createSideStrips(MeshData data, MeshData colliderMesh, int i, int width, float[,] heights, float start)
    {
        // Side walls use a fixed 0.5 step and start at y 0, independent of MeshVerticalStep and
        // MeshBase.
        float meshStep = 0.5f;

        float yEnd1 = heights[i, 0];
        float yi1 = 0;
        float prevY1 = 0;
        float zi1 = -heights[i, 2] + 1;
        // Each slice is a quad in the x = i plane, running in z from one unit ahead of -depth back
        // to Offset.z.
        while(yi1 < heights[i, 0])
        {
            float yCap = yi1 + meshStep;
            if (yCap > yEnd1)
                yCap = yEnd1;
            Vector3 v1 = getVertexWithVerticalNoise(i, yi1, zi1, start, yEnd1);
            Vector3 v2 = getVertexWithVerticalNoise(i, yCap, zi1, start, yEnd1);
            Vector3 v1Back = v1;
            v1Back.z = Offset.z;
            Vector3 v2Back = v2;
            v2Back.z = Offset.z;
            AddTriangle(data, colliderMesh, v2, v1Back, v1);
            AddTriangle(data, colliderMesh, v2, v2Back, v1Back);
            prevY1 = yCap;
            yi1 += meshStep;
        }
        float yEnd2 = heights[i + 1, 0];

        float zi2 = -heights[i + 1, 2] + 1;
        float yi2 = 0;
        float prevY2 = 0;
        while (yi2 < heights[i + 1, 0])
        {
            float yCap = yi2 + meshStep;
            if (yCap > yEnd2)
                yCap = yEnd2;
            Vector3 v1 = getVertexWithVerticalNoise(i + 1, yi2, zi2, start, yEnd2);
            Vector3 v2 = getVertexWithVerticalNoise(i + 1, yCap, zi2, start, yEnd2);
            Vector3 v1Back = v1;
            v1Back.z = Offset.z;
            Vector3 v2Back = v2;
            v2Back.z = Offset.z;
            // Block i+1's wall uses the opposite winding from block i's, so the two face opposite
            // ways.
            AddTriangle(data, colliderMesh, v1, v1Back, v2);
            AddTriangle(data, colliderMesh, v1Back, v2Back, v2);
            prevY2 = yCap;
            yi2 += meshStep;
        }

        Vector3 v1b = getVertexWithVerticalNoise(i, prevY1, zi1, start, yEnd1);
        Vector3 v2b = getVertexWithVerticalNoise(i + 1f, prevY2, zi2, start, yEnd2);

        // This is the same lip formula as createVerticalStrip, with a fixed 2 in place of
        // ExtendedTopHeight. With the base hook and Offset.z 0, it gives 1.5 before scaling.
        float height1 = -(v1b.z - zi1 + 1f - Offset.z) * 0.5f + 2;
        float height2 = -(v2b.z - zi2 + 1f - Offset.z) * 0.5f + 2;
        height2 *= ExtendedTopFactor;height1 *= ExtendedTopFactor;
        Vector3 v1c = v1b;
        Vector3 v1e = v1b;
        v1e.z = Offset.z;
        Vector3 v1d = v1c + Vector3.up * height1;
        // The back edge rises BackAddedHeightIncrease above the front, so the flap's top slopes up
        // toward Offset.z.
        Vector3 v1f = v1e + Vector3.up * (height1 + BackAddedHeightIncrease);
        AddTriangle(data, colliderMesh, v1d, v1e, v1c);
        AddTriangle(data, colliderMesh, v1d, v1f, v1e);
        Vector3 v2c = v2b;
        Vector3 v2e = v2b;
        v2e.z = Offset.z;
        Vector3 v2d = v2c + Vector3.up * height2;
        Vector3 v2f = v2e +Vector3.up * (height2 + BackAddedHeightIncrease);
        AddTriangle(data, colliderMesh, v2c, v2e, v2d);
        AddTriangle(data, colliderMesh, v2e, v2f, v2d);
    }
    
    public void GenerateMesh(MeshData meshdata, MeshData colliderMesh, int from, int blocks)
	{
        // Two extra blocks are requested because the strips read rows i+1 and i+2.
        generateHeights(from, blocks + 2);
        for (int i = 0; i < blocks; i++)
        {
            // Equal depths give a front wall for the pair, while a depth change gives side walls
            // at both blocks.
            if (heights[i, 2] == heights[i + 1, 2])
                createVerticalStrip(meshdata, colliderMesh, i, blocks, heights, from);
            else
                createSideStrips(meshdata, colliderMesh, i, blocks, heights, from);
        }
    }

    private float TerrainNoise(int x)
    {
        // Only the x input varies, scaled by precision after adding Offset.x.
        return (float)terrainNoise.GetValue((double)(x + Offset.x) * precision, 0, 0);
    }

    private void generateHeights(int from, int blocks)
    {
        // Initialize runs before any sampling, on every generation.
        Initialize();
        from += NoiseStartX;
        // The sample just before the range seeds the depth comparison, so row 0 can already be
        // flagged as a depth change.
        float previousNoise = TerrainNoise(from - 1);
        float previousDepth = Mathf.Ceil((previousNoise / 2f + 0.5f) * 0.5f + BaseDepth);

        float noise = TerrainNoise(from);
        for (int i = 0; i < blocks + 2; i++)
        {
            float previousMostRecentNoise = noise;
            noise = TerrainNoise(from + i + 1);

            // With borders on, a block whose sample differs from the next one reuses the value
            // chosen for the previous block, starting from the sample at from−1.
            if (GenerateBorders)
            {
                if (previousMostRecentNoise != noise)
                {
                    previousMostRecentNoise = previousNoise;
                }
            }

            // For example, a sample of 0.2, NoiseOffset 1, HeightScale 10, factor 1 and Offset.y 0
            // give 1.2/2·10 = 6. Negative results clamp to 0. HeightFactorFunc receives the
            // shifted index i + from.
            heights[i, 0] = Mathf.Max((previousMostRecentNoise + NoiseOffset) / 2f * HeightScale * HeightFactorFunc.Invoke(i + from) + Offset.y, 0.0f);
            if (GenerateBorders)
            {
                heights[i, 1] = previousMostRecentNoise / 2f + 0.5f;
            }
            else
            {
                heights[i, 1] = 0;
            }

            // With BaseDepth 3, a column 1 value of 0 gives depth 3, and any value in (0, 1] gives
            // 4. With borders off, every block has depth ceil(BaseDepth) and only vertical strips
            // are built.
            heights[i, 2] = Mathf.Ceil(heights[i, 1] * 0.5f + BaseDepth);
            heights[i, 3] = 0;
            if (GenerateBorders && previousDepth != heights[i, 2])
                heights[i, 3] = 1;
            previousDepth = heights[i, 2];
            previousNoise = previousMostRecentNoise;
        }
    }
}
