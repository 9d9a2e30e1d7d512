// A plain stand-in for part of the Unity engine (not Unity's code): the UI components the game's
// scripts read and set.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		/// <summary>The screen.</summary>
		public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
	}

	public class CanvasGroup : Behaviour
	{
		float alphaValue = 1;
		public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
		public bool interactable = true;
		public bool blocksRaycasts = true;
		public bool ignoreParentGroups;
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
		public Color color = new Color(0, 0, 0);
	}

	public class Image : Behaviour
	{
		public Color color = Color.white;
		public Sprite sprite;
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour
	{
		public GameObject currentSelectedGameObject { get; private set; }
		/// <summary>Selects the object, as a click on a button would.</summary>
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
	}
}
