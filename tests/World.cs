using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The game keeps static state (singletons, Node's lists), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh host for each test; scene objects are built with the example's builders, as a loaded
/// scene would hold them.
/// </summary>
public abstract class World
{
	protected World()
	{
		Host.Reset();
		Node.EndLevel();
		Boundary.EndLevel();
	}

	/// <summary>An inactive root (or a child, active under it): set fields, then activate.</summary>
	public static GameObject Make(string name, Transform parent = null, Vector3 position = default) => Opening.Make(name, parent, position);

	/// <summary>The start scene (GlobalController, managers, UI), after its first frame.</summary>
	public static void StartScene()
	{
		Host.SetScreen(Opening.SCREEN_WIDTH, Opening.SCREEN_HEIGHT);
		Opening.BuildStartScene();
		Host.Frame();
	}

	/// <summary>Fills scene index with fill whenever it loads; returns the indices loaded, in order.</summary>
	public static List<int> OnLoad(int index, Action fill)
	{
		var loaded = new List<int>();
		SceneManager.sceneLoaded += (scene, mode) => {
			loaded.Add(scene.buildIndex);
			if (scene.buildIndex == index) fill();
		};
		return loaded;
	}

	/// <summary>Loads scene index, filled by fill, and runs its first frame.</summary>
	public static void Load(int index, Action fill)
	{
		OnLoad(index, fill);
		SceneManager.LoadScene(index);
		Host.Frames(2);
	}

	/// <summary>The opening's level 2, started from the start scene, title card still up.</summary>
	public static void Level2()
	{
		StartScene();
		Load(2, Opening.BuildLevelScene);
	}

	/// <summary>Level 2 after the tap: the player free on (0, 0) of the 3 by 2 grid.</summary>
	public static void Started()
	{
		Level2();
		Opening.ui.HideTitleCard(false);
	}

	/// <summary>The opening level's node at grid place (x, z).</summary>
	public static Node At(int x, int z) => Opening.nodes[new Opening.Vector2Int(x, z)];

	public static Node MakeNode(Vector3 pos, Transform parent = null) => Opening.MakeNode("Node " + pos, parent, pos);

	/// <summary>Active nodes at the given places, under one root, joined from the next frame.</summary>
	public static Node[] Grid(params Vector3[] places)
	{
		GameObject root = Make("Grid");
		Node[] nodes = Array.ConvertAll(places, p => MakeNode(p, root.transform));
		root.SetActive(true);
		return nodes;
	}

	/// <summary>An active Recorder (or a child of parent).</summary>
	public static Recorder MakeRecorder(string name = "Target", Transform parent = null)
	{
		GameObject go = Make(name, parent);
		Recorder r = go.AddComponent<Recorder>();
		if (parent == null) go.SetActive(true);
		return r;
	}

	/// <summary>A button on the node of the started level 2, aimed at a Recorder; set it up, then it starts next frame.</summary>
	public static (Trigger, Recorder) Button(Node node)
	{
		Recorder target = MakeRecorder();
		Trigger button = Make("Button", node.transform, node.transform.position).AddComponent<Trigger>();
		button.triggeredObjects.Add(target.gameObject);
		node.trigger = button;
		return (button, target);
	}

	/// <summary>A button on the node that, pressed again and released, reaches a Recorder.</summary>
	public static Recorder Record(Node node)
	{
		var (button, recorder) = Button(node);
		button.triggersMultiple = button.untrigger = true;
		return recorder;
	}

	/// <summary>A press and release of the pointer over a world point, through the level's camera.</summary>
	public static void ClickAt(Vector3 world)
	{
		Vector3 p = Opening.ScreenPoint(world);
		Host.SetPointer(p.x, p.y, true);
		Host.Frame();
		Host.SetPointer(p.x, p.y, false);
		Host.Frame();
	}

	/// <summary>Takes every free pooled source for the sound, then runs a frame: true when all are still active.</summary>
	public static bool TakenSourcesStayActive(string sound)
	{
		var taken = new List<AudioSource>();
		for (AudioSource s; (s = SoundManager.GetAudioSource(sound)) != null;) taken.Add(s);
		Host.Frame();
		return taken.TrueForAll(s => s.gameObject.activeSelf);
	}

	public static void Set(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

	public static T Get<T>(object target, string field) =>
		(T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
}

/// <summary>A target that notes each Trigger ("T") and Untrigger ("U") it receives.</summary>
public class Recorder : MonoBehaviour, Triggerable
{
	public List<string> calls = new List<string>();
	public void Trigger(GameObject triggeredBy) => calls.Add("T");
	public void Untrigger(GameObject triggeredBy) => calls.Add("U");
}
