using UnityEngine;

using UnityEngine.Networking;
using UnityEngine.Events;


/*An object which should be in all game levels. Spawns a client checker
for each player, and quits when ready to spawn characters*/
public class SpawnRemoteActions : NetworkBehaviour {
    
    [Tooltip("Local client view")]
    [SerializeField]
    private GameObject prefabLocalClient = null;

    [SerializeField]
    private UnityEvent OnAllLocalClientsSpawned = new UnityEvent();

    private bool[] hasSpawnedHash;

    void  Start () {
		/*only the server spawns*/
		if(!NetworkServer.active) return;
		/*first spawn my client*/
		GameObject localClient = Instantiate(prefabLocalClient);
		NetworkIdentity identity = localClient.GetComponent<NetworkIdentity>();
		// With no local player authority, the server keeps authority over this instance.
		identity.localPlayerAuthority = false;
		NetworkServer.Spawn(localClient);
		
		/*Now spawn player clients*/
		
		
		int numberPlayers = LobbyManager.l_singleton.lobbySlots.Length;
		// One flag per lobby slot, all starting false.
		hasSpawnedHash = new bool[numberPlayers];
		for(int i=0;i<numberPlayers;i++){
			hasSpawnedHash[i] = false;
		}
		
	}
	
	
	void Update () {
		if(isServer){
			//check each lobbyslot that should be there isn't and they're ready
			bool allSpawned = true;
			int i = 0;
			for( int numberPlayers = LobbyManager.l_singleton.lobbySlots.Length;i<numberPlayers;i++){
				NetworkLobbyPlayer netLob = LobbyManager.l_singleton.lobbySlots[i];
				if(netLob != null){
					if(netLob.connectionToClient.isReady){
						if(!hasSpawnedHash[i]){
								GameObject localClient = Instantiate(prefabLocalClient);
								NetworkServer.SpawnWithClientAuthority(localClient,netLob.connectionToClient);	
								hasSpawnedHash[i] = true;
						}
					}else{
						// A slot that stops being ready is cleared, so its view is spawned again
						// once it is ready.
						hasSpawnedHash[i] = false;
						allSpawned = false;
					}	
				}else{
					// Empty slots count as done.
					hasSpawnedHash[i] = true;
				}
					
				}
			
			if(allSpawned){
				OnAllLocalClientsSpawned.Invoke();
				// Destroying this object ends the Update checks, so the event fires only once.
				NetworkServer.Destroy(this.gameObject);
			}	
		}
		
	}
}
