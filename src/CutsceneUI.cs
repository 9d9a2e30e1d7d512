/*
 * Changes global playback speed: releasing Right Arrow doubles Time.timeScale and Left Arrow
 * halves it, so from 1, two Right presses give 4.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class CutsceneUI : MonoBehaviour {

	public Text timeStamp;

	void Update () {

		if(Input.GetKeyUp(KeyCode.RightArrow)){
			FastForward();
		}

		if(Input.GetKeyUp(KeyCode.LeftArrow)){
			SlowDown();
		}

    }

	public void FastForward(){
	    Time.timeScale *= 2;
		Debug.Log("Speed up!");
	}

	public void SlowDown(){
		Time.timeScale /= 2;
		Debug.Log("Slow down...");
	}
}
