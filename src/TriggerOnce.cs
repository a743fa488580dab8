using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Fires once and then destroys the whole GameObject, not only this component.
/// </summary>
[RequireComponent(typeof (Collider2D))]
public class TriggerOnce : MonoBehaviour {
	[SerializeField]
	UnityEvent OnStartTouch = new UnityEvent();
	[SerializeField]
	string triggerTag = "";

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnTriggerEnter2D(Collider2D collision){

		// An empty tag matches any collider.
		if (triggerTag == "" || collision.tag == triggerTag) {
			OnStartTouch.Invoke ();
			Destroy (this.gameObject);
		}    
	}
}
