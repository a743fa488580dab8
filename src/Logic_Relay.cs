/*
 * Fires a spawn event on start and relays trigger calls to scene-wired events, with a variant that
 * passes a GameObject; calls are ignored while the component is disabled.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A concrete serializable subclass lets the generic GameObject event appear in the Inspector.
/// </summary>
[System.Serializable]
public class UnityEventGameObject : UnityEvent<GameObject>{}
public class Logic_Relay : MonoBehaviour
{
    [SerializeField]
    private string note = "";
    [SerializeField]
    private UnityEvent OnTrigger = new UnityEvent();
    [SerializeField]
    private UnityEvent OnSpawn = new UnityEvent();
    [SerializeField]
    private UnityEventGameObject OnTriggerGameObject = new UnityEventGameObject();

    // Use this for initialization
    void Start () {
        OnSpawn.Invoke();
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void Trigger()
    {
        // A disabled relay swallows triggers silently, so disabling it mutes the chain.
        if (!this.enabled)
        {
            return;
        }
        OnTrigger.Invoke();
    }

    public void Trigger(GameObject obj)
    {
        if (!this.enabled)
        {
            return;
        }
        OnTriggerGameObject.Invoke(obj);
    }
}
