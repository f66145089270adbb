/*
 * Runs a launch cycle. On enable, StartLaunch is scheduled after m_startAfter seconds and fires
 * the animator trigger while the owner is alive. Launch hides each dummy and spawns its prefab in
 * its place, and Refill shows the dummies again and schedules the next StartLaunch after
 * m_launchRate seconds.
 */
using UnityEngine;

public class Elevator : MonoBehaviour {
	[System.Serializable]
	public class Unit {
		public GameObject	m_dummy		= null;
		public BaseUnit		m_prefab	= null;
	}
	
	void	OnEnable() {
		CancelInvoke("StartLaunch");
		Invoke("StartLaunch", m_startAfter);
	}
	void	StartLaunch() {
		if (m_anim && m_anim.gameObject.activeInHierarchy && m_owner && m_owner.isAlive) { 
			m_anim.SetTrigger(m_animTrigger);
		}
	}
	
	public Animator		m_anim		= null;
	public BaseUnit		m_owner		= null;
	public Unit[]		m_units		= null;
	public float		m_startAfter= 1f;
	public float		m_launchRate= 10f;
	public string		m_animTrigger= string.Empty;
	
	// animation event
	public void	Launch() {
		BaseUnit clientBase = ClientControls.clientUnit;
		int	unitCount = m_units.Length;
		for (int i=0; i<unitCount; i++) {
			Unit	unit = m_units[i];
			if (unit.m_dummy == null) {
				continue;
			}
			unit.m_dummy.SetActive(false);
			Transform	tm = unit.m_dummy.transform;
			BaseUnit	instance = Instantiate(unit.m_prefab, tm.position, tm.rotation) as BaseUnit;
			if (instance) {
				instance.gameObject.SetActive(true);
				// This is an assignment: each spawned unit targets the client unit. The client
				// switches to it when it has no target or its current target scores lower.
				if (instance.m_target = clientBase) {
					if (clientBase.m_target == null || clientBase.m_target.m_score < instance.m_score) {
						clientBase.m_target = instance;
					}
				}
			}
		}
	}
	public void	Refill() {
		int	unitCount = m_units.Length;
		for (int i=0; i<unitCount; i++) {
			Unit		unit = m_units[i];
			if (unit.m_dummy) {
				unit.m_dummy.SetActive(true);
			}
		}
		Invoke("StartLaunch", m_launchRate);
	}
}
