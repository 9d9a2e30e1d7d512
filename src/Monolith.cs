/*
 * Cycles which child of this object is active each time the object enters shadow, stepping forward
 * and either wrapping around or bouncing back at the ends. When the incoming child holds a single
 * Node, that node takes over the next link of the outgoing child's single node, and the outgoing
 * node's previous node is pointed at it.
 */
using UnityEngine;
using System;

public class Monolith : MonoBehaviour {

	public float radius = (float)Math.Sqrt(2) / 2;
	private bool direction = true;
	public PortalMonolith.loopingBehavior behaviour;
	public GameObject[] blockers;
	public GameObject[] lights;
	bool wasInShadowPreviousFrame;

	Node[][] nodes;
	byte numChildren;
	byte curChild;

	void Start(){
		numChildren = (byte)transform.childCount;
		nodes = new Node[numChildren][];
		for (byte i = 0; i < numChildren; i++) {
			nodes[i] = transform.GetChild(i).GetComponentsInChildren<Node>(true);
		}
	}

	void Update () {
		// Only the frame on which shadow begins counts; staying in shadow does nothing more.
		bool isInShadow = PortalMonolith.AmIInShadow(this.gameObject, lights, blockers, true, true, radius);						
		if (!wasInShadowPreviousFrame && isInShadow) {
			Toggle((sbyte)(direction ? 1 : -1));
		}
		wasInShadowPreviousFrame = isInShadow;
	}

	private void Toggle(sbyte amount) {
		Node previousNode = null;
		Node nextNode = null;
		if (nodes.Length <= curChild) {
			Debug.Log("THIS SHOULD NEVER HAPPEN");
			Debug.Log("Array Length " + nodes.Length + ", " + curChild);
		}
		if (nodes[curChild].Length == 1) {
			previousNode = nodes[curChild][0].GetPreviousNode();
			nextNode = nodes[curChild][0].GetNextNode();
		}
		transform.GetChild(curChild).gameObject.SetActive(false);
		// Example with 3 children: Boomerangs visits 0,1,2,1,0,1, and any other behaviour visits
		// 0,1,2,0.
		if (curChild == 0 && amount < 0) {
			if (behaviour == PortalMonolith.loopingBehavior.Boomerangs) {
				direction = true;
				curChild = (byte)(-amount);
			} else {
				curChild = (byte)(numChildren + amount);
			}
		} else if (curChild == numChildren - 1 && amount > 0) {
			if (behaviour == PortalMonolith.loopingBehavior.Boomerangs) {
				direction = false;
				curChild = (byte)(numChildren - 1 - amount);
			} else {
				curChild = (byte)(amount - 1);
			}
		} else {
			curChild += (byte)amount;
		}
		transform.GetChild(curChild).gameObject.SetActive(true);
		if (nodes[curChild].Length == 1) {
			nodes[curChild][0].SetNextNode(nextNode);
			if (previousNode != null) {
				previousNode.SetNextNode(nodes[curChild][0]);
			}
		}
	}
}
