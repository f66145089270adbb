// The start: registers the scene with the engine stand-in, runs frames at 60 per second of real
// time, takes typed commands on standard input and prints what is on screen after each one.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
	const float FRAME = 1 / 60f;
	const string HELP = "commands: hold KEY[+KEY...] [FRAMES] | press KEY | mouse X Y | wait [FRAMES] | overlay on|off | quit";

	public static int Main(string[] args)
	{
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--server") Scene.serverURL = args[i + 1];

		BlockingCollection<string> lines = new BlockingCollection<string>();
		new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();

		Engine.RegisterScene(Scene.Build);
		Engine.LoadFirstScene();
		Console.WriteLine(HELP);
		Stopwatch clock = Stopwatch.StartNew();
		long frames = 0;
		// The frames a command still runs, and the keys it holds meanwhile.
		int busy = 0;
		List<KeyCode> held = new List<KeyCode>();
		while (!Engine.quitRequested)
		{
			if (busy == 0 && held.Count > 0)
			{
				// Keys go up for a frame before the next command, so two presses stay two.
				foreach (KeyCode key in held) Input.SetKey(key, false);
				held.Clear();
			}
			else if (busy == 0)
			{
				if (lines.IsCompleted) break;
				if (lines.TryTake(out string line))
				{
					if ((busy = Run(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries), held)) < 0) break;
					foreach (KeyCode key in held) Input.SetKey(key, true);
				}
			}
			Engine.Step(FRAME);
			frames++;
			if (busy > 0 && --busy == 0) Print();
			int ahead = (int)(frames * FRAME * 1000 - clock.ElapsedMilliseconds);
			if (ahead > 0) Thread.Sleep(ahead);
		}
		return 0;
	}

	/// <summary>Starts a command; returns the frames it runs.</summary>
	static int Run(string[] words, List<KeyCode> held)
	{
		try
		{
			switch (words.Length > 0 ? words[0] : string.Empty)
			{
				case "hold":
					held.AddRange(words[1].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)));
					return words.Length > 2 ? int.Parse(words[2]) : 1;
				case "press":
					held.Add(Enum.Parse<KeyCode>(words[1], true));
					return 1;
				case "mouse":
					Input.SetMousePosition(new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0));
					return 1;
				case "wait":
					return words.Length > 1 ? int.Parse(words[1]) : 60;
				case "overlay":
					Steamworks.SteamAPI.SetOverlay(words[1] == "on");
					return 1;
				case "quit":
					return -1;
			}
		}
		catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException) { }
		Console.WriteLine(HELP);
		return 0;
	}

	static void Print()
	{
		Console.WriteLine(string.Format("--- {0:0.0} s ---", Time.unscaledTime));
		foreach (string line in ScreenLines()) Console.WriteLine("  " + line);
		Console.WriteLine("units: " + string.Join(" | ", UnityEngine.Object.FindObjectsOfType<BaseUnit>().Where(u => u.isAlive)
			.Select(u => string.Format("{0} @({1:0},{2:0}) hull {3}", u.m_label, Pixel(u.position).x, Pixel(u.position).y, u.m_hull))));
	}

	static Vector3 Pixel(Vector3 world) { return Vector3.Scale(Camera.main.WorldToViewportPoint(world), new Vector3(UnityEngine.Screen.width, UnityEngine.Screen.height, 0)); }

	/// <summary>
	/// The texts on screen, top to bottom: active text meshes whose renderer is on, those at one
	/// height joined in a row, each row with its pixel position.
	/// </summary>
	public static List<string> ScreenLines()
	{
		return UnityEngine.Object.FindObjectsOfType<TextMesh>()
			.Where(t => t.text.Length > 0 && (t.GetComponent<MeshRenderer>() == null || t.GetComponent<MeshRenderer>().enabled))
			.Select(t => (t.text, p: Pixel(t.transform.position)))
			.GroupBy(t => Mathf.RoundToInt(t.p.y))
			.OrderByDescending(g => g.Key)
			.Select(g => string.Join("  ", g.OrderBy(t => t.p.x).Select(t => t.text.Replace("\n", " "))) + string.Format("  @({0:0},{1})", g.Min(t => t.p.x), g.Key))
			.ToList();
	}
}
