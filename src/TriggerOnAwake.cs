/*
 * Triggers every linked Triggerable when this object is enabled and untriggers them when it is
 * disabled, passing itself as the source; invert swaps the two calls, and each side can be
 * switched off.
 */
using UnityEngine;

public class TriggerOnAwake : MonoBehaviour {
    public GameObject[] triggeredObjects;
    public bool invert;
    public bool triggerOnEnable = true;
    public bool unTriggerOnDisable = true;
    private Triggerable[] triggerables;
    private bool inited;

    void OnEnable()
    {
        if(triggerOnEnable)
        {
            // Init is called here and in OnDisable rather than in Start, since OnEnable comes
            // before Start and either handler may be the first to need the array.
            Init();
            if (invert) {
                UntriggerAll();
            } else {
                TriggerAll();
            }
        }
    }

    void OnDisable() {
        if(unTriggerOnDisable)
        {
            Init();
            if (invert) {
                TriggerAll();
            } else {
                UntriggerAll();
            }
        }
    }

    void Init()
    {
        if(!inited)
        {
            triggerables = new Triggerable[triggeredObjects.Length];
            for (byte i = 0; i < triggeredObjects.Length; i++) {
                triggerables[i] = triggeredObjects[i].GetComponent<Triggerable>();
            }
        }
    }

    void TriggerAll()
    {
        for (byte i = 0; i < triggerables.Length; ++i) {
            triggerables[i].Trigger(this.gameObject);
        }
    }

    void UntriggerAll() {
        for(byte i = 0; i < triggerables.Length; ++i)
        {
            triggerables[i].Untrigger(this.gameObject);
        }
    }

    void Update () {
        
    }
}
