/*
 * Calls Trigger, never Untrigger, on every linked Triggerable each time this object enters or
 * leaves the blockers' shadow.
 */
using UnityEngine;

public class TriggerOnShadow : MonoBehaviour {
	public GameObject[] lights;
	public GameObject[] blockers;
	
	public GameObject[] toTrigger;
    private Triggerable[] triggerables;
    private bool inShadow;
	private bool wasInShadow;

    void Start() {
        triggerables = new Triggerable[toTrigger.Length];
        for (byte i = 0; i < toTrigger.Length; i ++) {
            triggerables[i] = toTrigger[i].GetComponent<Triggerable>();
        }
    }

    void Update () {
		inShadow = PortalMonolith.AmIInShadow(gameObject, lights, blockers, true, true, 0.70710677f, 0.70710677f);
		
		if (inShadow != wasInShadow){
			for (byte i = 0; i < triggerables.Length; i ++) {
				triggerables[i].Trigger(gameObject);
			}
		}
		// wasInShadow starts false, so being in shadow on the first frame counts as a change.
		wasInShadow = inShadow;
	}
}
