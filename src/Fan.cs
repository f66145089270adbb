/*
 * Spins each active listed transform about its local Z axis, at an angle of elapsed time times
 * m_spinSpeed degrees.
 */
using UnityEngine;

public class Fan : MonoBehaviour {
	public Transform[]	m_fans			= null;
	public float		m_spinSpeed		= 360f;
	
	void Update() {
		int	fanCount = m_fans.Length;
		for (int i=0; i<fanCount; i++) {
			Transform	fan = m_fans[i];
			if (fan && fan.gameObject.activeInHierarchy) {
				fan.localRotation = Quaternion.Euler(0f, 0f, Time.time * m_spinSpeed);
			}
		}
	}
}
