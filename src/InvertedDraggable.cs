/*
 * Drags a group of child objects along one axis as a linked set: clicking a child grabs it, mouse
 * motion past a tiny threshold turns the click into a drag, and each frame the cursor is projected
 * onto a plane and the grabbed child's move is spread to every child through its Relation scale.
 * Awake builds the child list, their stored local positions and the Node list that drags
 * disconnect and rebuild; relations are matched to children by index. OnMouseDown leads to
 * StartClick, Update to StartDrag, and OnMouseUp to EndDrag or EndClick, which also passes a plain
 * click on to the group's nodes. Shadow-locked children stop moving while they are in shadow.
 */
using UnityEngine;
using System.Collections.Generic;

public class InvertedDraggable : MonoBehaviour, Triggerable {
	public bool isDraggable = true;
	/// <summary>
	/// One entry per child, in child order; SetDraggablePosition reads relations[i] for every
	/// child, so there must be at least as many entries as children.
	/// </summary>
	public Relation[] relations;
	public RealDraggable.Axis axis;
	public float roundTo;
	public bool canMoveWithPlayer;
	public GameObject[] triggerOnDrag;
	public GameObject[] blockers;
	public GameObject[] lights;
	public string grabSound;
	public string startDragSound;
	public float duringSoundFadeTime = 1f;
	public string duringSound;
	public string releaseClickSound;
	public string releaseDragSound;
	public string chainDragSound;
	public float pitchVariance;

	GameObject[] objectsToMove;
	Triggerable[] triggerables;
	List<Node> allNodes = new List<Node>();
	Vector3[] allPositions;

	Plane floorPlane;
	/// <summary>
	/// Compared with a squared screen-space distance in pixels, so even a one-pixel move (squared
	/// 1) exceeds it and starts a drag.
	/// </summary>
	static float SQR_CLICK_DISTANCE = 0.05f;

	bool dragging = false;
	/// <summary>
	/// Child index of the grabbed object, set by StartClick; it stays -1 when the search finds no
	/// child.
	/// </summary>
	sbyte draggingIdx;
	Vector3 startLocation;
	/// <summary>
	/// Offset from the grabbed child's local position to the plane point under the cursor at grab
	/// time; Update subtracts it so the child keeps its grip point instead of jumping to the
	/// cursor.
	/// </summary>
	Vector3 movementBuffer = Vector3.zero;
	AudioSource duringSource;

	bool clickHolding = false;
	Vector3 clickStartLocation;
	Vector3 dragStartLocation;

	ColorChanger[] colorChangers;
	float duringSoundFadeOutTimer;
	float duringSoundVolume;
	RenderedObject[] renderedObjects;
	/// <summary>
	/// Per child, the group movement it missed while shadow-locked in shadow, plus the snap change
	/// from EndDrag.
	/// </summary>
	float[] offsets;

	protected Color[] renderedObjectDefaultColors;

	void Awake() {
		colorChangers = new ColorChanger[0];
		objectsToMove = new GameObject[transform.childCount];
		offsets = new float[objectsToMove.Length];
		for(byte i=0; i<transform.childCount; i++) {
			objectsToMove[i] = transform.GetChild(i).gameObject;
			offsets[i] = 0f;
		}
		// Child 0 gets scale 1; EndDrag snaps through it, so its movement equals the group
		// movement.
		if(objectsToMove.Length > 0) {
			relations[0].scale = 1f;
		}

		for(byte i=0; i<relations.Length; i++) {
			relations[i].triggerables = new Triggerable[relations[i].triggerOnDrag.Length];
			for(byte j=0; j<relations[i].triggerOnDrag.Length; j++) {
				relations[i].triggerables[j] = relations[i].triggerOnDrag[j].GetComponent<Triggerable>();
			}
		}

		allPositions = new Vector3[objectsToMove.Length];
		for(byte i=0; i<objectsToMove.Length; i++) {
			Node[] newNodes = objectsToMove[i].transform.GetComponentsInChildren<Node>(true);
			for(byte j=0; j<newNodes.Length; j++) {
				allNodes.Add(newNodes[j]);
			}
			allPositions[i] = objectsToMove[i].transform.localPosition;
		}
		
		// The drag plane passes through this object: horizontal for the X axis, and facing X for
		// any other axis, so the dragged axis always lies in the plane.
		switch(axis) {
		case RealDraggable.Axis.X:
			floorPlane = new Plane(new Vector3(0f, 1f, 0f), transform.position); break;
		default:
			floorPlane = new Plane(new Vector3(1f, 0f, 0f), transform.position); break;
		}
	}

	void Start () {
		triggerables = new Triggerable[triggerOnDrag.Length];
		for(byte i=0; i<triggerOnDrag.Length; i++) {
			triggerables[i] = triggerOnDrag[i].GetComponent<Triggerable>();
		}
	}
	
	void Update () {
		if(isDraggable) {
			// Nothing moves or starts while the player stands on one of the group's nodes, unless
			// canMoveWithPlayer is set.
			if(canMoveWithPlayer || !allNodes.Contains(Player.GetCurrentNode())) {
				if(clickHolding && dragging) {
					Vector3 newPosition = allPositions[draggingIdx];
					// Edges are rebuilt on every frame of the drag, before this frame's move.
					for(byte i=0; i<allNodes.Count; i++) {
						allNodes[i].RecalculateEdges();
					}

					Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
					float rayDistance;
					if(floorPlane.Raycast(mouseRay, out rayDistance)) {
						// The cursor's plane point, less the grab offset, gives the target axis
						// value, clamped to the grabbed child's range; e.g. min 0, max 3 and a
						// point at 4.2 give 3.
						float newRelativePosition = Mathf.Min(relations[draggingIdx].maxRelPos, Mathf.Max(relations[draggingIdx].minRelPos, RealDraggable.GetAxisValue(axis, mouseRay.GetPoint(rayDistance) - transform.position - movementBuffer)));
						newPosition = RealDraggable.SetAxisValue(axis, newPosition, newRelativePosition);
						SetDraggablePosition(newPosition, draggingIdx);
					}
				} else if((clickHolding) && Vector3.SqrMagnitude(Input.mousePosition - clickStartLocation) > SQR_CLICK_DISTANCE) {
					StartDrag();
				}
			}
		}

		// After a drag ends, the sound fades linearly: with a fade time of 1 s, after 0.25 s the
		// volume is 75% of its starting volume; once it stops or reaches zero, the source goes
		// back to SoundManager.
		if(duringSource && !dragging) {
			if(duringSource.isPlaying && duringSource.volume > 0f) {
				duringSoundFadeOutTimer -= Time.deltaTime;
				duringSource.volume = duringSoundVolume * (duringSoundFadeOutTimer / duringSoundFadeTime);
			} else {
				SoundManager.ReturnAudioSource(duringSource);
				duringSource = null;
			}
		}
	}

	void OnMouseDown() {
		if(isDraggable) {
			StartClick();
		}
	}

	/// <summary>
	/// A release after a drag ends the drag; any other release counts as a click.
	/// </summary>
	void OnMouseUp() {
		if(dragging) {
			EndDrag();
		} else {
			EndClick();
		}
	}

	[System.Serializable]
	public class Relation {
		public float scale;
		public bool lockWithShadow;
		public GameObject[] triggerOnDrag;
		public Triggerable[] triggerables;
		public float minRelPos;
		public float maxRelPos;
	}

	/// <summary>
	/// Turns the request into a group movement by dividing the requested child's axis change by its
	/// scale, then moves each child by that movement times its own scale, clamped to its range.
	/// Example: child 1 with scale 2 dragged +1 gives 0.5, so a scale 1 child moves +0.5 and a
	/// scale -1 child moves -0.5. A scale of 0 leaves the change undivided.
	/// </summary>
	private void SetDraggablePosition(Vector3 position, sbyte index) {
		// A grabbed child that is shadow-locked and in shadow moves nothing at all.
		if(relations[index].lockWithShadow && PortalMonolith.AmIInShadow(objectsToMove[index], lights, blockers, true)) {
			return;
		}

		float valueDifference = RealDraggable.GetAxisValue(axis, position - allPositions[index]);
		if(relations[index].scale != 0f) {
			valueDifference /= relations[index].scale;
		}

		for(byte i=0; i<allPositions.Length; i++) {
			// Shadow-locked children in shadow keep their place and record the missed movement
			// instead.
			if(relations[i].lockWithShadow && PortalMonolith.AmIInShadow(objectsToMove[i], lights, blockers, true)) {
				offsets[i] += valueDifference;
			} else {
				float newA = System.Math.Min(relations[i].maxRelPos, System.Math.Max(relations[i].minRelPos, valueDifference * relations[i].scale + RealDraggable.GetAxisValue(axis, allPositions[i])));
				allPositions[i] = RealDraggable.SetAxisValue(axis, allPositions[i], newA);
				
				objectsToMove[i].transform.localPosition = allPositions[i];
			}
		}
	}


	/// <summary>
	/// Finds which child was hit by walking up from the hit collider's object through its parents
	/// until one is in objectsToMove, then records the grab and fires the grab triggers.
	/// </summary>
	private void StartClick() {
		if(isDraggable) {
			if(canMoveWithPlayer || !allNodes.Contains(Player.GetCurrentNode())) {
				Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit mouseCast;
				if(Physics.Raycast(mouseRay, out mouseCast)) {
					GameObject draggingObject = mouseCast.collider.gameObject;
					draggingIdx = -1;
					// The walk stops at the first ancestor listed in objectsToMove or at an object
					// with no parent.
					while(draggingIdx < 0 && draggingObject != null &&
							draggingObject.transform.parent != null) {
						draggingIdx = (sbyte)System.Array.IndexOf(objectsToMove, draggingObject);
						draggingObject = draggingObject.transform.parent.gameObject;
					} 
					// A hit on no part of the group grabs nothing.
					if (draggingIdx < 0) return;
					startLocation = allPositions[draggingIdx];
				}

				// A shadow-locked child in shadow can't be grabbed: input stays enabled and no
				// trigger fires.
				if(relations[draggingIdx].lockWithShadow && PortalMonolith.AmIInShadow(objectsToMove[draggingIdx], lights, blockers, true)) {
					return;
				}

				clickHolding = true;
				clickStartLocation = Input.mousePosition;
				// Game input stays disabled until EndClick or EndDrag turns it back on.
				GameController.SetInputDisabled(true);

				float rayDistance;
				if(floorPlane.Raycast(mouseRay, out rayDistance)) {
					movementBuffer = mouseRay.GetPoint(rayDistance) - transform.position - allPositions[draggingIdx];
				}
				// Pitch is drawn from 1 ± pitchVariance.
				SoundManager.PlaySound(grabSound, -1f, Random.Range(1f - pitchVariance, 1f + pitchVariance), 0f);

				for(byte i=0; i<relations.Length; i++) {
					for(byte j=0; j<relations[i].triggerables.Length; j++) {
						relations[i].triggerables[j].Trigger(gameObject);
					}
				}
				for(byte i=0; i<triggerables.Length; i++) {
					triggerables[i].Trigger(gameObject);
				}
				
				for(byte i=0; i<colorChangers.Length; i++) {
					colorChangers[i].ChangeColorForward();
				}
			}
		}
	}

	/// <summary>
	/// Ends a click that never became a drag, undoing StartClick's triggers and colors. Then, held
	/// or not, it hands the click to the first ClickDetector along the mouse ray within 50 units
	/// whose node belongs to this group.
	/// </summary>
	private void EndClick() {
		if(clickHolding) {
			// Clicked, not dragged
			clickHolding = false;
			GameController.SetInputDisabled(false);
			SoundManager.PlaySound(releaseClickSound, -1f, 1f, 0f);

			for(byte i=0; i<relations.Length; i++) {
				for(byte j=0; j<relations[i].triggerables.Length; j++) {
					relations[i].triggerables[j].Untrigger(gameObject);
				}
			}
			for(byte i=0; i<triggerables.Length; i++) {
				triggerables[i].Untrigger(gameObject);
			}
			
			for(byte i=0; i<colorChangers.Length; i++) {
				colorChangers[i].ChangeColorBackward();
			}
		}

		Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit[] cast = Physics.RaycastAll(mouseRay, 50f);
		for(byte i=0; i<cast.Length; i++) {
			ClickDetector cd = cast[i].collider.transform.GetComponent<ClickDetector>();
			if(cd && allNodes.Contains(cd.GetNode())) {
				cd.Activate();
				break;
			}
		}
	}

	private void StartDrag() {
		dragging = true;
		dragStartLocation = Input.mousePosition;
		SoundManager.PlaySound(startDragSound, -1f, Random.Range(1f - pitchVariance, 1f + pitchVariance), 0f);
		// The group's nodes are cut loose from the rest for the drag; EndDrag rebuilds their
		// edges.
		Node.DisconnectGroup(allNodes);

		// A sound still fading from the last drag goes back first.
		if(duringSource) {
			SoundManager.ReturnAudioSource(duringSource);
		}
		// Gets a fresh looping source and stores its volume, which the fade in Update scales down
		// after release.
		duringSource = SoundManager.GetAudioSource(duringSound, -1f, 1f, 0f);
		if(duringSource) {
			duringSource.loop = true;
			duringSource.Play();
			duringSoundFadeOutTimer = duringSoundFadeTime;
			duringSoundVolume = duringSource.volume;
		}
	}

	/// <summary>
	/// Ends a drag: relation targets get Untrigger while this object's own triggerOnDrag targets
	/// get Trigger, then the group snaps to the grid and edges are rebuilt.
	/// </summary>
	private void EndDrag() {
		clickHolding = false;
		dragging = false;
		GameController.SetInputDisabled(false);

		SoundManager.PlaySound(releaseDragSound, -1f, 1f, 0f);
		if(duringSource) {
			// The sound stops at the end of its current pass, while Update fades it meanwhile.
			duringSource.loop = false;
		}

		for(byte i=0; i<relations.Length; i++) {
			for(byte j=0; j<relations[i].triggerables.Length; j++) {
				relations[i].triggerables[j].Untrigger(gameObject);
			}
		}
		for(byte i=0; i<triggerables.Length; i++) {
			triggerables[i].Trigger(gameObject);
		}
		
		for(byte i=0; i<colorChangers.Length; i++) {
			colorChangers[i].ChangeColorBackward();
		}
		
		// Snapping goes through child 0: roundTo 0.5 turns 1.3 into round(2.6) × 0.5 = 1.5, and
		// the group follows. With roundTo at or below 0.1 there is no snap.
		Vector3 newPos = allPositions[0];
		if(roundTo > 0.1f) {
			newPos = RealDraggable.SetAxisValue(axis, newPos, Mathf.Round(RealDraggable.GetAxisValue(axis, newPos) / roundTo) * roundTo);
		}
		SetDraggablePosition(newPos, 0);

		for(byte i=0; i<objectsToMove.Length; i++) {
			if(relations[i].lockWithShadow) {
				// Shadow-locked parts snap to their own grid of roundTo times scale, and the
				// change is added to offsets.
				// A grid of 0 (roundTo or scale 0) leaves the part where it is.
				float roundIn = Mathf.Abs(roundTo * relations[i].scale);
				if (roundIn > 0) {
					allPositions[i] = RealDraggable.SetAxisValue(axis, allPositions[i], Mathf.Round(RealDraggable.GetAxisValue(axis, allPositions[i]) / roundIn) * roundIn);
				}
				float difference = RealDraggable.GetAxisValue(axis, allPositions[i] - objectsToMove[i].transform.localPosition);
				offsets[i] += difference;
				objectsToMove[i].transform.localPosition = allPositions[i];
			}
		}

		// Edges are rebuilt only after every child has reached its final place.
		for(byte i=0; i<allNodes.Count; i++) {
			allNodes[i].RecalculateEdges();
		}
	}

	void Triggerable.Trigger(GameObject triggeredBy) {	// When the triggering object is clicked (toggle)
		isDraggable = !isDraggable;
	}
	/// <summary>
	/// Untrigger flips the flag too, so a Trigger followed by an Untrigger restores it.
	/// </summary>
	void Triggerable.Untrigger(GameObject triggeredBy) {
		isDraggable = !isDraggable;
	}
}
