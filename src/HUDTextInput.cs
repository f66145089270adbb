using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class StringEvent: UnityEvent<string> { }

// Display text with keyboard input
public class HUDTextInput: MonoBehaviour
{
	// Text aggregator
	public TextMesh m_text;

	// Action for update text (success or failure)
	public StringEvent	m_onEdited;

	// String value displayed
	private string		m_value = string.Empty;
	
	// Flag for text cursor update (each 0.5 secs)
	private bool		m_blink;

	private static HUDTextInput s_active = null;

	// Set flag for active text input (there can be only one)
	private void OnEnable() { s_active = this; }

	// Update and display text cursor
	private void Update()
	{
		bool edited = false;

		// Only acepts one character typed
		string text = Input.inputString;
		// Only the first character typed in a frame is checked for backspace or Enter, but
		// otherwise the whole input string is appended.
		if(text.Length > 0)
		{
			char key = text[0];

			// Back key removes the last character from buffer
			if(key == (char)0x08)
			{
				if(m_value.Length > 0)
				{
					m_value = m_value.Substring(0, m_value.Length - 1);
					edited = true;
				}
			}
			else
			// Enter, try to commit on edition end
			if(key == '\n' || key == '\r')
			{
				// The buffer is cleared and the input disabled after the callback, so the callback
				// receives the final text.
				if(m_onEdited != null) m_onEdited.Invoke(m_value);
				m_value = string.Empty;
				gameObject.SetActive(false);
			}
			else
			// Update buffer and display it
			{
				m_value += text;
				edited = true;
			}
		}

		// Update text in 2 Hz
		if(m_text)
		{
			// The cursor shows for half of each one-second cycle, and the text mesh is rewritten
			// only on edits or when the cursor toggles.
			bool blink = (Mathf.RoundToInt(Time.time * 10) % 10) < 5;

			if(edited || m_blink != blink)
			{
				m_text.text = m_value;

				// Tack block symbol at the end, to act as a cursor
				if(blink) m_text.text += "|";

				m_blink = blink;
			}
		}
	}

	// Set initial text value, i.e. player name
	public void SetValue(string value) { m_value = value; }
}
