/*
 * Watches one node and fires only on changes: Trigger on every linked Triggerable in the frame the
 * given occupier takes the node, and Untrigger in the frame it stops being the occupant.
 */
using UnityEngine;

public class TriggerOnOccupy : MonoBehaviour {
    public Node node;
    public GameObject occupier;
    public GameObject[] triggeredObjects;
    private Triggerable[] triggerables;
    /// <summary>
    /// Starts false, so an occupier already in place triggers on the first Update.
    /// </summary>
    bool wasOccupiedBy;

    // Use this for initialization
    void Start () {
        triggerables = new Triggerable[triggeredObjects.Length];
        for (byte i = 0; i < triggerables.Length; i++) {
            triggerables[i] = triggeredObjects[i].GetComponent<Triggerable>();
        }
    }
	
	// Update is called once per frame
	void Update () {
        bool occupiedIsOccupier = node.GetOccupiedBy() == occupier;

        if (occupiedIsOccupier && !wasOccupiedBy) {
            for (byte i = 0; i < triggerables.Length; i++) {
                triggerables[i].Trigger(gameObject);
            }
        } else if (!occupiedIsOccupier && wasOccupiedBy) {
            for (byte i = 0; i < triggerables.Length; i++) {
                triggerables[i].Untrigger(gameObject);
            }
        }

        wasOccupiedBy = occupiedIsOccupier;
    }
}
