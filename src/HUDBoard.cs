using UnityEngine;

// Control a leaderboards forxtermination
public class HUDBoard: MonoBehaviour
{
	// Prefab for a player score on the leaderboards
	public GameObject	m_player;
	
	// Print the player name and score using a text mesh
	public TextMesh		m_playerName;
	public TextMesh		m_playerScore;

	// Color for regular player on the leaderboards
	public Color		m_color;

	// Color for the CLIENT player on the leaderboards
	public Color		m_colorHighlight;

	// Root to any new player on the leaderboards
	public Transform	m_root;

	// Player new index on the leaderboards
	private int			m_playerIndex = 0;

	// Total height for new player transition
	private float		m_offset		= 0;

	// Height for a new player
	public float		m_playerOffset = 1;

	// Clear leaderboards
	public void Clear()
	{
		if(m_root == null) return;

		// Ranks start at 1; the field's declared start of 0 applies only until the first Clear.
		m_playerIndex = 1;
		m_offset = 0;

		for(int i = 0, n = m_root.childCount; i < n; i++)
		{
			Destroy(m_root.GetChild(i).gameObject);
		}
	}

	// Add a new player to the leaderboards
	//
	// playerName: name of new player
	// playerScore: score of new player
	// isClient: is sat player the client player?
	public void AddPlayer(string playerName, string playerScore, bool isClient)
	{
		if(m_root == null) return;

		if(m_playerName)
		{
			// The template text meshes are changed before each copy is made, so every new row
			// takes the current name, score and color.
			m_playerName.text = string.Format("{0}. {1}", m_playerIndex, playerName);
			m_playerName.color = isClient? m_colorHighlight: m_color;
		}
		
		if(m_playerScore) 
		{
			m_playerScore.text = playerScore;
			m_playerScore.color = isClient? m_colorHighlight: m_color;
		}

		Vector3 pos = m_root.position;
		// Rows stack toward positive Z, one row height apart.
		pos.z += m_offset;
		
		GameObject obj = Instantiate(m_player, pos, m_player.transform.rotation) as GameObject;
		if(obj)
		{
			obj.transform.SetParent(m_root, true);
			obj.SetActive(true);
			
			// The rank and offset advance only when the row was created.
			m_playerIndex++;
			m_offset += m_playerOffset;
		}
	}
}
