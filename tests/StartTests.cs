/*
 * These tests cover the start-up scene loading, the course generated ahead of the lander, the
 * world shift on landing, and crossing the loop end. They also cover cliff heights in a partial
 * chunk, terrain rebuild ordering, prefab generation over tiny ranges, and the background job
 * runner. Scene tests start through GameRun.Start, move the lander directly, clear OnPlatform, and
 * then wait with Host.RunUntil. The other tests call generators and jobs directly.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>J1 the start, J7 the course.</summary>
public class StartTests
{
	[Fact]
	public void StartLoadsTheSavedCharactersScenesAndNearMilestonesThenDropsTheSplash()
	{
		// The saved character decides the character scene and the lander type. World2 is loaded
		// and World is not.
		GameRun.Start(save => save.CurrentCharacter = "Kite");

		Assert.True(SceneManager.GetSceneByName("CharacterKite").isLoaded);
		Assert.True(SceneManager.GetSceneByName("World2").isLoaded);
		Assert.False(SceneManager.GetSceneByName("World").IsValid());
		Assert.True(SceneManager.GetSceneByName("Milestone1").isLoaded);
		Assert.False(SceneManager.GetSceneByName("Splash").IsValid());
		Assert.IsType<LanderKite>(Game.Instance.CurrentLander);
		Assert.True(GooglePlayManager.HasInstance());
		Assert.NotNull(WorldGenerator.Instance.PlatformGenerator.GetInstance(1));
	}

	[Fact]
	public void CourseIsGeneratedAheadAndTheWorldReoffsetsOnLanding()
	{
		GameRun.Start(save => { save.LanderPlatform = 20; save.MaxLanderPlatform = 20; });
		var lander = Game.Instance.CurrentLander;
		float x = lander.transform.position.x;

		var platforms = WorldGenerator.Instance.PlatformGenerator.CurrentInstances;
		// Platform 21, one past the saved 20, must already exist ahead of the lander.
		Assert.Contains(platforms, p => p.Index == 21 && p.transform.position.x > x);
		var coins = Object.FindObjectsOfType<CoinGenerator>().Single().CurrentInstances;
		Assert.Contains(coins, c => c.transform.position.x > x);
		// At least one chunk ahead of the lander must be spare, not in use.
		Assert.Contains(Object.FindObjectsOfType<BaseTerrainChunk>(), c => !c.InUse && c.transform.position.x > x);

		// Put the lander just over platform 21: it lands, and the world shifts back near zero.
		lander.transform.position = lander.GetPositionInPlatform(21) + Vector3.up * 0.3f;
		Game.Instance.OnPlatform = false;
		Assert.True(Host.RunUntil(() => SaveGame.Instance.LanderPlatform == 21, 3));
		Assert.NotEqual(0, Game.Instance.Offset);
		// After the landing, the lander sits within ReoffsetThreshold + 1 of x = 0.
		Assert.True(Mathf.Abs(lander.transform.position.x) <= Game.ReoffsetThreshold + 1);
		Host.Run(30);
		// After 30 frames, the next platform is generated.
		Assert.NotNull(WorldGenerator.Instance.PlatformGenerator.GetInstance(22));
	}

	[Fact]
	public void CrossingTheLoopEndStartsTheNextLoop()
	{
		// The "ForwardLander" argument is what carries the lander across the seam.
		GameRun.Start(save => { save.LanderPlatform = GameVars.LastPlatform; save.MaxLanderPlatform = GameVars.LastPlatform; }, "ForwardLander");
		var lander = Game.Instance.CurrentLander;
		Assert.NotNull(WorldGenerator.Instance.PlatformGenerator.GetInstance(GameVars.LastPlatform));
		// The milestones past the seam are loaded ahead.
		Assert.True(SceneManager.GetSceneByName("Milestone1").isLoaded);

		// ForwardLander carries it over the loop end: the course shifts back by one loop.
		int offset = Game.Instance.Offset;
		Assert.True(Host.RunUntil(() => Game.Instance.Offset != offset, 5));
		// The offset drops by one loop length, LoopEnd − LoopStart.
		Assert.Equal(offset - (GameVars.LoopEnd - GameVars.LoopStart), Game.Instance.Offset);

		// Stopped just over platform 1 (the camera jumps there: it follows at 10 units a second),
		// it lands there and the next loop is counted and saved.
		lander.GetComponent<ForwardLander>().enabled = false;
		lander.transform.position = lander.GetPositionInPlatform(1) + Vector3.up * 0.3f;
		Game.Instance.MainCamera.JumpToTarget();
		Assert.True(Host.RunUntil(() => WorldGenerator.Instance.PlatformGenerator.GetInstance(1) != null, 3));
		// Movement goes back to the game so the landing is detected normally.
		lander.CustomMovement = false;
		Game.Instance.OnPlatform = false;
		Assert.True(Host.RunUntil(() => SaveGame.Instance.LanderPlatform == 1, 3));
		// Reloading proves the loop count was saved, not only held in memory.
		SaveGame.Instance.Load();
		Assert.Equal(1, SaveGame.Instance.Loop);
		Assert.Equal(1, SaveGame.Instance.MaxLoop);
	}

	/// <summary>
	/// Exposes the heights field so the rows can be compared.
	/// </summary>
	class Cliff : CliffLayer { public float[,] Rows { get { return heights; } } }

	[Fact]
	public void AChunksFirstRowIsFlaggedOnlyWhereTheDepthChanges()
	{
		var whole = new Cliff();
		whole.GenerateMesh(new MeshData(), new MeshData(), 0, 60);
		// k is the first row from 2 whose column 1 equals that of rows k−2 to k+1, so the depth is
		// flat around k. A build starting at k must then give the same flag columns 2 and 3 in its
		// first row as the whole build gives at row k.
		int k = Enumerable.Range(2, 50).First(i => Enumerable.Range(i - 2, 4).All(j => whole.Rows[j, 1] == whole.Rows[i, 1]));
		var part = new Cliff();
		part.GenerateMesh(new MeshData(), new MeshData(), k, 10);
		Assert.Equal(whole.Rows[k, 2], part.Rows[0, 2]);
		Assert.Equal(whole.Rows[k, 3], part.Rows[0, 3]);
	}

	[Fact]
	public void ARebuildWaitsForTheChunksRunningBuild()
	{
		GameRun.Start();
		var chunk = new GameObject("Probe").AddComponent<TerrainGenerator>().GetChunk();
		var layers = chunk.ChunkLayers[0];
		layers.Initialize(new GameObject("ProbeChunk"));
		var gate = new ManualResetEventSlim();
		// This job blocks the runner until the gate is set, so both builds are requested before
		// either can run.
		Jobs.Instance.AddJob(gate.Wait);
		layers.GenerateTerrain(0, 10, true);
		layers.GenerateTerrain(100, 10, true);
		gate.Set();
		Assert.True(Host.RunUntil(() => !layers.Generating, 2));
		// The pause and extra frames check that no late build sets Generating again.
		Thread.Sleep(200);
		Host.Run(3);
		Assert.False(layers.Generating);

		var fresh = new ChunkLayers { Data = layers.Data };
		fresh.Initialize(new GameObject("FreshChunk"));
		fresh.GenerateTerrain(100, 10, false);
		// The mesh matches a fresh build at 100, so the later request is the one that stands.
		Assert.Equal(fresh.GameObject.GetComponent<MeshFilter>().sharedMesh.vertices, layers.GameObject.GetComponent<MeshFilter>().sharedMesh.vertices);
	}

	[Fact]
	public void RangesOfNoneOrOnePositionGenerate()
	{
		GameRun.Start();
		var cows = WorldGenerator.Instance.PrefabGenerators.OfType<CowGenerator>().Single();
		// An empty list and a single range 1 unit wide must give 0 and 1 positions.
		foreach (var ranges in new[] { new GenerationRange[0], new[] { new GenerationRange { StartX = 0, EndX = 1, Distance = new NumberRange { Min = 40, Max = 90 } } } })
		{
			cows.Ranges = ranges;
			// Setting positions to null makes Generate build the list again.
			cows.positions = null;
			cows.Clear();
			cows.Generate(WorldGenerator.Instance, -10, 10);
			Assert.Equal(ranges.Length, cows.positions.Count);
		}
	}

	[Fact]
	public void TheJobRunnerOutlivesAThrowingJob()
	{
		GameRun.Start();
		var ran = new ManualResetEventSlim();
		Jobs.Instance.AddJob(() => { throw new System.InvalidOperationException("a failing job"); });
		Jobs.Instance.AddJob(ran.Set);
		// The job after a throwing one must still run within 2 seconds.
		Assert.True(ran.Wait(2000));
	}

	[Fact]
	public void TheJobRunnerStopsWithItsObject()
	{
		GameRun.Start();
		// The private runnerThread field is read by reflection. Destroying the component must end
		// that thread within 2 seconds.
		var runner = (Thread)typeof(Jobs).GetField("runnerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Jobs.Instance);
		UnityEngine.Object.DestroyImmediate(Jobs.Instance);
		Assert.True(runner.Join(2000));
	}
}
