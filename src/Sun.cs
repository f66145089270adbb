/*
 * Static SetTime rotates the most recently enabled Sun. Yaw turns a full circle from m_angleStart
 * as timeOfDay goes from 0 to 1. Pitch and fog colour follow a cosine, reaching m_zenithMin and
 * m_fogColorMin at 0 and 1, and the max values at 0.5.
 */
using UnityEngine;

public class Sun : MonoBehaviour {
	// Configuration.
	public float m_angleStart = 0.0f;
	public float m_zenithMin = 15.0f;
	public float m_zenithMax = 60.0f;
	public Color m_fogColorMin = Color.white;
	public Color m_fogColorMax = Color.white;

	// Internal.
	private static Sun s_me = null;

	// Monobehaviours.
	private void OnEnable () {
		// Initialize.
		s_me = this;
	}

	// Statics.
	public static void SetTime ( float timeOfDay ) {
		// Set the sun's angle to reflect time of day.
		if( s_me == null ) return;
		float tVal = Mathf.Clamp01( timeOfDay );
		// E.g. 0.25 gives cos 0, a blend of 0.5, a pitch of 37.5 with the defaults, and yaw at
		// start plus 90.
		s_me.transform.rotation = Quaternion.Euler( Mathf.Lerp( s_me.m_zenithMax, s_me.m_zenithMin, 0.5f + Mathf.Cos(tVal * 360.0f * Mathf.Deg2Rad) * 0.5f ), s_me.m_angleStart + tVal * 360.0f, 0.0f );
		RenderSettings.fogColor = Color.Lerp( s_me.m_fogColorMax, s_me.m_fogColorMin, 0.5f + Mathf.Cos(tVal * 360.0f * Mathf.Deg2Rad) * 0.5f );
	}
}
