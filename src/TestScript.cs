using UnityEngine;

/// <summary>
/// Logs once at Start to check that scripts run.
/// </summary>
public class TestScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Debug.Log ("test awake");
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
