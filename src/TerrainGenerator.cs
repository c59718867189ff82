/*
 * Component, also active in edit mode, that defines the terrain layer groups and hands out chunks
 * built from them. CreateDefaultLayers runs from Start, or lazily from GetChunk. It builds one
 * group with a mountain layer and a cliff layer whose heights switch on and off along x, and a
 * floor group of three successively deeper, flatter floor layers. GetChunk wraps each group in a
 * fresh ChunkLayers. A Chunk forwards generation and initialization to each group and counts as in
 * use while any group is still generating.
 */
using UnityEngine;
using System.Collections.Generic;
using LibNoise;

[ExecuteInEditMode]
public class TerrainGenerator : BaseMonoBehaviour
{
  public Material FloorMaterial;
  public Material TerrainMaterial;
  float baseTerrainPeriod = 300f;

  // this could be created in the inspector, your choice really
  protected List<ChunkLayers.ChunkLayersData> Layers;

  protected override void Start()
  {
    base.Start();

    CreateDefaultLayers();
  }


  public virtual void CreateDefaultLayers()
  {
    Layers = new List<ChunkLayers.ChunkLayersData>
    {
      // Sample mountain layer
      new ChunkLayers.ChunkLayersData
      {
        Material = TerrainMaterial,
        TextureClass = TextureCustomizer.TextureClass.FrontPalette,
        Layers = new TerrainLayer[] 
        {
          new MountainLayer
          {
            HeightScale = 20f,
            Frequency = 10f,
            Offset = new Vector3(0, -5f, 0),
            HeightFactorFunc = x =>
            {
              // The height factor is 0 before x 0 and within 100 of GameVars.LoopEnd.
              if (x > GameVars.LoopEnd - 100 || x < 0)
                return 0;
              
              if (Mathf.Abs (x) < 50) {
                // Over the first 50 units the factor ramps from 0.5 to 1, for example x 25 gives
                // 0.75.
                return (Mathf.Abs (x) / 50 + 1) / 2f;
              }

              // The mountain's phase is shifted by period - 10, so it is on where the cliff is
              // off. With period 300, x 100 gives the mountain 1 and the cliff 0, and x 300 gives
              // the mountain 0 and the cliff 1.
              return PeriodicTerrain(baseTerrainPeriod, x - baseTerrainPeriod + 10);
            },
            FrontColliders = true
          },

          new CliffLayer
          {
            HeightScale = 4f,
            Offset = new Vector3(0, -1f, 0),
            Displacement = 4f,
            HeightFactorFunc = x =>
            {
              if (x > GameVars.LoopEnd - 100 || x < 0)
                return 0;
              
              return PeriodicTerrain(baseTerrainPeriod, x + 10);
            }
          }
        }
      },
    };

    // Sample floor layers
    List<TerrainLayer> floorLayers = new List<TerrainLayer>();
    // The three floors get HeightScale 2.3, 1.9 and 1.5, BaseDepth 6, 11 and 16, and noise start
    // 0, 1300 and 2600.
    for (int i = 0; i < 3; i++)
    {
      floorLayers.Add(new FloorLayer
      {
        HeightScale = 2.3f - 0.4f * i,
        NoiseStartX = 1300 * i,
        BaseDepth = 6f + 5 * i,
        Frequency = 20f,
        Lacunarity = 1.5f,
        MeshBase = -5,
        MeshVerticalStep = 5,
        FrontColliders = true
      });
    }

    Layers.Add(new ChunkLayers.ChunkLayersData
    {
      Material = FloorMaterial,
      TextureClass = TextureCustomizer.TextureClass.FrontPalette,
      Layers = floorLayers.ToArray(),
      ToSetTag = "Floor",
      DeathMode = FloorDeathMode.Absorb
    });
  }

  float PeriodicTerrain (float period, float x) {
    int p = Mathf.FloorToInt (x / period);
    // Odd bands give 1. In C#, -1 % 2 is -1, so odd negative bands also give 1.
    return p % 2 == 0 ? 0 : 1;
  }

  // We use chunks to generate the world in the background
  // to avoid having freezes
  public Chunk GetChunk()
  {
    // GetChunk can run before Start in edit mode, so the layers are built here if missing.
    if (Layers == null)
      CreateDefaultLayers();
    
    ChunkLayers[] layers = new ChunkLayers[Layers.Count];
    
    for (int i = 0; i < Layers.Count; i++)
    {
      // Each call creates new ChunkLayers wrappers, so separate chunks can generate at the same
      // time.
      layers[i] = new ChunkLayers { Data = Layers[i] };
    }
    
    return new Chunk {  ChunkLayers = layers };
  }
  
  public class Chunk
  {
    // all layers that should be generated
    public ChunkLayers[] ChunkLayers;
    
    // the x start for this chunk
    public int From;
    
    // and the width
    public int Width;
    
    // Is this chunk in use or is it waiting for a new world?
    public bool InUse
    {
      get
      {
        foreach (var chunkLayers in ChunkLayers)
        {
          if (chunkLayers.Generating)
            return true;
        }
        
        return false;
      }
    }
    
    public void GenerateTerrain(int from, int width, bool threaded)
    {
      // From and Width are stored before the layers start, so they are set even while threaded
      // generation is running.
      From = from;
      Width = width;
      
      foreach (var chunkLayers in ChunkLayers)
      {
        chunkLayers.GenerateTerrain(From, Width, threaded);
      }
    }

    internal void Initialize (GameObject gameObject)
    {
      foreach (var chunkLayers in ChunkLayers)
      {
        chunkLayers.Initialize (gameObject);
      }
    }
  }
}
