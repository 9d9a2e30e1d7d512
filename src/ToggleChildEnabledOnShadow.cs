/*
 * Shows or hides the first child from PortalMonolith.AmIInShadow for the given lights and
 * blockers. It acts only when the result changes, enabling the child in shadow when
 * enabledInShadow is set and out of shadow otherwise.
 */
using UnityEngine;

public class ToggleChildEnabledOnShadow : MonoBehaviour {

  public GameObject[] lights;
  public GameObject[] blockers;
  public bool enabledInShadow;

  bool inShadow, wasInShadow;
  GameObject child;

  void Start () {
    child = transform.GetChild(0).gameObject;

    // wasInShadow starts false, so without this the child would stay visible until the first
    // shadow change.
    if(enabledInShadow) {
      child.SetActive(false);
    }
  }
	
  // Update is called once per frame
  void Update () {
    inShadow = PortalMonolith.AmIInShadow(gameObject, lights, blockers, true, true, Mathf.Sin(Mathf.PI/4), Mathf.Cos(Mathf.PI/4));

    if(inShadow != wasInShadow) {
      if(enabledInShadow) {
        child.SetActive(inShadow);
      }
      else {
        child.SetActive(!inShadow);
      }

      wasInShadow = inShadow;
    }
  }
}
