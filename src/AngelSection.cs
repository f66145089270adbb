/*
 * Moves a section from its current local pose toward the local pose of `m_target` over about
 * `m_travelTime` seconds. When the move completes, it enables the target and the optional next
 * section, disables itself and shakes the camera.
 */
using UnityEngine;

public class AngelSection : MonoBehaviour
{
	public	float		m_travelTime = 1.0f;
	[Tooltip("Camera shake on attachment.")]
	public  string		m_camShake = string.Empty;
	private Vector3		m_fromPos = Vector3.zero;
	private Quaternion	m_fromRot = Quaternion.identity;
	private	float		m_lerp;

	public	GameObject	m_target;
	public	GameObject	m_next;

	private void Update()
	{
		if (this.m_target == null)
			return;
		// The starting pose is captured only while progress is still near zero, so the
		// interpolation always runs from where the section began.
		if (this.m_lerp < 0.001f)
		{
			this.m_fromPos = this.transform.localPosition;
			this.m_fromRot = this.transform.localRotation;
		}
		Transform target = this.m_target.transform;
		Quaternion toRot = target.localRotation;
		Vector3 toPos = target.localPosition;
		// Ease-out curve: progress 0.5 gives about 0.67 of the way.
		float lerp = 1.0f - Mathf.Pow(1.0f - this.m_lerp, 1.6f);
		// This is a rate, not a time. Example: a travel time of 2 gives 0.5 per second, and a zero
		// or negative travel time falls back to 1 per second.
		float travelTime = this.m_travelTime > 0.001f ? (1.0f / this.m_travelTime) : 1.0f;
		// The scale factors keep the section just short of the target pose. The real target object
		// is switched on when the move finishes.
		this.transform.localRotation = Quaternion.Slerp(this.m_fromRot, toRot, lerp * 0.9f);
		this.transform.localPosition = Vector3.Lerp(this.m_fromPos, toPos, lerp * 0.99f);
		if ((this.m_lerp += travelTime * Time.deltaTime) > (1.0f - 0.001f))
		{
			this.m_target.SetActive(true);
			if (this.m_next)
				this.m_next.SetActive(true);
			this.gameObject.SetActive(false);
			CamController.Shake(this.m_camShake);
		}
	}
}
