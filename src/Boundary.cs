using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An edge of a Node, on one of its children. Two enabled boundaries of active nodes on the same
/// layer that stand at the same position join their nodes as neighbours.
/// </summary>
public class Boundary : MonoBehaviour {

	private static List<Boundary> allBoundaries = new List<Boundary>();

	private Node node;
	private Boundary connectedTo;

	private void Awake() {
		node = GetComponentInParent<Node>();
		allBoundaries.Add(this);
	}

	private void Start() {
		Connect();
	}

	private void OnDestroy() {
		allBoundaries.Remove(this);
	}

	/// <summary>
	/// Joins this boundary to the first free boundary at the same position, on an active node of the
	/// same layer. Does nothing while already joined or disabled.
	/// </summary>
	public void Connect() {
		if(connectedTo || !isActiveAndEnabled || !node.isActiveAndEnabled) {
			return;
		}
		for(int i = 0; i < allBoundaries.Count; i++) {
			Boundary other = allBoundaries[i];
			if(other && !other.connectedTo && other.isActiveAndEnabled && other.node.isActiveAndEnabled
				&& other.node.layer == node.layer && SamePosition(this, other)) {
				connectedTo = other;
				other.connectedTo = this;
				node.AddNeighbor(other.node);
				other.node.AddNeighbor(node);
				return;
			}
		}
	}

	/// <summary>
	/// Undoes the join on both sides.
	/// </summary>
	public void Disconnect() {
		if(connectedTo) {
			node.RemoveNeighbor(connectedTo.node);
			connectedTo.node.RemoveNeighbor(node);
			connectedTo.connectedTo = null;
		}
		connectedTo = null;
	}

	public Node GetConnectedNode() {
		return connectedTo ? connectedTo.node : null;
	}

	/// <summary>
	/// True for two boundaries of different nodes that stand at the same place.
	/// </summary>
	public static bool SamePosition(Boundary a, Boundary b) {
		return a != b && a.node != b.node && a.transform.position == b.transform.position;
	}

	public static void EndLevel() {
		allBoundaries.Clear();
	}
}
