/*
 * Looks up the parent's current terrain, through Player's static GetCurrentNode when the parent
 * has a Player or else its Walker, and passes it with this object's position to
 * TerrainManager.DoFootstep.
 */
using UnityEngine;

public class Footstepper : MonoBehaviour {

	private Player player;
	private Walker walker;

	// Use this for initialization
	void Start () {
		player = this.transform.parent.GetComponent<Player>();

		// If that failed, get the walker
		if (!player) {
			walker = this.transform.parent.GetComponent<Walker>();
		}
	}
	
	public void DoFootstep(float fVal) {
		string terrain = string.Empty;

		if (player) {
			terrain = Player.GetCurrentNode ().terrain;
		} else if (walker) {
			terrain = walker.GetCurrentNode ().terrain;
		}

		TerrainManager.DoFootstep(terrain, this.transform.position, 0.5f);
	}
}
