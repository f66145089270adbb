/*
 * Plays one music track per active object and crossfades between them. When a Music object is
 * enabled, it takes its volume from the previous active one or from the "music" pref (0 to 10, in
 * steps of 10%). It then fades the previous track out and itself in, and becomes s_active. Each
 * Update plays the track only while the game is active and the local player is alive.
 */
using UnityEngine;

public class Music : MonoBehaviour {
	// User defined.
	public bool m_playFromStart = false;

	// Auto.
	[HideInInspector] public float m_fadeOut = 0.0f;
	[HideInInspector] public float m_fadeIn = 0.0f;

	// Links.
	public AudioSource m_audio;
	public AudioClip m_track;
	public float m_fadeSpeed = 1.0f;
	public GameObject m_testNext;

	// Internal.
	private static Music s_active = null;
	private float m_volume = 1.0f;

	// Monobehaviours.
	private void OnEnable () {
		// Store master volume.
		m_volume = s_active ? s_active.m_volume : PlayerPrefs.GetInt("music", 2) * 0.1f;
		if( m_audio ) {
			// Ignoring the listener volume leaves m_volume as the only control over loudness.
			m_audio.ignoreListenerVolume = true;
			m_audio.volume = m_volume;
		}

		// Handle blend.
		if( s_active && (s_active != this) ) {
			s_active.FadeOut();
			FadeIn();
		}
		s_active = this;
	}
	private void Update () {
		// Handle gameplay changes.
		if( m_audio && m_audio.enabled ) {
			BaseUnit player = BaseUnit.client;
			bool loop = GameManager.isActive && player && player.isAlive;
			if( loop && !m_audio.isPlaying && m_track ) {
				m_audio.clip = m_track;
				if( m_playFromStart ) {
					m_audio.time = 0.0f;
				} else {
					// Wraps game time into the clip, e.g. time 130 on a 60 s clip starts at 10 s,
					// so replays resume in step with the game.
					m_audio.time = Mathf.Repeat( GameManager.time, m_audio.clip.length );
				}
				m_audio.Play();
			} else if( !loop && m_audio.isPlaying ) {
				m_audio.Stop();
			} else if( m_fadeIn > 0.001f ) {
				if( (m_fadeIn -= (Time.deltaTime * m_fadeSpeed)) < 0.001f ) {
					m_audio.volume = m_volume;
				} else {
					m_audio.volume = m_volume * (1.0f-m_fadeIn);
				}
			} else if( m_fadeOut > 0.001f ) {
				// Once the fade-out finishes, the object deactivates itself.
				if( (m_fadeOut -= (Time.deltaTime * m_fadeSpeed)) < 0.001f ) {
					m_audio.Stop();
					gameObject.SetActive(false);
				} else {
					m_audio.volume = m_volume * m_fadeOut;
				}
			}
		}

		// Cycle volume.
		if( m_audio && Input.GetKeyDown(KeyCode.M) ) {
			// Disabling the source also halts all of Update's playback and fade logic until M is
			// pressed again.
			m_audio.enabled = !m_audio.enabled;
		}
	}

	// Methods.
	private void FadeIn () {
		if( m_audio ) {
			m_audio.volume = 0.0f;
			m_fadeIn = 1.0f;
		}
	}
	private void FadeOut () {
		if( m_audio ) {
			m_fadeOut = 1.0f;
		} else {
			gameObject.SetActive(false);
		}
	}

	// Static methods.
	public static string GetVolume () {
		int v = PlayerPrefs.GetInt( "music", 2 ) * 10;
		return (v > 0) ? string.Format( "MUSIC:{0}%", v ) : "MUSIC:OFF";
	}
	public static void CycleVolume () {
		// Steps 0 to 10 and wraps from 10 back to 0. A step of 0 disables the active source, and
		// GetVolume shows it as OFF.
		int v = (PlayerPrefs.GetInt( "music", 2 ) + 1) % 11;
		PlayerPrefs.SetInt( "music", v );
		AudioSource audio = s_active ? s_active.m_audio : null;
		if( audio ) {
			audio.enabled = (v > 0) ? true : false;
			s_active.m_volume = audio.volume = v * 0.1f;
		}
	}
}
