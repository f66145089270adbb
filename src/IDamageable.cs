/*
 * Lets damage code query a target's faction, score, center and death state, and apply damage to
 * it.
 */
using UnityEngine;

public interface IDamageable
{
	bool IsDead();
	int GetFactionID();
	int GetScore();
	GameObject GetGameObject();
	BaseUnit GetAsUnit();
	Vector3 GetCenter();
	bool OnDamage(BaseUnit shooter, float damage, int damageType = 0);
}
