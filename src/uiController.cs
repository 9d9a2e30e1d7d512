/*
 * Keeps one persistent UI controller across scenes and switches canvas groups for the tap-to-start
 * screen, title cards, gameplay, pause menu and three side screens. Awake registers the instance
 * that the static Show methods use; Start measures the canvas, parks the side screens off the
 * right edge, fills localized labels and shows only tap-to-start. Side screens slide in while the
 * main buttons slide out over SLIDE_TIME in Update; button handlers forward level, pause and
 * setting changes to GameController, CutsceneManager and GlobalController.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class uiController : MonoBehaviour
{
    /// <summary>
    /// Seconds a side-screen slide lasts; Update also divides by it to turn the remaining time into
    /// a lerp weight.
    /// </summary>
    private static float SLIDE_TIME = 1.5f;

    // Localization text items
    private static string LEVEL_SELECT = "Level Select";
    /// <summary>
    /// Each key is passed to GlobalController.GetAdditionalText for every label in the matching
    /// array.
    /// </summary>
    private static string RESET = "Reset";
    private static string SETTINGS = "Settings";
    private static string AUDIO_SETTINGS = "Audio Settings";
    private static string MUSIC = "Music";
    private static string SOUND_EFFECTS = "Sound Effects";
    private static string POWER_SETTINGS = "Power Settings";
    private static string PERFORMANCE = "Performance";
    private static string QUALITY = "Quality";
    private static string TAP_TO_START = "Tap to Start";

    /// <summary>
    /// Set by Awake, so the most recently awoken controller wins; the static methods do nothing
    /// while it is null.
    /// </summary>
    private static uiController _instance;

    // Event system handles input for this UI Controller
    public EventSystem eventSystem;

    // Groups of UI, broken down by scene
    public CanvasGroup inGameUserInterface;
    public CanvasGroup inCutsceneUserInterface;
    /// <summary>
    /// Main-screen content that slides one canvas width left while a side screen is shown.
    /// </summary>
    public CanvasGroup movingButtons;
    public CanvasGroup levelTitleCard;
    public CanvasGroup cutsceneTitleCard;
    public CanvasGroup level;
    public CanvasGroup levelPauseMenu;
    public CanvasGroup support;
    public CanvasGroup pictures;
    public CanvasGroup settings;
    public CanvasGroup tapToStart;

    // Variables locally stored for easier access and user
    private float slideTimer;
    /// <summary>
    /// Slide targets as x positions: 0 is on screen, canvasWidth is off the right edge,
    /// -canvasWidth off the left.
    /// </summary>
    private float extraScreenTargetPos;
    private float mainScreenTargetPos;
    private float canvasWidth;
    /// <summary>
    /// Screen that Update is sliding; set by ShowExtraScreen and read only while slideTimer is
    /// positive.
    /// </summary>
    private CanvasGroup activeExtraScreen;

    /// <summary>
    /// Indexed by a title card's levelNum minus offset.
    /// </summary>
    public Sprite[] numberTextures;

    // Texts in the current scene
    public Text[] levelSelectTexts;
    public Text[] resetTexts;
    public Text[] settingsTexts;
    public Text[] audioSettingsTexts;
    public Text[] musicTexts;
    public Text[] soundEffectsTexts;
    public Text[] powerSettingsTexts;
    public Text[] performanceTexts;
    public Text[] qualityTexts;
    public Text[] tapToStartTexts;

    /// <summary>
    /// Filled in Start from each card's child Texts in hierarchy order; index 0 gets the world name
    /// and index 1 the level name.
    /// </summary>
    private Text[] levelTitleCardTexts;
    private Text[] cutsceneTitleCardTexts;
    public Image titlecardNumberImage;

    private UI_RevealAfterSeconds levelTitleCardReveal;
    private UI_RevealAfterSeconds cutsceneTitleCardReveal;
    private UI_RevealAfterSeconds tapToStartReveal;

    void Awake () {
        _instance = this;

        // The controller and its event system both survive scene loads, so input keeps reaching
        // this UI after a level change.
        DontDestroyOnLoad(this);
        DontDestroyOnLoad(eventSystem.gameObject);
    }

    // Start is called before the first frame update
    void Start () {
        canvasWidth = gameObject.GetComponent<Canvas>().pixelRect.width;
        // Side screens start at (canvasWidth, 0, 0), one canvas width to the right, ready to slide
        // in.
        support.transform.position = new Vector3(canvasWidth, 0, 0);
        pictures.transform.position = new Vector3(canvasWidth, 0, 0);
        settings.transform.position = new Vector3(canvasWidth, 0, 0);

        levelTitleCardTexts = levelTitleCard.GetComponentsInChildren<Text>();
        levelTitleCardReveal = levelTitleCard.GetComponentInChildren<UI_RevealAfterSeconds>();

        cutsceneTitleCardTexts = cutsceneTitleCard.GetComponentsInChildren<Text>();
        cutsceneTitleCardReveal = cutsceneTitleCard.GetComponentInChildren<UI_RevealAfterSeconds>();
        // HideAllUI also hides tapToStart, so tapToStart must be shown after it.
        HideAllUI();
        ShowCanvasGroup(tapToStart, true);
        tapToStartReveal = tapToStart.GetComponent<UI_RevealAfterSeconds>();
        // Restarts the delayed fade-in of the tap-to-start prompt.
        tapToStartReveal.Reset();
        InitializeAllText();
    }

    /**
     * Iterate through all text labels and update them to
     * the current language if it supplies a local one.
     */
    void InitializeAllText () {
        for(byte i = 0; i < levelSelectTexts.Length; i++) {
            levelSelectTexts[i].text = GlobalController.GetAdditionalText(LEVEL_SELECT);
        }

        for(byte i = 0; i < resetTexts.Length; i++) {
            resetTexts[i].text = GlobalController.GetAdditionalText(RESET);
        }

        for(byte i = 0; i < settingsTexts.Length; i++) {
            settingsTexts[i].text = GlobalController.GetAdditionalText(SETTINGS);
        }

        for(byte i = 0; i < audioSettingsTexts.Length; i++) {
            audioSettingsTexts[i].text = GlobalController.GetAdditionalText(AUDIO_SETTINGS);
        }

        for(byte i = 0; i < musicTexts.Length; i++) {
            musicTexts[i].text = GlobalController.GetAdditionalText(MUSIC);
        }

        for(byte i = 0; i < soundEffectsTexts.Length; i++) {
            soundEffectsTexts[i].text = GlobalController.GetAdditionalText(SOUND_EFFECTS);
        }

        for(byte i = 0; i < powerSettingsTexts.Length; i++) {
            powerSettingsTexts[i].text = GlobalController.GetAdditionalText(POWER_SETTINGS);
        }

        for(byte i = 0; i < performanceTexts.Length; i++) {
            performanceTexts[i].text = GlobalController.GetAdditionalText(PERFORMANCE);
        }

        for(byte i = 0; i < qualityTexts.Length; i++) {
            qualityTexts[i].text = GlobalController.GetAdditionalText(QUALITY);
        }

        for(byte i = 0; i < tapToStartTexts.Length; i++) {
            tapToStartTexts[i].text = GlobalController.GetAdditionalText(TAP_TO_START);
        }
    }

    // Update is called once per frame
    void Update () {
        if(slideTimer > 0) {
            // Lerp from target back to the current x with weight slideTimer/SLIDE_TIME moves the
            // fraction 1 - slideTimer/SLIDE_TIME of the remaining gap this frame, so the slide
            // eases out: with 0.75 of 1.5 seconds left, the screen covers half the gap.
            activeExtraScreen.transform.position = new Vector3(Mathf.Lerp(extraScreenTargetPos, activeExtraScreen.transform.position.x, slideTimer / SLIDE_TIME), activeExtraScreen.transform.position.y, activeExtraScreen.transform.position.z);
            movingButtons.transform.position = new Vector3(Mathf.Lerp(mainScreenTargetPos, movingButtons.transform.position.x, slideTimer / SLIDE_TIME), movingButtons.transform.position.y, movingButtons.transform.position.z);
            slideTimer -= Time.deltaTime;
            if(slideTimer <= 0) {
                // On the frame the timer runs out, both groups snap exactly to their targets so no
                // gap remains.
                activeExtraScreen.transform.position = new Vector3(extraScreenTargetPos, activeExtraScreen.transform.position.y, activeExtraScreen.transform.position.z);
                movingButtons.transform.position = new Vector3(mainScreenTargetPos, movingButtons.transform.position.y, movingButtons.transform.position.z);
            }
        }
    }

    public void LoadLevelSelect () {
        HideAllUI();
        // Hides every group before GameController.EndLevel takes over.
        GameController.EndLevel(20, true);
    }

    public void RestartLevel () {
        HideAllUI();
        // The active scene's build index, cast to byte, is what gets passed on, so the current
        // scene is the one named.
        GameController.EndLevel((byte)SceneManager.GetActiveScene().buildIndex, false);
    }

    public void SetLevelPaused (bool paused) {
        // Input is blocked while paused, the level group and pause menu swap visibility, and
        // global volume drops to half until unpaused.
        GameController.SetInputDisabled(paused);
        ShowCanvasGroup(level, !paused);
        ShowCanvasGroup(levelPauseMenu, paused);
        if(paused) {
            AudioListener.volume = 0.5f;
        } else {
            AudioListener.volume = 1f;
        }
    }

    public void PauseCutscene () {
        CutsceneManager.SetPaused(true);
        
    }

    public void UnpauseCutscene () {
        CutsceneManager.SetPaused(false);

    }

    // Can show or hide an extra screen, animating it as needed
    private void ShowExtraScreen (CanvasGroup screen, bool show = true) {
        // Only the passed screen among support, pictures and settings stays visible, and it stays
        // visible while sliding out too; any other group hides all three.
        ShowCanvasGroup(support, screen == support);
        ShowCanvasGroup(pictures, screen == pictures);
        ShowCanvasGroup(settings, screen == settings);
        // Each call restarts the full slide from wherever both groups are now.
        slideTimer = SLIDE_TIME;
        if(show) {
            extraScreenTargetPos = 0;
            mainScreenTargetPos = -canvasWidth;
        } else {
            extraScreenTargetPos = canvasWidth;
            mainScreenTargetPos = 0;
        }
        activeExtraScreen = screen;
    }

    // Show/Hide the support screen
    public void ShowSupportScreen (bool show = true) {
        ShowExtraScreen(support, show);
    }

    // Show/Hide the pictures screen
    public void ShowPicturesScreen (bool show = true) {
        ShowExtraScreen(pictures, show);
    }

    // Show/Hide the settings screen
    public void ShowSettingsScreen (bool show = true) {
        ShowExtraScreen(settings, show);
    }

    /**
     * Set the current state of a Canvas Group Screen
     * show - Whether or not it should all be active and visible
     */
    public void ShowCanvasGroup(CanvasGroup groupToShow, bool show = true) {
        // ignoreParentGroups follows show, so a shown group ignores alpha and interactivity set on
        // parent canvas groups.
        groupToShow.alpha = show ? 1 : 0;
        groupToShow.interactable = show;
        groupToShow.blocksRaycasts = show;
        groupToShow.ignoreParentGroups = show;
    }

    public void ToggleButton (GameObject existingButton, GameObject newButton) {

    }

    /**
     * Hide all UI
     */
    public void HideAllUI () {
        ShowCanvasGroup(inGameUserInterface, false);
        ShowCanvasGroup(inCutsceneUserInterface, false);
        ShowCanvasGroup(levelTitleCard, false);
        ShowCanvasGroup(cutsceneTitleCard, false);
        ShowCanvasGroup(level, false);
        ShowCanvasGroup(levelPauseMenu, false);
        ShowCanvasGroup(support, false);
        ShowCanvasGroup(pictures, false);
        ShowCanvasGroup(settings, false);
        ShowCanvasGroup(tapToStart, false);
    }

    /**
     * Hide all UI, then just display the gameplay UI
     * This is used when unpausing from settings menus, which necessitates the
     * need to hide those menus completely
     */
    public static void ShowInGameUI (bool show = true) {
        // Works through _instance and does nothing when no controller has awoken.
        if(!_instance) return;
        _instance.HideAllUI();
        // Of all the groups, only level is shown again.
        if(show)
            _instance.ShowCanvasGroup(_instance.level);
    }

    /**
     * Hide all UI, then just display the cutscene UI
     * This is used when unpausing from settings menus, which necessitates the
     * need to hide those menus completely
     */
    public static void ShowInCutsceneUI (bool show = true) {
        if(!_instance) return;
        _instance.HideAllUI();
        if(show)
            _instance.ShowCanvasGroup(_instance.inCutsceneUserInterface);
    }

    /**
     * Shows a level title card
     * WARNING: MAY CAUSE ISSUES because it calls HideAllUI()
    */
    public static void ShowTitleCard (int levelNum) {
        if(!_instance) return;
        _instance.HideAllUI();
        // Level info decides which of the two cards appears; tapToStart is shown alongside either
        // one and its fade restarted.
        GlobalController.LevelInfo myLevelInfo = GlobalController.GetLevelInfo(levelNum);
        _instance.ShowCanvasGroup(_instance.tapToStart);
        _instance.tapToStartReveal.Reset();
        if (myLevelInfo.isCutscene) {
            _instance.ShowCanvasGroup(_instance.cutsceneTitleCard);
            _instance.cutsceneTitleCardReveal.Reset();
            _instance.cutsceneTitleCardTexts[0].text = myLevelInfo.worldName;
            _instance.cutsceneTitleCardTexts[1].text = myLevelInfo.levelName;
        } else {
            _instance.ShowCanvasGroup(_instance.levelTitleCard);
            _instance.levelTitleCardReveal.Reset();
            _instance.levelTitleCardTexts[0].text = myLevelInfo.worldName;
            _instance.levelTitleCardTexts[1].text = myLevelInfo.levelName;
            // The number sprite is numberTextures[levelNum - offset], so levelNum 5 with offset 2
            // uses index 3.
            _instance.titlecardNumberImage.sprite = _instance.numberTextures[myLevelInfo.levelNum - myLevelInfo.offset];
        }
    }

    public void HideTitleCard (bool isCutscene = false) {
        // A cutscene resumes playback and shows the cutscene UI; a level starts and shows the
        // gameplay UI, both through the static methods and _instance.
        if (isCutscene ) {
            CutsceneManager.SetPaused(false);
            ShowInCutsceneUI(true);
        } else {
            GameController.StartLevel();
            ShowInGameUI(true);
        }
        // Stops the tap-to-start and both title card fades.
        levelTitleCardReveal.Stop();
        cutsceneTitleCardReveal.Stop();
        tapToStartReveal.Stop();
    }

    /**
     * Hook up some Toggle Buttons to specific functions here, since they can't use parameters
     */

    public void ToggleMusicEnabled () {
        // GetComponentsInChildren includes inactive children and lists the selected button's own
        // RectTransform first, so indexes 1 and 2 are its first two descendants; flipping both
        // swaps which of the two icons shows.
        RectTransform[] checkmarkXButtons = eventSystem.currentSelectedGameObject.GetComponentsInChildren<RectTransform>(true);
        checkmarkXButtons[1].gameObject.SetActive(!checkmarkXButtons[1].gameObject.activeSelf);
        checkmarkXButtons[2].gameObject.SetActive(!checkmarkXButtons[2].gameObject.activeSelf);
        GlobalController.ToggleMusic();
    }

    public void ToggleSFXEnabled () {
        // Same icon swap as ToggleMusicEnabled, for the sound-effects setting.
        RectTransform[] checkmarkXButtons = eventSystem.currentSelectedGameObject.GetComponentsInChildren<RectTransform>(true);
        checkmarkXButtons[1].gameObject.SetActive(!checkmarkXButtons[1].gameObject.activeSelf);
        checkmarkXButtons[2].gameObject.SetActive(!checkmarkXButtons[2].gameObject.activeSelf);
        GlobalController.ToggleSFX();
    }

    public void TogglePerformance () {
        // Same icon swap, then the performance setting is toggled.
        RectTransform[] checkmarkXButtons = eventSystem.currentSelectedGameObject.GetComponentsInChildren<RectTransform>(true);
        checkmarkXButtons[1].gameObject.SetActive(!checkmarkXButtons[1].gameObject.activeSelf);
        checkmarkXButtons[2].gameObject.SetActive(!checkmarkXButtons[2].gameObject.activeSelf);
        GlobalController.TogglePerformance();
    }
}
