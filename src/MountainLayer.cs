/*
 * Mountain terrain layer: it builds Perlin terrain noise from Frequency and Lacunarity, and shears
 * each vertex by its distance below the layer top to give a slanted profile with a little Perlin
 * jitter.
 */
using LibNoise;
using UnityEngine;

public class MountainLayer : TerrainLayer
{
  private float _frequency = 18f;
  public float Frequency { get { return _frequency; } set { _frequency = value; } }
  public float Lacunarity = 2f;

  IModule verticalNoise = new Perlin();

  public MountainLayer()
  {
    BaseDepth = 1;
    ExtendedTopFactor = 0f;
    HeightScale = 20;
  }

  public override void Initialize()
  {
    terrainNoise = new Perlin
    {
      Frequency = Frequency,
      Lacunarity = Lacunarity
    };
  }

  public override Vector3 getVertexWithVerticalNoise(float x, float y, float z, float start, float height)
  {
    // generate some noise
    float noiseX = 0;
    float noiseZ = 0;
    
    noiseX = (float)verticalNoise.GetValue(x + start, 0, y * 0.2f) * 0.5f;
    // The return below shifts x by 0.4 per unit below the top and moves z by y - height - 5. For
    // example, height 10 and y 0 give x + 4 and z - 15, while a vertex at the top gets only the
    // jitter and z - 5.
    noiseZ = (float)verticalNoise.GetValue((x + start) * 0.5f, y * 0.02f, z) * 0.1f;
      
    // add some displacement based on the height percentage
    // this gives us the particular slanted mountain shape
    return new Vector3(x + noiseX + (height - y) * 0.4f, y, z + noiseZ - 5f + y - height);
  }
}
