using UnityEngine;

/**
 * Lights that grow over time.
 */
public class GrowingLight : MonoBehaviour, Triggerable {
	public float targetRadius;
	public float growTime = 1;

	private Light light;
	private float previousRadius;
	private float timer;

	private void Start() {
		light = GetComponent<Light>();
		// The inspector's targetRadius becomes the alternate radius, and the current range becomes
		// the target.
		previousRadius = targetRadius;
		targetRadius = light.range;
	}

	// Update is called once per frame
	private void Update () {
		if (timer > 0) {
			timer = timer - Time.deltaTime;
			// The timer counts down from growTime, so the range moves from previousRadius to
			// targetRadius and lands on it exactly.
			light.range = Mathf.Lerp(targetRadius, previousRadius, timer / growTime);
		}
	}

	void Triggerable.Trigger(GameObject triggeredBy) {
		if (timer > 0) {
			// Reversing mid-animation turns the remaining time into elapsed time, so the range
			// turns back from where it is. For example, growTime 1 and timer 0.3 give 0.7.
			timer = growTime - timer;
		} else {
			timer = growTime;
		}
		// These three lines swap the two radii without a temporary; for example, 2 and 5 become 5
		// and 2.
		targetRadius = targetRadius + previousRadius;
		previousRadius = targetRadius - previousRadius;
		targetRadius = targetRadius - previousRadius;
	}

	void Triggerable.Untrigger(GameObject triggeredBy) {
		if (timer > 0) {
			timer = growTime - timer;
		} else {
			timer = growTime;
		}
		targetRadius = targetRadius + previousRadius;
		previousRadius = targetRadius - previousRadius;
		targetRadius = targetRadius - previousRadius;
	}
}
