/*
 * Moves a camera rig along one axis between authored stops, easing both its position and the
 * orthographic size of every child camera toward a target. The target comes from one of two
 * places. Either the player's position is checked each frame against thresholds, or Trigger and
 * Untrigger step an index forward or back through the stops, wrapping at either end.
 */
using UnityEngine;

public class CameraMotion : MonoBehaviour, Triggerable
{

    static CameraMotion _instance;

    public RealDraggable.Axis direction;

    /// <summary>
    /// Thresholds on the chosen axis, read in array order; camPositions and camSizes are indexed
    /// alongside them and need at least as many entries.
    /// </summary>
    public float[] playerPositions;
    public float[] camPositions;
    public float[] camSizes;

    public float moveTime = 1f;

    public bool basedOnPlayerMovement;

    Vector3 targetPos;
    float targetSize;

    float moveTimer;

    Camera[] cams;
    int currentIndex = 0;

    void Awake()
    {
        _instance = this;

        targetPos = transform.position;
    }

    // Use this for initialization
    void Start()
    {
        cams = transform.GetComponentsInChildren<Camera>();
        // The size is read from the first camera found, which may be on this object itself, so the
        // rig needs at least one camera.
        targetSize = cams[0].orthographicSize;
    }

    // Update is called once per frame
    void Update()
    {

        if (basedOnPlayerMovement)
        {
            Vector3 pos = Player.GetPlayerPosition();
            float curDim = 0;
            switch (direction)
            {
                case RealDraggable.Axis.X:
                    curDim = pos.x;
                    break;
                case RealDraggable.Axis.Y:
                    curDim = pos.y;
                    break;
                case RealDraggable.Axis.Z:
                    curDim = pos.z;
                    break;
            }


            // Picks the stop for the last threshold passed before the first one not passed. With
            // thresholds {0, 10, 20} and the player at 15, i=0 and i=1 set stop 1, then i=2 fails,
            // sets stop 1 again and breaks. Below the first threshold the target is left as it
            // was.
            for (byte i = 0; i < playerPositions.Length; i++)
            {
                if (curDim > playerPositions[i])
                {
                    switch (direction)
                    {
                        case RealDraggable.Axis.X:
                            targetPos.x = camPositions[i];
                            break;
                        case RealDraggable.Axis.Y:
                            targetPos.y = camPositions[i];
                            break;
                        case RealDraggable.Axis.Z:
                            targetPos.z = camPositions[i];
                            break;
                    }
                    targetSize = camSizes[i];
                }
                else
                {
                    if (i > 0)
                    {
                        switch (direction)
                        {
                            case RealDraggable.Axis.X:
                                targetPos.x = camPositions[i - 1];
                                break;
                            case RealDraggable.Axis.Y:
                                targetPos.y = camPositions[i - 1];
                                break;
                            case RealDraggable.Axis.Z:
                                targetPos.z = camPositions[i - 1];
                                break;
                        }
                        targetSize = camSizes[i - 1];
                    }

                    break;
                }
            }
        }

        // Each frame lerps from the target back toward the current value by moveTimer/moveTime, so
        // each step shrinks as the timer runs down. Once the timer goes negative, Lerp clamps to
        // zero and snaps onto the target, and the next frame resets the timer.
        if (transform.position != targetPos || cams[0].orthographicSize != targetSize)
        {
            if (moveTimer == 0)
            {
                moveTimer = moveTime;
            }

            transform.position = Vector3.Lerp(targetPos, transform.position, moveTimer / moveTime);
            for (byte i = 0; i < cams.Length; i++)
            {
                cams[i].orthographicSize = Mathf.Lerp(targetSize, cams[i].orthographicSize, moveTimer / moveTime);
            }
            moveTimer -= Time.deltaTime;
        }
        else
        {
            moveTimer = 0;
        }
    }

    void DoTrigger()
    {
        // Starts from the current position so that only the chosen axis changes.
        targetPos = transform.position;
        switch (direction)
        {
            case RealDraggable.Axis.X:
                targetPos.x = camPositions[currentIndex];
                break;
            case RealDraggable.Axis.Y:
                targetPos.y = camPositions[currentIndex];
                break;
            case RealDraggable.Axis.Z:
                targetPos.z = camPositions[currentIndex];
                break;
        }
        targetSize = camSizes[currentIndex];

    }

    void Triggerable.Trigger(GameObject triggeredBy)
    {
        // Steps forward with wraparound; with three stops, the last one leads back to 0, and
        // Untrigger steps backward the same way. In player mode, Update can overwrite this target.
        currentIndex = (currentIndex + 1) % camSizes.Length;
        DoTrigger();
    }

    void Triggerable.Untrigger(GameObject triggeredBy)
    {
        if (currentIndex == 0)
        {
            currentIndex = camSizes.Length - 1;
        }
        else
        {
            currentIndex--;
        }
        DoTrigger();
    }

}
