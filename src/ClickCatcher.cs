/*
 * On a click, sphere-casts along the mouse ray with the given radius and activates the nearest hit
 * that carries a ClickDetector.
 */
using UnityEngine;

public class ClickCatcher : MonoBehaviour {

    public float radius = 1.0f;

	private void OnMouseDown() {
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		RaycastHit[] hits = Physics.SphereCastAll(ray, radius);

		ClickDetector closest = null;
		// A value of -1 marks that no detector has been found yet.
		float distance = -1;
		for(byte i = 0; i < hits.Length; i++) {
			ClickDetector cd = hits[i].collider.transform.GetComponent<ClickDetector>();
			if(cd) {
				if(distance == -1 || hits[i].distance < distance) {
					distance = hits[i].distance;
					closest = cd;
				}
			}
		}

		if(closest) {
			closest.Activate();
		}
	}

}
