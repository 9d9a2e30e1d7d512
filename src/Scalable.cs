/*
 * Contract: Scale receives an amount and the GameObject that triggered it.
 */
using UnityEngine;

public interface Scalable {

    void Scale(float amount, GameObject triggeredBy);
}
