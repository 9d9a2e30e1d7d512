/*
 * Contract pairing Trigger and Untrigger, each passed the triggering GameObject.
 */
using UnityEngine;

public interface Triggerable {
	
	void Trigger(GameObject triggeredBy);
	void Untrigger(GameObject triggeredBy);
}
