/*
 * Drives an AI flyer through a timed state machine and a physics steering loop that share
 * m_action, m_target and m_nextAction. OnUpdateAlive advances the state only once m_nextAction has
 * passed: takeoff, then aim or reach by range and view cone, aim to firing, firing to escape, then
 * back to the choice. OnBodyUpdateAlive reads the state each physics step to pick a steering
 * point, roll, turn rate, thrust and boost effects. BodyEnabled swaps the active UnitBody and
 * copies its mass and drag onto the rigidbody.
 */
using UnityEngine;

public class AIAngel : BaseUnit
{
    public float m_thrust = 60f;
    public float m_thrustAft = 100f;
    public float m_rotation = 180f;
    public float m_rotationAft = 360f;
    public float m_roll = 60f;
    public float m_rollAft = 30f;
    [Tooltip("Extra drag on the Y axis. Roll is important.")]
    public float m_lift;
    [Tooltip("How strongly force the body to zero the Y position.")]
    public float m_levelSpring = 1f;
    [Tooltip("The range at which engage the target.")]
    public float m_engageRange = 100f;
    [Tooltip("The angle at which engage the target.")]
    public float m_engageCone = 60f;
    [Tooltip("How long aim before firing.")]
    public float m_aimTime = 1f;
    [Tooltip("How long aft away from the target.")]
    public float m_escapeTime = 1f;
    [Tooltip("How long thrust straight at takeoff.")]
    public float m_takeoffTime = 1f;
    public float m_targetPrediction = 0.25f;
    public bool m_takeoffFullSpeed;
    public Critical m_critical;
    public Weapon m_weapon;
    public ParticleSystem[] m_boostEffect;
    
    private bool m_lastAft = false;
    private bool m_hasFired = false;
    private int m_lastDamageType;
    /// <summary>
    /// Yaw rate in degrees per second, built up by steering and decayed by the rigidbody's angular
    /// drag each physics step.
    /// </summary>
    private float m_angVel;
    private Action m_action;
    private float m_nextAction;
    private UnitBody m_currentBody;
    private Transform m_avoid;

    private enum Action
    {
        takeoff,
        reach = 2,
        aim,
        firing,
        escape,

        actions,
    }

    public override bool isShredded { get { return m_critical ? m_critical.isDestroyedAll : false; } }
    /// <summary>
    /// Damage type 1 is the type Angel passes for ram hits; it is recorded in OnWreck.
    /// </summary>
    public override bool isRammed { get { return m_lastDamageType == 1; } }
    public override bool hasFired { get { return m_hasFired; } }
    public override Vector3 aimPos
    {
        get
        {
            // While aiming or firing, the aim point leads the target's critical point by
            // m_targetPrediction seconds of its velocity, e.g. 0.25 s at 40 units/s puts it 10
            // units ahead.
            return (m_target && (m_action == Action.aim || m_action == Action.firing)) ? m_target.criticalPos + m_target.velocity * m_targetPrediction : base.aimPos;
        }
    }
    public override IDamageable critical { get { return m_critical; } }
    public override IDamageable targetLock
    {
        get
        {
            // No lock without a target; the setter ignores writes.
            return m_target ? m_target.critical : null;
        }
        set
        {
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (m_avoid)
        {
            return;
        }

        m_avoid = other.transform;
    }

    private void OnTriggerExit(Collider other)
    {
        if(m_avoid && m_avoid == other.transform)
        {
            m_avoid = null;
        }
    }

    public override void OnStart()
    {
        base.OnStart();

        m_action = Action.takeoff;
        m_nextAction = Time.time + m_takeoffTime;

        if (m_takeoffFullSpeed && m_body)
        {
            m_body.AddRelativeForce(0f, 0f, m_thrustAft, ForceMode.VelocityChange);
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
            // Aim moves to firing and firing to escape; every other state, including takeoff,
            // reach and escape, re-evaluates whether to attack.
            if (m_action == Action.aim)
            {
                m_action = Action.firing;

                // The action becomes firing even when Fire fails, so a failed shot still leads to
                // escape after the one-second delay.
                if (m_weapon && m_weapon.Fire(false))
                {
                    m_hasFired = true;
                    m_nextAction = Time.time + m_weapon.actionTime;
                }
                else
                {
                    m_nextAction = Time.time + 1f;
                }
            }
            else if (m_action == Action.firing)
            {
                m_action = Action.escape;
                m_nextAction = Time.time + m_escapeTime;
            }
            else
            {
                Transform trans = transform;
                Vector3 dir = m_target.position - trans.position;
                float dist = dir.magnitude;

                if (dist > 0.001f)
                {
                    dir /= dist;
                }

                // Engages only within range and inside the cone: the dot of forward and direction
                // must exceed the cosine of half the cone, so the default 60 degrees needs a dot
                // above cos 30° ≈ 0.866.
                if (dist < m_engageRange && Vector3.Dot(trans.forward, dir) > Mathf.Cos(m_engageCone * 0.5f * Mathf.Deg2Rad))
                {
                    m_action = Action.aim;
                    m_nextAction = Time.time + m_aimTime;
                }
                else
                {
                    m_action = Action.reach;
                    m_nextAction = Time.time + 0.25f;
                }
            }
        }
        else
        {
            // enter idle mode
            m_action = Action.aim;
            m_nextAction = Time.time + 0.25f;
            // Dropping the target keeps later updates in this idle branch; with no target the body
            // gets no turn input and nominal forward thrust.
            m_target = null;
        }
    }

    public override void OnBodyUpdateAlive()
    {
        base.OnBodyUpdateAlive();

        Vector3 vel = velocity;

        // turn movement

        Transform trans = transform;
        bool isTakeoff = m_action == Action.takeoff;
        // Takeoff, reach and escape use the aft thrust, turn rate and roll and light the boost
        // effects; aim and firing use the nominal values.
        bool isAft = m_action == Action.takeoff || m_action == Action.reach || m_action == Action.escape;
        float targetX = 0f;

        if (m_target && !isTakeoff)
        {
            bool isAttack = m_action == Action.aim || m_action == Action.firing;
            Vector3 targetPos = m_target.position;

            if (isAttack)
            {
                targetPos += m_target.velocity * m_targetPrediction;
            }
            else if (m_action == Action.escape)
            {
                // Escape mirrors the target's position one second ahead through this unit's
                // position, so the steering point lies directly away from it; e.g. self at 0 and
                // target heading to 10 gives a point at -10.
                targetPos = position + position - (m_target.position + (m_target.velocity * 1f));
            }
            else
            {
                // Reach leads the target by m_targetPrediction and subtracts 0.1 s of this unit's
                // own velocity.
                targetPos += m_target.velocity * m_targetPrediction - velocity * 0.1f;
            }

            Vector3 localPos = transform.InverseTransformPoint(targetPos);
            localPos.y = 0f;
            localPos.Normalize();

            // Steering is full left or right: any point more than about 2.6 degrees off the nose,
            // including behind, gives targetX of ±1.
            if (localPos.z < 0.999f)
            {
                targetX = localPos.x > 0.001f ? 1f : -1f;
            }
        }

        Vector3 planarForward = trans.forward;
        planarForward.y = 0f;
        planarForward.Normalize();

        // ideal body rotation
        Quaternion rot = Quaternion.Euler(0f, Mathf.Atan2(planarForward.x, planarForward.z) * Mathf.Rad2Deg, -targetX * (isAft ? m_rollAft : m_roll));

        // sharp turn at the start of the motion
        Quaternion rotTarget = Quaternion.Slerp(trans.rotation, rot, m_body.angularDrag * Time.deltaTime);

        // update angle
        if(targetX * targetX > 0.001f)
        {
            m_angVel += targetX * (isAft ? m_rotationAft : m_rotation) * Time.deltaTime;
        }

        // keep rolling upright when flipped
        if(trans.up.y < -0.9f)
        {
            rotTarget = Quaternion.identity;
        }
        else if(m_angVel * m_angVel > 0.001f)
        {
            rotTarget = Quaternion.Euler(0f, m_angVel * Time.deltaTime, 0f) * rotTarget;
        }

        m_angVel -= m_angVel * m_body.angularDrag * Time.deltaTime;
        m_body.MoveRotation(rotTarget);

        Vector3 impulse = Vector3.zero;

        // lift and simple air resistance
        if (m_lift > 0.001f)
        {
            impulse += trans.up * (Quaternion.Inverse(trans.rotation) * vel).y * -m_lift * Time.deltaTime;
        }

        Vector3 dirTarget = trans.forward;

        // avoid obstacle (assume target is too close)
        if (m_avoid)
        {
            if (!isTakeoff && m_avoid.gameObject.activeInHierarchy)
            {
                Vector3 targetDir = position - m_avoid.position;
                targetDir.y = 0f;

                // Adds a unit vector pointing horizontally away from the obstacle to forward and
                // renormalizes, so thrust points between the two.
                dirTarget += targetDir.normalized;
                dirTarget.Normalize();

                Debug.DrawLine(position, m_avoid.position, Color.red);
            }
            else
            {
                m_avoid = null;
            }
        }

        // thrust
        impulse += dirTarget * (isAft ? m_thrustAft : m_thrust) * Time.deltaTime;

        // level spring (don't do it to thruster takeoff)
        if (!isTakeoff && m_levelSpring > 0.001f)
        {
            float dy = trans.position.y;

            // Replaces the vertical impulse entirely with a spring toward y = 0 damped by vertical
            // speed; e.g. y = 2, vy = 1, spring 1, dt 0.02 gives -0.06.
            impulse.y = -dy * m_levelSpring * Time.deltaTime - vel.y * m_levelSpring * Time.deltaTime;
        }

        if (impulse.sqrMagnitude > 0.001f)
        {
            m_body.AddForce(impulse, ForceMode.VelocityChange);
        }

        // enable/disable fx
        if (isAft && !m_lastAft)
        {
            for (int i = 0, imax = m_boostEffect.Length; i < imax; i++)
            {
                ParticleSystem fx = m_boostEffect[i];

                if (fx && fx.gameObject.activeInHierarchy)
                {
                    fx.Play(true);
                }
            }
        }
        else if (!isAft && m_lastAft)
        {
            for (int i = 0, imax = m_boostEffect.Length; i < imax; i++)
            {
                ParticleSystem fx = m_boostEffect[i];

                if (fx && fx.gameObject.activeInHierarchy)
                {
                    fx.Stop(true);
                }
            }
        }

        m_lastAft = isAft;
    }

    public override void OnWreck(int points, BaseUnit shooter, int damageType)
    {
        // Recorded before base.OnWreck runs, so isRammed reflects this hit from then on.
        m_lastDamageType = damageType;

        base.OnWreck(points, shooter, damageType);
    }

    public override void OnDeath(BaseUnit killer)
    {
        base.OnDeath(killer);

        if(m_currentBody)
        {
            m_currentBody.OnDeath();
        }

        if (m_body)
        {
            m_body.useGravity = true;
            m_body.constraints = RigidbodyConstraints.None;

            if (!m_currentBody)
            {
                m_body.drag = 0f;
                m_body.angularDrag = 0.05f;
            }

            Vector3 rnd = Random.onUnitSphere;
            Vector3 origin = transform.InverseTransformVector(velocity);

            // Tumble torque mixes a random spin with yaw from local sideways speed and roll from
            // forward speed, so faster wrecks spin harder.
            m_body.AddRelativeTorque(rnd.x * 0.5f, rnd.y * 0.1f + origin.x * -0.05f, rnd.z * 0.5f + origin.z * 0.05f, ForceMode.VelocityChange);
        }
    }

    public void BodyEnabled(UnitBody body)
    {
        if (body == m_currentBody)
        {
            // ignore
            return;
        }

        if (m_currentBody)
        {
            // disable current
            m_currentBody.gameObject.SetActive(false);
        }

        // enable new
        if ((m_currentBody = body) && m_body)
        {
            // A mass at or below 0.001 falls back to 1; passing null clears the current body
            // without touching the rigidbody.
            m_body.mass = m_currentBody.m_mass > 0.001f ? m_currentBody.m_mass : 1f;
            m_body.drag = m_currentBody.m_drag;
            m_body.angularDrag = m_currentBody.m_angularDrag;
        }
    }
}
