/*
 * Slides child 0 along the axes flagged in moveIn by projecting the mouse onto a plane through the
 * transform, clamped between minRelPos and maxRelPos and narrowed by active blockers. OnMouseDown
 * records the grab offset and disables game input. Update moves the object each frame, reports the
 * signed step to Scalables, and tells Triggerables and ColorChangers when dragging starts and
 * stops. OnMouseUp either rounds the position to the roundTo grid or starts an eased return to the
 * local origin. A release with almost no movement activates a ClickDetector of the object's Nodes
 * instead of playing the release sound.
 */
using UnityEngine;

public class floatingDraggable : MonoBehaviour, Triggerable {
	public bool canMoveWithPlayer = true;
	public Vector3 moveIn;
	public Vector3 minRelPos;
	public Vector3 maxRelPos;
	public bool lockToGrid = true;
	public Vector3 roundTo = new Vector3(1, 1, 1);
	public Vector3[] lockRelPoses;

	public GameObject[] triggerOnDrag;
	public GameObject[] scaleOnDrag;
	public bool snapBackOnRelease;
	public float snapBackTime = 0.5f;

	public GameObject[] blockers;

	public string grabSound;
	public string duringSound;
	public string releaseSound;

	/// <summary>
	/// Squared local distance the object must travel for a release to count as a drag: 0.0025 means
	/// 0.05 units.
	/// </summary>
	private static float SQR_DISTANCE_FOR_DRAG = 0.0025f;
	private static byte BLEND_WEIGHT_PER_FRAME = 7;

	public bool isDraggable = true;

	private GameObject objectToMove;
	private Plane floorPlane;
	private Vector3 startLocation;
	private Node[] nodes;
	private Vector3 myPos;

	private bool dragging;
	private bool wasDragging;
	private bool locked;
	private float timeHolding;
	private Vector3 movementBuffer;
	private System.Collections.Generic.List<Triggerable> triggerables;
	private System.Collections.Generic.List<Scalable> scalables;
	private float amount;
	private float snapBackTimer;

	private Vector3[] blockerPositions;
	private Vector3 currentMinPos, currentMaxPos;

	private AudioSource duringSource;
	private ColorChanger[] colorChangers;

	private void Awake() {
		Debug.LogError("Old floatingDraggable! " + this.gameObject);
		// The plane's normal is the x axis, switched to the y axis when moving along x, since a
		// plane facing x gives the cursor no x movement to follow.
		floorPlane = new Plane(new Vector3(1, 0, 0), transform.position);
		if (moveIn.x == 1) {
			floorPlane = new Plane(new Vector3(0, 1, 0), transform.position);
		}
		objectToMove = transform.GetChild(0).gameObject;
		startLocation = objectToMove.transform.localPosition;
		nodes = transform.GetComponentsInChildren<Node>(true);
		// The limits become offsets from the child's starting local position, the same frame as
		// myPos.
		minRelPos = minRelPos + objectToMove.transform.localPosition;
		maxRelPos = maxRelPos + objectToMove.transform.localPosition;
		blockerPositions = new Vector3[blockers.Length];
		for (byte i = 0; i < blockers.Length; i++) {
			// Blocker positions are read once, here.
			blockerPositions[i] = blockers[i].transform.position;
		}
		myPos = startLocation;
	}

	// Use this for initialization
	private void Start () {
		triggerables = new System.Collections.Generic.List<Triggerable>(triggerOnDrag.Length);
		for (byte i = 0; i < triggerOnDrag.Length; i++) {
			triggerables.Add(triggerOnDrag[i].GetComponent<Triggerable>());
		}
		if (scaleOnDrag != null) {
			scalables = new System.Collections.Generic.List<Scalable>(scaleOnDrag.Length);
			for (byte i = 0; i < scaleOnDrag.Length; i++) {
				scalables.Add(scaleOnDrag[i].GetComponent<Scalable>());
			}
		}
		colorChangers = GetComponentsInChildren<ColorChanger>();
	}

	// Update is called once per frame
	private void Update () {
		if (isDraggable && dragging && !locked) {
			//if we haven't already, we're now dragging!
			if (!wasDragging) {
				wasDragging = dragging;
				for (byte i = 0; i < triggerables.Count; i++) {
					triggerables[i].Trigger(gameObject);
				}
				for (byte i = 0; i < colorChangers.Length; i++) {
					colorChangers[i].ChangeColorForward();
				}
				SoundManager.PlaySound(grabSound, -1, 1, 0);
				// A sound still playing its last pass from the last drag goes back first.
				if (duringSource) {
					SoundManager.ReturnAudioSource(duringSource);
				}
				duringSource = SoundManager.GetAudioSource(duringSound, -1, 1, 0);
				if (duringSource) {
					duringSource.loop = true;
					duringSource.Play();
				}
			}

			Vector3 newPos = myPos;
			//our position also counts as nodes
			for (byte i = 0; i < nodes.Length; i++) {
				// Nodes rebuild their edges on every drag frame as the object moves.
				nodes[i].RecalculateEdges(true);
			}

			Ray rayToMouse = Camera.main.ScreenPointToRay(Input.mousePosition);
			float distance;
			if (floorPlane.Raycast(rayToMouse, out distance)) {
				// Subtracting movementBuffer, the grab offset from OnMouseDown, keeps the grabbed
				// point under the cursor instead of jumping the object's origin to it.
				newPos = rayToMouse.GetPoint(distance) - transform.position - movementBuffer;
				//finally clamping to min/max positions
				currentMinPos = minRelPos;
				currentMaxPos = maxRelPos;

				// Each active blocker lying between a limit and the current position tightens that
				// limit: min.x 0, max.x 4, myPos.x 2 and a blocker at x 3 make max.x 3, so the
				// drag stops there.
				for (byte i = 0; i < blockerPositions.Length; i++) {
					if (blockers[i].active) {
						if (blockerPositions[i].x > currentMinPos.x && blockerPositions[i].x <= myPos.x) {
							currentMinPos.x = blockerPositions[i].x;
						}
						if (blockerPositions[i].y > currentMinPos.y && blockerPositions[i].y <= myPos.y) {
							currentMinPos.y = blockerPositions[i].y;
						}
						if (blockerPositions[i].z > currentMinPos.z && blockerPositions[i].z <= myPos.z) {
							currentMinPos.z = blockerPositions[i].z;
						}
						if (blockerPositions[i].x < currentMaxPos.x && blockerPositions[i].x >= myPos.x) {
							currentMaxPos.x = blockerPositions[i].x;
						}
						if (blockerPositions[i].y < currentMaxPos.y && blockerPositions[i].y >= myPos.y) {
							currentMaxPos.y = blockerPositions[i].y;
						}
						if (blockerPositions[i].z < currentMaxPos.z && blockerPositions[i].z >= myPos.z) {
							currentMaxPos.z = blockerPositions[i].z;
						}
					}
				}
				newPos.x = Mathf.Min(Mathf.Max(newPos.x, currentMinPos.x), currentMaxPos.x);
				newPos.y = Mathf.Min(Mathf.Max(newPos.y, currentMinPos.y), currentMaxPos.y);
				newPos.z = Mathf.Min(Mathf.Max(newPos.z, currentMinPos.z), currentMaxPos.z);

				//create zero-vector components on the axes we don't care about
				Vector3 displacement = Vector3.Scale(myPos, new Vector3(1, 1, 1) - moveIn) + Vector3.Scale(newPos, moveIn) - myPos;
				// The step's length takes the sign of the product of its components, each offset
				// by 0.001 so a zero component does not zero the product: (0.5,0,0) gives +0.5 and
				// (-0.5,0,0) gives -0.5.
				amount = Vector3.Magnitude(displacement) * Mathf.Sign((displacement.x + 0.001f) * (displacement.y + 0.001f) * (displacement.z + 0.001f));
				myPos = Vector3.Scale(myPos, new Vector3(1, 1, 1) - moveIn) + Vector3.Scale(newPos, moveIn);
				// Scalables receive this per-frame step, not the total displacement.
				if (scalables != null) {
					for (byte i = 0; i < scalables.Count; i++) {
						scalables[i].Scale(amount, this.gameObject);
					}
				}
			}
		} else {
			if (wasDragging && !dragging) {
				wasDragging = dragging;
				//let the rest of the world know we're not dragging
				for (byte i = 0; i < triggerables.Count; i++) {
					triggerables[i].Untrigger(gameObject);
				}
				for (byte i = 0; i < colorChangers.Length; i++) {
					colorChangers[i].ChangeColorBackward();
				}
			}
			// Snap-back runs only after an OnMouseUp with snapBackOnRelease; a new press clears
			// the timer.
			if (snapBackTimer > 0) {
				snapBackTimer -= Time.deltaTime;
				if (snapBackTimer <= 0) {
					// At the end the object lands exactly on the local origin, and the Nodes
					// rebuild their edges.
					myPos = Vector3.zero;
					for (byte i = 0; i < nodes.Length; i++) {
						nodes[i].RecalculateEdges(true);
					}
				} else {
					// Each frame scales the current position by the remaining fraction, so the
					// motion slows: with snapBackTime 0.5 and a 0.1 s frame starting from 0.5, the
					// position is scaled by 0.8.
					myPos = Vector3.Lerp(Vector3.zero, myPos, snapBackTimer / snapBackTime);
				}
			}
		}

		objectToMove.transform.localPosition = myPos;
		if (duringSource && !duringSource.isPlaying) {
			SoundManager.ReturnAudioSource(duringSource);
			duringSource = null;
		}
	}

	private void OnMouseDown() {
		// A player standing on one of these Nodes blocks the grab unless canMoveWithPlayer is set.
		if (isDraggable && (canMoveWithPlayer || System.Array.IndexOf(nodes, Player.GetCurrentNode()) < 0)) {
			dragging = true;
			GameController.SetInputDisabled(true);
			// startLocation records the position at the press, for OnMouseUp's click test.
			startLocation = myPos;
			Ray rayToMouse = Camera.main.ScreenPointToRay(Input.mousePosition);
			float distance;
			if (floorPlane.Raycast(rayToMouse, out distance)) {
				movementBuffer = rayToMouse.GetPoint(distance) - transform.position - myPos;
			}
			// A new press cancels any snap-back in progress.
			snapBackTimer = 0;
		}
	}

	private void OnMouseUp() {
		dragging = false;
		GameController.SetInputDisabled(false);
		timeHolding = 0;
		if (!snapBackOnRelease) {
			Vector3 snapToPosition = myPos;
			// Axes with roundTo of 0.1 or less are left unrounded; with roundTo.x at 1, 2.6
			// becomes 3.
			if (roundTo.x > 0.1) {
				snapToPosition.x = Mathf.Round(myPos.x / roundTo.x) * roundTo.x;
			}
			if (roundTo.y > 0.1) {
				snapToPosition.y = Mathf.Round(myPos.y / roundTo.y) * roundTo.y;
			}
			if (roundTo.z > 0.1) {
				snapToPosition.z = Mathf.Round(myPos.z / roundTo.z) * roundTo.z;
			}
			Vector3 displacement = snapToPosition - myPos;
			// Scalables receive the rounding step, signed by the same rule as in Update.
			amount = Vector3.Magnitude(snapToPosition - myPos) * Mathf.Sign((displacement.x + 0.001f) * (displacement.y + 0.001f) * (displacement.z + 0.001f));
			myPos = snapToPosition;
			if (scalables != null) {
				for (byte i = 0; i < scalables.Count; i++) {
					scalables[i].Scale(amount, this.gameObject);
				}
			}

			for (byte i = 0; i < nodes.Length; i++) {
				nodes[i].RecalculateEdges(true);
			}
		} else {
			snapBackTimer = snapBackTime;
		}

		// Little movement since the press counts as a click: the first hit in the array, within 50
		// units, whose ClickDetector belongs to one of these Nodes is activated.
		if (Vector3.SqrMagnitude(myPos - startLocation) < SQR_DISTANCE_FOR_DRAG) {
			//needs to click it
			Ray rayToMouse = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits;
			hits = Physics.RaycastAll(rayToMouse, 50);
			for (byte i = 0; i < hits.Length; i++) {
				ClickDetector d = hits[i].collider.transform.GetComponent<ClickDetector>();
				if (d && System.Array.IndexOf(nodes, d.GetNode()) >= 0) {
					d.Activate();
					break;
				}
			}
		} else {
			SoundManager.PlaySound(releaseSound, -1, 1, 0);
		}
		// Looping stops so the drag sound ends after its current pass; Update then returns it.
		if (duringSource) {
			duringSource.loop = false;
		}
	}

	//toggles draggability of the object
	private void ToggleDraggable() {
		isDraggable = !isDraggable;
	}

	/// <summary>
	/// Trigger and Untrigger both flip isDraggable.
	/// </summary>
	void Triggerable.Trigger(GameObject triggeredBy) {
		ToggleDraggable();
	}

	void Triggerable.Untrigger(GameObject triggeredBy) {
		ToggleDraggable();
	}
}
