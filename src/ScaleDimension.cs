/*
 * Grows or shrinks one axis of the object's local scale each time it is scaled through Scalable,
 * adding the given amount times the scale factor.
 */
using UnityEngine;

public class ScaleDimension : MonoBehaviour, Scalable {

    public RealDraggable.Axis axis;
    public float scale = 1f;
    double curScale;

	// Use this for initialization
	void Start () {
        curScale = RealDraggable.GetAxisValue(axis, transform.localScale);
	}
	
	// Update is called once per frame
	void Update () {

	}


    void Scalable.Scale(float amount, GameObject triggeredBy)
    {
        // For example, a scale factor of 2 with an amount of 0.5 turns an axis value of 1 into 2.
        curScale = RealDraggable.GetAxisValue(axis, transform.localScale) + amount * scale;
        transform.localScale = RealDraggable.SetAxisValue(axis, transform.localScale, (float)curScale);

    }
}
