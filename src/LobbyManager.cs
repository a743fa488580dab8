using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Networking.Match;
using UnityEngine.Events;

/// <summary>
/// Lobby network manager: runs the ready countdown on the server, spawns each player's faction
/// prefab and keeps lobby players alive across scene changes.
/// </summary>
public class LobbyManager : NetworkLobbyManager
{
	public static LobbyManager l_singleton = null;


	[Header("Count Down")]
	[Tooltip("Duration of countdown when players are free to unready")]
	[SerializeField] private int countDownDuration = 10;
	/// <summary>
	/// Lock window in seconds; the UI compares the remaining countdown against it, e.g. with 10 and
	/// 3, controls lock when under 3 seconds remain.
	/// </summary>
	[Tooltip("When to lock player interface before countdown ends? Reason: lobbyplayer should not change ready state at last second")]
	[SerializeField] private int countDownLockDuration = 3;
	[HideInInspector] public float countDownRemain = 0;
	private bool serverCountingDown = false;

	[Header("Output")]
	[SerializeField] private UnityEvent OnClientConnected = new UnityEvent();

	[Header("Player Prefabs")]
	public GameObject playerPrefabHuman;
	public GameObject playerPrefabRobot;
	public GameObject playerPrefabZombie;

	private void Awake()
    {
		Debug.Log("Lobby manager awake: " + gameObject.GetInstanceID());
		// The first instance wins; a later duplicate destroys its own GameObject so l_singleton
		// keeps pointing at the original.
		if (l_singleton == null)
		{
			l_singleton = this;
		}
		else if (l_singleton != this)
		{
			Debug.Log("delete new lobby manager");
			Destroy(gameObject);
		}
	}

	public float getCountDownLockDuration()
	{
		return countDownLockDuration;
	}

	void Update()
	{
	}

	public override void OnServerConnect(NetworkConnection conn)
	{
		Debug.Log("OnServerConnect");
		base.OnServerConnect(conn);
	}

	public override void OnServerDisconnect(NetworkConnection conn)
	{
		Debug.Log("OnServerDisconnect");
		base.OnServerDisconnect(conn);
	}

	/// <summary>
	/// Called by the base lobby once all slots are ready; it resets the remaining time to the full
	/// duration and starts the countdown coroutine.
	/// </summary>
	public override void OnLobbyServerPlayersReady()
	{
		serverCountingDown = true;
		countDownRemain = countDownDuration;
		StartCoroutine(sv_coroutine_CountDown());
	}

	private void sv_cancelCountDown()
	{
		countDownRemain = 0;
		serverCountingDown = false;
	}

	public IEnumerator sv_coroutine_CountDown()
	{
		// Runs once per frame until the time runs out or a cancel sets it to zero, so an unready
		// player or too few players ends the loop on the next check.
		while (countDownRemain > 0)
		{
			yield return null;	// wait 1 frame

			countDownRemain -= Time.deltaTime;

			for (int i=0; i<lobbySlots.Length; ++i)
			{
				if (lobbySlots[i] != null && ! lobbySlots[i].readyToBegin)
				{
                    Debug.LogWarning("One or more client not ready, countdown stopped");

					sv_cancelCountDown();
				}

				// This check sits inside the slot loop, so it repeats for every slot each frame;
				// cancelling again only sets zero and false a second time.
				if (numPlayers < minPlayers)
				{
                    Debug.LogWarning("Not enough player, countdown stopped");
                    sv_cancelCountDown();
				}
			}
		}

		// After a cancel, serverCountingDown is false and the scene is not changed.
		if (serverCountingDown)
		{
			// when countdown completes, enable all players to begin
			for (int i=0; i<lobbySlots.Length; ++i)
			{
				// Ready flags are cleared before the change so players arrive in the play scene
				// unready and must ready up again after returning to the lobby.
				if (lobbySlots[i] != null)
				{
					lobbySlots[i].readyToBegin = false;
				}
			}

			// change scene
			serverCountingDown = false;
			ServerChangeScene(playScene);
		}
	}

	// This Prefab hook integrates player and chosen faction with network connection
	public override GameObject OnLobbyServerCreateGamePlayer(NetworkConnection conn, short playerControllerId)
	{
		// Returns null if no slot matches this connection, or if the chosen faction is Spectator,
		// because the switch has no case for it.
		GameObject obj = null;

		for (int i=0; i<lobbySlots.Length; ++i)
		{
			PlayerLobby pl = lobbySlots[i] as PlayerLobby;
			if (pl != null && pl.connectionToClient == conn)
			{
				// alloc player instance
				switch (pl.getFactionChoice())
				{
				case Faction.Human:		obj = Instantiate(playerPrefabHuman);	break;
				case Faction.Robot:		obj = Instantiate(playerPrefabRobot);	break;
				case Faction.Zombie:	obj = Instantiate(playerPrefabZombie);	break;
				};
			}
		}

		return obj;
	}

	// unity function to change map
	// https://docs.unity3d.com/ScriptReference/Networking.NetworkManager.ServerChangeScene.html
	// Base implementation ignore when ServerChangeScene(onlineScene) and when not ServerChangeScene(offlineScene) !?
	public override void ServerChangeScene(string sceneName)
	{
		// going back to lobby?
		if (sceneName == lobbyScene)
		{
			// don't destroy all lobby slots, take all players
			foreach (NetworkLobbyPlayer lp in lobbySlots)
			{
				if (lp == null)
				{
					continue;
				}

				// give each connection its lobby player back
				NetworkIdentity ni = lp.GetComponent<NetworkIdentity>();
				if (NetworkServer.active)
				{
					lp.GetComponent<NetworkLobbyPlayer>().readyToBegin = false;
					NetworkServer.ReplacePlayerForConnection(ni.connectionToClient, lp.gameObject, ni.playerControllerId);
				}
			}
		}

		// this code stolen from base implementation to produce similar behaviors
		// base class call is done by hiding lobbyScene value which finally call the unity function
		string lobbySceneRestore = lobbyScene;
		// lobbyScene is blanked only during the base call, then restored; the restore must follow
		// the call or later lobby checks would see an empty name.
		lobbyScene = "";
		base.ServerChangeScene(sceneName);
		lobbyScene = lobbySceneRestore;
	}

	// when connection succeed, notify listeners (e.g. show ui panel for player to customize name and faction)
	public override void OnClientConnect(NetworkConnection conn)
	{
		base.OnClientConnect(conn);
		OnClientConnected.Invoke();
	}
	
	public override void OnClientDisconnect(NetworkConnection conn)
	{
		base.OnClientDisconnect(conn);
	}
}
