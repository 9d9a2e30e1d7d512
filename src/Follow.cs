/*
 * Makes this object track objectToFollow in one of four ways: copy its world or local position, or
 * replay its change in position or Euler rotation since the last frame, scaled per axis by
 * directionToFollow. The two replaying modes then recalculate the edges of every child Node, but
 * only on frames where something moved.
 */
using UnityEngine;

public class Follow : MonoBehaviour {

	public enum followBehaviour {
		sameWorldPosition,
		sameLocalPosition,
		followMovement,
		followRotation
	}
	
	public followBehaviour behaviour;
	public GameObject objectToFollow;
	/// <summary>
	/// Per-axis multiplier on the replayed change: a target moving (2,5,3) with (1,0,1) moves this
	/// object (2,0,3).
	/// </summary>
	public Vector3 directionToFollow = new Vector3(1f,1f,1f);

	/// <summary>
	/// Holds the target's position or Euler angles from the previous frame, depending on behaviour.
	/// </summary>
	private Vector3 prevPos;
	private Node[] nodes;
	
	void OnEnable () {
		// Update runs here, before Start, so it uses the previous position from the last enable;
		// the first enable takes Start's position first, so nothing moves.
		if (nodes == null) Start();
		Update();
		nodes = transform.GetComponentsInChildren<Node>();
	}
	
	void Start () {		
		if(behaviour == followBehaviour.followRotation) {
			prevPos = objectToFollow.transform.rotation.eulerAngles;
		} else {
			prevPos = objectToFollow.transform.position;
		}
		nodes = transform.GetComponentsInChildren<Node>();
	}
	
	void Update () {
		if(objectToFollow) {
			switch(behaviour) {
				case followBehaviour.sameWorldPosition:
					transform.position = objectToFollow.transform.position;
					break;
				case followBehaviour.sameLocalPosition:
					transform.localPosition = objectToFollow.transform.localPosition;
					break;
				case followBehaviour.followMovement:
					Vector3 movement = Vector3.Scale(objectToFollow.transform.position - prevPos,directionToFollow);
					prevPos = objectToFollow.transform.position;
					// Translate and Rotate here work in this object's local space by default.
					transform.Translate(movement);
					if(nodes != null && nodes.Length > 0 && movement != Vector3.zero) {
						for(byte i = 0; i < nodes.Length; i++) {
							nodes[i].RecalculateEdges(true);
						}
					}
					break;
				case followBehaviour.followRotation:
					Vector3 currRot = objectToFollow.transform.rotation.eulerAngles;
					Vector3 rotation = Vector3.Scale(currRot - prevPos,directionToFollow);
					prevPos = objectToFollow.transform.rotation.eulerAngles;
					transform.Rotate(rotation.x,rotation.y,rotation.z);
					if(nodes != null && nodes.Length > 0 && rotation != Vector3.zero) {
						for(byte i = 0; i < nodes.Length; i++) {
							nodes[i].RecalculateEdges(true);
						}
					}
					break;
			}
		}
	}
}
