/*
 * Moves its first child between stops on each Trigger or Untrigger: stop 0 is the child's starting
 * local position, and stop k is the local position of child k. Update steps the position toward
 * the current target at speed units per second and feeds the signed step to Scalables. On arrival
 * it rebuilds the carried nodes' edges, fires the triggers and shakes. Untrigger walks the stops
 * in reverse.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovingObject : Shaker, Triggerable {

	private static float DEFAULT_SPEED = 2.5f;
	public float speed = DEFAULT_SPEED;
	public string[] sounds;
	public GameObject[] triggers;
	public GameObject[] scaleOnMove;
	public float shakeTimer = 0.5f;
	public float shakeRadius = 0.1f;
	public float duringShakeRadius = 0.02f;
	public bool verbose;
		
	GameObject objectToMove;
	Vector3 targetPos;
	List<Node> nodes;
	Vector3 startingPosition;
	Triggerable[] triggerables;
	List<Scalable> scalables;
	int curChild;
	
	void Awake () {
		objectToMove = transform.GetChild(0).gameObject;
		// Collects nodes from active children only, since GetComponentsInChildren is called
		// without includeInactive.
		nodes = new List<Node>(objectToMove.GetComponentsInChildren<Node>());
		myPos = objectToMove.transform.localPosition;
		targetPos = myPos;
		startingPosition = objectToMove.transform.localPosition;
	}
	
	void Start () {
		triggerables = new Triggerable[triggers.Length];
		for(byte i=0; i<triggers.Length; i++) {
			triggerables[i] = triggers[i].GetComponent<Triggerable>();
		}
		scalables = new List<Scalable>(scaleOnMove.Length);
		for(byte i=0; i<scaleOnMove.Length; i++) {
			scalables.Add(scaleOnMove[i].GetComponent<Scalable>());
		}
	}
	
	void Update () {

		if(myPos != targetPos) {
			float movement = speed * Time.deltaTime;
			float distance = Vector3.Distance(myPos, targetPos);
			Vector3 direction = targetPos - myPos;
			// The step's sign is the sign of the sum of the direction's components; e.g. moving
			// from (0,0,0) to (0,-2,0) gives -1.
			float sign = Mathf.Sign(direction.x + direction.y + direction.z);
			// A step that would reach or pass the target lands exactly on it.
			if(movement < distance) {
				myPos += Vector3.Normalize(targetPos - myPos) * movement;				
			} else {
				myPos = targetPos;
				// Placed before the edges are rebuilt, so the nodes join where they arrived.
				objectToMove.transform.localPosition = myPos;
				for(int i=0; i<nodes.Count; i++) {
					nodes[i].RecalculateEdges();	// Changes occupy state
				}
				for(byte i=0; i<triggerables.Length; i++) {
					triggerables[i].Trigger(gameObject);
				}
				StartShake(shakeTimer, shakeRadius);
				SetAmbientShake(0f);
			}
			for(byte i=0; i<scalables.Count; i++) {
				// Each Scalable receives the signed length actually travelled this frame, never
				// more than the remaining distance.
				scalables[i].Scale(Mathf.Min(movement, distance) * sign, gameObject);
			}
		}

		// Called every frame, whether the object is moving or not.
		DoUpdate(objectToMove, true);
	}

	void Triggerable.Trigger(GameObject triggeredBy) {
		if(gameObject.activeInHierarchy) {
			// The sound is chosen by the stop being left, before curChild changes.
			if(sounds.Length > curChild) {
				SoundManager.PlaySoundAt(sounds[curChild], transform.position, .5f, -1f, 1f, 0f);
			}
			// Nodes are disconnected only when a move starts from rest; a retarget in mid-move
			// also aims index 0 at the starting position.
			if(myPos == targetPos) {
				// Stops cycle through childCount values: with 3 children, Trigger goes 0,1,2,0 and
				// Untrigger goes 0,2,1,0.
				curChild = (curChild + 1) % transform.childCount;

				if(curChild == 0) {
					targetPos = startingPosition;
				} else {
					targetPos = transform.GetChild(curChild).localPosition;
				}
				Node.DisconnectGroup(nodes);
			} else {
				curChild = (curChild + 1) % transform.childCount;
				targetPos = curChild == 0 ? startingPosition : transform.GetChild(curChild).localPosition;
			}
			StartShake(shakeTimer, shakeRadius);
			SetAmbientShake(duringShakeRadius);
		}
	}

	void Triggerable.Untrigger(GameObject triggeredBy) {
		if(gameObject.activeInHierarchy) {
			if(sounds.Length > curChild) {
				SoundManager.PlaySoundAt(sounds[curChild], transform.position, .5f, -1f, 1f, 0f);
			}

			if(myPos == targetPos) {
				curChild = (curChild - 1 + transform.childCount) % transform.childCount;
				if(curChild == 0) {
					targetPos = startingPosition;
				} else {
					targetPos = transform.GetChild(curChild).localPosition;
				}
				Node.DisconnectGroup(nodes);
			} else {
				curChild = (curChild - 1 + transform.childCount) % transform.childCount;
				targetPos = curChild == 0 ? startingPosition : transform.GetChild(curChild).localPosition;
			}
			StartShake(shakeTimer, shakeRadius);
			SetAmbientShake(duringShakeRadius);
		}
	}
}
