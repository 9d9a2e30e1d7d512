using UnityEngine;

public class alignQuadToCamera : MonoBehaviour {
	private static float MAX_ASPECT_RATIO = 0.75f;	// This is based on my minimum aspect ratio being 1024x768
	public Camera cam;

	void Update () {
		DoUpdate ();
	}

	// Scale quad to fill camera's viewport
	public void DoUpdate() {
		// Height is divided by the cosine of the X tilt so a tilted quad still spans the full view
		// height.
		this.transform.localScale = new Vector3(cam.orthographicSize*2*MAX_ASPECT_RATIO,cam.orthographicSize*2/Mathf.Cos(this.transform.rotation.eulerAngles.x*Mathf.PI/180),1);
	}
}
