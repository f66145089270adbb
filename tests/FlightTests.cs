/*
 * Plays a launched run through Harness key holds and 1/60 s frame steps, and checks the player
 * craft's steering, boost effects, camera, repair sprite, energy-core pickup and body upgrade.
 * Every test builds its own Harness and calls Title before Launch, because Launch holds W on the
 * title screen. The asserts read component fields right after stepping, so every wait is counted
 * in frames.
 */
using UnityEngine;
using Xunit;

public class FlightTests
{
	[Fact]
	public void KeysSteerAndThrustTheCraftAndTheLevelSpringHoldsItAtZero()
	{
		using Harness game = new Harness();
		game.Title();
		// The Angel already exists on the title screen, so it can be found before the run starts.
		Angel angel = Harness.Find<Angel>();
		game.Launch();
		// Mouse1 is not held, so the forward speed checked next comes from plain thrust alone.
		Assert.False(angel.isThrusting);
		Assert.True(angel.velocity.z > 10, "nominal thrust moves it forward: " + angel.velocity);
		Harness.Hold(KeyCode.D, 30);
		Assert.True(angel.forward.x > 0.1f, "D turns right: " + angel.forward);
		// Sixty frames of A must first undo the 30 frames of D and then swing past centre, taking
		// forward.x from above 0.1 to below -0.1.
		Harness.Hold(KeyCode.A, 60);
		Assert.True(angel.forward.x < -0.1f, "A turns left: " + angel.forward);
		// A 5-unit lift must be pulled back inside ±2.5 within 60 frames, which is one second.
		angel.transform.position += Vector3.up * 5;
		Harness.Step(60);
		Assert.InRange(angel.position.y, -2.5f, 2.5f);
	}

	[Fact]
	public void BoostPlaysTheEngineEffectsAndTheCameraFollowsZoomsAndShakes()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		Angel angel = Harness.Find<Angel>();
		ParticleSystem boost = Harness.Find<AngelBody>().m_engine.m_boostEffect[0];
		// The test reads the first shake entry as the one that boosting starts.
		CamController.ShakeType burn = Harness.Find<CamController>().m_shakes[0];
		Assert.False(boost.isPlaying);
		Input.SetKey(KeyCode.Mouse1, true);
		Harness.Step(10);
		Assert.True(angel.isThrusting && boost.isPlaying && burn.m_timeLeft > 0.1f);
		Input.SetKey(KeyCode.Mouse1, false);
		Harness.Step(30);
		// Thirty frames (0.5 s) after release, the effect and the shake timer must both have run
		// out.
		Assert.False(angel.isThrusting || boost.isPlaying || burn.m_timeLeft > 0.001f);
		Harness.Step(120);
		Camera cam = Camera.main;
		Assert.True(angel.position.z > 50 && Mathf.Abs(cam.transform.position.z - angel.position.z) < 10, cam.transform.position + " " + angel.position);
		float fov = cam.fieldOfView;
		// Hold with its default of one frame taps F1. The 120 frames that follow must bring the
		// field of view below 85% of its old value, for example from 60 to under 51.
		Harness.Hold(KeyCode.F1);
		Harness.Step(120);
		Assert.True(cam.fieldOfView < fov * 0.85f, fov + " -> " + cam.fieldOfView);
	}

	[Fact]
	public void ScoreBringsAnUpgradeWhosePickupFitsAHigherBodyAndCoresAndRepairsShow()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		Angel angel = Harness.Find<Angel>();
		AngelBody body = Harness.Find<AngelBody>();
		AIAngel[] jets = Harness.FindAll<AIAngel>();
		// Both jets lose their weapons, so only the test's own OnDamage calls change the craft
		// during the long waits.
		jets[0].m_weapon = jets[1].m_weapon = null;
		body.m_repairSprite = Harness.Make<HUDSprite>("Repair", body);
		Assert.True(body.m_critical.OnDamage(null, 1, 0));
		Harness.Step(2);
		Assert.True(body.m_repairSprite.active);
		Harness.Step(300);
		Assert.False(body.m_repairSprite.active);

		// The core starts inactive under the jet. Turning it on must detach it and give it the
		// jet's velocity.
		EnergyCore core = Harness.Make<EnergyCore>("Core", jets[1]);
		core.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		core.gameObject.SetActive(true);
		Assert.Null(core.transform.parent);
		Assert.Equal(jets[1].velocity, core.GetComponent<Rigidbody>().velocity);
		core.transform.position = angel.position;
		// `!core` uses Unity's null check, so this passes once the core is destroyed on contact.
		Assert.True(Harness.StepUntil(() => !core, 5));

		AngelUpgrade pickup = Harness.Make<AngelUpgrade>("Pickup", null);
		pickup.transform.position = angel.position + angel.forward * 40;
		pickup.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		AngelBody better = Harness.Make<AngelBody>("Better", null);
		better.m_ID = 2;
		better.m_hull = 5;
		better.m_drag = 2;
		better.gameObject.AddComponent<BoxCollider>();
		pickup.m_upgrade = better.gameObject;
		body.m_onUpgrade = pickup.gameObject;
		// Each kill here counts 1 point, so the two kills that follow use up the remaining 2.
		body.m_scoreLeftToUpgrade = 2;
		jets[0].m_critical.OnDamage(angel, 10, 0);
		Harness.Step();
		Assert.True(Harness.Shows("UPGRADE IN"));
		jets[1].m_critical.OnDamage(angel, 10, 0);
		Harness.Step(50);
		Assert.True(Harness.Shows("UPGRADING") && !pickup.gameObject.activeSelf);
		Harness.Step(15);
		Assert.True(pickup.gameObject.activeSelf);
		// The craft keeps flying into the pickup placed 40 units ahead. Within 120 frames, the
		// higher-ID body must become the craft's child.
		Assert.True(Harness.StepUntil(() => better.transform.parent == angel.transform, 120));
		Assert.True(!pickup.gameObject.activeSelf && !body.gameObject.activeSelf);
		Assert.Equal(5, angel.m_hull);
		Assert.Equal(2, angel.m_body.drag);
		// A body with a lower ID than the fitted one (1 against 2) switches itself off and leaves
		// the hull value at 5.
		AngelBody lower = Harness.Make<AngelBody>("Lower", angel);
		lower.m_ID = 1;
		lower.gameObject.SetActive(true);
		Assert.False(lower.gameObject.activeSelf);
		Assert.Equal(5, angel.m_hull);
	}
}
