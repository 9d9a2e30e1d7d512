/*
 * Fades a canvas group in after a delay: the timer counts up to waitingPeriodInSeconds, then alpha
 * rises by elapsed time, taking about one second. Reset starts over from transparent; Stop hides
 * the group and halts the fade.
 */
using UnityEngine;

public class UI_RevealAfterSeconds : MonoBehaviour
{
    public float waitingPeriodInSeconds;
    public CanvasGroup appearingCanvasGroup;

    private float timer = 0;
    private bool fadingIn = true;

    void Update()
    {
        if(fadingIn && timer > waitingPeriodInSeconds) {
            appearingCanvasGroup.alpha += Time.deltaTime;
            if(appearingCanvasGroup.alpha == 1) {
                fadingIn = false;
            }
        } else if(fadingIn) {
            timer += Time.deltaTime;
        }
    }

    public void Reset() {
        fadingIn = true;
        timer = 0;
        appearingCanvasGroup.alpha = 0f;
    }

    public void Stop()
    {
        fadingIn = false;
        appearingCanvasGroup.alpha = 0;
    }
}
