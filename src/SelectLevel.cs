using UnityEngine;
using UnityEngine.SceneManagement;

public class SelectLevel : MonoBehaviour
{
    public bool isLevelUnlocked;

    private byte levelNum;

    /// <summary>
    /// Stores the level that GoToMyLevel loads.
    /// </summary>
    public void SetLevelNumber(byte levelNum)
    {
        this.levelNum = levelNum;
    }

    public void GoToMyLevel()
    {
        Debug.Log("Go to my level");
        GlobalController.LoadLevel(levelNum);
    }


    public void SetLevelUnlocked(bool unlocked)
    {
        this.isLevelUnlocked = unlocked;
    }

    public bool GetLevelUnlocked()
    {
        return this.isLevelUnlocked;
    }

    /// <summary>
    /// Reveal and hide set the unlock flag and show or hide the level's object.
    /// </summary>
    public void RevealLevel()
    {
        SetLevelUnlocked(true);
        gameObject.SetActive(true);
    }

    public void HideLevel() 
    {
        SetLevelUnlocked(false);
        gameObject.SetActive(false);
    }
}
