using UnityEngine;

/// <summary>
/// Has no behaviour at present.
/// </summary>
public class HealthBarManager : MonoBehaviour {
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
