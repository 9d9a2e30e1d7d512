/*
 * Moves objectToMove over a grid of Nodes on a horizontal plane. It holds one node (myNode),
 * marking it occupied and triggering it. While dragged, it checks the neighbours one unit away
 * along x and z. It hops to a free, allowed neighbour once the pointer passes halfway, and
 * otherwise slides part way toward it. If the way is blocked by a node another object holds, it
 * leans toward that node, and warns the player when the player holds it. When released it eases
 * back onto its node and unwinds any lean. NodeRemoved and NodeAdded hide, show or free it as
 * nodes come and go.
 */
using UnityEngine;
using System.Collections.Generic;

public class RealNormalDraggable : RealDraggable, NodeOccupier {
  public bool leanOnOccupiedNodes = true;
  public bool disappearOnNodeRemove = true;
  public float snapBackTime = 0.2f;
  public List<Node> allowedNodes;

  Vector3 movementBuffer;
  Node myNode, prevNode, tempNode;
  bool shouldBeLeaning = false;
  float snapBackTimer = 0f;
  Vector3 relativeTargetPosition;
  bool playerInDanger;

  static float ANGLE_LEAN_PER_SPACE = 5f;
  static byte MAX_LEAN_ANGLE = 12;
  static float ANGLES_PER_SECOND = 90f;

  // Use this for initialization
  void Awake() {
    base.Awake();
    floorPlane = new Plane(Vector3.up, transform.position + myPos);
  }

  void Start() {
    base.Start();

    // Finds the node under the object. If there is none, Update keeps retrying each frame.
    myNode = Node.GetNodeAt(objectToMove.transform.position, 0);
    if (myNode) {
      myNode.RecalculateEdges(false);
      myNode.SetOccupiedBy(gameObject);
      ((Triggerable)myNode).Trigger(gameObject);
    }
  }

  // Update is called once per frame
  void Update() {
    base.Update();

    if(!myNode) {
      myNode = Node.GetNodeAt(objectToMove.transform.position, 0);
      if (myNode) {
        myNode.RecalculateEdges(false);
        myNode.SetOccupiedBy(gameObject);
        ((Triggerable)myNode).Trigger(gameObject);
      }
    }

    if (isDraggable && clickHolding && (canMoveWithPlayer || !nodes.Contains(Player.GetCurrentNode()))) {
      if (dragging) {
        // Drag movement needs a current node that is free or already ours and allowed; with no
        // node, nothing moves.
        if(NodeIsAllowed(myNode)) {
          // clickPoint becomes the pointer's offset from the node, with the grab offset removed.
          clickPoint -= (movementBuffer + myNode.GetPosition());

          prevNode = myNode;
          bool shouldJumpHoriz = false, shouldJumpVert = false;
          Node occupiedNodeToLeanOn = null;

          // The axis with the larger pointer offset is checked first. A free neighbour on the
          // second axis clears any lean chosen on the first.
          if(Mathf.Abs(clickPoint.x) > Mathf.Abs(clickPoint.z)) {
            // Uses the neighbour one unit away on the side the pointer lies.
            tempNode = Node.GetNodeAt(myNode.GetPosition() + Vector3.right * Mathf.Sign(clickPoint.x), 0);
            if(NodeIsAllowed(tempNode)) {
              shouldJumpHoriz = true;
              // Hops past half a unit and shifts clickPoint to stay relative to the new node: 0.7
              // becomes -0.3.
              if(Mathf.Abs(clickPoint.x) > 0.5f) {
                myNode = tempNode;
                clickPoint.x -= Mathf.Sign(clickPoint.x);
              }
            } else if(tempNode && tempNode.GetOccupiedBy() && tempNode.GetOccupiedBy() != gameObject) {
              occupiedNodeToLeanOn = tempNode;
            }

            // Uses myNode after any hop above, so a diagonal drag can hop on both axes in one
            // frame.
            tempNode = Node.GetNodeAt(myNode.GetPosition() + Vector3.forward * Mathf.Sign(clickPoint.z), 0);
            if(NodeIsAllowed(tempNode)) {
              occupiedNodeToLeanOn = null;
              shouldJumpVert = true;
              if(Mathf.Abs(clickPoint.z) > 0.5f) {
                myNode = tempNode;
                clickPoint.z -= Mathf.Sign(clickPoint.z);
              }
            } else if(!occupiedNodeToLeanOn && tempNode && tempNode.GetOccupiedBy() && tempNode.GetOccupiedBy() != gameObject) {
              occupiedNodeToLeanOn = tempNode;
            }
          } else {
            tempNode = Node.GetNodeAt(myNode.GetPosition() + Vector3.forward * Mathf.Sign(clickPoint.z), 0);
            if(NodeIsAllowed(tempNode)) {
              shouldJumpVert = true;
              if(Mathf.Abs(clickPoint.z) > 0.5f) {
                myNode = tempNode;
                clickPoint.z -= Mathf.Sign(clickPoint.z);
              }
            } else if(tempNode && tempNode.GetOccupiedBy() && tempNode.GetOccupiedBy() != gameObject) {
              occupiedNodeToLeanOn = tempNode;
            }

            tempNode = Node.GetNodeAt(myNode.GetPosition() + Vector3.right * Mathf.Sign(clickPoint.x), 0);
            if(NodeIsAllowed(tempNode)) {
              occupiedNodeToLeanOn = null;
              shouldJumpHoriz = true;
              if(Mathf.Abs(clickPoint.x) > 0.5f) {
                myNode = tempNode;
                clickPoint.x -= Mathf.Sign(clickPoint.x);
              }
            } else if(!occupiedNodeToLeanOn && tempNode && tempNode.GetOccupiedBy() && tempNode.GetOccupiedBy() != gameObject) {
              occupiedNodeToLeanOn = tempNode;
            }
          }

          // Starts from the node's position. If both neighbours are free, only the larger offset
          // is added, so the object slides along one axis at a time.
          myPos = myNode.GetPosition() - transform.position;
          if(shouldJumpHoriz && shouldJumpVert) {
            if(Mathf.Abs(clickPoint.x) > Mathf.Abs(clickPoint.z))
              myPos.x += clickPoint.x;
            else
              myPos.z += clickPoint.z;
          } else if(shouldJumpHoriz) {
            myPos.x += clickPoint.x;
          } else if(shouldJumpVert) {
            myPos.z += clickPoint.z;
          }

          // The old node is freed and untriggered before the new one is occupied and triggered.
          if(myNode != prevNode) {
            prevNode.RecalculateEdges(true);
            prevNode.SetOccupiedBy(null);
            ((Triggerable)prevNode).Untrigger(gameObject);
            
            myNode.RecalculateEdges(false);
            myNode.SetOccupiedBy(gameObject);
            ((Triggerable)myNode).Trigger(gameObject);
          }

          if(occupiedNodeToLeanOn && leanOnOccupiedNodes) {
            shouldBeLeaning = true;
            Vector3 adjNorm = occupiedNodeToLeanOn.GetPosition() - myNode.GetPosition();
            // Turning the direction to the blocker 90° about up gives a horizontal tilt axis at
            // right angles to it.
            adjNorm = Quaternion.AngleAxis(90, Vector3.up) * adjNorm;
            // The sum reduces to the pointer offset projected onto the direction of the blocker,
            // at 5° per unit and capped at 12°. Example: 0.4 toward it gives 2°, 3 gives 12°.
            float leanAngle = Mathf.Min(ANGLE_LEAN_PER_SPACE * (-clickPoint.x * adjNorm.z + clickPoint.z * adjNorm.x), MAX_LEAN_ANGLE);
            objectToMove.transform.rotation = Quaternion.AngleAxis(leanAngle, adjNorm);
            // Leaning toward the player's node turns the player to face this node and sets danger,
            // which is cleared when leaning stops or on release.
            if(occupiedNodeToLeanOn.GetOccupiedBy() == Player.GetPlayer().gameObject) {
              Player.LookAt(myNode.GetPosition());
              playerInDanger = true;
              Player.SetDanger(true);
            }
          } else if(playerInDanger) {
            playerInDanger = false;
            Player.SetDanger(false);
          }
        }
      } else if (Vector3.SqrMagnitude(Input.mousePosition - clickStartLocation) > SQR_CLICK_DISTANCE) {
        StartDrag();
      }
    } else {
      // Eases out the offset saved by EndDrag: halfway through the timer, half the offset remains.
      // The last frame lands exactly on the node and rebuilds edges.
      if (myNode && snapBackTimer > 0) {
         snapBackTimer -= Time.deltaTime;
        if (snapBackTimer <= 0) {
          myPos = myNode.GetPosition() - transform.position;
          for (byte i = 0; i < nodes.Count; i++)
            nodes[i].RecalculateEdges(true);
        } else {
          myPos = myNode.GetPosition() - transform.position + Vector3.Lerp(Vector3.zero, relativeTargetPosition, snapBackTimer / snapBackTime);
        }
      } else if (myNode) {
        myPos = myNode.GetPosition() - transform.position;
      }

      // Wraps each angle into (-180, 180] and moves it toward 0 at 90° per second. At 60 fps that
      // is 1.5° a frame, so a 12° lean clears in about 0.13 s.
      if(objectToMove.transform.rotation.eulerAngles != Vector3.zero) {
        Vector3 euler = objectToMove.transform.rotation.eulerAngles;

        while(euler.x > 180)
          euler.x -= 360;
        while(euler.x < -180)
          euler.x += 360;
        while(euler.y > 180)
          euler.y -= 360;
        while(euler.y < -180)
          euler.y += 360;
        while(euler.z > 180)
          euler.z -= 360;
        while(euler.z < -180)
          euler.z += 360;

        float amt = ANGLES_PER_SECOND * Time.deltaTime;

        if(Mathf.Abs(euler.x) <= amt)
          euler.x = 0;
        else
          euler.x -= amt * Mathf.Sign(euler.x);

        if(Mathf.Abs(euler.y) <= amt)
          euler.y = 0;
        else
          euler.y -= amt * Mathf.Sign(euler.y);

        if(Mathf.Abs(euler.z) <= amt)
          euler.z = 0;
        else
          euler.z -= amt * Mathf.Sign(euler.z);

        objectToMove.transform.rotation = Quaternion.Euler(euler);
      }
    }

    Vector3 tempEuler = objectToMove.transform.rotation.eulerAngles;
    // Yaw follows the node's yaw, whatever lean or easing set above, while it has a node.
    if (myNode)
      tempEuler.y = myNode.gameObject.transform.rotation.eulerAngles.y;
    objectToMove.transform.rotation = Quaternion.Euler(tempEuler);
  }

  /// <summary>
  /// A node qualifies if it exists, is free or held by this object, and is in allowedNodes; an
  /// empty list allows any node.
  /// </summary>
  bool NodeIsAllowed(Node n) {
    return n &&
           (!n.GetOccupiedBy() || n.GetOccupiedBy() == gameObject) &&
           (allowedNodes.Count == 0 || allowedNodes.Contains(n));
  }

  /// <summary>
  /// Same allowedNodes rule, but true only for a node another object holds.
  /// </summary>
  bool NodeIsAllowedButOccupied(Node n) {
    return n &&
           n.GetOccupiedBy() &&
           n.GetOccupiedBy() != gameObject &&
           (allowedNodes.Count == 0 || allowedNodes.Contains(n));
  }

  void OnMouseDown() {
    if(isDraggable)
      StartClick();
  }

  void OnMouseUp() {
    if (dragging) {
      EndDrag();
    } else {
      EndClick();
    }
  }

  void StartDrag() {
    base.StartDrag();

    Ray clickRay = Camera.main.ScreenPointToRay(Input.mousePosition);
    float dis;
    if (floorPlane.Raycast(clickRay, out dis)) {
      movementBuffer = clickRay.GetPoint(dis) - transform.position - myPos;
    }
  }

  void EndDrag() {
    base.EndDrag();
    if (myNode) {
      // The offset from the node at release, which Update eases back to zero.
      relativeTargetPosition = transform.position + myPos - myNode.GetPosition();
      snapBackTimer = snapBackTime;
    }
    if(playerInDanger) {
      playerInDanger = false;
      Player.SetDanger(false);
    }
  }

  /// <summary>
  /// Either deactivates this object or releases its node and drops it. In both cases the object is
  /// returned.
  /// </summary>
  public GameObject NodeRemoved() {
    if(disappearOnNodeRemove) {
      this.gameObject.SetActive(false);
    } else {
      myNode.SetOccupiedBy(null);
      myNode = null;
    }
    return this.gameObject;
  }
  /// <summary>
  /// Reactivates only when disappearOnNodeRemove is set, matching the hide in NodeRemoved.
  /// </summary>
  public void NodeAdded() {
    if(disappearOnNodeRemove) {
      this.gameObject.SetActive(true);
    }
  }
}
