using UnityEngine;

/// <summary>
/// Eases the range of the Light on its object to a new value over resizeTime, as GrowingLight
/// eases between its radii.
/// </summary>
public class ResizeLight : MonoBehaviour {
	public float resizeTime = 1;

	private Light light;
	private float previousRange;
	private float targetRange;
	private float timer;

	private void Awake() {
		light = GetComponent<Light>();
	}

	private void Update() {
		if (timer > 0) {
			timer = timer - Time.deltaTime;
			// The timer counts down from resizeTime, so the range moves from previousRange to
			// targetRange and lands on it exactly.
			light.range = Mathf.Lerp(targetRange, previousRange, timer / resizeTime);
		}
	}

	public void ResizeRange(float range) {
		previousRange = light.range;
		targetRange = range;
		timer = resizeTime;
	}
}
