/*
 * Owns one generated terrain piece: a child object with renderer, kinematic rigidbody, mesh
 * collider, Floor and TextureCustomizer, plus CPU-side MeshData buffers for the visible mesh and
 * the collider. Data must be set before Initialize, which reads its material, scale, offset, tag
 * and death mode. GenerateTerrain starts a coroutine on the Jobs instance. It waits for any
 * earlier build, fills both buffers from each TerrainLayer either inline or as a job, waits for
 * ready, and then uploads both meshes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChunkLayers
{
    /// <summary>
    /// Settings for one layer set; Initialize and GenerateThread read them through Data.
    /// </summary>
    public class ChunkLayersData {
        public TerrainLayer[]		Layers;
        public string				ToSetTag;
        public FloorDeathMode		DeathMode;
        public float				Scale = 1f;
        public Vector3				Offset;
        public Material				Material;
        public TextureCustomizer.TextureClass TextureClass;
    }

    public GameObject			GameObject;

    Mesh						mesh;

    public int					From;
    public int					Width;

    Mesh						colliderMesh;
    MeshCollider				collider;

    public ChunkLayersData		Data;
    /// <summary>
    /// Both buffers are reused between builds and cleared at the start of each one.
    /// </summary>
    MeshData					meshData = new MeshData();
    MeshData					colliderMeshData = new MeshData();

    /// <summary>
    /// Set by GenerateThread when the buffers are complete. The coroutine polls it every frame.
    /// </summary>
    bool						ready = false;

    public bool					Generating;

    #region Logic
    public void Initialize(GameObject parent) {
        GameObject			= new GameObject("LayerChunk");
        MeshRenderer		Renderer = GameObject.AddComponent<MeshRenderer>();
        MeshFilter			Filter	= GameObject.AddComponent<MeshFilter>();
        collider			= GameObject.AddComponent<MeshCollider>();
        var					rigidBody = GameObject.AddComponent<Rigidbody>();
        rigidBody.isKinematic = true;
        rigidBody.useGravity = false;
        GameObject.AddComponent<Floor>().DeathMode = Data.DeathMode;

        Filter.mesh			= new Mesh();
        mesh				= Filter.sharedMesh;

        Renderer.sharedMaterial = Data.Material;
        // In play mode, reading Renderer.material gives this renderer its own material instance,
        // so the keyword does not change the shared Data.Material.
        if (Application.isPlaying)
            Renderer.material.EnableKeyword("NO_UVS");
        Renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        GameObject.layer	= LayerMask.NameToLayer("Terrain");
        GameObject.transform.SetParent(parent.transform, false);
        GameObject.transform.localPosition = Data.Offset;

        colliderMesh		= new Mesh();

        GameObject.transform.localScale = Vector3.one * Data.Scale;
        var Customizer = GameObject.AddComponent<TextureCustomizer>();
        Customizer.Textures = new TextureCustomizer.TextureCustomize[]{
            new TextureCustomizer.TextureCustomize(Data.TextureClass, "_MainTex"),
            new TextureCustomizer.TextureCustomize(TextureCustomizer.TextureClass.SkyGradient, "_FogDepthTexture"),
            new TextureCustomizer.TextureCustomize(Data.TextureClass == TextureCustomizer.TextureClass.BackPalette ?
                TextureCustomizer.TextureClass.RampBack : 
                TextureCustomizer.TextureClass.RampGame, "_LightRamp"),
        };

        if (Data.ToSetTag != null)
            GameObject.tag = Data.ToSetTag;
    }

    /// <summary>
    /// Every layer appends to the same two buffers over From with Width + 1 columns. Only the
    /// visible mesh has its vertices merged; the collider data is left as built.
    /// </summary>
    public void GenerateThread() {
        // Cleared first so the waiting coroutine does not upload half-built buffers.
        ready = false;
        foreach (var Layer in Data.Layers)
            Layer.GenerateMesh(meshData, colliderMeshData, From, Width+1);
        meshData.MergeVertices();
        ready = true;
    }

    IEnumerator genereateTerrainCoroutine(int from, int width, bool threaded) {
        if (Generating)
            Debug.LogWarning ("in use");
        // A build still running owns the buffers and ready, so this one starts after it is uploaded.
        while (Generating)
            yield return null;
        Generating = true;
        From = from;
        Width = width;
        meshData.Clear();
        colliderMeshData.Clear();


        // ready is reset before the job is queued so that the poll below waits for this build.
        if (threaded) {
            ready = false;
            Jobs.GetInstance().AddJob(GenerateThread);
        } else
            GenerateThread();

        while (!ready)
            yield return null;

        // Mesh upload happens here, in the coroutine, after the data is complete, instead of
        // inside GenerateThread.
        mesh.Clear();
        mesh.SetVertices(meshData.vertices);
        mesh.SetTriangles(meshData.indices, 0);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        colliderMesh.Clear();
        colliderMesh.SetVertices(colliderMeshData.vertices);
        colliderMesh.SetTriangles(colliderMeshData.indices, 0);
        colliderMesh.RecalculateBounds();

        // The collider is assigned the rebuilt mesh after it is filled, so it uses the new
        // geometry.
        collider.sharedMesh = colliderMesh;
        Generating = false;
    }
    /// <summary>
    /// Returns at once; the mesh changes on a later frame, and Generating stays true until then.
    /// </summary>
    public void GenerateTerrain(int from, int width, bool threaded) {
        Jobs.GetInstance().StartCoroutine(genereateTerrainCoroutine(from, width, threaded));
    }
    #endregion
}
