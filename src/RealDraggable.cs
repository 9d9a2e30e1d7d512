/*
 * Lets the player drag the object held by this transform's first child, with the Nodes under it
 * and under followingObjects moving as one group. StartClick, StartDrag, EndDrag and EndClick set
 * and clear the clickHolding and dragging flags, and Update reacts to them each frame. While both
 * flags are set, Update projects the mouse onto floorPlane to set clickPoint and recalculates node
 * edges; while no click is held it pulses the colors; after a drag it fades out and returns the
 * looping sound. Triggers flip whether dragging is allowed at all.
 */
using UnityEngine;
using System.Collections.Generic;

public class RealDraggable : Shaker, Triggerable {

	public GameObject[] triggerOnDrag;

	public GameObject[] followingObjects;
	public bool wobble;
	public bool canMoveWithPlayer = true;

	protected static float SQR_CLICK_DISTANCE = 0.05f;

	private static float MAX_COLOR_PULSE_TIMER = 1;
	private static Color MAX_COLOR_PULSE_AMOUNT = new Color(0.2f, 0.2f, 0.2f);

	protected GameObject objectToMove;
	protected List<Node> nodes;

	protected bool dragging;
	protected bool clickHolding;
	protected Vector3 clickStartLocation;
	protected Vector3 dragStartLocation;
	protected Vector3 clickPoint;

	protected List<Triggerable> triggerables;
	protected ColorChanger[] colorChangers;

	protected AudioSource duringSource;
	protected Plane floorPlane;

	protected RenderedObject[] renderedObjects;

	public string grabSound;
	public string startDragSound;
	public string duringSound;
	public string releaseClickSound;
	public string releaseDragSound;
	public float pitchVariance;

	public float shakeTimer = 0.5f;
	public float shakeRadius = 0.1f;
	
	public float duringShakeRadius = 0.02f;

	protected Color[] renderedObjectDefaultColors;
	protected float colorPulseTimer;

	public float duringSoundFadeTime = 1;
	protected float duringSoundFadeOutTimer;
	protected float duringSoundVolume;

	protected bool hasDragged;

	protected static float TIME_BEFORE_WOBBLE = 30;

	public bool isDraggable = true;
	protected bool locked = true;

	public enum Axis {
		X,
		Y,
		Z,
	}
	public enum DraggableType {
		Normal,
		Floating,
		Rotate,
	}

	public Transform additionalNodesToClick;
	protected List<Node> additionalNodes = new List<Node>(0);

	protected void Awake() {
		objectToMove = transform.GetChild(0).gameObject;
		nodes = new List<Node>(objectToMove.transform.GetComponentsInChildren<Node>(true));
		for (byte i = 0; i < followingObjects.Length; i++) {
			nodes.AddRange(followingObjects[i].GetComponentsInChildren<Node>(true));
		}
		myPos = objectToMove.transform.localPosition;
	}

	protected void Start() {
		triggerables = new List<Triggerable>(triggerOnDrag.Length);
		for (byte i = 0; i < triggerOnDrag.Length; i++) {
			triggerables.Add(triggerOnDrag[i].GetComponent<Triggerable>());
		}
		colorChangers = GetComponentsInChildren<ColorChanger>();

		renderedObjects = GetComponentsInChildren<RenderedObject>();
		renderedObjectDefaultColors = new Color[renderedObjects.Length];
		for (byte i = 0; i < renderedObjects.Length; i++) {
			renderedObjectDefaultColors[i] = renderedObjects[i].GetColor();
		}

		if (additionalNodesToClick) {
			additionalNodes = new List<Node>(additionalNodesToClick.GetComponentsInChildren<Node>());
		}
	}

	protected void Update() {

		// Dragging is blocked while not draggable, or while the player stands on one of its Nodes
		// and canMoveWithPlayer is off; either way the objects turn grey at half their default
		// grayscale.
		if (isDraggable && !(!canMoveWithPlayer && nodes.Contains(Player.GetCurrentNode()))) {
			if (clickHolding && dragging) {
				Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
				float hitDist;
				floorPlane.Raycast(mouseRay, out hitDist);
				clickPoint = mouseRay.GetPoint(hitDist);
				for (byte i = 0; i < nodes.Count; i++) {
					nodes[i].RecalculateEdges(true);
				}
			}
			else if (!clickHolding) {
				// Pulse color
				colorPulseTimer += Time.deltaTime * Mathf.PI / 2 * MAX_COLOR_PULSE_TIMER;
				if (colorPulseTimer > 360) {
					colorPulseTimer -= 360;
				}

				for (byte i = 0; i < renderedObjects.Length; i++) {
					renderedObjects[i].SetColor(renderedObjectDefaultColors[i] + MAX_COLOR_PULSE_AMOUNT * Mathf.Sin(colorPulseTimer));
				}
			}
		}
		else {
			for (byte i = 0; i < renderedObjects.Length; i++) {
				float grey = (renderedObjectDefaultColors[i].grayscale / 2);
				renderedObjects[i].SetColor(new Color(grey, grey, grey));
			}
		}

		// Once a drag ends, the sound's volume falls linearly from its starting volume over
		// duringSoundFadeTime: from 0.8 with a fade time of 1, it is 0.6 after 0.25 seconds. A
		// stopped or silent source goes back to SoundManager.
		if (duringSource && !dragging) {
			if (duringSource.isPlaying && duringSource.volume > 0) {
				duringSoundFadeOutTimer -= Time.deltaTime;
				duringSource.volume = duringSoundVolume * (duringSoundFadeOutTimer / duringSoundFadeTime);
			}
			else {
				SoundManager.ReturnAudioSource(duringSource);
				duringSource = null;
			}
		}

		DoUpdate(objectToMove, true);

		// The drag plane keeps its normal but is moved to pass through this object's position plus
		// myPos.
		floorPlane.SetNormalAndPosition(floorPlane.normal, transform.position + myPos);
	}

	/// <summary>
	/// Turning dragging off mid-interaction ends the drag or click, so game input is enabled again.
	/// </summary>
	private void ToggleDraggable() {
		isDraggable = !isDraggable;

		if (!isDraggable && (dragging || clickHolding)) {
			if (dragging) {
				EndDrag();
			}
			else if (clickHolding) {
				EndClick();
			}
		}
	}

	public static float GetAxisValue(Axis a, Vector3 v) {
		switch (a) {
			case Axis.X:
				return v.x;
			case Axis.Y:
				return v.y;
			case Axis.Z:
				return v.z;
		}
		return 0;
	}

	public static Vector3 SetAxisValue(Axis a, Vector3 v, float f) {
		switch (a) {
			case Axis.X:
				v.x = f;
				break;
			case Axis.Y:
				v.y = f;
				break;
			case Axis.Z:
				v.z = f;
				break;
		}
		// Vector3 is a struct, so the caller gets a changed copy and its own v is untouched.
		return v;
	}

	/// <summary>
	/// Trigger and Untrigger both flip isDraggable, so every trigger event toggles it.
	/// </summary>
	void Triggerable.Trigger(GameObject triggeredBy) {
		ToggleDraggable();
	}
	void Triggerable.Untrigger(GameObject triggeredBy) {
		ToggleDraggable();
	}

	/// <summary>
	/// Starts holding only when dragging is allowed, and disables game input until EndClick or
	/// EndDrag; the grab pitch is drawn between 1 - pitchVariance and 1 + pitchVariance.
	/// </summary>
	protected void StartClick() {
		if (isDraggable && !(!canMoveWithPlayer && nodes.Contains(Player.GetCurrentNode()))) {
			clickHolding = true;
			clickStartLocation = Input.mousePosition;
			GameController.SetInputDisabled(true);

			SoundManager.PlaySound(grabSound, -1, Random.Range(1 - pitchVariance, 1 + pitchVariance));

			for (byte i = 0; i < triggerables.Count; i++) {
				triggerables[i].Trigger(gameObject);
			}

			for (byte i = 0; i < colorChangers.Length; i++) {
				colorChangers[i].ChangeColorForward();
			}
		}
	}

	protected void EndClick() {
		if (clickHolding) {
			clickHolding = false;
			GameController.SetInputDisabled(false);

			SoundManager.PlaySound(releaseClickSound);

			for (byte i = 0; i < triggerables.Count; i++) {
				triggerables[i].Untrigger(gameObject);
			}

			for (byte i = 0; i < colorChangers.Length; i++) {
				colorChangers[i].ChangeColorBackward();
			}
		}

		// Extended range raycast
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit[] hits = Physics.RaycastAll(ray, 50);
		for (byte i = 0; i < hits.Length; i++) {
			ClickDetector cd = hits[i].collider.transform.GetComponent<ClickDetector>();

			if (cd) {
				if (nodes.Contains(cd.GetNode()) || additionalNodes.Contains(cd.GetNode())) {
					cd.Activate();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Marks the object as moved, unlocked and dragging; Update only follows the mouse while
	/// clickHolding is also set, which StartClick sets.
	/// </summary>
	protected void StartDrag() {
		dragging = true;
		locked = false;

		dragStartLocation = Input.mousePosition;

		hasDragged = true;

		SoundManager.PlaySound(startDragSound, -1, Random.Range(1 - pitchVariance, 1 + pitchVariance));

		Node.DisconnectGroup(nodes);

		StartShake(shakeTimer, shakeRadius);
		SetAmbientShake(duringShakeRadius);

		// A sound still fading from the last drag goes back first.
		if (duringSource) {
			SoundManager.ReturnAudioSource(duringSource);
		}
		duringSource = SoundManager.GetAudioSource(duringSound);
		if (duringSource) {
			duringSource.loop = true;
			duringSource.Play();
			duringSoundFadeOutTimer = duringSoundFadeTime;
			// The starting volume is saved so the fade in Update scales from it.
			duringSoundVolume = duringSource.volume;
		}
	}

	/// <summary>
	/// Clears both flags and always untriggers and reverts colors, even when no click was held.
	/// </summary>
	protected void EndDrag() {
		clickHolding = false;
		dragging = false;

		GameController.SetInputDisabled(false);

		StartShake(shakeTimer, shakeRadius);

		SetAmbientShake(0);

		SoundManager.PlaySound(releaseDragSound);
		SoundManager.PlaySound(releaseClickSound);

		if (duringSource) {
			// Looping stops so the clip can end; Update fades it while it plays.
			duringSource.loop = false;
		}

		for (byte i = 0; i < triggerables.Count; i++) {
			triggerables[i].Untrigger(gameObject);
		}

		for (byte i = 0; i < colorChangers.Length; i++) {
			colorChangers[i].ChangeColorBackward();
		}
	}
}
