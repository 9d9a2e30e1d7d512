/*
 * Runs the opening with a collecting log and expects a result of 3, the title card and level-end
 * lines, and Level and UnlockedLevel both saved as 2.
 */
using UnityEngine;
using Xunit;

public class OpeningTests : World
{
	[Fact]
	public void OpeningWalksToTheGoalAndLoadsTheNextScene()
	{
		var log = new System.Collections.Generic.List<string>();
		Assert.Equal(3, Opening.Run(log.Add));
		Assert.Contains("Title card: World 1, Level 1", log);
		Assert.Contains("Level ends", log);
		Assert.Equal(2, PlayerPrefs.GetInt("Level"));
		Assert.Equal(2, PlayerPrefs.GetInt("UnlockedLevel"));
	}
}
