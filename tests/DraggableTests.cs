/*
 * Tests the drag pieces on the started level 2. A simulated pointer is moved one frame at a time,
 * and each test then checks node occupancy, body colour, playing sounds, the input lock and where
 * the piece ends up. Piece builds every piece the same way: a root with a Rigidbody, then a body
 * child at a chosen world point with a collider, a renderer and a ColorChanger. The component
 * under test is added last and configured through setUp before activation. PointAt, Drag and
 * Release share the static pointer field, so Release always lets go wherever the last PointAt left
 * the pointer. Started adds a SoundManager whose clips carry the same names that Sounds assigns,
 * which is what lets Playing find them.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The draggable pieces, on the started level 2.
public class DraggableTests : World
{
	/// <summary>
	/// Each body's ColorChanger is given this colour, so tests read a body showing it as held and
	/// any other colour as let go.
	/// </summary>
	static readonly Color Grabbed = new Color(1, 0, 0);
	/// <summary>
	/// Screen position of the last PointAt. Release lifts the pointer here, so letting go happens
	/// exactly where the drag ended.
	/// </summary>
	static Vector3 pointer;

	/// <summary>The started level 2 with the pieces' one-second sounds.</summary>
	static new void Started()
	{
		// This method hides World.Started, so the base setup has to be called by its class name; a
		// bare Started() here would call this method again.
		World.Started();
		GameObject go = Make("Sounds");
		SoundManager sounds = go.AddComponent<SoundManager>();
		sounds.soundGroupings = new[] { new SoundManager.SoundGrouping {
			// Each clip lasts one second and is named after its sound, and Playing matches on that
			// clip name.
			sounds = Array.ConvertAll(new[] { "Grab", "Drag", "During", "Release", "Click", "Hit" },
				n => new SoundManager.SoundWithoutVariance { name = n, clip = Host.MakeClip(n, 1) }),
			soundsWithVariance = new SoundManager.SoundWithVariance[0] } };
		go.SetActive(true);
	}

	/// <summary>
	/// Looks through the pool's children, inactive ones included, for sources currently playing a
	/// clip with the given name. The array length shows how many copies of that sound are running.
	/// </summary>
	static AudioSource[] Playing(string name) =>
		Opening.pool.GetComponentsInChildren<AudioSource>(true).Where(s => s.isPlaying && s.clip && s.clip.name == name).ToArray();

	/// <summary>
	/// Converts a world point to the screen, sets the pointer as held or not, and runs a frame, so
	/// the game sees each pointer position in a frame of its own.
	/// </summary>
	static void PointAt(Vector3 world, bool held)
	{
		pointer = Opening.ScreenPoint(world);
		Host.SetPointer(pointer.x, pointer.y, held);
		Host.Frame();
	}

	/// <summary>Presses on from, moves the held pointer to to in steps, a frame each.</summary>
	static void Drag(Vector3 from, Vector3 to, int steps = 5)
	{
		PointAt(from, true);
		// With the default five steps, a drag from (1,0,1) to (0,0,1) visits x 0.8, 0.6, 0.4, 0.2
		// and 0 after the press frame, which makes six frames in all.
		for (int i = 1; i <= steps; i++) PointAt(Vector3.Lerp(from, to, (float)i / steps), true);
	}

	static void Release(int frames = 30)
	{
		// Letting go runs 30 frames by default so the piece has time to settle; some tests pass
		// more frames, and the click test passes 1.
		Host.SetPointer(pointer.x, pointer.y, false);
		Host.Frames(frames);
	}

	/// <summary>A piece whose first child, the body, stands at the world point body with a collider, a renderer and a ColorChanger.</summary>
	static T Piece<T>(Vector3 root, Vector3 body, Action<T> setUp = null) where T : Component
	{
		// The box is 0.8 wide and 1 tall, with its centre raised 0.5, so it rests on the body's
		// position. setUp runs before SetActive so the fields are set before the component starts,
		// and one frame runs before the piece is returned.
		GameObject go = Make(typeof(T).Name, null, root);
		go.AddComponent<Rigidbody>();
		GameObject b = Make("Body", go.transform, body);
		BoxCollider box = b.AddComponent<BoxCollider>();
		(box.center, box.size) = (new Vector3(0, 0.5f, 0), new Vector3(0.8f, 1, 0.8f));
		b.AddComponent<MeshRenderer>();
		b.AddComponent<ColorChanger>().color = Grabbed;
		T piece = go.AddComponent<T>();
		setUp?.Invoke(piece);
		go.SetActive(true);
		Host.Frame();
		return piece;
	}

	/// <summary>
	/// Assigns the five sound names a RealDraggable plays, matching the clip names registered in
	/// Started.
	/// </summary>
	static void Sounds(RealDraggable d) =>
		(d.grabSound, d.startDragSound, d.duringSound, d.releaseDragSound, d.releaseClickSound) = ("Grab", "Drag", "During", "Release", "Click");

	/// <summary>
	/// Reads the body's material colour, which is where ColorChanger shows Grabbed.
	/// </summary>
	static Color BodyColor(Component piece) => piece.transform.GetChild(0).GetComponent<Renderer>().material.color;

	[Fact]
	public void NormalPieceStepsToTheNextFreeNodeAndSnapsOntoIt()
	{
		Started();
		Recorder arrived = Record(At(0, 1));
		// The piece starts on node (1,1). Dragging one unit toward x 0 should hand occupancy to
		// (0,1) while the piece is still held; the body's snap to (0,0,1) is checked only after
		// release.
		RealNormalDraggable piece = Piece<RealNormalDraggable>(Vector3.zero, At(1, 1).GetPosition(), Sounds);
		Assert.Same(piece.gameObject, At(1, 1).GetOccupiedBy());
		Drag(new Vector3(1, 0, 1), new Vector3(0, 0, 1));
		Assert.Equal(Grabbed, BodyColor(piece));
		Assert.True(GameController.GetInputDisabled());
		Assert.Single(Playing("Grab"));
		Assert.Single(Playing("During"));
		Assert.Same(piece.gameObject, At(0, 1).GetOccupiedBy());
		Assert.Null(At(1, 1).GetOccupiedBy());
		Release();
		Assert.NotEqual(Grabbed, BodyColor(piece));
		Assert.False(GameController.GetInputDisabled());
		Assert.Single(Playing("Release"));
		Assert.Empty(Playing("During"));
		Assert.Equal(new Vector3(0, 0, 1), piece.transform.GetChild(0).position);
		Assert.Equal(new[] { "T" }, arrived.calls);
	}

	[Fact]
	public void NormalPieceLeansOnThePlayerAndPutsItInDanger()
	{
		Started();
		// The player stands on (0,0), so dragging this piece toward x 0.2 is expected to make it
		// lean rather than step, and to put the player in danger. After 60 frames from release the
		// piece should be upright again.
		RealNormalDraggable piece = Piece<RealNormalDraggable>(Vector3.zero, At(1, 0).GetPosition());
		Animator player = Player.GetPlayer().GetComponentInChildren<Animator>();
		At(1, 1).SetOccupiedBy(Make("Rock"));
		Drag(new Vector3(1, 0, 0), new Vector3(0.2f, 0, 0));
		Assert.True(player.GetBool("isInDanger"));
		// It leans toward the player, on its -x side.
		Assert.True(piece.transform.GetChild(0).up.x < 0);
		Assert.Same(piece.gameObject, At(1, 0).GetOccupiedBy());
		Release(60);
		Assert.False(player.GetBool("isInDanger"));
		Assert.Equal(Vector3.zero, piece.transform.GetChild(0).eulerAngles);
	}

	[Fact]
	public void NormalPieceKeptWhenItsNodeGoesMidLeanStraightensOnRelease()
	{
		Started();
		// With disappearOnNodeRemove off, the piece should stay active when its node is turned off
		// mid-lean, and should still straighten after release.
		RealNormalDraggable piece = Piece<RealNormalDraggable>(Vector3.zero, At(1, 0).GetPosition(), p => p.disappearOnNodeRemove = false);
		At(1, 1).SetOccupiedBy(Make("Rock"));
		Drag(new Vector3(1, 0, 0), new Vector3(0.2f, 0, 0));
		At(1, 0).gameObject.SetActive(false);
		Release(60);
		Assert.True(piece.gameObject.activeSelf);
		Assert.Equal(Vector3.zero, piece.transform.GetChild(0).eulerAngles);
	}

	[Fact]
	public void NormalPieceHidesWithItsNodeAndComesBack()
	{
		Started();
		// With default settings the piece is expected to follow its node's active state both ways,
		// and to keep its occupancy of (1,1) while hidden.
		RealNormalDraggable piece = Piece<RealNormalDraggable>(Vector3.zero, At(1, 1).GetPosition());
		At(1, 1).gameObject.SetActive(false);
		Assert.False(piece.gameObject.activeSelf);
		Assert.Same(piece.gameObject, At(1, 1).GetOccupiedBy());
		At(1, 1).gameObject.SetActive(true);
		Assert.True(piece.gameObject.activeSelf);
	}

	[Fact]
	public void ClickWithoutDragActivatesTheTileUnderThePiece()
	{
		Started();
		Piece<RealNormalDraggable>(Vector3.zero, At(1, 1).GetPosition(), d => d.additionalNodesToClick = At(1, 1).transform);
		// The pointer is pressed and released one frame later without moving, which the piece
		// should take as a click that is passed on to the tile named in additionalNodesToClick.
		PointAt(new Vector3(1, 0, 1), true);
		Release(1);
		// The piece cuts the edges of the node it stands on, so the tile's activation fails there.
		Assert.True(Opening.pool.transform.GetChild(16).gameObject.activeSelf);
		Assert.False(Opening.pool.transform.GetChild(8).gameObject.activeSelf);
	}

	[Theory]
	[InlineData(false, false)]
	[InlineData(true, true)]
	[InlineData(false, true)]
	public void PieceDragsOnlyWhenAllowed(bool withPlayer, bool triggered)
	{
		// The piece should move only when the player is not standing on its node and it has not
		// been triggered. MakeNode places a node on the body so the player can be forced onto it.
		Started();
		RealFloatingDraggable piece = Piece<RealFloatingDraggable>(new Vector3(1, 0, -1), new Vector3(1, 0, -1), d => {
			(d.axis, d.minRelPos, d.maxRelPos, d.canMoveWithPlayer) = (RealDraggable.Axis.X, -1, 1, false);
			MakeNode(new Vector3(1, 0, -1), d.transform.GetChild(0));
		});
		if (withPlayer) Player.ForceCurrentNode(piece.GetComponentInChildren<Node>());
		if (triggered) ((Triggerable)piece).Trigger(null);
		Drag(new Vector3(1, 0, -1), new Vector3(2, 0, -1));
		bool moves = !withPlayer && !triggered;
		Assert.Equal(moves, GameController.GetInputDisabled());
		// When the piece is free to move, the test expects 0.8 along x after the five-step drag
		// toward x 2. Otherwise it expects 0.
		Assert.Equal(moves ? 0.8f : 0, piece.myPos.x, 3);
	}

	[Theory]
	[InlineData(true, 0.399f, 0)]
	[InlineData(false, 0.999f, 1)]
	public void FloatingPieceSlidesToItsLimitOrABlockerAndRoundsOnRelease(bool blocked, float held, float settled)
	{
		Started();
		// The blocker stands at x 1.4. When it is active, the slide should stop at 0.399; when it
		// is not, the slide should stop at 0.999, just short of maxRelPos 1.
		GameObject blocker = Make("Blocker", null, new Vector3(1.4f, 0, -1));
		blocker.SetActive(blocked);
		Light lamp = Make("Lamp").AddComponent<Light>();
		// With ratio 1, the lamp's range is expected to track the piece's offset one for one, on
		// top of 10.
		lamp.gameObject.AddComponent<ScalingLight>().ratio = 1;
		lamp.gameObject.SetActive(true);
		RealFloatingDraggable piece = Piece<RealFloatingDraggable>(new Vector3(1, 0, -1), new Vector3(1, 0, -1), d => {
			(d.axis, d.minRelPos, d.maxRelPos, d.sideHitSound) = (RealDraggable.Axis.X, -1, 1, "Hit");
			(d.blockers, d.scaleOnDrag) = (new[] { blocker }, new[] { lamp.gameObject });
			Sounds(d);
		});
		Drag(new Vector3(1, 0, -1), new Vector3(3, 0, -1));
		Assert.Equal(held, piece.myPos.x, 3);
		Assert.Equal(10 + held, lamp.range, 3);
		Assert.NotEmpty(Playing("Hit"));
		Release();
		// Release rounds the offset to a whole unit, so 0.399 settles at 0 and 0.999 at 1.
		Assert.Equal(settled, piece.myPos.x, 3);
		Assert.Equal(10 + settled, lamp.range, 3);
	}

	/// <summary>Turns the held pointer about centre from angle 0 to degrees, in 10 degree steps, at radius 0.3.</summary>
	static void Turn(Vector3 centre, float degrees)
	{
		PointAt(centre + new Vector3(0.3f, 0, 0), true);
		// Turning 60 degrees visits the pointer at 0, 10, 20 and so on up to 60, a frame each,
		// which is seven frames including the start.
		for (float a = 10; a <= degrees; a += 10) {
			PointAt(centre + 0.3f * new Vector3(Mathf.Cos(a * Mathf.Deg2Rad), 0, Mathf.Sin(a * Mathf.Deg2Rad)), true);
		}
	}

	[Theory]
	[InlineData(60, 270)]
	[InlineData(40, 0)]
	public void RotatingPieceTurnsWithThePointerAndSettlesOnItsLockAngle(float turned, float settled)
	{
		Started();
		RealDraggableRotate piece = Piece<RealDraggableRotate>(Vector3.zero, new Vector3(1, 0, -1));
		Turn(new Vector3(1, 0, -1), turned);
		// The turn counts from the first frame the pointer moved, 10 degrees in.
		Assert.Equal(370 - turned, piece.transform.GetChild(0).eulerAngles.y, 1);
		// A 60 degree turn is held at 310, which is 50 degrees in, and settles at 270. A 40 degree
		// turn is held at 330 and settles back at 0.
		Release(90);
		Assert.Equal(settled, piece.transform.GetChild(0).eulerAngles.y, 3);
	}

	[Theory]
	[InlineData(false, 1, 1)]
	[InlineData(true, 1, 2)]
	[InlineData(true, 1.2f, 2, 0)]
	public void InvertedPieceMovesItsPartsByTheirScales(bool shadowLocked, float first, float second, float roundTo = 1)
	{
		Started();
		Light light = Make("Light", null, new Vector3(0, 1, -2)).AddComponent<Light>();
		light.enabled = false;
		light.gameObject.SetActive(true);
		// Each part sits at local x 0 and 2 under the root. The first relation has the default
		// scale. The second has scale -1 and the range 0 to 4.
		GameObject go = Make("Inverted", null, new Vector3(0, 0, -2));
		go.AddComponent<Rigidbody>();
		foreach (float x in new[] { 0f, 2f }) {
			BoxCollider box = Make("Part", go.transform, new Vector3(x, 0, -2)).AddComponent<BoxCollider>();
			(box.center, box.size) = (new Vector3(0, 0.5f, 0), new Vector3(0.8f, 1, 0.8f));
		}
		InvertedDraggable piece = go.AddComponent<InvertedDraggable>();
		piece.relations = new[] {
			new InvertedDraggable.Relation { minRelPos = -2, maxRelPos = 2, triggerOnDrag = new GameObject[0] },
			new InvertedDraggable.Relation { scale = -1, minRelPos = 0, maxRelPos = 4, lockWithShadow = shadowLocked, triggerOnDrag = new GameObject[0] },
		};
		(piece.roundTo, piece.lights) = (roundTo, new[] { light.gameObject });
		go.SetActive(true);
		Host.Frame();
		Drag(new Vector3(0, 0, -2), new Vector3(1.2f, 0, -2));
		Release();
		// A drag of 1.2 moves the first part to 1 when roundTo is 1, and leaves it at 1.2 when
		// roundTo is 0. The scale -1 part drops from 2 to 1, unless it has lockWithShadow and only
		// the disabled light, in which case the test expects it to stay at 2.
		Assert.Equal(first, go.transform.GetChild(0).localPosition.x, 3);
		Assert.Equal(second, go.transform.GetChild(1).localPosition.x, 3);
	}

	[Fact]
	public void OldRotatingPieceTurnsAndSettlesOnARightAngle()
	{
		Started();
		DraggableRotate piece = Piece<DraggableRotate>(Vector3.zero, new Vector3(1, 0, -1), d => (d.grabSound, d.duringSound) = ("Grab", "During"));
		// The turn stops at 80 degrees, and after 90 frames the old component is expected to
		// settle on the right angle 270.
		Turn(new Vector3(1, 0, -1), 80);
		Assert.Equal(Grabbed, BodyColor(piece));
		Assert.NotEmpty(Playing("Grab"));
		Release(90);
		Assert.Equal(270f, piece.transform.GetChild(0).eulerAngles.y, 3);
		Assert.NotEqual(Grabbed, BodyColor(piece));
		Assert.True(TakenSourcesStayActive("Hit"));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void RotatingPieceAboutTheForwardAxisTurnsWithThePointer(bool old)
	{
		Started();
		(Camera.main.transform.position, Camera.main.transform.rotation) = (new Vector3(1, 0, -10), Quaternion.identity);
		Component piece = old
			? Piece<DraggableRotate>(Vector3.zero, new Vector3(1, 0, -1), d => d.rotateIn = Vector3.forward)
			: Piece<RealDraggableRotate>(Vector3.zero, new Vector3(1, 0, -1), d => d.axis = RealDraggable.Axis.Z);
		// The camera's orthographicSize is half the view height in world units, so this gives the
		// pixels per world unit, which converts the 0.3 radius to pixels.
		float pixelsPerUnit = Opening.SCREEN_HEIGHT / 2f / Camera.main.orthographicSize;
		// The pointer turns anticlockwise on screen, from x toward y, about the body.
		for (float a = 30; a <= 90; a += 10) {
			Host.SetPointer(Opening.SCREEN_WIDTH / 2f + 0.3f * Mathf.Cos(a * Mathf.Deg2Rad) * pixelsPerUnit, Opening.SCREEN_HEIGHT / 2f + 0.3f * Mathf.Sin(a * Mathf.Deg2Rad) * pixelsPerUnit, true);
			Host.Frame();
		}
		// Sweeping the pointer from 30 to 90 degrees anticlockwise should tilt the body's right
		// vector upward.
		Assert.True(piece.transform.GetChild(0).right.y > 0.3f);
	}

	[Fact]
	public void OldFloatingPieceSlidesWithinItsLimitsAndRounds()
	{
		Started();
		floatingDraggable piece = Piece<floatingDraggable>(new Vector3(1, 0, -1), new Vector3(1, 0, -1), d => {
			(d.moveIn, d.minRelPos, d.maxRelPos, d.duringSound) = (Vector3.right, new Vector3(-1, 0, 0), new Vector3(1, 0, 0), "During");
		});
		// Dragging two units right should clamp the body at its maxRelPos of 1.
		Drag(new Vector3(1, 0, -1), new Vector3(3, 0, -1));
		Assert.Equal(1f, piece.transform.GetChild(0).localPosition.x, 3);
		// The second drag starts where the body now stands, at x 2, and moves back 0.6 to an
		// offset of 0.4. Release then rounds that offset to 0.
		Drag(new Vector3(2, 0, -1), new Vector3(1.4f, 0, -1));
		Release();
		Assert.Equal(0f, piece.transform.GetChild(0).localPosition.x, 3);
		Assert.True(TakenSourcesStayActive("Hit"));
	}
}
