using UnityEngine;

// Simple countdown on unscaled time
public class HUDTimer: MonoBehaviour
{
	// End time (absolute value, it ignores any timeline speed changes i.e. slo-mo)
	public float	m_endTime;

	// Text controller
	public TextMesh	m_text;

	// Time left (seconds)
	private int		m_timeLeft;

	private void Update()
	{
		if(m_text == null) return;

		// Rounding to whole seconds means the display changes near each half-second; once the time
		// is past zero the last value stays.
		int tleft = Mathf.RoundToInt(m_endTime - Time.unscaledTime);
		if(tleft >= 0 && tleft != m_timeLeft)
		{
			int secs = tleft % 60;
			int mins = (tleft / 60) % 60;
			// Hours are not wrapped, so for example 3725 seconds shows as 01:02:05.
			int hours = tleft / 3600;

			m_text.text = string.Format("{0:00}:{1:00}:{2:00}", hours, mins, secs);
			m_timeLeft = tleft;
		}
	}
}
