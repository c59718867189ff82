/*
 * Cliff terrain layer: it sets its own geometry defaults, builds Voronoi terrain noise from
 * Frequency and Displacement when initialized, and jitters every vertex sideways and in depth with
 * a second Voronoi module.
 */
using LibNoise;
using UnityEngine;

public class CliffLayer : TerrainLayer
{
  public float Frequency = 18f;
  public float Displacement = 1f;

  IModule verticalNoise = new Voronoi();

  public CliffLayer()
  {
    GenerateBorders = true;
    BaseDepth = 6.5f;
    ExtendedTopFactor = 1f;
    HeightScale = 8f;
  }

  public override void Initialize()
  {
    base.Initialize();
    
    // Frequency and Displacement are only read here, so changing them later has no effect until
    // Initialize runs again.
    terrainNoise = new Voronoi
    {
      Frequency = Frequency,
      Displacement = Displacement
    };
  }

  public override Vector3 getVertexWithVerticalNoise(float x, float y, float z, float start, float height)
  {
    // generate some noise
    float noiseX = 0;
    float noiseZ = 0;
      
    noiseX = (float)verticalNoise.GetValue(x + start, 0, y * 0.2f) * 0.5f;
    noiseZ = (float)verticalNoise.GetValue((x + start) * 0.5f, y * 0.02f, z) * 0.7f;
    // A second sample 500 units further along x is added, so the depth jitter can reach twice the
    // 0.7 scale of a single sample.
    noiseZ += (float)verticalNoise.GetValue((x + start + 500) * 0.5f, y * 0.02f, z) * 0.7f;
    
    // add some noise before returning the position
    return new Vector3(x + noiseX, y, z + noiseZ) + Offset;
  }
}
