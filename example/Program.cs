// The start: a dedicated server world and three client worlds play a scripted session, printing the
// log and a line of state between steps.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Session
{
	static World server;
	static World[] clients;

	public static void Main()
	{
		server = Game.Server();
		clients = new[] { Game.Client("alice"), Game.Client("bob"), Game.Client("carol") };
		World.Step(5);
		State("dedicated server started");

		string[] factions = { "Human", "Robot", "Zombie" };
		for (int i = 0; i < clients.Length; i++)
			clients[i].Run(() =>
			{
				Game.Find<InputField>("ServerIP").text = "localhost";
				Game.Find<Button>("JoinButton").onClick.Invoke();
			});
		World.Step(10);
		for (int i = 0; i < clients.Length; i++)
		{
			string name = clients[i].name, faction = factions[i];
			clients[i].Run(() =>
			{
				PlayerLobby row = Object.FindObjectsOfType<PlayerLobby>().First(p => p.isLocalPlayer);
				InputField field = row.Get<InputField>("nameField");
				field.text = name;
				field.onEndEdit.Invoke(name);
				row.Get<Button>("button" + faction).onClick.Invoke();
			});
		}
		World.Step(5);
		State("joined, named, factions chosen");

		foreach (World c in clients) c.Run(() => Object.FindObjectsOfType<PlayerLobby>().First(p => p.isLocalPlayer).Get<Button>("buttonReady").onClick.Invoke());
		World.Step(100);
		State("all ready, counting down");
		Until(() => clients.All(c => c.Run(() => SceneManager.GetActiveScene().name) == "PlayScene" && c.Run(() => Object.FindObjectsOfType<PlayerGame>().Length == 3)), 1000);
		State("play scene loaded, players spawned");

		World alice = clients[0], bob = clients[1], carol = clients[2];
		Hold(carol, KeyCode.D, 10);
		State("zombie held in the freeze round");
		Until(() => server.Run(() => Object.FindObjectsOfType<MovementNetworked>().All(m => !m.Get<bool>("freezeMovement"))), 200);
		World.Step(5);

		Hold(alice, KeyCode.W, 10); Hold(alice, KeyCode.S, 10);
		Hold(bob, KeyCode.S, 10); Hold(bob, KeyCode.W, 10);
		Hold(carol, KeyCode.D, 10); Hold(carol, KeyCode.A, 10);
		State("players moved");

		Hold(carol, KeyCode.E, 1);
		World.Step(5);
		State("zombie picked up the Gun");
		Aim(carol, "Robot(Clone)");
		World.Step(10);
		Hold(carol, KeyCode.Mouse0, 1);
		World.Step(20);
		State("zombie shot the robot");

		Hold(alice, KeyCode.E, 2);
		World.Step(10);
		Hold(alice, KeyCode.Alpha1, 1);
		State("human picked up GunNew Human into slot 1");
		for (int shot = 0; shot < 5 && bob.Run(() => SceneManager.GetActiveScene().name) == "PlayScene"; shot++)
		{
			Aim(alice, "Robot(Clone)");
			Hold(alice, KeyCode.Mouse0, 1);
			World.Step(20);
			State("human fired");
			if (server.Run(() => Game.Find<HealthNetworked>("Robot(Clone)").Get<float>("health")) <= 0) break;
		}
		Until(() => clients.All(c => c.Run(() => SceneManager.GetActiveScene().name) == "LobbyScene"), 500);
		World.Step(10);
		State("round over, back in the lobby");

		foreach (World c in clients) c.Run(() => Game.Find<Button>("LeaveButton").onClick.Invoke());
		World.Step(5);
		State("players left");
		server.Run(() => Game.Find<Button>("StopServerButton").onClick.Invoke());
		World.Step(5);
		State("server stopped");
	}

	static void Until(Func<bool> done, int frames)
	{
		for (int i = 0; i < frames && !done(); i++) World.Step();
	}

	static void Hold(World w, KeyCode key, int frames)
	{
		w.Run(() => Input.SetKey(key, true));
		World.Step(frames);
		w.Run(() => Input.SetKey(key, false));
	}

	/// <summary>Moves the world's mouse over the object of that name.</summary>
	static void Aim(World w, string target)
	{
		w.Run(() => Input.mousePosition = Camera.main.WorldToScreenPoint(GameObject(target).transform.position));
	}

	static GameObject GameObject(string name)
	{
		return Object.FindObjectsOfType<Transform>().First(t => t.name == name).gameObject;
	}

	static void State(string step)
	{
		Console.WriteLine("---- " + step);
		foreach (World w in new[] { server }.Concat(clients))
			Console.WriteLine("  " + w.Run(() => Describe(w)));
	}

	static string Describe(World w)
	{
		string line = w.name + ": " + SceneManager.GetActiveScene().name;
		var rows = Object.FindObjectsOfType<PlayerLobby>();
		if (rows.Length > 0)
			line += " | rows " + string.Join(", ", rows.Select(r => r.Get<string>("playerName") + "/" + r.getFactionChoice() + "/" + r.Get<Text>("textReady").text));
		if (MatchManagerNetworked.singleton != null)
			line += " | players " + MatchManagerNetworked.singleton.numPlayersConnected + "/" + MatchManagerNetworked.singleton.minimumPlayersToStart
				+ " countdown " + MatchManagerNetworked.singleton.lobbyCountDownRemain.ToString("0.0");
		foreach (PlayerGame p in Object.FindObjectsOfType<PlayerGame>())
		{
			line += " | " + p.getFaction() + " at " + (Vector2)p.transform.position + " hp " + p.GetComponent<HealthNetworked>().Get<float>("health");
			var inventory = p.GetComponent<InventoryEquipmentNetSync>();
			if (inventory != null) line += " slots " + string.Join(",", inventory.Get<System.Collections.Generic.List<GameObject>>("slots").Select(s => s != null ? s.name : "-"));
		}
		PVPMode mode = Object.FindObjectOfType<PVPMode>();
		if (mode != null && mode.isServer)
			line += " | tickets H" + mode.Get<int>("ticketHuman") + " R" + mode.Get<int>("ticketRobot") + " Z" + mode.Get<int>("ticketZombie");
		return line;
	}
}
