using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds saved progress and settings in static fields so every scene reads the same values; the
/// component only exists to run Awake once and to keep level data loaded.
/// </summary>
public class GlobalController : MonoBehaviour
{
    private static GlobalController _instance;
    
    //The PlayerPrefs key that will be used to store the level we are currently on.
    private static string LEVEL_KEY = "Level";
    private static string UNLOCKED_LEVEL_KEY = "UnlockedLevel";
    private static string MUSIC_ENABLED_KEY = "MusicEnabled";
    private static string SFX_ENABLED_KEY = "SFXEnabled";
    private static string PERFORMANCE_MODE_KEY = "PerformanceMode";
    private static string PERFORMANCE_MODE_MANUAL_KEY = "PerformanceModeManual";
    private static string SKIP_CUTSCENES_KEY = "SkipCutscenes";
    private static string LANGUAGE_KEY = "Language";
    private static string LANGUAGE_MANUAL_KEY = "LanguageManual";
    
    private static int DEFAULT_LEVEL = 2;
    private static bool DEFAULT_MUSIC_ENABLED = true;
    private static bool DEFAULT_SFX_ENABLED = true;
    private static bool DEFAULT_PERFORMANCE_MODE = false;
    private static bool DEFAULT_PERFORMANCE_MODE_MANUAL = false;
    private static bool DEFAULT_SKIP_CUTSCENES = false;
    private static bool DEFAULT_LANGUAGE_MANUAL = false;
    

    /// <summary>
    /// Build indices of loading screens, in ascending order; LoadLevel picks the highest one not
    /// above the target level, so a new loading scene must be inserted in sorted position.
    /// </summary>
    private static byte[] loadingSceneIndices = new byte[] { 1, 6, 13 };

    public static byte TARGET_FRAME_RATE = 30;

    /// <summary>
    /// Values here are only defaults until Awake reads PlayerPrefs.
    /// </summary>
    public static int currentLevel = DEFAULT_LEVEL; //index of last level the player played (or is playing)
    public static int maxLevel = DEFAULT_LEVEL; //farthest level the player has unlocked
    public static bool musicEnabled = DEFAULT_MUSIC_ENABLED;
    public static bool sfxEnabled = DEFAULT_SFX_ENABLED;
    public static bool performanceMode = DEFAULT_PERFORMANCE_MODE;
    public static bool performanceModeManual = DEFAULT_PERFORMANCE_MODE_MANUAL;
    public static bool skipCutscenes = DEFAULT_SKIP_CUTSCENES;
    public static string language = "English";
    public static bool languageManual = DEFAULT_LANGUAGE_MANUAL;
    
    public struct LevelInfo
    {
        public string worldName;
        public byte worldNumber;
        public string levelName;
        public int levelNum;
        public bool isCutscene;
        /// <summary>
        /// Subtracted from levelNum when numbering levels inside a world, e.g. levelNum 3 with
        /// offset 1 shows as level 2.
        /// </summary>
        public byte offset; //number to take off of levelNum for numbering of levels in the world

        public LevelInfo(string wName, byte wNum, string lName, int lNum, bool cutscene = false, byte o = 0)
        {
            worldName = wName;
            worldNumber = wNum;
            levelName = lName;
            levelNum = lNum;
            isCutscene = cutscene;
            offset = o;
        }
    }

    private static JsonLoader.GameData gameData;

    public static byte currentWorld = 0;
    public static int currentLevelNumberWithinWorld;
    public static byte unlockedWorld = 0;
    public static int unlockedLevelNumberWithinWorld;

    public static byte musicVolume = 1;
    public static byte sfxVolume = 1;

    public TextAsset levelDataJson;

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(this);
        Application.targetFrameRate = GlobalController.TARGET_FRAME_RATE;

        currentLevel = PlayerPrefs.GetInt(LEVEL_KEY, DEFAULT_LEVEL);
        maxLevel = PlayerPrefs.GetInt(UNLOCKED_LEVEL_KEY, DEFAULT_LEVEL);
        musicEnabled = PlayerPrefsGetBool(MUSIC_ENABLED_KEY, DEFAULT_MUSIC_ENABLED);
        sfxEnabled = PlayerPrefsGetBool(SFX_ENABLED_KEY, DEFAULT_SFX_ENABLED);
        performanceMode = PlayerPrefsGetBool(PERFORMANCE_MODE_KEY, DEFAULT_PERFORMANCE_MODE);
        performanceModeManual = PlayerPrefsGetBool(PERFORMANCE_MODE_MANUAL_KEY, DEFAULT_PERFORMANCE_MODE_MANUAL);
        skipCutscenes = PlayerPrefsGetBool(SKIP_CUTSCENES_KEY, DEFAULT_SKIP_CUTSCENES);
        languageManual = PlayerPrefsGetBool(LANGUAGE_MANUAL_KEY, DEFAULT_LANGUAGE_MANUAL);

        // Volumes are 0 or 1 and are multiplied into every source volume, so a disabled channel is
        // muted rather than stopped.
        musicVolume = (byte)(musicEnabled ? 1 : 0);
        sfxVolume = (byte)(sfxEnabled ? 1 : 0);

        Debug.Log("Load the data (GlobalController)");

        // Level data must be loaded before GetLevelInfo below, which indexes gameData directly.
        if (levelDataJson == null) {
            gameData = JsonLoader.LoadLevelData();
        } else {
            gameData = JsonLoader.LoadLevelData(levelDataJson.text);
        }

        Debug.Log("LoadED the data (GlobalController)");
        LevelInfo info = GetLevelInfo(currentLevel);
        currentWorld = info.worldNumber;
        currentLevelNumberWithinWorld = info.levelNum;
        info = GetLevelInfo(maxLevel);
        unlockedWorld = info.worldNumber;
        unlockedLevelNumberWithinWorld = info.levelNum;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Makes it possible for us to call the LoadLevel function from a UI button
    /// </summary>
    public void LoadLevelInstance()
    {
        LoadLevel();
    }

    private static bool PlayerPrefsGetBool(string key, bool def)
    {
        // Bools are stored as ints; any positive value reads as true.
        return (PlayerPrefs.GetInt(key, (def ? 1 : 0)) > 0);
    }

    private static void PlayerPrefsSetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, (value ? 1 : 0));
    }
    
    /// <summary>
    /// Loads the level given by sceneIndex. The loading screen level whose index is right before the actual level will be loaded first,
    /// which will trigger the intended level to also be loaded.
    /// </summary>
    /// <param name="sceneIndex"></param>
    public static void LoadLevel(int sceneIndex = -1)
    {
        // A negative index keeps currentLevel unchanged and reloads it.
        if (sceneIndex >= 0)
        {
            currentLevel = sceneIndex;
            LevelInfo info = GetLevelInfo(currentLevel);
            currentWorld = info.worldNumber;
            currentLevelNumberWithinWorld = info.levelNum;
        }

        // Walks from the last loading scene down; if currentLevel is below every entry (e.g. 0) no
        // scene is loaded at all.
        for (byte i = (byte)loadingSceneIndices.Length; i > 0; i--)
        {
            if (currentLevel >= loadingSceneIndices[i - 1])
            {
                SceneManager.LoadScene(loadingSceneIndices[i - 1]);
                break;
            }
        }
    }

    public static void HandleLevelStart()
    {
        // Without the controller, level data was never loaded, so GetLevelInfo would fail.
        if (!_instance)
        {
            return;
        }
        currentLevel = SceneManager.GetActiveScene().buildIndex;

        {
            LevelInfo info = GetLevelInfo(currentLevel);
            currentWorld = info.worldNumber;
            currentLevelNumberWithinWorld = info.levelNum;

            PlayerPrefs.SetInt(LEVEL_KEY, currentLevel);

            // Progress only moves forward; replaying an earlier level leaves maxLevel and the
            // unlocked world untouched.
            maxLevel = Mathf.Max(maxLevel, currentLevel);

            if (maxLevel == currentLevel)
            {
                unlockedWorld = currentWorld;
                unlockedLevelNumberWithinWorld = currentLevelNumberWithinWorld;
            }

            PlayerPrefs.SetInt(UNLOCKED_LEVEL_KEY, maxLevel);
        }
    }

    public static void ToggleMusic()
    {
        musicEnabled = !musicEnabled;
        musicVolume = (byte) (musicEnabled ? 1 : 0);
        PlayerPrefsSetBool(MUSIC_ENABLED_KEY, musicEnabled);
    }

    public static void ToggleSFX()
    {
        sfxEnabled = !sfxEnabled;
        sfxVolume = (byte) (sfxEnabled ? 1 : 0);
        PlayerPrefsSetBool(SFX_ENABLED_KEY, sfxEnabled);
    }

    public static void TogglePerformance()
    {
        performanceMode = !performanceMode;
        PlayerPrefsSetBool(PERFORMANCE_MODE_KEY, performanceMode);
        // Marks the choice as the player's own so it is not overwritten by an automatic setting.
        PlayerPrefsSetBool(PERFORMANCE_MODE_MANUAL_KEY, true);
    }

    /// <summary>
    /// Maps a build index to its world and position within that world, with index 0 taken by the
    /// start screen and one cutscene slot before each world. E.g. with worlds of 4 and 5 levels,
    /// index 7 gives world 1, levelNum 0. Returns default when the index is past the last world or
    /// is a world's slot or the start screen.
    /// </summary>
    public static LevelInfo GetLevelInfo(int levelNum)
    {
        //we need to subtract 1 to account for the beginning screen being at index 0
        levelNum--;
        for (byte i = 0; i < gameData.levelData.Length; i++)
        {
            levelNum--; //take off an extra one for the world cutscene
            if (levelNum < 0) break; // a loading or cutscene slot, or the start screen, is no level
            if (levelNum >= gameData.levelData[i].levelNames.Length)
            {
                levelNum -= gameData.levelData[i].levelNames.Length;
            }
            else
            {
                // A level counts as a cutscene when it is the first of a world with offset 1, or
                // the last level of world 0.
                bool isCutscene = (gameData.levelData[i].offset == 1 && levelNum == 0) || (levelNum == gameData.levelData[i].levelNames.Length - 1 && i == 0);
                // Throws if the current language is missing from a name dictionary.
                return new LevelInfo(gameData.levelData[i].worldNameDict[GlobalController.language], i, gameData.levelData[i].levelNameDicts[levelNum][GlobalController.language], levelNum, isCutscene, gameData.levelData[i].offset);
            }
        }

        return default;
    }

    public static string GetWorldName(int worldNum)
    {
        return gameData.levelData[worldNum].worldNameDict[GlobalController.language];
    }

    public static string GetAdditionalText(string textKey)
    {
        return gameData.additionalTextDicts[textKey][GlobalController.language];
    }
}
