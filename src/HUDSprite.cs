using UnityEngine;

// Displays a 2D sprite animation on screen (e.g. the SKULL that flips for bonus items)
public class HUDSprite: MonoBehaviour
{
	// Mesh to animate
	public MeshFilter	m_meshFilter;

	// List of frames, states
	public Mesh[]		m_frames;
	
	// Current frame during animation
	private int			m_frame;
	
	// Update object orientation on screen
	public bool			m_updateTransform = true;
	
	// Auto play sequence
	public bool			m_play		= true;

	// Frame rate on animation
	public float		m_frameRate	= 30.0f;

	// Read sprite orientation
	private Vector3		m_rotation	= Vector3.zero;

	// Displays this sprite on screen?
	public bool active
	{
		get { return gameObject.activeSelf; }
		set
		{
			if(value != gameObject.activeSelf)
			{
				gameObject.SetActive(value);
			}
		}
	}

	// Number of animation frames
	public int frames { get { return m_frames.Length; } }

	// Current animation frame
	public int frame
	{
		get { return m_frame; }
		set
		{
			// Out-of-range or unchanged frame values are ignored.
			if(value != m_frame && value > -1 && value < m_frames.Length)
			{
				m_frame = value;

				if(m_meshFilter)
				{
					m_meshFilter.mesh = m_frames[m_frame];
				}
			}
		}
	}
	
	// Grab current sprite rotation
	private void Awake() { m_rotation = transform.rotation.eulerAngles; }
	
	// Play the sprite animation
	private void Update()
	{
		int frames = m_play && m_meshFilter? m_frames.Length: 0;
		if(frames > 0)
		{
			// Frames follow scaled global time, so every sprite with the same frame rate stays in
			// step and pauses when time scale is 0.
			m_meshFilter.mesh = m_frames[Mathf.RoundToInt(Time.time * m_frameRate) % frames];
		}

		if(m_updateTransform)
		{
			// This fixed rotation overrides the rotation read in Awake, which is then unused.
			transform.rotation = Quaternion.Euler(270, 180, 0);
		}
	}
}
