/*
 * Links three nodes one unit apart into a path from a to c. Disabling the middle node cuts the
 * path at once. Re-enabling it needs a frame before the path returns.
 */
using UnityEngine;
using Xunit;

public class NodeGraphTests : World
{
	[Fact]
	public void BoundariesJoinARowAndRejoinAfterReEnable()
	{
		Node a = MakeNode(new Vector3(0, 0, 0)), b = MakeNode(new Vector3(1, 0, 0)), c = MakeNode(new Vector3(2, 0, 0));
		foreach (Node n in new[] { a, b, c }) n.gameObject.SetActive(true);
		Host.Frame();
		Assert.True(Node.TestPathTo(a, c));

		b.gameObject.SetActive(false);
		Assert.False(Node.TestPathTo(a, c));

		b.gameObject.SetActive(true);
		Host.Frame();
		Assert.True(Node.TestPathTo(a, c));
	}
}
