/*
 * Fires at m_target on a fixed cooldown once it is farther than the warning range: a bullet object
 * is spawned at the target's velocity-predicted position plus a random scatter offset, flattened
 * to y = 0, and removed after one second. Damage does not travel with the bullet; it goes straight
 * to the target's critical part, only beyond the lethal range and only when the bullet spawned.
 */
using UnityEngine;

public class AIAA : MonoBehaviour
{
    public float m_prediction;
    public BaseUnit m_target;
    public GameObject m_bullet;
    public float m_damage = 1f;
    public float m_fireRate = 1f;
    public float m_warningRange = 500f;
    public float m_lethalRange = 1500f;
    public float m_warningScatterRange = 100f;
    public float m_lethalScatterRange = 10f;
    public string m_camShake = string.Empty;
    
    private float m_nextShot = 0f;

    private void Update()
    {
        float time = Time.time;

        if (m_target == null || m_target.isDead || m_nextShot > time)
        {
            return;
        }

        Vector3 targetPos = m_target.position;
        Vector3 diff = targetPos - transform.position;

        // Squared once so they compare with sqrMagnitude directly; the default 500 gives 250000.
        float warningRange = m_warningRange * m_warningRange;
        float lethalRange = m_lethalRange * m_lethalRange;
        float sqrDist = diff.sqrMagnitude;

        if (sqrDist > warningRange)
        {
            float scatter = sqrDist > lethalRange ? m_lethalScatterRange : m_warningScatterRange;

            // make a target pos with error margin
            Vector3 pos = (targetPos + m_target.velocity * m_prediction) + Random.insideUnitSphere * scatter;
            pos.y = 0f;

            // fire
            GameObject bullet = Instantiate(m_bullet, pos, Quaternion.identity) as GameObject;

            if (bullet)
            {
                bullet.SetActive(true);

                // do hit
                if (sqrDist > lethalRange)
                {
                    m_target.critical.OnDamage(null, m_damage, 0);
                }

                CamController.Shake(m_camShake);

                Destroy(bullet, 1f);
            }

            // Only a shot resets the cooldown, so while the target is inside the warning range the
            // check repeats every frame.
            m_nextShot = time + m_fireRate;
        }
    }
}
