using UnityEngine;
using UnityEngine.SceneManagement;

public class SelectLevel : MonoBehaviour
{
    public bool isLevelUnlocked;

    private byte levelNum;

    /// <summary>
    /// Level number is stored but nothing shown here reads it.
    /// </summary>
    public void SetLevelNumber(byte levelNum)
    {
        this.levelNum = levelNum;
    }

    public void GoToMyLevel()
    {
        Debug.Log("Go to my level");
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
    /// Reveal and hide only set the unlock flag.
    /// </summary>
    public void RevealLevel()
    {
        SetLevelUnlocked(true);
    }

    public void HideLevel() 
    {
        SetLevelUnlocked(false);
    }
}
