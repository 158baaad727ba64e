// Stand-in for the Unity player: loads the game assembly, builds each scene's root objects as placeholders,
// loads scene 0 and runs the frame loop until Application.Quit or the number of seconds given on the command line.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

public static class UnityPlayer
{
	// The scenes in build order (GameManager: CompanyScene 0, IntroScene 1, TowerScene 2) and the component of each root.
	public static readonly string[][] Scenes =
	{
		new[] { "CompanyScene", "CompanyScene" },
		new[] { "IntroScene", "IntroScene" },
		new[] { "TowerScene", "TowerCanvas", "DataManager", "WorldManager", "TowerScroll", "TopPanel", "BottomPanel", "TutorialManager" },
	};

	public static void RegisterScenes(Assembly game)
	{
		foreach (var scene in Scenes)
		{
			var roots = scene.Skip(1).Select(name => game.GetType(name) ?? game.GetType("Datas." + name)).ToArray();
			EngineHost.RegisterScene(scene[0], () =>
			{
				EngineHost.CreatePlaceholder("Main Camera").AddComponent<Camera>().orthographic = true;
				EngineHost.CreatePlaceholder("EventSystem").AddComponent<EventSystem>();
				foreach (var type in roots)
				{
					var root = EngineHost.CreatePlaceholder(type.Name);
					typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(root, null);
				}
			});
		}
	}

	public static int Main(string[] args)
	{
		double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : double.PositiveInfinity;
		RegisterScenes(Assembly.Load("Game"));
		EngineHost.LoadScene(Scenes[0][0]);
		var clock = Stopwatch.StartNew();
		while (!EngineHost.QuitRequested && clock.Elapsed.TotalSeconds < seconds)
		{
			var frameStart = clock.Elapsed.TotalSeconds;
			EngineHost.Step();
			var frameLength = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
			var rest = frameStart + frameLength - clock.Elapsed.TotalSeconds;
			if (rest > 0)
			{
				Thread.Sleep(TimeSpan.FromSeconds(rest));
			}
		}
		return 0;
	}
}
