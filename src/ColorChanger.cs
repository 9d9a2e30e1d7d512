using UnityEngine;

/// <summary>
/// Tints its renderer's material while the piece it belongs to is held.
/// </summary>
public class ColorChanger : MonoBehaviour {
	public Color color = Color.white;

	private Renderer rend;
	private Color originalColor;

	private void Awake() {
		rend = GetComponent<Renderer>();
		originalColor = rend.material.color;
	}

	public void ChangeColorForward() {
		rend.material.color = color;
	}

	public void ChangeColorBackward() {
		rend.material.color = originalColor;
	}
}
