/*
 * Turns objectToMove about one world axis by dragging. Each drag frame takes the angle from the
 * pivot (transform.position + myPos) to clickPoint within the plane normal to that axis. The
 * wrapped change from the last frame is applied as a rotation when that direction is enabled.
 * Before any drag, with wobble on, the object rocks about its zero angle. After a drag it eases
 * toward the nearest multiple of angleToLock, then shakes once, snaps exactly and rebuilds node
 * edges. StartDrag seeds lastRotation from the raycast point so that the first drag frame does not
 * jump.
 */
using UnityEngine;

public class RealDraggableRotate : RealDraggable {
  public RealDraggable.Axis axis = Axis.Y;
  public byte angleToLock = 90;
  public bool rotateClockwise = true;
  public bool rotateCounterClockwise = true;
  public bool orientationBackwards;

  float lastRotation;
  float rotateBackSpeed = 1f;
  float wobbleRotSpeed = 0.25f;

  // Use this for initialization
  void Awake() {
    base.Awake();
    // The drag plane is normal to the rotation axis and passes through the pivot; StartDrag
    // raycasts onto it.
    floorPlane = new Plane(GetRotationAxis(axis), transform.position + myPos);
  }

  void Start() {
    base.Start();

  }
	
  // Update is called once per frame
  void Update() {
    base.Update();
    // Input is acted on only while the pointer is held on a draggable object and, unless
    // canMoveWithPlayer is set, while the player's current node is not one of this object's nodes.
    if (isDraggable && clickHolding && (canMoveWithPlayer || !nodes.Contains(Player.GetCurrentNode()))) {


      if (dragging) {
    float rotation = 0f;
        switch(axis) {
          case Axis.X:
            rotation = Mathf.Atan2(myPos.y + transform.position.y - clickPoint.y, myPos.z + transform.position.z - clickPoint.z);
          break;
          case Axis.Y:
            rotation = Mathf.Atan2(myPos.z + transform.position.z - clickPoint.z, myPos.x + transform.position.x - clickPoint.x);
          break;
          case Axis.Z:
            // Negated: Atan2(y, x) grows with a positive turn about forward, the other axes'
            // angles with a negative one.
            rotation = -Mathf.Atan2(myPos.y + transform.position.y - clickPoint.y, myPos.x + transform.position.x - clickPoint.x);
          break;
        }

        // The difference is wrapped into about (-π, π], so crossing the Atan2 seam is a small
        // step. Example: last 3.1 and now -3.1 gives a raw 6.2, minus 2π gives about -0.083 rad.
        float deltaRotation = lastRotation - rotation;
        if(deltaRotation > Mathf.PI)
          deltaRotation -= 2 * Mathf.PI;
        else if(deltaRotation < -Mathf.PI)
          deltaRotation += 2 * Mathf.PI;

        // A positive delta counts as clockwise. A zero delta turns nothing.
        if((deltaRotation > 0 && rotateClockwise) || (deltaRotation < 0 && rotateCounterClockwise))
          objectToMove.transform.Rotate(GetRotationAxis(axis), deltaRotation * 180f / Mathf.PI);

        // Stored even when the turn was refused, so blocked motion is dropped rather than saved up
        // for later.
        lastRotation = rotation;
      } else if (Vector3.SqrMagnitude(Input.mousePosition - clickStartLocation) > SQR_CLICK_DISTANCE) {
        StartDrag();
      }
    } else if (wobble && !hasDragged && Time.timeSinceLevelLoad > TIME_BEFORE_WOBBLE) {
      float axisVal = 0f;
      switch(axis) {
        case Axis.X:
          axisVal = objectToMove.transform.eulerAngles.x;
        break;
        case Axis.Y:
          axisVal = objectToMove.transform.eulerAngles.y;
        break;
        case Axis.Z:
          axisVal = objectToMove.transform.eulerAngles.z;
        break;
      }

      // Maps the 0..360 Euler value to signed degrees, so 350 becomes -10.
      if(axisVal > 180)
        axisVal -= 360f;
      else if(axisVal < -180)
        axisVal += 360f;
        
      // Acts as a spring: speed falls while the angle is positive and rises while it is negative,
      // so the object swings about zero. Nothing here damps the swing.
      if(axisVal > 0) 
        wobbleRotSpeed -= 0.025f;
      else
        wobbleRotSpeed += 0.025f;

      objectToMove.transform.Rotate(GetRotationAxis(axis), wobbleRotSpeed);
    } else if(hasDragged) {
      float axisVal;
      bool isPositive = true;
      switch(axis) {
        case Axis.X:
          // Vector3.Angle is unsigned (0..180), so the angle from the nearest lock line comes out
          // the same on either side. isPositive then supplies the side from the Euler value.
          axisVal = Vector3.Angle(objectToMove.transform.up, Vector3.up) % angleToLock;
          isPositive = objectToMove.transform.eulerAngles.x <= 180;
        break;
        case Axis.Y:
          axisVal = Vector3.Angle(objectToMove.transform.forward, Vector3.forward) % angleToLock;
          isPositive = objectToMove.transform.eulerAngles.y <= 180;
        break;
        case Axis.Z:
          axisVal = Vector3.Angle(objectToMove.transform.up, Vector3.up) % angleToLock;
          isPositive = objectToMove.transform.eulerAngles.z <= 180;
        break;
        default:
          axisVal = 0;
        break;
      }

      // Eases only while farther than rotateBackSpeed degrees from both lock lines. With
      // angleToLock 90 and speed 1, that is for 1 < axisVal < 89.
      if(axisVal > rotateBackSpeed && axisVal < angleToLock - rotateBackSpeed) {
        // Past half of the lock angle the object turns on to the next multiple, under half it
        // turns back. orientationBackwards swaps the two. angleToLock/2 is integer division, so 45
        // gives 22.
        if((axisVal > angleToLock/2 && !orientationBackwards) || (axisVal < angleToLock/2 && orientationBackwards))
          objectToMove.transform.Rotate(GetRotationAxis(axis), (isPositive ? 1 : -1) * rotateBackSpeed);
        else
          objectToMove.transform.Rotate(GetRotationAxis(axis), (isPositive ? -1 : 1) * rotateBackSpeed);

        // Each easing frame turns 0.1° more than the last, so the return speeds up. LockToGrid
        // resets the speed to 1.
        rotateBackSpeed += 0.1f;
      }
      else if(!locked) {
        StartShake(shakeTimer, shakeRadius);
        LockToGrid();
      }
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

  void LockToGrid() {
    locked = true;
    rotateBackSpeed = 1f;

    // Rounds every Euler component to its nearest multiple of angleToLock; 88 with 90 gives
    // round(0.98) = 1, so 90.
    objectToMove.transform.eulerAngles = new Vector3(Mathf.Round(objectToMove.transform.eulerAngles.x/angleToLock)*angleToLock,
                                                     Mathf.Round(objectToMove.transform.eulerAngles.y/angleToLock)*angleToLock,
                                                     Mathf.Round(objectToMove.transform.eulerAngles.z/angleToLock)*angleToLock);

    for(byte i = 0; i < nodes.Count; i++)
      nodes[i].RecalculateEdges(true);
  }

  void StartDrag() {
    base.StartDrag();

    Ray clickRay = Camera.main.ScreenPointToRay(Input.mousePosition);
    float dis;
    // If the ray is parallel to the plane, lastRotation keeps its old value. The formulas match
    // the per-axis ones in Update so that deltas start near zero.
    if(floorPlane.Raycast(clickRay, out dis)) {
      Vector3 clickPlanePoint = clickRay.GetPoint(dis);
      switch(axis) {
        case Axis.X:
          lastRotation = Mathf.Atan2(myPos.y + transform.position.y - clickPlanePoint.y, myPos.z + transform.position.z - clickPlanePoint.z);
        break;
        case Axis.Y:
          lastRotation = Mathf.Atan2(myPos.z + transform.position.z - clickPlanePoint.z, myPos.x + transform.position.x - clickPlanePoint.x);
        break;
        case Axis.Z:
          lastRotation = -Mathf.Atan2(myPos.y + transform.position.y - clickPlanePoint.y, myPos.x + transform.position.x - clickPlanePoint.x);
        break;
      }
    }
  }
  /// <summary>
  /// Maps an Axis to its world unit vector. Any other value gives the zero vector.
  /// </summary>
  public static Vector3 GetRotationAxis(RealDraggable.Axis a) {
    switch(a) {
      case RealDraggable.Axis.X:
        return Vector3.right;
      case RealDraggable.Axis.Y:
        return Vector3.up;
      case RealDraggable.Axis.Z:
        return Vector3.forward;
      default:
        return Vector3.zero;
    }
  }
}
