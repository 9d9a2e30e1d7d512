/*
 * Nodes form a walkable graph kept per layer. Each Node registers itself in a static per-layer
 * list on Awake. Its child Boundary components are connected and disconnected to rebuild its
 * edges, and AddNeighbor and RemoveNeighbor keep its neighbor list. FindPath runs an A*-style
 * search over neighbors and, when asked to move, stores the route as a chain of nextNode links
 * that the player follows. Occupancy through occupiedBy raises path cost and blocks CanMoveTo.
 * Enabling a node after Start defers reconnection to its next Update, and disabling it notifies
 * its occupier and disconnects its boundaries.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Node : MonoBehaviour, Triggerable {

	/// <summary>
	/// Indexed by layer, then by registration order. GetNodeAt searches one layer's list, and
	/// EndLevel empties the whole registry.
	/// </summary>
	private static List<List<Node>> allNodes = new List<List<Node>>();

    /// <summary>
    /// Only the starting capacity of neighbors; the list can grow past it.
    /// </summary>
    private const byte NUM_NEIGHBORS = 4;
    private const float DISTANCE_FOR_DIRECTION_DIFFERENCE = 0.01f;
    /// <summary>
    /// Added to the terrain cost of an occupied node in GetPathfindingCost.
    /// </summary>
    private const byte OCCUPIED_COST = 10;

    public enum direction {
        UpX, DownX, UpZ, DownZ
    };

    public Trigger trigger;
    public Node redirectTo;
    public string terrain;

    /// <summary>
    /// Paired by index with comeFromTriggers: when the player steps here after leaving
    /// comeFromNodes[i], comeFromTriggers[i] fires.
    /// </summary>
    public Node[] comeFromNodes;
    public Trigger[] comeFromTriggers;

	public byte layer;
    public bool disableOccupier;
    public bool playClickAtNodePosition = true;

    private Node nextNode;
    private List<Node> neighbors = new List<Node>(NUM_NEIGHBORS);
	private List<Boundary> boundaries;
	private GameObject occupiedBy;

	/// <summary>
	/// Set in Start. OnEnable runs before Start on the first enable, so the first enable schedules
	/// no reconnect.
	/// </summary>
	private bool inited;

	// A* variables used when calculating paths
	private float gScore;
	private float fScore;

    /// <summary>
    /// Set by OnEnable; Update clears it and reconnects the boundaries on the following frame.
    /// </summary>
    private bool recalcTrueOnNextFrame;
	
	private void Awake() {
		// Grows the outer list until index layer exists; e.g. layer 2 on an empty registry adds
		// lists 0, 1 and 2.
		while(allNodes.Count <= layer) {
			allNodes.Add(new List<Node>());
		}
		allNodes[layer].Add(this);

        // Collected once here, so Boundary children added to the node later are not used.
        this.boundaries = new List<Boundary>(this.transform.GetComponentsInChildren<Boundary>());
    }

	private void Start() {
		inited = true;
	}

    private void Update() {
        if(recalcTrueOnNextFrame) {
            recalcTrueOnNextFrame = false;
            RecalculateEdges(true);
        }
    }

    private void OnDisable() {
        if(occupiedBy) {
            // NodeRemoved returns the node's new occupant; Player's version always returns null,
            // which clears the field.
            occupiedBy = occupiedBy.GetComponent<NodeOccupier>().NodeRemoved();
        }
        // With false, every boundary is disconnected whatever the node's state.
        RecalculateEdges(false);
    }

    private void OnEnable() {
        // Skipped on the first enable; later re-enables reconnect on the next Update.
        if(inited) {
            recalcTrueOnNextFrame = true;
        }
        if(occupiedBy) {
            occupiedBy.GetComponent<NodeOccupier>().NodeAdded();
        }
    }

    public void AddNeighbor(Node n) {
        if(!neighbors.Contains(n)) {
            neighbors.Add(n);
        }
    }

    public void RemoveNeighbor(Node n) {
        neighbors.Remove(n);
        if(nextNode == n) {
            nextNode = null;
        }
    }

    /// <summary>
    /// With true, each boundary is reconnected only while the node is active and enabled, and
    /// nothing happens otherwise. With false, all boundaries are disconnected.
    /// </summary>
    public void RecalculateEdges(bool active = true) {
        if(active && isActiveAndEnabled) {
            for(int i = 0; i < this.boundaries.Count; i++) {
                this.boundaries[i].Disconnect();
                this.boundaries[i].Connect();
            }
        }
        else if(!active) {
            for(int i = 0; i < this.boundaries.Count; i++) {
                this.boundaries[i].Disconnect();
            }
        }
    }

    public List<Node> GetNeighbors() {
        return this.neighbors;
    }

    public bool IsConnectedTo(Node n) {
        return this.neighbors.Contains(n);
    }

    /// <summary>
    /// True when the two nodes have exactly two neighbors in common, as two corners across one grid
    /// square share two sides. A third shared neighbor ends the search with false, and a null node
    /// gives false.
    /// </summary>
    public bool IsDiagonallyConnectedTo(Node n) {
        if(n) {
            byte sharedNeighbors = 0;
            for(byte i = 0; i < this.neighbors.Count; i++) {
                for(byte k = 0; k < n.neighbors.Count; k++) {
                    if(this.neighbors[i] == n.neighbors[k]) {
                        sharedNeighbors++;
                        if(sharedNeighbors > 2) {
                            return false;
                        }
                    }
                }
            }

            if(sharedNeighbors == 2) {
                return true;
            }
        }
        return false;
    }

    // Returns TRUE if this node would be connected to n, even if they aren't connected yet
    public bool WouldBeConnectedTo(Node n) {
		for(int i = 0; i < this.boundaries.Count; i++) {
			for(int k = 0; k < n.boundaries.Count; k++) {
				// Two nodes would link when any pair of their boundaries sits at the same place.
				if(Boundary.SamePosition(this.boundaries[i], n.boundaries[k])) {
					return true;
				}
			}
		}
        return false;
    }

    /// <summary>
    /// Returns the connected node whose nextNode points here, that is, the step before this one on
    /// the stored path, or null.
    /// </summary>
    public Node GetPreviousNode() {
        for(byte d = 0; d < boundaries.Count; d++) {
            if(boundaries[d].GetConnectedNode() && boundaries[d].GetConnectedNode().GetNextNode() == this) {
                return boundaries[d].GetConnectedNode();
            }
        }
        return null;
    }

    public bool IsAvailable() {
        return !occupiedBy;
    }
	
	public Node GetNextNode() {
		return this.nextNode;
	}

    /// <summary>
    /// Returns the first neighbor, in list order, lying within 45 degrees of direction on the XZ
    /// plane; direction need not be normalized.
    /// </summary>
    public Node GetNeighborInDirection(Vector2 direction) {
        for (byte i = 0; i < this.neighbors.Count; i++) {
            Vector2 neighborDir =
                new Vector2(this.neighbors[i].transform.position.x - this.transform.position.x,
                this.neighbors[i].transform.position.z - this.transform.position.z);
            if(Mathf.Abs(Vector2.Angle(direction, neighborDir)) < 45) {
                return this.neighbors[i];
            }
        }
        return null;
    }

    public void SetNextNode(Node n) {
        nextNode = n;
    }

	// For triggerables using this node's "stepped on" trigger
    void Triggerable.Trigger(GameObject triggeredBy) {
        if (trigger) {
            ((Triggerable)trigger).Trigger(triggeredBy);
        }
        // Come-from triggers fire only for the player, matched against the node the player last
        // left.
        if(triggeredBy == Player.GetPlayer().gameObject) {
            int i = Array.IndexOf(comeFromNodes, Player.GetPreviousNode());
            if(i >= 0) {
                ((Triggerable)comeFromTriggers[i]).Trigger(triggeredBy);
            }
        }
    }

    void Triggerable.Untrigger(GameObject triggeredBy) {
        if (trigger) {
            ((Triggerable)trigger).Untrigger(triggeredBy);
        }
    }

    public void PlayerOnCenter() {
        
    }

	/// <summary>
	/// The first child's position is the node's standing point, used by GetNodeAt, Heuristic and
	/// the player's movement.
	/// </summary>
	public Vector3 GetPosition() {
		return this.transform.GetChild(0).position;
	}

    public Vector3 GetClickPosition() {
        // True uses the standing point; false uses this object's own transform position.
        return playClickAtNodePosition ? this.transform.GetChild(0).position : this.transform.position;
    }

	// The cost to get off of this node, used in pathfinding
	public float GetPathfindingCost() {
		// E.g. a terrain cost of 1 on an occupied node gives 1 + 10 = 11.
		float terrainMultiplier = TerrainManager.GetTerrainCost(this.terrain);
		float occupiedMultiplier = occupiedBy ? OCCUPIED_COST : 0;
		return terrainMultiplier + occupiedMultiplier;
	}

    public GameObject GetOccupiedBy() {
        return occupiedBy;
    }

    public void SetOccupiedBy(GameObject go) {
        this.occupiedBy = go;
    }

    /// <summary>
    /// Empties the registry; nodes of the next level add themselves again in Awake.
    /// </summary>
    public static void EndLevel() {
        allNodes.Clear();
    }

    /// <summary>
    /// True when the target is this same node, or when it is active, directly or diagonally linked,
    /// and free or already held by obj. A null target gives false.
    /// </summary>
    public static bool CanMoveTo(Node targetNode, Node myNode, GameObject obj) {
    	return targetNode
    			&& (targetNode == myNode
                    || (targetNode.isActiveAndEnabled
				    && (targetNode.IsConnectedTo(myNode)
                    || targetNode.IsDiagonallyConnectedTo(myNode))
                    && (!targetNode.occupiedBy
					|| targetNode.occupiedBy == obj)));
    }

    /// <summary>
    /// Plans and stores a path from the player's node. PlayerTestPathTo and TestPathTo only test
    /// whether the goal is reachable.
    /// </summary>
    public static bool PlayerPathTo(Node goal) {
        return FindPath(Player.GetCurrentNode(), goal, true);
    }

    public static bool PlayerTestPathTo(Node goal) {
        return FindPath(Player.GetCurrentNode(), goal, false);
    }

    public static bool TestPathTo(Node start, Node goal) {
        return FindPath(start, goal, false);
    }

	// A* algorithm
    private static bool FindPath(Node current, Node goal, bool doMove) {
		// gScore and fScore are stored on the Node objects themselves, so each search overwrites
		// values left by earlier ones. The start costs nothing, and entering a neighbor adds that
		// neighbor's GetPathfindingCost.
		HashSet<Node> closedSet = new HashSet<Node>(); // already evaluated
		List<Node> openSet = new List<Node>();	// discovered
		openSet.Add(current);								// the node to start from

		Dictionary<Node, Node> cameFrom = new Dictionary<Node, Node>();	// for each node, the node it most efficiently cam from

		current.gScore = 0;								// cost of starting node
		current.fScore = Heuristic(current, goal);		// ^ + approximate cost to the goal

		while(openSet.Count > 0) {
			
			// Figure out which node in the openSet is the cheapest
			float closestF = -1;
			// A linear scan for the lowest fScore, where ties keep the first found and a closestF
			// of -1 means nothing has been picked yet.
			for(int i = 0; i < openSet.Count; i++) {
				if(openSet[i].fScore < closestF || closestF < 0) {
					closestF = openSet[i].fScore;
					current = openSet[i];
				}
			}

			// Path found
			if(current.Equals(goal)) {
                // With doMove false, no nextNode links are written, though scores on visited nodes
                // still change.
                if(doMove) {
                    ReconstructPath(cameFrom, goal);
                }
				return true;
			}

			openSet.Remove(current);
			closedSet.Add(current);

			for(int i = 0; i < current.neighbors.Count; i++) {
				if(closedSet.Contains(current.neighbors[i])) {
					continue;
				}

				float tentGScore = current.gScore + current.neighbors[i].GetPathfindingCost();
				// Nodes outside openSet may hold stale scores from an earlier search, so they are
				// always accepted.
				if(tentGScore < current.neighbors[i].gScore || !openSet.Contains(current.neighbors[i])) {
					cameFrom[current.neighbors[i]] = current;
					current.neighbors[i].gScore = tentGScore;
					// Squares the accumulated cost and adds the squared straight-line distance;
					// e.g. a g of 2 and a goal 3 units away give 4 + 9 = 13.
					current.neighbors[i].fScore = tentGScore * tentGScore + Heuristic(current.neighbors[i], goal);
					if(!openSet.Contains(current.neighbors[i])) {
						openSet.Add(current.neighbors[i]);
					}
				}
			}

		}

		// Failed to find a path
		return false;
    }

	// Distance between 2 nodes, for pathfinding purposes
	private static float Heuristic(Node n1, Node n2) {
		Vector3 dif = n1.GetPosition() - n2.GetPosition();
		return Vector3.SqrMagnitude(dif);
	}

	// Figure out the path to the goal and store it in nextNode
    private static void ReconstructPath(Dictionary<Node, Node> cameFrom, Node goal) {
        // Walks back from the goal, pointing each predecessor at its successor. E.g. with cameFrom
        // {B:A, C:B}, C gets null, B points to C and A points to B. The start never enters
        // cameFrom, so the loop ends there.
        goal.SetNextNode(null);
        while (cameFrom.ContainsKey(goal)) {
            cameFrom[goal].SetNextNode(goal);
            goal = cameFrom[goal];
        }
    }

    /// <summary>
    /// Positions must match exactly, and inactive objects are skipped. The layer must already exist
    /// in allNodes, or the list index throws.
    /// </summary>
    public static Node GetNodeAt(Vector3 pos, byte layer = 0) {
		for(int i = 0; i < allNodes[layer].Count; i++) {
			if(allNodes[layer][i].gameObject.activeInHierarchy && allNodes[layer][i].GetPosition() == pos) {
				return allNodes[layer][i];
			}
		}
		return null;
	}

    /// <summary>
    /// Cuts only the boundaries that lead outside the group, keeping links between members;
    /// inactive members are skipped.
    /// </summary>
    public static void DisconnectGroup(List<Node> nodes) {
        for (int i = 0; i < nodes.Count; i++) {
            if (nodes[i].isActiveAndEnabled) {
                for (byte d = 0; d < nodes[i].boundaries.Count; d++) {
                    if (nodes[i].boundaries[d].GetConnectedNode() && !nodes.Contains(nodes[i].boundaries[d].GetConnectedNode())) {
                        nodes[i].boundaries[d].Disconnect();
                    }
                }
            }
        }
    }

    public static void EndScene() {

    }

}
