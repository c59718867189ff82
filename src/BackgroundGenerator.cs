/*
 * Builds the background terrain as a single layer set: one ChunkLayersData at scale 1 with the
 * background material and the back palette, holding one MountainLayer configured from this
 * component's fields. The mountain's height factor is 1 inside a window along x and 0 outside it,
 * which flattens the background near both ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackgroundGenerator: TerrainGenerator
{
    public Material		BackgroundMaterial;
    public float		HeightScale	= 13f;
    public float		Lacunarity	= 2f;
    public float		Frequency	= 18f;
    public Vector3		Offset;

    public override void CreateDefaultLayers() {
        // The scale is captured here, so the lambda below keeps using the scale the transform had
        // when the layers were created.
        Vector3		TerrainScale = transform.localScale;

        Layers = new List<ChunkLayers.ChunkLayersData>{
            new ChunkLayers.ChunkLayersData{
                Scale = 1f,
                Material = BackgroundMaterial,
                TextureClass = TextureCustomizer.TextureClass.BackPalette,
                Layers = new TerrainLayer[]{
                    new MountainLayer{ // back
                        Lacunarity	= Lacunarity,
                        HeightScale = HeightScale,
                        Frequency	= Frequency,
                        Offset		= Offset,
                        FrontColliders = true,
                        MeshBase	= -30f,
                        MeshVerticalStep = 2f,
                        HeightFactorFunc	= (float x) => {
                            // Local x is converted to scaled x before the test; with a scale of 2,
                            // local x 100 becomes 200. The result is 0 beyond LoopEnd - 100 or
                            // below -50, and 1 otherwise.
                            x *= TerrainScale.x;
                            if (x > GameVars.LoopEnd - 100 || 
                                x < -50)
                                return 0f;
                            return 1f;
                        }
                    }
                }
            }
        };
    }
}
