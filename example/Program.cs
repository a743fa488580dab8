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
	public static World server;
	public static World[] clients;

	/// <summary>A dedicated server and one client world a faction; the clients join, take a name and their
	/// faction, ready up and play once the countdown ends.</summary>
	public static void Play(Action<string> report, params Faction[] factions)
	{
		World.Clear();
		server = Game.Server();
		string[] names = { "alice", "bob", "carol", "dave" };
		clients = factions.Select((f, i) => Game.Client(names[i])).ToArray();
		World.Step(5);
		report?.Invoke("dedicated server started");
		foreach (World c in clients) Join(c, "localhost");
		World.Step(10);
		for (int i = 0; i < clients.Length; i++) Choose(clients[i], names[i], factions[i]);
		World.Step(5);
		report?.Invoke("joined, named, factions chosen");
		foreach (World c in clients) Press(c, "buttonReady");
		World.Step(100);
		report?.Invoke("all ready, counting down");
		int players = factions.Count(f => f != Faction.Spectator);
		Until(() => clients.All(c => c.Run(() => SceneManager.GetActiveScene().name == "PlayScene"
			&& Object.FindObjectsOfType<PlayerGame>().Length == players)), 1000);
		report?.Invoke("play scene loaded, players spawned");
	}

	public static void Main()
	{
		Play(State, Faction.Human, Faction.Robot, Faction.Zombie);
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
			World.Step();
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

	/// <summary>Types the address into the client's field and presses Join.</summary>
	public static void Join(World client, string address)
	{
		client.Run(() =>
		{
			Game.Find<InputField>("ServerIP").text = address;
			Game.Find<Button>("JoinButton").onClick.Invoke();
		});
	}

	/// <summary>The client's own lobby row.</summary>
	public static PlayerLobby Row() { return Object.FindObjectsOfType<PlayerLobby>().FirstOrDefault(p => p.isLocalPlayer); }

	public static void Choose(World client, string name, Faction faction)
	{
		client.Run(() =>
		{
			InputField field = Row().Get<InputField>("nameField");
			field.text = name;
			field.onEndEdit.Invoke(name);
			Row().Get<Button>("button" + faction).onClick.Invoke();
		});
	}

	/// <summary>Clicks a button of the client's own row.</summary>
	public static void Press(World client, string button) { client.Run(() => Row().Get<Button>(button).onClick.Invoke()); }

	public static void Until(Func<bool> done, int frames)
	{
		for (int i = 0; i < frames && !done(); i++) World.Step();
	}

	public static void Hold(World w, KeyCode key, int frames)
	{
		w.Run(() => Input.SetKey(key, true));
		World.Step(frames);
		w.Run(() => Input.SetKey(key, false));
	}

	/// <summary>Moves the world's mouse over the object of that name.</summary>
	public static void Aim(World w, string target)
	{
		w.Run(() => Input.mousePosition = Camera.main.WorldToScreenPoint(GameObject(target).transform.position));
	}

	public static GameObject GameObject(string name)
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
			InventoryNetworked hand = p.GetComponent<InventoryNetworked>();
			if (hand != null) line += " holds " + (hand.Get<ItemBase>("currentItem") != null ? hand.Get<ItemBase>("currentItem").name : "-");
			if (inventory != null) line += " slots " + string.Join(",", inventory.Get<System.Collections.Generic.List<GameObject>>("slots").Select(s => s != null ? s.name : "-"));
		}
		PVPMode mode = Object.FindObjectOfType<PVPMode>();
		if (mode != null && mode.isServer)
			line += " | tickets H" + mode.Get<int>("ticketHuman") + " R" + mode.Get<int>("ticketRobot") + " Z" + mode.Get<int>("ticketZombie");
		return line;
	}
}
