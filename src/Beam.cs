/*
 * Counts down `m_countdown` seconds after being enabled, then turns on a line renderer whose end
 * follows the center of `m_target` every frame. An optional text mesh shows the remaining whole
 * seconds.
 */
using UnityEngine;

public class Beam : MonoBehaviour
{
	public TextMesh m_countdownText;
	public float    m_countdown = 10.0f;
	public float    m_fireTime = 1.0f;

	public Critical     m_target;
	public LineRenderer m_beam;

	private bool  m_firing;
	private float m_nextShot;

	private void OnEnable()
	{
		// Each enable restarts the countdown and hides the beam.
		this.m_nextShot = this.m_countdown;
		if (this.m_beam)
			this.m_beam.enabled = false;
	}

	private void Update()
	{
		if (this.m_nextShot > 0.001f)
		{
			if ((this.m_nextShot -= Time.deltaTime) < 0.001f)
				this.m_beam.enabled = true;
		}

		if (this.m_beam && this.m_beam.enabled)
			this.m_beam.SetPosition(1, this.transform.InverseTransformPoint(this.m_target.GetCenter()));

		if (this.m_countdownText)
		{
			Transform trans = this.m_countdownText.transform;
			// Fixed world rotation keeps the text facing up whatever the parent's orientation.
			trans.rotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
			this.m_countdownText.text = this.m_nextShot.ToString("0");
		}
	}
}
