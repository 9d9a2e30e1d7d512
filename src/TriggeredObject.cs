/*
 * Performs one configured behavior when Trigger or Untrigger calls reach it: toggling itself or a
 * child, blending a shape, playing an animation or sound, forwarding to other Triggerables, or
 * reporting level progress. Calls are counted modulo modularity, so only every modularity-th call
 * acts. Trigger and Untrigger set isUntriggering and then either call Activate at once or set
 * delayTimer for Update to call it. Update also drives the blend-shape transition after an
 * activation.
 */
using UnityEngine;

public class TriggeredObject : MonoBehaviour, Triggerable {

	/// <summary>
	/// Must be at least 1, since counts are taken modulo it.
	/// </summary>
	public byte modularity = 1;
	public triggerBehavior behavior;
	public float transitionTime = 1;
	public byte offset;
	public int maxBlendValue = 100;
	public string animationName;
	public Animator animator;
	public string soundName;
	public byte count;
	public bool triggersMultiple = true;
	public bool untriggers = true;
    public float delay;
	private bool isUntriggering;
    public bool loopChildren = true;
	public GameObject[] objectsToTrigger;
    public bool resetOnTrigger;
    public bool delayOnUntrigger = true;

	private byte curChild;
	private float durationTimer;
	private float delayTimer;
	private SkinnedMeshRenderer[] meshRenderers;
	bool blendIncreasing = true;
	int startValue;
	private Triggerable[] childTriggerables;
	private Triggerable[] triggerables;
	private bool triggeredOnce;
    private bool inited;
    public bool onlyTriggerWhenActive;

	public enum triggerBehavior{
		ToggleEnabled,
		ToggleChild,
		BlendShape,
		Animation,
		TriggerChildren,
		PlaySound,
		LevelProgress,
		TriggerOthers,
	}

	void Awake () {
	
	}
	
	void Start()
    {
		// Init runs on whichever of OnEnable or Start comes first, and inited limits it to one
		// run.
		if (!inited)
			Init();
	}

    void OnEnable() {
        if (!inited)
            Init();
    }

    void Init() {
        inited = true;
		meshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
		// A shape that starts at weight 0 gets blendIncreasing false, so the first non-reset
		// activation flips it and the shape grows toward maxBlendValue.
		if ((meshRenderers.Length > 0 && meshRenderers[0].GetBlendShapeWeight(0) == 0)) {
			blendIncreasing = false;
		}
		if (!animator && behavior == triggerBehavior.Animation) {
			animator = GetComponentInChildren<Animator>();
		}
		
		// Includes other Triggerables on this object, not only on its children, but never this one,
		// which would trigger itself without end.
		childTriggerables = System.Array.FindAll(GetComponentsInChildren<Triggerable>(), t => t != (Triggerable)this);
		triggerables = new Triggerable[objectsToTrigger.Length];
		for (byte i = 0; i < objectsToTrigger.Length; i ++) {
			triggerables[i] = objectsToTrigger[i].GetComponent<Triggerable>();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (delayTimer > 0) {
			delayTimer -= Time.deltaTime;
			if (delayTimer <= 0) {
				Activate();
			}

			return;
		}
		if (durationTimer > 0) {
			durationTimer -= Time.deltaTime;
			switch (behavior) {
			case triggerBehavior.BlendShape: 
				if (blendIncreasing) {
					// durationTimer / transitionTime runs from 1 down to 0, so the weight moves
					// from startValue to the end value. With startValue 0, maxBlendValue 100 and
					// transitionTime 1, at 0.25 s in, Lerp(100, 0, 0.75) gives 25. Mathf.Lerp
					// clamps its fraction, so the last frame lands exactly on the end value.
					float blendValue = Mathf.Lerp(maxBlendValue, startValue, durationTimer / transitionTime);
					for(byte i = 0; i < meshRenderers.Length; ++i)
                    {
                        meshRenderers[i].SetBlendShapeWeight(0, blendValue);
					}
				} else {
					float blendValue = Mathf.Lerp(0, startValue, durationTimer / transitionTime);
                    for(byte i = 0; i < meshRenderers.Length; ++i)
					{
						meshRenderers[i].SetBlendShapeWeight(0, blendValue);
					}
				}                
				break;
			}
		}
	}

	void Activate () {
        if (onlyTriggerWhenActive && !this.gameObject.activeInHierarchy)
            return;
		// Every behavior restarts the duration, though only BlendShape uses it in Update.
		durationTimer = transitionTime;
		switch (behavior) {
		case triggerBehavior.ToggleEnabled:
			gameObject.SetActive(!gameObject.activeSelf);
			break;
		case triggerBehavior.ToggleChild:
			// With loopChildren false the last child stays on once reached.
			transform.GetChild(curChild).gameObject.SetActive(false);
			// Example with three children and curChild 2: looping moves to child 0; otherwise
			// child 2 is switched off and then straight back on.
			curChild++;
			if (curChild >= transform.childCount && loopChildren) {
				curChild = 0;
			} else if (curChild >= transform.childCount) {
				curChild = (byte)(transform.childCount - 1);
			}
			transform.GetChild(curChild).gameObject.SetActive(true);
			break;
		case triggerBehavior.BlendShape:
			if (meshRenderers == null) break;
            // A reset always replays from 0 upward. Otherwise the direction flips and the blend
            // starts from the first renderer's current weight, so Trigger and Untrigger both
            // reverse it.
            if (resetOnTrigger) 
            {
                startValue = 0;
                blendIncreasing = true;
            } 
            else 
            {
				blendIncreasing = !blendIncreasing;
                if (meshRenderers.Length > 0)
                {
                    startValue = (int)meshRenderers[0].GetBlendShapeWeight(0);
				} else {
					startValue = 0;
				}
			}
			break;
		case triggerBehavior.Animation:
			Debug.Log("Play animation "+ animationName);
			animator.Play(animationName);
			break;
		case triggerBehavior.PlaySound:
			SoundManager.PlaySound(soundName);
			break;
		case triggerBehavior.TriggerChildren:
			// Forwards the same kind of call it received to every other Triggerable on this object
			// and its children.
			if (isUntriggering) {
				for (byte i = 0; i < childTriggerables.Length; i ++) {
					childTriggerables[i].Untrigger(gameObject);
				}
			} else {
				for (byte i = 0; i < childTriggerables.Length; i ++) {
					childTriggerables[i].Trigger(gameObject);
				}
			}
			break;
		case triggerBehavior.TriggerOthers:
			Debug.Log("Triggering others "+ isUntriggering +", "+ triggerables.Length);
			if (isUntriggering) {
				for (byte i = 0; i < triggerables.Length; i ++) {
					triggerables[i].Untrigger(gameObject);
				}
			} else {
				for (byte i = 0; i < triggerables.Length; i ++) {
					Debug.Log("Trigger "+ triggerables[i]);
					triggerables[i].Trigger(gameObject);
				}
			}
			break;
		case triggerBehavior.LevelProgress:
			if (isUntriggering) {
				MusicManager.UnSolve();
			} else {
				MusicManager.Solve();
			}
			break;
		}
	}

	void Triggerable.Trigger(GameObject triggeredBy){
		// Without triggersMultiple only the first Trigger is counted; Untrigger has no such limit.
		if ((triggeredOnce && !triggersMultiple) || (onlyTriggerWhenActive && !this.gameObject.activeInHierarchy)) {
			return;
		}
		triggeredOnce = true;
		// Example with modularity 3 from count 0: successive calls give 1, 2, then 0, so the third
		// Trigger acts. With modularity 1, every call acts.
		count = (byte)((count + 1) % modularity);
		if (count == 0){
            // Set before the delay check, so a delayed Activate knows which way it goes.
            isUntriggering = false;
            if (delay == 0) {
                Activate();
            } else {
                delayTimer = delay;
            }
		}
	}
	
	void Triggerable.Untrigger(GameObject triggeredBy){
        if (onlyTriggerWhenActive && !this.gameObject.activeInHierarchy)
            return;
		if (untriggers) {
			// Adding modularity before the modulo makes 0 wrap to modularity - 1 rather than going
			// negative. That wrap is where a matching Trigger had acted, so this Untrigger undoes
			// it. For example, with modularity 3, count 0 goes to 2 and acts.
			count = (byte)((count - 1 + modularity) % modularity);
			if (count == modularity-1){
                isUntriggering = true;
                // With delayOnUntrigger false, untriggering acts at once even when triggering is
                // delayed.
                if (delay == 0 || !delayOnUntrigger) {
                    Activate();
                } else {
                    delayTimer = delay;
                }
			}
		}
	}
}
