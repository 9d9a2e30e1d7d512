/*
 * Turns child 0 about the rotateIn axis by following the mouse on a plane through its pivot, then,
 * once released, eases it toward a multiple of 90 degrees and snaps its Euler angles to one.
 * OnMouseDown and OnMouseUp only set flags and timing. Update starts the drag after a short hold,
 * rotates by the change in the cursor's angle around the pivot, and drives the settle.
 * Triggerables and ColorChangers are told when dragging starts and stops, and a short press
 * instead activates a ClickDetector that belongs to one of the object's Nodes.
 */
using UnityEngine;

public class DraggableRotate : Shaker, Triggerable {
	public bool canMoveWithPlayer = true;
	public Vector3 rotateIn = Vector3.up;
	public bool orientationBackwards;

	public GameObject[] triggerOnDrag;
	public GameObject[] followingObjects;

	public float shakeTimer = 0.5f;
	public float shakeRadius = 0.1f;
	public float duringShakeRadius = 0.02f;

	public string grabSound;
	public string duringSound;
	public string releaseSound;

	/// <summary>
	/// Squared mouse travel in screen pixels below which a release counts as a click: 0.0025 means
	/// under 0.05 pixels.
	/// </summary>
	private static float SQR_CLICK_DISTANCE = 0.0025f;
	/// <summary>
	/// Seconds the button must be held before a press becomes a drag.
	/// </summary>
	private static float TIME_BEFORE_DRAG_NOTICE = 0.075f;
	private static byte BLEND_WEIGHT_PER_FRAME = 7;

	public bool isDraggable = true;

	private GameObject objectToMove;
	private System.Collections.Generic.List<Node> nodes;
	private Plane floorPlane;

	private bool dragging;
	private bool wasDragging;
	private bool locked = true;

	private Vector3 clickStartLocation;
	private float timeHolding;
	private Vector3 clickPoint;
	private Vector3 movementBuffer;
	private float lastRotation;
	private Node tempNode;
	/// <summary>
	/// Degrees turned per frame while settling; it grows by 0.1 each settling frame, and LockToGrid
	/// resets it to 1.
	/// </summary>
	private float rotateBackSpeed = 1;
	private System.Collections.Generic.List<Triggerable> triggerables;
	private ColorChanger[] colorChangers;
	private AudioSource duringSource;

	private void Awake() {
		Debug.LogError("Old DraggableRotate! " + this.gameObject);
		objectToMove = transform.GetChild(0).gameObject;
		// Nodes on the rotating child and on every following object, inactive ones included; this
		// list decides whether the player stands on the object, which ClickDetectors respond, and
		// which Nodes are disconnected and recalculated.
		nodes = new System.Collections.Generic.List<Node>(objectToMove.transform.GetComponentsInChildren<Node>(true));
		for (byte i = 0; i < followingObjects.Length; i++) {
			nodes.AddRange(followingObjects[i].GetComponentsInChildren<Node>(true));
		}
		myPos = objectToMove.transform.localPosition;
		// The drag plane has rotateIn as its normal and passes through the pivot of child 0; myPos
		// comes from the Shaker base class.
		floorPlane = new Plane(rotateIn, transform.position + myPos);
	}

	private void Start() {
		triggerables = new System.Collections.Generic.List<Triggerable>(triggerOnDrag.Length);
		for (byte i = 0; i < triggerOnDrag.Length; i++) {
			triggerables.Add(triggerOnDrag[i].GetComponent<Triggerable>());
		}
		colorChangers = GetComponentsInChildren<ColorChanger>();
	}

	private void Update() {
		// If the player stands on one of these Nodes and canMoveWithPlayer is false, the else
		// branch runs even while the button is held, so the object settles instead of following
		// the mouse.
		if (isDraggable && dragging && (canMoveWithPlayer || !nodes.Contains(Player.GetCurrentNode()))) {
			timeHolding += Time.deltaTime;
			// True only on the frame the hold time crosses the threshold: at 0.016 s per frame,
			// 0.064 stays below and 0.080 crosses, so StartDrag runs on that frame.
			if (timeHolding >= TIME_BEFORE_DRAG_NOTICE && timeHolding - Time.deltaTime < TIME_BEFORE_DRAG_NOTICE) {
				StartDrag();
			}

			if (timeHolding >= TIME_BEFORE_DRAG_NOTICE) {
				//if we haven't already, we're now dragging!
				if (!wasDragging) {
					wasDragging = dragging;
					for (byte i = 0; i < triggerables.Count; i++) {
						triggerables[i].Trigger(gameObject);
					}
					for (byte i = 0; i < colorChangers.Length; i++) {
						colorChangers[i].ChangeColorForward();
					}
				}
				Ray rayToMouse = Camera.main.ScreenPointToRay(Input.mousePosition);
				float distance;
				if (floorPlane.Raycast(rayToMouse, out distance)) {
					clickPoint = rayToMouse.GetPoint(distance);
					float newRotation = 0;
					if (rotateIn == Vector3.right) {
						newRotation = Mathf.Atan2(myPos.y + transform.position.y - clickPoint.y, myPos.z + transform.position.z - clickPoint.z);
					} else if (rotateIn == Vector3.up) {
						newRotation = Mathf.Atan2(myPos.z + transform.position.z - clickPoint.z, myPos.x + transform.position.x - clickPoint.x);
					} else if (rotateIn == Vector3.forward) {
						// Negated: Atan2(y, x) grows with a positive turn about forward, the other
						// axes' angles with a negative one.
						newRotation = -Mathf.Atan2(myPos.y + transform.position.y - clickPoint.y, myPos.x + transform.position.x - clickPoint.x);
					}

					// Angle change since the last frame, wrapped into [-π, π] so crossing the
					// Atan2 seam does not spin the object: last 3.0 and new -3.0 give 6.0, wrapped
					// to about -0.28 rad, or about -16 degrees.
					float rotationChange = lastRotation - newRotation;
					if (rotationChange > Mathf.PI) {
						rotationChange -= Mathf.PI * 2;
					} else if (rotationChange < -Mathf.PI) {
						rotationChange += Mathf.PI * 2;
					}

					objectToMove.transform.Rotate(rotateIn, rotationChange * 180 / Mathf.PI);
					lastRotation = newRotation;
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
			float mod = 0;
			bool positive = true;
			if (rotateIn == Vector3.right) {
				mod = Vector3.Angle(objectToMove.transform.up, Vector3.up) % 90;
				positive = (objectToMove.transform.eulerAngles.x <= 180);
			} else if (rotateIn == Vector3.up) {
				mod = Vector3.Angle(objectToMove.transform.forward, Vector3.forward) % 90;
				positive = (objectToMove.transform.eulerAngles.y <= 180);
			} else if (rotateIn == Vector3.forward) {
				mod = Vector3.Angle(objectToMove.transform.up, Vector3.up) % 90;
				positive = (objectToMove.transform.eulerAngles.z <= 180);
			}
			// mod is what remains, after whole quarter-turns, of the angle between one local axis
			// and its world counterpart; settling turns rotateBackSpeed degrees per frame until
			// mod is within one step of 0 or 90, and orientationBackwards swaps which side of 45
			// turns which way.
			if (mod > rotateBackSpeed && mod < 90 - rotateBackSpeed) {
				if ((mod > 45 && !orientationBackwards) || (mod < 45 && orientationBackwards)) {
					objectToMove.transform.Rotate(rotateIn, ((!positive) ? -1 : 1) * rotateBackSpeed);
				} else {
					objectToMove.transform.Rotate(rotateIn, ((!positive) ? 1 : -1) * rotateBackSpeed);
				}

				rotateBackSpeed += 0.1f; //acceleration
			} else if (!locked) {
				//movemenet has just finished!!!
				StartShake(shakeTimer, shakeRadius);
				// Reached once the angle is within one step of a quarter-turn; locked stops this
				// from repeating every frame until the next StartDrag clears it.
				LockToGrid();
			}
		}
		DoUpdate(objectToMove, true);
		// The plane is moved each frame to follow the transform, keeping its normal.
		floorPlane.SetNormalAndPosition(floorPlane.normal, transform.position + myPos);
		// Once the drag sound has stopped looping and finished its pass, it is returned to
		// SoundManager.
		if (duringSource && !duringSource.isPlaying) {
			SoundManager.ReturnAudioSource(duringSource);
			duringSource = null;
		}
	}

	private void LockToGrid() {
		locked = true;
		rotateBackSpeed = 1;
		// Rounds each Euler angle to the nearest multiple of 90, so 87.3 becomes 90 and 44 becomes
		// 0; then every Node rebuilds its edges for the new orientation.
		objectToMove.transform.eulerAngles = new Vector3(Mathf.Round(objectToMove.transform.eulerAngles.x / 90) * 90,
			Mathf.Round(objectToMove.transform.eulerAngles.y / 90) * 90,
			Mathf.Round(objectToMove.transform.eulerAngles.z / 90) * 90);
		for (byte i = 0; i < nodes.Count; i++) {
			nodes[i].RecalculateEdges(true);
		}
	}

	private void StartDrag() {
		if (!canMoveWithPlayer && nodes.Contains(Player.GetCurrentNode())) {
			return;
		}
		// Clearing locked lets the settle branch end with a shake and LockToGrid after release.
		locked = false;
		// Game input stays disabled until OnMouseUp.
		GameController.SetInputDisabled(true);
		Ray rayToMouse = Camera.main.ScreenPointToRay(Input.mousePosition);
		float distance;
		// Seeds lastRotation with the cursor's current angle, so the first drag frame rotates only
		// by later movement.
		if (floorPlane.Raycast(rayToMouse, out distance)) {
			Vector3 pos = rayToMouse.GetPoint(distance);
			if (rotateIn == Vector3.right) {
				lastRotation = Mathf.Atan2(myPos.y + transform.position.y - pos.y, myPos.z + transform.position.z - pos.z);
			} else if (rotateIn == Vector3.up) {
				lastRotation = Mathf.Atan2(myPos.z + transform.position.z - pos.z, myPos.x + transform.position.x - pos.x);
			} else if (rotateIn == Vector3.forward) {
				lastRotation = -Mathf.Atan2(myPos.y + transform.position.y - pos.y, myPos.x + transform.position.x - pos.x);
			}
		}
		Node.DisconnectGroup(nodes);
		SetAmbientShake(duringShakeRadius);
		SoundManager.PlaySound(grabSound, -1, 1, 0);
		// A sound still playing its last pass from the last drag goes back first.
		if (duringSource) {
			SoundManager.ReturnAudioSource(duringSource);
		}
		duringSource = SoundManager.GetAudioSource(duringSound, -1, 1, 0);
		if (duringSource) {
			// Looping sound for the drag; EndDrag turns looping off so it stops after its current
			// pass, and Update then returns it.
			duringSource.loop = true;
			duringSource.Play();
		}
	}

	private void EndDrag() {
		SoundManager.PlaySound(releaseSound, -1, 1, 0);
		if (duringSource) {
			duringSource.loop = false;
		}
	}

	private void OnMouseDown() {
		if (isDraggable) {
			dragging = true;
			clickStartLocation = Input.mousePosition;
		}
	}

	private void OnMouseUp() {
		dragging = false;
		GameController.SetInputDisabled(false);
		// A release counts as a click if the button was held under 0.075 s or the mouse moved less
		// than 0.05 pixels; the object is snapped, and the first hit in the array, within 50
		// units, whose ClickDetector belongs to one of these Nodes is activated.
		if (timeHolding < TIME_BEFORE_DRAG_NOTICE || Vector3.SqrMagnitude(Input.mousePosition - clickStartLocation) < SQR_CLICK_DISTANCE) {
			LockToGrid();
			//needs to click it
			Ray rayToMouse = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits;
			hits = Physics.RaycastAll(rayToMouse, 50);
			for(byte i = 0; i < hits.Length; i++) {
				ClickDetector d = hits[i].collider.transform.GetComponent<ClickDetector>();
				if (d && nodes.Contains(d.GetNode())) {
					d.Activate();
					break;
				}
			}
		}
		EndDrag();
		// Resetting the hold time lets the next press start a new drag.
		timeHolding = 0;
		SetAmbientShake(0);
	}

	//toggles draggability of the object
	private void ToggleDraggable() {
		isDraggable = !isDraggable;
	}

	/// <summary>
	/// Trigger and Untrigger both flip isDraggable, so a pair of calls restores the previous state.
	/// </summary>
	void Triggerable.Trigger(GameObject triggeredBy) {
		ToggleDraggable();
	}

	void Triggerable.Untrigger(GameObject triggeredBy) {
		ToggleDraggable();
	}
}
