/*
 * Runs a level's life cycle through one instance reached via static members. Start shows the title
 * card, holds the player back, dims the lights and configures the sound streams. StartLevel
 * releases the player and starts the frame loop, which counts down the timed input lock, player
 * lock and monolith frame counter, and fades the lights in. During an ending, the loop fades the
 * lights back down, ends the level in the other managers and loads the chosen scene. The static
 * members read or write the last instance to run Awake, so a GameController must be in the scene.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

public class GameController : MonoBehaviour
{
    private const float END_LEVEL_TIME = 2.0f;

    private const float LIGHT_FADE_IN_TIME = 2.0f;

    const string LEVEL_COMPLETE_SOUND = "LevelComplete";

    static GameController _instance;

    static string[] worldNames;
    static string[][] levelNames;

    public GameObject pauseMenu;
    public Font font;

    public Light[] allLights;
    float[] lightRanges;
    float[] lightIntensities;

    public bool isLastLevelOfWorld;

    public string[] disabledStreams;

    bool inputDisabled;
    float inputDisabledTimer;

    bool playerDisabled;
    float playerDisabledTimer;

    bool paused;

    /// <summary>
    /// Frames left during which GetMonolithsDisabled reports true; Update decrements it once per
    /// frame.
    /// </summary>
    byte monolithDisabledFrameCount;

    float endLevelTimer;
    float lightFadeInTimer = LIGHT_FADE_IN_TIME;
    byte nextScene;

    bool levelStarted;


    void Awake()
    {
        _instance = this;
        GlobalController.HandleLevelStart();
    }

    // Use this for initialization
    void Start()
    {
        uiController.ShowTitleCard(SceneManager.GetActiveScene().buildIndex);

        // Stays disabled, with no timer, until StartLevel clears it.
        SetPlayerDisabled(true);


        lightRanges = new float[allLights.Length];
        lightIntensities = new float[allLights.Length];

        // Stores each light's authored values as the fade targets, then starts the light at zero
        // range and half intensity.
        for (byte i = 0; i < allLights.Length; i++)
        {
            lightRanges[i] = allLights[i].range;
            lightIntensities[i] = allLights[i].intensity;

            allLights[i].range = 0;
            allLights[i].intensity = allLights[i].intensity / 2;
        }

        FXMachine.SetEnabledStreams(disabledStreams);
    }

    public static void StartLevel()
    {
        _instance.levelStarted = true;
        SetPlayerDisabled(false);

        const string eventName = "levelStart";

        // Key is parameter name, value is parameter value
        Analytics.CustomEvent(eventName, new Dictionary<string, object>()
          {
            { "levelNumber", SceneManager.GetActiveScene().buildIndex},
            { "levelName", SceneManager.GetActiveScene().name },
            { "editor", false }
          });
    }

    // Update is called once per frame
    void Update()
    {
        // No timers advance until StartLevel runs, including the light fade-in.
        if (!levelStarted)
            return;

        // A timer at or below zero is idle, so a flag set directly through SetInputDisabled or
        // SetPlayerDisabled stays set until another call clears it.
        if (playerDisabledTimer > 0)
        {
            playerDisabledTimer -= Time.deltaTime;
            if (playerDisabledTimer <= 0)
                playerDisabled = false;
        }

        if (inputDisabledTimer > 0)
        {
            inputDisabledTimer -= Time.deltaTime;
            if (inputDisabledTimer <= 0)
                inputDisabled = false;
        }

        if (monolithDisabledFrameCount > 0)
            monolithDisabledFrameCount--;


        if (lightFadeInTimer > 0)
        {
            lightFadeInTimer -= Time.deltaTime;

            for (byte i = 0; i < allLights.Length; i++)
            {
                // With the timer at 2 a light has zero range and half intensity, at 1 it is
                // halfway, and near 0 it reaches the stored full values.
                allLights[i].range = Mathf.Lerp(lightRanges[i], 0, lightFadeInTimer / LIGHT_FADE_IN_TIME);
                allLights[i].intensity = Mathf.Lerp(lightIntensities[i], lightIntensities[i] / 2, lightFadeInTimer / LIGHT_FADE_IN_TIME);
            }
        }

        if (endLevelTimer > 0)
        {
            endLevelTimer -= Time.deltaTime;

            for (byte i = 0; i < allLights.Length; i++)
            {
                // Runs the fade in reverse, from the captured values down to zero range and half
                // intensity as the timer falls from 2 to 0.
                allLights[i].range = Mathf.Lerp(0, lightRanges[i], endLevelTimer / END_LEVEL_TIME);
                allLights[i].intensity = Mathf.Lerp(lightIntensities[i] / 2, lightIntensities[i], endLevelTimer / END_LEVEL_TIME);
            }

            if (endLevelTimer <= 0)
            {
                // Every manager is told the level is ending before the next scene loads.
                Node.EndLevel();
                Boundary.EndLevel();
                TerrainManager.EndLevel(isLastLevelOfWorld);
                FXMachine.EndLevel(isLastLevelOfWorld);
                SoundManager.EndLevel(isLastLevelOfWorld);
                SceneManager.LoadScene(nextScene);
            }
        }
    }

    public void EndLevelInstance()
    {
        EndLevel();
    }

    public static void EndLevel()
    {
        // With 10 scenes in the build, leaving index 8 gives 9, which is above 8, so the next
        // scene is 1.
        byte nextScene = (byte)(SceneManager.GetActiveScene().buildIndex + 1);
        if (nextScene > SceneManager.sceneCountInBuildSettings - 2)
            nextScene = 1;	//go to main menu
        EndLevel(nextScene);
    }

    public static void EndLevel(byte sceneNumber, bool isLastLevel = false)
    {
        // Input is locked with no timer for the rest of this level.
        SetInputDisabled(true);
        _instance.nextScene = sceneNumber;
        _instance.endLevelTimer = END_LEVEL_TIME;
        SoundManager.PlaySound(LEVEL_COMPLETE_SOUND);

        // Recaptures the lights' current values so the fade-out starts from wherever they are now.
        _instance.lightRanges = new float[_instance.allLights.Length];
        _instance.lightIntensities = new float[_instance.allLights.Length];
        byte i;
        for (i = 0; i < _instance.allLights.Length; i++)
        {
            _instance.lightRanges[i] = _instance.allLights[i].range;
            _instance.lightIntensities[i] = _instance.allLights[i].intensity;
        }

        // Only ever sets the flag, so passing false keeps the inspector value.
        if (isLastLevel)
            _instance.isLastLevelOfWorld = true;
        MusicManager.EndLevel(END_LEVEL_TIME);
        const string eventName = "levelEnd";

        // Key is parameter name, value is parameter value
        Analytics.CustomEvent(eventName, new Dictionary<string, object>()
        {
            { "levelNumber", SceneManager.GetActiveScene().buildIndex},
            { "levelName", SceneManager.GetActiveScene().name },
            { "time", Time.timeSinceLevelLoad},
            { "editor", false }
        });
    }

    public static bool GetInputDisabled()
    {
        return _instance.inputDisabled;
    }

    public static void SetInputDisabled(bool disabled)
    {
        _instance.inputDisabled = disabled;
    }

    public static void DisableInput(float time)
    {
        // Zero or negative times are ignored; a new positive time replaces any remaining time
        // rather than adding to it.
        if (time > 0)
        {
            _instance.inputDisabled = true;
            _instance.inputDisabledTimer = time;
        }
    }

    public static bool GetPlayerDisabled()
    {
        return _instance.playerDisabled;
    }
    
    public static void SetPlayerDisabled(bool disabled)
    {
        _instance.playerDisabled = disabled;
    }

    public static void DisablePlayer(float time)
    {
        if (time > 0)
        {
            _instance.playerDisabled = true;
            _instance.playerDisabledTimer = time;
        }
    }

    /// <summary>
    /// Each click effect comes from a fixed pool index: walk uses 1, fail uses 2, wait uses 3.
    /// </summary>
    public static void PlayClickWalk(Vector3 pos)
    {
        GameObject obj = PoolManager.GetPooledObject(1);
        obj.transform.position = pos;
        obj.SetActive(true);
    }

    public static void PlayClickWait(Vector3 pos)
    {
        GameObject obj = PoolManager.GetPooledObject(3);
        obj.transform.position = pos;
        obj.SetActive(true);
    }

    public static void PlayClickFail(Vector3 pos)
    {
        GameObject obj = PoolManager.GetPooledObject(2);
        obj.transform.position = pos;
        obj.SetActive(true);
    }

    public static bool GetMonolithsDisabled()
    {
        return _instance.monolithDisabledFrameCount > 0;
    }
    
    public static void SetMonolithDisabledFrameCount(byte fc)
    {
        _instance.monolithDisabledFrameCount = fc;
    }
}
