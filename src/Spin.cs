/*
 * Rotates each frame about local X, Y or Z at spinSpeed degrees per second; any axis but X or Y
 * spins Z.
 */
using UnityEngine;

public class Spin : MonoBehaviour {

	public float spinSpeed;
	public RealDraggable.Axis direction;
	
	void Update () {
	
		if(direction == RealDraggable.Axis.X) {
			transform.Rotate(spinSpeed * Time.deltaTime,0,0);
		} else if (direction == RealDraggable.Axis.Y) {
			transform.Rotate(0, spinSpeed * Time.deltaTime,0);
		} else {
			transform.Rotate(0,0,spinSpeed * Time.deltaTime);
		}
	}
}
