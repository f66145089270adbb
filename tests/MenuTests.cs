/*
 * Drives the MENU with keys and the mouse, and checks its rows, submenus, option values and saved
 * preferences. Each screen line carries an "  @(x,y)" position suffix. Rows cuts that suffix off
 * for comparison, and Hover parses it to place the mouse. Press taps each key for one frame and
 * then waits 120 frames, so the buttons have slid in before the next check. Click combines Hover
 * with a Mouse0 press and returns the clicked row as it reads afterwards.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// Keeps only the text before the first "  @".
	/// </summary>
	internal static string[] Rows() { return Program.ScreenLines().Select(l => l.Split("  @")[0]).ToArray(); }

	internal static void Press(params KeyCode[] keys)
	{
		foreach (KeyCode key in keys) Harness.Hold(key);
		Harness.Step(120);
	}

	/// <summary>Moves the mouse over the row that starts with the text.</summary>
	static void Hover(string text)
	{
		string row = Program.ScreenLines().First(l => l.StartsWith(text));
		// Takes what lies between the last "@(" and the closing character. A row ending
		// "@(120,40)" yields "120" and "40".
		string[] xy = row[(row.LastIndexOf("@(") + 2)..^1].Split(',');
		Input.SetMousePosition(new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), 0));
		Harness.Step(2);
	}

	/// <summary>Clicks the row that starts with the text and returns that row afterwards.</summary>
	static string Click(string text)
	{
		Hover(text);
		Press(KeyCode.Mouse0);
		// Matches on the text before ':', so an option row is found again after its value changes,
		// for example "SOUND:60%" is found by "SOUND".
		return Rows().FirstOrDefault(l => l.StartsWith(text.Split(':')[0]));
	}

	[Fact]
	public void MenuKeysMoveTheSelectionAndFirePicksIt()
	{
		using Harness game = new Harness();
		game.Title();
		// Fire before the buttons have slid in does nothing.
		Harness.Hold(KeyCode.Escape);
		Press(KeyCode.Space);
		// The main MENU shows a header row and then six buttons, starting at RESUME.
		Assert.Equal(new[] { "MENU", "RESUME [ESC]", "CONTROLS", "OPTIONS", "RANKING", "CREDITS", "QUIT" }, Rows());
		Press(KeyCode.DownArrow, KeyCode.Space);
		Assert.True(Harness.Shows("KEYBOARD"));
		Press(KeyCode.Space);
		// From the CONTROLS submenu, five S presses and one W make a net move of four rows down
		// before Space.
		Press(KeyCode.S, KeyCode.S, KeyCode.S, KeyCode.S, KeyCode.S, KeyCode.W, KeyCode.Space);
		Assert.True(Harness.Shows("TESTING"));
		// Back in the MENU, thrust does not launch; Esc goes back to the title and opens the MENU again.
		Press(KeyCode.Space);
		Harness.Hold(KeyCode.W, 10);
		Assert.False(GameManager.isActive);
		Press(KeyCode.Escape);
		Assert.True(Harness.Shows("VERSION"));
		Press(KeyCode.Escape);
		// Three S, one Up and three more S give a net move of five rows down from RESUME, which
		// lands on QUIT.
		Press(KeyCode.S, KeyCode.S, KeyCode.S, KeyCode.UpArrow, KeyCode.S, KeyCode.S, KeyCode.S, KeyCode.Space);
		Assert.True(Engine.quitRequested);
	}

	[Fact]
	public void MenuWorksWithTheMouseAndTheRunWaitsUntilResume()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		Press(KeyCode.Escape);
		// Leaving a button deselects it, so a click off the buttons does nothing.
		Hover("QUIT");
		Input.SetMousePosition(new Vector3(50, 50, 0));
		Press(KeyCode.Mouse0);
		Assert.True(!Engine.quitRequested && Harness.Shows("CREDITS"));
		Click("OPTIONS");
		// Skip(1) drops the header and Take(6) takes the six option rows. Each click must change
		// its row, and the run stays paused throughout.
		foreach (string option in Rows().Skip(1).Take(6).ToArray())
		{
			Assert.NotEqual(option, Click(option));
			Assert.False(GameManager.isActive);
		}
		Click("MENU");
		Click("CONTROLS");
		Assert.True(Harness.Shows("KEYBOARD"));
		Click("MENU");
		Assert.False(GameManager.isActive);
		Click("RESUME");
		Assert.True(GameManager.isActive);
		Assert.Empty(Rows());
	}

	[Fact]
	public void OptionsCycleShowTheirValueAndAreKept()
	{
		using Harness game = new Harness();
		game.Title();
		Press(KeyCode.Escape);
		Press(KeyCode.S, KeyCode.S, KeyCode.Space);
		// One Space on the first option, then one S and one Space for each next row: every option
		// is stepped once.
		Press(KeyCode.Space, KeyCode.S, KeyCode.Space, KeyCode.S, KeyCode.Space, KeyCode.S, KeyCode.Space, KeyCode.S, KeyCode.Space, KeyCode.S, KeyCode.Space);
		string[] values = { "RESOLUTION:FULLSCREEN", "QUALITY:LOW", "POSTPROCESS:MIN", "SOUND:60%", "MUSIC:30%", "CAMSHAKE:OFF" };
		Assert.Equal(values, Rows().Skip(1).Take(6));
		Assert.Equal(0.3f, Harness.Find<Music>().m_audio.volume, 3);
		// The chosen values must also be written to PlayerPrefs.txt in the test's data folder.
		string prefs = File.ReadAllText(Path.Combine(game.dir, "PlayerPrefs.txt"));
		foreach (string kept in new[] { "Fullscreen mode=1", "Quality=0", "pp=0", "volume=6", "music=3", "camShake=2" })
			Assert.Contains(kept, prefs);
		// After a reload, the options menu must show the same values.
		Harness.Hold(KeyCode.R);
		Assert.True(Harness.StepUntil(() => Harness.Shows("TO LAUNCH"), 3000, 2));
		Press(KeyCode.Escape);
		Press(KeyCode.S, KeyCode.S, KeyCode.Space);
		Assert.Equal(values, Rows().Skip(1).Take(6));
	}

	[Theory]
	[InlineData(0, 2, "RESOLUTION:854x480")]
	[InlineData(0, 3, "RESOLUTION:1280x720")]
	[InlineData(1, 3, "QUALITY:HIGH")]
	[InlineData(3, 6, "SOUND:OFF")]
	[InlineData(4, 9, "MUSIC:OFF")]
	[InlineData(4, 10, "MUSIC:10%")]
	[InlineData(5, 2, "CAMSHAKE:HALF")]
	/// <summary>Pressing the option of a row a number of times shows the value, wrapped around.</summary>
	public void OptionsWrapAround(int row, int presses, string shown)
	{
		using Harness game = new Harness();
		game.Title();
		Press(KeyCode.Escape);
		Press(KeyCode.S, KeyCode.S, KeyCode.Space);
		// Moves down row times, then presses Space presses times. Rows()[row + 1] skips the
		// header.
		Press(Enumerable.Repeat(KeyCode.S, row).Concat(Enumerable.Repeat(KeyCode.Space, presses)).ToArray());
		Assert.Equal(shown, Rows()[row + 1]);
		// The music's AudioSource is disabled only when the music option shows OFF.
		Assert.Equal(shown != "MUSIC:OFF", Harness.Find<Music>().m_audio.enabled);
	}
}
