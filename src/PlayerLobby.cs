using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

/*
* Role: Description of individual players in lobby and interfacing
*        one-time events
*/

public class PlayerLobby : NetworkLobbyPlayer
{
	[SerializeField] private InputField nameField;
	[SerializeField] private Button buttonReady;
	[SerializeField] private LogicBranch logicBranchToggle;
	[SerializeField] private Text textReady;
	[SerializeField] private GameObject buttonsGroup;	// bunch of faction selection buttons

	[SerializeField] private Button buttonSpectator;
	[SerializeField] private Button buttonHuman;
	[SerializeField] private Button buttonRobot;
	[SerializeField] private Button buttonZombie;

	[SerializeField]
	[SyncVar(hook = "Hook_OnPlayerNameChanged")] private string playerName = "Player";
	[SerializeField]
	[SyncVar(hook = "Hook_OnFactionChanged")] private int factionChoice = (int)Faction.Spectator;

	private void Start()
	{
		LobbyUIManager.insertPlayer(this.gameObject);
		// Hooks only run on later changes: show the values this row arrived with.
		Hook_OnPlayerNameChanged(playerName);
		Hook_OnFactionChanged(factionChoice);
		// Rows that belong to other players are read-only on this client.
		if(!isLocalPlayer)
		{
			lockInterface();
		}
	}

	private void Update()
	{
		if (readyToBegin)
		{
			textReady.text = "Ready";
		}
		else
		{
			textReady.text = "NotReady";
		}
	}

	public void toggleReady()
	{
		if (readyToBegin)
		{
			SendNotReadyToBeginMessage();
		}
		else
		{
			SendReadyToBeginMessage();
		}
	}

	// Server side: apply the faction chosen by this player
	[Command]
    public void Cmd_selectFaction(int newFaction)
	{
		// The value is stored as sent; nothing checks that it is a valid Faction value.
		Hook_OnFactionChanged(newFaction);
	}

	// Server side: apply the name chosen by this player
	[Command]
    public void Cmd_changeName(string newName)
	{
		Hook_OnPlayerNameChanged(newName);
	}

	[ClientRpc]
	public void Rpc_unready()
	{
		if (isLocalPlayer)
		{
			SendNotReadyToBeginMessage();
		}
	}

	// Hooks
	// New faction received: store it and disable the button of the chosen faction
	private void Hook_OnFactionChanged(int newFaction)
	{
		// Setting the field here is required because a SyncVar hook replaces the automatic
		// assignment.
		factionChoice = newFaction;
		
		// Revert changes
		buttonSpectator.interactable = true;
		buttonHuman.interactable = true;
		buttonRobot.interactable = true;
		buttonZombie.interactable = true;

		switch (newFaction)
		{
		case (int)Faction.Spectator:	buttonSpectator.interactable = false;	break;
		case (int)Faction.Human:		buttonHuman.interactable = false;		break;
		case (int)Faction.Robot:		buttonRobot.interactable = false;		break;
		case (int)Faction.Zombie:		buttonZombie.interactable = false;		break;
		}
	}

	// New remote player name received from network
	private void Hook_OnPlayerNameChanged(string newName)
	{
		playerName = newName;
		nameField.text = newName;
	}

	public void lockInterface()
	{
		buttonReady.interactable = false;
		nameField.interactable = false;
		buttonsGroup.SetActive(false);
	}
	public void privUnlockInterface()
	{
		buttonReady.interactable = true;
		nameField.interactable = true;
		buttonsGroup.SetActive(true);
	}

	public Faction getFactionChoice()
	{
		return (Faction)factionChoice;
	}
}
