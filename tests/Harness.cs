using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh engine with the host's scene, its data and the service's file in a folder of its own.
/// </summary>
public class Harness : IDisposable
{
	public readonly string dir = Directory.CreateTempSubdirectory("game-test").FullName;

	public Harness()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dir);
		Environment.SetEnvironmentVariable("STEAM_STANDIN_FILE", Path.Combine(dir, "steam.json"));
		Steamworks.SteamAPI.simulateNotRunning = false;
		Engine.Reset();
		s_on.Clear();
		Scene.serverURL = string.Empty;
	}

	public void Dispose()
	{
		Engine.Reset();
		Directory.Delete(dir, true);
	}

	/// <summary>Loads the host's scene and steps to the title screen; the day comes from the shared server by default.</summary>
	public void Title(string serverURL = null)
	{
		Scene.serverURL = serverURL ?? DayServer.shared.url;
		Engine.RegisterScene(Scene.Build);
		Engine.LoadFirstScene();
		// The day server answers in real time, so the frames wait for it a little.
		Assert.True(StepUntil(() => Shows("TO LAUNCH"), 3000, 2), string.Join("\n", Program.ScreenLines()));
	}

	/// <summary>Launches a run with W, as a player does, and lets the first wave spawn.</summary>
	public void Launch()
	{
		Hold(KeyCode.W, 10);
		Assert.True(GameManager.isActive);
		Step(90);
	}

	public static void Step(int frames = 1, int sleep = 0)
	{
		for (int i = 0; i < frames; i++) { Engine.Step(1 / 60f); if (sleep > 0) System.Threading.Thread.Sleep(sleep); }
	}
	public static bool StepUntil(Func<bool> done, int frames = 3000, int sleep = 0)
	{
		for (int i = 0; i < frames && !done(); i++) Step(1, sleep);
		return done();
	}
	public static void Hold(KeyCode key, int frames = 1)
	{
		Input.SetKey(key, true);
		Step(frames);
		Input.SetKey(key, false);
		Step();
	}

	internal static readonly List<GameObject> s_on = new List<GameObject>();

	/// <summary>A component on a new inactive object, switched on by On() once its fields are set, as host/Scene.cs does.</summary>
	public static T Make<T>(string name, Component parent = null, float x = 0, float z = 0, int layer = 0) where T : Component, new()
	{
		GameObject go = new GameObject(name) { layer = layer };
		go.SetActive(false);
		if (parent) go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = new Vector3(x, 0, z);
		s_on.Add(go);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	public static void On()
	{
		foreach (GameObject go in s_on) go.SetActive(true);
		s_on.Clear();
	}

	public static bool Shows(string text) { return Program.ScreenLines().Any(l => l.Contains(text)); }
	public static T Find<T>() { return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(); }
	public static T[] FindAll<T>() { return UnityEngine.Object.FindObjectsOfType<T>(); }
	public static T Get<T>(object target, string field)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (f != null) return (T)f.GetValue(f.IsStatic ? null : target);
		}
		throw new MissingFieldException(field);
	}
}

/// <summary>The day-server stand-in, started as the README says, on a free port of 127.0.0.1.</summary>
public class DayServer : IDisposable
{
	readonly Process m_process;
	public readonly List<string> log = new List<string>();
	public readonly string url;
	static DayServer s_shared;
	/// <summary>One server of the game's version for every test that needs no other.</summary>
	public static DayServer shared { get { return s_shared ?? (s_shared = new DayServer()); } }

	public DayServer(int version = 101, int dayLength = 86400)
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		url = "http://127.0.0.1:" + port + "/";
		string dll = Path.Combine(Path.GetDirectoryName(Engine.Settings("InputManager.json")), "..", "stubs", "DayServer", "bin", "Debug", "net10.0", "DayServer.dll");
		m_process = Process.Start(new ProcessStartInfo("dotnet", $"{dll} --port {port} --version {version} --day-length {dayLength}") { RedirectStandardOutput = true });
		m_process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
		m_process.BeginOutputReadLine();
		AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
		for (int i = 0; i < 500 && Logged("listening") == null; i++) System.Threading.Thread.Sleep(10);
	}

	public string Logged(string text) { lock (log) return log.FirstOrDefault(l => l.Contains(text)); }
	public void Dispose() { if (!m_process.HasExited) { m_process.Kill(); m_process.WaitForExit(); } }
}
