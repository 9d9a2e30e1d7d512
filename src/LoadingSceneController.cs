/*
 * Leaves a loading scene on its first Update: loads the next build index if the active one exceeds
 * GlobalController.currentLevel, else currentLevel itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingSceneController : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        byte index = (byte) SceneManager.GetActiveScene().buildIndex;
        if (index > GlobalController.currentLevel)
        {
            SceneManager.LoadScene(index + 1);
        }
        else
        {
            SceneManager.LoadScene(GlobalController.currentLevel);
        }
    }
}
