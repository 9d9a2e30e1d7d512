/*
 * Each DoUpdate resets obj's local position to myPos, then adds a random offset. During a shake
 * the offset fades from magnitude to zero, but stays at least ambientShake. After the shake, only
 * the ambient offset applies, and only if doAmbient is set.
 */
using UnityEngine;

public class Shaker : MonoBehaviour {
	[HideInInspector]
	public Vector3 myPos;
	
	float timer;
	float startTimer;
	float magnitude;
	float ambientShake;
	
	public void DoUpdate(GameObject obj, bool doAmbient = true) {
		obj.transform.localPosition = myPos;
		if(timer > 0) {
			// With magnitude 0.2, the radius is 0.1 halfway through the shake.
			obj.transform.localPosition += Random.insideUnitSphere * Mathf.Max(ambientShake, magnitude * timer / startTimer);
			timer -= Time.deltaTime;
			if(timer < 0)
				timer = 0;
		} else if (ambientShake > 0) {
			if(doAmbient)
				obj.transform.localPosition += Random.insideUnitSphere * ambientShake;
		}
	}
	
	public void StartShake(float timer, float amount) {
		this.timer = startTimer = timer;
		this.magnitude = amount;
	}
    
  public void SetAmbientShake(float shakeAmount) {
    ambientShake = shakeAmount;
  }
}
