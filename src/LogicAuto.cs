using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class LogicAuto : MonoBehaviour {
    [SerializeField]
    private UnityEvent OnMapSpawn = new UnityEvent();
    [SerializeField]
    private UnityEvent OnLevelStart = new UnityEvent();

    // Use this for initialization
    void Start () {
        // Fires once, when this object starts.
        OnMapSpawn.Invoke();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void levelStart()
    {
        // Fires only when levelStart is called from elsewhere, never on its own.
        OnLevelStart.Invoke();
    }
}
