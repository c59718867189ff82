using LibNoise;
using UnityEngine;

public class FloorLayer : TerrainLayer
{
  public float Frequency = 1;
  public float Lacunarity = 2;

  public FloorLayer()
  {
    HeightScale = 2;
  }

  public override void Initialize()
  {
    base.Initialize();

    terrainNoise = new Perlin
    {
      Frequency = Frequency,
      Lacunarity = Lacunarity
    };
  }

  /// <summary>
  /// z grows one-for-one with y, so a vertex 2 units up sits 2 units further back, a 45° slant.
  /// Offset is applied last.
  /// </summary>
  public override Vector3 getVertexWithVerticalNoise(float x, float y, float z, float start, float height)
  {
    // add some displacement based on the height percentage
    // this gives us the particular slanted shape
    return new Vector3(x, y, z + y) + Offset;
  }
}
