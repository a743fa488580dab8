using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Round flow on the server: a freeze period, then play until two factions have no tickets, then a
/// short pause before returning to the lobby.
/// </summary>
public class PVPMode : GameMode {
	[Header("Parameters")]
	[SerializeField]
	int ticketHuman = 100;
	[SerializeField]
	int ticketRobot = 100;
	[SerializeField]
	int ticketZombie = 100;
	
	[Header("Durations")]
	[SerializeField]
	float durationGameStart = 1.0f;
	float timeGameLoaded = 0.0f;
	[SerializeField]
	float durationGameEnd = 3.0f;
	float timeGameEnded = 0.0f;

	// Use this for initialization
	void Start () {

		if (isServer) {
			OnGameStart.AddListener (unfreezeAllCharacters);

			OnGameStart.AddListener (addDeathListener);

			// Tickets start from the match's player counts, so the serialized defaults are
			// overwritten on the server.
			ticketHuman = MatchManagerNetworked.singleton.humanCount;
			ticketRobot = MatchManagerNetworked.singleton.robotCount;
			ticketZombie = MatchManagerNetworked.singleton.zombieCount;

			timeGameLoaded = Time.time;
		}
	}

	void Update () {
		if (isServer) {
			if (gameStage == GameModeStage.freezeRound) {
				// waiting for game start duration to pass
				if (Time.time > timeGameLoaded + durationGameStart) {
					// Death listeners are added here, so deaths during the freeze round cost no
					// tickets.
					OnGameStart.Invoke ();
					gameStage = GameModeStage.gameInProgress;
				}
			} else if (gameStage == GameModeStage.gameInProgress) {
				// A faction is out at zero tickets or below; with one human, one robot and no
				// zombies, the first death to either side ends the round.
				if ((ticketHuman <= 0 && ticketRobot <= 0) || (ticketHuman <= 0 && ticketZombie <= 0) || (ticketZombie <= 0 && ticketRobot <= 0)) {
					OnGameEnd.Invoke ();

					gameStage = GameModeStage.gameEnded;
					timeGameEnded = Time.time;
				}
			} else if (gameStage == GameModeStage.gameEnded) {
				if (Time.time > timeGameEnded + durationGameEnd) {
					// This is called on every frame after the delay, not once.
					LobbyManager.l_singleton.ServerReturnToLobby ();
				}
			} 
		}
	}

	public void unfreezeAllCharacters() {
		foreach (MovementNetworked movement in FindObjectsOfType<MovementNetworked> ()) {
			movement.setFreeze (false);
		}
	}

	public void addDeathListener () {
		// add death listener to each character
		// so when somebody dies, then decrease respective ticket

		PlayerGame[] allPlayers = FindObjectsOfType<PlayerGame> ();

		// Only players that exist at game start get a listener, and Spectators get none.
		foreach (PlayerGame element in allPlayers) {
			Faction faction = element.getFaction ();
			HealthNetworked healthComponent = element.GetComponent<HealthNetworked>();
			switch(faction){
				case Faction.Human:
					healthComponent.OnDeathServer.AddListener (decrementHumanTicket);
					break;
				case Faction.Robot:
					healthComponent.OnDeathServer.AddListener (decrementRobotTicket);
					break;
				case Faction.Zombie:
					healthComponent.OnDeathServer.AddListener (decrementZombieTicket);
					break;
			}
		}
	}

	public void decrementHumanTicket() {
		ticketHuman--;
	}

	public void decrementRobotTicket() {
		ticketRobot--;
	}

	public void decrementZombieTicket() {
		ticketZombie--;
	}
}
