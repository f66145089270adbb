/*
 * Forms a linked chain of engine parts through `m_next`. Each thrust and rotation property adds
 * this part's value, or zero when its object is inactive in the hierarchy, to the sum from the
 * rest of the chain. `PlayBoost` walks the same chain, starting or stopping the particle effects
 * of active parts.
 */
using UnityEngine;

public class AngelEngine : MonoBehaviour
{
	[Tooltip("How much thrust when not throttling.")]
	public float m_thrustNominal;
	public float m_thrustOnBurn = 100.0f;
	public float m_rotation = 180.0f;
	public float m_rotationOnBurn = 60.0f;
	public BaseUnit m_unit;
	public AngelEngine m_next;
	public ParticleSystem[] m_boostEffect;

	public float thrustNominal { get { return (this.gameObject.activeInHierarchy ? this.m_thrustNominal : 0.0f) + (this.m_next ? this.m_next.thrustNominal : 0.0f); } }
	public float thrustOnBurn  { get { return (this.gameObject.activeInHierarchy ? this.m_thrustOnBurn  : 0.0f) + (this.m_next ? this.m_next.thrustOnBurn : 0.0f);  } }
	public float rotation      { get { return (this.gameObject.activeInHierarchy ? this.m_rotation      : 0.0f) + (this.m_next ? this.m_next.rotation : 0.0f);      } }
	public float rotationOnBurn{ get { return (this.gameObject.activeInHierarchy ? this.m_rotationOnBurn: 0.0f) + (this.m_next ? this.m_next.rotationOnBurn : 0.0f);} }

	private void OnEnable()
	{
		// An engine enabled while its unit is already thrusting starts its boost effect at once
		// instead of waiting for the next boost call.
		if (this.m_unit && this.m_unit.isThrusting)
			this.PlayBoost(true);
	}

	public void PlayBoost(bool play)
	{
		// The next part is handled first, so inactive parts still pass the call down the chain.
		if (this.m_next)
			this.m_next.PlayBoost(play);
		if (!this.gameObject.activeInHierarchy)
			return;
		for (int i = 0, imax = this.m_boostEffect.Length; i < imax; i++)
		{
			ParticleSystem boost = this.m_boostEffect[i];
			// Null effects and effects whose objects are inactive are skipped.
			if (!boost || !boost.gameObject.activeInHierarchy)
				continue;
			if (play) boost.Play(true);
			else boost.Stop(true);
		}
	}
}
