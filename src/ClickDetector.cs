/*
 * Turns clicks on the parent Node into player actions. While the player is disabled it plays a
 * wait cue. When a path is found it plays a walk cue unless the node is the player's own.
 * Otherwise it plays a fail cue and turns the player toward the node.
 */
using UnityEngine;

public class ClickDetector : MonoBehaviour {

    private Node myNode;

    private static Vector3 POSITION_ABOVE = new Vector3(0, 0.01f, 0);

    private void Start() {
        myNode = this.transform.parent.GetComponent<Node>();
    }

    private void OnMouseEnter() {
		if(GameController.GetInputDisabled()) {
			return;
		}
        // Entering a node with the left button held activates it, so dragging across nodes
        // retargets the path at each one.
        if (Input.GetMouseButton(0)) {
            Activate();
        }
    }

    private void OnMouseDown() {
		if(GameController.GetInputDisabled()) {
			return;
		}
        Activate();
    }

    public void Activate() {
		if(GameController.GetInputDisabled()) {
			return;
		}

		if(GameController.GetPlayerDisabled()) {
			GameController.PlayClickWait(myNode.GetClickPosition());
		}
		else if (Node.PlayerPathTo(myNode)) {
            if (myNode != Player.GetCurrentNode()) {
                GameController.PlayClickWalk(myNode.GetClickPosition());
            }
        }
        else {
            GameController.PlayClickFail(myNode.GetClickPosition());
            Player.LookAt(myNode.GetPosition());
        }
    }

    public Node GetNode() {
        return myNode;
    }

}
