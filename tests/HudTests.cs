/*
 * Checks the HUD and the small display components by driving them through Harness and reading
 * either Program.ScreenLines or component fields. Most tests load the scene with Title and add
 * Launch when they need a run. The board, input, timer and sprite test builds its components with
 * Harness.Make and sets their fields before SetActive(true), so the fields are in place when each
 * component switches on. Screen-line checks use substring matching through Harness.Shows.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class HudTests
{
	[Fact]
	public void HudLinesSlideInOneAfterAnotherBlinkFadeAndExpire()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		// Clears the messages printed at launch, so a and b are the only lines.
		HUD.Clear();
		HUD.NewLine();
		HUDElement a = HUD.Print("A");
		Assert.Equal(0, a.transform.localPosition.z, 3);
		HUD.NewLine();
		HUDElement b = HUD.PrintBig("B");
		b.blink = true;
		Assert.Equal(3, a.transform.localPosition.z - b.transform.localPosition.z, 3);
		// Lines slide in along x. a must reach 0 while b is still above 0, so the lines arrive one
		// after another.
		Assert.True(Harness.StepUntil(() => a.transform.localPosition.x == 0, 60));
		Assert.True(b.transform.localPosition.x > 0);
		Assert.True(Harness.StepUntil(() => b.transform.localPosition.x == 0, 60));
		// Samples b's text over 60 frames. Blinking must produce both shown and hidden frames.
		bool[] shown = Enumerable.Range(0, 60).Select(i => { Harness.Step(); return b.m_textMesh.enabled; }).ToArray();
		Assert.Contains(true, shown);
		Assert.Contains(false, shown);
		// The world text with a 0.5 s life (30 frames) is alive at 25 frames and gone at 35. The
		// one with a life of 0 survives the whole test.
		TextMesh world = HUD.PrintWorld("+9", Vector3.zero, 0.5f), kept = HUD.PrintWorld("+1", Vector3.zero, 0);
		// After Fade(1), screen lines survive 25 frames but are gone by 65, just past one second.
		HUD.Fade(1);
		Harness.Step(25);
		Assert.True(world && a);
		Harness.Step(10);
		Assert.False(world);
		Harness.Step(30);
		Assert.False(a || b);
		Assert.True(kept);
	}

	[Fact]
	public void WarningsAndEventsPrintDuringTheRunOnly()
	{
		using Harness game = new Harness();
		game.Title();
		GameManager manager = Harness.Find<GameManager>();
		// Before launch, the warning and the event print nothing and the title's VERSION line
		// stays.
		manager.PrintWarning("LOW FUEL");
		manager.OnEvent("armored");
		Harness.Step(30);
		Assert.True(Harness.Shows("VERSION") && !Harness.Shows("LOW FUEL"));
		game.Launch();
		manager.PrintWarning("LOW FUEL");
		Harness.Step(30);
		Assert.True(Harness.Shows("WARNING") && Harness.Shows("LOW FUEL"));
		// After 160 more frames, the warning has expired and the screen is empty.
		Harness.Step(160);
		Assert.Empty(Program.ScreenLines());
		GameManager.shotsFired = 4;
		// One hit out of four shots, so the event must print 25%.
		GameManager.shotsImpacted = 1;
		manager.OnEvent("baptized");
		Harness.Step(30);
		Assert.True(Harness.Shows("ACCURACY") && Harness.Shows("25%"));
		HUD.Clear();
		// After Clear, these two events print nothing. Their achievements still appear once
		// EndGame runs. The armored event was sent on the title screen and never counts.
		manager.OnEvent("baptized");
		manager.OnEvent("inevitable");
		Harness.Step(30);
		Assert.Empty(Program.ScreenLines());
		manager.EndGame("TEST");
		// Waits up to 4000 frames for the end of the run to unlock the achievement.
		Assert.True(Harness.StepUntil(() => SteamInterface.GetAchievement("baptized"), 4000));
		Assert.True(SteamInterface.GetAchievement("inevitable"));
		Assert.False(SteamInterface.GetAchievement("armored"));
	}

	[Fact]
	public void MarkerAndArrowPointAtOffScreenTargets()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		BaseUnit client = BaseUnit.client, jet = Harness.Find<AIAngel>();
		HUD3DTarget marker = Harness.Make<HUD3DTarget>(typeof(HUD3DTarget).Name);
		marker.m_target = jet.transform;
		marker.m_sprite = new GameObject("Sprite");
		marker.m_sprite.SetActive(false);
		marker.gameObject.SetActive(true);
		client.m_target = jet;
		// The jet is 300 units to the side, out of view. The marker and the arrow must sit 50
		// units from the client toward it; with the client at the origin, that is (50, 0, 0).
		jet.transform.position = client.position + new Vector3(300, 0, 0);
		Harness.Step();
		Vector3 toward = client.position + (jet.position - client.position).normalized * 50;
		Assert.True(Vector3.Distance(toward, marker.m_sprite.transform.position) < 0.1f);
		// The arrow renderer is a private field, so it is read through reflection.
		MeshRenderer arrow = Harness.Get<MeshRenderer>(Harness.Find<ClientControls>(), "m_arrowMesh");
		Assert.True(arrow.enabled && Vector3.Distance(toward, arrow.transform.position) < 0.1f);
		// At 10 units straight ahead, the jet is in view, so both the marker and the arrow hide.
		jet.transform.position = client.position + new Vector3(0, 0, 10);
		Harness.Step();
		Assert.False(marker.m_sprite.activeSelf || arrow.enabled);
		jet.transform.position = client.position + new Vector3(0, -300, 0);
		Harness.Step();
		Assert.False(marker.m_sprite.activeSelf); // far but in view
		ClientControls.ShowText("HINT", "LABEL");
		Harness.Step();
		Assert.True(Harness.Shows("HINT") && Harness.Shows("LABEL"));
		// A plain ShowText expires within 190 frames. With the third argument true, the text stays
		// until an empty ShowText replaces it.
		Harness.Step(190);
		Assert.False(Harness.Shows("HINT"));
		ClientControls.ShowText("STAY", "", true);
		Harness.Step(190);
		Assert.True(Harness.Shows("STAY"));
		ClientControls.ShowText("");
		Harness.Step();
		Assert.False(Harness.Shows("STAY"));
	}

	[Fact]
	public void BoardInputTimerAndSpriteShowTheirText()
	{
		using Harness game = new Harness();
		HUDBoard board = Harness.Make<HUDBoard>(typeof(HUDBoard).Name);
		board.m_root = new GameObject("Root").transform;
		board.m_player = new GameObject("Row");
		board.m_player.SetActive(false);
		board.m_playerName = new GameObject("Name").AddComponent<TextMesh>();
		board.m_playerName.transform.SetParent(board.m_player.transform, false);
		board.m_colorHighlight = Color.red;
		board.gameObject.SetActive(true);
		board.Clear();
		// Rows are numbered from 1 in the order they are added. The flag colours BOB's name with
		// the highlight colour, and each row sits 1 unit above the last in z.
		board.AddPlayer("ANN", "9", false);
		board.AddPlayer("BOB", "5", true);
		Transform ann = board.m_root.GetChild(0), bob = board.m_root.GetChild(1);
		Assert.Equal("1. ANN", ann.GetChild(0).GetComponent<TextMesh>().text);
		Assert.Equal("2. BOB", bob.GetChild(0).GetComponent<TextMesh>().text);
		Assert.Equal(Color.red, bob.GetChild(0).GetComponent<TextMesh>().color);
		Assert.Equal(1, bob.position.z - ann.position.z, 3);
		board.Clear();
		// The children are gone one frame after Clear, not during the call.
		Harness.Step();
		Assert.Equal(0, board.m_root.childCount);

		HUDTextInput input = Harness.Make<HUDTextInput>(typeof(HUDTextInput).Name);
		input.m_text = input.gameObject.AddComponent<TextMesh>();
		input.m_onEdited = new StringEvent();
		string edited = null;
		input.m_onEdited.AddListener(text => edited = text);
		input.gameObject.SetActive(true);
		Input.Type("ab");
		Harness.Step();
		// TrimEnd strips the '|' cursor the input may draw at the end.
		Assert.Equal("ab", input.m_text.text.TrimEnd('|'));
		// "\b" deletes the last character. "\n" sends the text to m_onEdited and switches the
		// input off.
		Input.Type("\b");
		Harness.Step();
		Assert.Equal("a", input.m_text.text.TrimEnd('|'));
		Input.Type("\n");
		Harness.Step();
		Assert.Equal("a", edited);
		Assert.False(input.gameObject.activeSelf);

		HUDTimer timer = Harness.Make<HUDTimer>(typeof(HUDTimer).Name);
		timer.m_text = timer.gameObject.AddComponent<TextMesh>();
		// 3725.4 s is 1 h 2 min 5.4 s, which shows as 01:02:05. One second later (60 frames) it
		// shows 01:02:04, so fractions are dropped.
		timer.m_endTime = Time.unscaledTime + 3725.4f;
		timer.gameObject.SetActive(true);
		Harness.Step();
		Assert.Equal("01:02:05", timer.m_text.text);
		Harness.Step(60);
		Assert.Equal("01:02:04", timer.m_text.text);

		HUDSprite sprite = Harness.Make<HUDSprite>(typeof(HUDSprite).Name);
		sprite.m_meshFilter = sprite.gameObject.AddComponent<MeshFilter>();
		sprite.m_frames = new[] { new Mesh(), new Mesh(), new Mesh() };
		sprite.gameObject.SetActive(true);
		for (int i = 0; i < 6; i++)
		{
			Harness.Step();
			// The expected frame is round(time × 30) mod 3, that is, 30 frames per second looping
			// over three meshes.
			Assert.Same(sprite.m_frames[Mathf.RoundToInt(Time.time * 30) % 3], sprite.m_meshFilter.mesh);
		}
		sprite.active = false;
		Assert.False(sprite.gameObject.activeSelf);
	}

	[Fact]
	public void MusicPlaysDuringTheRunFadesToTheNextTrackAndMutes()
	{
		using Harness game = new Harness();
		game.Title();
		Music music = Harness.Find<Music>();
		Assert.False(music.m_audio.isPlaying);
		game.Launch();
		Assert.True(music.m_audio.isPlaying);
		// M turns the music's AudioSource off, and a second M brings playback back.
		Harness.Hold(KeyCode.M);
		Assert.False(music.m_audio.enabled);
		Harness.Hold(KeyCode.M);
		Assert.True(music.m_audio.isPlaying);
		GameObject go = new GameObject("Next");
		go.SetActive(false);
		Music next = go.AddComponent<Music>();
		next.m_audio = go.AddComponent<AudioSource>();
		next.m_track = new AudioClip("next", 60);
		// Enabling a second Music crossfades: after 30 frames both volumes lie between 0.01 and
		// 0.19. By 70 frames the old object is off and the new one is at 0.2.
		go.SetActive(true);
		Harness.Step(30);
		Assert.InRange(music.m_audio.volume, 0.01f, 0.19f);
		Assert.InRange(next.m_audio.volume, 0.01f, 0.19f);
		Harness.Step(40);
		Assert.False(music.gameObject.activeSelf);
		Assert.Equal(0.2f, next.m_audio.volume, 3);
		Harness.Hold(KeyCode.Escape);
		Assert.False(next.m_audio.isPlaying);
	}

	[Fact]
	public void SunFollowsTheDayAndF2SetsARandomTime()
	{
		using Harness game = new Harness();
		game.Title();
		// R reloads the scene, so the test waits for the title again.
		Harness.Hold(KeyCode.R);
		Assert.True(Harness.StepUntil(() => Harness.Shows("TO LAUNCH"), 3000, 2));
		Transform sun = Harness.Find<Sun>().transform;
		float t = 1 - GameManager.dayTimeLeftNormalized;
		// Pitch runs from 60 to 15 with 0.5 + 0.5·cos(t·360°), and yaw is t·360. At t = 0 this
		// gives pitch 15 and yaw 0; at t = 0.5 it gives pitch 60 and yaw 180.
		Quaternion day = Quaternion.Euler(Mathf.Lerp(60, 15, 0.5f + Mathf.Cos(t * 360 * Mathf.Deg2Rad) * 0.5f), t * 360, 0);
		Assert.True(Quaternion.Angle(day, sun.rotation) < 0.1f);
		Harness.Hold(KeyCode.F2);
		Assert.True(Quaternion.Angle(day, sun.rotation) > 0.1f);
	}

	[Fact]
	public void ScreenKeysHideTheHudWriteScreenshotsAndWaitForTheOverlay()
	{
		using Harness game = new Harness();
		game.Title();
		Harness.Hold(KeyCode.F5);
		Harness.Hold(KeyCode.F5);
		// Each F5 writes the next numbered screenshot into the test's own data folder.
		Assert.True(File.Exists(Path.Combine(game.dir, "screenshot0.jpg")) && File.Exists(Path.Combine(game.dir, "screenshot1.jpg")));
		// While the overlay is up, W does not launch from the title.
		Steamworks.SteamAPI.SetOverlay(true);
		Harness.Step();
		Harness.Hold(KeyCode.W, 10);
		Assert.True(Harness.Shows("VERSION"));
		Steamworks.SteamAPI.SetOverlay(false);
		Harness.Step();
		Harness.Hold(KeyCode.H);
		// H hides the HUD, which leaves no screen lines at all.
		Assert.True(!GameManager.showHUD && Program.ScreenLines().Count == 0);
		game.Launch();
		GameManager manager = Harness.Find<GameManager>();
		manager.PrintWarning("HIDDEN");
		Harness.Step(30);
		Assert.False(Harness.Shows("HIDDEN"));
		Harness.Hold(KeyCode.H);
		manager.PrintWarning("SHOWN");
		Harness.Step(30);
		Assert.True(GameManager.showHUD && Harness.Shows("SHOWN"));
		// The overlay pauses a run, and closing it resumes the run.
		Steamworks.SteamAPI.SetOverlay(true);
		Harness.Step();
		Assert.False(GameManager.isActive);
		Steamworks.SteamAPI.SetOverlay(false);
		Harness.Step();
		Assert.True(GameManager.isActive);
	}
}
