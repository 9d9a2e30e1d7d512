/*
 * Tests the menu side of the game: the uiController's title cards, start prompt and sliding
 * screens, the level select with its progress markers and swipe between worlds, the main menu
 * camera that moves between world positions, and three small UI effects. BuildLevelSelect and
 * BuildMainMenu assemble scenes by hand and leave their main objects in static fields for the
 * asserts. Input is faked through Host with keys, pointer positions and frame steps, and
 * AssertShownAlone checks which CanvasGroup is the one interactable screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The uiController, level select, main menu, UI effects.
public class MenuTests : World
{
	/// <summary>
	/// Short alias for the uiController that Opening builds.
	/// </summary>
	static uiController Ui => Opening.ui;

	static void AssertShownAlone(CanvasGroup shown)
	{
		foreach (CanvasGroup g in Ui.GetComponentsInChildren<CanvasGroup>(true)) {
			// movingButtons is left out; every other group must be interactable exactly when it is
			// the shown one.
			if (g != Ui.movingButtons) Assert.Equal(g == shown, g.interactable);
		}
	}

	[Fact]
	public void UiStartShowsTapToStartAloneAndFadesItIn()
	{
		Host.SetScreen(Opening.SCREEN_WIDTH, Opening.SCREEN_HEIGHT);
		Opening.BuildStartScene();
		// A music label is added so the test can see the "Music" text applied at start.
		Ui.musicTexts = new[] { Make("MusicLabel", Ui.transform).AddComponent<Text>() };
		// With a half-second wait the prompt stays hidden through the first 15 frames and is fully
		// in by frame 60.
		Ui.tapToStart.GetComponent<UI_RevealAfterSeconds>().waitingPeriodInSeconds = 0.5f;
		Host.Frame();
		AssertShownAlone(Ui.tapToStart);
		Assert.Equal(("Music", "Tap to Start"), (Ui.musicTexts[0].text, Ui.tapToStartTexts[0].text));
		Assert.Equal(0f, Ui.tapToStart.alpha);
		Host.Frames(15);
		Assert.Equal(0f, Ui.tapToStart.alpha);
		Host.Frames(45);
		Assert.Equal(1f, Ui.tapToStart.alpha);
	}

	[Fact]
	public void TitleCardShowsTheLevelOrTheCutsceneCard()
	{
		StartScene();
		// Index 9 is a level, so the level card fills with World 2 and Level 3, uses number sprite
		// 2, and keeps tapToStart interactable beside it.
		uiController.ShowTitleCard(9);
		Text[] card = Ui.levelTitleCard.GetComponentsInChildren<Text>();
		Assert.Equal(("World 2", "Level 3"), (card[0].text, card[1].text));
		Assert.Same(Ui.numberTextures[2], Ui.titlecardNumberImage.sprite);
		Assert.True(Ui.levelTitleCard.interactable && Ui.tapToStart.interactable && !Ui.cutsceneTitleCard.interactable);

		// Index 5 is a cutscene, so its own card takes over and the level card stops being
		// interactable.
		uiController.ShowTitleCard(5);
		card = Ui.cutsceneTitleCard.GetComponentsInChildren<Text>();
		Assert.Equal(("World 1", "Level 4"), (card[0].text, card[1].text));
		Assert.True(Ui.cutsceneTitleCard.interactable && !Ui.levelTitleCard.interactable);

		uiController.ShowInCutsceneUI();
		AssertShownAlone(Ui.inCutsceneUserInterface);
		uiController.ShowInGameUI();
		AssertShownAlone(Ui.level);
	}

	[Fact]
	public void ExtraScreenSlidesInOverTheButtonsAndBack()
	{
		StartScene();
		Ui.ShowSettingsScreen();
		Assert.True(Ui.settings.interactable && !Ui.support.interactable);
		// After 20 frames the settings screen is between its off-screen x of 800 and 0; by 46
		// frames it is in place and the buttons have slid to -800.
		Host.Frames(20);
		Assert.InRange(Ui.settings.transform.position.x, 1, 799);
		Host.Frames(26);
		Assert.Equal((0f, -800f), (Ui.settings.transform.position.x, Ui.movingButtons.transform.position.x));

		// Passing false slides both back over the same time.
		Ui.ShowSettingsScreen(false);
		Host.Frames(46);
		Assert.Equal((800f, 0f), (Ui.settings.transform.position.x, Ui.movingButtons.transform.position.x));
	}

	static LevelSelectManager manager;
	static GameObject[] worlds;
	static GameObject quad1;

	/// <summary>A canvas per world (by default one per world of the data), each a name label and ten levels of three markers (locked, current, finished).</summary>
	static void BuildLevelSelect(int count = 4)
	{
		GameObject root = Make("LevelSelect");
		// Orthographic cameras; main serves the swiper, while cam1 and cam2 go to the manager.
		Camera Cam(string name) {
			Camera c = Make(name, root.transform).AddComponent<Camera>();
			c.orthographic = true;
			return c;
		}
		Camera main = Cam("Main"), cam1 = Cam("Cam1"), cam2 = Cam("Cam2");
		GameObject canvas = Opening.Make("Canvas", root.transform, rect: true);
		canvas.AddComponent<Canvas>();
		((RectTransform)canvas.transform).sizeDelta = new Vector2(800, 600);
		worlds = new GameObject[count];
		for (int w = 0; w < worlds.Length; w++) {
			worlds[w] = Make("World " + w, root.transform);
			worlds[w].AddComponent<alignQuadToCamera>().cam = cam1;
			Make("Name", worlds[w].transform).AddComponent<Text>();
			for (int j = 1; j <= 10; j++) {
				GameObject level = Make("Level " + j, worlds[w].transform);
				// Marker 0 marks a locked level, 1 the current one and 2 a finished one.
				for (int k = 0; k < 3; k++) Make("Marker " + k, level.transform).AddComponent<CanvasGroup>();
			}
		}
		quad1 = Make("Quad1", root.transform);
		quad1.AddComponent<alignQuadToCamera>().cam = cam1;
		manager = Make("Manager", root.transform).AddComponent<LevelSelectManager>();
		manager.mainCam = main;
		manager.cam1 = cam1;
		manager.cam2 = cam2;
		manager.canvas = canvas.GetComponent<Canvas>();
		manager.shadowTriangle = Opening.Make("Shadow", canvas.transform, rect: true);
		manager.canvases = worlds;
		manager.lockedWorldCanvasGroup = Make("Locked", root.transform).AddComponent<CanvasGroup>();
		// The locked group holds a Lock and a Label child.
		Make("Lock", manager.lockedWorldCanvasGroup.transform);
		Make("Label", manager.lockedWorldCanvasGroup.transform);
		manager.upArrow = Make("Up", root.transform).AddComponent<CanvasGroup>();
		manager.downArrow = Make("Down", root.transform).AddComponent<CanvasGroup>();
		GameObject swiperObject = Make("Swiper", root.transform, new Vector3(0, 0, 5));
		// A 20 by 20 collider gives the swipe pointer something to hit.
		swiperObject.AddComponent<BoxCollider>().size = new Vector3(20, 20, 1);
		LevelSelectSwiper swiper = swiperObject.AddComponent<LevelSelectSwiper>();
		swiper.cam = main;
		swiper.quad1 = quad1;
		swiper.quad2 = Make("Quad2", root.transform, new Vector3(0, 0, 3));
		// The tag makes main the camera Camera.main returns.
		main.tag = "MainCamera";
		root.SetActive(true);
	}

	/// <summary>The level select (scene 20) on saved progress: the furthest level is 18, the fifth of world 2.</summary>
	static void LevelSelect()
	{
		// UnlockedLevel 18 is the furthest reached, so levels before it show finished and 18 shows
		// current.
		PlayerPrefs.SetInt("UnlockedLevel", 18);
		StartScene();
		Load(20, () => BuildLevelSelect());
	}

	/// <summary>
	/// The Name label is child 0, so level indexes are one-based: Marker(2, 5, 1) reads the current
	/// marker of the fifth level of worlds[2].
	/// </summary>
	static float Marker(int world, int level, int marker) => worlds[world].transform.GetChild(level).GetChild(marker).GetComponent<CanvasGroup>().alpha;

	[Fact]
	public void LevelSelectMarksProgressAndLocksTheNextWorld()
	{
		LevelSelect();
		Assert.Equal(("World 2", "World 4"), (worlds[1].GetComponentInChildren<Text>().text, worlds[3].GetComponentInChildren<Text>().text));
		// Level 1 of worlds[1] and level 4 of worlds[2] are finished, level 5 of worlds[2] is
		// current, and level 1 of worlds[3] is locked.
		Assert.Equal((0f, 0f, 1f), (Marker(1, 1, 0), Marker(1, 1, 1), Marker(1, 1, 2)));
		Assert.Equal((0f, 0f, 1f), (Marker(2, 4, 0), Marker(2, 4, 1), Marker(2, 4, 2)));
		Assert.Equal((0f, 1f, 0f), (Marker(2, 5, 0), Marker(2, 5, 1), Marker(2, 5, 2)));
		Assert.Equal((1f, 0f, 0f), (Marker(3, 1, 0), Marker(3, 1, 1), Marker(3, 1, 2)));
		// Level 6 of worlds[0] shows no lock marker and level 6 of worlds[3] no current marker.
		Assert.False(worlds[0].transform.GetChild(6).GetChild(0).gameObject.activeSelf);
		Assert.False(worlds[3].transform.GetChild(6).GetChild(1).gameObject.activeSelf);
		// The locked-world overlay sits under worlds[3], the first world past the progress, and
		// the down arrow is hidden while the first world is in view.
		Assert.Same(worlds[3].transform, manager.lockedWorldCanvasGroup.transform.parent);
		Assert.Equal(0f, manager.downArrow.alpha);
		Assert.Equal(new Vector3(7.5f, 10, 1), quad1.transform.localScale);
	}

	static void SwipeUp()
	{
		// Presses at the canvas centre, then moves 20 pixels a frame down the screen's y axis, a
		// 100-pixel drag with the pointer still held; callers release it.
		Host.SetPointer(400, 300, true);
		Host.Frame();
		for (int y = 280; y >= 200; y -= 20) {
			Host.SetPointer(400, y, true);
			Host.Frame();
		}
	}

	[Fact]
	public void LevelSelectWithTheLastWorldUnlockedLocksNoneAndSwipesNoFurther()
	{
		PlayerPrefs.SetInt("Level", 18);
		PlayerPrefs.SetInt("UnlockedLevel", 18);
		StartScene();
		Load(20, () => BuildLevelSelect(3));
		// With only three worlds the current level lies in the last one, so no world is locked and
		// a swipe leaves the current world at 2.
		Assert.Equal((0f, 1f, 0f), (Marker(2, 5, 0), Marker(2, 5, 1), Marker(2, 5, 2)));
		SwipeUp();
		Host.SetPointer(400, 200, false);
		Host.Frames(30);
		Assert.Equal(2, LevelSelectManager.GetCurrentWorld());
	}

	[Fact]
	public void LevelSelectSwipeUpSettlesOnTheNextWorld()
	{
		LevelSelect();
		SwipeUp();
		// While dragging, the shadow triangle turns with the swipe.
		Assert.NotEqual(0f, manager.shadowTriangle.transform.eulerAngles.z);
		Host.SetPointer(400, 200, false);
		// After release the view settles within 30 frames on world 1: cam1 moves to x = -5 and the
		// down arrow shows.
		Host.Frames(30);
		Assert.Equal(1, LevelSelectManager.GetCurrentWorld());
		Assert.Equal(-5f, manager.cam1.transform.position.x);
		Assert.Equal(1f, manager.downArrow.alpha);
		Assert.True(quad1.transform.position.z < 3);
	}

	static MainMenuCam menu;

	static void BuildMainMenu()
	{
		GameObject root = Make("MainMenu");
		menu = Make("Camera", root.transform).AddComponent<MainMenuCam>();
		for (int i = 0; i < 9; i++) {
			// Positions are 10 apart on x, so the camera's x shows which one it is at; only worlds
			// 0 and 1 are unlocked, and three of the four forest levels.
			menu.CAM_POSITION[i] = Make("Position " + i, root.transform, new Vector3(10 * i, 5, 0));
			menu.TABLEAUS[i] = Make("Tableau " + i, root.transform);
			menu.WORLD_NAMES[i] = "World " + i;
			menu.TEXT_COLORS[i] = new Color(i / 10f, 0, 0);
		}
		menu.worldUnlockedStates = new[] { true, true, false, false, false, false, false, false, false };
		menu.WorldUI = Make("WorldUI", root.transform).AddComponent<CanvasGroup>();
		menu.LockedUI = Make("LockedUI", root.transform).AddComponent<CanvasGroup>();
		menu.WorldName = Make("WorldName", root.transform).AddComponent<Text>();
		menu.ChapterName = Make("ChapterName", root.transform).AddComponent<Text>();
		menu.shadowRight = (RectTransform)Opening.Make("Shadow", root.transform, rect: true).transform;
		for (int i = 0; i < 4; i++) {
			menu.forestLevels[i] = Make("Forest " + i, root.transform).AddComponent<SelectLevel>();
			menu.forestLevels[i].isLevelUnlocked = i < 3;
		}
		root.SetActive(true);
	}

	static void Press(KeyCode key)
	{
		Host.SetKey(key, true);
		Host.Frame();
		// The release is seen only on the caller's next frame.
		Host.SetKey(key, false);
	}

	[Fact]
	public void MainMenuArrowsSweepAndMoveBetweenWorlds()
	{
		StartScene();
		var loaded = OnLoad(1, Opening.BuildLoadingScene);
		BuildMainMenu();
		Host.Frame();
		// The camera starts at position 1, x = 10, on an unlocked world.
		Assert.Equal((10f, "World 1", 1f), (menu.transform.position.x, menu.WorldName.text, menu.WorldUI.alpha));
		Press(KeyCode.RightArrow);
		// Going right runs the shadow sweep first: five frames in it is part way and the camera
		// has not moved.
		Host.Frames(5);
		Assert.InRange(menu.shadowRight.anchorMin.x, 0.01f, 0.99f);
		Assert.Equal(10f, menu.transform.position.x);
		// When the sweep ends the camera is at world 2, which is locked, so the locked UI shows
		// and the chapter colour is that world's 0.2 red.
		Host.Frames(11);
		Assert.Equal((20f, "World 2", 0f, 1f), (menu.transform.position.x, menu.WorldName.text, menu.WorldUI.alpha, menu.LockedUI.alpha));
		Assert.Equal(new Color(0.2f, 0, 0), menu.ChapterName.color);
		Assert.Equal(1f, menu.shadowRight.anchorMin.x);

		Press(KeyCode.LeftArrow);
		// Going left moves back at once, with no sweep.
		Assert.Equal((10f, 1f), (menu.transform.position.x, menu.WorldUI.alpha));
		// Entering world 1 hides its tableau and the world UI and shows only the unlocked forest
		// levels.
		menu.EnterWorld();
		Assert.False(menu.TABLEAUS[1].activeSelf);
		Assert.Equal(0f, menu.WorldUI.alpha);
		Assert.Equal(new[] { true, true, true, false }, System.Array.ConvertAll(menu.forestLevels, l => l.GetLevelUnlocked()));
		Assert.Equal(new[] { true, true, true, false }, System.Array.ConvertAll(menu.forestLevels, l => l.gameObject.activeSelf));
		// Settings sends the camera to position 0, and a left arrow there keeps it at 0.
		menu.SettingsButtonClick();
		Assert.Equal((0f, "World 0"), (menu.transform.position.x, menu.WorldName.text));
		Host.Frame();
		Press(KeyCode.LeftArrow);
		Assert.Equal(0, menu.currentCameraPosition);

		// The third forest level is build index 4, reached through the forest's loading scene.
		menu.forestLevels[2].GoToMyLevel();
		Host.Frames(3);
		Assert.Equal(new[] { 1, 4 }, loaded);
	}

	[Fact]
	public void UiEffectsFlickerOscillateAndReveal()
	{
		GameObject root = Make("Effects");
		UI_Flicker flicker = root.AddComponent<UI_Flicker>();
		flicker.flickeringImage = Make("Image", root.transform).AddComponent<Image>();
		(flicker.alphaMinimum, flicker.alphaMaximum, flicker.flickerCooldown) = (0.2f, 0.4f, 0.1f);
		UI_Oscillate oscillate = root.AddComponent<UI_Oscillate>();
		oscillate.oscillatingImage = (RectTransform)Opening.Make("Ring", root.transform, rect: true).transform;
		(oscillate.minimumDiameter, oscillate.maximumDiameter, oscillate.oscillateCooldown) = (2, 3, 0.1f);
		UI_RevealAfterSeconds reveal = root.AddComponent<UI_RevealAfterSeconds>();
		reveal.appearingCanvasGroup = root.AddComponent<CanvasGroup>();
		reveal.waitingPeriodInSeconds = 1;
		root.SetActive(true);
		// Reset starts the one-second wait after activation.
		reveal.Reset();

		Host.Frames(2);
		Color c = flicker.flickeringImage.color;
		// The flicker changes only alpha on a black colour; the ring scales x and y alike and
		// keeps z at 1.
		Assert.Equal((0f, 0f, 0f), (c.r, c.g, c.b));
		Assert.InRange(c.a, 0.2f, 0.4f);
		Vector3 s = oscillate.oscillatingImage.localScale;
		Assert.InRange(s.x, 2, 3);
		Assert.Equal((s.x, 1f), (s.y, s.z));
		Assert.Equal(0f, reveal.appearingCanvasGroup.alpha);
		// About 1.2 s in, the group has begun to appear; Stop then takes it back to 0 within 40
		// frames.
		Host.Frames(34);
		Assert.InRange(reveal.appearingCanvasGroup.alpha, 0.01f, 0.5f);
		reveal.Stop();
		Host.Frames(40);
		Assert.Equal(0f, reveal.appearingCanvasGroup.alpha);
	}
}
