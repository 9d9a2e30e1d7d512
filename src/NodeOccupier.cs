/*
 * Contract: NodeRemoved returns a GameObject; NodeAdded takes and returns nothing.
 */
using UnityEngine;

public interface NodeOccupier {
	GameObject NodeRemoved();
	void NodeAdded();
}
