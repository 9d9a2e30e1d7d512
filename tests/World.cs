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

	public static Node MakeNode(Vector3 pos, Transform parent = null) => Opening.MakeNode("Node " + pos, parent, pos);

	public static void Set(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

	public static T Get<T>(object target, string field) =>
		(T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
}
