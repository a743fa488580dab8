using UnityEngine;

/// <summary>
/// Creates a client-side health bar that follows this object, then removes itself.
/// </summary>
public class SpawnHealthBarAtStart : MonoBehaviour {

	public GameObject healthBarPrefab;

	void Start () {
		// Called on the server and client when this server object is spawned

		if (MatchManagerNetworked.singleton.isClient) {
			// Create healthbar
			GameObject healthBarObject = Instantiate (healthBarPrefab);

			healthBarObject.GetComponent<Attachmentment> ().SetAttachment (transform);
			// The health ratio goes straight to setSize, so the bar's scale equals the ratio.
			GetComponent<HealthNetworked> ().OnHealthRatioClient.AddListener (healthBarObject.GetComponent<Scaler> ().setSize);
		}

		Destroy (this);
	}


}
