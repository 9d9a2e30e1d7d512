/*
 * Runs a ghost that walks a node grid only through shadow, tied to a tombstone that holds its
 * node. While the tombstone is in light, both stay pinned on the current node. When the tombstone
 * enters shadow, the ghost appears and, as long as it stays in shadow, walks toward neighbors
 * chosen by GetNextNode, handing node occupancy over at each edge's midpoint. A ghost caught in
 * light vanishes and returns to the tombstone after a delay. If its node is removed, the phantom
 * picks up again from the node under the tombstone.
 */
using UnityEngine;
using System;

public class Phantom : MonoBehaviour, NodeOccupier {
	private const float DEFAULT_SPEED = 1f;
	private const byte NUMBER_OF_DIRECTIONS = 4;
	private const float GHOST_REAPPEAR_TIMER = 5f;
	private const float RADIUS = 0.5f;

	public float speed = DEFAULT_SPEED;
	public bool turnsRight = true;
	public Vector2 direction = new Vector2(1, 0);
	public GameObject[] blockers;
	public GameObject[] lights;
	public Node[] allowedNodes;

	private GameObject ghostObject;
	private GameObject tombstoneObject;
	private bool tombstoneInShadow;
	/// <summary>
	/// Seconds left before a ghost hidden by light returns; while this is above 0, the ghost
	/// neither shows nor moves.
	/// </summary>
	private float ghostReappearTimer;

	private Node currentNode;
	private Node previousNode;
	private Node targetNode;
	/// <summary>
	/// Offset of the ghost from currentNode's position while it is between nodes.
	/// </summary>
	private Vector3 relativePosition;
	private float currentNodePreviousYRot;
	private bool triggeredMyNode = false;

	void Start () {
		ghostObject = transform.GetChild(0).gameObject;
		tombstoneObject = transform.GetChild(1).gameObject;
		
		currentNode = Node.GetNodeAt(transform.position, 0);
		currentNode.SetOccupiedBy(gameObject);
		previousNode = currentNode;
	}

	void Update() {
		// After NodeRemoved, the phantom re-anchors to the node under the tombstone; with no node
		// there, or one outside a non-empty allowedNodes, it idles this frame.
		if (currentNode == null) {
			currentNode = Node.GetNodeAt(tombstoneObject.transform.position);
			if (currentNode == null || (allowedNodes.Length != 0 && Array.IndexOf(allowedNodes, currentNode) < 0)) {
				currentNode = null;
				return;
			} else {
				currentNode.SetOccupiedBy(gameObject);
				previousNode = currentNode;
				currentNodePreviousYRot = currentNode.transform.rotation.eulerAngles.y;
			}
		}
		bool tombInShadow = PortalMonolith.AmIInShadow(tombstoneObject, lights, blockers, true, true, RADIUS);
		if (tombInShadow && !tombstoneInShadow) {
			TombstonePutInShadow();
		} else if (!tombInShadow && tombstoneInShadow) {
			TombstonePutInLight();
		} else if (tombstoneInShadow) {
			// The countdown runs only while the tombstone stays in shadow; TombstonePutInLight
			// clears it.
			if (ghostReappearTimer > 0f) {
				ghostReappearTimer -= Time.deltaTime;
				if (ghostReappearTimer <= 0f) {
					GhostReappear();
				}
			}

			if (ghostReappearTimer <= 0f) {
				if (!PortalMonolith.AmIInShadow(ghostObject, lights, blockers, true, true, RADIUS)) {
					GhostPutInLight();
				} else {
					if (targetNode == null) {
						targetNode = GetNextNode(currentNode);
						if (targetNode != null) {
							previousNode = currentNode;
						}
					}
					if (targetNode != null) {
						// A blocked target pins the ghost on its node; returning here skips the
						// tombstoneInShadow update, which changes nothing because both flags are
						// true in this branch.
						if (!Node.CanMoveTo(targetNode, currentNode, gameObject)) {
							targetNode = currentNode;
							return;
						}

						float movement = speed * Time.deltaTime;
						float distance = Vector3.Magnitude(targetNode.GetPosition() - currentNode.GetPosition() - relativePosition);
						
						// Whole edges are consumed while movement covers them: speed 1 and a 0.5 s
						// frame with 0.3 left finish the edge and carry 0.2 onto the next one, if
						// CanMoveTo allows it.
						while(movement >= distance && movement > 0f) {
							movement -= distance;
							relativePosition = Vector3.zero;
							if(currentNode != targetNode) {
								tombstoneObject.transform.position = targetNode.transform.position;
								currentNode.SetOccupiedBy(null);
								targetNode.SetOccupiedBy(gameObject);
								currentNode = targetNode;
								currentNodePreviousYRot = targetNode.transform.rotation.eulerAngles.y;
								
							}
							targetNode = GetNextNode(currentNode);
							 if(targetNode != null && Node.CanMoveTo(targetNode, currentNode, gameObject)) {
							 	distance = Vector3.Magnitude(targetNode.GetPosition() - currentNode.GetPosition());
							 	previousNode = currentNode;
							 } else {
							 	targetNode = null;
							 	movement = 0f;
							}
						}
						if(movement > 0f) {
							relativePosition += Vector3.Normalize(targetNode.GetPosition() - currentNode.GetPosition() - relativePosition) * movement;
							movement = 0f;
						}
						if(targetNode != null && targetNode != currentNode) {
							// Occupancy switches past the edge's midpoint, since a quarter of the
							// squared length means |relativePosition| is over half the length.
							// With length 1 and offset 0.6, the switch happens and the offset
							// becomes -0.4 from the new node.
							float switchThreshold = Vector3.SqrMagnitude(targetNode.GetPosition() - currentNode.GetPosition()) / 4.0f;
							if(Vector3.SqrMagnitude(relativePosition) > switchThreshold) {
								tombstoneObject.transform.position = targetNode.transform.position;
								// The tombstone may only follow into shadow; otherwise it goes
								// back, and the ghost is turned back toward its node.
								if (!PortalMonolith.AmIInShadow(tombstoneObject, lights, blockers, true, true, RADIUS)) {
									tombstoneObject.transform.position = currentNode.transform.position;
									targetNode = currentNode;
								} else {
									previousNode = currentNode;
									currentNode.SetOccupiedBy(null);
									targetNode.SetOccupiedBy(gameObject);
									relativePosition = currentNode.GetPosition() + relativePosition - targetNode.GetPosition();
									currentNode = targetNode;
									currentNodePreviousYRot = targetNode.transform.rotation.eulerAngles.y;

								}
							}
						}
					}
					Vector3 tPos = ghostObject.transform.position;
					ghostObject.transform.position = currentNode.GetPosition() + relativePosition;
					// A step that would put the ghost in light is undone, and it heads back toward
					// previousNode; the offset stays measured from currentNode.
					if (!PortalMonolith.AmIInShadow(ghostObject, lights, blockers, true, true, RADIUS)) {
						targetNode = previousNode;
						ghostObject.transform.position = tPos;
						relativePosition = tPos - currentNode.GetPosition();
						currentNodePreviousYRot = targetNode.transform.rotation.eulerAngles.y;
					}
				}
			}
		} else {
			// With the tombstone in light, both objects rest on the current node.
			tombstoneObject.transform.position = currentNode.GetPosition();
			ghostObject.transform.position = currentNode.GetPosition();
		}
		tombstoneInShadow = tombInShadow;
	}
	
	/// <summary>
	/// Tries up to four neighbors in the order forward, turn side, opposite side, backward (right
	/// before left when turnsRight), returning the first allowed neighbor in shadow, else the first
	/// allowed one seen, else null. The direction field keeps the last heading tried, so the
	/// phantom keeps facing it.
	/// </summary>
	private Node GetNextNode(Node fromNode) {
		Node currNeighbor = null;
		Node fallbackTarget = null;
		for (byte i = 0; i < NUMBER_OF_DIRECTIONS; i++) {
			currNeighbor = fromNode.GetNeighborInDirection(direction);
			if (fallbackTarget == null && NodeIsAllowed(currNeighbor)) {
				fallbackTarget = currNeighbor;
			}
			if (currNeighbor != null && NodeIsAllowed(currNeighbor) && PortalMonolith.AmIInShadow(currNeighbor.gameObject, lights, blockers, true, true, RADIUS)) {
				return currNeighbor;
			}
			switch(i) {
			case 0:
				direction = turnsRight ? Walker.TurnRight(direction) : Walker.TurnLeft(direction);
				continue;
			case 1:
				direction = Walker.TurnAround(direction);
				continue;
			case 2:
				direction = turnsRight ? Walker.TurnLeft(direction) : Walker.TurnRight(direction);
				continue;
			}
		}
		return fallbackTarget;
	}

	private bool NodeIsAllowed(Node n) {
		// An empty allowedNodes allows every node; CanMoveTo is asked in either case.
		return (allowedNodes.Length == 0 || Array.IndexOf(allowedNodes, n) >= 0) && Node.CanMoveTo(n, currentNode, gameObject);
 	}

 	/// <summary>
 	/// The ghost starts at the tombstone with no offset, and the current node gets Untrigger;
 	/// TombstonePutInLight gives it Trigger.
 	/// </summary>
 	private void TombstonePutInShadow() {
 		Debug.Log("Tombstone put in shadow!");
 		ghostObject.transform.position = tombstoneObject.transform.position;
 		relativePosition = Vector3.zero;
 		ghostObject.SetActive(true);
 		((Triggerable)currentNode).Untrigger(gameObject);
 	}

 	private void TombstonePutInLight() {
 		Debug.Log("Tombstone put in light!");
 		// A ghost already hidden by light, with its timer running, stays hidden; the timer is
 		// cleared either way.
 		if (ghostReappearTimer <= 0f) {
 			ghostObject.SetActive(false);
 		}
 		((Triggerable)currentNode).Trigger(gameObject);
 		ghostReappearTimer = 0f;
 	}

 	private void GhostPutInLight() {
 		Debug.Log("Ghost put in light!");
 		ghostObject.SetActive(false);
 		// Starts the 5-second GHOST_REAPPEAR_TIMER countdown that Update runs.
 		ghostReappearTimer = GHOST_REAPPEAR_TIMER;
 	}

 	private void GhostReappear() {
 		Debug.Log("Ghost reappear!");
 		ghostObject.transform.position = tombstoneObject.transform.position;
 		relativePosition = Vector3.zero;
 		ghostObject.SetActive(true);
 	}

	/// <summary>
	/// Clears every node reference so the next Update re-anchors from the tombstone; returns null.
	/// </summary>
	public GameObject NodeRemoved() {
		currentNode = null;
		previousNode = null;
		targetNode = null;
		return null;
	}
	
	public void NodeAdded() {
	}
}
