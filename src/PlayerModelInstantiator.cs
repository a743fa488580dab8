using UnityEngine;

/// <summary>
/// Has no fields or logic, so attaching it changes nothing at runtime.
/// </summary>
public class PlayerModelInstantiator : MonoBehaviour
{
	
	// Use this for initialization
	void Start()
	{
		
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}
	
	
}
