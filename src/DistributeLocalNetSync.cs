using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

//
// A Stateless building component that spawn local sync object must be a GameObject
// (NetworkBehaviour or pure MonoBehaviour required) which is spawned from server
//
// When playscene load, it does its work and then destroy itself
//

// Purpose: spawn a local net object for each client
public class DistributeLocalNetSync : NetworkBehaviour // NetworkLobbyPlayer: launch network is lobby map is inner scene. anyway that network view could be spawned by anything not only lobby!
{
	[Tooltip("Local client view")]
	[SerializeField] private GameObject prefabLocalNetView;

	[SerializeField] private UnityEvent OnAllLocalClientsSpawned = new UnityEvent();


	private bool[] hasSpawnedHash;


	// Use this for initialization
	void Start()
	{
		// only the server spawns
		if (!NetworkServer.active) return;

		// spawn server instance
		GameObject go = Instantiate(prefabLocalNetView);
		// This server copy takes no client authority; the per-client copies spawned in Update are
		// given client authority.
		go.GetComponent<NetworkIdentity>().localPlayerAuthority = false;

		NetworkServer.Spawn(go);

		int numSlots = LobbyManager.l_singleton.lobbySlots.Length;
		hasSpawnedHash = new bool[numSlots];
		for (int i=0; i<numSlots; ++i)
		{
			hasSpawnedHash[i] = false;
		}
	}

	// check if to spawn local instance for each client
	void Update()
	{
		if (isServer)
		{
			bool allClientSpawned = true;
			int numSlots = LobbyManager.l_singleton.lobbySlots.Length;
			for (int i=0; i<numSlots; ++i)
			{
				NetworkLobbyPlayer lobbyPlayer = LobbyManager.l_singleton.lobbySlots[i];
				if (lobbyPlayer != null)
				{
					// Slots whose client is not ready yet keep this object alive; a client that
					// loses its ready state is marked for a new spawn.
					if (lobbyPlayer.connectionToClient.isReady)
					{
						// When client is ready, spawn a local instance
						bool hasSpawned = hasSpawnedHash[i];
						if ( ! hasSpawned)
						{
							GameObject go = Instantiate(prefabLocalNetView);
							NetworkServer.SpawnWithClientAuthority(go, lobbyPlayer.connectionToClient);

							hasSpawnedHash[i] = true;
						}
					}
					else
					{
						// reset to false, because for a game session, player could "quit"
						hasSpawnedHash[i] = false;
						allClientSpawned = false;
					}
				}
				else
				{
					// if no lobby player ?
					hasSpawnedHash[i] = true;
				}
			}

			// when everyone has spawned, destroy self (game controller) and no longer required
			if (allClientSpawned)
			{
				OnAllLocalClientsSpawned.Invoke();

				NetworkServer.Destroy(gameObject);
			}
		}
	}
}
