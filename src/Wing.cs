/*
 * Treats its children as unit templates and clones them into the world each time it is enabled.
 * The clones are placed around the player's position and facing, or at the world origin, with the
 * formation's own layout kept. The wing then deactivates itself, so enabling it again spawns
 * another copy. Score and unit count are gathered lazily from the children's BaseUnit components.
 * Spawned units default to targeting the player, and the player's target moves to a new unit that
 * is worth more, or worth the same but nearer.
 */
using UnityEngine;

public class Wing : MonoBehaviour
{
	public string m_label = string.Empty;
	public bool m_spawnAtCenter;
	public int m_score;
	BaseUnit[] m_units = new BaseUnit[0];

    public int units
    {
        get
        {
            if (m_units.Length < 1)
            {
                CountUnits();
            }
            return m_units.Length;
        }
    }

    public int score
    {
        get
        {
            if (m_units.Length < 1)
            {
                CountUnits();
            }
            return m_score;
        }
    }

    void CountUnits()
    {
        // Runs once; later calls find m_units filled and do nothing, unless the wing has no
        // children.
        if (m_units.Length < 1 && transform.childCount > 0)
        {
            System.Array.Resize(ref m_units, transform.childCount);
            // Child scores are summed only when no score is set. For example, m_score 0 with
            // children worth 5 and 3 gives 8, while m_score 12 stays 12.
            bool score0 = m_score < 1;
            for (int i = 0, n = transform.childCount; i < n; i++)
            {
                BaseUnit bu = m_units[i] = transform.GetChild(i).GetComponent<BaseUnit>();
                if (bu && score0)
                {
                    m_score += bu.m_score;
                }
            }
        }
    }

	void OnEnable()
    {
		BaseUnit player = ClientControls.clientUnit;
		Transform pT = player ? player.transform : transform;

		Vector3 position = m_spawnAtCenter ? Vector3.zero : pT.position;
		// At the origin, the formation is oriented along the line from the player toward the
		// origin.
		Vector3 direction = m_spawnAtCenter ? -pT.position.normalized : pT.forward;
		// Position and direction are flattened onto the horizontal plane. A near-zero direction,
		// such as a player at the origin or one looking straight up, falls back to world forward.
		position.y = 0;
		direction.y = 0;
		if (direction.sqrMagnitude < 0.001f) {
			direction = Vector3.forward;
		}

		Quaternion look = Quaternion.LookRotation (direction);
		for (int i = 0, n = transform.childCount; i < n; i++)
        {
            Transform child = transform.GetChild(i);
            // Each child's local offset and facing are rotated by look, so the formation keeps its
            // shape around the spawn point.
            GameObject unitGO = Instantiate(child.gameObject, 
                position + look * child.localPosition, 
                Quaternion.LookRotation(look * (child.localRotation * Vector3.forward))) as GameObject;


			if (unitGO) {
				unitGO.SetActive (true);
				BaseUnit unit = unitGO.GetComponent<BaseUnit> ();
				if (unit) {
					if (unit.m_target == null) {
						unit.m_target = player;
					}

					if (player) {
						BaseUnit target = player.m_target;
						bool select = false;

						if (target == null) {
							select = true;
						} else if (target.m_score < unit.m_score) {
							select = true;
						} else {
							Vector3 pos = player.position;
							if (target.m_score == unit.m_score) {
								if ((pos - unit.position).sqrMagnitude < (pos - target.position).sqrMagnitude) {
									select = true;
								}
							}
						}

						if (select) {
							player.m_target = unit;
						}
					}
				}
			}
		}

		// Deactivating makes the wing reusable; waves re-enable the same wing to spawn it again.
		gameObject.SetActive (false);
	}

	public BaseUnit GetUnit(int index)
	{
		// Returns null outside the valid range; m_units is only filled once units or score has
		// been read.
		return index > -1 && index < m_units.Length ? m_units [index] : null;
	}
}
