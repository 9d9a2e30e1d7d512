/*
 * Triggers the linked Triggerables when this object moves onto one of the listed positions and, if
 * untriggerOnLeaving is set, untriggers them when it moves off one. With useLocal the list holds
 * local positions as they are; otherwise it holds offsets from the world position taken in Awake,
 * since startingPos stays zero in local mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerOnPosition : MonoBehaviour {
    public List<Vector3> relativePositions;
    public GameObject[] objectsToTrigger;
    public bool includeCurrent = true;
    public bool untriggerOnLeaving = true;
    public bool useLocal = true;
    private Triggerable[] triggerables;
    private Vector3 curPos;
    private Vector3 startingPos = Vector3.zero;    

    void Awake() {
        if (useLocal)
        {
            curPos = transform.localPosition;
        }
        else
        {
            curPos = transform.position;
            startingPos = curPos;
        }
        // Adds the start itself, which is its local position, or a zero offset in world mode. For
        // example, in world mode, starting at (2,0,3) with (1,0,0) listed, moving to (3,0,3) gives
        // the offset (1,0,0) and triggers.
        if (includeCurrent)
            relativePositions.Add(curPos - startingPos);
    }

    // Use this for initialization
    void Start () {
        triggerables = new Triggerable[objectsToTrigger.Length];
        for (byte i = 0; i < objectsToTrigger.Length; i++) {
            triggerables[i] = objectsToTrigger[i].GetComponent<Triggerable>();
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Events fire only on frames where the position differs from the last one recorded.
        if ((useLocal && this.transform.localPosition != curPos) || (!useLocal && transform.position != curPos)) {
            //Reset previous position:
            if (untriggerOnLeaving && relativePositions.Contains(curPos - startingPos)) {
                for(byte i = 0; i < triggerables.Length; ++i)
                {
                    triggerables[i].Untrigger(gameObject);
                }
            }

            if (useLocal)
            {
                curPos = transform.localPosition;
            }
            else
            {
                curPos = transform.position;
            }
            if (relativePositions.Contains(curPos - startingPos)) {
                for(byte i = 0; i < triggerables.Length; ++i)
                {
                    triggerables[i].Trigger(gameObject);
                }
            }
        }
    }
}
