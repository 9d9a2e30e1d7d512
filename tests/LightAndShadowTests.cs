/*
 * Tests shadow detection and the objects that react to it: PortalMonolith.AmIInShadow on
 * hand-placed lights and box blockers, monoliths that switch between child states as they fall
 * into shadow, a portal monolith that steps as its master circles it, a transport monolith, and
 * lights that grow, scale or resize over time. Helpers build a light, a unit-cube blocker scaled
 * in place, and a monolith whose children are states each holding a node at one spot; ActiveState
 * reads back which child is on. Shadow is mostly switched by enabling or disabling the light, then
 * a frame or two runs so the components can react.
 */
using UnityEngine;
using Xunit;

// The shadow test, monoliths, lights.
public class LightAndShadowTests : World
{
	/// <summary>
	/// Unless another range is given, each light reaches 10 units.
	/// </summary>
	static GameObject LightAt(Vector3 pos, float range = 10)
	{
		GameObject go = Make("Light", null, pos);
		go.AddComponent<Light>().range = range;
		go.SetActive(true);
		return go;
	}

	/// <summary>A blocker whose renderer's box is the unit cube scaled and placed.</summary>
	static GameObject Blocker(Vector3 pos, Vector3 scale)
	{
		GameObject go = Make("Blocker", null, pos);
		go.transform.localScale = scale;
		go.AddComponent<MeshRenderer>();
		go.SetActive(true);
		return go;
	}

	[Theory]
	[InlineData("one blocker", true)]
	[InlineData("merged arcs", true)]
	[InlineData("one of two halves", false)]
	[InlineData("narrower than the target", false)]
	[InlineData("no blocker", false)]
	[InlineData("out of range", true)]
	[InlineData("disabled light", true)]
	[InlineData("low blocker", false)]
	public void ShadowNeedsEveryLightInRangeHiddenAcrossTheHeight(string layout, bool inShadow)
	{
		// The light is at (0, 1, 0), the target at (0, 0, 4) and each blocker centred at z = 2,
		// halfway between; a range of 2 cannot reach a target 4 away, so with no light in range
		// the target counts as shadowed.
		GameObject light = LightAt(new Vector3(0, 1, 0), layout == "out of range" ? 2 : 10);
		GameObject target = Make("Target", null, new Vector3(0, 0, 4));
		// Widths decide the cover: two 1.1-wide blockers at x = -0.5 and 0.5 overlap to span -1.05
		// to 1.05, one alone leaves a gap, a 0.5-wide one is narrower than the target, and one 0.2
		// high spans only y from -0.1 to 0.1, leaving the rest of the height lit.
		GameObject[] blockers = layout switch {
			"one blocker" or "disabled light" => new[] { Blocker(new Vector3(0, 0, 2), new Vector3(2, 4, 0.5f)) },
			"merged arcs" => new[] { Blocker(new Vector3(-0.5f, 0, 2), new Vector3(1.1f, 4, 0.5f)), Blocker(new Vector3(0.5f, 0, 2), new Vector3(1.1f, 4, 0.5f)) },
			"one of two halves" => new[] { Blocker(new Vector3(-0.5f, 0, 2), new Vector3(1.1f, 4, 0.5f)) },
			"narrower than the target" => new[] { Blocker(new Vector3(0, 0, 2), new Vector3(0.5f, 4, 0.5f)) },
			"low blocker" => new[] { Blocker(new Vector3(0, 0, 2), new Vector3(2, 0.2f, 0.5f)) },
			_ => new GameObject[0],
		};
		// Disabling the only light shadows the target whatever the blockers.
		if (layout == "disabled light") light.GetComponent<Light>().enabled = false;
		Assert.Equal(inShadow, PortalMonolith.AmIInShadow(target, new[] { light }, blockers));
	}

	[Fact]
	public void ToggleChildEnabledOnShadowShowsItsChildInShadow()
	{
		GameObject light = LightAt(new Vector3(0, 1, 0));
		GameObject go = Make("Sign", null, new Vector3(0, 0, 4));
		GameObject child = Make("Child", go.transform);
		ToggleChildEnabledOnShadow toggle = go.AddComponent<ToggleChildEnabledOnShadow>();
		(toggle.lights, toggle.enabledInShadow) = (new[] { light }, true);
		// Lit at first, so the child starts hidden; disabling the light puts the sign in shadow
		// and enabledInShadow shows the child.
		go.SetActive(true);
		Host.Frame();
		Assert.False(child.activeSelf);
		light.GetComponent<Light>().enabled = false;
		Host.Frame();
		Assert.True(child.activeSelf);
	}

	/// <summary>A monolith whose children are states, the first active, each holding one node at the same place.</summary>
	static T Monolith<T>(int states, Transform parent = null) where T : Component
	{
		// Every state and its node sit at (1, 0, 0), and only state 0 starts active, so
		// ActiveState begins at 0.
		GameObject go = Make(typeof(T).Name, parent, new Vector3(1, 0, 0));
		for (int i = 0; i < states; i++) {
			GameObject state = Make("State " + i, go.transform, go.transform.position);
			MakeNode(go.transform.position, state.transform);
			state.SetActive(i == 0);
		}
		return go.AddComponent<T>();
	}

	static int ActiveState(Component monolith)
	{
		// Returns the first active child's index, or -1 when none is active.
		for (int i = 0; i < monolith.transform.childCount; i++) {
			if (monolith.transform.GetChild(i).gameObject.activeSelf) return i;
		}
		return -1;
	}

	[Theory]
	[InlineData(PortalMonolith.loopingBehavior.Loops, "12012")]
	[InlineData(PortalMonolith.loopingBehavior.Boomerangs, "12101")]
	public void MonolithStepsEachTimeItGoesIntoShadow(PortalMonolith.loopingBehavior behaviour, string states)
	{
		GameObject light = LightAt(new Vector3(0, 1, 0));
		Monolith monolith = Monolith<Monolith>(3);
		(monolith.behaviour, monolith.lights) = (behaviour, new[] { light });
		monolith.gameObject.SetActive(true);
		Host.Frame();
		string seen = "";
		// Each pass darkens the light for two frames, records the state and relights for two; only
		// the step into shadow advances. With three states Loops wraps 1, 2, 0, 1, 2 while
		// Boomerangs turns at the ends, 1, 2, 1, 0, 1.
		foreach (char _ in states) {
			light.GetComponent<Light>().enabled = false;
			Host.Frames(2);
			seen += ActiveState(monolith);
			light.GetComponent<Light>().enabled = true;
			Host.Frames(2);
		}
		Assert.Equal(states, seen);
	}

	[Fact]
	public void MonolithSplicesItsNewNodeIntoThePath()
	{
		GameObject light = LightAt(new Vector3(0, 1, 0));
		// Two path nodes with the monolith's node at (1, 0, 0) between them.
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(2, 0, 0));
		Monolith monolith = Monolith<Monolith>(2);
		monolith.lights = new[] { light };
		monolith.gameObject.SetActive(true);
		Host.Frame();
		Node first = monolith.transform.GetChild(0).GetComponentInChildren<Node>(), second = monolith.transform.GetChild(1).GetComponentInChildren<Node>(true);
		Assert.True(Node.TestPathTo(row[0], row[1]));
		// The path is routed through the first state's node, so the step has to rewire both
		// neighbours onto the second state's node.
		row[0].SetNextNode(first);
		first.SetNextNode(row[1]);
		light.GetComponent<Light>().enabled = false;
		Host.Frame();
		Assert.Same(second, row[0].GetNextNode());
		Assert.Same(row[1], second.GetNextNode());
		// One more frame passes before the path test succeeds again.
		Host.Frame();
		Assert.True(Node.TestPathTo(row[0], row[1]));
	}

	[Fact]
	public void GhostMonolithStepsOnEachChange()
	{
		GameObject light = LightAt(new Vector3(0, 1, 0));
		GhostMonolith monolith = Monolith<GhostMonolith>(3);
		monolith.lights = new[] { light };
		monolith.gameObject.SetActive(true);
		Host.Frame();
		Assert.Equal(0, ActiveState(monolith));
		// A ghost monolith steps on every change of lighting, into or out of shadow, and holds
		// while nothing changes.
		light.GetComponent<Light>().enabled = false;
		Host.Frame();
		Assert.Equal(1, ActiveState(monolith));
		Host.Frame();
		Assert.Equal(1, ActiveState(monolith));
		light.GetComponent<Light>().enabled = true;
		Host.Frame();
		Assert.Equal(2, ActiveState(monolith));
	}

	/// <summary>Level 2 holds a portal monolith at (1, 0, 0) with a blocker east of it (or at the given places), the master north-east of both.</summary>
	static PortalMonolith Portal(PortalMonolith.loopingBehavior behaviour, out GameObject master, params Vector3[] blockers)
	{
		Started();
		// The master starts at (4, 0, 1), just to one side of the due-east bearing from the portal
		// at (1, 0, 0) to the default blocker at (2.5, 0, 0).
		master = Make("Master", null, new Vector3(4, 0, 1));
		master.SetActive(true);
		PortalMonolith portal = Monolith<PortalMonolith>(3);
		// Each given place becomes a unit-cube blocker; with none given, a single one east of the
		// portal is used.
		portal.blockers = System.Array.ConvertAll(blockers.Length > 0 ? blockers : new[] { new Vector3(2.5f, 0, 0) }, p => Blocker(p, Vector3.one));
		(portal.behaviour, portal.masterObject) = (behaviour, master);
		portal.gameObject.SetActive(true);
		Host.Frame();
		return portal;
	}

	/// <summary>Moves the master through the places, a frame each.</summary>
	static void Go(GameObject master, params Vector3[] places)
	{
		foreach (Vector3 p in places) {
			master.transform.position = p;
			Host.Frame();
		}
	}

	[Theory]
	[InlineData(PortalMonolith.loopingBehavior.Loops, "120")]
	[InlineData(PortalMonolith.loopingBehavior.Boomerangs, "121")]
	[InlineData(PortalMonolith.loopingBehavior.Stops, "122")]
	public void PortalMonolithStepsOncePerCrossingOfTheBlockersBearing(PortalMonolith.loopingBehavior behaviour, string states)
	{
		PortalMonolith portal = Portal(behaviour, out GameObject master);
		// Crossing the bearing steps once; staying put a second frame does not step again, and
		// crossing back undoes the step.
		Go(master, new Vector3(4, 0, -1), new Vector3(4, 0, -1));
		Assert.Equal(1, ActiveState(portal));
		Go(master, new Vector3(4, 0, 1));
		Assert.Equal(0, ActiveState(portal));
		string seen = "";
		for (int i = 0; i < 3; i++) {
			Go(master, new Vector3(4, 0, -1));
			seen += ActiveState(portal);
			// Each round crosses the bearing going south, then circles through south, west and
			// north back to the start without crossing again, so each round adds one forward
			// crossing: 1, 2, 0 for Loops, 1, 2, 1 for Boomerangs, 1, 2, 2 for Stops.
			Go(master, new Vector3(1, 0, -4), new Vector3(-2, 0, 0), new Vector3(1, 0, 4), new Vector3(4, 0, 1));
		}
		Assert.Equal(states, seen);
	}

	[Fact]
	public void PortalMonolithCrossingTwoBearingsAtOnceFromItsSecondToLastStateWraps()
	{
		PortalMonolith portal = Portal(PortalMonolith.loopingBehavior.Loops, out GameObject master,
			new Vector3(2.5f, 0, 0), new Vector3(1 + Mathf.Sqrt(3), 0, -1), new Vector3(2, 0, -Mathf.Sqrt(3)));
		// From (4, 0, 1) to (4, 0, -1) the master sweeps from about +18 to -18 degrees and crosses
		// only bearing 0, giving state 1; on to (1, 0, -4), at -90, it crosses -30 and -60 in one
		// frame, two steps from state 1, so Loops wraps past 2 to 0.
		Go(master, new Vector3(4, 0, -1));
		Assert.Equal(1, ActiveState(portal));
		Go(master, new Vector3(1, 0, -4));
		Assert.Equal(0, ActiveState(portal));
	}

	[Fact]
	public void PortalMonolithHoldsWhileMonolithsAreDisabled()
	{
		PortalMonolith portal = Portal(PortalMonolith.loopingBehavior.Loops, out GameObject master);
		// With monoliths disabled for two frames the crossing is ignored and the portal stays on
		// state 0.
		GameController.SetMonolithDisabledFrameCount(2);
		Go(master, new Vector3(4, 0, -1));
		Assert.Equal(0, ActiveState(portal));
	}

	[Fact]
	public void TransportMonolithMovesItsObjectUnderALitShadowedWorld()
	{
		GameObject light = LightAt(new Vector3(0, 1, 0));
		GameObject world = Make("World B");
		// World B's node stands where the stone does, giving the transport a target at the same
		// place.
		Node node = MakeNode(new Vector3(0, 0, 4), world.transform);
		world.SetActive(true);
		GameObject blocker = Blocker(new Vector3(0, 0, 2), new Vector3(2, 4, 0.5f));
		// The blocker starts off so the stone is lit and stays put for two frames.
		blocker.SetActive(false);
		GameObject go = Make("Stone", null, new Vector3(0, 0, 4));
		TransportMonolith transport = go.AddComponent<TransportMonolith>();
		(transport.lights, transport.blockers, transport.targets) = (new[] { light }, new[] { blocker }, new[] { world.transform });
		go.SetActive(true);
		Host.Frames(2);
		Assert.Null(go.transform.parent);
		// Once the blocker shadows the stone from the enabled light, the stone is reparented under
		// World B and keeps its world position.
		blocker.SetActive(true);
		Host.Frame();
		Assert.Same(world.transform, go.transform.parent);
		Assert.Equal(new Vector3(0, 0, 4), go.transform.position);
	}

	[Fact]
	public void GrowingLightEasesBetweenItsRadiiAndReversesMidway()
	{
		GameObject go = Make("Lamp");
		Light light = go.AddComponent<Light>();
		light.range = 2;
		GrowingLight grow = go.AddComponent<GrowingLight>();
		(grow.targetRadius, grow.growTime) = (6, 1);
		go.SetActive(true);
		Host.Frame();
		((Triggerable)grow).Trigger(null);
		Host.Frames(15);
		Assert.Equal(4f, light.range, 3);
		((Triggerable)grow).Untrigger(null);
		Host.Frames(6);
		Assert.Equal(3.2f, light.range, 3);
		Host.Frames(20);
		Assert.Equal(2f, light.range, 3);
	}

	[Fact]
	public void ScalingAndResizingLightsChangeTheirRange()
	{
		GameObject go = Make("Lamp");
		Light light = go.AddComponent<Light>();
		light.range = 2;
		go.AddComponent<ScalingLight>().ratio = 0.5f;
		ResizeLight resize = go.AddComponent<ResizeLight>();
		go.SetActive(true);
		Host.Frame();
		((Scalable)go.GetComponent<ScalingLight>()).Scale(-2, null);
		Assert.Equal(1f, light.range);
		// Resizing from 1 to 5 passes the midpoint 3 half a second in and lands exactly on 5 just
		// after.
		resize.ResizeRange(5);
		Host.Frames(15);
		Assert.Equal(3f, light.range, 3);
		Host.Frames(16);
		Assert.Equal(5f, light.range);
	}

	[Fact]
	public void PlayerLanternFadesAndSwapsBack()
	{
		Level2();
		Light lantern = Player.GetPlayer().GetComponentInChildren<Light>();
		// The lantern reaches 3 halfway through its one-second change and exactly 4 after 31
		// frames; swapping with 0.5 halves it to 2 within about half a second.
		Player.ChangeLanternRadius(1, 4);
		Host.Frames(15);
		Assert.Equal(3f, lantern.range, 3);
		Host.Frames(16);
		Assert.Equal(4f, lantern.range);
		Player.SwapLanternRadius(0.5f);
		Host.Frames(16);
		Assert.Equal(2f, lantern.range);
	}
}
