/*
 * Moves an object over a grid of nodes one neighbor at a time, claiming each node it occupies and
 * triggering the nodes it steps onto. Its position is kept as the current node's position plus
 * relativePositionFromCurrentNode, so the walker follows nodes that move or turn. GetNextNode
 * picks the next neighbor in a fixed turning order. Update advances the walker at speed units per
 * second and hands it over to the target node halfway along the edge. NodeRemoved and NodeAdded
 * react when a node goes away or comes back.
 */
using UnityEngine;
using System.Collections.Generic;

public class Walker : MonoBehaviour, NodeOccupier {
	#region Constants
	private static float DEFAULT_SPEED = 2;
	private static float DEFAULT_BUTTON_PAUSE_TIME = 0.5f;
	private const byte NUMBER_OF_DIRECTIONS = 4;
	private static float ANIMATION_WALK_SPEED = 1;
	private static string ANIMATION_SPEED_PARAM = "WalkSpeed";
	private static int DEGREES_PER_SECOND = 540;
	#endregion

	public Vector2 direction = new Vector2(1, 0);
	public float speed = DEFAULT_SPEED;
	public bool turnsRight = true;
	public float buttonPauseTime = DEFAULT_BUTTON_PAUSE_TIME;
	public List<Node> allowedNodes;
	public byte layer;
    public GameObject[] ghostBlockers;
    public GameObject[] ghostLights;
    public bool disappearWithNode;
	private Node currentNode;
	private Node previousNode;
	private Node targetNode;
	private float buttonPauseTimer;
	private bool currentNodeTriggered;
	/// <summary>
	/// Offset from currentNode's position; after the halfway handover it points from the new node
	/// back toward the walker.
	/// </summary>
	private Vector3 relativePositionFromCurrentNode;
	private Animator animationController;
	private float currentNodePreviousYRot;
	// Use this for initialization
	void Awake () {
        animationController = GetComponentInChildren<Animator>();
        animationController.SetFloat(ANIMATION_SPEED_PARAM, ANIMATION_WALK_SPEED);
	}

    void Start()
    {
        // Needs a node at the start position on this walker's layer, which it claims at once.
        currentNode = Node.GetNodeAt(transform.position, layer);
        currentNode.SetOccupiedBy(this.gameObject);
        previousNode = currentNode;
		currentNodePreviousYRot = currentNode.transform.eulerAngles.y;
	}
	// Update is called once per frame
	void Update () {
		if (buttonPauseTimer > 0){
			buttonPauseTimer -= Time.deltaTime;
			// While paused on a button, the walker stays pinned to its node and follows it if the
			// node moves.
			transform.position = currentNode.GetPosition() + relativePositionFromCurrentNode;
			return;
		}
        if(currentNode == null)
        {
            // With its node lost through NodeRemoved, the walker looks one up again on layer 0 and
            // idles until it finds one.
            currentNode = Node.GetNodeAt(transform.position, 0);
            if(currentNode == null)
            {
                return;
            }
        }
		if (targetNode == null) {
			targetNode = GetNextNode(currentNode);
			if (targetNode == null) {
				animationController.SetFloat(ANIMATION_SPEED_PARAM, 0);
			} else {
				previousNode = currentNode;
				animationController.SetFloat(ANIMATION_SPEED_PARAM, ANIMATION_WALK_SPEED);
			}
		}

		if (targetNode != null) {
			// When leaving a node toward a blocked target, the target becomes the current node, so
			// the next frame's loop arrives there again and picks afresh.
			if (currentNode == previousNode && targetNode != currentNode && !Node.CanMoveTo(targetNode, currentNode, this.gameObject)) {
				targetNode = currentNode; //Don't go along turned off nodes.
				return;
			}
			float movementAmount = speed * Time.deltaTime;
			float distanceToTravel = Vector3.Magnitude(targetNode.GetPosition() - currentNode.GetPosition() - relativePositionFromCurrentNode);
			// Spends this frame's movement one arrival at a time, so a large step can pass several
			// nodes in one frame.
			while (movementAmount >= distanceToTravel && movementAmount > 0) {
				movementAmount -= distanceToTravel;
				relativePositionFromCurrentNode = Vector3.zero;
				// Read before the node is triggered, since triggering can make a single-use
				// trigger refuse further presses.
				bool startsPause = targetNode.trigger && targetNode.trigger.CanTrigger();
                if (!currentNodeTriggered) {
					// Layer 0 walkers always trigger; others trigger only while in the shadow of
					// the ghost blockers.
					if (layer == 0 || PortalMonolith.AmIInShadow(gameObject, ghostLights, ghostBlockers)) {
						((Triggerable)targetNode).Trigger(gameObject);
					}
				}
				// Skipped when the halfway handover already moved occupancy to this node.
				if (currentNode != targetNode) {
					currentNode.SetOccupiedBy(null);  //Only unregister if not reversing
					targetNode.SetOccupiedBy(gameObject);
					((Triggerable)currentNode).Untrigger(gameObject);
					currentNodeTriggered = false;
					currentNodePreviousYRot = targetNode.transform.rotation.eulerAngles.y;
				}
				Node oldPreviousNode = previousNode;
				previousNode = currentNode;
				currentNode = targetNode;
				targetNode = GetNextNode(currentNode);
				// A pause drops the target, so Update picks a new one once the timer is out.
				if (startsPause) {
					buttonPauseTimer = buttonPauseTime;
					animationController.SetFloat(ANIMATION_SPEED_PARAM, 0);
					targetNode = null;
				}
                if (targetNode && Node.CanMoveTo(targetNode, currentNode, this.gameObject)) {
					distanceToTravel = Vector3.Magnitude(targetNode.GetPosition() - currentNode.GetPosition());
				} else {
					targetNode = null;
					movementAmount = 0;
					// Marking the node as triggered keeps repeated arrivals while stuck from
					// triggering it again.
					currentNodeTriggered = true;
					previousNode = oldPreviousNode; //Can't move :(
				}
			}
			if (movementAmount < distanceToTravel && movementAmount > 0) {
				relativePositionFromCurrentNode += Vector3.Normalize(targetNode.GetPosition() - currentNode.GetPosition() - relativePositionFromCurrentNode) * movementAmount;
				movementAmount = 0;
			}
            if(targetNode && targetNode != currentNode)
            {
                // Squared offset against a quarter of the squared edge length means the handover
                // happens past the midpoint: with nodes 2 apart the bound is 1, so it happens once
                // the walker is more than 1 unit along.
                float maxDistanceAfterChange = Vector3.SqrMagnitude(targetNode.GetPosition() - currentNode.GetPosition()) / 4f;
                if (Vector3.SqrMagnitude(relativePositionFromCurrentNode) > maxDistanceAfterChange) {
                    previousNode = currentNode;
                    currentNode.SetOccupiedBy(null);
                    targetNode.SetOccupiedBy(this.gameObject);
                    ((Triggerable)currentNode).Untrigger(gameObject);
                    relativePositionFromCurrentNode = currentNode.GetPosition() + relativePositionFromCurrentNode - targetNode.GetPosition();
                    currentNode = targetNode;
                    currentNodeTriggered = false;
                    currentNodePreviousYRot = currentNode.transform.rotation.eulerAngles.y;
                }
            }
		}

		// This is the yaw the current node turned since last frame; rotating the offset by it
		// makes the walker turn with a rotating node.
		float rotationChange = currentNode.transform.rotation.eulerAngles.y - currentNodePreviousYRot;
		currentNodePreviousYRot = currentNode.transform.rotation.eulerAngles.y;
		relativePositionFromCurrentNode = Quaternion.AngleAxis(rotationChange, Vector3.up) * relativePositionFromCurrentNode;
		transform.position = currentNode.GetPosition() + relativePositionFromCurrentNode;
		float directionAngle = 0;
		if (Vector3.SqrMagnitude(relativePositionFromCurrentNode) > 0) {
			Vector2 directionVector = new Vector2(relativePositionFromCurrentNode.x, relativePositionFromCurrentNode.z);
			// Before the handover the offset points the way the walker is going, and after it the
			// offset points back, so it is negated. The sign of y turns Vector2.Angle's 0 to 180
			// result into a signed yaw, negated because a positive yaw turns +x toward -z.
			if (currentNode == previousNode && currentNode != targetNode) {
				directionAngle = Vector2.Angle(Vector2.right, directionVector) * -Mathf.Sign(directionVector.y);
			} else {
				directionAngle = Vector2.Angle(Vector2.right, -directionVector) * Mathf.Sign(directionVector.y);
			}
			float currentYRot = transform.rotation.eulerAngles.y;
			// Shifts one angle by 360 so the walker turns the short way: from 350 toward 10, 350
			// becomes -10 and it turns 20 degrees.
			if (Mathf.Abs(currentYRot - directionAngle) > 180) {
				if (currentYRot > directionAngle) {
					currentYRot -= 360;
				} else {
					directionAngle -= 360;
				}
			}
			// Caps turning at 540 degrees per second, which is 9 degrees per frame at 60 frames
			// per second.
			if (Mathf.Abs(directionAngle - currentYRot) > DEGREES_PER_SECOND * Time.deltaTime) {
				directionAngle = currentYRot + DEGREES_PER_SECOND * Time.deltaTime * Mathf.Sign(directionAngle - currentYRot);
			}
		} else {
			// Standing exactly on a node, the walker keeps its facing and only turns with the
			// node.
			directionAngle = transform.rotation.eulerAngles.y + rotationChange;
		}
		transform.rotation = Quaternion.AngleAxis(directionAngle, Vector3.up);
	}
	private Node GetNextNode(Node fromNode){
		Node next = null;
		// Each failed try turns direction before the next. With turnsRight and a start of (1,0),
		// the tries are (1,0), (0,-1), (0,1), (-1,0). direction keeps the last try even when all
		// four fail and null is returned.
		for (byte i = 0; next == null && i < NUMBER_OF_DIRECTIONS; i ++) {
			next = fromNode.GetNeighborInDirection(direction);
			if (next == null || !NodeIsAllowed(next)) {
				next = null;
				switch (i) {
				case 0: 
					direction = turnsRight ? TurnRight(direction) : TurnLeft(direction);
					break; //Try to turn right
				case 1:
					direction = TurnAround(direction);
					break; //try to turn all the way around
				case 2:
					direction = turnsRight ? TurnLeft(direction) : TurnRight(direction);
					break;
				}

			}
		}
		return next;
	}
	private bool NodeIsAllowed(Node n){
        // An empty allowedNodes list allows every node, but CanMoveTo must still allow the step
        // from currentNode.
        return (allowedNodes.Count == 0 || allowedNodes.Contains(n)) && Node.CanMoveTo(n, currentNode, this.gameObject);
	}
	/// <summary>
	/// Expects an axis-aligned vector: (x,0) becomes (0,-x) and (0,y) becomes (y,0), so (1,0) gives
	/// (0,-1), and TurnLeft is the mirror of this.
	/// </summary>
	public static Vector2 TurnRight(Vector2 vec){
		if (vec.x != 0) {
			vec.y = -vec.x;
			vec.x = 0;
		}else{
			vec.x = vec.y;
			vec.y = 0;
		}
		return vec;
	}
	public static Vector2 TurnLeft(Vector2 vec){
		if (vec.x != 0) {
			vec.y = vec.x;
			vec.x = 0;
		}else{
			vec.x = -vec.y;
			vec.y = 0;
		}
		return vec;
	}
	public static Vector2 TurnAround(Vector2 vec){
		vec.x = -vec.x;
		vec.y = -vec.y;
		return vec;
	}
    /// <summary>
    /// With disappearWithNode set, the walker hides itself and returns its object; otherwise it
    /// re-bases its state and returns null.
    /// </summary>
    public GameObject NodeRemoved(){
        if (disappearWithNode)
        {
            this.gameObject.SetActive(false);
            return this.gameObject;
        }

		// Standing on the node: shifts its claim to the target node it was heading for; with no
		// target (paused on a button or idle) it stays on its node.
		if (currentNode == previousNode && targetNode) { //Back up a bit
			currentNode.SetOccupiedBy(null);
			targetNode.SetOccupiedBy(this.gameObject);
			((Triggerable)currentNode).Untrigger(gameObject);
			relativePositionFromCurrentNode = currentNode.GetPosition() + relativePositionFromCurrentNode - targetNode.GetPosition();
			currentNode = targetNode;
			currentNodeTriggered = false;
			currentNodePreviousYRot = currentNode.transform.rotation.eulerAngles.y;
		} else if (currentNode == targetNode) { //Move towards the last node
			previousNode.SetOccupiedBy(gameObject);
			targetNode = previousNode;
			relativePositionFromCurrentNode = currentNode.GetPosition() + relativePositionFromCurrentNode - targetNode.GetPosition();
			currentNode = targetNode;
			currentNodeTriggered = false;
			currentNodePreviousYRot = currentNode.transform.rotation.eulerAngles.y;
		} else if (targetNode) {
			currentNode = null;
		}
        return null;
    }

    public void NodeAdded()
    {
        if (disappearWithNode)
        {            
            this.gameObject.SetActive(true);
        }
    }

    public Node GetCurrentNode()
    {
        return currentNode;
    }
}
