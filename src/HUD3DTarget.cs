using UnityEngine;

// HUD 3D target for units
// A shape is added over a 3D unit, it can be seen from similar 3D planes in the game
public class HUD3DTarget: MonoBehaviour
{
	// Target to track with HUD
	public Transform	m_target;

	// Target mesh, this is normally a big mesh, wide, so it can capture HUD3DTarget objects easily
	public MeshRenderer	m_mesh;

	// Target sprite, being projected on any 3D plane in the game.  It will be activate or deactivate depending on client distance
	public GameObject	m_sprite;

	// HUD target shows beyond this distance
	public float		m_rangeShow = 100;
	
	// HUD target hides within this distance
	public float		m_rangeHide = 50;

	// Sprite distance from client
	public float		m_distFromClient = 50;

	// Show or hide Sprite
	private void Update()
	{
		BaseUnit client = BaseUnit.client;
		if(client == null || m_sprite == null || m_target == null)
		{
			gameObject.SetActive(false);
			return;
		}

		Vector3 pos = client.position;
		Vector3 tpos = m_target.position;
		Vector3 dist = tpos - pos;
		float dlen = dist.magnitude;
		// For a zero distance the direction stays zero, which avoids dividing by zero.
		if(dlen > 0.001f) { dist /= dlen; }

		// Showing and hiding use two thresholds, so a target near one distance does not flicker on
		// and off; a target in view hides it.
		if(!m_sprite.activeSelf && dlen > m_rangeShow && !CamController.InFrustum(tpos))
		{
			m_sprite.SetActive(true);
		}
		else if(dlen < m_rangeHide || CamController.InFrustum(tpos))
		{
			m_sprite.SetActive(false);
		}

		if(m_sprite.activeInHierarchy)
		{
			// The marker sits at a fixed distance from the client, in the direction of the target.
			m_sprite.transform.position = pos + dist * m_distFromClient;
			m_sprite.transform.rotation = Quaternion.LookRotation(dist) * Quaternion.Euler(90, 0, 0); // mesh is + Y, shader algorithm is + Z
		}
	}
}
