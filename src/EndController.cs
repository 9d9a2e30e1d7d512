using UnityEngine;

public class EndController : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void PlayAgain() {
		// Plays again by loading level index 2 through GlobalController.
		GlobalController.LoadLevel(2);
	}
}
