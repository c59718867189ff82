/*
 * Drives terrain and prefab generation around the camera on each frame of play. The base terrain
 * is generated over the camera's game-plane x range, and prefab generators run only once that
 * range is ready. Each background terrain generator covers the range visible at its own depth.
 * Prefab generators are the component's own array followed by the current customizer's array,
 * addressed through one index. All generators share Game.Instance.Offset, and Clear and Reoffset
 * pass through to the base, background and prefab generators.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WorldGenerator : SingletonMonoBehaviour<WorldGenerator>
{
    public BaseTerrainGenerator BaseTerrain;
    public BaseTerrainGenerator[] BackgroundGenerators;
    public PrePositionsGenerator PlatformGenerator;
    public PrefabGenerator[] PrefabGenerators;
    public PrefabGenerator[] ToClearOnPause;
    private int frames = 0;


    public void Update()
    {
        // frames counts every call, including early-return ones, and the threaded flag stays false
        // until frames exceeds 4.
        frames++;
        if (!Application.isPlaying || Game.Instance.CurrentCustomizer == null)
        {
            return;
        }
        Bounds bounds = Game.Instance.MainCamera.GamePlaneBounds;
        Generate(bounds.min.x, bounds.max.x, frames>4);

        foreach (BaseTerrainGenerator generator in BackgroundGenerators)
        {
            // Each background is sized to the camera's bounds at its own z, so its range matches
            // what the camera covers at that depth.
            Bounds boundsBack = Game.Instance.MainCamera.GamePlaneBoundsAt(generator.transform.position.z);
            generator.Generate(boundsBack.min.x, boundsBack.max.x, Game.Instance.Offset, frames>4);
        }
    }

    public void GenerateSample(float start, float end)
    {
        // Resets the shared offset to 0 and generates without threading, so the sample is built in
        // unshifted coordinates.
        Game.Instance.Offset = 0;
        Generate(start, end, false);
        foreach (BaseTerrainGenerator generator in BackgroundGenerators)
        {
            generator.Generate(start, end, 0, false);
        }
    }

    public bool TerrainReady(float at)
    {
        // A single point is checked as a zero-width range.
        return BaseTerrain.RangeReady(at, at, Game.Instance.Offset);
    }

    public void Generate(float startX, float endX, bool threaded = false)
    {
        BaseTerrain.Generate(startX, endX, Game.Instance.Offset, threaded);
        // Prefabs are placed only after the base terrain reports the whole range ready; otherwise
        // they wait for a later call.
        if (BaseTerrain.RangeReady(startX, endX, Game.Instance.Offset))
        {
            for (int i = 0; i < PrefabGeneratorsCount(); i++) {
                PrefabGenerator prefabGenerator = GetPrefabGenerator(i);
                if (prefabGenerator.enabled) { 
                    prefabGenerator.Generate(this, startX, endX); }
            }
        }
    }

    public void ClearPrefabs()
    {
        for (int i = 0; i < PrefabGeneratorsCount(); i++)
        {
            PrefabGenerator prefabGenerator = GetPrefabGenerator(i);
            prefabGenerator.Clear();
        }
    }

    public void Clear()
    {
        BaseTerrain.Clear();
        for (int i = 0; i < PrefabGeneratorsCount(); i++)
        {
            PrefabGenerator prefabGenerator = GetPrefabGenerator(i);
            // positions is nulled before Clear here, whereas ClearPrefabs only calls Clear.
            prefabGenerator.positions = null;
            prefabGenerator.Clear();
        }

        foreach (BaseTerrainGenerator generator in BackgroundGenerators)
        {
            generator.Clear();
        }
    }

    internal void Reoffset(int amount)
    {
        BaseTerrain.Reoffset(amount);
        foreach (BaseTerrainGenerator generator in BackgroundGenerators)
        {
            generator.Reoffset(amount);
        }

        for (int i = 0; i < PrefabGeneratorsCount(); i++)
        {
            PrefabGenerator prefabGenerator = GetPrefabGenerator(i);
            prefabGenerator.Reoffset(amount);
        }
    }

    private int PrefabGeneratorsCount()
    {
        if (Game.Instance.CurrentCustomizer != null && Game.Instance.CurrentCustomizer.PrefabGenerators != null)
        {
            // For example, 3 own generators and 2 from the customizer give a count of 5, and index
            // 4 maps to the customizer's index 1. Without a customizer list the count stays at the
            // own array's length, so GetPrefabGenerator never reaches the customizer branch.
            return PrefabGenerators.Length + Game.Instance.CurrentCustomizer.PrefabGenerators.Length;
        }
        else
        {
            return PrefabGenerators.Length;
        }
    }

    private PrefabGenerator GetPrefabGenerator(int i)
    {
        if (i < PrefabGenerators.Length)
        {
            return PrefabGenerators[i];
        }
        else
        {
            return Game.Instance.CurrentCustomizer.PrefabGenerators[i - PrefabGenerators.Length];
        }
    }

    public bool TerrainReady()
    {
        if (!BaseTerrain.Ready())
        {
            return false;
        }

        // Readiness checks only the base and background terrain and ignores the prefab generators.
        for (int i = 0; i < BackgroundGenerators.Length; i++)
        {
            if (!BackgroundGenerators[i].Ready())
            {
                return false;
            }
        }
        return true;
    }

    internal void ClearOnPause()
    {
        // Only the generators listed in ToClearOnPause are cleared, and their positions are not
        // nulled here.
        foreach(var g in ToClearOnPause)
        {
            g.Clear();
        }
    }
}
