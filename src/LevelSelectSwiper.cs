using UnityEngine;

/// <summary>
/// A vertical drag swipes between world canvases; quad1 tilts by 20° and moves in depth against
/// quad2.
/// </summary>
public class LevelSelectSwiper : MonoBehaviour {
	private static LevelSelectSwiper _instance;
	/// <summary>
	/// Added to speed once per frame, not scaled by deltaTime.
	/// </summary>
	private static float ACCELERATION=10f;
	private static int AMOUNT_FOR_DRAG = 10;
	private static float NUDGE_AMOUNT = 0.002f;
	public Camera cam;
	public GameObject quad1;
	public GameObject quad2;

	private bool mouseDown = false;
	private float distanceDragged = 0;
	private float previousClickPos=0;
	private float previousRatio=0;
	private float speed=0;
	private float ratio=0;
	private bool settling=false;

	private GameObject canvas1;
	private GameObject canvas2;
	private alignQuadToCamera quad1Align;
	private alignQuadToCamera canvas1Align;
	private alignQuadToCamera canvas2Align;

	void Awake() {
		_instance = this;
	}

	// Use this for initialization
	void Start () {
		quad1Align = quad1.transform.GetComponent<alignQuadToCamera>();
	}
	
	// Update is called once per frame
	void Update () {
		if (settling) {
			float amountDragged = 0;

			if (mouseDown) {
				// Handle continuous mouse dragging
				if (previousClickPos >= 0) {
					// Not the first loop since mouse down
					amountDragged = Input.mousePosition.y - previousClickPos;
					distanceDragged += amountDragged;
					speed = amountDragged/Time.deltaTime;
				}

				previousClickPos = Input.mousePosition.y;
			} else {
				// Handle continuous euler equation movement when mouse isn't down
				distanceDragged += speed * Time.deltaTime;

				// On release, speed is pushed toward whichever of -1, 0 or 1 is nearer: from 0.3
				// back to 0, from 0.7 on to 1.
				if ((ratio > 0 && ratio < 0.5) || (ratio < -0.5)) {
					speed -= ACCELERATION;
				} else {
					speed += ACCELERATION;
				}
			}

			// Change movingToWorld to next/prev world temporarily
			if (distanceDragged > 0) {
				quad1.transform.rotation = Quaternion.Euler(new Vector3(-20, 0, 0));
				LevelSelectManager.SetMovingToWorld ((byte)(LevelSelectManager.GetCurrentWorld() - 1));
			} else {
				quad1.transform.rotation = Quaternion.Euler(new Vector3(20, 0, 0));
				LevelSelectManager.SetMovingToWorld ((byte)(LevelSelectManager.GetCurrentWorld() + 1));
			}

			// Align quad1
			quad1Align.DoUpdate ();

			// Figure out ratio of dragged distance over screen height
			if ((distanceDragged > 0 && LevelSelectManager.GetCurrentWorld () > 0) || (distanceDragged < 0 && Mathf.Min (GlobalController.unlockedWorld + 1, LevelSelectManager.GetWorldCount () - 1) > LevelSelectManager.GetCurrentWorld () )) {
				// A full swipe is half the screen; on a 1080 px camera a 270 px drag gives 0.5.
				ratio = (distanceDragged*2) / cam.pixelHeight; // screen pixel height is /2, so *2
			} else {
				ratio = 0;
			}

			// Keep on a straight line
			if (Mathf.Abs (ratio) > 1) {
				ratio = Mathf.Sign (ratio);
			} else if (ratio * previousRatio < 0) {
				ratio = 0;
			}

			previousRatio = ratio;

			if (ratio == 0 || ratio == -1 || ratio == 1) {
				// ratio 1 settles on the previous world, -1 on the next, and 0 stays put.
				Settle((int)(LevelSelectManager.GetCurrentWorld()-ratio));
			}
		}

		// Set the shadow, and get its corresponding ratio
		float newRatio = ratio;

		// At rest values the plain ratio is used. It sets quad1's depth: at 0 or ±1 it is tan20° ×
		// orthographicSize in front of quad2, and at 0.5 level with it.
		if (newRatio == 0 || newRatio == 1 || newRatio == -1) {
			LevelSelectManager.SetShadowPosition (ratio);
		} else {
			newRatio = LevelSelectManager.SetShadowPosition (ratio);
		}

		// Set position of quad1
		quad1.transform.position = new Vector3 (quad1.transform.position.x, quad1.transform.position.y, quad2.transform.position.z - 
			(1 - 2 * Mathf.Abs (newRatio)) * Mathf.Tan (Mathf.Deg2Rad * 20) * cam.orthographicSize);

		// Set position and rotation of canvas1
		if (canvas1) {
			// Offset by NUDGE_AMOUNT along -z so the canvas does not share depth with its quad.
			canvas1.transform.position = new Vector3 (quad1.transform.position.x, quad1.transform.position.y, quad1.transform.position.z - NUDGE_AMOUNT);
			canvas1.transform.rotation = quad1.transform.rotation;
			canvas1Align.DoUpdate ();
		}

		// Set position and rotation of canvas2
		if (canvas2 && (canvas2 != canvas1 || canvas1.transform.position.z > quad2.transform.position.z)) {
			canvas2.transform.position = new Vector3 (quad2.transform.position.x, quad2.transform.position.y, quad2.transform.position.z - NUDGE_AMOUNT);
			canvas2.transform.rotation = quad2.transform.rotation;
			canvas2Align.DoUpdate ();
		}
	}

	public static void SetCanvas1(GameObject go) {
		if (_instance.canvas1 != go) {
			// Remove old (which may or may not be visible to the camera), and update reference
			if (_instance.canvas1) { _instance.canvas1.transform.position = new Vector3(10,10,10); }

			_instance.canvas1 = go;
			_instance.canvas1Align = go.GetComponent<alignQuadToCamera> ();
		}
	}

	public static void SetCanvas2(GameObject go) {
		if (_instance.canvas2 != go) {
			// Remove old (which may or may not be visible to the camera), and update reference
			if (_instance.canvas2) { _instance.canvas2.transform.position = new Vector3(10,10,10); }

			_instance.canvas2 = go;
			_instance.canvas2Align = go.GetComponent<alignQuadToCamera> ();
		}
	}

	private void Settle(int w) {
		// Tracking continues if the mouse is still held, so a drag can carry on into the next
		// world.
		settling = mouseDown;

		speed = 0;
		distanceDragged = 0;
		ratio = 0;
		previousRatio = 0;

		LevelSelectManager.SetCurrentWorld ((byte)w);
		// quad1 goes back to its full offset in front of quad2, matching ratio 0.
		quad1.transform.position = new Vector3 (quad1.transform.position.x, quad1.transform.position.y, quad2.transform.position.z - 
			Mathf.Tan (Mathf.Deg2Rad * 20) * cam.orthographicSize);
	}

	/// <summary>
	/// Only fires if this object has a collider.
	/// </summary>
	private void OnMouseDown() {
		previousClickPos = -1;
		mouseDown = true;
		settling = true;
	}

	private void OnMouseUp() {
		mouseDown = false;
	}
}
