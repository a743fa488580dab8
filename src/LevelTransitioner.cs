/*
 * Loads a named scene, or reloads the active scene by its name to restart the level.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelTransitioner : MonoBehaviour
{
    public void TransitionLevel(string levelName)
    {
        SceneManager.LoadScene(levelName);
    }

    public void ReplayLevel()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
