/*
 * Keeps a grid Node in step with this object: each frame it finds the Node under its position on
 * its layer and, when that changes, releases the old Node and claims the new one. Claiming means
 * setting itself as occupant, or, with setAsOccupied off, recalculating edges instead.
 */
using UnityEngine;

public class Block : MonoBehaviour {

	public byte layer;
	public Node pairedNode;
		
	public bool setAsOccupied = true;

	private Node previousNode = null;
	private Node myNode = null;
	
	void Start () {
	}
	void Update () {
		myNode = Node.GetNodeAt(transform.position,layer);
		if(myNode != previousNode) {
			if(previousNode) {
				if(setAsOccupied) {
					previousNode.SetOccupiedBy(null);
				} else {
					previousNode.RecalculateEdges(true);
				}
			}
			if(myNode) {
				if(setAsOccupied) {
					myNode.SetOccupiedBy(this.gameObject);
				} else {
					myNode.RecalculateEdges(false);
				}
				pairedNode.RecalculateEdges(true);
			}
			previousNode = myNode;
		} else {
			if(myNode) {
				// Claims the node again if another object has taken it.
				if(setAsOccupied && myNode.GetOccupiedBy() != this.gameObject) {
					myNode.SetOccupiedBy(this.gameObject);
				} else if(!setAsOccupied && myNode.GetNeighbors().Count > 0) {
					myNode.RecalculateEdges(false);
				}
			}
		}
	}
	
	void OnDisable () {
		if(myNode) {
			if(setAsOccupied) {
				myNode.SetOccupiedBy(null);
			} else {
				myNode.RecalculateEdges(true);
			}
		}
	}
}
