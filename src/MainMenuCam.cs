/*
 * Drives the world-select menu: the camera jumps between fixed positions, and each position's
 * index picks the world name, chapter text, colour, tableau and whether the world UI or the locked
 * UI shows. Right Arrow first plays a half-second shadow sweep and only then advances; Left Arrow
 * steps back at once. Every move runs MoveCameraPosition, CheckLockedState and UpdateText in that
 * order.
 */
using UnityEngine;
using UnityEngine.UI;
using LPWAsset;

public class MainMenuCam : MonoBehaviour
{
    /// <summary>
    /// Index shared by all the nine-slot arrays below; each array needs an entry at every index the
    /// camera can reach, and the menu starts at 1.
    /// </summary>
    public int currentCameraPosition = 1;
    public bool[] worldUnlockedStates = new bool[9];
    public GameObject[] CAM_POSITION = new GameObject[9];
    public GameObject[] TABLEAUS = new GameObject[9];
    public CanvasGroup WorldUI;
    public CanvasGroup LockedUI;

    public Text WorldName;
    public Text ChapterName;

    public string[] WORLD_NAMES = new string[9];
    public string[] CHAPTER_NAMES = new string[9];
    public Color[] TEXT_COLORS = new Color[9];

    // Used to store levels for the forest
    public SelectLevel[] forestLevels = new SelectLevel[4];

    // Shadow transition
    public float transitionTimer;
    /// <summary>
    /// Set by Right Arrow to mark a pending step that waits for transitionTimer to run out.
    /// </summary>
    public bool swipingRight;
    public RectTransform shadowRight;
    private float shadowSpeed;

    /// <summary>
    /// x is the shadow's left anchor: 1 keeps it collapsed at the right edge, and easing toward 0
    /// spreads it over the screen.
    /// </summary>
    private Vector2 growthAnchorR;



    // Start is called before the first frame update
    void Start()
    {
        MoveCameraPosition(currentCameraPosition);
        CheckLockedState();
        UpdateText();
        transitionTimer = 0;
        swipingRight = false;

        // Fraction of the remaining distance the anchor covers each frame, not each second: from 1
        // it goes to 0.85, then 0.7225.
        shadowSpeed = 0.15f;
        growthAnchorR = new Vector2(1, 0);

        // Forest levels follow the start screen (0) and the forest's loading scene (1).
        for (int i = 0; i < forestLevels.Length; i++)
        {
            forestLevels[i].SetLevelNumber((byte)(2 + i));
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.RightArrow))
        {
            // Another press during a sweep restarts the half-second timer.
            transitionTimer = 0.5f;
            swipingRight = true;
        }

        if (transitionTimer > 0)
        {
            transitionTimer -= Time.deltaTime;
            growthAnchorR.x = Mathf.Lerp(growthAnchorR.x, 0, shadowSpeed);
            shadowRight.anchorMin = growthAnchorR;
        }
        else
        {
            if (swipingRight && transitionTimer <= 0)
            {
                Debug.Log("Swipe right!");
                // Camera indices stay within the camera positions: right stops at the last one and
                // left at 0.
                currentCameraPosition = Mathf.Min(currentCameraPosition + 1, CAM_POSITION.Length - 1);
                MoveCameraPosition(currentCameraPosition);
                CheckLockedState();
                UpdateText();
                swipingRight = false;
                transitionTimer = 0;
                // Collapses the shadow again so the next sweep starts from the right edge.
                growthAnchorR.x = 1;
                shadowRight.anchorMin = growthAnchorR;
            }
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            currentCameraPosition = Mathf.Max(currentCameraPosition - 1, 0);
            MoveCameraPosition(currentCameraPosition);
            CheckLockedState();
            UpdateText();
        }
    }

    private void MoveCameraPosition(int desiredCameraPosition)
    {
        transform.position = CAM_POSITION[desiredCameraPosition].transform.position;
    }

    private void UpdateText()
    {
        WorldName.text = WORLD_NAMES[currentCameraPosition];
        WorldName.color = TEXT_COLORS[currentCameraPosition];
        ChapterName.text = CHAPTER_NAMES[currentCameraPosition];
        ChapterName.color = TEXT_COLORS[currentCameraPosition];
    }

    public void SettingsButtonClick()
    {
        currentCameraPosition = 0;
        MoveCameraPosition(currentCameraPosition);
        CheckLockedState();
        UpdateText();

        Debug.Log("Liek u a settings?");
    }

    public void CheckLockedState()
    {
        // Afterwards exactly one of the world UI and the locked UI is visible.
        if(worldUnlockedStates[currentCameraPosition])
        {
            ToggleWorldUI(true);
            ToggleLockedUI(false);
        }
        else
        {
            ToggleWorldUI(false);
            ToggleLockedUI(true);
        }
    }

    public void EnterWorld()
    {
        TABLEAUS[currentCameraPosition].SetActive(false);
        ToggleWorldUI(false);

        // RevealLevel and HideLevel write back the same unlock flag they are chosen by, so only
        // each level's active state changes.
        for (int i = 0; i < forestLevels.Length; i++)
        {
            if(forestLevels[i].isLevelUnlocked)
            {
                forestLevels[i].RevealLevel();
            }
            else
            {
                forestLevels[i].HideLevel();
            }
        }
    }

    private void ToggleLockedUI(bool isShowing)
    {
        // Alpha, interactable and blocksRaycasts change together so a hidden group can't take
        // clicks.
        if(isShowing)
        {
            LockedUI.alpha = 1;
            LockedUI.interactable = true;
            LockedUI.blocksRaycasts = true;
        }
        else
        {
            LockedUI.alpha = 0;
            LockedUI.interactable = false;
            LockedUI.blocksRaycasts = false;
        }
    }

    private void ToggleWorldUI(bool isShowing)
    {
        if(isShowing)
        {
            WorldUI.alpha = 1;
            WorldUI.interactable = true;
            WorldUI.blocksRaycasts = true;
        }
        else
        {
            WorldUI.alpha = 0;
            WorldUI.interactable = false;
            WorldUI.blocksRaycasts = false;
        }
    }
}
