using System.Reflection;
using UnityEngine;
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

	public static Node MakeNode(Vector3 pos, Transform parent = null) => Opening.MakeNode("Node " + pos, parent, pos);

	public static void Set(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

	public static T Get<T>(object target, string field) =>
		(T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
}
