// Test helpers: start the game as the player does, on fresh storage, with its own server stand-in or none.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Datas;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class World
{
	public static GameServerProcess Server;
	static Dictionary<FieldInfo, object> firstEvents;

	static int port;

	// Fresh engine, storage and (when asked) server, with its own data file when given; builds the player's scenes and loads CompanyScene.
	public static void Boot(bool withServer = true, string serverData = null)
	{
		Server?.Dispose();
		Server = withServer ? new GameServerProcess(serverData) : null;
		port = withServer ? Server.Port : FreePort();
		string data = Path.Combine(Path.GetTempPath(), "devil-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(data);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
		Launch();
	}

	// Starts the game again on the same storage and server, as a second launch would, and plays to the tower.
	public static void Restart()
	{
		Launch();
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "TowerScene" && Singleton<GameManager>.Instance.isInPlay, 120), "tower not reached");
	}

	static void Launch()
	{
		EngineHost.Reset();
		ResetStaticEvents();
		typeof(GameManager).GetProperty("isDebug").GetSetMethod(true).Invoke(null, new object[] { false });
		UnityPlayer.RegisterScenes(typeof(GameManager).Assembly);
		EngineHost.LoadScene("CompanyScene");
		Singleton<GameManager>.Instance.buildInfo.serverUrl = "http://127.0.0.1:" + port + "/devil/json/";
	}

	// Boots and plays until the tower scene is in play.
	public static void ToTower(bool withServer = true, string serverData = null)
	{
		Boot(withServer, serverData);
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "TowerScene" && Singleton<GameManager>.Instance.isInPlay, 120), "tower not reached");
	}

	// Every static delegate field of the game and the stand-ins back to its first value, as in a fresh process.
	static void ResetStaticEvents()
	{
		if (firstEvents == null)
		{
			firstEvents = new[] { typeof(GameManager).Assembly, typeof(EngineHost).Assembly }
				.SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters)
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly && !f.IsLiteral)
				.ToDictionary(f => f, f => f.GetValue(null));
		}
		foreach (var field in firstEvents)
		{
			field.Key.SetValue(null, field.Value);
		}
	}

	// Plays until every queued request to the server has been answered.
	public static void AwaitServer()
	{
		Assert.True(EngineHost.RunUntil(() => Singleton<OsHttpManager>.Instance.requestQueue.Count == 0, 30), "server requests pending");
	}

	// Opens a bottom tab as its menu button does; returns the list the scene's tab panel carries.
	public static T OpenTab<T>(int index) where T : Component
	{
		SceneSingleton<BottomPanel>.Instance.TouchedMenuButton(index);
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	// A tap on a list row's confirm button: its EventTrigger's PointerUp callbacks, as the EventSystem sends them.
	public static void Tap(ListItem row)
	{
		foreach (EventTrigger.Entry entry in row.confirmButton.GetComponent<EventTrigger>().triggers.ToArray())
			if (entry.eventID == EventTriggerType.PointerUp) entry.callback.Invoke(new PointerEventData(EventSystem.current));
	}

	// Every open message box; start-up boxes such as the login reward may be open too.
	public static IEnumerable<OsMsgBox> MsgBoxes()
	{
		return GameObject.FindGameObjectsWithTag("PopupStack").Where(g => g.name == "OsMsgBox(Clone)").Select(g => g.GetComponent<OsMsgBox>());
	}

	public static Player Player { get { return SceneSingleton<DataManager>.Instance.player; } }

	public static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}
}

// The game server's stand-in, run as its own process on a free port with its own state file.
sealed class GameServerProcess : IDisposable
{
	public readonly int Port = World.FreePort();
	public readonly string StatePath = Path.Combine(Path.GetTempPath(), "devil-tests", Guid.NewGuid().ToString("N") + ".json");
	readonly Process process;

	public GameServerProcess(string data = null)
	{
		string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GameServer.exe"), args = "";
		if (data != null)
		{
			File.WriteAllText(StatePath + ".data", data);
			args = " --data \"" + StatePath + ".data\"";
		}
		process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port " + Port + " --state \"" + StatePath + "\"" + args)
		{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
		process.OutputDataReceived += (s, e) => { };
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		AppDomain.CurrentDomain.DomainUnload += (s, e) => Dispose();
		AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
		for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 20; System.Threading.Thread.Sleep(50))
		{
			try { new TcpClient("127.0.0.1", Port).Close(); return; }
			catch (SocketException) { }
		}
	}

	public void Dispose()
	{
		if (!process.HasExited) process.Kill();
		process.WaitForExit();
	}
}
