using UnityEngine;

public class ScalingLight : MonoBehaviour, Scalable {

  public float ratio;

  private Light light;

  // Use this for initialization
  void Start () {
    light = GetComponent<Light>();
  }
	
  // Update is called once per frame
  void Update () {
	
  }

  /// <summary>
  /// Range changes by ratio per unit moved and is not clamped, so it can go negative.
  /// </summary>
  void Scalable.Scale(float amount, GameObject triggeredBy) {
    light.range += ratio * amount;
  }
}
