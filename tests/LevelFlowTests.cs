/*
 * Drives the game's level flow end to end through the shared World harness: level and world names
 * from the shipped data or a supplied TextAsset, settings toggles kept in PlayerPrefs, scene
 * loading by build index, the start and end of a level, timed input locks, pausing and cutscene
 * playback. Most tests first build a start scene, then load a build index with a callback that
 * populates it, and advance time with Host.Frame or Host.Frames before asserting. The waits assume
 * about thirty frames a second: the half-second input lock still holds after 14 frames and is gone
 * after 16. Static GlobalController state carries between calls, so several tests set it before
 * loading.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Level data, settings, loading, a level's life, cutscenes.
public class LevelFlowTests : World
{
	/// <summary>
	/// With json left null the controller reads the shipped level data; a given TextAsset is read
	/// instead, as the two data tests expect.
	/// </summary>
	static GlobalController MakeGlobal(TextAsset json = null)
	{
		GameObject go = Make("GlobalController");
		GlobalController global = go.AddComponent<GlobalController>();
		global.levelDataJson = json;
		go.SetActive(true);
		return global;
	}

	[Fact]
	public void LevelDataFromTheShippedFile()
	{
		MakeGlobal();
		GlobalController.LevelInfo info = GlobalController.GetLevelInfo(8);
		// Names are one-based text while worldNumber and levelNum count from zero, so index 8
		// reads World 2, Level 2 with numbers 1 and 1.
		Assert.Equal(("World 2", 1, "Level 2", 1, false), (info.worldName, info.worldNumber, info.levelName, info.levelNum, info.isCutscene));
		Assert.True(GlobalController.GetLevelInfo(5).isCutscene);
		// An index past the data gives empty info rather than throwing, shown by the null world
		// name at 20.
		Assert.Null(GlobalController.GetLevelInfo(20).worldName);
		Assert.Equal("World 4", GlobalController.GetWorldName(3));
		Assert.Equal("Tap to Start", GlobalController.GetAdditionalText("Tap to Start"));
	}

	[Fact]
	public void LevelDataFromTheTextAssetFirst()
	{
		// One world with offset 1 and two level names; the asserts expect index 2 to be a cutscene
		// and index 3 to carry the second name, Crossing.
		MakeGlobal(new TextAsset("{\"levelData\": [{\"worldName\": [{\"language\": \"English\", \"value\": \"Dunes\"}], \"offset\": 1," +
			"\"levelNames\": [{\"names\": [{\"language\": \"English\", \"value\": \"Intro\"}]}, {\"names\": [{\"language\": \"English\", \"value\": \"Crossing\"}]}]}]," +
			"\"additionalText\": []}"));
		Assert.Equal("Dunes", GlobalController.GetWorldName(0));
		Assert.True(GlobalController.GetLevelInfo(2).isCutscene);
		Assert.Equal("Crossing", GlobalController.GetLevelInfo(3).levelName);
	}

	[Fact]
	public void MissingLevelDataLogsAnError()
	{
		string path = Application.streamingAssetsPath;
		TextWriter console = Console.Out;
		var output = new StringWriter();
		try {
			// A streaming assets path to a folder that does not exist makes the load fail, and the
			// captured console lets the logged error be checked.
			Application.streamingAssetsPath = Path.Combine(Path.GetTempPath(), "no-such-folder");
			Console.SetOut(output);
			Assert.Null(JsonLoader.LoadLevelData().levelData);
		} finally {
			Application.streamingAssetsPath = path;
			Console.SetOut(console);
		}
		Assert.Contains("Cannot load game data!", output.ToString());
	}

	[Theory]
	[InlineData("ToggleMusicEnabled", "MusicEnabled")]
	[InlineData("ToggleSFXEnabled", "SFXEnabled")]
	[InlineData("TogglePerformance", "PerformanceMode")]
	public void SettingsButtonSwapsItsMarksAndPersists(string button, string key)
	{
		StartScene();
		GameObject go = Opening.Make(button, Opening.ui.transform, rect: true);
		GameObject check = Opening.Make("Checkmark", go.transform, rect: true), x = Opening.Make("X", go.transform, rect: true);
		x.SetActive(false);
		// Performance mode defaults to off and the two audio switches to on when no pref is saved
		// yet.
		bool before = PlayerPrefs.GetInt(key, key == "PerformanceMode" ? 0 : 1) > 0;
		// The toggle is expected to act on the selected button, swapping its Checkmark and X
		// children.
		Opening.ui.eventSystem.SetSelectedGameObject(go);

		// Reflection calls the toggle by name so one theory covers all three buttons.
		typeof(uiController).GetMethod(button).Invoke(Opening.ui, null);

		Assert.False(check.activeSelf);
		Assert.True(x.activeSelf);
		Assert.Equal(!before, PlayerPrefs.GetInt(key) > 0);
		// The statics are forced back on before a fresh GlobalController reads the prefs, so the
		// asserts show the values came from PlayerPrefs; starting from default prefs, music and
		// sound end off with volume 0 and performance ends on.
		GlobalController.musicEnabled = GlobalController.sfxEnabled = true;
		MakeGlobal();
		if (key == "MusicEnabled") Assert.Equal((false, 0), (GlobalController.musicEnabled, (int)GlobalController.musicVolume));
		if (key == "SFXEnabled") Assert.Equal((false, 0), (GlobalController.sfxEnabled, (int)GlobalController.sfxVolume));
		if (key == "PerformanceMode") Assert.True(GlobalController.performanceMode);
	}

	[Fact]
	public void PlayingSoundsAndMusicFollowTheVolume()
	{
		Level2();
		AudioSource sound = SoundManager.PlaySound("ButtonPress");
		AudioSource music = Get<AudioSource>(MusicManager._instance, "defaultAudioSource");
		// Sound effects play at 0.7 and music at 1 while enabled; one frame after both toggles
		// each source is silent.
		Assert.Equal(0.7f, sound.volume);
		Assert.Equal(1f, music.volume);

		GlobalController.ToggleSFX();
		GlobalController.ToggleMusic();
		Host.Frame();
		Assert.Equal((0f, 0f), (sound.volume, music.volume));
	}

	[Theory]
	[InlineData("GlobalController", 8, new[] { 6, 8 })]
	[InlineData("EndController", 2, new[] { 1, 2 })]
	[InlineData("LevelSelectManager", 7, new[] { 6, 7 })]
	[InlineData("GlobalController", 0, new int[0])]
	public void LoadingGoesThroughTheNearestLoadingScene(string caller, int level, int[] scenes)
	{
		StartScene();
		// Records every build index loaded from now on; the handler builds a loading scene
		// whenever index 1, 6 or 13 loads, and the expected lists show level 8 reached via 6, a
		// replay of level 2 via 1, level 7 via 6, and level 0 loading nothing.
		var loaded = OnLoad(-1, null);
		SceneManager.sceneLoaded += (scene, mode) => {
			if (scene.buildIndex == 1 || scene.buildIndex == 6 || scene.buildIndex == 13) Opening.BuildLoadingScene();
		};
		GameObject go = Make(caller);
		if (caller == "GlobalController") GlobalController.LoadLevel(level);
		if (caller == "EndController") go.AddComponent<EndController>().PlayAgain();
		if (caller == "LevelSelectManager") go.AddComponent<LevelSelectManager>().LoadLevel(level);
		// Three frames give the loading scene time to forward to its target.
		Host.Frames(3);
		Assert.Equal(scenes, loaded);
	}

	[Fact]
	public void LoadingSceneBelowTheTargetForwardsToTheNextIndex()
	{
		StartScene();
		// With current level 3, below the loading scene at index 6, the loading scene forwards to
		// index 7 rather than a level under it.
		GlobalController.currentLevel = 3;
		Load(6, Opening.BuildLoadingScene);
		Assert.Equal(7, SceneManager.GetActiveScene().buildIndex);
	}

	[Fact]
	public void LevelStartSavesProgressThatOnlyGrows()
	{
		StartScene();
		Load(19, () => { });
		GlobalController.HandleLevelStart();
		// The first start writes 19 to both keys.
		Assert.Equal((19, 19), (PlayerPrefs.GetInt("Level"), PlayerPrefs.GetInt("UnlockedLevel")));
		Load(4, () => { });
		GlobalController.HandleLevelStart();
		// Starting level 4 after 19 updates Level but keeps UnlockedLevel at its maximum 19, which
		// maps to world 2 and level 5 within it.
		Assert.Equal((4, 19), (PlayerPrefs.GetInt("Level"), PlayerPrefs.GetInt("UnlockedLevel")));
		Assert.Equal((2, 5), ((int)GlobalController.unlockedWorld, GlobalController.unlockedLevelNumberWithinWorld));
		// A fresh controller restores the current and maximum level from the saved prefs.
		MakeGlobal();
		Assert.Equal((4, 19), (GlobalController.currentLevel, GlobalController.maxLevel));
	}

	/// <summary>
	/// Reaches the level's light by walking from the node at grid cell (0, 0) up to its root.
	/// </summary>
	static Light LevelLight() => At(0, 0).transform.root.GetComponentInChildren<Light>();

	[Fact]
	public void LevelStartsLockedThenFadesItsLightsIn()
	{
		Level2();
		Light light = LevelLight();
		Assert.True(Opening.ui.levelTitleCard.interactable);
		Assert.True(GameController.GetPlayerDisabled());
		// While the title card is up the player is locked and the light starts at range 0 and
		// intensity 0.5.
		Assert.Equal((0f, 0.5f), (light.range, light.intensity));

		Opening.ui.HideTitleCard(false);
		Assert.False(GameController.GetPlayerDisabled());
		Assert.Equal(1f, Opening.ui.level.alpha);
		// Half a second after the card hides, the light has come part way in, to range 2.5 and
		// intensity 0.625.
		Host.Frames(15);
		Assert.Equal(2.5f, light.range, 3);
		Assert.Equal(0.625f, light.intensity, 3);
	}

	[Theory]
	[InlineData("EndLevelInstance", 21, 3)]
	[InlineData("EndLevelInstance", 4, 1)]
	[InlineData("RestartLevel", 21, 2)]
	[InlineData("LoadLevelSelect", 21, 20)]
	public void LevelEndLocksInputFadesOutAndLoadsTheNextScene(string call, int sceneCount, int next)
	{
		Level2();
		// The overridden scene count changes what follows: with 21 scenes ending level 2 goes to
		// 3, with 4 it goes to 1; restart reloads 2 and the level select is index 20.
		SceneManager.sceneCountInBuildSettings = sceneCount;
		Opening.ui.HideTitleCard(false);
		// Sixty frames let the opening fade run its course before the level ends.
		Host.Frames(60);
		if (call == "EndLevelInstance") Opening.game.EndLevelInstance();
		else typeof(uiController).GetMethod(call).Invoke(Opening.ui, null);

		// Input locks at once; a second later the light reads range 5 and scene 2 is still active,
		// and only 31 more frames bring in the next scene.
		Assert.True(GameController.GetInputDisabled());
		Host.Frames(30);
		Assert.Equal(5f, LevelLight().range, 2);
		Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
		Host.Frames(31);
		Assert.Equal(next, SceneManager.GetActiveScene().buildIndex);
	}

	[Fact]
	public void TimedLocksReleaseAfterTheirTime()
	{
		Started();
		// Input is locked for 0.5 s and the player for 1 s; each lock is checked just before and
		// just after its time runs out.
		GameController.DisableInput(0.5f);
		GameController.DisablePlayer(1f);
		Host.Frames(14);
		Assert.True(GameController.GetInputDisabled());
		Host.Frames(2);
		Assert.False(GameController.GetInputDisabled());
		Assert.True(GameController.GetPlayerDisabled());
		Host.Frames(15);
		Assert.False(GameController.GetPlayerDisabled());
	}

	[Fact]
	public void PauseShowsTheMenuLocksInputAndHalvesTheVolume()
	{
		Started();
		Opening.ui.SetLevelPaused(true);
		// Pausing shows the pause menu, hides the level UI and halves AudioListener.volume;
		// unpausing reverses all three and unlocks input.
		Assert.Equal((1f, 0f, 0.5f), (Opening.ui.levelPauseMenu.alpha, Opening.ui.level.alpha, AudioListener.volume));
		Assert.True(GameController.GetInputDisabled());
		Opening.ui.SetLevelPaused(false);
		Assert.Equal((0f, 1f, 1f), (Opening.ui.levelPauseMenu.alpha, Opening.ui.level.alpha, AudioListener.volume));
		Assert.False(GameController.GetInputDisabled());
	}

	/// <summary>
	/// Set by BuildCutscene and read by the cutscene tests, so each test sees the objects of the
	/// cutscene it just loaded.
	/// </summary>
	static GameObject turnedOff;
	static Light resized;
	static Animator actor;

	/// <summary>A cutscene in slot 5: a moment turns an object off at 0.5 s, another resizes a light at 1 s.</summary>
	static void BuildCutscene()
	{
		GameObject root = Make("Cutscene");
		GameObject models = Make("Models", root.transform);
		actor = Make("Actor", models.transform).AddComponent<Animator>();
		turnedOff = Make("Door", models.transform);
		resized = Make("Light", root.transform).AddComponent<Light>();
		// The resize takes 0.5 s, so the moment at 1 s has the light at range 4 by about 1.5 s.
		resized.gameObject.AddComponent<ResizeLight>().resizeTime = 0.5f;
		CutsceneManager cutscene = Make("CutsceneManager", root.transform).AddComponent<CutsceneManager>();
		// The actor sits under models, and its Animator stays disabled until the title card is
		// tapped.
		cutscene.models = models;
		cutscene.cutsceneDuration = 2;
		cutscene.fadeOutTime = 1;
		cutscene.allLights = new[] { resized };
		cutscene.CutsceneMoments = new[] {
			new CutsceneManager.Moment { time = 0.5f, theObject = turnedOff, action = CutsceneManager.CutsceneAction.GO_TURN_OFF },
			new CutsceneManager.Moment { time = 1, theObject = resized.gameObject, value = 4, action = CutsceneManager.CutsceneAction.LIGHT_RESIZE },
		};
		root.SetActive(true);
	}

	[Fact]
	public void CutscenePlaysItsMomentsAfterTheTapThenFadesToTheNextScene()
	{
		StartScene();
		// The reveal wait is lengthened to 1.5 s so the card stays up while the first 30 frames
		// run.
		Opening.ui.cutsceneTitleCard.GetComponentInChildren<UI_RevealAfterSeconds>().waitingPeriodInSeconds = 1.5f;
		Load(5, BuildCutscene);
		Assert.True(Opening.ui.cutsceneTitleCard.interactable);
		Assert.False(actor.enabled);
		// A full second passes with the card up, yet the 0.5 s moment has not fired: the timeline
		// starts only with the tap.
		Host.Frames(30);
		Assert.True(turnedOff.activeSelf);

		Opening.ui.HideTitleCard(true);
		Assert.True(actor.enabled);
		// Sixteen frames after the tap pass the 0.5 s moment and turn the door off; 30 more pass
		// the 1 s moment and its half-second resize.
		Host.Frames(16);
		Assert.False(turnedOff.activeSelf);
		Host.Frames(30);
		Assert.Equal(4f, resized.range, 3);
		Assert.Equal(0f, Opening.ui.cutsceneTitleCard.alpha);
		// About 2.5 s after the tap the range has fallen to about 1.867, and 16 frames later scene
		// 6, the index after 5, is active.
		Host.Frames(30);
		Assert.Equal(1.867f, resized.range, 2);
		Host.Frames(16);
		Assert.Equal(6, SceneManager.GetActiveScene().buildIndex);
	}

	[Fact]
	public void CutscenePausedByItsButtonFiresNoMoment()
	{
		StartScene();
		Load(5, BuildCutscene);
		// The pause that follows the unpause leaves the cutscene paused; time spent paused does
		// not count, since the 0.5 s moment fires only after 16 unpaused frames.
		Opening.ui.UnpauseCutscene();
		Opening.ui.PauseCutscene();
		Host.Frames(30);
		Assert.True(turnedOff.activeSelf);
		Assert.False(actor.enabled);
		Opening.ui.UnpauseCutscene();
		Host.Frames(16);
		Assert.False(turnedOff.activeSelf);
	}

	[Fact]
	public void CutsceneArrowKeysDoubleAndHalveTime()
	{
		Make("CutsceneUI").AddComponent<CutsceneUI>().gameObject.SetActive(true);
		// Each key is held for one frame and released for one so every press registers on its own:
		// right doubles twice to 4 and left halves back to 2.
		foreach (KeyCode key in new[] { KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.LeftArrow }) {
			Host.SetKey(key, true);
			Host.Frame();
			Host.SetKey(key, false);
			Host.Frame();
		}
		Assert.Equal(2f, Time.timeScale);
	}
}
