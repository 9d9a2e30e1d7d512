/*
 * Plays a timed cutscene on its own clock while unpaused, firing each Moment once after its time
 * passes. After cutsceneDuration it fades every listed light to zero over fadeOutTime. It then
 * ends the level in the terrain, effects and sound managers and loads the next scene by build
 * index. Awake leaves it paused, so nothing advances until SetPaused(false); pausing also disables
 * the model animators.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public	class CutsceneManager : MonoBehaviour
{
    private static CutsceneManager _instance;

    [System.Serializable]
    public class Moment
    {
        public string title;
        public float time;
        public GameObject theObject;
        public float value;

        public CutsceneAction action;

        /// <summary>
        /// Cleared when the moment fires, so later frames skip it.
        /// </summary>
        public bool isFresh;


        public Moment()
        {
            title = "Blank";
            time = 0;
            theObject = null;
            value = 0;
            isFresh = true;
        }
    }

    public enum CutsceneAction
    {
        GO_TURN_OFF,
        GO_TURN_ON,
        LIGHT_RESIZE
    };

    public GameObject models;
    public float cutsceneDuration;
    public float fadeOutTime;
    public Moment[] CutsceneMoments = new Moment[0];
    public bool isLastLevelOfWorld = true;

    public Light[] allLights;
    /// <summary>
    /// Empty until the fade begins, when the lights' current values are captured as the fade's
    /// starting point.
    /// </summary>
    float[] lightRanges = new float[0];
    float[] lightIntensities = new float[0];

    Animator[] animators;
    bool paused;

    float timeSinceLevelLoad;

    void Awake()
    {
        _instance = this;
        animators = models.GetComponentsInChildren<Animator>();
        SetPaused(true);
    }

    void Start()
    {
        uiController.ShowTitleCard(SceneManager.GetActiveScene().buildIndex);
    }

    void Update()
    {
        if (paused)
            return;


        timeSinceLevelLoad += Time.deltaTime;

        Moment current;
        for (var i = 0; i < CutsceneMoments.Length; ++i)
        {
            current = CutsceneMoments[i];
            // Moments are checked in array order, so several that fall due in the same frame fire
            // in that order.
            if (current.isFresh && timeSinceLevelLoad > current.time)
            {
                current.isFresh = false;

                switch (current.action)
                {
                    case CutsceneAction.GO_TURN_OFF:
                        TurnOffGameObject(current.theObject);
                        break;
                    case CutsceneAction.GO_TURN_ON:
                        TurnOnGameObject(current.theObject);
                        break;
                    case CutsceneAction.LIGHT_RESIZE:
                        ResizeLight(current.theObject, current.value);
                        break;
                }
            }
        }

        if (timeSinceLevelLoad >= cutsceneDuration)
        {
            // The length check means the capture happens only on the first fade frame.
            if (lightRanges.Length != allLights.Length)
            {
                lightRanges = new float[allLights.Length];
                lightIntensities = new float[allLights.Length];
                for (byte i = 0; i < allLights.Length; i++)
                {
                    lightRanges[i] = allLights[i].range;
                    lightIntensities[i] = allLights[i].intensity;
                }
            }

            for (byte i = 0; i < allLights.Length; i++)
            {
                // With duration 10 and fadeOutTime 2, at time 11 the fraction is 0.5, so each
                // light sits at half its captured value; past the end, Lerp clamps at zero.
                allLights[i].range = Mathf.Lerp(lightRanges[i], 0, (timeSinceLevelLoad - cutsceneDuration) / fadeOutTime);
                allLights[i].intensity = Mathf.Lerp(lightIntensities[i], 0, (timeSinceLevelLoad - cutsceneDuration) / fadeOutTime);
            }


            if (timeSinceLevelLoad >= cutsceneDuration + fadeOutTime)
            {
                TerrainManager.EndLevel(isLastLevelOfWorld);
                FXMachine.EndLevel(isLastLevelOfWorld);
                SoundManager.EndLevel(isLastLevelOfWorld);
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
            }
        }
    }

    void TurnOffGameObject(GameObject obj)
    {
        obj.SetActive(false);
    }

    void TurnOnGameObject(GameObject obj)
    {
        obj.SetActive(true);
    }

    void ResizeLight(GameObject obj, float val)
    {
        obj.GetComponent<ResizeLight>().ResizeRange(val);
    }

    /// <summary>
    /// Reads the instance set in Awake, so it must not run before that.
    /// </summary>
    public static void SetPaused(bool paused=true)
    {
        _instance.paused = paused;
        for (byte i = 0; i < _instance.animators.Length; i++)
            _instance.animators[i].enabled = !paused;
    }
}
