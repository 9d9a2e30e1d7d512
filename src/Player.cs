/*
 * Drives the single player, which occupies one Node at a time and follows the nextNode chain that
 * Node.FindPath stores. Its world position is kept as an offset from the current node's standing
 * point. Each Update advances along the chain at a speed scaled by terrain, cuts diagonal corners,
 * hands occupancy and triggers to the next node past the halfway point, and plays stumble
 * animations when links break beneath it. It then turns the body toward its travel or toward a
 * facing set by LookAt. A static instance serves positions, nodes, danger state and lantern
 * changes to other code.
 */
using UnityEngine;

public class Player : MonoBehaviour, NodeOccupier {

    private const float DEFAULT_SPEED = 4f;
    private const float ANIMATION_WALK_SPEED = 2f;
    private const int DEGREES_PER_SECOND = 900;
    /// <summary>
    /// Squared distance 0.25: stumble animations need the player to be more than a quarter unit
    /// from the current node's point.
    /// </summary>
    private const float STUMBLE_DISTANCE_SQR = 0.0625f;

    private const string ANIMATION_SPEED_PARAM = "WalkSpeed";
    private const string DANGER_PARAM = "isInDanger";

    private const string TUNING_LANTERN_ANIM_NAME = "isTuningLantern";
    private const string STUMBLE_BACK_ANIM_NAME = "triggerStumbleBack";
    private const string STUMBLE_FORWARD_ANIM_NAME = "triggerJumpForward";

    /// <summary>
    /// Set in Awake and read by every static accessor, so with two Players the later Awake wins.
    /// </summary>
    private static Player _instance;

    private Node currentNode;
    private Node previousNode;  // for better helping diagonal movement
    private Node targetNode;
    private Node nextTargetNode;
    private float targetRotation;
    private bool currentNodeTriggered;
    private float speed = DEFAULT_SPEED;

    private Animator animationController;

    /// <summary>
    /// Offset from currentNode's standing point; Update sets the world position to that point plus
    /// this offset.
    /// </summary>
    private Vector3 relativePositionFromCurrentNode;
    /// <summary>
    /// Node Y rotation at the last frame, used to turn the offset along with a rotating node.
    /// </summary>
    private float currentNodePreviousYRot;

    private Light lantern;
    private float previousLanternRadius;
    private float targetLanternRadius;
    private float lanternChangeTimer;   // count down
    private float lanternChangeMaxTimer;    // the starting point of the counter

    /// <summary>
    /// Counts frames with no movable target; every sixth such frame zeroes the walk speed. A
    /// successful move does not reset it.
    /// </summary>
    private float counter;

    /// <summary>
    /// Whether the current node was linked to previousNode last frame; a drop from true to false
    /// plays the forward stumble.
    /// </summary>
    private bool previousWasConnectedToCurrent;
    
    private bool stumbling;    // currently doing a stumbling animation

    void Awake() {
        _instance = this;
        this.animationController = this.GetComponentInChildren<Animator>();
        this.lantern = this.GetComponentInChildren<Light>();
        if(this.lantern) {
            this.previousLanternRadius = this.lantern.range;
        }
    }

	void Start () {
        // Needs a node at exactly the spawn position on layer 0, or the next line fails on a null
        // node.
        this.currentNode = Node.GetNodeAt(this.transform.position);
        this.currentNode.SetOccupiedBy(this.gameObject);
        ((Triggerable)this.currentNode).Trigger(this.gameObject);
        this.previousNode = this.currentNode;
        this.currentNodePreviousYRot = this.currentNode.transform.eulerAngles.y;
	}
	
	void Update () {

        // Lantern radius changing over time
        if(this.lanternChangeMaxTimer > 0) {
            this.lanternChangeTimer -= Time.deltaTime;
            // Lerp from target to previous with a timer fraction falling from 1 to 0, so the range
            // runs from the old radius to the target. E.g. a 2-second change after 1 second gives
            // the midpoint. The negative remainder is clamped by Lerp.
            this.lantern.range = Mathf.Lerp(this.targetLanternRadius, this.previousLanternRadius, this.lanternChangeTimer / this.lanternChangeMaxTimer);
            if(this.lanternChangeTimer <= 0) {
                this.lanternChangeMaxTimer = 0;
            }
        }

        // While the player is disabled, the lantern still changes, but no movement, rotation or
        // position update happens.
        if(GameController.GetPlayerDisabled()) {
            this.animationController.SetFloat(ANIMATION_SPEED_PARAM, 0);
            return;
        }

		// NodeRemoved may clear currentNode; it is looked up again by exact position on layer 0.
		if(!this.currentNode) {
			this.currentNode = Node.GetNodeAt(this.transform.position);
			if(!this.currentNode) {
				Debug.LogError("Player doesn't have a current node!");
				return;
			}
		}

        
		// A missing or blocked target only zeroes the walk speed through the counter below, while
		// a valid one sets it at once.
		if(!this.targetNode || !Node.CanMoveTo(this.targetNode, this.currentNode, this.gameObject)) {
			if (this.counter < 5) {
                this.counter++;
            }
			else {
                this.counter = 0;
				this.animationController.SetFloat(ANIMATION_SPEED_PARAM, 0);
			}
		}
		else {
            this.animationController.SetFloat(ANIMATION_SPEED_PARAM, ANIMATION_WALK_SPEED);
        }
        

		// Picks up a newly stored path, marking the departure node as previousNode.
		if(!this.targetNode) {
			this.targetNode = GetNextNode(this.currentNode);
			if(!this.targetNode) {
				this.animationController.SetFloat(ANIMATION_SPEED_PARAM, 0);
			}
			else {
				this.previousNode = this.currentNode;	// for diagonal pathfinding
	            SetDanger(false);

	            this.nextTargetNode = GetNextNode(this.targetNode);
	            // If the node after the target shares two neighbors with the current one, the
	            // corner is skipped and the current node's link is rewritten to match.
	            if(this.currentNode.IsDiagonallyConnectedTo(this.nextTargetNode)) {
	                this.currentNode.SetNextNode(nextTargetNode);
	                this.targetNode = nextTargetNode;
	            }
			}
		}


        // While the player is between nodes, checks that the route under it still holds.
        if(this.currentNode != this.targetNode) {
            // The link to the target is gone and the player is far enough from the node point, so
            // it stumbles back.
            if(!this.currentNode.IsConnectedTo(this.targetNode) && !this.currentNode.IsDiagonallyConnectedTo(this.targetNode)
				&& Vector3.SqrMagnitude(this.relativePositionFromCurrentNode) > STUMBLE_DISTANCE_SQR) {
                this.animationController.SetTrigger(STUMBLE_BACK_ANIM_NAME);
				this.stumbling = true;
            }
            // When the stored path no longer leads to the target, the current node becomes the
            // target and the player heads back to its point.
            if(this.currentNode.GetNextNode() != this.targetNode && !this.currentNode.IsDiagonallyConnectedTo(this.targetNode)) {
                this.targetNode = this.currentNode;
            }
        }

		bool currIsConnectedToPrev = this.previousNode
			&& (this.currentNode.IsConnectedTo(this.previousNode) || this.currentNode.IsDiagonallyConnectedTo(this.previousNode));

		// Fires only on the frame the link back to previousNode breaks, because the previous
		// frame's state must have been linked.
		if(!currIsConnectedToPrev
            && this.previousWasConnectedToCurrent
            && this.currentNode != this.previousNode
            && Vector3.SqrMagnitude(this.relativePositionFromCurrentNode) > STUMBLE_DISTANCE_SQR) {
			this.animationController.SetTrigger(STUMBLE_FORWARD_ANIM_NAME);
			this.stumbling = true;
		}
		this.previousWasConnectedToCurrent = currIsConnectedToPrev;

        if(this.targetNode) {
            // Still on the departure node and the target is now blocked, so the player turns back.
            // With target equal to current, the offset formula leaves the offset as it was.
            if(this.currentNode == this.previousNode
                && this.targetNode != this.currentNode
                && !Node.CanMoveTo(this.targetNode, this.currentNode, this.gameObject)) {
                this.targetNode = this.currentNode;
                this.relativePositionFromCurrentNode = this.currentNode.GetPosition() + this.relativePositionFromCurrentNode - this.targetNode.GetPosition();
            }
            

			// Shadows the field. When a Walker occupies the node after the target, the player
			// moves at 99% of its speed, e.g. 2.97 for a Walker at 3.
			float speed = this.speed;
			if(this.targetNode.GetNextNode() && this.targetNode.GetNextNode().GetOccupiedBy()) {
				Walker w = this.targetNode.GetNextNode().GetOccupiedBy().GetComponent<Walker>();
				if(w) {
					speed = w.speed * 0.99f;
				}
			}
			// Terrain cost divides the step; e.g. speed 4, a 0.05 s frame and a cost of 2 give 0.1
			// units.
			float distanceToTravel = (speed * Time.deltaTime) / TerrainManager.GetTerrainCost(this.currentNode.terrain);
        
	        float distanceToNextNode = Vector3.Magnitude(this.targetNode.GetPosition() - this.currentNode.GetPosition() - this.relativePositionFromCurrentNode);
	        // When the step reaches or passes the target point, whole segments are used up in one
	        // frame: the player arrives, triggers the node and chains to the next target until the
	        // leftover is shorter than a segment.
	        while(distanceToTravel >= distanceToNextNode && distanceToTravel > 0) {
                distanceToTravel -= distanceToNextNode;
                this.relativePositionFromCurrentNode = Vector3.zero;
				this.stumbling = false;

                // Reached without the halfway handover, so occupancy and triggers move to the
                // target here.
                if(this.currentNode != this.targetNode) {
                    this.currentNode.SetOccupiedBy(null);
                    this.targetNode.SetOccupiedBy(this.gameObject);
					((Triggerable)this.currentNode).Untrigger(this.gameObject);
			        this.currentNode = this.targetNode;
                    this.currentNodeTriggered = false;
                    this.currentNodePreviousYRot = this.targetNode.transform.rotation.eulerAngles.y;
                }
                // Stops a node from firing Trigger twice when the halfway handover already set it
                // as current.
                if(!this.currentNodeTriggered) {
				    ((Triggerable)this.currentNode).Trigger(this.gameObject);
                    this.currentNodeTriggered = true;
                }


            	this.targetNode = GetNextNode(this.currentNode);
				if(this.targetNode) {
					this.nextTargetNode = GetNextNode(this.targetNode);
					if(this.nextTargetNode && this.currentNode.IsDiagonallyConnectedTo(this.nextTargetNode)) {
						this.currentNode.SetNextNode(this.nextTargetNode);
						this.targetNode = this.nextTargetNode;
					}
				}

                // With the next step missing or blocked, the player stops on this node; marking it
                // triggered keeps it from firing again.
                if(this.targetNode && Node.CanMoveTo(this.targetNode, this.currentNode, this.gameObject)) {
    	            // The new segment is measured point to point, since the offset was just
    	            // zeroed.
    	            distanceToNextNode = Vector3.Magnitude(this.targetNode.GetPosition() - this.currentNode.GetPosition());
                    this.previousNode = this.currentNode;
                }
                else {
                    this.targetNode = null;
                    distanceToTravel = 0;
                    this.currentNodeTriggered = true;
                }
            }

            // Moves the leftover distance along the straight line from the present offset toward
            // the target point.
            if(distanceToTravel > 0) {
                this.relativePositionFromCurrentNode += (Vector3.Normalize(this.targetNode.GetPosition() - this.currentNode.GetPosition() - this.relativePositionFromCurrentNode) * distanceToTravel);
                distanceToTravel = 0;
            }
        
			if(this.targetNode && this.targetNode != this.currentNode) {
                // A quarter of the squared segment length is the squared half length; e.g. a
                // 2-unit step gives 1, so the handover happens past 1 unit.
                float done = Vector3.SqrMagnitude(this.targetNode.GetPosition() - this.currentNode.GetPosition()) / 4;
				if(Vector3.SqrMagnitude(this.relativePositionFromCurrentNode) > done) {
                    this.previousNode = this.currentNode;
                    this.currentNode.SetOccupiedBy(null);
                    this.targetNode.SetOccupiedBy(this.gameObject);
					((Triggerable)this.currentNode).Untrigger(this.gameObject);
                    // Re-expresses the offset relative to the target, which becomes the current
                    // node, so later frames close the offset toward zero.
                    this.relativePositionFromCurrentNode = this.currentNode.GetPosition() + this.relativePositionFromCurrentNode - this.targetNode.GetPosition();
        	        this.currentNode = this.targetNode;
                    this.currentNodeTriggered = false;
                    this.currentNodePreviousYRot = this.targetNode.transform.rotation.eulerAngles.y;
                }
			}
        }

		//We rotate the parent node along with us, so we need to keep track of how much we rotated
		float changeInYRot = this.currentNode.transform.rotation.eulerAngles.y - this.currentNodePreviousYRot;
		this.currentNodePreviousYRot = this.currentNode.transform.rotation.eulerAngles.y;
		// E.g. a node turning from 90 to 120 degrees turns the offset 30 degrees around Y, so the
		// player rides with the node.
		this.relativePositionFromCurrentNode = Quaternion.AngleAxis(changeInYRot, Vector3.up) * this.relativePositionFromCurrentNode;
		transform.position = this.currentNode.GetPosition() + this.relativePositionFromCurrentNode;




        // Rotation
        float targetYRot = 0;
        // Vector2.Angle gives only 0 to 180, so the sign of the offset's z picks the side.
        if(!this.stumbling && Vector3.SqrMagnitude(this.relativePositionFromCurrentNode) > 0) {
		    Vector2 dif = new Vector2(this.relativePositionFromCurrentNode.x, this.relativePositionFromCurrentNode.z);

            // On the departure node the offset points along the travel; after the handover it
            // points back toward the old node, so it is negated.
            if (this.currentNode == this.previousNode && this.currentNode != this.targetNode) {
                targetYRot = Vector2.Angle(Vector2.right, dif) * -Mathf.Sign(dif.y);
            }
            else {
                targetYRot = Vector2.Angle(Vector2.right, -dif) * Mathf.Sign(dif.y);
            }

            float realRot = this.transform.rotation.eulerAngles.y;
            // Shifts one angle by 360 so the turn takes the short way; e.g. 350 and 10 become -10
            // and 10, a 20-degree turn.
            if (Mathf.Abs(realRot - targetYRot) > 180) {
                if (realRot > targetYRot) {
                    realRot -= 360;
		        }
                else {
                    targetYRot -= 360;
                }
            }

            //limit movement speed
            if (Mathf.Abs(targetYRot - realRot) > Time.deltaTime * DEGREES_PER_SECOND) {
                targetYRot = realRot + Time.deltaTime * DEGREES_PER_SECOND * Mathf.Sign(targetYRot - realRot);
			}

            // Walking cancels any facing set by LookAt.
            this.targetRotation = 0;
        }
        else {
            // A value of 0 stands for no pending facing, since LookAt keeps requests in the 0 to
            // 360 range.
            if (this.targetRotation > 0) {
                float realRot = this.transform.rotation.eulerAngles.y;
                if (Mathf.Abs(realRot - this.targetRotation) > 180) {
                    if (realRot > this.targetRotation) {
                        realRot -= 360;
                    }
                    else {
                        realRot += 360;
                    }
                }

                //limit movement speed
                if (Mathf.Abs(this.targetRotation - realRot) > Time.deltaTime * DEGREES_PER_SECOND) {
                    targetYRot = realRot + Time.deltaTime * DEGREES_PER_SECOND * Mathf.Sign(this.targetRotation - realRot);
                }
                else {
                    targetYRot = this.targetRotation;
                    this.targetRotation = 0;
                }
            }
            else {
                //Very lazy way of making sure we rotate along with the node's rotation so we can match the "turning" direction to our own
                targetYRot = this.transform.rotation.eulerAngles.y + changeInYRot;
            }
        }
        
        //smoothly rotate player
        transform.rotation = Quaternion.AngleAxis(targetYRot, Vector3.up);
	}

	/// <summary>
	/// Follows the stored link. With none, a redirectTo node makes the player plan a path from its
	/// own current node to redirectTo, and then fromNode's link is read again.
	/// </summary>
	private Node GetNextNode(Node fromNode) {
		Node ret = fromNode.GetNextNode();
        if(!ret && fromNode.redirectTo && Node.PlayerPathTo(fromNode.redirectTo)) {
			ret = fromNode.GetNextNode();
		}
		return ret;
	}

    /// <summary>
    /// Called when the occupied node is disabled. Still on the departure node with a target: lurch
    /// onto the target. Past halfway: fall back to the previous node. Otherwise currentNode is cleared and
    /// Update finds a node by position. Always returns null as the node's new occupant.
    /// </summary>
    public GameObject NodeRemoved() {
        if(this.currentNode == this.previousNode && this.targetNode) {
            this.animationController.SetTrigger(STUMBLE_FORWARD_ANIM_NAME);
            this.stumbling = true;
            this.targetNode.SetOccupiedBy(this.gameObject);
            ((Triggerable)this.currentNode).Untrigger(this.gameObject);
            this.relativePositionFromCurrentNode = this.currentNode.GetPosition() + this.relativePositionFromCurrentNode - this.targetNode.GetPosition();
            this.currentNode = this.targetNode;
            this.currentNodeTriggered = false;
            this.currentNodePreviousYRot = this.targetNode.transform.rotation.eulerAngles.y;
        }
        else if(this.currentNode == this.targetNode) {
            this.animationController.SetTrigger(STUMBLE_BACK_ANIM_NAME);
            this.stumbling = true;
            // Falls back onto the departure node, which takes the player as occupant again.
            this.previousNode.SetOccupiedBy(this.gameObject);
            this.targetNode = this.previousNode;
            this.relativePositionFromCurrentNode = this.currentNode.GetPosition() + this.relativePositionFromCurrentNode - this.targetNode.GetPosition();
            this.currentNode = this.targetNode;
            this.currentNodeTriggered = false;
            this.currentNodePreviousYRot = this.targetNode.transform.rotation.eulerAngles.y;
        }
        else {
            this.currentNode = null;
        }
        return null;
    }

    public void NodeAdded() {

    }

    /// <summary>
    /// These static accessors read _instance, so they need a Player that has run Awake.
    /// </summary>
    public static Node GetCurrentNode() {
        return _instance.currentNode;
    }

    public static Node GetPreviousNode() {
        return _instance.previousNode;
    }

    public static Node GetTargetNode() {
        return _instance.targetNode;
    }

    public static Vector3 GetPlayerPosition() {
        return _instance.transform.position;
    }

    public static Player GetPlayer() {
        return _instance;
    }

    public static void LookAt(Vector3 pos) {
        // Angle from +X on the XZ plane, with the side taken from the z difference, then kept at 0
        // or above for Update's turning branch. E.g. a point toward -Z gives 90, and one toward +Z
        // gives -90, stored as 270.
        float toRotate = Vector2.Angle(new Vector2(1, 0), new Vector2(pos.x - _instance.transform.position.x, pos.z - _instance.transform.position.z));
        _instance.targetRotation = toRotate * Mathf.Sign(_instance.transform.position.z - pos.z);
        while (_instance.targetRotation < 0) {
            _instance.targetRotation += 360;
        }
    }

    public static void SetDanger(bool isInDanger) {
        _instance.animationController.SetBool(DANGER_PARAM, isInDanger);
    }

    public static void ForceCurrentNode(Node current, Node target = null) {
        // Releases the old node's occupancy and trigger, then moves the player. The new node is
        // triggered at once and marked, so Update does not trigger it again.
        _instance.currentNode.SetOccupiedBy(null);
        ((Triggerable)_instance.currentNode).Untrigger(_instance.gameObject);
        _instance.currentNode = current;
        _instance.previousNode = current;
        _instance.targetNode = target;
        _instance.transform.position = current.GetPosition();
        _instance.relativePositionFromCurrentNode = Vector3.zero;
        current.SetOccupiedBy(_instance.gameObject);
        ((Triggerable)current).Trigger(_instance.gameObject);
        _instance.currentNodeTriggered = true;
        _instance.currentNodePreviousYRot = current.transform.rotation.eulerAngles.y;
        if(target) {
            // Stores the path to target and faces the player toward it; the sign of the z
            // difference picks the side, as in LookAt.
            Node.PlayerPathTo(target);
            _instance.transform.rotation = Quaternion.AngleAxis(Vector2.Angle(
                new Vector2(target.GetPosition().x - current.GetPosition().x,
                            target.GetPosition().z - current.GetPosition().z),
                            Vector2.right) * Mathf.Sign(current.GetPosition().z - target.GetPosition().z),
                            Vector3.up);
        }
    }

	public static void StartLanternTuning(float time) {
        Debug.LogError("Start Lantern Tuning called!");
    }

    /// <summary>
    /// Starts a fade from the present range to targetRadius over time seconds; a time of 0 or less
    /// makes Update skip the fade.
    /// </summary>
    public static void ChangeLanternRadius(float time, float targetRadius = 0) {
        _instance.lanternChangeTimer = time;
        _instance.lanternChangeMaxTimer = time;
        _instance.previousLanternRadius = _instance.lantern.range;
        _instance.targetLanternRadius = targetRadius;
    }

    /// <summary>
    /// Swaps the endpoints and restarts the timer, so after a finished change the next fade runs
    /// from the last target back to the radius before it.
    /// </summary>
    public static void SwapLanternRadius(float time) {
        _instance.lanternChangeTimer = time;
        _instance.lanternChangeMaxTimer = time;
        float temp = _instance.targetLanternRadius;
        _instance.targetLanternRadius = _instance.previousLanternRadius;
        _instance.previousLanternRadius = temp;
    }

}
