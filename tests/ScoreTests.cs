/*
 * Checks kill scoring, the combo display, slow motion on a big kill and the bonus for clearing a
 * wave with time left, using the first wave's two jets. TimedWave always reports 5 s left, so a
 * clear while it is active counts as a clear with time left.
 */
using UnityEngine;
using Xunit;

public class ScoreTests
{
	class TimedWave : Wave
	{
		public override float timeLeft { get { return 5; } }
	}

	[Fact]
	public void KillByThePlayerScoresUnitValueTimesOnePlusCombo()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		AIAngel[] jets = Harness.FindAll<AIAngel>();
		Assert.Equal(2, jets.Length);
		BaseUnit angel = BaseUnit.client;
		// The client starts targeting one jet and must move to the other after the first kill.
		AIAngel first = angel.m_target as AIAngel, second = first == jets[0] ? jets[1] : jets[0];
		first.m_critical.OnDamage(angel, 10, 0);
		Assert.Equal(1, GameManager.score);
		Assert.Same(second, angel.m_target);
		second.m_critical.OnDamage(angel, 10, 0);
		// The second kill scores 2: a value of 1 times one plus a combo of 1.
		Assert.Equal(1 + 2, GameManager.score);
		Harness.Step(2);
		Assert.True(Harness.Shows("+2") && Harness.Shows("COMBO") && Harness.Shows("2X"));
		Assert.Equal(2, Harness.Find<GameManager>().m_count[0].killed);
		Harness.Step(70);
		Assert.False(Harness.Shows("WAVE CLEAR"));
	}

	[Fact]
	public void AKillOfTenPointsSlowsTimeBombersAndMinersAreCountedAndAClearWithTimeLeftGivesABonus()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		AIAngel[] jets = Harness.FindAll<AIAngel>();
		jets[0].m_score = 9;
		jets[0].m_label = "BOMBER";
		jets[1].m_label = "MINER";
		// A value of 9 in a combo of 0 scores 9, which is below ten, so time keeps its normal
		// scale.
		jets[0].m_critical.OnDamage(BaseUnit.client, 10, 0);
		Harness.Step(20);
		Assert.Equal(1, Time.timeScale);
		new GameObject("Timed").AddComponent<TimedWave>();
		jets[1].m_score = 5;
		jets[1].m_critical.OnDamage(BaseUnit.client, 10, 0);
		// A value of 5 with a combo of 1 scores 10. That ten-point kill slows time below half.
		Assert.Equal(9 + 10, GameManager.score);
		Harness.Step(20);
		Assert.True(Time.timeScale < 0.5f);
		GameManager manager = Harness.Find<GameManager>();
		Assert.Equal(1, Harness.Get<int>(manager, "m_negated"));
		Assert.Equal(1, Harness.Get<int>(manager, "m_shredded"));
		// Within 600 frames the total must rise by 5 more, and WAVE CLEAR must show.
		Assert.True(Harness.StepUntil(() => GameManager.score == 9 + 10 + 5, 600));
		Assert.True(Harness.Shows("WAVE CLEAR"));
	}
}
