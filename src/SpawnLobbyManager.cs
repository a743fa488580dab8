using UnityEngine;

/// <summary>
/// Placed in gameplay scenes so they can run without first loading the lobby scene.
/// </summary>
public class SpawnLobbyManager : MonoBehaviour {
	[SerializeField]
	GameObject lobbyManagerPrefab;


	// Use this for initialization
	void Start () {
		// This script serves as a dynamic spawner for LobbyManager

		// If the scene hasn't been loaded from LobbyManagerScene, manually spawns LobbyManager prefab
		if (LobbyManager.l_singleton == null) {
			// Only one LobbyManager is created, and only if none exists yet.
			Instantiate (lobbyManagerPrefab);
		}

		// We destroy the script wherever it's placed
		Destroy (this);
	}
	
	void Update () {
		
	}
}
