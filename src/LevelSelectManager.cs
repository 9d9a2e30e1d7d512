/*
 * Drives the level select screen as a singleton reached through static methods, so Awake must run
 * before LevelSelectSwiper calls in. Start sizes a shadow triangle from the canvas dimensions,
 * labels each world canvas, places the lock overlay and sets button states from GlobalController's
 * unlock progress. Every frame the swiper calls SetShadowPosition to rotate the triangle and get
 * back a remapped ratio, and during drags it calls SetMovingToWorld and SetCurrentWorld, which
 * move cam2 and cam1 and hand it the matching canvases. Update fades the arrows toward targets set
 * by SetCurrentWorld.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectManager : MonoBehaviour {
	private static LevelSelectManager _instance;
	public Camera mainCam;
	public Camera cam1;
	public Camera cam2;
	public Canvas canvas;
	public GameObject shadowTriangle;
	public GameObject[] canvases;
	public CanvasGroup lockedWorldCanvasGroup;
	public CanvasGroup upArrow;
	public CanvasGroup downArrow;

	private byte currentWorld = 0;
	private byte movingToWorld = 0;
	private RectTransform triangleTransform;
	private SelectLevel[][] levelSelectButtons;
	private float targetAlpha;
	private float targetOrthographicSize;
	private float shadowPosOffset;
	private float shadowWidth;
	private float shadowHeight;
	private float maxAngle;
	private float transitionAngle;
	private float width;
	private float height;
	private float shadowAngle;
	private static float ARROW_ALPHA_TIME = 0.5f;
	private float upArrowTargetAlpha = 1.0f;
	private float downArrowTargetAlpha = 1.0f;
	private float arrowAlphaTimer = 0;

	// Use this for initialization
	void Awake () {
		_instance = this;	
	}

	void Start () {
		triangleTransform = shadowTriangle.GetComponent<RectTransform> ();
		SetShadowPosition (0);


		width = canvas.GetComponent<RectTransform>().rect.width;
		height = canvas.GetComponent<RectTransform>().rect.height;
		shadowPosOffset = width/2f;

		// shadowWidth is the hypotenuse of (shadowPosOffset + width) by half the height; for an
		// 800x600 canvas, with offset 400, it is sqrt(1200² + 300²) ≈ 1236.9.
		shadowWidth = Mathf.Sqrt ((shadowPosOffset+width) * (shadowPosOffset+width) + (height*height/4f) );
		// The height comes from half the angle between the slopes height/2 over offset and
		// height/2 over offset + width: atan(0.75) = 36.87°, atan(0.25) = 14.04°, half the gap is
		// 11.41°, so 2 × 1236.9 × tan 11.41° ≈ 499.
		shadowHeight = 2 * shadowWidth * Mathf.Tan((Mathf.Atan(height/(2.0f*(shadowPosOffset)))-Mathf.Atan(height/(2.0f*(shadowPosOffset+width))))/2.0f);

		// For that canvas maxAngle = ceil((3 × 36.87 − 14.04) / 2) = 49° and transitionAngle =
		// (36.87 + 14.04) / 2 ≈ 25.46°; SetShadowPosition sweeps between ±maxAngle and treats
		// angles within ±transitionAngle as mid-transition.
		maxAngle = Mathf.Ceil (Mathf.Rad2Deg * ( 3 * Mathf.Atan (height / (2.0f * (shadowPosOffset))) - Mathf.Atan (height / (2.0f * (shadowPosOffset + width)))) / 2.0f);
		transitionAngle = Mathf.Rad2Deg * (Mathf.Atan (height / (2.0f * (shadowPosOffset))) + Mathf.Atan (height / (2.0f * (shadowPosOffset + width)))) / 2.0f;

		shadowAngle = Mathf.Atan (shadowHeight / (2 * shadowWidth)) * 180 / Mathf.PI;	// This is *2 so that the corner of the triangle is right

		triangleTransform.sizeDelta = new Vector2 (shadowWidth, shadowHeight);
		triangleTransform.anchoredPosition = new Vector2 (-shadowPosOffset, 0);

		LevelSelectSwiper.SetCanvas1 (canvases [currentWorld]);
		LevelSelectSwiper.SetCanvas2 (canvases [movingToWorld]);

		for(byte i=0;i<canvases.Length;i++) {
			canvases [i].GetComponentInChildren<Text> (true).text = GlobalController.GetWorldName (i);	// include disabled widgets
		}

		SetCurrentWorld (GlobalController.currentWorld);

		// Lock the world that should be locked; with the last world unlocked there is none
		if (GlobalController.unlockedWorld+1 < canvases.Length) {
			lockedWorldCanvasGroup.transform.SetParent(canvases[GlobalController.unlockedWorld+1].transform);
			lockedWorldCanvasGroup.transform.localPosition = Vector3.zero;
			lockedWorldCanvasGroup.transform.localScale = new Vector3(1,1,1);
		}

		// Get rid of the down arrow if we're in the first world
		if (currentWorld <= 0) {
			downArrow.alpha = 0;
		}

		// Set greyed out and locked levels
		for(byte i = 0; i < this.canvases.Length; i++) {
			// Worlds before unlockedWorld show sub-child 2 on every first-half child (index 1 up
			// to below childCount/2), worlds after it show sub-child 0, and the world at
			// unlockedWorld is set child by child below.
			if (i < GlobalController.unlockedWorld) {
				// Unlocked worlds

				for (byte j = 0; j < this.canvases[i].transform.childCount; j++) {
					if (j > 0 && j < this.canvases[i].transform.childCount/2.0f) {
						this.canvases[i].transform.GetChild (j).GetChild (0).GetComponent<CanvasGroup> ().alpha = 0.0f;
						this.canvases[i].transform.GetChild (j).GetChild (1).GetComponent<CanvasGroup> ().alpha = 0.0f;
						this.canvases[i].transform.GetChild (j).GetChild (2).GetComponent<CanvasGroup> ().alpha = 1.0f;
					} else if (j > 0) {
						this.canvases[i].transform.GetChild (j).GetChild (0).gameObject.SetActive(false);
					}
				}
			} else if (i > GlobalController.unlockedWorld) {
				// Locked worlds

				for (byte j = 0; j < this.canvases[i].transform.childCount; j++) {
					if (j > 0 && j < this.canvases[i].transform.childCount/2.0f) {
						this.canvases[i].transform.GetChild (j).GetChild (0).GetComponent<CanvasGroup> ().alpha = 1.0f;
						this.canvases[i].transform.GetChild (j).GetChild (1).GetComponent<CanvasGroup> ().alpha = 0.0f;
						this.canvases[i].transform.GetChild (j).GetChild (2).GetComponent<CanvasGroup> ().alpha = 0.0f;
					} else if (j > 0) {
						this.canvases[i].transform.GetChild (j).GetChild (1).gameObject.SetActive(false);
					}
				}
			} else {
				// The current world

				for (byte j = 0; j < this.canvases[i].transform.childCount; j++) {
					if (j > 0 && j < this.canvases[i].transform.childCount/2.0f) {
						this.canvases[i].transform.GetChild (j).GetChild (0).GetComponent<CanvasGroup> ().alpha = 0.0f;
						this.canvases[i].transform.GetChild (j).GetChild (1).GetComponent<CanvasGroup> ().alpha = 0.0f;
						this.canvases[i].transform.GetChild (j).GetChild (2).GetComponent<CanvasGroup> ().alpha = 0.0f;

						// j − 1 is compared with unlockedLevelNumberWithinWorld: with value 2,
						// children 1 and 2 show sub-child 2, child 3 shows sub-child 1, and
						// children from 4 on show sub-child 0.
						if (j-1 > GlobalController.unlockedLevelNumberWithinWorld) {
							this.canvases[i].transform.GetChild (j).GetChild (0).GetComponent<CanvasGroup> ().alpha = 1.0f;
						} else if (j-1 < GlobalController.unlockedLevelNumberWithinWorld) {
							this.canvases[i].transform.GetChild (j).GetChild (2).GetComponent<CanvasGroup> ().alpha = 1.0f;
						} else {
							this.canvases[i].transform.GetChild (j).GetChild (1).GetComponent<CanvasGroup> ().alpha = 1.0f;
						}
					} else if (j > 0) {
						// Second-half children use j − childCount/2 − 1; with 11 children, child 6
						// gives −0.5 and child 7 gives 0.5, so with unlockedLevelNumberWithinWorld
						// 0 child 6 loses sub-child 0 and child 7 loses sub-child 1.
						if (j-(this.canvases[i].transform.childCount/2.0f)-1 < GlobalController.unlockedLevelNumberWithinWorld) {
							this.canvases[i].transform.GetChild (j).GetChild (0).gameObject.SetActive(false);
						} else {
							this.canvases[i].transform.GetChild (j).GetChild (1).gameObject.SetActive(false);
						}
					}
				}
			}
		}
	}

	void Update () {
		if (this.arrowAlphaTimer > 0) {
			this.arrowAlphaTimer -= Time.deltaTime;

			// The fraction shrinks with the timer, pulling each alpha toward its target; once the
			// timer drops to 0 or below, Lerp clamps the fraction to 0 and the alpha lands exactly
			// on the target.
			this.upArrow.alpha = Mathf.Lerp (this.upArrowTargetAlpha, this.upArrow.alpha, arrowAlphaTimer/LevelSelectManager.ARROW_ALPHA_TIME);
			this.downArrow.alpha = Mathf.Lerp (this.downArrowTargetAlpha, this.downArrow.alpha, arrowAlphaTimer/LevelSelectManager.ARROW_ALPHA_TIME);
		}
	}

	/// <summary>
	/// Maps a drag ratio in −1..1 to a triangle rotation and returns a remapped ratio; a negative
	/// ratio is shifted by +1 first, so −0.25 and 0.75 give the same angle, and the sign only
	/// decides whether the result gets flipped.
	/// </summary>
	public static float SetShadowPosition(float ratio) {
		float ratio2 = ratio;

		if (ratio2 < 0) {
			ratio2 = 1 + ratio2;
		}

		// With the 800x600 numbers, ratio 0.25 gives −24.5°, inside ±25.46°, so returnVal = (−24.5
		// + 25.46) / 50.92 ≈ 0.019, flipped to 0.981; then edgeHeight ≈ 279, returnVal ≈ (300 +
		// 279) / 600 ≈ 0.965, and about 0.035 is returned.
		float shadowAngle = Mathf.Lerp (-_instance.maxAngle, _instance.maxAngle, ratio2);
		float returnVal = Mathf.Round (ratio2);

		// Figure out whether it's a transition or if it flips to a different level select screen
		if (shadowAngle > -_instance.transitionAngle && shadowAngle < _instance.transitionAngle) {
			returnVal = (shadowAngle + _instance.transitionAngle) / (2*_instance.transitionAngle);
		}
		returnVal = 1-returnVal;

		// Actually set the angle on the tetragon
		_instance.triangleTransform.rotation = Quaternion.Euler (0, 0, shadowAngle);

		// Figure out return value
		if (returnVal == 0 || returnVal == 1) {
			if (ratio > 0) {
				return 1-returnVal;
			} else {
				return returnVal;
			}
		}

		float edgeHeight;

		if(1-2*Mathf.Abs(returnVal) > 0) {
			edgeHeight = (_instance.shadowPosOffset+_instance.width) * Mathf.Tan(Mathf.Deg2Rad*(shadowAngle-_instance.shadowAngle));
		} else {
			edgeHeight = -(_instance.shadowPosOffset+_instance.width) * Mathf.Tan(Mathf.Deg2Rad*(shadowAngle+_instance.shadowAngle));
		}

		if (1-2*Mathf.Abs(returnVal) > 0) {
			returnVal = ( _instance.height/2 - (edgeHeight)) / (_instance.height);
		} else {
			returnVal = ( _instance.height/2 + (edgeHeight)) / (_instance.height);
		}

		if (edgeHeight < 0) {
			returnVal = 0.5f;
		}

		if (ratio >= 0) {
			returnVal = 1-returnVal;
		}

		return returnVal;
	}

	public static byte GetCurrentWorld() {
		return _instance.currentWorld;
	}

	public static int GetWorldCount() {
		return _instance.canvases.Length;
	}

	/// <summary>
	/// Moves cam1 to x = 5w − 10, so world 0 sits at −10 and world 2 at 0, then restarts the arrow
	/// fade: the down arrow targets 0 at world 0, and the up arrow targets 0 past unlockedWorld.
	/// </summary>
	public static void SetCurrentWorld(byte w) {
		// Set current world
		_instance.currentWorld = w;
		_instance.cam1.transform.position = new Vector3 (5 * w - 10, 1, 0);
		LevelSelectSwiper.SetCanvas1(_instance.canvases[w]);

		// Figure out which arrows to make disappear
		_instance.upArrowTargetAlpha = 1;
		_instance.downArrowTargetAlpha = 1;

		if (w <= 0) {
			_instance.downArrowTargetAlpha = 0;
		} else if (w > GlobalController.unlockedWorld) {
			_instance.upArrowTargetAlpha = 0;
		}

		// Change alpha of arrows
		_instance.arrowAlphaTimer = LevelSelectManager.ARROW_ALPHA_TIME;
	}

	public static void SetMovingToWorld(byte w) {
		// The swiper passes (byte)(current - 1), which wraps to 255 at world 0, and current + 1 past
		// the last world; the bound check drops both.
		if (_instance.movingToWorld != w && w < _instance.canvases.Length) {
			// Set moving to world
			_instance.movingToWorld = w;
			_instance.cam2.transform.position = new Vector3 (5 * w - 10, 1, 0);
			LevelSelectSwiper.SetCanvas2(_instance.canvases[w]);
		}
	}

	public void LoadLevel(int levelNum) {
		GlobalController.LoadLevel(levelNum);
	}
}
