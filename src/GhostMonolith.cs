/*
 * Cycles through its children, keeping one active, each time PortalMonolith reports a change in
 * whether it is in shadow; when both the outgoing and incoming child hold a single Node, that
 * Node's path links carry over.
 */
using UnityEngine;

public class GhostMonolith : MonoBehaviour {
	public float height = 0.70710677f;
	public GameObject[] blockers;
	public GameObject[] lights;
	public float radius;

	private bool wasInShadow;
	private byte curChild;
	private byte numChildren;

	private Node[][] nodes;

	private void Start() {
		numChildren = (byte)transform.childCount;
		nodes = new Node[numChildren][];
		for (byte i = 0; i < numChildren; i++) {
			// Per-child Node arrays, inactive ones included, indexed like the children.
			nodes[i] = transform.GetChild(i).GetComponentsInChildren<Node>(true);
		}
	}

	private void Update() {
		bool isInShadow = PortalMonolith.AmIInShadow(this.gameObject, lights, blockers, true, true, radius, height);
		if (isInShadow != wasInShadow) {
			Toggle();
		}
		wasInShadow = isInShadow;
	}

	private void Toggle() {
		Node previousNode = null, nextNode = null;
		if (nodes.Length <= curChild) {
			Debug.LogError("THIS SHOULD NEVER HAPPEN");
			Debug.LogError("Array Length " + nodes.Length + ", " + curChild);
		}
		if (nodes[curChild].Length == 1) {
			previousNode = nodes[curChild][0].GetPreviousNode();
			nextNode = nodes[curChild][0].GetNextNode();
		}
		transform.GetChild(curChild).gameObject.SetActive(false);
		// Advances cyclically: with two children, 1 becomes 0.
		curChild = (byte)((curChild + 1) % numChildren);
		transform.GetChild(curChild).gameObject.SetActive(true);
		if (nodes[curChild].Length == 1) {
			// The new Node takes the old one's next link, and the old one's predecessor now points
			// to it.
			nodes[curChild][0].SetNextNode(nextNode);
			if (previousNode) {
				previousNode.SetNextNode(nodes[curChild][0]);
			}
		}
	}
}
