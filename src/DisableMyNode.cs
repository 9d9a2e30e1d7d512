using UnityEngine;

public class DisableMyNode : MonoBehaviour {

	private Node myNode;
	private Vector3 roundedPos;

	// Use this for initialization
	void Start () {
		// Position is rounded to whole units before the node lookup.
		roundedPos = new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y), Mathf.Round(transform.position.z));
		myNode = Node.GetNodeAt(roundedPos);
		if (myNode) { myNode.gameObject.SetActive(false); }
	}

	// Update is called once per frame
	void Update () {
		// Check if I'm on a new node - if I am, make the old one active again
		roundedPos = new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y), Mathf.Round(transform.position.z));
		// The previous node is re-enabled before the new one is hidden, so at most one node is off
		// at a time.
		if (myNode != Node.GetNodeAt(roundedPos)) {
			if (myNode) { myNode.gameObject.SetActive(true); }
			myNode = Node.GetNodeAt(roundedPos);
			if (myNode) { myNode.gameObject.SetActive(false); }
		}
	}
}
