/*
 * Checks moving, rotating, following, spinning, scaling, shaking and camera components by setting
 * their fields, activating them, stepping Host frames and then asserting on transforms, node
 * connections and Recorder calls. Frame counts stand for time: the expectations fit a step of 1/30
 * s, so a 24-frame move lasts 0.8 s and 15 frames make half a second. A moved node is judged with
 * IsConnectedTo against fixed nodes placed one unit from where it should come to rest.
 */
using UnityEngine;
using Xunit;

// Moving objects and the camera.
public class MovingTests : World
{
	[Fact]
	public void MovingObjectCarriesItsNodesToTheNextPlaceAndTriggersOnArrival()
	{
		// The fixed nodes at x = -1 and x = 3 sit next to both rest points. The carried node
		// starts at the origin, one unit from the first. When the platform reaches Place 1 at x =
		// 2, the node is one unit from the second.
		Node[] fixedNodes = Grid(new Vector3(-1, 0, 0), new Vector3(3, 0, 0));
		GameObject go = Make("Platform");
		GameObject body = Make("Body", go.transform);
		Node carried = MakeNode(Vector3.zero, body.transform);
		Make("Place 1", go.transform, new Vector3(2, 0, 0));
		MovingObject moving = go.AddComponent<MovingObject>();
		Recorder arrived = MakeRecorder();
		moving.triggers = new[] { arrived.gameObject };
		// The rope is scaled along Z while the platform moves. Its Z scale must read 1 again once
		// the platform is back at rest.
		GameObject rope = Make("Rope", body.transform);
		(rope.AddComponent<ScaleDimension>().axis, moving.scaleOnMove) = (RealDraggable.Axis.Z, new[] { rope });
		go.SetActive(true);
		Host.Frame();
		Assert.True(carried.IsConnectedTo(fixedNodes[0]));

		((Triggerable)moving).Trigger(null);
		// Twelve frames are half of the 24-frame trip, so myPos.x is 1 of 2. The carried node has
		// already left its starting neighbour, and the arrival trigger has not fired yet.
		Host.Frames(12);
		Assert.False(carried.IsConnectedTo(fixedNodes[0]));
		Assert.Empty(arrived.calls);
		Assert.Equal(1f, moving.myPos.x, 3);
		Host.Frames(12);
		Assert.Equal(new[] { "T" }, arrived.calls);
		Assert.Equal(new Vector3(2, 0, 0), moving.myPos);
		Assert.True(carried.IsConnectedTo(fixedNodes[1]) && !carried.IsConnectedTo(fixedNodes[0]));

		((Triggerable)moving).Untrigger(null);
		// The way back also takes 24 frames and reconnects the carried node to its first
		// neighbour.
		Host.Frames(24);
		Assert.Equal(Vector3.zero, moving.myPos);
		Assert.Equal(1f, rope.transform.localScale.z, 4);
		Assert.True(carried.IsConnectedTo(fixedNodes[0]));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void MovingObjectSentBackMidMoveReturnsToItsStart(bool untrigger)
	{
		GameObject go = Make("Platform");
		Make("Body", go.transform);
		Make("Place 1", go.transform, new Vector3(2, 0, 0));
		MovingObject moving = go.AddComponent<MovingObject>();
		go.SetActive(true);
		Host.Frame();
		((Triggerable)moving).Trigger(null);
		// After 12 frames the platform is halfway, at x = 1. Either a second Trigger or an
		// Untrigger must send it home. Thirty frames leave room beyond the 12 that the way back
		// needs at the outward pace.
		Host.Frames(12);
		if (untrigger) ((Triggerable)moving).Untrigger(null);
		else ((Triggerable)moving).Trigger(null);
		Host.Frames(30);
		Assert.Equal(Vector3.zero, moving.myPos);
	}

	[Theory]
	[InlineData(false, 180)]
	[InlineData(true, 0)]
	public void RotatingObjectTurnsExactlyItsAmountAndBackWhenPingPong(bool pingPong, float after)
	{
		StartScene();
		GameObject source = Make("Source");
		source.AddComponent<AudioSource>();
		PoolManager pool = Make("Pool").AddComponent<PoolManager>();
		(pool.objectsInPool, pool.poolSizes) = (new[] { source }, new byte[] { 4 });
		pool.gameObject.SetActive(true);
		GameObject go = Make("Turntable");
		GameObject body = Make("Body", go.transform);
		Node arm = MakeNode(new Vector3(1, 0, 0), body.transform);
		// The arm sits at (1,0,0). A yaw of 270 puts it at (0,0,1), one unit from the fixed node
		// at (0,0,2). A yaw of 0 leaves it one unit from (2,0,0). A yaw of 180 puts it at
		// (-1,0,0), next to neither node.
		Node[] fixedNodes = Grid(new Vector3(0, 0, 2), new Vector3(2, 0, 0));
		RotatingObject rotating = go.AddComponent<RotatingObject>();
		(rotating.pingPong, rotating.duringSound) = (pingPong, "ButtonPress");
		go.SetActive(true);
		Host.Frame();
		((Triggerable)rotating).Trigger(null);
		Host.Frames(30);
		Assert.Equal(315f, body.transform.eulerAngles.y, 2);
		((Triggerable)rotating).Trigger(null);
		Host.Frames(31);
		Assert.Equal(270f, body.transform.eulerAngles.y, 3);
		Assert.True(arm.IsConnectedTo(fixedNodes[0]));
		((Triggerable)rotating).Untrigger(null);
		// Without pingPong the Untrigger turns the body a further quarter to 180. With pingPong it
		// turns back to 0, and the arm rejoins the node at (2,0,0).
		Host.Frames(61);
		Assert.Equal(after, body.transform.eulerAngles.y, 3);
		Assert.Equal(pingPong, arm.IsConnectedTo(fixedNodes[1]));
		Assert.False(arm.IsConnectedTo(fixedNodes[0]));
		Assert.True(TakenSourcesStayActive("ButtonPress"));
	}

	[Theory]
	[InlineData(Follow.followBehaviour.sameWorldPosition, 3, 1, 0, 0)]
	[InlineData(Follow.followBehaviour.sameLocalPosition, 2, 1, 0, 0)]
	[InlineData(Follow.followBehaviour.followMovement, 2, 0, 0, 0)]
	[InlineData(Follow.followBehaviour.followRotation, 0, 0, 0, 90)]
	public void FollowCopiesItsTargetByMode(Follow.followBehaviour mode, float x, float y, float z, float yaw)
	{
		// After the move the leader is at world (3,1,0). Under its parent at (1,0,0) that is local
		// (2,1,0). These are the values the sameWorldPosition and sameLocalPosition rows expect.
		GameObject parent = Make("Parent", null, new Vector3(1, 0, 0));
		GameObject leader = Make("Leader", parent.transform, new Vector3(1, 0, 0));
		parent.SetActive(true);
		GameObject go = Make("Follower");
		Follow follow = go.AddComponent<Follow>();
		(follow.behaviour, follow.objectToFollow) = (mode, leader);
		if (mode == Follow.followBehaviour.followMovement) follow.directionToFollow = new Vector3(1, 0, 1);
		go.SetActive(true);
		Host.Frame();
		if (mode == Follow.followBehaviour.followMovement) Assert.Equal(Vector3.zero, go.transform.position);
		// The follower is reset to the origin with no rotation, so every row measures from the
		// same start.
		go.transform.position = Vector3.zero;
		go.transform.rotation = Quaternion.identity;
		Host.Frame();
		leader.transform.position = new Vector3(3, 1, 0);
		leader.transform.Rotate(0, 90, 0);
		Host.Frame();
		Assert.Equal(new Vector3(x, y, z), go.transform.position);
		Assert.Equal(yaw, go.transform.eulerAngles.y, 3);
	}

	[Fact]
	public void SpinShakerAndScaleDimensionMoveTheirObject()
	{
		GameObject go = Make("Toy");
		Spin spin = go.AddComponent<Spin>();
		(spin.spinSpeed, spin.direction) = (90, RealDraggable.Axis.Y);
		ScaleDimension scale = go.AddComponent<ScaleDimension>();
		(scale.axis, scale.scale) = (RealDraggable.Axis.X, 2);
		Shaker shaker = Make("Shaken").AddComponent<Shaker>();
		go.SetActive(true);
		Host.Frames(15);
		// A spin speed of 90 over 15 frames, half a second, gives 45 degrees. The scale assertion
		// that follows runs without a frame, so Scale takes effect during the call.
		Assert.Equal(45f, go.transform.eulerAngles.y, 2);
		((Scalable)scale).Scale(0.5f, null);
		Assert.Equal(2f, go.transform.localScale.x);

		// The shaker is driven by calling DoUpdate after each frame. Its offset from myPos stays
		// within the 0.2 passed to StartShake. Sixteen frames, past the 0.5 also passed, bring it
		// back exactly to myPos.
		shaker.myPos = new Vector3(1, 0, 0);
		shaker.StartShake(0.5f, 0.2f);
		shaker.DoUpdate(shaker.gameObject);
		Assert.InRange((shaker.transform.localPosition - shaker.myPos).magnitude, 0, 0.2f);
		for (int i = 0; i < 16; i++) {
			Host.Frame();
			shaker.DoUpdate(shaker.gameObject);
		}
		Assert.Equal(shaker.myPos, shaker.transform.localPosition);
	}

	static CameraMotion Rig(bool followPlayer)
	{
		// Three presets along X: the player X thresholds -1, 0.5 and 1.5 pick camera X 0, 4 and 8,
		// with orthographic sizes 3, 4 and 5.
		GameObject go = Make("Rig", null, new Vector3(0, 10, 0));
		Camera cam = Make("Cam", go.transform, go.transform.position).AddComponent<Camera>();
		cam.orthographicSize = 3;
		CameraMotion rig = go.AddComponent<CameraMotion>();
		(rig.direction, rig.basedOnPlayerMovement) = (RealDraggable.Axis.X, followPlayer);
		(rig.playerPositions, rig.camPositions, rig.camSizes) = (new[] { -1f, 0.5f, 1.5f }, new[] { 0f, 4f, 8f }, new[] { 3f, 4f, 5f });
		go.SetActive(true);
		return rig;
	}

	[Fact]
	public void CameraFollowsThePlayersThresholds()
	{
		Started();
		CameraMotion rig = Rig(true);
		Host.Frames(31);
		Assert.Equal(0f, rig.transform.position.x);
		// After the walk the player is past the last threshold, so the rig settles on the third
		// preset: x = 8 and size 5.
		ClickAt(At(2, 0).GetPosition());
		Host.Frames(60);
		Assert.Equal(8f, rig.transform.position.x, 3);
		Assert.Equal(5f, rig.GetComponentInChildren<Camera>().orthographicSize);
	}

	[Fact]
	public void CameraStepsItsPresetsAndWraps()
	{
		CameraMotion rig = Rig(false);
		Host.Frame();
		((Triggerable)rig).Trigger(null);
		Host.Frames(3);
		Assert.InRange(rig.transform.position.x, 0.01f, 3.99f);
		Host.Frames(28);
		Assert.Equal(4f, rig.transform.position.x, 3);
		Assert.Equal(4f, rig.GetComponentInChildren<Camera>().orthographicSize);
		((Triggerable)rig).Untrigger(null);
		((Triggerable)rig).Untrigger(null);
		// From preset 1, two Untriggers step back to preset 0 and then wrap to the last preset: x
		// = 8 and size 5.
		Host.Frames(31);
		Assert.Equal(8f, rig.transform.position.x, 3);
		Assert.Equal(5f, rig.GetComponentInChildren<Camera>().orthographicSize);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void CamBlitsThroughItsGhostMaterialOrCopies(bool ghost)
	{
		GameObject go = Make("Main Camera");
		go.AddComponent<Camera>();
		Cam cam = go.AddComponent<Cam>();
		if (ghost) {
			cam.ghostCam = Make("Ghost Camera").AddComponent<Camera>();
			cam.ppGhostShader = Host.AddShader("Hidden/Ghost");
		}
		go.SetActive(true);
		Host.Frame();
		// With a ghost camera and shader, the last blit uses a material built on ppGhostShader,
		// with the ghost camera's target texture as _GhostTex. Without them the blit carries no
		// material.
		Assert.Equal(DepthTextureMode.Depth, go.GetComponent<Camera>().depthTextureMode);
		Assert.Equal(ghost, Host.lastBlit.material != null);
		if (ghost) {
			Assert.Same(cam.ghostCam.targetTexture, Host.lastBlit.material.GetTexture("_GhostTex"));
			Assert.Same(cam.ppGhostShader, Host.lastBlit.material.shader);
		}

		((Triggerable)cam).Trigger(null);
		// Triggering shakes the camera's local position, which is back at zero after 16 more
		// frames.
		Host.Frame();
		Assert.NotEqual(Vector3.zero, go.transform.localPosition);
		Host.Frames(16);
		Assert.Equal(Vector3.zero, go.transform.localPosition);
	}
}
