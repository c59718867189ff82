/*
 * Keeps a sliding window of terrain chunks around a requested x range, reusing chunk objects from
 * a pool. Generate turns a world range into chunk indices, sends chunks that fell outside the
 * range and are not busy back to the pool, and then fills the gaps before and after the chunks it
 * kept. Each chunk builds its mesh through its own TerrainGenerator.Chunk. CurrentChunks stays
 * ordered by Index, because chunks are only removed from its ends and inserted in ascending runs
 * at its front or back. Clear, called from Start, must run before Generate so that the pool and
 * the layers exist.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A pooled chunk object: Index chooses which ChunkWidth-wide slice it shows, and its
/// TerrainGenerator.Chunk does the mesh work.
/// </summary>
public class BaseTerrainChunk : MonoBehaviour {
    public int						Index;
    TerrainGenerator.Chunk			chunk;
    #region Logic
    public void Initialize (BaseTerrainGenerator baseTerrain) {
        var	renderer		= gameObject.AddComponent<MeshRenderer>();
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        var	filter			= gameObject.AddComponent<MeshFilter>();
        filter.mesh			= new Mesh();
        gameObject.AddComponent<MeshCollider>();

        gameObject.AddComponent<Floor>();
        gameObject.layer = LayerMask.NameToLayer("Terrain");
        CreateChunk(baseTerrain);
    }

    /// <summary>
    /// The early return means a chunk is created only once and is then reused each time the object
    /// is given a new Index.
    /// </summary>
    void CreateChunk(BaseTerrainGenerator baseTerrain) {
        if (chunk != null)
            return;
        chunk = baseTerrain.GetComponent<TerrainGenerator>().GetChunk();
        chunk.Initialize(gameObject);
    }

    public void UpdateMesh(BaseTerrainGenerator baseTerrain, bool threaded, int offset) {
        CreateChunk(baseTerrain);
        // Index 3 with ChunkWidth 10 gives start 30, so local x is 30 at depth z 2; the world
        // position is then shifted left by offset.
        int	start = Index * baseTerrain.ChunkWidth;
        transform.localPosition = new Vector3(start, 0, 2);
        transform.position -= new Vector3(offset, 0);
        chunk.GenerateTerrain(start, baseTerrain.ChunkWidth, threaded);
    }

    /// <summary>
    /// This is false before a chunk exists, so a chunk that was never set up does not block
    /// trimming or the ready checks.
    /// </summary>
    public bool InUse {
        get {
            return chunk != null && chunk.InUse;
        }
    }
    #endregion
}
public class BaseTerrainGenerator : BaseMonoBehaviour
{
    public TerrainGenerator		TerrainGenerator;
    public int					ChunkWidth = 10;
    public int					ChunkParts = 100;

    /// <summary>
    /// Holds inactive chunks. GenerateChunk takes from the end of this list.
    /// </summary>
    List<BaseTerrainChunk>		ChunkPool = new List<BaseTerrainChunk>();
    /// <summary>
    /// Holds active chunks in ascending Index order; Generate's trimming from both ends depends on
    /// that order.
    /// </summary>
    List<BaseTerrainChunk>		CurrentChunks = new List<BaseTerrainChunk>();

    #region Logic
    protected override void Start () {
        Clear();
    }

    /// <summary>
    /// Always returns 0 here. Subclasses may override it.
    /// </summary>
    public virtual float HeightAt(float x) {
        return 0;
    }

    /// <summary>
    /// Destroys every child chunk, pooled ones included, then refills the pool with 20 fresh chunks
    /// and rebuilds the default layers.
    /// </summary>
    public void Clear() {
        CurrentChunks.Clear();
        ChunkPool.Clear();
        // ToList copies the components before the loop, and DestroyImmediate removes them at once,
        // so the chunks created below are not mixed in.
        foreach (var trash in GetComponentsInChildren<BaseTerrainChunk>().ToList()) {
            DestroyImmediate(trash.gameObject);
        }
        if (TerrainGenerator == null)
            TerrainGenerator = GetComponent<TerrainGenerator>();

        for (int i = 0; i < 20; i++) {
            ChunkPool.Add(CreateChunk());
        }
        TerrainGenerator.CreateDefaultLayers();
    }

    public void Generate(float startX, float endX, int offset = 0, bool threaded = false) {
        // World width of one chunk. ChunkWidth 10 with scale x 2 gives 20. Then startX 95 gives
        // floor(4.75) - 1 = 3, endX 150 gives ceil(7.5) + 2 = 10, and offset 40 adds 40 / 20 = 2
        // through integer division, so the range is 5 to 12.
        float	ResolutionPerChunk = ChunkWidth * transform.localScale.x;
        int		start	= Mathf.FloorToInt(startX / ResolutionPerChunk) - 1 + offset / (int)ResolutionPerChunk;
        int		end		= Mathf.CeilToInt (endX / ResolutionPerChunk) + 2 + offset / (int)ResolutionPerChunk;

        // Counts leading chunks whose Index is below start - 2 and that are not in use. The count
        // stops at the first busy chunk, so a busy chunk also keeps every chunk after it.
        int		popped = 0;
        while (popped < CurrentChunks.Count && CurrentChunks[popped].Index < start - 2 && 
            !CurrentChunks[popped].InUse)
            popped++;
        if (popped > 0) {
            for (int i = 0; i < popped; i++)
                MoveToPool(CurrentChunks[i]);
            CurrentChunks.RemoveRange(0, popped);
        }

        // The same trim from the back: chunks past end that are not in use go back to the pool.
        int		kept = CurrentChunks.Count;
        while (kept > 0 && CurrentChunks[kept-1].Index > end && 
            !CurrentChunks[kept-1].InUse)
            kept--;
        if (kept < CurrentChunks.Count) {
            for (int i = kept; i < CurrentChunks.Count; i++)
                MoveToPool(CurrentChunks[i]);
            CurrentChunks.RemoveRange(kept, CurrentChunks.Count - kept);
        }

        // Fills missing indices before the first kept chunk and after the last one, up to end
        // inclusive. The position argument inserts at the front or back so that the order holds.
        // If nothing was kept, the whole range start to end is built.
        if (CurrentChunks.Count > 0) {
            InsertChunks (start, CurrentChunks [0].Index, threaded, offset, 0);
            InsertChunks (CurrentChunks [CurrentChunks.Count - 1].Index + 1, end + 1, threaded, offset, CurrentChunks.Count);
        } else
            InsertChunks (start, end + 1, threaded, offset, CurrentChunks.Count);
    }

    /// <summary>
    /// Uses the same index math as Generate. Returns true only when every index from start to end
    /// has a current chunk that is not in use; for each index it searches the list linearly.
    /// </summary>
    internal bool RangeReady(float startX, float endX, int offset) {
        float	ResolutionPerChunk = ChunkWidth * transform.localScale.x;
        int		start	= Mathf.FloorToInt(startX / ResolutionPerChunk) - 1+ offset / (int)ResolutionPerChunk;
        int		end		= Mathf.CeilToInt (endX / ResolutionPerChunk) + 2+ offset / (int)ResolutionPerChunk;

        for (int i = start; i <= end; i++) {
            BaseTerrainChunk chunk	= null;
            for (int j = 0; j < CurrentChunks.Count; j++)
                if (CurrentChunks[j].Index == i) {
                    chunk = CurrentChunks[j];
                    break;
                }
            if (chunk == null || chunk.InUse)
                return false;
        }
        return true;
    }

    /// <summary>
    /// True when no current chunk is in use, including when there are none.
    /// </summary>
    public bool Ready() {
        for (int j = 0; j < CurrentChunks.Count; j++) {
            BaseTerrainChunk chunk = CurrentChunks[j];
            if (chunk.InUse)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Only current chunks move. Pooled chunks get their position again in UpdateMesh when they are
    /// reused.
    /// </summary>
    internal void Reoffset(int amount) {
        foreach (var chunk in CurrentChunks) {
            Vector3 position = chunk.transform.position;
            position.x -= amount;
            chunk.transform.position = position;
        }
    }

    /// <summary>
    /// Only deactivates the chunk and pools it. The caller removes it from CurrentChunks with
    /// RemoveRange.
    /// </summary>
    void MoveToPool(BaseTerrainChunk chunk) {
        ChunkPool.Add(chunk);
        chunk.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds indices start to end - 1. Advancing position keeps the inserted chunks in ascending
    /// order.
    /// </summary>
    void InsertChunks(int start, int end, bool threaded, int offset, int position) {
        for (int i = start; i < end; i++) {
            CurrentChunks.Insert(position, GenerateChunk(i, threaded, offset));
            position++;
        }
    }

    /// <summary>
    /// Initialize runs before the object is parented. SetParent with false keeps the local
    /// transform.
    /// </summary>
    BaseTerrainChunk CreateChunk() {
        GameObject			go = new GameObject("Chunk");
        BaseTerrainChunk	chunk = go.AddComponent<BaseTerrainChunk>();
        chunk.Initialize(this);
        go.transform.SetParent(transform, false);
        return chunk;
    }

    BaseTerrainChunk GenerateChunk(int index, bool threaded, int offset) {
        BaseTerrainChunk	chunk;
        // Reuses the most recently pooled chunk. When the pool is empty a new one is created, so
        // there can be more than the initial 20 chunks.
        if (ChunkPool.Count > 0) {
            chunk = ChunkPool[ChunkPool.Count - 1];
            ChunkPool.RemoveAt(ChunkPool.Count - 1);
            chunk.gameObject.SetActive(true);
        } else {
            chunk =  CreateChunk();
        }
        chunk.Index = index;
        chunk.UpdateMesh(this, threaded, offset);
        return chunk;
    }
    #endregion
}
