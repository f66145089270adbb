/*
 * A weapon that also aims itself. Each frame while its unit lives, it turns a yaw angle about this
 * transform's local Z axis, and a pitch angle about an optional cannon child's X axis, toward the
 * weapon's target position. Both angles move at a fixed rate in degrees per second, and a separate
 * rate applies while the weapon is firing.
 */
using UnityEngine;

public class Turret : Weapon
{
	[Tooltip("The turret rotation speed along each axis.")]
	public float m_rotationSpeed = 60;
	public float m_rotationSpeedFire = 60;
	public float m_pitchMax = 90;
	public float m_pitchMin;
	public Transform m_cannon;
	float m_yaw;
	float m_pitch;

	public override void OnStart()
	{
        base.OnStart();
        // Yaw and pitch are seeded from the current pose so the turret does not snap on enable.
        m_yaw = transform.localEulerAngles.z;
		m_pitch = m_cannon ? m_cannon.transform.localEulerAngles.x : 0;
	}

	public override void OnUpdateAlive()
	{
		base.OnUpdateAlive();

		Transform turret = m_cannon ? m_cannon.transform : null;

		Vector3 position = GetTargetPosition ();
		// The target is taken into this transform's local space, which already includes the
		// current yaw. It is measured from the cannon's pivot, or offset by forward when there is
		// no cannon.
		Vector3 direction = transform.InverseTransformPoint (position);
		direction -= turret ? turret.localPosition : Vector3.forward;
		direction.Normalize ();

		// Because the local direction is relative to the current yaw, the atan2 offset over the
		// x/y plane is subtracted from m_yaw to get an absolute target.
		float targetYaw = m_yaw - Mathf.Atan2 (direction.x, direction.y) * Mathf.Rad2Deg;
		// Pitch is the elevation asin(z) of the unit direction, clamped to [m_pitchMin,
		// m_pitchMax].
		float targetPitch = Mathf.Clamp (Mathf.Asin (direction.z) * Mathf.Rad2Deg, m_pitchMin, m_pitchMax);

		float rotationSpeed = (isFiring ? m_rotationSpeedFire : m_rotationSpeed) * Time.deltaTime;
		// Each axis moves at most one step per frame and snaps to the target once within a step.
		// For example, 60 degrees per second at a deltaTime of 0.02 gives 1.2 degrees.
		if (m_yaw < targetYaw - rotationSpeed) {
			m_yaw += rotationSpeed;
		} else if (m_yaw > targetYaw + rotationSpeed) {
			m_yaw -= rotationSpeed;
		} else {
			m_yaw = targetYaw;
		}

		if (m_pitch < targetPitch - rotationSpeed) {
			m_pitch += rotationSpeed;
		} else if (m_pitch > targetPitch + rotationSpeed) {
			m_pitch -= rotationSpeed;
		} else {
			m_pitch = targetPitch;
		}

		transform.localRotation = Quaternion.Euler (0, 0, m_yaw);

		if (turret) {
			turret.localRotation = Quaternion.Euler (m_pitch, 0, 0);
		}
	}
}
