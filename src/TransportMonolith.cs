/*
 * Each frame, once any listed light's range reaches this object, it looks for an active blocker
 * whose paired target world holds a node at this position and whose shadow covers this object. The
 * first such match reparents transformToTransport under that target and tells any
 * RealNormalDraggable on it that its node was removed. Blockers and targets pair by index, so
 * blockers must be no longer than targets.
 */
using UnityEngine;

public class TransportMonolith : MonoBehaviour
{
	public GameObject[] blockers;
	public GameObject[] lights;
	public Transform[] targets;
	public Transform transformToTransport;
    Node[][] nodesInTargetWorlds;
    /// <summary>
    /// Falls back to this object's own transform when none is assigned.
    /// </summary>
    private void Awake()
    {
        if(!transformToTransport)
        {
            transformToTransport = transform;
        }
    }

    void Start() 
	{
        nodesInTargetWorlds = new Node[targets.Length][];
        for(byte i = 0; i < targets.Length; ++i)
        {
            // Passing true includes inactive nodes, so a world hidden at start is still searched.
            nodesInTargetWorlds[i] = targets[i].GetComponentsInChildren<Node>(true);
        }
	}

    /// <summary>
    /// Reused each frame so that one blocker at a time can be passed to AmIInShadow as an array.
    /// </summary>
    private GameObject[] tempBlockers = new GameObject[1];
    void Update ()
	{
		bool foundLight = false;
		for(byte i = 0; i < lights.Length; ++i)
		{
			foundLight = lights[i].GetComponent<Light>().range >= Vector3.Distance(transform.position, lights[i].transform.position);
			if(foundLight) break;
		}
		if(foundLight)
		{
			for(byte i = 0; i < blockers.Length; ++i)
			{
				if(blockers[i].activeInHierarchy)
				{
					foundLight = false;
                    for (byte j = 0; j < nodesInTargetWorlds[i].Length; ++j) {
                        foundLight = nodesInTargetWorlds[i][j].GetPosition() == transform.position;
                        if (foundLight)
                            break;
                    }
                    this.tempBlockers[0] = blockers[i];
                    if (foundLight && PortalMonolith.AmIInShadow(this.gameObject, lights, this.tempBlockers, true, true, 0.70710677f, 0.70710677f)) {
                        transformToTransport.parent = targets[i];
                        RealNormalDraggable rnd = transformToTransport.GetComponent<RealNormalDraggable>();
                        if (rnd) {
                            rnd.NodeRemoved();
                        }
                        break;
                    }
				}
			}
		}
	}
}
