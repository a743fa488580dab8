/*
 * Tracks the previous and current scene names across loads and fires an event with the name when
 * leaving the configured source scene or arriving at the configured target scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class LogicSceneChange : MonoBehaviour
{
    [SerializeField]
    private string sceneFrom;
    [SerializeField]
    private string sceneTo;
    [SerializeField]
    private UnityEventString OnSceneChangedFrom = new UnityEventString();
    [SerializeField]
    private UnityEventString OnSceneChangedTo = new UnityEventString();
    private string prevScene = "";
    private string currScene = "";


    // Use this for initialization
    void Start () {
        // Seeds the current name so the first load can report the starting scene as the previous
        // one.
        currScene = SceneManager.GetActiveScene().name;
    }
	
    //OnLevelWasLoaded is depreciated!
	void OnLevelWasLoaded (int level) {
        prevScene = currScene;
        currScene = SceneManager.GetSceneByBuildIndex(level).name;
        if (prevScene != "" && prevScene == sceneFrom)
        {
            OnSceneChangedFrom.Invoke(prevScene);
        }
        if (currScene != "" && currScene == sceneTo)
        {
            OnSceneChangedTo.Invoke(currScene);
        }
    }
}
