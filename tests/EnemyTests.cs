/*
 * Checks enemy behaviour in a launched run: the host's jets, and a capital ship, a flak gun and a
 * carrier that tests build by hand with Obj. Objects built with Obj start inactive at the root, so
 * tests fill in their fields and then call SetActive(true) to start them. Run swaps in a different
 * start object, so no first wave gets in the way. Private state such as m_action, m_avoid and
 * m_yaw is read through Harness.Get while frames are stepped.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests
{
	/// <summary>
	/// The jet's current action as text, such as takeoff, firing or escape.
	/// </summary>
	static string Action(AIAngel jet) { return Harness.Get<object>(jet, "m_action").ToString(); }

	/// <summary>An object as host/Scene.cs makes one: a root starts inactive until the test switches it on, a child stays on under it.</summary>
	internal static GameObject Obj(string name, Vector3 position, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent) go.transform.SetParent(parent, false);
		else go.SetActive(false);
		go.transform.localPosition = position;
		return go;
	}

	/// <summary>Launches a run that starts the given object instead of the host's first wave.</summary>
	internal static BaseUnit Run(GameObject onStart)
	{
		Harness.Find<GameManager>().m_onStart = onStart;
		Harness.Hold(KeyCode.W, 10);
		// Returns the player's unit for the run just launched.
		return BaseUnit.client;
	}
	/// <summary>
	/// A null start object launches a run with nothing spawned at the start.
	/// </summary>
	static BaseUnit Launch(Harness game) { game.Title(); return Run(null); }

	[Fact]
	public void JetsTakeOffStraightThenReachAimFireAndEscapeAndTheirShotsHitTheCraft()
	{
		using Harness game = new Harness();
		game.Title();
		Harness.Hold(KeyCode.W, 10);
		Harness.Step(55);
		AIAngel jet = Harness.Find<AIAngel>();
		// After 55 steps the jet exists. Its heading must not change over the next 50 while it is
		// still in takeoff.
		Quaternion heading = jet.rotation;
		Harness.Step(50);
		Assert.Equal("takeoff", Action(jet));
		Assert.True(Quaternion.Angle(heading, jet.rotation) < 0.1f);
		Assert.True(jet.velocity.magnitude > 5);
		Assert.True(Harness.StepUntil(() => Action(jet) == "firing", 600));
		Assert.True(Harness.StepUntil(() => Harness.FindAll<Bullet>().Length > 0, 60));
		Assert.True(Harness.StepUntil(() => Action(jet) == "escape", 600));
		Critical craft = Harness.Find<AngelBody>().m_critical;
		// Gives the jet's bullets up to 3000 steps to lower the craft's health below 3.
		Assert.True(Harness.StepUntil(() => Harness.Get<float>(craft, "m_health") < 3, 3000));
		jet.m_target = null;
		// Clearing the target clears the lock too.
		Assert.Null(jet.targetLock);
	}

	[Fact]
	public void AJetAvoidsAnObstacleFromEnteringItUntilLeavingIt()
	{
		using Harness game = new Harness();
		game.Title();
		Harness.Hold(KeyCode.W, 10);
		Assert.True(Harness.StepUntil(() => Harness.Find<AIAngel>() && Action(Harness.Find<AIAngel>()) != "takeoff", 300));
		AIAngel jet = Harness.Find<AIAngel>();
		GameObject rock = Obj("Rock", jet.position);
		// A trigger collider placed right on the jet, so the jet is inside it as soon as it is
		// switched on.
		rock.AddComponent<BoxCollider>().isTrigger = true;
		rock.SetActive(true);
		Harness.Step(2);
		Assert.Same(rock.transform, Harness.Get<Transform>(jet, "m_avoid"));
		// Moving the rock 500 away takes the jet out of it, which clears m_avoid.
		rock.transform.position += new Vector3(0, 0, 500);
		Harness.Step(2);
		Assert.Null(Harness.Get<Transform>(jet, "m_avoid"));
	}

	[Fact]
	public void CapitalShipClosesInAndFiresInsideItsRangeWhileItsTurretTracksThePlayer()
	{
		using Harness game = new Harness();
		BaseUnit player = Launch(game);
		GameObject ship = Obj("Capital", player.position + new Vector3(0, 0, 300));
		// Placed 300 ahead and turned 180 degrees to face the player.
		ship.transform.rotation = Quaternion.Euler(0, 180, 0);
		AICapital capital = ship.AddComponent<AICapital>();
		capital.m_factionID = 1;
		capital.m_target = player;
		capital.m_thrust = 40;
		capital.m_engageRange = 100;
		capital.m_body = ship.AddComponent<Rigidbody>();
		capital.m_body.useGravity = false;
		capital.m_body.drag = 1;
		capital.m_weapon = Obj("Gun", new Vector3(0, 0, 5), ship.transform).AddComponent<Weapon>();
		capital.m_weapon.m_unit = capital;
		capital.m_weapon.m_projectile = Harness.Find<AngelBody>().m_weapon.m_projectile;
		capital.m_weapon.m_firePos = new[] { capital.m_weapon.transform };
		Transform mount = Obj("Mount", new Vector3(0, -30, 0), ship.transform).transform;
		// The mount hangs 30 below the ship with a tilted frame, so tracking needs both yaw and
		// pitch.
		mount.localRotation = Quaternion.Euler(-90, 90, 0);
		Turret turret = Obj("Turret", Vector3.zero, mount).AddComponent<Turret>();
		turret.m_unit = capital;
		turret.m_rotationSpeed = 90;
		turret.m_cannon = Obj("Cannon", Vector3.zero, turret.transform).transform;
		ship.SetActive(true);
		float start = ship.transform.position.z;
		Harness.Step(30);
		// At 90 degrees per second, 30 steps (half a second) turn the turret 45 degrees.
		Assert.Equal(45, Harness.Get<float>(turret, "m_yaw"), 2);
		// The cannon's up axis must point at the player's critical position to within a dot
		// product of 0.9999.
		Assert.True(Harness.StepUntil(() => Vector3.Dot(turret.m_cannon.up, (player.criticalPos - turret.m_cannon.position).normalized) > 0.9999f, 60));
		Assert.True(Harness.StepUntil(() => Harness.FindAll<Bullet>().Length > 0, 600));
		// The ship fires only once it is inside its 100 range, and it has closed at least 100 from
		// its start.
		Assert.InRange((ship.transform.position - player.position).magnitude, 60, 100);
		Assert.True(ship.transform.position.z < start - 100);
		capital.m_target = null;
		Assert.Null(capital.targetLock);
	}

	[Fact]
	public void FlakFiresOnlyPastTheWarningRangeAndHurtsOnlyPastTheLethalRange()
	{
		using Harness game = new Harness();
		BaseUnit player = Launch(game);
		// The Prefabs root stays off, so the Flak child is only copied and never runs itself.
		GameObject prefabs = Obj("Prefabs", Vector3.zero); // stays off: its children are prefabs
		// Parenting the gun to the player keeps the distance fixed while the player flies.
		AIAA aa = Obj("AA", new Vector3(0, 0, -30), player.transform).AddComponent<AIAA>();
		aa.m_target = player;
		aa.m_bullet = Obj("Flak", Vector3.zero, prefabs.transform);
		aa.m_fireRate = 0.25f;
		aa.m_warningRange = 50;
		aa.m_lethalRange = 150;
		Critical craft = Harness.Find<AngelBody>().m_critical;
		Harness.Step(60); // the new craft's invulnerable second
		int flak = 0;
		// At 30 there should be no flak. At 100 flak is fired but does no harm. At 200 flak is
		// fired and hurts the craft.
		foreach (float distance in new[] { 30, 100, 200 }) {
			aa.transform.localPosition = new Vector3(0, 0, -distance);
			Harness.Step(20);
			int fired = Harness.FindAll<Transform>().Count(t => t.name == "Flak");
			Assert.Equal(distance > 50, fired > flak);
			Assert.Equal(distance > 150, Harness.Get<float>(craft, "m_health") < 3);
			flak = fired;
		}
	}

	[Fact]
	public void ElevatorLaunchesFightersOnItsAnimationEventsWhileTheBeamCountsDownAndTheFanSpins()
	{
		using Harness game = new Harness();
		BaseUnit player = Launch(game);
		GameObject prefabs = Obj("Prefabs", Vector3.zero);
		BaseUnit fighter = Obj("Fighter", Vector3.zero, prefabs.transform).AddComponent<BaseUnit>();
		fighter.m_label = "FIGHTER";
		GameObject carrier = Obj("Carrier", player.position + new Vector3(0, 0, 100));
		Elevator elevator = carrier.AddComponent<Elevator>();
		elevator.m_owner = carrier.AddComponent<BaseUnit>();
		elevator.m_anim = carrier.AddComponent<Animator>();
		// A 2-second launch animation that raises Launch at 0.5 s and Refill at 1.5 s.
		elevator.m_anim.AddTrigger("Launch", 2, (0.5f, "Launch"), (1.5f, "Refill"));
		elevator.m_animTrigger = "Launch";
		elevator.m_launchRate = 3;
		GameObject[] dummies = { Obj("Dummy", new Vector3(-10, 0, 0), carrier.transform), Obj("Dummy", new Vector3(10, 0, 0), carrier.transform) };
		// Each slot pairs a dummy on the carrier with the fighter template.
		elevator.m_units = dummies.Select(d => new Elevator.Unit { m_dummy = d, m_prefab = fighter }).ToArray();
		Beam beam = Obj("Beam", Vector3.zero, carrier.transform).AddComponent<Beam>();
		beam.m_countdown = 2;
		beam.m_target = Harness.Find<AngelBody>().m_critical;
		beam.m_beam = beam.gameObject.AddComponent<LineRenderer>();
		beam.m_countdownText = Obj("Countdown", Vector3.zero, beam.transform).AddComponent<TextMesh>();
		Fan fan = carrier.AddComponent<Fan>();
		fan.m_spinSpeed = 90;
		fan.m_fans = new[] { Obj("Blade", Vector3.zero, carrier.transform).transform };
		carrier.SetActive(true);
		BaseUnit[] Fighters() { return Harness.FindAll<BaseUnit>().Where(u => u.m_label == "FIGHTER").ToArray(); }

		// After 85 steps nothing has launched, both dummies show, the countdown shows 1 and the
		// beam is still off.
		Harness.Step(85);
		Assert.Empty(Fighters());
		Assert.True(dummies.All(d => d.activeSelf));
		Assert.Equal("1", beam.m_countdownText.text);
		Assert.False(beam.m_beam.enabled);
		// The fan angle about z follows Time.time at 90 degrees per second.
		Assert.True(Quaternion.Angle(fan.m_fans[0].localRotation, Quaternion.Euler(0, 0, Time.time * 90)) < 0.1f);
		Harness.Step(10);
		BaseUnit[] launched = Fighters();
		// Fighters appear at the dummies' positions, sorted by x to match -10 then 10, and the
		// dummies hide.
		Assert.Equal(dummies.Select(d => d.transform.position), launched.Select(u => u.position).OrderBy(p => p.x));
		Assert.All(launched, u => Assert.Equal(player, u.m_target));
		Assert.True(dummies.All(d => !d.activeSelf));
		Harness.Step(60);
		Assert.True(dummies.All(d => d.activeSelf));
		Assert.True(beam.m_beam.enabled);
		// After the refill the dummies show again. The beam is on and its end point is the
		// target's centre in the beam's local space.
		Assert.Equal(beam.transform.InverseTransformPoint(beam.m_target.GetCenter()), beam.m_beam.m_positions[1]);
		Harness.Step(200);
		// The next launch adds two fighters only after the wait, giving 4 in all.
		Assert.Equal(2, Fighters().Length);
		Harness.Step(10);
		Assert.Equal(4, Fighters().Length);
	}
}
