/*
 * Turns player input into flight for a unit whose handling comes from the attached AngelBody.
 * OnInput converts a look point into a steer value and aim point and records thrust and fire
 * requests; OnUpdateAlive acts on them with firing, boost switching, camera zoom, shake and
 * follow, then clears the per-frame fire flag; OnBodyUpdateAlive applies turn, lift, thrust and a
 * level spring to the rigidbody. BodyEnabled swaps bodies and copies their parameters. The static
 * EvalTarget and GetBestTarget pair picks a lock target for the client unit: call EvalTarget on
 * each candidate, then GetBestTarget once to read and reset the result.
 */
using UnityEngine;

public class Angel : BaseUnit
{
    public float m_viewSize = 100f;
    public float m_viewSizeOnBoost = 100f;
    public float m_viewSizeOnFire = 100f;
    public string m_camShakeOnBurn = string.Empty;
    public string m_camShakeOnFire = string.Empty;
    [Tooltip("How strongly force the body to zero the Y position.")]
    public float m_levelSpring = 10f;
    public GameObject m_onDeath;
    public Transform m_camTarget;

    private bool m_zoomed;
    /// <summary>
    /// 0 until the first thrust input, 1 for nominal and 2 for burn; once above 0 it never drops
    /// back to 0.
    /// </summary>
    private int m_throttle;
    private int m_throttleLast;
    private bool m_fire;
    private bool m_fireLast;
    private bool m_trigger;
    private float m_angVel;
    private float m_steer;
    private float m_fireDelay = 0f;
    private float m_invulnerableTime = 0f;
    private Vector3 m_aimPosLocal = Vector3.zero;
    private Vector3 m_aimDirLocal = Vector3.zero;
    private IDamageable m_targetLock;
    private Vector3 m_lastVelocity = Vector3.zero;
    private AngelBody m_currentBody;

    /// <summary>
    /// Lock candidates must lie within about 26 degrees of the client's aim direction (dot 0.9) and
    /// 250 units on the horizontal plane.
    /// </summary>
    private const float MIN_TARGET_DOT = 0.9f;
    private const float MAX_TARGET_DISTSQ = 250f * 250f;
    /// <summary>
    /// Running best candidate shared by all calls to EvalTarget until GetBestTarget resets it.
    /// </summary>
    private static int s_bestScore = 0;
    private static float s_bestDot = MIN_TARGET_DOT;
    private static float s_bestDistSq = MAX_TARGET_DISTSQ;
    private static IDamageable s_best;

    public override bool isInvulnerable { get { return m_invulnerableTime > Time.time; } }
    public override Vector3 forward
    {
        get
        {
            Transform body = m_currentBody ? m_currentBody.m_transOverride : null;

            return body ? body.forward : transform.forward;
        }
    }
    public override bool isThrusting { get { return m_throttle > 1; } }
    public override bool isFiring { get { return m_currentBody ? m_currentBody.isFiring : false; } }
    public override Vector3 aimPos { get { return transform.TransformPoint(m_aimPosLocal); } }
    public override Vector3 aimDir { get { return transform.TransformDirection(m_aimDirLocal); } }
    public override IDamageable critical { get { return m_currentBody ? m_currentBody.m_critical : null; } }
    public override IDamageable targetLock { get { return m_targetLock; } set { m_targetLock = value; } }

    private float lift { get { return m_currentBody ? m_currentBody.m_lift : 0f; } }
    private float rollAngle { get { return m_currentBody ? m_currentBody.m_rollAngle : 0f; } }
    private float rollAngleOnBurn { get { return m_currentBody ? m_currentBody.m_rollAngleOnBurn : 0f; } }
    private float thrustNominal { get { return m_currentBody ? m_currentBody.thrustNominal : 0f; } }
    private float thrustOnBurn { get { return m_currentBody ? m_currentBody.thrustOnBurn : 0f; } }
    private float rotationSpeed { get { return m_currentBody ? m_currentBody.rotation : 0f; } }
    private float rotationSpeedOnBurn { get { return m_currentBody ? m_currentBody.rotationOnBurn : 0f; } }

    private void OnCollisionEnter(Collision collision)
    {
        float ramSpeed = m_currentBody ? m_currentBody.m_ramSpeed : 0f;
        if (ramSpeed < 0.001f)
        {
            // no ram
            return;
        }

        ContactPoint cp = collision.contacts[0];

        Vector3 normal = cp.normal;
        // m_lastVelocity is set in OnBodyUpdateAlive, so it holds the velocity of the last physics
        // step before this contact.
        Vector3 vel = m_lastVelocity;

        float force = -Vector3.Dot(normal, vel);

        if (force > ramSpeed)
        {
            IDamageable target = collision.collider.GetComponentInParent<IDamageable>();

            if (target != null && target.GetFactionID() != m_factionID)
            {
                // Damage scales with how far impact speed exceeds the threshold, e.g. ramSpeed 10
                // and impact 15 deal 1.5 × m_ramDamage; damage type 1 is the ram type.
                target.OnDamage(this, m_currentBody.m_ramDamage * (force / ramSpeed), 1);
            }
        }
    }

    public override void OnInput(Vector3 lookAt, bool thrust, bool fire)
    {
        bool hasLook = lookAt.sqrMagnitude > 0.001f;

        // external
        Vector3 dir = hasLook ? transform.InverseTransformVector(lookAt - position) : Vector3.zero;
        float dist = dir.magnitude;

        if(dist > 0.001f)
        {
            dir /= dist;
            // Bearing in half-turns, from -1 to 1, positive to the right.
            float bearing = (Mathf.Atan2(dir.x, dir.z) / Mathf.PI);

            // Beyond a quarter half-turn (45 degrees, 0.0625 squared) steering saturates to ±1;
            // closer in it is bearing × angularDrag, e.g. 18 degrees gives 0.1 × angularDrag.
            m_steer = Mathf.Clamp(bearing * bearing > 0.0625f ? Mathf.Sign(bearing) : bearing * angularDrag, -1f, 1f);
        }
        else
        {
            m_steer = 0f;
        }

        if (hasLook)
        {
            m_aimPosLocal = transform.InverseTransformPoint(lookAt);
            m_aimDirLocal = m_aimPosLocal.normalized;
        }

        if (thrust)
        {
            bool hasBurn = m_currentBody && m_currentBody.thrustOnBurn > 0.001f;

            m_throttle = hasBurn ? 2 : 1;
        }
        else
        {
            if (m_throttle > 0)
            {
                // reset back to nominal
                m_throttle = 1;
            }
        }

        if(fire)
        {
            // m_fire lasts one frame and is cleared at the end of OnUpdateAlive; m_trigger stays
            // set until consumed.
            m_trigger = m_fire = true;
        }
    }

    public override void OnUpdateAlive()
    {
        base.OnUpdateAlive();

        if (m_currentBody)
        {
            m_currentBody.OnUpdateAlive();

            // While the body still has forced-burn time and the throttle is engaged, burn is
            // forced and the timer counts down by frame time.
            if (m_throttle > 0 && m_currentBody.m_forceBurn > 0.001f)
            {
                m_throttle = 2;
                m_currentBody.m_forceBurn -= Time.deltaTime;
            }

            if (m_fireDelay > 0.001f)
            {
                if(!m_fire)
                {
                    m_fireDelay = m_currentBody.Fire(true) ? 0f : m_fireDelay;

                    // consume trigger
                    m_trigger = false;
                }

                m_fireDelay -= Time.deltaTime;
            }

            if (m_fire && m_trigger && m_fireDelay < 0.001f)
            {
                m_currentBody.Fire(false);
            }

            // Boost is toggled only on the frame the throttle crosses into or out of burn, by
            // comparing with the previous frame's value.
            if (m_throttle > 1 && m_throttleLast < 2)
            {
                // burn on
                m_currentBody.ActivateBoost(true);
            }
            else if (m_throttle < 2 && m_throttleLast >= 2)
            {
                // burn off
                m_currentBody.ActivateBoost(false);
            }

            if (m_camTarget)
            {
                // The camera target sits m_camForward ahead along local z, 1.6 times farther while
                // thrusting, plus a quarter second of horizontal velocity lead.
                Vector3 center = transform.TransformPoint(0f, 0f, (this.isThrusting ? 1.6f : 1f) * m_currentBody.m_camForward);
                Vector3 vel = velocity;

                vel.y = 0f;

                m_camTarget.transform.position = center + vel * 0.25f;
            }

            bool isThrusting = this.isThrusting;
            bool isFiring = this.isFiring;

            // F1 toggles m_zoomed, which divides every view size by 1.4, e.g. 100 becomes about
            // 71.4.
            float zoom = m_zoomed ? 1f / 1.4f : 1f;

            // Zoom priority is firing, then thrusting, then nominal; the shake below prefers burn
            // over firing.
            if (isFiring)
            {
                // firing
                CamController.Zoom(m_viewSizeOnFire * zoom);
            }
            else if (isThrusting)
            {
                // thrusting
                CamController.Zoom(m_viewSizeOnBoost * zoom);
            }
            else
            {
                // nominal
                CamController.Zoom(m_viewSize * zoom);
            }

            if (isThrusting)
            {
                CamController.Shake(m_camShakeOnBurn);
            }
            else if(isFiring)
            {
                CamController.Shake(m_camShakeOnFire);
            }
        }

        m_fireLast = m_fire;
        m_fire = false;
        m_throttleLast = m_throttle;

        if(Input.GetKeyDown(KeyCode.F1))
        {
            m_zoomed = !m_zoomed;
        }
    }

    public override void OnBodyUpdateAlive()
    {
        base.OnBodyUpdateAlive();

        // Before any thrust input the body gets no steering or thrust forces from here.
        if (m_throttle < 1)
        {
            // thruster
            return;
        }

        float rotation = m_throttle > 1 ? rotationSpeedOnBurn : rotationSpeed;

        Vector3 vel = velocity;
        Transform trans = transform;

        m_lastVelocity = vel;

        Vector3 planarForward = trans.forward;
        planarForward.y = 0f;
        planarForward.Normalize();

        // Keeps heading, drops pitch and banks opposite to m_steer by the nominal or burn roll
        // angle; with no rotation speed the bank is zero.
        Quaternion rot = Quaternion.Euler(0f, Mathf.Atan2(planarForward.x, planarForward.z) * Mathf.Rad2Deg, rotation > 0.001f ? m_steer * -(m_throttle > 1 ? rollAngleOnBurn : rollAngle) : 0f);
        // Blends toward that attitude by angularDrag × deltaTime, e.g. 10% per step at drag 5 and
        // 0.02 s.
        Quaternion rotTarget = Quaternion.Slerp(trans.rotation, rot, m_body.angularDrag * Time.deltaTime);

        // Steer accumulates into a yaw rate in degrees per second that decays exponentially by the
        // angular drag.
        m_angVel += m_steer * rotation * Time.deltaTime;
        if (m_angVel * m_angVel > 0.001f)
        {
            rotTarget = Quaternion.Euler(0f, m_angVel * Time.deltaTime, 0f) * rotTarget;
        }
        m_angVel -= m_angVel * m_body.angularDrag * Time.deltaTime;

        m_body.MoveRotation(rotTarget);
        
        Vector3 impulse = Vector3.zero;

        float lift = this.lift;

        if(lift > 0.001f)
        {
            // lift and simple air resistance
            impulse += trans.up * (Quaternion.Inverse(trans.rotation) * vel).y * -lift * Time.deltaTime;
        }

        float thrust = m_throttle > 1 ? thrustOnBurn : thrustNominal;
        if(thrust > 0.001f)
        {
            // thrust
            impulse += trans.forward * (thrust * Time.deltaTime);
        }

        if (m_levelSpring > 0.001f)
        {
            float dy = trans.position.y;

            // Overwrites the vertical impulse with a damped spring toward y = 0; with the default
            // spring 10, y = 1, vy = 0 and dt 0.02 it is -0.2.
            impulse.y = -dy * m_levelSpring * Time.deltaTime - vel.y * m_levelSpring * Time.deltaTime;
        }

        if(impulse.sqrMagnitude > 0.001f)
        {
            m_body.AddForce(impulse, ForceMode.VelocityChange);
        }
    }

    public override void OnWreck(int points, BaseUnit shooter, int damageType)
    {
        base.OnWreck(points, shooter, damageType);

        // Only a surviving hit grants the one-second window, letting isInvulnerable report true
        // until it ends.
        if(isAlive)
        {
            // strong invulnerable time
            m_invulnerableTime = Time.time + 1f;
        }
    }

    public override void OnDeath(BaseUnit killer)
    {
        base.OnDeath(killer);

        if (m_body)
        {
            m_body.useGravity = true;
            m_body.drag = 0f;
            m_body.angularDrag = 0.05f;

            Vector3 origin = transform.InverseTransformVector(velocity);

            m_body.AddRelativeTorque(0f, origin.x * -0.01f, origin.z * 0.01f, ForceMode.VelocityChange);
        }

        if(m_currentBody)
        {
            m_currentBody.OnDeath();
        }

        if (m_onDeath)
        {
            m_onDeath.SetActive(true);
        }
    }

    public override void OnScore(int scored, int scoredRaw)
    {
        if(m_currentBody)
        {
            m_currentBody.OnScore(scored, scoredRaw);
        }
    }

    public void BodyEnabled(AngelBody body)
    {
        // ReplaceBody can veto the swap, in which case the new body is hidden and the current one
        // stays.
        if(body && !body.ReplaceBody(m_currentBody))
        {
            // don't allow adding the body because it's not meant to be in use for whatever reason
            body.gameObject.SetActive(false);

            return;
        }

        if (m_currentBody)
        {
            // disable current

            if(m_currentBody.m_instantiate)
            {
                Destroy(m_currentBody.gameObject);
            }
            else if(m_currentBody != body)
            {
                m_currentBody.gameObject.SetActive(false);
            }
        }

        // enable new
        if ((m_currentBody = body && body.m_instantiate ? Instantiate(body, position, rotation) as AngelBody : body))
        {
            m_currentBody.transform.SetParent(transform, true);

            // take parameters
            m_currentBody.m_angel = this;
            m_hull = m_currentBody.m_hull;
            m_invulnerableTime = Time.time + m_currentBody.m_invulnerableTime;

            if (m_body)
            {
                m_body.mass = m_currentBody.m_mass > 0.001f ? m_currentBody.m_mass : 1f;
                m_body.drag = m_currentBody.m_drag;
                m_body.angularDrag = m_currentBody.m_angularDrag;
            }
        }

        if(body && body.m_instantiate)
        {
            body.gameObject.SetActive(false);
        }
    }

    public static void EvalTarget(IDamageable target)
    {
        BaseUnit client = BaseUnit.client;

        // Skips when there is no client, or the target is dead or on the client's own faction.
        if (client == null || target == null || client.m_factionID == target.GetFactionID() || target.IsDead())
        {
            return;
        }

        int score = target.GetScore();

        if (score < s_bestScore)
        {
            // preference to bigger targets
            return;
        }

        Vector3 position = target.GetCenter();
        Vector3 toTarget = position - client.position;
        // Distance and direction are measured on the horizontal plane; e.g. a target 200 units
        // away gives 40000, under the 62500 limit.
        toTarget.y = 0f;
        float distSq = toTarget.sqrMagnitude;

        if (distSq > 0.001f && distSq < MAX_TARGET_DISTSQ)
        {
            toTarget /= Mathf.Sqrt(distSq);

            float dot = Vector3.Dot(toTarget, client.aimDir);

            if (dot < MIN_TARGET_DOT)
            {
                // not a direct target
                return;
            }

            // A higher score always wins; an equal score wins only if it is both more centred and
            // closer than the current best.
            if (score > s_bestScore || (dot > s_bestDot && distSq < s_bestDistSq))
            {
                s_bestScore = score;
                s_bestDot = dot;
                s_bestDistSq = distSq;
                s_best = target;
            }
        }
    }

    public static IDamageable GetBestTarget()
    {
        // Reading also resets the static state, so a second call without new EvalTarget calls
        // returns null.
        IDamageable target = s_best;

        // reset for the next evaluation
        s_bestScore = 0;
        s_bestDot = MIN_TARGET_DOT;
        s_bestDistSq = MAX_TARGET_DISTSQ;
        s_best = null;

        return target;
    }
}
