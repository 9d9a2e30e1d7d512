/*
 * Drives the game's opening from the start scene to the end of the first level, logging each step
 * through the callback given to Run. Run resets the host and registers a sceneLoaded handler that
 * builds the loading scene for index 1 and the level scene for index 2. It then builds the start
 * scene, starts a level through GlobalController, dismisses the title card and clicks the goal
 * tile. Each Build method creates its objects inactive through Make and activates its roots last,
 * so fields are wired before those components wake. The static fields keep the objects the builds
 * create, for Run to reach.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the host's part of the game's opening, as Unity would: builds each scene's objects in code
/// (engine scene files are not written), calls the buttons, sends the pointer and runs frames.
/// </summary>
public static class Opening
{
	/// <summary>
	/// Run gives the host this screen size, and ScreenPoint reads these constants rather than
	/// Screen, so the two must stay equal.
	/// </summary>
	public const int SCREEN_WIDTH = 800, SCREEN_HEIGHT = 600;
	/// <summary>
	/// Orthographic half-height of the level camera in world units, shared with ScreenPoint: 600 /
	/// 2 / 3 gives 100 pixels per world unit.
	/// </summary>
	const float CAMERA_SIZE = 3;

	/// <summary>
	/// Set by BuildStartScene; game and pool are set by BuildLevelScene. Each build overwrites
	/// them.
	/// </summary>
	public static uiController ui;
	public static GlobalController global;
	public static GameController game;
	public static PoolManager pool;
	/// <summary>
	/// Level nodes by grid cell. The dictionary is static, so BuildLevelScene clears it before
	/// filling it again.
	/// </summary>
	public static Dictionary<Vector2Int, Node> nodes = new Dictionary<Vector2Int, Node>();

	/// <summary>
	/// A grid key of x and z. As a struct, its default equality compares the fields, so a freshly
	/// made key finds the stored node.
	/// </summary>
	public struct Vector2Int
	{
		public int x, z;
		public Vector2Int(int x, int z) { this.x = x; this.z = z; }
	}

	/// <summary>The start scene through to the scene after the first level; returns that scene's index.</summary>
	public static int Run(Action<string> log)
	{
		// Reset clears sceneLoaded, so it must come before the handler is added below, or the
		// handler would be dropped.
		Host.Reset();
		Node.EndLevel();
		// Empties the shared boundary list, so boundaries left from a previous run cannot join the
		// new ones.
		Boundary.EndLevel();
		Host.SetScreen(SCREEN_WIDTH, SCREEN_HEIGHT);
		// The host raises this at the end of the frame in which a load takes effect, after the old
		// root objects are destroyed. The new scene's objects are built here.
		SceneManager.sceneLoaded += (scene, mode) => {
			log("Scene " + scene.buildIndex + " loaded");
			if (scene.buildIndex == 1) BuildLoadingScene();
			if (scene.buildIndex == 2) BuildLevelScene();
		};

		log("Scene 0 loaded");
		BuildStartScene();
		// The first frame sends Start to the start scene's behaviours.
		Host.Frame();

		log("Tap to Start");
		global.LoadLevelInstance();
		// Allows up to 10 frames for the change through the loading scene. If scene 2 is not
		// reached, the run stops and returns whichever scene is active.
		if (!Host.FramesUntilScene(2, 10)) return SceneManager.GetActiveScene().buildIndex;
		// One more frame, so the level's new objects get Start.
		Host.Frame();

		// Both Text children come from TitleCard, which creates WorldName before LevelName. Find
		// searches inactive children too.
		Text[] card = Find("LevelTitleCard").GetComponentsInChildren<Text>();
		log("Title card: " + card[0].text + ", " + card[1].text);
		log("Tap");
		ui.HideTitleCard(false);
		Host.Frame();

		// The goal node, which BuildLevelScene gives the level-end trigger.
		Node goal = nodes[new Vector2Int(2, 1)];
		log("Click on the goal tile");
		Vector3 p = ScreenPoint(goal.GetPosition());
		// The button goes down here, and the next Frame sees it. That frame's raycast from the
		// camera through this point hits the goal's tile and sends OnMouseDown. Releasing before
		// the loop makes the loop's first frame send OnMouseUp to the same tile.
		Host.SetPointer(p.x, p.y, true);
		Host.Frame();
		Host.SetPointer(p.x, p.y, false);

		Node reached = Player.GetCurrentNode();
		// Runs at most 600 frames, which is 20 seconds of game time at 1/30 s per frame and time
		// scale 1. It stops early once the level scene is left.
		for (int i = 0; i < 600 && SceneManager.GetActiveScene().buildIndex == 2; i++) {
			Host.Frame();
			// Checked again after the frame, because a scene change during the frame destroys the
			// level and the player.
			if (SceneManager.GetActiveScene().buildIndex == 2 && Player.GetCurrentNode() != reached) {
				reached = Player.GetCurrentNode();
				log("Player reached node " + reached.name);
				if (reached == goal) log("Level ends");
			}
		}
		// Both keys read 0 when nothing was saved, since Host.Reset cleared PlayerPrefs at the
		// start.
		log("Saved progress: Level " + PlayerPrefs.GetInt("Level") + ", UnlockedLevel " + PlayerPrefs.GetInt("UnlockedLevel"));
		return SceneManager.GetActiveScene().buildIndex;
	}

	/// <summary>Where a world point shows on screen, through the level's top-down camera.</summary>
	public static Vector3 ScreenPoint(Vector3 world)
	{
		// Assumes the level camera's straight-down view and never reads its rotation: world x maps
		// to screen x, and world z maps to screen y. For the goal at (2, 0, 1) with the camera at
		// (1, 10, 0.5), x = 400 + 1 * 100 = 500 and y = 300 + 0.5 * 100 = 350.
		Camera cam = Camera.main;
		float pixelsPerUnit = SCREEN_HEIGHT / 2f / CAMERA_SIZE;
		return new Vector3(SCREEN_WIDTH / 2f + (world.x - cam.transform.position.x) * pixelsPerUnit,
			SCREEN_HEIGHT / 2f + (world.z - cam.transform.position.z) * pixelsPerUnit, 0);
	}

	static GameObject Find(string name)
	{
		// Includes inactive objects. The first match by name wins, and null is returned when none
		// matches.
		foreach (Transform t in ui.GetComponentsInChildren<Transform>(true)) {
			if (t.name == name) return t.gameObject;
		}
		return null;
	}

	/// <summary>An inactive object, so its fields can be set before it wakes.</summary>
	public static GameObject Make(string name, Transform parent = null, Vector3 position = default, bool rect = false)
	{
		var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		go.SetActive(false);
		if (parent != null) go.transform.SetParent(parent);
		go.transform.position = position;
		// With a parent, the object is set active and wakes once its parent chain is active.
		// Without one, it stays inactive until the caller activates it.
		go.SetActive(parent != null);
		return go;
	}

	static CanvasGroup Group(string name, Transform parent) => Make(name, parent, rect: true).AddComponent<CanvasGroup>();

	/// <summary>A title card: a group with a world and a level label and a reveal.</summary>
	static CanvasGroup TitleCard(string name, Transform parent)
	{
		CanvasGroup card = Group(name, parent);
		Make("WorldName", card.transform, rect: true).AddComponent<Text>();
		Make("LevelName", card.transform, rect: true).AddComponent<Text>();
		GameObject reveal = Make("Reveal", card.transform);
		// Deactivated again so that appearingCanvasGroup is set before the component wakes,
		// whatever the parent's state.
		reveal.SetActive(false);
		reveal.AddComponent<UI_RevealAfterSeconds>().appearingCanvasGroup = card;
		reveal.SetActive(true);
		return card;
	}

	public static void BuildStartScene()
	{
		GameObject root = Make("StartScene");
		global = Make("GlobalController", root.transform).AddComponent<GlobalController>();
		Make("TerrainManager", root.transform).AddComponent<TerrainManager>();
		Make("FXMachine", root.transform).AddComponent<FXMachine>();
		SoundManager sound = Make("SoundManager", root.transform).AddComponent<SoundManager>();
		sound.soundGroupings = new[] { new SoundManager.SoundGrouping {
			name = "SFX",
			sounds = new[] {
				new SoundManager.SoundWithoutVariance { name = "LevelComplete", clip = Host.MakeClip("LevelComplete", 1.5f) },
				new SoundManager.SoundWithoutVariance { name = "ButtonPress", clip = Host.MakeClip("ButtonPress", 0.3f) },
			},
			soundsWithVariance = new SoundManager.SoundWithVariance[0],
		} };

		EventSystem events = Make("EventSystem").AddComponent<EventSystem>();
		GameObject canvas = Make("Canvas", rect: true);
		canvas.AddComponent<Canvas>();
		ui = canvas.AddComponent<uiController>();
		ui.eventSystem = events;
		ui.inGameUserInterface = Group("InGame", canvas.transform);
		ui.inCutsceneUserInterface = Group("InCutscene", canvas.transform);
		ui.movingButtons = Group("MovingButtons", canvas.transform);
		ui.level = Group("Level", canvas.transform);
		ui.levelPauseMenu = Group("PauseMenu", canvas.transform);
		ui.support = Group("Support", canvas.transform);
		ui.pictures = Group("Pictures", canvas.transform);
		ui.settings = Group("Settings", canvas.transform);
		ui.levelTitleCard = TitleCard("LevelTitleCard", canvas.transform);
		ui.cutsceneTitleCard = TitleCard("CutsceneTitleCard", canvas.transform);
		ui.tapToStart = Group("TapToStart", canvas.transform);
		// The same deactivate, add, set and reactivate order as in TitleCard, so the reveal's
		// group is set before it wakes.
		ui.tapToStart.gameObject.SetActive(false);
		ui.tapToStart.gameObject.AddComponent<UI_RevealAfterSeconds>().appearingCanvasGroup = ui.tapToStart;
		ui.tapToStart.gameObject.SetActive(true);
		ui.tapToStartTexts = new[] { Make("TapToStartLabel", ui.tapToStart.transform, rect: true).AddComponent<Text>() };
		ui.titlecardNumberImage = Make("Number", ui.levelTitleCard.transform, rect: true).AddComponent<Image>();
		ui.numberTextures = new Sprite[10];
		// Index i holds the sprite named for number i + 1, so index 0 is "Number 1".
		for (int i = 0; i < ui.numberTextures.Length; i++) ui.numberTextures[i] = new Sprite { name = "Number " + (i + 1) };

		// These three roots were made without parents and so are still inactive. Activating them
		// last wakes their components only after every field above is set.
		root.SetActive(true);
		events.gameObject.SetActive(true);
		canvas.SetActive(true);
	}

	public static void BuildLoadingScene()
	{
		Make("LoadingScene").AddComponent<LoadingSceneController>().gameObject.SetActive(true);
	}

	/// <summary>A 3 by 2 grid of nodes; the player starts at (0, 0), the goal at (2, 1) ends the level.</summary>
	public static void BuildLevelScene()
	{
		GameObject root = Make("Level");
		GameObject prefabs = Make("Prefabs", root.transform);
		// Keeps the templates inactive even after the root wakes. Their behaviours then get no
		// Start or Update, and the host steps no particle systems on them.
		prefabs.SetActive(false);
		GameObject sourcePrefab = Make("AudioSource", prefabs.transform);
		sourcePrefab.AddComponent<AudioSource>();

		// Placed over the grid's middle at x 1, z 0.5, and looking straight down after the 90
		// degree turn about x. With size 3 it shows 6 units high and 8 wide at 800 by 600,
		// covering all six nodes.
		GameObject cam = Make("Main Camera", root.transform, new Vector3(1, 10, 0.5f));
		cam.tag = "MainCamera";
		cam.transform.rotation = Quaternion.Euler(90, 0, 0);
		Camera camera = cam.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = CAMERA_SIZE;

		Light light = Make("Light", root.transform, new Vector3(1, 3, 0.5f)).AddComponent<Light>();
		game = Make("GameController", root.transform).AddComponent<GameController>();
		game.allLights = new[] { light };

		MusicManager music = Make("MusicManager", root.transform).AddComponent<MusicManager>();
		music.audioSourcePrefab = sourcePrefab;
		music.defaultTrack = new MusicManager.MusicTrack { name = "Theme", attackClip = Host.MakeClip("ThemeAttack", 2), loopClip = Host.MakeClip("ThemeLoop", 8) };

		pool = Make("PoolManager", root.transform).AddComponent<PoolManager>();
		pool.objectsInPool = new[] { sourcePrefab, ClickEffect("ClickWalk", prefabs.transform), ClickEffect("ClickFail", prefabs.transform), ClickEffect("ClickWait", prefabs.transform) };
		// Four sizes for the four pooled templates above, in the same order.
		pool.poolSizes = new byte[] { 8, 8, 8, 8 };

		nodes.Clear();
		GameObject grid = Make("Grid", root.transform);
		// Nodes sit at (x, 0, z), one unit apart, so facing boundaries meet. Node 0,0's right
		// boundary at (0.5, 0, 0) stands where Node 1,0's left one does, and Boundary.Connect
		// joins them.
		for (int x = 0; x < 3; x++) {
			for (int z = 0; z < 2; z++) {
				nodes[new Vector2Int(x, z)] = MakeNode("Node " + x + "," + z, grid.transform, new Vector3(x, 0, z));
			}
		}
		Node goal = nodes[new Vector2Int(2, 1)];
		goal.trigger = Make("LevelEnd", goal.transform, goal.transform.position).AddComponent<Trigger>();
		goal.trigger.triggerLevelEnd = true;

		GameObject player = Make("Player", root.transform, nodes[new Vector2Int(0, 0)].GetPosition());
		Make("Model", player.transform, player.transform.position).AddComponent<Animator>();
		Make("Lantern", player.transform, player.transform.position + Vector3.up).AddComponent<Light>().range = 2;
		player.AddComponent<Player>();

		// Activating the root last means each Boundary looks up its parent Node in Awake only
		// after every Node component has been added.
		root.SetActive(true);
	}

	/// <summary>A click effect: a particle system that switches its object off when it has played, freeing it for its pool.</summary>
	static GameObject ClickEffect(string name, Transform parent)
	{
		GameObject go = Make(name, parent);
		ParticleSystem.MainModule main = go.AddComponent<ParticleSystem>().main;
		(main.stopAction, main.duration) = (ParticleSystemStopAction.Disable, 0.5f);
		return go;
	}

	/// <summary>A node: a centre child, a boundary on each side and a clickable tile.</summary>
	public static Node MakeNode(string name, Transform parent, Vector3 pos)
	{
		GameObject go = Make(name, parent, pos);
		Make("Center", go.transform, pos);
		foreach (Vector3 d in new[] { Vector3.right, Vector3.left, Vector3.forward, Vector3.back }) {
			Make("Boundary", go.transform, pos + d * 0.5f).AddComponent<Boundary>();
		}
		GameObject tile = Make("Tile", go.transform, pos);
		// One unit square, so the tiles cover the grid without gaps. The host's click ray hits
		// this collider, and neither the tile nor its parents has a Rigidbody, so the tile itself
		// gets the mouse messages.
		tile.AddComponent<BoxCollider>().size = new Vector3(1, 0.1f, 1);
		tile.AddComponent<ClickDetector>();
		// Added after the children, so the Node is already on the object when they wake.
		return go.AddComponent<Node>();
	}
}
