using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: registers the build's scenes with the engine stand-in's host, loads scene 0 and runs
/// frames on input lines until "quit" or the end of the input. Arguments name the tool components
/// put on the player's lander (AutoLander, AutoLander2, AutoLander2Coroutine, FloatCoinPositioner,
/// TrajectoryDraw, ForwardLander, CameraPan), or set a tool's field ("Tool.Field=Value").
/// </summary>
public static class Boot
{
	public static int Main(string[] args)
	{
		BuildScenes.Register(args);
		Host.LoadFirstScene();

		var lines = new BlockingCollection<string>();
		new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();
		bool paced = !Console.IsInputRedirected;
		float waitUntil = 0;
		while (true)
		{
			if (Time.realtimeSinceStartup >= waitUntil)
			{
				string line;
				if (paced ? !lines.TryTake(out line) : !lines.TryTake(out line, Timeout.Infinite))
					line = lines.IsCompleted ? "quit" : null;
				if (line == "quit") break;
				if (line != null) waitUntil = Time.realtimeSinceStartup + Command(line);
			}
			var frameStart = DateTime.UtcNow;
			Host.Step();
			if (paced)
			{
				var left = TimeSpan.FromSeconds(Time.FrameLength) - (DateTime.UtcNow - frameStart);
				if (left > TimeSpan.Zero) Thread.Sleep(left);
			}
		}
		PlayerPrefs.Save();
		Console.Out.Flush();
		Environment.Exit(0);
		return 0;
	}

	/// <summary>
	/// One input line: "down KEY", "up KEY" (left, right, escape, return, space ...), "tap X Y" (a
	/// screen point), "touch ID X Y", "move ID X Y", "release ID", "push KEY VALUE" (a push message
	/// carrying that data pair), "code JSON" (a codes answer reaching the game), "wait SECONDS".
	/// Returns how long to run frames before the next line.
	/// </summary>
	public static float Command(string line)
	{
		var p = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (p.Length == 0) return 0;
		Func<int, float> f = i => float.Parse(p[i], CultureInfo.InvariantCulture);
		switch (p[0])
		{
			case "down": InputDevice.KeyDown(Input.Parse(p[1])); break;
			case "up": InputDevice.KeyUp(Input.Parse(p[1])); break;
			case "tap": InputDevice.Tap(new Vector2(f(1), f(2))); break;
			case "touch": InputDevice.TouchDown((int)f(1), new Vector2(f(2), f(3))); break;
			case "move": InputDevice.TouchMove((int)f(1), new Vector2(f(2), f(3))); break;
			case "release": InputDevice.TouchUp((int)f(1)); break;
			case "push": OneSignal.Deliver("", new Dictionary<string, object> { { p[1], p[2] } }, true); break;
			case "code": new CodeResult(line.Trim().Substring(4)).Apply(); break;
			case "wait": return f(1);
			default: Console.Error.WriteLine("unknown input: " + line); break;
		}
		return 0;
	}
}
