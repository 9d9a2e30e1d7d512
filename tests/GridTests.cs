/*
 * Tests click-to-walk, path finding and upkeep of the node graph. Some run on the started level;
 * others use small rows of nodes from Grid. Walker, Block, DisableMyNode and Phantom are tested as
 * they move across those nodes. The click effects come from pools: pool 1 is shown on a walkable
 * click, pool 2 on an unreachable tile and pool 3 while the player is locked. Footsteps use pool
 * 0. Walk and the visited lists run frames and record each change of current node, so the expected
 * node sequences depend on how many frames each test allows.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Click to walk, the node graph, Walker, Phantom.
public class GridTests : World
{

	/// <summary>
	/// Reads the pools field of Opening.pool and returns the first object of the given pool, so a
	/// test can see whether that effect is showing.
	/// </summary>
	static GameObject Effect(byte pool) => Get<List<GameObject[]>>(Opening.pool, "pools")[pool][0];

	static List<Node> Walk(int frames)
	{
		var reached = new List<Node>();
		for (int i = 0; i < frames; i++) {
			Host.Frame();
			// A node is added only when it differs from the last one recorded. The list therefore
			// starts with the node the player is on at the first frame and then holds each node
			// reached after it.
			if (reached.Count == 0 || reached[^1] != Player.GetCurrentNode()) reached.Add(Player.GetCurrentNode());
		}
		return reached;
	}

	[Fact]
	public void ClickWalksThePathTriggeringEachNodeOnTheWay()
	{
		Started();
		Recorder middle = Record(At(1, 0));
		Host.Frame();
		ClickAt(At(2, 0).GetPosition());
		Assert.True(Effect(1).activeSelf);
		Assert.Equal(At(2, 0).GetClickPosition(), Effect(1).transform.position);
		// GetRange(1, 2) skips the start node (0,0). The middle node's recorder should log T and
		// then U as the player passes through it.
		Assert.Equal(new[] { At(1, 0), At(2, 0) }, Walk(30).GetRange(1, 2));
		Assert.False(Effect(1).activeSelf);
		Assert.Equal(new[] { "T", "U" }, middle.calls);
		Assert.Same(Player.GetPlayer().gameObject, At(2, 0).GetOccupiedBy());
		Assert.Null(At(0, 0).GetOccupiedBy());
		Assert.Equal(new Vector3(2, 0, 0), Player.GetPlayerPosition());
	}

	[Fact]
	public void ClickCutsTheCornerWhereTwoNodesShareTwoNeighbours()
	{
		Started();
		ClickAt(At(2, 1).GetPosition());
		// Going from (0,0) to (2,1), the step from (1,0) to (2,1) cuts the corner, because both of
		// those nodes border (1,1) and (2,0).
		Assert.Equal(new[] { At(0, 0), At(1, 0), At(2, 1) }, Walk(20));
	}

	[Fact]
	public void ClickWhileThePlayerIsLockedShowsTheWaitEffect()
	{
		// Level2 leaves the player locked, so the click shows the wait effect and the player stays
		// on (0,0).
		Level2();
		ClickAt(At(2, 0).GetPosition());
		Assert.True(Effect(3).activeSelf);
		Assert.False(Effect(1).activeSelf);
		Assert.Equal(new[] { At(0, 0) }, Walk(20));
	}

	[Fact]
	public void ClickOnAnUnreachableTileShowsTheFailEffectAndTurnsThePlayer()
	{
		Started();
		// The new node lies two units from (0,0), so clicking it shows the fail effect. The player
		// turns to y 90 but stays on (0,0).
		Node far = MakeNode(new Vector3(0, 0, -2));
		far.gameObject.SetActive(true);
		Host.Frame();
		ClickAt(far.GetPosition());
		Assert.True(Effect(2).activeSelf);
		Walk(10);
		Assert.Equal(90f, Player.GetPlayer().transform.eulerAngles.y, 3);
		Assert.Same(At(0, 0), Player.GetCurrentNode());
	}

	[Fact]
	public void ClickWithInputLockedDoesNothing()
	{
		Started();
		GameController.SetInputDisabled(true);
		ClickAt(At(2, 0).GetPosition());
		Assert.False(Effect(1).activeSelf || Effect(2).activeSelf || Effect(3).activeSelf);
		// With input disabled, no effect appears and (0,0) gets no next node.
		Assert.Null(At(0, 0).GetNextNode());
	}

	[Fact]
	public void DraggingThePressedPointerOverTilesRetargets()
	{
		Started();
		Vector3 p = Opening.ScreenPoint(At(2, 0).GetPosition()), q = Opening.ScreenPoint(At(0, 1).GetPosition());
		Host.SetPointer(p.x, p.y, true);
		Host.Frame();
		// The pointer stays pressed while it moves from (2,0) to (0,1), so the walk is expected to
		// end on the tile under the pointer when it is released.
		Host.SetPointer(q.x, q.y, true);
		Host.Frame();
		Host.SetPointer(q.x, q.y, false);
		Walk(30);
		Assert.Same(At(0, 1), Player.GetCurrentNode());
	}

	[Fact]
	public void ClickCatcherActivatesTheNearestTile()
	{
		Started();
		GameObject catcher = Make("Catcher", null, new Vector3(1, -1, 0.5f));
		catcher.AddComponent<BoxCollider>().size = new Vector3(10, 0.1f, 10);
		catcher.AddComponent<ClickCatcher>().radius = 1;
		catcher.SetActive(true);
		// The click lands on the catcher below the grid. Tile (2,0) is sqrt(0.3² + 0.8²) ≈ 0.85
		// away, which is inside radius 1.
		ClickAt(new Vector3(2.3f, 0, -0.8f));
		Walk(30);
		Assert.Same(At(2, 0), Player.GetCurrentNode());
	}

	[Fact]
	public void CostlyTerrainSlowsThePlayer()
	{
		Started();
		GameObject go = Make("Terrain");
		go.AddComponent<TerrainManager>().terrains = new[] { new TerrainManager.Terrain { name = "mud", cost = 2 } };
		go.SetActive(true);
		foreach (Node n in Opening.nodes.Values) n.terrain = "mud";
		ClickAt(At(2, 0).GetPosition());
		// On terrain with cost 2 everywhere, the player is expected to still be on (1,0) after 13
		// frames.
		Walk(13);
		Assert.Same(At(1, 0), Player.GetCurrentNode());
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void PathGoesAroundAnOccupiedOrCostlyNode(bool occupied)
	{
		Started();
		if (occupied) {
			At(1, 0).SetOccupiedBy(Make("Rock"));
		} else {
			GameObject go = Make("Terrain");
			go.AddComponent<TerrainManager>().terrains = new[] { new TerrainManager.Terrain { name = "mud", cost = 5 } };
			go.SetActive(true);
			At(1, 0).terrain = "mud";
		}
		// With (1,0) occupied, or costing 5, the path to (2,0) is expected to go around through
		// (0,1).
		Assert.True(Node.PlayerPathTo(At(2, 0)));
		Assert.Same(At(0, 1), At(0, 0).GetNextNode());
	}

	[Fact]
	public void DisabledNodeDropsItsEdgesTellsItsOccupantAndRejoinsNextFrame()
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0));
		GameObject go = Make("Walker", null, row[1].GetPosition());
		Make("Model", go.transform).AddComponent<Animator>();
		Walker walker = go.AddComponent<Walker>();
		walker.disappearWithNode = true;
		walker.allowedNodes.Add(row[1]);
		go.SetActive(true);
		Host.Frame();
		Assert.Same(go, row[1].GetOccupiedBy());

		// Turning off the middle node hides its walker, since disappearWithNode is set, and
		// removes the node's edges at once.
		row[1].gameObject.SetActive(false);
		Assert.False(go.activeSelf);
		Assert.Empty(row[0].GetNeighbors());
		row[1].gameObject.SetActive(true);
		Assert.True(go.activeSelf);
		// On re-enable the walker comes back at once, but the node is expected to reconnect only
		// after the next frame.
		Assert.False(row[0].IsConnectedTo(row[1]));
		Host.Frame();
		Assert.True(row[0].IsConnectedTo(row[1]) && row[1].IsConnectedTo(row[2]));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void PlayerOnADisabledNodeLurchesOnOrWaitsForANode(bool walking)
	{
		Started();
		if (walking) {
			// The click has already moved the player's current node to (1,0), so removing (0,0)
			// should leave the player on (1,0) and occupying it.
			ClickAt(At(1, 0).GetPosition());
			At(0, 0).gameObject.SetActive(false);
			Assert.Same(At(1, 0), Player.GetCurrentNode());
			Assert.Same(Player.GetPlayer().gameObject, At(1, 0).GetOccupiedBy());
			return;
		}
		At(0, 0).gameObject.SetActive(false);
		Assert.Null(At(0, 0).GetOccupiedBy());
		Assert.False(At(1, 0).IsConnectedTo(At(0, 0)));
		Host.Frame();
		// The player's node is gone, so after a frame the player should have no current node. The
		// test gives two frames after re-enabling (0,0) for the player to take it again.
		Assert.Null(Player.GetCurrentNode());
		At(0, 0).gameObject.SetActive(true);
		Host.Frames(2);
		Assert.Same(At(0, 0), Player.GetCurrentNode());
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void BlockHoldsTheNodeUnderItAsItMoves(bool setAsOccupied)
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0));
		GameObject go = Make("Block", null, row[1].GetPosition());
		Block block = go.AddComponent<Block>();
		block.pairedNode = row[0];
		block.setAsOccupied = setAsOccupied;
		go.SetActive(true);
		Host.Frames(2);
		// Both the occupancy and the edge checks depend on setAsOccupied. Each check follows the
		// two frames the test allows after placing or moving the block.
		Assert.Equal(setAsOccupied, row[1].GetOccupiedBy() == go);
		Assert.Equal(setAsOccupied, row[0].IsConnectedTo(row[1]));

		go.transform.position = row[2].GetPosition();
		Host.Frames(2);
		Assert.Null(row[1].GetOccupiedBy());
		Assert.Equal(setAsOccupied, row[2].GetOccupiedBy() == go);
		Assert.True(row[0].IsConnectedTo(row[1]));
		Assert.Equal(setAsOccupied, row[1].IsConnectedTo(row[2]));
	}

	[Fact]
	public void DisableMyNodeHidesTheNodeUnderIt()
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0));
		GameObject go = Make("Hider", null, new Vector3(0.2f, 0, 0));
		go.AddComponent<DisableMyNode>();
		go.SetActive(true);
		// The hider at x 0.2 is nearest row[0], so row[0] is turned off. After the move to 0.9,
		// row[0] is back and row[1] is off.
		Host.Frames(2);
		Assert.False(row[0].gameObject.activeSelf);
		go.transform.position = new Vector3(0.9f, 0, 0);
		Host.Frames(2);
		Assert.True(row[0].gameObject.activeSelf);
		Assert.False(row[1].gameObject.activeSelf);
	}

	[Fact]
	public void DisconnectGroupCutsOnlyEdgesLeavingTheGroup()
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0));
		Host.Frame();
		// Only the edge between row[0] and the group is cut, in both directions. The edge inside
		// the group stays.
		Node.DisconnectGroup(new List<Node> { row[1], row[2] });
		Assert.False(row[0].IsConnectedTo(row[1]) || row[1].IsConnectedTo(row[0]));
		Assert.True(row[1].IsConnectedTo(row[2]));
	}

	/// <summary>
	/// Every walker here gets a Model child with an Animator. It is returned inactive so a test can
	/// set fields before it starts.
	/// </summary>
	static Walker MakeWalker(Vector3 at, byte layer = 0)
	{
		GameObject go = Make("Walker", null, at);
		Make("Model", go.transform).AddComponent<Animator>();
		Walker walker = go.AddComponent<Walker>();
		walker.layer = layer;
		return walker;
	}

	[Fact]
	public void WalkerTurnsRightWhenBlockedThenBackAndTriggersItsNodes()
	{
		// The nodes form an L: (0,0), (1,0) and the corner's branch (1,0,-1).
		Node[] l = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, -1));
		Recorder corner = Record(l[1]);
		Walker walker = MakeWalker(l[0].GetPosition());
		walker.gameObject.SetActive(true);
		var visited = new List<Node>();
		for (int i = 0; i < 75; i++) {
			Host.Frame();
			if (visited.Count == 0 || visited[^1] != walker.GetCurrentNode()) visited.Add(walker.GetCurrentNode());
		}
		// The walker reaches the branch end and is expected to come back to (1,0) facing -x. The
		// corner's recorder logs T, U, T.
		Assert.Equal(new[] { l[0], l[1], l[2], l[1] }, visited);
		Assert.Equal(new Vector2(-1, 0), walker.direction);
		Assert.Equal(new[] { "T", "U", "T" }, corner.calls);
		Assert.Same(walker.gameObject, l[1].GetOccupiedBy());
	}

	[Fact]
	public void WalkerPausesOnAButton()
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0));
		row[1].trigger = Make("Button", row[1].transform, row[1].transform.position).AddComponent<Trigger>();
		Walker walker = MakeWalker(row[0].GetPosition());
		walker.buttonPauseTime = 1;
		walker.gameObject.SetActive(true);
		// After 16 frames the walker is on the button node. Twenty-five frames later it still
		// stands at x 1 because buttonPauseTime is 1, and 20 frames after that it is on row[2].
		Host.Frames(16);
		Assert.Same(row[1], walker.GetCurrentNode());
		Host.Frames(25);
		Assert.Equal(new Vector3(1, 0, 0), walker.transform.position);
		Host.Frames(20);
		Assert.Same(row[2], walker.GetCurrentNode());
	}

	[Fact]
	public void WalkerPausedOnARemovedNodeStaysOnIt()
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0));
		row[1].trigger = Make("Button", row[1].transform, row[1].transform.position).AddComponent<Trigger>();
		Walker walker = MakeWalker(row[0].GetPosition());
		walker.gameObject.SetActive(true);
		Host.Frames(16);
		// The walker is paused on the button node when that node is turned off, and it is expected
		// to keep it as its current node.
		row[1].gameObject.SetActive(false);
		Assert.False(row[0].IsConnectedTo(row[1]));
		Host.Frames(20);
		Assert.Same(row[1], walker.GetCurrentNode());
	}

	[Fact]
	public void WalkerPastHalfwayBacksOntoItsPreviousNodeWhenTheNextIsRemoved()
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0));
		Walker walker = MakeWalker(row[0].GetPosition());
		walker.gameObject.SetActive(true);
		// After 11 frames the walker's current node is already row[1], so removing row[1] sends it
		// back to row[0], which it then occupies.
		Host.Frames(11);
		Assert.Same(row[1], walker.GetCurrentNode());
		row[1].gameObject.SetActive(false);
		Assert.Same(row[0], walker.GetCurrentNode());
		Assert.Same(walker.gameObject, row[0].GetOccupiedBy());
	}

	[Fact]
	public void GhostWalkerPressesOnlyInShadow()
	{
		GameObject root = Make("Ghosts");
		var places = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0) };
		Node[] row = System.Array.ConvertAll(places, p => MakeNode(p, root.transform));
		foreach (Node n in row) n.layer = 1;
		root.SetActive(true);
		Recorder[] pressed = System.Array.ConvertAll(row, Record);
		Light light = Make("Light", null, new Vector3(0, 1, 0)).AddComponent<Light>();
		light.gameObject.SetActive(true);
		// The walker's layer matches the nodes' layer 1. The test expects it to press nothing
		// while the light is on, and to reach and press row[2] once the light is off.
		Walker walker = MakeWalker(row[0].GetPosition(), 1);
		walker.ghostLights = new[] { light.gameObject };
		walker.gameObject.SetActive(true);
		Host.Frames(16);
		Assert.Empty(pressed[1].calls);
		light.enabled = false;
		Host.Frames(45);
		Assert.Contains("T", pressed[2].calls);
	}

	[Fact]
	public void PlayerTrailsAWalkerTwoNodesAhead()
	{
		Started();
		Walker walker = MakeWalker(At(2, 0).GetPosition());
		walker.speed = 1.5f;
		walker.allowedNodes.Add(At(2, 0));
		walker.gameObject.SetActive(true);
		Host.Frame();
		ClickAt(At(2, 0).GetPosition());
		Host.Frames(13);
		// The player trails the walker placed on (2,0) at speed 1.5. After 13 frames the test
		// expects x ≈ 15 × 1.5 × 0.99 / 30 ≈ 0.74.
		Assert.Equal(15 * 1.5f * 0.99f / 30, Player.GetPlayerPosition().x, 2);
	}

	[Fact]
	public void FootstepPlaysTheTerrainSoundOfTheWalkersNode()
	{
		Level2();
		GameObject managers = Make("Managers");
		managers.AddComponent<TerrainManager>().terrains = new[] { new TerrainManager.Terrain { name = "grass", sound = "Step" } };
		managers.AddComponent<SoundManager>().soundGroupings = new[] { new SoundManager.SoundGrouping {
			sounds = new[] { new SoundManager.SoundWithoutVariance { name = "Step", clip = Host.MakeClip("Step", 0.2f) } },
			soundsWithVariance = new SoundManager.SoundWithVariance[0] } };
		managers.SetActive(true);
		At(0, 0).terrain = "grass";
		Footstepper feet = Make("Feet", Player.GetPlayer().transform).AddComponent<Footstepper>();
		Host.Frame();
		// The footstep should take the Step sound of the grass terrain on (0,0) and play it on
		// pool 0's audio source, with a spatial blend of 0.5.
		feet.DoFootstep(0);
		AudioSource source = Effect(0).GetComponent<AudioSource>();
		Assert.True(source.isPlaying);
		Assert.Equal("Step", source.clip.name);
		Assert.Equal(0.5f, source.spatialBlend);
	}

	/// <summary>A phantom on the first of a row of nodes, with its ghost and tombstone children.</summary>
	static Phantom MakePhantom(Node[] row, Light light, params Node[] allowed)
	{
		// The ghost is added first and the tombstone second, so tests reach them as child 0 and
		// child 1. With no allowed nodes passed, allowedNodes is empty.
		GameObject go = Make("Phantom", null, row[0].transform.position);
		Make("Ghost", go.transform, row[0].transform.position);
		Make("Tombstone", go.transform, row[0].transform.position);
		Phantom phantom = go.AddComponent<Phantom>();
		phantom.lights = new[] { light.gameObject };
		phantom.allowedNodes = allowed;
		go.SetActive(true);
		return phantom;
	}

	[Fact]
	public void PhantomWalksInShadowAndItsTombstoneFollows()
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0));
		Light light = Make("Light", null, new Vector3(0, 1, 0)).AddComponent<Light>();
		light.enabled = false;
		light.gameObject.SetActive(true);
		Phantom phantom = MakePhantom(row, light);
		Host.Frames(30);
		// With the light off, the phantom should walk onto row[1] within 30 frames, and its
		// tombstone child should stand on that node.
		Assert.Same(phantom.gameObject, row[1].GetOccupiedBy());
		Assert.Equal(row[1].transform.position, phantom.transform.GetChild(1).position);
		Assert.True(phantom.transform.GetChild(0).gameObject.activeSelf);
	}

	[Fact]
	public void PhantomPastHalfwayTurnsBackWhereItsStepWouldBeLit()
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0));
		// Its range reaches only ghosts between x 0.6 and 0.9.
		Light light = Make("Light", null, new Vector3(0.75f, 0, -3)).AddComponent<Light>();
		light.range = 2.5037f;
		light.gameObject.SetActive(true);
		Phantom phantom = MakePhantom(row, light);
		Transform ghost = phantom.transform.GetChild(0);
		float furthest = 0;
		for (int i = 0; i < 40; i++) {
			Host.Frame();
			furthest = Mathf.Max(furthest, ghost.position.x);
		}
		// The ghost should turn back before reaching x 0.7, staying out of the lit stretch, and
		// should remain visible.
		Assert.InRange(furthest, 0.5f, 0.7f);
		Assert.True(ghost.gameObject.activeSelf);
	}

	[Fact]
	public void PhantomWhoseNodeReturnsOutsideItsAllowedNodesStaysIdle()
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0));
		Light light = Make("Light", null, new Vector3(0, 1, 0)).AddComponent<Light>();
		light.enabled = false;
		light.gameObject.SetActive(true);
		// The phantom starts on row[1] but may use only row[0]. After row[1] is turned off and on
		// again, the phantom should never occupy row[0].
		Phantom phantom = MakePhantom(new[] { row[1] }, light, row[0]);
		Host.Frame();
		row[1].gameObject.SetActive(false);
		Host.Frame();
		row[1].gameObject.SetActive(true);
		Host.Frames(30);
		Assert.Null(row[0].GetOccupiedBy());
	}

	[Fact]
	public void PhantomTombstoneInLightHidesTheGhostAndTriggersItsNode()
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0));
		Recorder node = Record(row[0]);
		Light light = Make("Light", null, new Vector3(0, 1, 0)).AddComponent<Light>();
		light.enabled = false;
		light.gameObject.SetActive(true);
		Phantom phantom = MakePhantom(row, light, row[0]);
		GameObject ghost = phantom.transform.GetChild(0).gameObject;
		Host.Frames(2);
		light.enabled = true;
		Host.Frame();
		Assert.False(ghost.activeSelf);
		// When the light comes on, the tombstone is lit: the ghost hides and the start node logs U
		// and then T. Turning the light off brings the ghost back and logs U.
		Assert.Equal(new[] { "U", "T" }, node.calls);
		light.enabled = false;
		Host.Frame();
		Assert.True(ghost.activeSelf);
		Assert.Equal(new[] { "U", "T", "U" }, node.calls);
	}

	[Fact]
	public void PhantomGhostInLightHidesAndReturnsAfterFiveSeconds()
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0));
		Light light = Make("Light", null, new Vector3(2, 0, 0)).AddComponent<Light>();
		light.range = 1.3f;
		light.enabled = false;
		light.gameObject.SetActive(true);
		Phantom phantom = MakePhantom(row, light);
		Transform ghost = phantom.transform.GetChild(0);
		// The loop runs frames until the ghost passes x 0.35, capped at 30 frames, and then
		// switches the light on.
		for (int i = 0; i < 30 && ghost.position.x < 0.35f; i++) Host.Frame();
		light.enabled = true;
		Host.Frame();
		Assert.False(ghost.gameObject.activeSelf);
		// The ghost should still be hidden 149 frames after the light came on, then reappear
		// within 3 more frames near its start, between x 0 and 0.1.
		Host.Frames(148);
		Assert.False(ghost.gameObject.activeSelf);
		Host.Frames(3);
		Assert.True(ghost.gameObject.activeSelf);
		Assert.InRange(ghost.position.x, 0, 0.1f);
	}
}
