/*
 * Drives a slow AI ship with two loops sharing m_action and m_target: OnUpdateAlive, gated by
 * m_nextAction, fires the weapon while the target is within m_engageRange and otherwise switches
 * to reach, and OnBodyUpdateAlive always turns toward the target but thrusts only in reach. A
 * level spring holds the body near y = 0, and on death it tumbles with heavier drag and moves the
 * camera target toward the killer.
 */
using UnityEngine;

public class AICapital : BaseUnit
{
    public float m_thrust = 10f;
    public float m_rotation = 15f;
    public float m_roll;
    [Tooltip("How strongly force the body to zero the Y position.")]
    public float m_levelSpring = 1f;
    [Tooltip("The range at which engage the target.")]
    public float m_engageRange = 100f;
    public Critical m_critical;
    public Weapon m_weapon;
    public Transform m_camTarget;
    
    private float m_angVel;
    private Action m_action;
    private float m_nextAction;

    private enum Action
    {
        idle,
        reach,

        actions,
    }

    public override Vector3 aimPos
    {
        get
        {
            return m_target ? m_target.criticalPos : base.aimPos;
        }
    }

    public override IDamageable critical { get { return m_critical; } }
    public override IDamageable targetLock
    {
        get
        {
            // No lock without a target; writes are ignored.
            return m_target ? m_target.critical : null;
        }
        set
        {
        }
    }

    public override void OnUpdateAlive()
    {
        base.OnUpdateAlive();

        if (m_nextAction > Time.time)
        {
            // skip until next action
            return;
        }

        if (m_target && m_target.isAlive)
        {
            float distSq = (m_target.position - position).sqrMagnitude;

            // Compares squared distances; with the default range 100 the threshold is 10000.
            if (distSq < m_engageRange * m_engageRange)
            {
                // In range the ship stops thrusting and fires; a failed Fire retries after one
                // second, a successful one waits the weapon's actionTime.
                m_action = Action.idle;

                if (m_weapon && m_weapon.Fire(false))
                {
                    m_nextAction = Time.time + m_weapon.actionTime;
                }
                else
                {
                    m_nextAction = Time.time + 1f;
                }
            }
            else
            {
                m_action = Action.reach;
                m_nextAction = Time.time + 0.25f;
            }
        }
        else
        {
            // enter idle mode
            m_action = Action.idle;
            m_nextAction = Time.time + 0.25f;
        }
    }

    public override void OnBodyUpdateAlive()
    {
        base.OnBodyUpdateAlive();

        Vector3 vel = velocity;

        // turn movement

        Transform trans = transform;
        float targetX = 0f;

        if (m_target)
        {
            // Steering aims at the target's current position with no velocity lead; any target
            // more than about 2.6 degrees off the nose gives full turn input.
            Vector3 localPos = transform.InverseTransformPoint(m_target.position);
            localPos.y = 0f;
            localPos.Normalize();

            if (localPos.z < 0.999f)
            {
                targetX = localPos.x > 0.001f ? 1f : -1f;
            }
        }

        Vector3 planarForward = trans.forward;
        planarForward.y = 0f;
        planarForward.Normalize();

        // ideal body rotation
        Quaternion rot = Quaternion.Euler(0f, Mathf.Atan2(planarForward.x, planarForward.z) * Mathf.Rad2Deg, -targetX * m_roll);

        // sharp turn at the start of the motion
        Quaternion rotTarget = Quaternion.Slerp(trans.rotation, rot, m_body.angularDrag * Time.deltaTime);

        // update angle
        if (targetX * targetX > 0.001f)
        {
            m_angVel += targetX * m_rotation * Time.deltaTime;
        }

        // keep rolling upright when flipped
        if (trans.up.y < -0.9f)
        {
            rotTarget = Quaternion.identity;
        }
        else if (m_angVel * m_angVel > 0.001f)
        {
            rotTarget = Quaternion.Euler(0f, m_angVel * Time.deltaTime, 0f) * rotTarget;
        }

        // Yaw rate decays by angularDrag × deltaTime per step.
        m_angVel -= m_angVel * m_body.angularDrag * Time.deltaTime;
        m_body.MoveRotation(rotTarget);

        Vector3 impulse = Vector3.zero;

        // Forward thrust only while reaching, so an engaging ship coasts and just turns.
        if (m_action == Action.reach)
        {
            // thrust
            impulse += trans.forward * m_thrust * Time.deltaTime;
        }

        // level spring
        if (m_levelSpring > 0.001f)
        {
            float dy = trans.position.y;

            // The spring overwrites the vertical thrust component; e.g. y = 3, vy = 0, spring 1,
            // dt 0.02 gives a -0.06 velocity change.
            impulse.y = -dy * m_levelSpring * Time.deltaTime - vel.y * m_levelSpring * Time.deltaTime;
        }

        if (impulse.sqrMagnitude > 0.001f)
        {
            m_body.AddForce(impulse, ForceMode.VelocityChange);
        }
    }

    public override void OnDeath(BaseUnit killer)
    {
        base.OnDeath(killer);

        if (m_body)
        {
            m_body.useGravity = true;
            m_body.constraints = RigidbodyConstraints.None;

            // add some more drag since it's bigger and heavier
            m_body.drag = 0.25f;
            m_body.angularDrag = 0.16f;

            // The random direction is taken into local space; the absolute x term keeps the pitch
            // torque non-negative, with a smaller yaw and a full roll component.
            Vector3 rnd = transform.InverseTransformVector(Random.onUnitSphere);
            m_body.AddRelativeTorque(Mathf.Abs(rnd.x) * 0.6f, rnd.y * 0.16f, rnd.z, ForceMode.VelocityChange);
        }

        if (m_camTarget && killer)
        {
            // The camera target moves a quarter of the way from the ship to its killer, e.g. 40
            // units along a 160-unit gap.
            m_camTarget.position = Vector3.Lerp(position, killer.position, 0.25f);
        }
    }
}
