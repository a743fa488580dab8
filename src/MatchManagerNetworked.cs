/*
 * Holds lobby and match settings as SyncVars so clients see the server's values. On the server,
 * Update copies player counts and the countdown from the LobbyManager singleton each frame. The
 * lobby UI reads them through the static singleton to show how many players are still needed and
 * how many seconds are left.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MatchManagerNetworked : NetworkBehaviour
{
	public static MatchManagerNetworked singleton;  // singleton


	// Lobby part
	[SyncVar, Header("Lobby")] public string lobbyScene = "LobbyScene";
	[SyncVar] public float lobbyCountDownRemain = 0;
	[SyncVar] public int numPlayersConnected = 0;
	[SyncVar] public int minimumPlayersToStart = 3;

	// Game part
	[SyncVar, Header("Game")] public string mapScene = "PlayScene";
	[SyncVar] public int humanCount = 10;
	[SyncVar] public int robotCount = 10;
	[SyncVar] public int zombieCount = 10;

	private void Awake()
	{
		Debug.Log("match manager awake");

		
		if(singleton == null)
		{
			singleton = this;
		}
		else if(singleton != this)
		{
			Destroy(gameObject);
		}

		// preserve in transition
		DontDestroyOnLoad(this);
	}

	private void Start()
	{
	}

	private void Update()
	{
		// Update for every frame to ensure variables are up to date
		if (isServer)
		{
			numPlayersConnected = LobbyManager.l_singleton.numPlayers;
			minimumPlayersToStart = LobbyManager.l_singleton.minPlayers;
			// Clients read this copy because the countdown coroutine that lowers countDownRemain
			// runs only on the server.
			lobbyCountDownRemain = LobbyManager.l_singleton.countDownRemain;
		}
	}

	public override void PreStartClient()
	{
	}
}
