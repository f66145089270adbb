/*
 * Builds waves, wings and triggers by hand and checks when units spawn, when waves advance, how
 * budgets are spent and carried over, and when targets fire. Obj and Run come from EnemyTests
 * through the static import. Jets counts live units labelled JET. Kill wrecks each of them,
 * credited to the client. Advance either kills them all or waits past a wave's 5 s m_wait: 330
 * frames is 5.5 s, and 125 frames is just over the 2 s a clear takes.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static EnemyTests;

public class WaveTests
{
	static int Jets() { return Harness.FindAll<BaseUnit>().Count(u => u.m_label == "JET" && u.isAlive); }
	static void Kill() { foreach (BaseUnit u in Harness.FindAll<BaseUnit>().Where(u => u.m_label == "JET" && u.isAlive)) u.OnWreck(1, BaseUnit.client, 0); }
	/// <summary>Either shoots the field clear (clear after 1 s, next wave 1 s later) or lets m_wait pass.</summary>
	static void Advance(bool clear) { if (clear) { Kill(); Harness.Step(125); } else Harness.Step(330); }

	/// <summary>A template wing of plain JET units, one point each, ahead of the player.</summary>
	static Wing NewWing(int units)
	{
		// Units sit 10 units apart in x and 80 ahead in z. The Wing component is added after its
		// children exist.
		GameObject wing = Obj("Wing", Vector3.zero);
		for (int i = 0; i < units; i++)
			Obj("Unit", new Vector3(10 * i, 0, 80), wing.transform).AddComponent<BaseUnit>().m_label = "JET";
		return wing.AddComponent<Wing>();
	}

	static T NewWave<T>(Wave.FireTarget fire, GameObject target = null) where T : Wave, new()
	{
		T wave = Obj(typeof(T).Name, Vector3.zero).AddComponent<T>();
		wave.m_fireTarget = fire;
		wave.m_wait = 5;
		wave.m_target = target;
		return wave;
	}

	[Fact]
	public void FirstWaveSpawnsTheWingAheadThenTheEndlessWaveTakesOverOnClear()
	{
		using Harness game = new Harness();
		game.Title();
		// The launch spawns nothing at first. Fifty-five frames later, two jets stand more than 70
		// units ahead along the player's forward.
		Harness.Hold(KeyCode.W, 10);
		Assert.Equal(0, Jets());
		Harness.Step(55);
		AIAngel[] jets = Harness.FindAll<AIAngel>();
		Transform player = BaseUnit.client.transform;
		Assert.Equal(2, jets.Length);
		Assert.All(jets, j => Assert.True(Vector3.Dot(player.forward, j.position - player.position) > 70));
		WaveSimple first = Assert.IsType<WaveSimple>(Wave.active);
		foreach (AIAngel jet in jets)
			jet.m_critical.OnDamage(BaseUnit.client, 10, 0);
		// Sixty-one frames after both kills, the endless wave is active and the first wave's
		// object is off.
		Harness.Step(61);
		Assert.IsType<WaveEndless>(Wave.active);
		Assert.False(first.gameObject.activeSelf);
		Harness.Step(65);
		// The first wave's panel is wiped by the HUD.Clear that ends StartGame, so the endless wave's is read.
		Assert.True(Harness.Shows("NEW WAVE") && Harness.Shows("2 JETS"));
		Assert.Equal(0, Jets());
		Harness.Step(60);
		// The endless wave's two jets appear about a second after its NEW WAVE panel.
		Assert.Equal(2, Jets());
	}

	[Fact]
	public void AWaveTargetingItselfRunsAgainAndAWingAwayFromTheOriginSpawnsAheadOfThePlayer()
	{
		using Harness game = new Harness();
		game.Title();
		WaveSimple wave = NewWave<WaveSimple>(Wave.FireTarget.waitForTime);
		// A wave that targets itself runs again. Its wing sits 500 units off, yet the unit must
		// spawn 60 to 100 units from the player.
		wave.m_target = wave.gameObject;
		wave.m_wings = new[] { NewWing(1) };
		wave.m_wings[0].transform.position = new Vector3(500, 0, 0);
		BaseUnit player = Run(wave.gameObject);
		Harness.Step(55);
		BaseUnit jet = Harness.FindAll<BaseUnit>().Single(u => u.m_label == "JET");
		Assert.InRange((jet.position - player.position).magnitude, 60, 100);
		// Four hundred frames (about 6.7 s) exceed m_wait, so a second spawn brings the count to 2
		// while the wave stays active.
		Harness.Step(400);
		Assert.True(wave.gameObject.activeSelf && wave == Wave.active);
		Assert.Equal(2, Jets());
	}

	[Theory]
	[InlineData(Wave.FireTarget.waitForTime, true, false)]
	[InlineData(Wave.FireTarget.waitForTime, false, true)]
	[InlineData(Wave.FireTarget.waitForClear, true, true)]
	[InlineData(Wave.FireTarget.waitForClear, false, false)]
	[InlineData(Wave.FireTarget.waitForBoth, true, true)]
	[InlineData(Wave.FireTarget.waitForBoth, false, true)]
	public void FixedWavesComeOnClearOrOnTimeThenTheTargetFiresAsSet(Wave.FireTarget fire, bool clear, bool fired)
	{
		using Harness game = new Harness();
		game.Title();
		GameObject target = Obj("Target", Vector3.zero);
		WavesFixed waves = NewWave<WavesFixed>(fire, target);
		// Two waves with a budget of 2 each, and each spends it on one two-jet wing.
		waves.m_waveScore = new[] { 2, 2 };
		waves.m_wings = new[] { new WavesFixed.WaveWing { wing = NewWing(2) } };
		Run(waves.gameObject);
		Harness.Step(55);
		Assert.Equal(2, Jets());
		Advance(clear);
		// A clear replaces the two killed jets. A timed advance adds two to the two still alive.
		Assert.Equal(clear ? 2 : 4, Jets());
		Advance(clear);
		Assert.Equal(fired, target.activeSelf);
	}

	[Fact]
	public void FixedWavesCarryUnspentBudgetAndPickWingsByWeightWithinBudget()
	{
		using Harness game = new Harness();
		game.Title();
		Wing two = NewWing(2), one = NewWing(1), five = NewWing(5);
		WavesFixed waves = NewWave<WavesFixed>(Wave.FireTarget.waitForClear);
		waves.m_waveScore = new[] { 3, 3 };
		// With a budget of 3, the one-unit wing has a weight of 0 and is never chosen. The wave
		// spends 2, and the unspent 1 carries over, giving the next wave 3 + 1 = 4: two wings, "4
		// JETS".
		waves.m_wings = new[] { new WavesFixed.WaveWing { wing = two }, new WavesFixed.WaveWing { wing = one, probability = 0 } };
		Run(waves.gameObject);
		Harness.Step(65);
		Assert.Equal(2, Jets());
		Assert.True(Harness.Shows("2 JETS"));
		Kill();
		Harness.Step(135);
		Assert.True(Harness.Shows("4 JETS"));
		Harness.Step(60);
		Assert.Equal(4, Jets());

		waves.m_wings = new[] { new WavesFixed.WaveWing { wing = two, probability = 3 }, new WavesFixed.WaveWing { wing = one }, new WavesFixed.WaveWing { wing = five } };
		MethodInfo getWing = typeof(WavesFixed).GetMethod("GetWing", BindingFlags.Instance | BindingFlags.NonPublic);
		// Four hundred draws with a budget of 4 must never pick the five-unit wing. The range of
		// 260 to 340 for the weight-3 wing centres on 300, three quarters of 400.
		Wing[] picks = Enumerable.Range(0, 400).Select(i => (Wing)getWing.Invoke(waves, new object[] { 4 })).ToArray();
		Assert.DoesNotContain(five, picks);
		Assert.InRange(picks.Count(w => w == two), 260, 340);
	}

	[Fact]
	public void RankWaveRepeatsOnTimeOrClearUntilTheScoreLimitThenFiresItsTarget()
	{
		using Harness game = new Harness();
		game.Title();
		GameObject target = Obj("Target", Vector3.zero);
		WaveRank rank = NewWave<WaveRank>(Wave.FireTarget.waitForClear, target);
		rank.m_wings = new[] { NewWing(2) };
		rank.m_scoreLimit = 12;
		Run(rank.gameObject);
		Harness.Step(65);
		Assert.Equal(2, Jets());
		Assert.True(Harness.Shows("2 JETS"));
		Advance(false);
		Assert.Equal(4, Jets());
		// Killing four one-point jets in one step scores 1 + 2 + 3 + 4 = 10 as the combo grows.
		// That is still under the limit of 12, so two more jets come and the target stays off.
		Advance(true);
		Assert.Equal(10, GameManager.score);
		Assert.Equal(2, Jets());
		Assert.False(target.activeSelf);
		// The next clear takes the score past 12, so no more jets spawn and the target fires.
		Advance(true);
		Assert.Equal(0, Jets());
		Assert.True(target.activeSelf);
	}

	[Theory]
	[InlineData(1, 100, 1, 0, 2, 0)]
	[InlineData(6, 4, 3, 1, 4, 8)]
	public void EndlessWaveSpendsItsBudgetCappedPerWaveAndGrowsItByWaveNumber(int budget, int max, int increase, int waveID, int jets, int left)
	{
		using Harness game = new Harness();
		game.Title();
		WaveEndless endless = NewWave<WaveEndless>(Wave.FireTarget.waitForClear);
		endless.m_nextWing = NewWing(2);
		endless.m_count = new[] { new WaveEndless.WaveCount { label = "JET" } };
		endless.m_score = budget;
		endless.m_maxWaveScore = max;
		endless.m_scoreIncrease = increase;
		Run(endless.gameObject);
		Wave.waveID = waveID;
		Harness.Step(55);
		Assert.Equal(left, endless.score);
		Assert.True(Harness.Shows(jets + " JETS"));
		Harness.Step(130);
		Assert.Equal(jets, Jets());
	}

	[Fact]
	public void NextWaveTakesTheScoreWithItsComboShareAndShutsThePreviousWave()
	{
		using Harness game = new Harness();
		game.Title();
		WaveEndless first = NewWave<WaveEndless>(Wave.FireTarget.waitForClear), next = NewWave<WaveEndless>(Wave.FireTarget.waitForClear);
		first.m_nextWing = NewWing(2);
		next.m_nextWing = NewWing(1);
		first.m_count = next.m_count = new WaveEndless.WaveCount[0];
		first.m_score = 10;
		first.m_comboMultiplier = 0.5f;
		Run(first.gameObject);
		Wave.Score(30, 20);
		// Score(30, 20) on a wave with a budget of 10 and a multiplier of 0.5 gives 35.
		Assert.Equal(35, first.score);
		// Enabling the next wave makes it active, hands it the 35 and switches the first wave off.
		next.gameObject.SetActive(true);
		Assert.Same(next, Wave.active);
		Assert.Equal(35, next.score);
		Assert.False(first.gameObject.activeSelf);
		Harness.Step(130);
		Assert.Equal(1, Jets());
	}
}

public class TriggerTests
{
	[Fact]
	public void TriggerEventFiresOnlyPersistentListenersAfterItsWaitThenTurnsOff()
	{
		using Harness game = new Harness();
		// Both triggers wait 1 s. Nothing fires at 55 frames, and by 65 only the persistent
		// listener has run, because the runtime one would have added 10.
		int calls = 0;
		TriggerEvent persistent = Obj("Persistent", Vector3.zero).AddComponent<TriggerEvent>(), runtime = Obj("Runtime", Vector3.zero).AddComponent<TriggerEvent>();
		persistent.m_wait = runtime.m_wait = 1;
		persistent.m_event = new UnityEvent();
		persistent.m_event.AddPersistentListener(() => calls++);
		runtime.m_event = new UnityEvent();
		runtime.m_event.AddListener(() => calls += 10);
		runtime.m_destroyAfter = true;
		persistent.gameObject.SetActive(true);
		runtime.gameObject.SetActive(true);
		Harness.Step(55);
		Assert.Equal(0, calls);
		Harness.Step(10);
		Assert.Equal(1, calls);
		Assert.False(persistent.gameObject.activeSelf);
		// With m_destroyAfter set, the object is destroyed. Without it, the trigger only switches
		// itself off.
		Assert.True(runtime == null);
	}

	[Fact]
	public void TriggerSimpleSwitchesOnAllTargetsOneSeededAtRandomOrNone()
	{
		using Harness game = new Harness();
		game.Title();
		// Title and Run must come first, so a GameManager with its random table exists.
		Run(null);
		GameObject[] targets = Enumerable.Range(0, 9).Select(i => Obj("Target", Vector3.zero)).ToArray();
		TriggerSimple[] triggers = new[] { TriggerSimple.Mode.allTargets, TriggerSimple.Mode.oneAtRandom, TriggerSimple.Mode.none }.Select((mode, i) =>
		{
			TriggerSimple trigger = Obj("Trigger", Vector3.zero).AddComponent<TriggerSimple>();
			trigger.m_triggerMode = mode;
			trigger.m_wait = 1;
			trigger.m_targets = targets.Skip(3 * i).Take(3).ToArray();
			trigger.m_destroyAfter = mode == TriggerSimple.Mode.none;
			return trigger;
		}).ToArray();
		GameManager manager = Harness.Find<GameManager>();
		// Predicts the oneAtRandom pick from the manager's random table at its current index, mod
		// 3, offset by 3 because that trigger owns targets 3 to 5.
		int pick = 3 + Harness.Get<int[]>(manager, "m_randomNumber")[Harness.Get<int>(manager, "m_randomNumberIndex")] % 3;
		foreach (TriggerSimple trigger in triggers)
			trigger.gameObject.SetActive(true);
		Harness.Step(55);
		Assert.DoesNotContain(targets, t => t.activeSelf);
		Harness.Step(10);
		// Targets 0 to 2 all turn on, one of 3 to 5 turns on, and none of 6 to 8.
		Assert.Equal(new[] { 0, 1, 2, pick }, Enumerable.Range(0, 9).Where(i => targets[i].activeSelf));
		Assert.False(triggers[0].gameObject.activeSelf || triggers[1].gameObject.activeSelf);
		Assert.True(triggers[2] == null);
	}

	[Fact]
	public void TriggerRangeFiresOncePastItsRangeAndRearmsInsideTheSafeRange()
	{
		using Harness game = new Harness();
		BaseUnit player = Obj("Player", Vector3.zero).AddComponent<BaseUnit>();
		TriggerRange trigger = Obj("Trigger", Vector3.zero).AddComponent<TriggerRange>();
		trigger.m_player = player;
		trigger.m_range = 50;
		trigger.m_rangeSafe = 20;
		trigger.m_target = Obj("Target", Vector3.zero);
		player.gameObject.SetActive(true);
		trigger.gameObject.SetActive(true);
		// The trigger does not fire at 40, inside its range of 50. It fires at 60. A return to 30
		// does not re-arm it, since that is outside the safe range of 20, so the next 60 does
		// nothing. Going in to 10 re-arms it, and 60 fires again.
		foreach ((float z, bool fired) in new[] { (40f, false), (60f, true), (30f, false), (60f, false), (10f, false), (60f, true) }) {
			player.transform.position = new Vector3(0, 0, z);
			Harness.Step();
			Assert.Equal(fired, trigger.m_target.activeSelf);
			// The target is switched off after each step, so each check sees only that step's
			// firing.
			trigger.m_target.SetActive(false);
		}
	}
}
