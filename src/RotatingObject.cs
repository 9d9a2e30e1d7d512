using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Platform that turns rotateAmount degrees when triggered and plays start, looping and end sounds.
/// </summary>
public class RotatingObject : MonoBehaviour, Triggerable {
  static byte DEFAULT_SPEED = 45;
  public int speed = DEFAULT_SPEED;
  public int rotateAmount = 90;
  public RealDraggable.Axis axis = RealDraggable.Axis.Y;
  public bool clockwise = true;
  public bool pingPong;
  public string startSound;
  public string duringSound;
  public string endSound;

  Vector3 myPos;
  float amountRotated;
  GameObject objectToMove;
  List<Node> nodes;
  AudioSource duringSource;

  // Use this for initialization
  void Awake() {
    objectToMove = transform.GetChild(0).gameObject;
    nodes = new List<Node>(objectToMove.GetComponentsInChildren<Node>(true));
    myPos = objectToMove.transform.position;
    // Starts as fully rotated, so it stays still until triggered.
    amountRotated = rotateAmount;
  }

  void Start() {}

  // Update is called once per frame
  void Update() {
    if (amountRotated < rotateAmount) {
      float amt = speed * Time.deltaTime;
      float leftToMove = rotateAmount - amountRotated;
      // Last step is clamped so the total is exactly rotateAmount; end sound, loop stop and
      // pingPong flip happen only then.
      if(amt >= leftToMove) {
        amt = leftToMove;
        SoundManager.PlaySound(endSound, -1f, 1f, 0f);
        if(duringSource)
          duringSource.loop = false;
      }
      objectToMove.transform.Rotate(RealDraggableRotate.GetRotationAxis(axis), (clockwise ? -1 : 1) * amt);
      amountRotated += amt;
      // Edges are rebuilt once the last step has turned, so the nodes join where they end.
      if(amt == leftToMove)
        for (byte i = 0; i < nodes.Count; i++)
          nodes[i].RecalculateEdges(true);
      // The last step still turns the old way; only then does pingPong flip the direction.
      if(pingPong && amt == leftToMove)
        clockwise = !clockwise;
    }

    if(duringSource && !duringSource.isPlaying) {
      SoundManager.ReturnAudioSource(duringSource);
      duringSource = null;
    }
  }

  void DoStartSounds() {
    SoundManager.PlaySound(startSound, -1f, 1f, 0f);
    // A sound still playing its last pass from the last turn goes back first.
    if(duringSource)
      SoundManager.ReturnAudioSource(duringSource);
    duringSource = SoundManager.GetAudioSource(duringSound, -1f, 1f, 0f);
    if(duringSource) {
      duringSource.loop = true;
      duringSource.Play();
    }
  }

  void Triggerable.Trigger(GameObject triggeredBy) {
    if(gameObject.activeInHierarchy) {
      // Triggers during a turn are ignored, so a turn always finishes.
      if(amountRotated < rotateAmount) return;
      amountRotated = 0;

      // Nodes are disconnected while turning and edges are rebuilt when it ends.
      Node.DisconnectGroup(nodes);
      DoStartSounds();
    }
  }

  void Triggerable.Untrigger(GameObject triggeredBy) {
    if(gameObject.activeInHierarchy) {
      if(amountRotated < rotateAmount) return;
      // Untrigger also turns, so stepping off a pingPong platform turns it back.
      amountRotated = 0;

      Node.DisconnectGroup(nodes);
      DoStartSounds();
    }
  }
}
