/*
 * On enable, detaches from its parent, adds a gravity-free, rotation-locked Rigidbody that carries
 * the parent body's velocity, and destroys itself on trigger contact with anything under an Angel.
 */
using UnityEngine;

public class EnergyCore : MonoBehaviour {
	void OnEnable() {
		Rigidbody	parent = GetComponentInParent<Rigidbody>();
		
		transform.SetParent(null, true);
		
		Rigidbody	rb = gameObject.AddComponent<Rigidbody>();
		if (rb) {
			rb.mass = 50;
			rb.drag = 1;
			rb.useGravity = false;
			rb.constraints = RigidbodyConstraints.FreezeRotation;
			rb.interpolation = RigidbodyInterpolation.Interpolate;
			if (parent) {
				rb.velocity = parent.velocity;
			}
		}
	}
	
	void OnTriggerEnter(Collider other) {
		Angel	angel = other.gameObject.GetComponentInParent<Angel>();
		if (angel) {
			Destroy(gameObject);
		}
	}
}
