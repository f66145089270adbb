/*
 * Attaches an upgrade object to an `Angel` that enters this trigger. The object is reparented at
 * zero local offset and rotation, enabled, and the pickup object itself is disabled.
 */
using UnityEngine;

public class AngelUpgrade : MonoBehaviour
{
	public GameObject m_upgrade;

	private void OnTriggerEnter(Collider other)
	{
		if (this.m_upgrade == null)
			return;
		// Searching upward from the collider lets any child collider of the `Angel` count.
		Angel angel = other.GetComponentInParent<Angel>();
		if (angel == null)
			return;
		Transform trans = this.m_upgrade.transform;
		trans.SetParent(angel.transform);
		trans.localRotation = Quaternion.identity;
		trans.localPosition = Vector3.zero;
		trans.gameObject.SetActive(true);
		this.gameObject.SetActive(false);
	}
}
