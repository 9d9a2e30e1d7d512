/*
 * Slides objectToMove along one axis between two limits. Awake turns minRelPos and maxRelPos into
 * bounds on myPos. Each drag frame clamps the pointer's axis value to those bounds, narrowed
 * further by active blockers. It then moves myPos there and passes the step as amount to each
 * Scalable from scaleOnDrag. On release it eases over snapBackTime to a rounded position, or to
 * zero when snapBackOnRelease is set, and rebuilds node edges at the end. Before the first drag it
 * can wobble.
 */
using UnityEngine;
using System.Collections.Generic;

public class RealFloatingDraggable : RealDraggable {
  public RealDraggable.Axis axis = Axis.Y;
  public float roundTo = 1f;
  public float minRelPos;
  public float maxRelPos;
  public bool snapBackOnRelease;
  public float snapBackTime = 0.5f;
  public float[] lockRelPoses;

  public GameObject[] blockers;
  public GameObject[] scaleOnDrag;
  public string sideHitSound;

  Vector3 movementBuffer;
  List<Scalable> scalables;
  float amount;
  float snapBackTimer = .1f;
  float snapBackTargetPosition;
  Vector3[] blockerPositions;
  float currentMinPos;
  float currentMaxPos;
  float wobbleSpeed = 5e-3f;

  // Use this for initialization
  void Awake() {
    base.Awake();
    // The plane always contains the slide axis: normal x for Y or Z sliding, normal y for X
    // sliding.
    floorPlane = new Plane(new Vector3(1, 0, 0), transform.position);
    if(axis == Axis.X)
      floorPlane = new Plane(new Vector3(0, 1, 0), transform.position);
    // Shifts the limits by the starting offset, so myPos 2 with minRelPos -1 gives a bound of 1.
    minRelPos += RealDraggable.GetAxisValue(axis, myPos);
    maxRelPos += RealDraggable.GetAxisValue(axis, myPos);
    blockerPositions = new Vector3[blockers.Length];
    for (byte i = 0; i < blockers.Length; i++) {
      // Blocker offsets are taken once here, relative to this transform, and are not refreshed
      // later.
      blockerPositions[i] = (blockers[i].transform.position - transform.position);
    }
  }

  void Start() {
    base.Start();
    scalables = new List<Scalable>(scaleOnDrag.Length);
    for(byte i = 0; i < scaleOnDrag.Length; i++) {
      scalables.Add(scaleOnDrag[i].GetComponent<Scalable>());
    }
  }

  // Update is called once per frame
  void Update() {
    base.Update();
    if (isDraggable && clickHolding && (canMoveWithPlayer || !nodes.Contains(Player.GetCurrentNode()))) {
      if (dragging) {
        // Puts clickPoint into myPos space minus the grab offset set by StartDrag, so the grabbed
        // spot stays under the pointer.
        clickPoint -= (transform.position + movementBuffer);

        float cur;

        currentMinPos = minRelPos;
        currentMaxPos = maxRelPos;
        float curPosAxis = RealDraggable.GetAxisValue(axis, myPos);
        // Each active blocker at or below the current position raises the minimum, and each one at
        // or above it lowers the maximum. Example: with 0..5, position 2 and a blocker at 3, the
        // range becomes 0..3.
        for (byte i = 0; i < blockerPositions.Length; i++) {
          if (blockers[i].activeInHierarchy) {
            cur = RealDraggable.GetAxisValue(axis, blockerPositions[i]);
            if (cur > currentMinPos && cur <= curPosAxis) currentMinPos = cur;
            if (cur < currentMaxPos && cur >= curPosAxis) currentMaxPos = cur;
          }
        }

        cur = Mathf.Min(Mathf.Max(RealDraggable.GetAxisValue(axis, clickPoint), currentMinPos), currentMaxPos);
        // Keeps the position 0.001 inside a bound, so the next frame's blocker test still places
        // that blocker on the same side.
        if(cur == currentMinPos) 
          cur += 0.001f;
        else if(cur == currentMaxPos) 
          cur -= 0.001f;
        // The step along the axis this frame, sent to each Scalable.
        amount = cur - RealDraggable.GetAxisValue(axis, myPos);
        Vector3 temp = RealDraggable.SetAxisValue(axis, myPos, cur) - myPos;

        myPos += temp;
        // The sound plays when the object moved but not to the pointer's value, meaning it was
        // clamped against a limit or blocker.
        if(sideHitSound != string.Empty && temp != Vector3.zero && cur != RealDraggable.GetAxisValue(axis, clickPoint))
          SoundManager.PlaySound(sideHitSound, -1f, 1f, 0f);

        for(byte i = 0; i < scalables.Count; ++i)
          scalables[i].Scale(amount, gameObject);
      } else if (Vector3.SqrMagnitude(Input.mousePosition - clickStartLocation) > SQR_CLICK_DISTANCE) {
        StartDrag();
      }
    } else if (wobble && !hasDragged && Time.timeSinceLevelLoad > TIME_BEFORE_WOBBLE) {
      float pos = 0f;
      switch (axis) {
        case Axis.X:
          pos = myPos.x;
        break;
        case Axis.Y:
          pos = myPos.y;
        break;
        case Axis.Z:
          pos = myPos.z;
        break;
      }

      // A spring about axis value 0, like the rotate wobble, nudging the speed by 2.5e-4 each
      // frame.
      if (pos > 0)
        wobbleSpeed -= 2.5e-4f;
      else
        wobbleSpeed += 2.5e-4f;

      switch (axis) {
        case Axis.X:
          myPos += Vector3.right * wobbleSpeed;
        break;
        case Axis.Y:
          myPos += Vector3.up * wobbleSpeed;
        break;
        case Axis.Z:
          myPos += Vector3.forward * wobbleSpeed;
        break;
      }
    } else if (snapBackTimer > 0) {
      snapBackTimer -= Time.deltaTime;
      if (snapBackTimer <= 0) {
        // On the last frame the position is set exactly, and the step still reaches the scalables
        // below.
        amount = snapBackTargetPosition - RealDraggable.GetAxisValue(axis, myPos);
        myPos = RealDraggable.SetAxisValue(axis, myPos, snapBackTargetPosition);
        for(byte i = 0; i < nodes.Count; i++)
					nodes[i].RecalculateEdges(true);
      } else {
        // Lerps from the target toward the current value by timer/snapBackTime, so each frame
        // closes part of the remaining gap. Example: with 0.5 and a timer of 0.25, the object
        // moves halfway.
        float temp = Mathf.Lerp(snapBackTargetPosition, RealDraggable.GetAxisValue(axis, myPos), snapBackTimer / snapBackTime);
        amount = temp - RealDraggable.GetAxisValue(axis, myPos);
        myPos = RealDraggable.SetAxisValue(axis, myPos, temp);
      }
      for(byte i = 0; i < scalables.Count; ++i)
        scalables[i].Scale(amount, gameObject);
    }
  }

  void OnMouseDown() {
    StartClick();
  }

  void OnMouseUp() {
    if (dragging) {
      EndDrag();
    } else {
      EndClick();
    }
  }

  void StartClick() {
    base.StartClick();

    snapBackTimer = 0;
  }

  void StartDrag() {
    base.StartDrag();

    Ray clickRay = Camera.main.ScreenPointToRay(Input.mousePosition);
    float dis;
    if (floorPlane.Raycast(clickRay, out dis)) {
      // The grab offset between the hit point and the current pivot.
      movementBuffer = clickRay.GetPoint(dis) - transform.position - myPos;
    }
  }

  void EndDrag() {
    base.EndDrag();

    // The timer restarts on every release, with either target.
    snapBackTimer = snapBackTime;

    if (snapBackOnRelease) {
      snapBackTargetPosition = 0;

    } else {
      // Rounds to the nearest roundTo: 2.3 with roundTo 1 gives 2.
      snapBackTargetPosition = Mathf.Round(RealDraggable.GetAxisValue(axis, myPos) / roundTo) * roundTo;
    }
  }
}
