/*
 * Exercises combat rules through the Harness. Most tests build units, parts (Critical), weapons
 * and projectiles by hand, switch them on together with Harness.On, then advance frames with
 * Harness.Step and check health, counters and flags. Three tests launch a real run from the title
 * instead and act on the live craft and jets. Fields are filled in before Harness.On, so the
 * components start with the test's values. Shot.count is static, so it is zeroed before each
 * counting phase.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class CombatTests
{
	/// <summary>
	/// Lets a test turn isFiring on and off directly through the firing field. The trigger-hold and
	/// shield regen modes react to it.
	/// </summary>
	class Gunner : BaseUnit
	{
		public bool firing;
		public override bool isFiring { get { return firing; } }
	}

	/// <summary>
	/// Counts every Fired call across all copies in one static counter, so the test can see how
	/// many projectiles a weapon spawned without tracking the copies.
	/// </summary>
	class Shot : BaseProjectile
	{
		public static int count;
		public override void Fired(BaseUnit shooter) { count++; }
	}

	/// <summary>
	/// An inactive root, so objects parented under it act as templates for weapons to copy and do
	/// not run themselves.
	/// </summary>
	static Transform Prefabs()
	{
		GameObject go = new GameObject("Prefabs");
		go.SetActive(false);
		return go.transform;
	}

	/// <summary>
	/// Gives the part a 3x2x3 box collider so shots and rays can hit it. hullPoints defaults to 1
	/// and regen to normal.
	/// </summary>
	static Critical Part(BaseUnit unit, float health, int hullPoints = 1, Critical.RegenMode regen = Critical.RegenMode.normal)
	{
		Critical c = Harness.Make<Critical>("Part", unit, 0, 0, 9);
		c.gameObject.AddComponent<BoxCollider>().size = new Vector3(3, 2, 3);
		c.m_unit = unit;
		c.m_health = health;
		c.m_hullPoints = hullPoints;
		c.m_regenMode = regen;
		return c;
	}

	/// <summary>
	/// Reads the private m_health by reflection, because the tests check exact values after each
	/// hit.
	/// </summary>
	static float Health(Critical c) { return Harness.Get<float>(c, "m_health"); }

	[Fact]
	public void HoldingFireShootsBulletsThatHitAnEnemyLockedByAimAssist()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		Angel angel = Harness.Find<Angel>();
		AIAngel jet = Harness.FindAll<AIAngel>()[0];
		// Places the jet 40 units straight ahead and stops it, so aim assist has a still target on
		// the firing line.
		jet.transform.position = angel.position + angel.forward * 40;
		jet.m_body.velocity = Vector3.zero;
		Input.SetKey(KeyCode.Space, true);
		Harness.Step(2);
		// Two frames of held fire are enough for the lock to land on the jet's critical part.
		Assert.Same(jet.m_critical, angel.targetLock);
		Harness.Step(18);
		Assert.True(jet.isDead);
		// Exactly two bullets land before the jet dies, but more were fired, so fired and impacted
		// are counted apart.
		Assert.Equal(2, GameManager.shotsImpacted);
		Assert.True(GameManager.shotsFired > 2);
	}

	[Fact]
	public void AHeldShotGoesOnReleaseAndTheAlternateWeaponTakesOverAfterASecondOfFire()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		Angel angel = Harness.Find<Angel>();
		AngelBody body = Harness.Find<AngelBody>();
		// With a one-second fire delay, holding the trigger for 10 steps keeps the shot back until
		// release, which is why exactly one shot is counted.
		typeof(Angel).GetField("m_fireDelay", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(angel, 1f);
		Harness.Hold(KeyCode.Space, 10);
		Assert.Equal(1, GameManager.shotsFired);
		Weapon alt = Harness.Make<Weapon>("Alt", body);
		alt.m_unit = angel;
		alt.m_projectile = body.m_weapon.m_projectile;
		alt.m_firePos = body.m_weapon.m_firePos;
		// The alternate weapon is switched on before it is assigned, so it is active when the body
		// starts to use it.
		Harness.On();
		body.m_weaponAlt = alt;
		Input.SetKey(KeyCode.Space, true);
		// After 50 steps, just under a second at 60 steps per second, the primary is still in use.
		// After 20 more, past the second, the body has switched to the alternate weapon and it is
		// firing.
		Harness.Step(50);
		Assert.False(body.m_useAlt);
		Harness.Step(20);
		Assert.True(body.m_useAlt && alt.isFiringAny);
		Input.SetKey(KeyCode.Space, false);
		// After release the alternate stays selected for at least 40 steps and is dropped again by
		// 80.
		Harness.Step(40);
		Assert.True(body.m_useAlt);
		Harness.Step(40);
		Assert.False(body.m_useAlt);
	}

	[Fact]
	public void ABeamAMissileAndAMineFiredFromAWeaponHitTheirTarget()
	{
		using Harness game = new Harness();
		Angel shooter = Harness.Make<Angel>("Shooter");
		Weapon weapon = Harness.Make<Weapon>("Gun", shooter);
		weapon.m_unit = shooter;
		weapon.m_firePos = new[] { Harness.Make<Transform>("Muzzle", weapon, 0, 3) };
		weapon.m_fullAuto = false;
		// Semi-auto with a zero fire rate, so each Fire call sends exactly one projectile.
		weapon.m_fireRate = 0;
		BaseUnit enemy = Harness.Make<BaseUnit>("Enemy", null, 0, 30);
		enemy.m_factionID = 1;
		enemy.m_body = enemy.gameObject.AddComponent<Rigidbody>();
		enemy.m_body.useGravity = false;
		// The large mass keeps hits from pushing the enemy, so the beam's end point and the later
		// aims stay fixed.
		enemy.m_body.mass = 1e6f;
		Critical hull = Part(enemy, 10);
		Transform prefabs = Prefabs();
		BulletBeam beam = Harness.Make<BulletBeam>("Beam", prefabs);
		beam.m_beam = beam.gameObject.AddComponent<LineRenderer>();
		Missile missile = Harness.Make<Missile>("Missile", prefabs);
		missile.m_speed = missile.m_speedFinal = 30;
		missile.m_lifetime = 3;
		missile.m_rotation = missile.m_rotationFinal = 180;
		Mine mine = Harness.Make<Mine>("Mine", prefabs);
		mine.gameObject.AddComponent<BoxCollider>();
		mine.m_body = mine.gameObject.AddComponent<Rigidbody>();
		mine.m_body.useGravity = false;
		mine.m_thrust = 20;
		Harness.On();

		weapon.m_projectile = beam;
		weapon.Fire();
		Harness.Step(2);
		// A beam hit costs one health point: 10 becomes 9.
		Assert.Equal(9, Health(hull));
		LineRenderer line = Harness.Find<BulletBeam>().m_beam;
		// The line starts at the muzzle, 3 ahead, and ends at 28.5, where it meets the part's
		// collider short of the enemy's origin at 30.
		Assert.Equal(new Vector3(0, 0, 3), line.m_positions[0]);
		Assert.Equal(new Vector3(0, 0, 28.5f), line.m_positions[1]);

		// Moving the enemy 15 to the side puts it off the firing line, so the missile and the mine
		// must steer using the lock to hit it.
		enemy.transform.position = new Vector3(15, 0, 30);
		shooter.targetLock = hull;
		foreach (BaseProjectile p in new BaseProjectile[] { missile, mine })
		{
			float health = Health(hull);
			weapon.m_projectile = p;
			weapon.Fire();
			// Each projectile gets up to 300 steps to lower the health. Its name labels the
			// failure.
			Assert.True(Harness.StepUntil(() => Health(hull) < health, 300), p.name);
			Assert.Equal(health - 1, Health(hull));
		}
	}

	[Fact]
	public void AWreckedPartHidesAndPassesDamageOnAndItsWreckForwardsDamageAndDetaches()
	{
		using Harness game = new Harness();
		Angel craft = Harness.Make<Angel>("Craft");
		craft.m_hull = 3;
		// Part a has 1 health but is worth 2 hull points. Part b has 4 health.
		Critical a = Part(craft, 1, 2), b = Part(craft, 4);
		a.m_next = b;
		Wreck wreck = Harness.Make<Wreck>("Wreck", craft);
		// Taking the wreck out of s_on keeps it inactive after Harness.On; only wrecking a should
		// show it.
		Harness.s_on.Remove(wreck.gameObject);
		wreck.m_unit = craft;
		wreck.m_forwardDamageTo = new[] { b };
		wreck.m_forwardDamage = 0.5f;
		wreck.m_mass = 2;
		wreck.m_detachDelay = 0.5f;
		a.m_wreck = wreck.gameObject;
		Harness.On();
		// Two damage on a's single health point wrecks it. The craft loses a's 2 hull points, so 3
		// becomes 1.
		Assert.True(a.OnDamage(null, 2, 0));
		Assert.True(!a.gameObject.activeSelf && wreck.gameObject.activeSelf && craft.m_hull == 1);
		// b drops from 4 to 3 and survives, so OnDamage returns false.
		Assert.False(b.OnDamage(null, 1, 0));
		// 70 steps pass the wreck's 0.5-second detach delay, after which it is unparented and gets
		// its own body with m_mass.
		Harness.Step(70);
		Assert.Null(wreck.transform.parent);
		Assert.Equal(2, wreck.GetComponent<Rigidbody>().mass);
		Assert.True(a.OnDamage(null, 1, 0));
		Assert.Equal(3, Health(b));
		// The wreck forwards half of its 2 damage to b, so b goes from 3 to 2.
		Assert.True(wreck.OnDamage(null, 2, 0));
		Assert.Equal(2, Health(b));
	}

	[Fact]
	public void PartsRegenerateByTheirMode()
	{
		using Harness game = new Harness();
		Gunner unit = Harness.Make<Gunner>("Unit");
		Critical normal = Part(unit, 1), hold = Part(unit, 1, 1, Critical.RegenMode.onTriggerHold), shield = Part(unit, 1, 1, Critical.RegenMode.shield);
		Harness.On();
		Harness.Step(10);
		// The shield refuses damage while its unit is not firing. The normal and trigger-hold
		// parts take it.
		Assert.False(shield.OnDamage(null, 0.5f, 0));
		Assert.True(normal.OnDamage(null, 0.5f, 0) && hold.OnDamage(null, 0.5f, 0));
		unit.firing = true;
		Harness.Step();
		// Once the unit fires, the shield takes damage like the others.
		Assert.True(shield.OnDamage(null, 0.5f, 0));
		Harness.Step(60);
		// The trigger-hold part stays damaged for as long as the trigger is held.
		Assert.True(hold.isDamaged);
		unit.firing = false;
		// Within 66 steps of release the trigger-hold part is whole again, while the normal part
		// is still repairing.
		Harness.Step(66);
		Assert.False(hold.isDamaged);
		Assert.True(normal.isDamaged && normal.isRepairingAny);
		// With firing off again the shield refuses the 0.1 hit.
		Assert.False(shield.OnDamage(null, 0.1f, 0));
		Harness.Step(120);
		// The normal part reaches 0.5 after 120 more steps and 1 after 60 more. The shield stays
		// at 0.5 throughout.
		Assert.Equal(0.5f, Health(normal));
		Harness.Step(60);
		Assert.Equal(1, Health(normal));
		Assert.Equal(0.5f, Health(shield));
	}

	[Fact]
	public void RammingAJetWrecksItAndBulletsShootDownMinesAndMissiles()
	{
		using Harness game = new Harness();
		game.Title();
		game.Launch();
		Angel angel = Harness.Find<Angel>();
		AngelBody body = Harness.Find<AngelBody>();
		// Lower ram thresholds make the contact with a jet 15 ahead count as a ram that kills it.
		body.m_ramSpeed = 5;
		body.m_ramDamage = 1;
		AIAngel[] jets = Harness.FindAll<AIAngel>();
		jets[0].transform.position = angel.position + angel.forward * 15;
		Assert.True(Harness.StepUntil(() => jets[0].isDead, 60));
		Assert.True(jets[0].isRammed);
		Assert.Equal(1, Harness.Get<int>(Harness.Find<GameManager>(), "m_rammed"));

		Mine mine = Harness.Make<Mine>("Mine", null, 0, angel.position.z + 40, 9);
		mine.gameObject.AddComponent<BoxCollider>();
		Missile missile = Harness.Make<Missile>("Missile", null, 0, angel.position.z + 60, 9);
		missile.gameObject.AddComponent<BoxCollider>();
		missile.m_lifetime = 10;
		// A zero speed keeps the missile parked 60 ahead as a target. Fired(jets[1]) hands it to
		// the enemy side.
		missile.m_speed = missile.m_speedFinal = 0;
		Harness.On();
		missile.Fired(jets[1]);
		Input.SetKey(KeyCode.Space, true);
		// Held fire must destroy both the mine at 40 and the missile at 60 within 120 steps.
		Assert.True(Harness.StepUntil(() => Harness.Get<bool>(mine, "m_destroyed") && Harness.Get<bool>(missile, "m_destroyed"), 120));
		Assert.Equal(1, Harness.Get<int>(Harness.Find<GameManager>(), "m_minesDestroyed"));
	}

	[Fact]
	public void AWeaponFiresItsMagazinesThenReloadsAndASemiAutoFiresOncePerPull()
	{
		using Harness game = new Harness();
		Gunner unit = Harness.Make<Gunner>("Unit");
		Weapon auto = Harness.Make<Weapon>("Auto", unit), semi = Harness.Make<Weapon>("Semi", unit);
		Shot shot = Harness.Make<Shot>("Shot", Prefabs());
		foreach (Weapon w in new[] { auto, semi })
		{
			w.m_unit = unit;
			w.m_projectile = shot;
			w.m_firePos = new Transform[0];
			w.m_rounds = 3;
			w.m_magazines = 2;
			// Each weapon has 3 rounds in each of 2 magazines and a 0.5-second cycle.
			w.m_cycleRate = 0.5f;
		}
		semi.m_fullAuto = false;
		Harness.On();
		Shot.count = 0;
		// Runs 126 steps, calls Fire at steps 0, 100 and 120, and records the running shot total
		// after each step.
		int[] counts = new int[126];
		for (int i = 0; i < counts.Length; i++)
		{
			if (i == 0 || i == 100 || i == 120) auto.Fire();
			Harness.Step();
			counts[i] = Shot.count;
		}
		// The first magazine gives 3 by step 15. The total holds at 3 through step 38 and reaches
		// 6 by step 62. The call at 100 adds nothing by 119, and the call at 120 adds one shot by
		// 125.
		Assert.Equal(new[] { 3, 3, 6, 6, 6, 7 }, new[] { counts[15], counts[38], counts[62], counts[110], counts[119], counts[125] });
		// The auto weapon is switched off so its shots do not add to the semi-auto count.
		auto.gameObject.SetActive(false);
		Shot.count = 0;
		// Each Fire call on the semi-auto weapon gives exactly one shot over 20 steps.
		semi.Fire();
		Harness.Step(20);
		Assert.Equal(1, Shot.count);
		semi.Fire();
		Harness.Step(20);
		Assert.Equal(2, Shot.count);
	}

	[Fact]
	public void TheBestEnemyHasTheHighestScoreThenIsNearerAndTheClosestIsInRange()
	{
		using Harness game = new Harness();
		BaseUnit me = Harness.Make<BaseUnit>("Me"), far = Harness.Make<BaseUnit>("Far", null, 0, 50), near = Harness.Make<BaseUnit>("Near", null, 0, 30);
		BaseUnit dead = Harness.Make<BaseUnit>("Dead", null, 0, 10), neutral = Harness.Make<BaseUnit>("Neutral", null, 0, 5), ally = Harness.Make<BaseUnit>("Ally", null, 0, 5);
		// The dead, neutral and allied units carry score 9 but must all be skipped: dead has hull
		// 0, neutral has faction -1, and ally keeps the same unset faction as me.
		far.m_factionID = near.m_factionID = dead.m_factionID = 1;
		neutral.m_factionID = -1;
		far.m_score = 3;
		near.m_score = 2;
		dead.m_score = neutral.m_score = ally.m_score = 9;
		dead.m_hull = 0;
		Harness.On();
		// The higher score wins even though far, at 50, is farther than near, at 30.
		Assert.Same(far, me.GetBestEnemy());
		far.m_score = 2;
		// With the scores tied at 2, the nearer unit wins.
		Assert.Same(near, me.GetBestEnemy());
		// Near, at 30, is inside a 40 range. With a 20 range there is no valid enemy, since the
		// units at 5 and 10 are excluded.
		Assert.Same(near, me.GetClosestEnemy(40));
		Assert.Null(me.GetClosestEnemy(20));
	}
}
