/*
 * Checks a path every frame and fires Trigger on the linked Triggerables when it opens and
 * Untrigger when it closes. The path runs between firstNode and secondNode when both are set, and
 * otherwise from the player to firstNode.
 */
using UnityEngine;

public class TriggerOnPathComplete : MonoBehaviour {
    public Node firstNode;
    public Node secondNode;
    public GameObject[] triggeredObjects;
    private Triggerable[] triggerables;
    bool wasConnected = false;

    // Use this for initialization
    void Start () {
        triggerables = new Triggerable[triggeredObjects.Length];
        for (byte i = 0; i < triggerables.Length; i++) {
            triggerables[i] = triggeredObjects[i].GetComponent<Triggerable>();
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Starting from the old value means no change, and so no event, when firstNode is unset.
        bool path = wasConnected;
        if (firstNode && secondNode)
        {
            path = Node.TestPathTo(firstNode, secondNode);
        }
        else if (firstNode)
        {
            path = Node.PlayerTestPathTo(firstNode);
        }

        if (firstNode && wasConnected != path) {
            if (path) {
                for(byte i = 0; i < triggerables.Length; ++i)
                {
                    triggerables[i].Trigger(gameObject);
                }
            }
            else
            {
                for(byte i = 0; i < triggerables.Length; ++i)
                {
                    triggerables[i].Untrigger(gameObject);
                }
            }
            wasConnected = path;
        }
    }
}
