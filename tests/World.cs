using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The game keeps static state (singletons, Node's lists), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds scene objects as a loaded scene would hold them, on a fresh host for each test.
/// </summary>
public abstract class World
{
	protected World()
	{
		Host.Reset();
		Node.EndLevel();
		Boundary.EndLevel();
	}

	/// <summary>An inactive object, so fields can be set before Awake; Activate wakes it.</summary>
	public static GameObject Make(string name, Transform parent = null, Vector3 position = default)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		if (parent != null) go.transform.SetParent(parent);
		go.transform.position = position;
		return go;
	}

	/// <summary>A node at pos: a centre child, then a boundary half a unit out on each side.</summary>
	public static Node MakeNode(Vector3 pos, Transform parent = null)
	{
		GameObject go = Make("Node", parent, pos);
		Make("Center", go.transform, pos).SetActive(true);
		foreach (Vector3 d in new[] { Vector3.right, Vector3.left, Vector3.forward, Vector3.back }) {
			GameObject b = Make("Boundary", go.transform, pos + d * 0.5f);
			b.AddComponent<Boundary>();
			b.SetActive(true);
		}
		return go.AddComponent<Node>();
	}

	public static void Set(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

	public static T Get<T>(object target, string field) =>
		(T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
}
