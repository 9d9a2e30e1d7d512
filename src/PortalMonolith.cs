/*
 * Shows one child at a time as the current state and steps to another whenever, seen from this
 * object in the XZ plane, the bearing of the tracked object passes the bearing of an active
 * blocker that is nearer than it. Update unwraps this frame's and last frame's bearings, sums the
 * signed crossings that DidWeCross reports, and hands a nonzero total to Toggle. Toggle moves
 * curChild by the looping behavior and splices the new state's single Node into the node chain.
 * With useShadow, a crossing counts only while IsInShadow finds every reaching light hidden by the
 * blockers.
 */
using UnityEngine;

public class PortalMonolith : MonoBehaviour {

	public enum loopingBehavior {
		Loops,
		Boomerangs,
		Stops,
	}
	public loopingBehavior behaviour;

	/// <summary>
	/// Start falls back to the player when none is assigned.
	/// </summary>
	public GameObject masterObject;

	public GameObject[] blockers;
	public GameObject[] lights;

	public bool useShadow;

	private byte curChild;
	private byte numChildren;

	private static float ANGLE_NUDGE = 0.001f;

	private float previousAngleToObject;
	private float[] previousAnglesToBlockers;
	private Vector3[] previousBlockerPositions;

	/// <summary>
	/// Nodes under each child, inactive ones included, indexed by child for Toggle.
	/// </summary>
	private Node[][] nodes;

	/// <summary>
	/// Flipped by each bounce in Toggle; while set, crossing amounts are negated.
	/// </summary>
	private bool invertDirection;

	/// <summary>
	/// Scratch bearings shifted into the tracked object's angular branch, leaving the stored
	/// previous bearings untouched.
	/// </summary>
	private float[] tempPrevAnglesToBlockers;
	private float[] tempAnglesToBlockers;

	public float radius = 1.0f / Mathf.Sqrt(2);
	public float height = 1.0f / Mathf.Sqrt(2);


	void Awake() {
		previousAnglesToBlockers = new float[blockers.Length];
		previousBlockerPositions = new Vector3[blockers.Length];
		
		tempPrevAnglesToBlockers = new float[blockers.Length];
		tempAnglesToBlockers = new float[blockers.Length];

		numChildren = (byte) transform.childCount;
		nodes = new Node[numChildren][];
		for (byte i = 0; i < numChildren; i++) {
			nodes[i] = transform.GetChild(i).GetComponentsInChildren<Node>(true);
		}
	}

	void Start() {
		if (!masterObject) {
			masterObject = Player.GetPlayer().gameObject;
		}
	}

	void Update() {

		// Only Update calls Toggle, so Stops freezes on the last child.
		if (curChild == numChildren - 1 && behaviour == loopingBehavior.Stops) {
			return;
		}

		Vector3 masterPos = masterObject.transform.position;
		float angleToObject = Mathf.Atan2(masterPos.z - transform.position.z, masterPos.x - transform.position.x);
		float distToObject = Vector2.Distance(new Vector2(masterPos.x, masterPos.z), new Vector2(transform.position.x, transform.position.z));

		// Normalize angles
		float adjustedAngleToObject = angleToObject;
		float adjustedPrevAngleToObject = previousAngleToObject;
		// A jump of more than π means the bearing wrapped past ±π, so 2π goes onto the smaller
		// value: previous 3.1 and current -3.1 become 3.1 and 3.18, a step of 0.08.
		if (Mathf.Abs(angleToObject - previousAngleToObject) > Mathf.PI) {
			if (angleToObject < previousAngleToObject) {
				adjustedAngleToObject += Mathf.PI * 2;
			}
			else {
				adjustedPrevAngleToObject += Mathf.PI * 2;
			}
		}
		previousAngleToObject = angleToObject;

		sbyte amount = 0;

		for (byte i = 0; i < blockers.Length; i++) {

			if (!blockers[i].activeInHierarchy) continue;

			// previousAnglesToBlockers is reset to the raw current bearing for next frame, while
			// the temp pair holds the unwrapped previous and current ones.
			tempPrevAnglesToBlockers[i] = previousAnglesToBlockers[i];
			tempAnglesToBlockers[i] = Mathf.Atan2(blockers[i].transform.position.z - transform.position.z, blockers[i].transform.position.x - transform.position.x);

			// Normalize angles
			if (Mathf.Abs(tempAnglesToBlockers[i] - previousAnglesToBlockers[i]) > Mathf.PI) {
				if (tempAnglesToBlockers[i] < previousAnglesToBlockers[i]) {
					tempPrevAnglesToBlockers[i] = previousAnglesToBlockers[i];
					previousAnglesToBlockers[i] = tempAnglesToBlockers[i];
					tempAnglesToBlockers[i] += Mathf.PI * 2;
				}
				else {
					tempPrevAnglesToBlockers[i] = previousAnglesToBlockers[i] + Mathf.PI * 2;
					previousAnglesToBlockers[i] = tempAnglesToBlockers[i];
				}
			}
			else {
				previousAnglesToBlockers[i] = tempAnglesToBlockers[i];
			}

			// Shifts both blocker bearings by 2π when they are more than π from the tracked
			// object's, so DidWeCross compares differences the short way round.
			if (Mathf.Abs(adjustedAngleToObject - tempAnglesToBlockers[i]) > Mathf.PI) {
				if (tempAnglesToBlockers[i] < adjustedAngleToObject) {
					tempAnglesToBlockers[i] += Mathf.PI * 2;
					tempPrevAnglesToBlockers[i] += Mathf.PI * 2;
				}
				else {
					tempAnglesToBlockers[i] -= Mathf.PI * 2;
					tempPrevAnglesToBlockers[i] -= Mathf.PI * 2;
				}
			}

			// Equal bearings make the sign product in DidWeCross zero and hide a crossing, so the
			// blocker is nudged, and its stored bearing with it.
			if (adjustedAngleToObject == tempAnglesToBlockers[i]) {
				tempAnglesToBlockers[i] += ANGLE_NUDGE;
				previousAnglesToBlockers[i] += ANGLE_NUDGE;
			}

			float currentDistToObj;
			if (blockers[i].transform.position == previousBlockerPositions[i]) {
				currentDistToObj = Vector2.Distance(new Vector2(blockers[i].transform.position.x, blockers[i].transform.position.z), new Vector2(transform.position.x, transform.position.z));
			}
			else {

				// For a moving blocker, the distance is measured to where the line through its
				// previous and current positions meets the ray toward the tracked object. In the
				// triangle of this object, the blocker and that point, absDiffAngle is the angle
				// here and angleDiffMyEdgesAtPoints the angle at the blocker, both in degrees, and
				// the law of sines gives the side opposite the blocker.
				float absDiffAngle = Mathf.Abs(tempAnglesToBlockers[i] - adjustedAngleToObject) * 180 / Mathf.PI;
				Vector2 vecPivotToSelfCurPos = new Vector2(transform.position.x, transform.position.z) - new Vector2(blockers[i].transform.position.x, blockers[i].transform.position.z);
				Vector2 vecPivotToSelfPrevPos = new Vector2(previousBlockerPositions[i].x, previousBlockerPositions[i].z) - new Vector2(blockers[i].transform.position.x, blockers[i].transform.position.z);
				float angleDiffMyEdgesAtPoints = Vector2.Angle(vecPivotToSelfCurPos, vecPivotToSelfPrevPos);
				float angleTrianglesRemaining = 180 - angleDiffMyEdgesAtPoints - absDiffAngle;
				float originalTriangleSideLength = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(blockers[i].transform.position.x, blockers[i].transform.position.z));
				currentDistToObj = originalTriangleSideLength * Mathf.Sin(angleDiffMyEdgesAtPoints * Mathf.PI / 180) / Mathf.Sin(angleTrianglesRemaining * Mathf.PI / 180);
			}

			sbyte toggleAmount = DidWeCross(adjustedPrevAngleToObject, adjustedAngleToObject, tempPrevAnglesToBlockers[i], tempAnglesToBlockers[i], distToObject, currentDistToObj);
			amount += toggleAmount;

			previousBlockerPositions[i] = blockers[i].transform.position;
		}

		// Opposite crossings in one frame cancel; a net total toggles unless monoliths are
		// disabled globally.
		if (amount != 0 && !GameController.GetMonolithsDisabled()) {
			if (!useShadow || AmIInShadow(this.gameObject, lights, blockers, true, true, radius, height)) {
				Toggle(amount);
			}
		}
	}

	/// <summary>
	/// Signals a crossing when the tracked object is farther than the blocker and the sign of
	/// object bearing minus blocker bearing flipped since last frame. It returns +1 if the blocker
	/// now has the larger bearing, else -1. An object moving from 0.5 to 0.7 past a blocker at 0.6
	/// gives (0.1)(-0.1) &lt; 0 and returns -1.
	/// </summary>
	private sbyte DidWeCross(float prevAngleToObject, float angleToObject, float prevAngleToBlocker, float angleToBlocker, float distObject, float distBlocker) {

		if (distObject > distBlocker) {
			if ((angleToObject - angleToBlocker) * (prevAngleToObject - prevAngleToBlocker) < 0) {
				return (sbyte) Mathf.Sign(angleToBlocker - angleToObject);
			}
		}
		return 0;
	}

	private void Toggle(sbyte amount) {
		
		Node leftOver = null;
		Node curOver = null;
		if (nodes.Length <= curChild) {
			Debug.LogError("THIS SHOULD NEVER HAPPEN");
			Debug.Log("Array Length " + nodes.Length + ", " + curChild);
		}

		// Remembers the neighbors of a single-Node state so the entering state's Node can take its
		// place.
		if (nodes[curChild].Length == 1) {
			leftOver = nodes[curChild][0].GetPreviousNode();
			curOver = nodes[curChild][0].GetNextNode();
		}

		if (invertDirection) {
			amount = (sbyte)(-amount);
		}

		transform.GetChild(curChild).gameObject.SetActive(false);

		// Stepping back past state 0: Boomerangs and Stops bounce and reverse direction, while
		// Loops wraps, so with 4 children and amount -1 it goes to state 3.
		if (curChild + amount < 0) {
			if (behaviour == loopingBehavior.Boomerangs || behaviour == loopingBehavior.Stops) {
				invertDirection = !invertDirection;
				curChild = (byte) (-(curChild + amount));
			}
			else {
				curChild = (byte) (numChildren + curChild + amount);
			}
		}
		else if (curChild + amount > numChildren - 1) {
			// Past the last state Boomerangs bounce back, Stops stays on it and Loops wraps, so an
			// amount of 2 from state 2 of 4 goes to state 0.
			if (behaviour == loopingBehavior.Boomerangs) {
				invertDirection = !invertDirection;
				// Reflects off the last index: 4 children, state 3 and amount 1 give 6 - 3 - 1 =
				// 2.
				curChild = (byte) (2 * (numChildren - 1) - curChild - amount);
			}
			else {
				curChild = (byte) (behaviour == loopingBehavior.Stops ? numChildren - 1 : curChild + amount - numChildren);
			}
		}
		else {
			curChild = (byte) (curChild + amount);
		}

		transform.GetChild(curChild).gameObject.SetActive(true);

		// The entering Node takes the old Node's next, which is null unless the leaving state also
		// had one Node, and the old previous Node, if any, is pointed at it.
		if (nodes[curChild].Length == 1) {
			nodes[curChild][0].SetNextNode(curOver);
			if (leftOver) {
				leftOver.SetNextNode(nodes[curChild][0]);
			}
		}
	}

	/// <summary>
	/// Writes the [low, high] range in degrees of the four corners' bearings from lightPos,
	/// measured from +z and negative toward +x. A span over 180 means they straddle ±180, so
	/// negatives gain 360 and the range wraps with low &gt; high: corners at 170 and -170 give
	/// [170, -170].
	/// </summary>
	private static void GetObjAngles(Vector2 lightPos, Vector2 cornerA, Vector2 cornerB, Vector2 cornerC, Vector2 cornerD, float[] inOut) {
		float angleA = Vector2.Angle(cornerA - lightPos, Vector2.up);
		if (cornerA.x > lightPos.x) {
			angleA = -angleA;
		}
		float angleB = Vector2.Angle(cornerB - lightPos, Vector2.up);
		if (cornerB.x > lightPos.x) {
			angleB = -angleB;
		}
		float angleC = Vector2.Angle(cornerC - lightPos, Vector2.up);
		if (cornerC.x > lightPos.x) {
			angleC = -angleC;
		}
		float angleD = Vector2.Angle(cornerD - lightPos, Vector2.up);
		if (cornerD.x > lightPos.x) {
			angleD = -angleD;
		}

		inOut[0] = Mathf.Min(angleA, Mathf.Min(angleB, Mathf.Min(angleC, angleD)));
		inOut[1] = Mathf.Max(angleA, Mathf.Max(angleB, Mathf.Max(angleC, angleD)));

		// Is angle > 180?
		if (inOut[1] - inOut[0] > 180) {
			if (angleA < 0) {
				angleA += 360;
			}
			if (angleB < 0) {
				angleB += 360;
			}
			if (angleC < 0) {
				angleC += 360;
			}
			if (angleD < 0) {
				angleD += 360;
			}
			inOut[0] = Mathf.Min(angleA, Mathf.Min(angleB, Mathf.Min(angleC, angleD)));
			inOut[1] = Mathf.Max(angleA, Mathf.Max(angleB, Mathf.Max(angleC, angleD))) - 360;
		}
	}

	/// <summary>
	/// Tests strict containment, where a range with [0] &gt; [1] wraps through ±180. A wrapped
	/// cover is tried against both unrolled forms of a plain range, and a plain cover never holds a
	/// wrapped one. Otherwise direct comparison works, so [170, -170] covers [175, -175].
	/// </summary>
	private static bool RangeCovers(float[] coveringRange, float[] coveredRange) {

		if (coveringRange[0] > coveringRange[1] && coveredRange[0] < coveredRange[1]) {
			return (coveringRange[0] - 360 < coveredRange[0] && coveringRange[1] > coveredRange[1]) || (coveringRange[0] < coveredRange[0] && coveringRange[1] + 360 > coveredRange[1]);
		}

		if (coveringRange[0] < coveringRange[1] && coveredRange[0] > coveredRange[1]) {
			return false;
		}

		return coveringRange[0] < coveredRange[0] && coveringRange[1] > coveredRange[1];
	}

	/// <summary>
	/// Rebuilds inOut from the flagged ranges, merging each into every stored range it overlaps or
	/// else appending it; arrays are stored by reference and shifted in place, so the inputs change
	/// too. Before comparing, a wrapped range has 360 added to its end, and whichever range starts
	/// or ends more than 180 below the other moves up by 360.
	/// </summary>
	private static void CombineRanges(float[][] ranges, System.Collections.Generic.List<float[]> inOut, bool[] useRange) {
		inOut.Clear();
		for (int e = 0; e < ranges.Length; e++) {
			if (!useRange[e]) {
				continue;
			}
			bool inside = false;
			for (int i = 0; i < inOut.Count; i++) {

				// Normalize angles
				if (ranges[e][0] > ranges[e][1]) {
					ranges[e][1] += 360;
				}
				if (inOut[i][0] > inOut[i][1]) {
					inOut[i][1] += 360;
				}
				if (ranges[e][0] - 180 > inOut[i][0] || ranges[e][1] - 180 > inOut[i][1]) {
					inOut[i][0] += 360;
					inOut[i][1] += 360;
				}
				else if (inOut[i][0] - 180 > ranges[e][0] || inOut[i][1] - 180 > ranges[e][1]) {
					ranges[e][0] += 360;
					ranges[e][1] += 360;
				}

				// Merge
				if (ranges[e][0] < inOut[i][1] && inOut[i][0] < ranges[e][1]) {
					inOut[i][0] = Mathf.Min(inOut[i][0], ranges[e][0]);
					inOut[i][1] = Mathf.Max(inOut[i][1], ranges[e][1]);

					inside = true;
				}

				// A stored range shifted by 360 goes back, merged or not.
				if (inOut[i][0] > 180) {
					inOut[i][0] -= 360;
				}
				if (inOut[i][1] > 180) {
					inOut[i][1] -= 360;
				}
			}
			if (!inside) {
				
				if (ranges[e][0] > 180) {
					ranges[e][0] -= 360;
				}
				if (ranges[e][1] > 180) {
					ranges[e][1] -= 360;
				}

				inOut.Add(ranges[e]);
			}
		}
	}

	/// <summary>
	/// The blocker hides the object vertically only if, seen from the light, its top is above the
	/// object's top and its bottom below the object's bottom.
	/// </summary>
	private static bool BlocksHeight(float lightHeight, float blockerDistance, float blockerTop, float blockerBottom, float objDistance, float objTop, float objBottom) {
		float blockerAngleTop = Mathf.Atan2(blockerTop - lightHeight, blockerDistance);
		float blockerAngleBottom = Mathf.Atan2(blockerBottom - lightHeight, blockerDistance);
		float objAngleTop = Mathf.Atan2(objTop - lightHeight, objDistance);
		float objAngleBottom = Mathf.Atan2(objBottom - lightHeight, objDistance);
		
		return blockerAngleTop > objAngleTop && blockerAngleBottom < objAngleBottom;
	}

	/// <summary>
	/// Returns false once any active light within its range plus radius sees part of the target,
	/// and true otherwise, including when there are no lights. The target is a circle of width
	/// radius in XZ, spanning height above and below position when doHeight is set; each blocker is
	/// its Renderer's world bounds.
	/// </summary>
	public static bool IsInShadow(Vector3 position, Light[] lights, GameObject[] blockers, bool doHeight = true, float radius = 0.7f, float height = 0.7f) {
		
		// Get Bounds
		Bounds[] blocks = new Bounds[blockers.Length];
		float[][] totalAngleRanges = new float[blockers.Length][];
		bool[] useAngleRange = new bool[blockers.Length];
		for (byte i = 0; i < blockers.Length; i++) {
			blocks[i] = blockers[i].GetComponent<Renderer>().bounds;
			totalAngleRanges[i] = new float[2];
		}

		// For each light
		float[] angleRange = new float[2];
		System.Collections.Generic.List<float[]> overAllRanges = new System.Collections.Generic.List<float[]>();
		for (byte i = 0; i < lights.Length; i++) {

			float d = Vector3.Distance(lights[i].transform.position, position);

			if (!lights[i].isActiveAndEnabled || d > lights[i].range + radius) {
				continue;
			}

			// Get angle range of target
			float angleSize = Mathf.Atan2(radius, Vector2.Distance(new Vector2(lights[i].transform.position.x, lights[i].transform.position.z), new Vector2(position.x, position.z))) * 180 / Mathf.PI;
			float angle = Vector2.Angle(new Vector2(position.x - lights[i].transform.position.x, position.z - lights[i].transform.position.z), Vector2.up);
			if (position.x > lights[i].transform.position.x) {
				angle = -angle;
			}
			angleRange[0] = angle - angleSize;
			if (angleRange[0] <= -180) {
				angleRange[0] += 360;
			}
			angleRange[1] = angle + angleSize;
			if (angleRange[1] > 180) {
				angleRange[1] -= 360;
			}

			// Test light against blockers' bounds
			bool completelyOccluded = false;
			for (byte e = 0; e < blockers.Length; e++) {
				GetObjAngles(new Vector2(lights[i].transform.position.x, lights[i].transform.position.z), new Vector2(blocks[e].center.x + blocks[e].size.x / 2.0f, blocks[e].center.z + blocks[e].size.z / 2.0f), new Vector2(blocks[e].center.x - blocks[e].size.x / 2.0f, blocks[e].center.z + blocks[e].size.z / 2.0f), new Vector2(blocks[e].center.x + blocks[e].size.x / 2.0f, blocks[e].center.z - blocks[e].size.z / 2.0f), new Vector2(blocks[e].center.x - blocks[e].size.x / 2.0f, blocks[e].center.z - blocks[e].size.z / 2.0f), totalAngleRanges[e]);

				// With doHeight, only blockers spanning the target vertically take part.
				useAngleRange[e] = !doHeight;

				if (doHeight) {
					useAngleRange[e] = BlocksHeight(lights[i].transform.position.y, Vector3.Distance(lights[i].transform.position, blockers[e].transform.position), blocks[e].center.y + blocks[e].size.y / 2.0f, blocks[e].center.y - blocks[e].size.y / 2.0f, d, position.y + height, position.y - height);
				}

				// One covering blocker suffices; otherwise the merged ranges of the usable
				// blockers are tried.
				if (RangeCovers(totalAngleRanges[e], angleRange) && useAngleRange[e]) {
					completelyOccluded = true;
					break;
				}
			}

			if (!completelyOccluded) {
				CombineRanges(totalAngleRanges, overAllRanges, useAngleRange);

				for (byte e = 0; e < overAllRanges.Count; e++) {
					if (RangeCovers(overAllRanges[e], angleRange)) {
						completelyOccluded = true;
						break;
					}
				}
			}

			if (completelyOccluded) {
				continue;
			}

			return false;
		}

		return true;
	}

	public static bool AmIInShadow(GameObject obj, GameObject[] lights, GameObject[] blockers, bool doXZ = true, bool doY = true, float radius = 0.70710677f, float height = 0.70710677f) {

		Light[] lightCasts = new Light[lights.Length];
		for (byte i = 0; i < lights.Length; i++) {
			lightCasts[i] = lights[i].GetComponent<Light>();
		}

		return IsInShadow(obj.transform.position, lightCasts, blockers, doY, radius, height);
	}
}
