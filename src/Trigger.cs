/*
 * Acts as a button whose press can play a press animation and sound. At once, after delay seconds,
 * or every repeatTimer seconds, it fires Trigger on every linked Triggerable and may also end the
 * level, start lantern tuning or pause the player. Presses arrive through Triggerable.Trigger,
 * which sets timer and triggeredBy. Update counts timer down and calls DoTrigger when it runs out,
 * and DoTrigger re-arms timer while repeating. Releases through Untrigger play the release
 * feedback and can forward Untrigger to the targets.
 */
using UnityEngine;
using System.Collections.Generic;

public class Trigger : MonoBehaviour, Triggerable {
    private const string BUTTON_PRESS_SOUND = "ButtonPress";
    private const string BUTTON_RELEASE_SOUND = "ButtonRelease";

    public bool triggerLevelEnd;
    public float lightGrowTime;
    public float playerPauseTime;
    public List<GameObject> triggeredObjects;
    public GameObject buttonAnimation;
    public bool untrigger;
    public float delay;
    public bool triggersMultiple;
    public bool disablePortalMonoliths;
    public float repeatTimer;
    public string buttonPressSound = BUTTON_PRESS_SOUND;
    public string buttonReleaseSound = BUTTON_RELEASE_SOUND;
    private float timer;
    private bool triggeredOnce;
    private bool untriggeredOnce;
    private GameObject triggeredBy;
    private bool repeatableIsTriggered;
    private Triggerable buttonAnimationTrigger;
    private List<Triggerable> triggerables;

    void Start()
    {
        triggerables = new List<Triggerable>(triggeredObjects.Count);
        for(byte i = 0; i < triggeredObjects.Count; ++i)
        {
            triggerables.Add(triggeredObjects[i].GetComponent<Triggerable>());
        }
        if(buttonAnimation)
        {
            buttonAnimationTrigger = buttonAnimation.GetComponent<Triggerable>();
        }
    }

    /// <summary>
    /// False only after a single-use button has fired once.
    /// </summary>
    public bool CanTrigger() {
        return !triggeredOnce || triggersMultiple;
    }

    void OnDisable()
    {
        // Dropping the countdown cancels a pending delayed or repeating fire.
        timer = 0;
    }

    void Update()
    {
        // Worked case: delay 2 and repeatTimer 0 give timer 2 on a press, and once the frames
        // bring it to 0 or below, DoTrigger runs once.
        if(timer > 0)
        {
            timer -= Time.deltaTime;
            if(timer <= 0)
            {
                DoTrigger(triggeredBy);
            }
        }
    }

    void DoTrigger(GameObject triggeredBy)
    {
        // Repeating buttons pass this gate on every timed fire, not only the first.
        if (!triggeredOnce || triggersMultiple || triggerLevelEnd || repeatTimer > 0) {
            // A level-end button ignores anything but the player and returns before triggeredOnce
            // is set.
            if(triggerLevelEnd && triggeredBy != Player.GetPlayer().gameObject) return;
            if (disablePortalMonoliths) GameController.SetMonolithDisabledFrameCount(1);

            triggeredOnce = true;
            for (int i = 0; i < triggerables.Count; i++) {
                triggerables[i].Trigger(triggeredBy);
            }
            if (triggerLevelEnd && triggeredBy == Player.GetPlayer().gameObject)
                GameController.EndLevel();
            if (lightGrowTime > 0) {
                Player.StartLanternTuning(lightGrowTime);
            }
        }
        // Re-arms the countdown only while the repeat is switched on, so Update calls back here
        // every repeatTimer seconds.
        if (repeatTimer > 0 && repeatableIsTriggered) {
            timer = repeatTimer;
        }
    }

    void Triggerable.Trigger(GameObject triggeredBy)
    {
        // Presses that arrive while a delay is pending are dropped; a press on a triggersMultiple
        // button while it repeats goes through, so it can turn the repeat off.
        if (timer > 0 && !(repeatableIsTriggered && triggersMultiple)) return; //Extra triggerings between the delay and timer securities don't need to trigger

        // Restarts the countdown; with delay 0 this also clears a running repeat timer, which is
        // how a second press of a repeating triggersMultiple button stops it.
        timer = delay;
        this.triggeredBy = triggeredBy;

        if (!triggeredOnce || triggersMultiple) {
            if (buttonAnimationTrigger != null)
                buttonAnimationTrigger.Trigger(triggeredBy);

            if (buttonPressSound != string.Empty) {
                SoundManager.PlaySoundAt(buttonPressSound, triggeredBy.transform.position);
            }
            // Only the plain case fires here; delayed presses wait for Update, and repeating
            // presses are handled just below.
            if (delay == 0 && repeatTimer == 0)
            {
                DoTrigger(triggeredBy);
            }

            if (repeatTimer > 0) {
                // Each accepted press flips the repeat on or off; turning it on fires at once, and
                // DoTrigger then sets timer to repeatTimer.
                repeatableIsTriggered = !repeatableIsTriggered;

                if (repeatableIsTriggered) {
                    DoTrigger(triggeredBy);
                }
            }

            if (playerPauseTime > 0) {
                GameController.DisablePlayer(playerPauseTime);
                Player.GetCurrentNode().SetNextNode(null);
            }
        }
    }

    void Triggerable.Untrigger(GameObject triggeredBy)
    {
        // Release feedback plays only on triggersMultiple buttons.
        if (triggersMultiple)
        {
            if (buttonAnimationTrigger != null)
                buttonAnimationTrigger.Untrigger(triggeredBy);

            if (buttonReleaseSound != string.Empty) {
                SoundManager.PlaySoundAt(buttonReleaseSound, triggeredBy.transform.position);
            }
        }

        if (untrigger)
        {
            // Without triggersMultiple the targets are untriggered at most once.
            if (!untriggeredOnce || triggersMultiple)
            {
                untriggeredOnce = true;
                for (byte i = 0; i < triggerables.Count; ++i)
                    triggerables[i].Untrigger(triggeredBy);

                if (playerPauseTime > 0)
                {
                    GameController.DisablePlayer(playerPauseTime);
                    Player.GetCurrentNode().SetNextNode(null);
                }
            }
        }
    }
}
