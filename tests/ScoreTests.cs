using UnityEngine;
using Xunit;

public class ScoreTests
{
	[Fact]
	public void KillByThePlayerScoresUnitValueTimesOnePlusCombo()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		AIAngel[] jets = Harness.FindAll<AIAngel>();
		Assert.Equal(2, jets.Length);
		jets[0].m_critical.OnDamage(BaseUnit.client, 10, 0);
		Assert.Equal(1, GameManager.score);
		jets[1].m_critical.OnDamage(BaseUnit.client, 10, 0);
		Assert.Equal(1 + 2, GameManager.score);
		Harness.Step(2);
		Assert.True(Harness.Shows("+2"));
	}
}
