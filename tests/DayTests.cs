/*
 * Drives the title screen, the daily cycle and the end of a run through the Harness. The service's
 * saved state is seeded into and read back from steam.json in the harness directory, and day data
 * comes from a DayServer or a bare HttpListener. Tests seed stats, start the title with an
 * optional server URL, then step frames until text appears in Program.ScreenLines. They then check
 * stats, achievements and leaderboard entries. Day numbers are GameManager.systemTime divided by
 * the seconds in a day, so seeded values are built relative to Today.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>Start-up, the day, launch, end of run and restart (jobs 1, 2, 3, 11, 12).</summary>
public class DayTests
{
	static DayServer s_old;
	/// <summary>
	/// A shared server, made on first use, that reports version 100 against the game's 101. Tests
	/// use it to trigger the wrong-version path.
	/// </summary>
	static DayServer Old { get { return s_old ?? (s_old = new DayServer(100)); } }
	static int Today { get { return GameManager.systemTime / 86400; } }
	/// <summary>
	/// The whole screen joined into one string, used as the failure message so a failing assertion
	/// shows what was on screen.
	/// </summary>
	static string Screen { get { return string.Join("\n", Program.ScreenLines()); } }
	/// <summary>
	/// Steps up to 120 times for the text to appear and returns whether it did.
	/// </summary>
	static bool Sees(string text) { return Harness.StepUntil(() => Harness.Shows(text), 120, 2); }
	static int DayID() { return Harness.Find<GameManager>().m_dayID; }

	/// <summary>A URL on 127.0.0.1 where nothing listens.</summary>
	static string Closed()
	{
		// Port 0 lets the system pick a free port. Stopping the listener frees it, so the URL
		// points at a port with nothing listening.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return "http://127.0.0.1:" + port + "/";
	}

	/// <summary>Writes the service's file as an earlier session left it (single quotes for double).</summary>
	static void Seed(Harness game, string stats, string boards = "", string achievements = "")
	{
		// Lets callers write JSON with single quotes inside C# strings. Every quote is turned into
		// a double quote before writing.
		File.WriteAllText(Path.Combine(game.dir, "steam.json"), ("{ 'stats': {" + stats + "}, 'achievements': [" + achievements + "], 'leaderboards': [" + boards + "] }").Replace('\'', '"'));
	}

	/// <summary>A board where the local user stands at the position given.</summary>
	static string Board(string name, int position)
	{
		string entries = "{'user':76561190000000001,'name':'me','score':1000,'order':0}";
		// The local user scores 1000 and every other entry scores more. For position 3 this adds
		// entries scoring 1001 and 1002, putting the user third.
		for (int i = 1; i < position; i++) entries += ",{'user':" + i + ",'name':'p','score':" + (1000 + i) + ",'order':" + i + "}";
		return "{'name':'" + name + "','entries':[" + entries + "]}";
	}

	static JsonElement Entries(Harness game, string board)
	{
		JsonElement root = JsonDocument.Parse(File.ReadAllText(Path.Combine(game.dir, "steam.json"))).RootElement;
		// First throws if no board has that name, so a missing board fails the test.
		return root.GetProperty("leaderboards").EnumerateArray().First(b => b.GetProperty("name").GetString() == board).GetProperty("entries");
	}

	/// <summary>One jet shot down, one shot fired, then the craft destroyed by the other jet; waits for the results.</summary>
	static void EndRun()
	{
		AIAngel[] jets = Harness.FindAll<AIAngel>();
		// The client shoots down the first jet, giving one kill. Two held frames then fire one
		// shot for the accuracy figure.
		jets[0].m_critical.OnDamage(BaseUnit.client, 10, 0);
		Harness.Hold(KeyCode.Space, 2);
		Angel craft = Harness.Find<Angel>();
		Critical hull = Harness.Find<AngelBody>().m_critical;
		// Damage is applied again on every step until the craft dies, so any invulnerable period
		// after launch is outlasted.
		Assert.True(Harness.StepUntil(() => { hull.OnDamage(jets[1], 10, 0); return craft.isDead; }, 600));
		Assert.True(Harness.StepUntil(() => Harness.Shows("RESTART [ESC]"), 1200), Screen);
	}

	/// <summary>Waits until rows start with each of the patterns (lines slide in one after another, some blink).</summary>
	static void SeesAll(params string[] patterns)
	{
		// Each pattern is anchored to the start of a line. All patterns must match at once, which
		// covers lines that slide in late or blink.
		Assert.True(Harness.StepUntil(() => patterns.All(p => Program.ScreenLines().Any(l => Regex.IsMatch(l, "^" + p))), 120, 2), Screen);
	}

	/// <summary>Rows matching the patterns, each found below the one before; returns their pixel y.</summary>
	static float[] Rows(params string[] patterns)
	{
		SeesAll(patterns);
		List<string> lines = Program.ScreenLines();
		int at = -1;
		return patterns.Select(p =>
		{
			// Each search starts after the previous match, so the returned rows are in screen
			// order.
			at = lines.FindIndex(at + 1, l => Regex.IsMatch(l, "^" + p));
			Assert.True(at >= 0, p + " not below the rows before it\n" + Screen);
			// Takes the number between a line's last comma and its final character as the row's y.
			return float.Parse(lines[at][(lines[at].LastIndexOf(',') + 1)..^1]);
		}).ToArray();
	}

	[Fact]
	public void TitleShowsTheDayFromTheServer()
	{
		using Harness game = new Harness();
		game.Title();
		Assert.True(SteamInterface.initialized);
		Assert.Equal(Today, DayID());
		// No one has posted on today's board yet.
		Assert.Equal(0, Entries(game, "day" + Today).GetArrayLength());
		SeesAll("FURIOUS ANGELS", @"VERSION 1\.01", Environment.UserName.ToUpper() + "  RANK 0", @"0 DAYS \| 0 KILLS", "NEW DAY AND RANK UPGRADE IN", @"\d\d:\d\d:\d\d ", @"\[MOUSE R \| UP, W \| STICK UP]", "TO LAUNCH", @"\[TIP] ");
		Match clock = Program.ScreenLines().Select(l => Regex.Match(l, @"^(\d\d):(\d\d):(\d\d) ")).FirstOrDefault(m => m.Success);
		Assert.True(clock != null, Screen);
		// The countdown is turned into seconds, so 01:00:00 gives 3600. It must sit within -2 to
		// 10 seconds of dayTimeLeft.
		int left = int.Parse(clock.Groups[1].Value) * 3600 + int.Parse(clock.Groups[2].Value) * 60 + int.Parse(clock.Groups[3].Value);
		Assert.InRange(GameManager.dayTimeLeft - left, -2, 10);
		Assert.False(Sees("WARNING"), Screen);
	}

	/// <summary>The "down" case also has a cached day that is over, so no day is known.</summary>
	[Theory]
	[InlineData("steam", "WARNING: STEAM CANNOT INITIALIZE")]
	[InlineData("version", "WARNING: WRONG GAME VERSION - CHECK FOR UPDATES")]
	[InlineData("down", "WARNING: SERVER UNREACHABLE")]
	public void TitleWarnsOfWhatIsWrong(string fault, string warning)
	{
		using Harness game = new Harness();
		// The cached day 5 ended at time 100, long past, so only a reachable server can give a
		// current day.
		Seed(game, "'statsVersion':3,'dayID':5,'dayStartTime':10,'dayEndTime':100,'dayGameVersion':101");
		Steamworks.SteamAPI.simulateNotRunning = fault == "steam";
		game.Title(fault == "down" ? Closed() : fault == "version" ? Old.url : null);
		Assert.True(Sees(warning), Screen);
		// Only the unreachable case leaves dayID at 0. The other two still get today's day from a
		// server.
		Assert.Equal(fault == "down" ? 0 : Today, DayID());
	}

	[Fact]
	public void ServerDownUsesTheCachedDayWhileItLasts()
	{
		using Harness game = new Harness();
		int now = GameManager.systemTime;
		// A cached day 42 that started a minute ago and ends in an hour. With the server closed it
		// must still be used.
		Seed(game, $"'statsVersion':3,'dayID':42,'dayStartTime':{now - 60},'dayEndTime':{now + 3600},'dayGameVersion':101");
		game.Title(Closed());
		Assert.Equal(42, DayID());
		// One hour left shows as 01:00:00 or, a moment later, 00:59:xx.
		SeesAll("(00:59:|01:00:00)");
		Assert.False(Sees("WARNING"), Screen);
	}

	[Fact]
	public void NewDayUpgradesTheRankFromYesterdaysBoard()
	{
		using Harness game = new Harness();
		int yesterday = Today - 1;
		// Yesterday's day ended at the start of today and the user topped its board. There are 250
		// day kills, 4 days played and 50 earlier kills.
		Seed(game, $"'statsVersion':3,'dayID':{yesterday},'dayEndTime':{Today * 86400},'dayGameVersion':101,'dayKills':250,'dayRuns':3,'daysPlayed':4,'kills':50", Board("day" + yesterday, 1));
		game.Title();
		// Rank 102 is 100 for first place plus 2 for the kills. Days become 4+1 = 5 and kills
		// 50+250 = 300.
		SeesAll("RANK UPGRADE", @"> FINISH THE DAY #1 \[\+100]", @"> 250 KILLS \[\+2]", Environment.UserName.ToUpper() + "  RANK 102", @"5 DAYS \| 300 KILLS");
		Assert.True(SteamInterface.GetAchievement("furious"));
		// The new day resets the per-day stats, and the ranking board holds the new rank with days
		// and kills as details.
		Assert.Equal(new[] { Today, 0, 0 }, new[] { "dayID", "dayRuns", "dayKills" }.Select(SteamInterface.GetStat));
		JsonElement ranking = Entries(game, "ranking")[0];
		Assert.Equal(102, ranking.GetProperty("score").GetInt32());
		Assert.Equal(new[] { 5, 300 }, ranking.GetProperty("details").EnumerateArray().Select(d => d.GetInt32()));
	}

	/// <summary>The MENU's RANKING shows the board's rows, none before a new day has put the user on it.</summary>
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void RankingShowsTheBoardAndGoesBackToTheMenu(bool newDay)
	{
		using Harness game = new Harness();
		if (newDay)
			Seed(game, $"'statsVersion':3,'dayID':{Today - 1},'dayEndTime':{Today * 86400},'dayGameVersion':101,'dayKills':2,'kills':0", Board("day" + (Today - 1), 1));
		game.Title();
		MenuTests.Press(KeyCode.Escape);
		// Escape opens the menu. Three presses of S move down to the ranking item and Space opens
		// it.
		MenuTests.Press(KeyCode.S, KeyCode.S, KeyCode.S, KeyCode.Space);
		Assert.True(Harness.StepUntil(() => Harness.Shows("MENU  @"), 120, 2), Screen);
		Harness.Step(60);
		// Without a new day the user is not on the board, so only the MENU row shows.
		Assert.Equal(newDay ? new[] { "#1 " + Environment.UserName.ToUpper() + "  RANK 100", "1 DAY | 2 KILLS", "MENU" } : new[] { "MENU" }, MenuTests.Rows());
		Harness.Hold(KeyCode.Space);
		Assert.True(Sees("RESUME [ESC]"), Screen);
	}

	[Theory]
	[InlineData(1, 100)]
	[InlineData(2, 25)]
	[InlineData(10, 25)]
	[InlineData(11, 5)]
	[InlineData(100, 5)]
	[InlineData(101, 1)]
	public void RankPointsGoByYesterdaysPosition(int position, int points)
	{
		using Harness game = new Harness();
		int yesterday = Today - 1;
		// 99 day kills is too few to earn a kill bonus, so only the position line should appear.
		Seed(game, $"'statsVersion':3,'dayID':{yesterday},'dayEndTime':{Today * 86400},'dayGameVersion':101,'dayKills':99", Board("day" + yesterday, position));
		game.Title();
		Assert.True(Sees($"> FINISH THE DAY #{position} [+{points}]"), Screen);
		Assert.False(Harness.Shows("KILLS ["), Screen);
		Assert.Equal(points, SteamInterface.GetStat("rank"));
		// The elite achievement follows positions 2 to 10 only, not first place.
		Assert.Equal(position > 1 && position <= 10, SteamInterface.GetAchievement("elite"));
	}

	[Theory]
	[InlineData(2, 0)]
	[InlineData(3, 7)]
	public void StatsOfAnotherVersionAreReset(int version, int rank)
	{
		using Harness game = new Harness();
		// Seeds rank 7 and the elite achievement under the given stats version.
		Seed(game, $"'statsVersion':{version},'rank':7", "", "'elite'");
		game.Title();
		Assert.Equal(3, SteamInterface.GetStat("statsVersion"));
		Assert.Equal(rank, SteamInterface.GetStat("rank"));
		// Version 2 is reset to 3, clearing rank and achievement. Version 3 is kept as it was.
		Assert.Equal(rank > 0, SteamInterface.GetAchievement("elite"));
	}

	/// <summary>Replies served by a listener of the test: unknown keys, text past the last ';' and bad numbers.</summary>
	[Theory]
	[InlineData("dayID=5;foo=1;dayID=abc;dayStart=5;dayEnd=9;version=101;junk", 0, "WARNING: SERVER UNREACHABLE")]
	[InlineData("x;foo=1;dayID=77;dayStart=5;dayEnd=2000000000;version=101;dayID=78", 77, "NEW DAY AND RANK UPGRADE IN")]
	[InlineData("dayID=77;dayEnd=2000000000;version=1o1;", 77, "WARNING: WRONG GAME VERSION")]
	public void ServerRepliesAreReadKeyByKey(string reply, int dayID, string shown)
	{
		string url = Closed();
		HttpListener server = new HttpListener();
		server.Prefixes.Add(url);
		server.Start();
		Task.Run(() =>
		{
			// Answers every request with the same reply until Close makes GetContext throw, which
			// ends the loop.
			try { while (true) { HttpListenerContext c = server.GetContext(); c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(reply)); c.Response.Close(); } }
			catch (Exception) { }
		});
		// the day bounds are static: put them back for the tests after this one
		FieldInfo[] bounds = new[] { "s_dayStartTime", "s_dayEndTime" }.Select(f => typeof(GameManager).GetField(f, BindingFlags.Static | BindingFlags.NonPublic)).ToArray();
		// Saves the static day bounds so the finally block can restore them whatever the test
		// does.
		object[] before = bounds.Select(f => f.GetValue(null)).ToArray();
		try
		{
			using Harness game = new Harness();
			game.Title(url);
			Assert.Equal(dayID, DayID());
			Assert.True(Sees(shown), Screen);
		}
		finally
		{
			server.Close();
			for (int i = 0; i < bounds.Length; i++) bounds[i].SetValue(null, before[i]);
		}
	}

	/// <summary>Two launches on one day draw the same table; another day draws another.</summary>
	[Fact]
	public void ThrustOnTheTitleLaunchesARunSeededByTheDay()
	{
		int[] first = null;
		KeyCode[] keys = { KeyCode.W, KeyCode.Mouse1, KeyCode.W };
		for (int run = 0; run < keys.Length; run++)
		{
			using Harness game = new Harness();
			game.Title();
			GameManager manager = Harness.Find<GameManager>();
			// Moves the third run to another day, so its table must differ.
			if (run == 2) manager.m_dayID++;
			// the first wave's panel clears the HUD too; without it only the launch does
			if (run == 1) manager.m_onStart.GetComponent<WaveSimple>().m_printMessage = false;
			Assert.False(manager.m_onStart.activeSelf);
			Harness.Hold(keys[run], 10);
			Assert.True(GameManager.isActive, keys[run].ToString());
			Assert.True(manager.m_onStart.activeSelf);
			Assert.False(Harness.Shows("FURIOUS ANGELS") || Harness.Shows("TO LAUNCH"), Screen);
			int[] table = Harness.Get<int[]>(manager, "m_randomNumber");
			// A table with more than 900 distinct values rules out an empty or constant table.
			Assert.True(table.Distinct().Count() > 900);
			if (run == 0) first = table.ToArray();
			else Assert.Equal(run == 1, first.SequenceEqual(table));
		}
	}

	[Fact]
	public void RandomRangeKeepsToItsBounds()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		// Equal bounds give back that bound.
		Assert.Equal(5, GameManager.RandomRange(5, 5));
		// 300 draws are enough for both directions to hit every value from 3 to 9.
		int[] rising = Enumerable.Range(0, 300).Select(i => GameManager.RandomRange(3, 10)).ToArray();
		int[] falling = Enumerable.Range(0, 300).Select(i => GameManager.RandomRange(10, 3)).ToArray();
		// min + n % span going up; max + n % span going down, so both cover 3..9
		Assert.Equal(Enumerable.Range(3, 7), rising.Distinct().OrderBy(v => v));
		Assert.Equal(Enumerable.Range(3, 7), falling.Distinct().OrderBy(v => v));
	}

	[Theory]
	[InlineData(101)]
	[InlineData(100)]
	public void LosingTheCraftShowsTheResultsAndPostsTheScore(int version)
	{
		using DayServer server = new DayServer(version);
		using Harness game = new Harness();
		game.Title(server.url);
		game.Launch();
		EndRun();
		foreach (string text in new[] { "CRAFT LOST", "NEW BEST SCORE!", "KILLS", "> 1 JET", "TIME", "ACCURACY", "RESTART [ESC]" })
			Assert.True(Harness.Shows(text), text + "\n" + Screen);
		// Only a server reporting the game's own version, 101, accepts the score.
		bool upload = version == 101;
		Assert.Equal(upload ? 1 : 0, SteamInterface.GetStat("dayRuns"));
		Assert.Equal(upload ? 1 : 0, SteamInterface.GetStat("dayKills"));
		Assert.Equal(upload ? 1 : 0, Entries(game, "day" + Today).GetArrayLength());
		Assert.Equal(upload, Harness.StepUntil(() => server.Logged("setScore:") != null, 300, 2));
		// The upload carries today's day, one kill and one run.
		if (upload) Assert.Matches($"dayID={Today} .*kills=1 .*runs=1$", server.Logged("setScore:"));
		Assert.Equal(!upload, Sees("WARNING: CANNOT UPLOAD SCORE - WRONG VERSION"));
	}

	[Fact]
	public void EscAfterTheEndReloadsTheSceneButNotTheService()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		EndRun();
		// Reads the best-score value from the line after the NEW BEST SCORE! header, up to its
		// first double space.
		string best = Program.ScreenLines().SkipWhile(l => !l.StartsWith("NEW BEST SCORE!")).ElementAt(1).Split("  ")[0];
		GameManager ended = Harness.Find<GameManager>();
		SteamManager steam = Harness.Find<SteamManager>();
		SteamInterface service = Harness.Find<SteamInterface>();
		Harness.Hold(KeyCode.Escape);
		Assert.True(Harness.StepUntil(() => Harness.Shows("TO LAUNCH"), 600, 2), Screen);
		// Escape rebuilds the GameManager, but the service objects carry over, so the title can
		// list the new best score.
		Assert.NotSame(ended, Harness.Find<GameManager>());
		Assert.Same(steam, Harness.Find<SteamManager>());
		Assert.Same(service, Harness.Find<SteamInterface>());
		Assert.True(Sees($"#1 {Environment.UserName.ToUpper()}  {best}"), best + "\n" + Screen);
		// the restart key in the middle of a run
		game.Launch();
		GameManager running = Harness.Find<GameManager>();
		// R restarts in the middle of a run as well.
		Harness.Hold(KeyCode.R);
		Assert.True(Harness.StepUntil(() => Harness.Shows("TO LAUNCH"), 600, 2), Screen);
		Assert.NotSame(running, Harness.Find<GameManager>());
	}

	/// <summary>Issue 6: HUD lines stand in print order, top to bottom, with a gap at each blank line.</summary>
	[Fact]
	public void HudLinesStandInPrintOrderWithGapsAtBlankLines()
	{
		using Harness game = new Harness();
		game.Title();
		float[] y = Rows("FURIOUS ANGELS", "VERSION 1.01", Environment.UserName.ToUpper(), "NEW DAY AND RANK UPGRADE IN", @"\d\d:\d\d:\d\d ", @"\[MOUSE R", "TO LAUNCH", @"\[TIP]");
		// Screen y shrinks downward. The gap between the version and user lines is wider than the
		// gap between the countdown header and the clock, because a blank line separates them.
		Assert.True(y[1] - y[2] > y[3] - y[4], Screen);
		game.Launch();
		EndRun();
		y = Rows("CRAFT LOST", "NEW BEST SCORE!", @"\d+\.\d\d ", "KILLS", "1 ", "> 1 JET", "TIME", @"\d\d:\d\d ", "ACCURACY", @"\d+% ", @"RESTART \[ESC]");
		// The blank line between the kills block and TIME makes that gap wider than the one
		// between KILLS and its count.
		Assert.True(y[5] - y[6] > y[3] - y[4], Screen);
	}
}
