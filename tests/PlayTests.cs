/*
 * Plays full networked rounds through Session.Play, which leaves a server and a client for each
 * faction passed in the PlayScene. The tests then check that gameplay state agrees across worlds:
 * spawned players and controllers, PvP tickets and round end, health and death events, snapshot
 * buffers, movement, server time, inventory, firing, camera and the debug UI. F finds a named
 * component inside a given world. Press holds a key and then steps 10 times, so the effect has
 * spread to every world before the next assert. Within each test the order of steps matters,
 * because values are read only after enough World.Step calls for messages to cross.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class PlayTests
{
	/// <summary>
	/// Game.Find runs inside the world, so objects with the same name in different worlds resolve
	/// to that world's copy.
	/// </summary>
	static T F<T>(World w, string name) where T : Component { return w.Run(() => Game.Find<T>(name)); }
	/// <summary>
	/// Holds the key for 8 through Session.Hold, then advances 10 steps.
	/// </summary>
	static void Press(World w, KeyCode key) { Session.Hold(w, key, 8); World.Step(10); }

	[Fact]
	public void GamePlayersByFaction()
	{
		// The spectator client gets no PlayerGame of its own but sees the three others.
		Session.Play(null, Faction.Human, Faction.Robot, Faction.Zombie, Faction.Spectator);
		World[] c = Session.clients;
		string[] names = { "Human(Clone)", "Robot(Clone)", "Zombie(Clone)" };
		Assert.Equal(new[] { Faction.Human, Faction.Robot, Faction.Zombie },
			Session.server.Run(() => Object.FindObjectsOfType<PlayerGame>().Select(p => p.getFaction()).OrderBy(f => f).ToArray()));
		Assert.Equal(3, c[3].Run(() => Object.FindObjectsOfType<PlayerGame>().Count(p => !p.isLocalPlayer)));
		for (int i = 0; i < 3; i++)
		{
			PlayerGame own = F<PlayerGame>(c[i], names[i]);
			Assert.True(own.isLocalPlayer);
			// Each player starts within 0.01 of one of its own faction's spawn points.
			Assert.True(c[i].Run(() => SpawnPointManager.getSpawnPoints(own.getFaction())
				.Any(s => Vector2.Distance(s.transform.position, own.transform.position) < 0.01f)));
			// A player's controller child is active only on its owner's client, never on the
			// server or on other clients' copies.
			foreach (World w in new[] { Session.server, c[i] })
				foreach (string n in names)
					Assert.Equal(w == c[i] && n == names[i], F<PlayerGame>(w, n).Get<GameObject>("controller").activeSelf);
		}
	}

	[Fact]
	public void PlaySceneWithoutLobbyGetsOneLobbyManager()
	{
		World.Clear();
		// A single world with no session or server, loading PlayScene twice.
		World solo = new World("solo", new[] { "PlayScene" }, Game.Build);
		World.Step(3);
		solo.Run(() => SceneManager.LoadScene("PlayScene"));
		World.Step(3);
		// After the reload there is exactly one LobbyManager and no SpawnLobbyManager, and the
		// awake message is logged once.
		Assert.Equal(1, solo.Run(() => Object.FindObjectsOfType<LobbyManager>().Length));
		Assert.Empty(solo.Run(() => Object.FindObjectsOfType<SpawnLobbyManager>()));
		Assert.Single(solo.log, l => l.Contains("Lobby manager awake"));
		// with no server, the per-client action spawners make nothing
		Assert.DoesNotContain(solo.log, l => l.Contains("Error"));
		Assert.Empty(solo.Run(() => Object.FindObjectsOfType<NetworkIdentity>().Where(n => n.name.EndsWith("(Clone)"))));
	}

	[Fact]
	public void PvpRound()
	{
		Session.Play(null, Faction.Human, Faction.Robot, Faction.Zombie);
		World server = Session.server;
		// Listeners are added to the server's PVPMode, so starts and ends count server-side
		// events.
		PVPMode mode = F<PVPMode>(server, "PVPMode");
		int starts = 0, ends = 0;
		mode.Get<UnityEvent>("OnGameStart").AddListener(() => starts++);
		mode.Get<UnityEvent>("OnGameEnd").AddListener(() => ends++);
		string tickets() => mode.Get<int>("ticketHuman") + " " + mode.Get<int>("ticketRobot") + " " + mode.Get<int>("ticketZombie");
		void kill(string n) => server.Run(() => F<HealthNetworked>(server, n).Sv_reduceHealth(100));
		// The round opens frozen, with the zombie's movement locked.
		Assert.Equal(GameModeStage.freezeRound, mode.Get<GameModeStage>("gameStage"));
		Assert.True(F<MovementNetworked>(server, "Zombie(Clone)").Get<bool>("freezeMovement"));
		// Within 55 steps the round has started once and movement is free.
		World.Step(55);
		Assert.Equal((1, GameModeStage.gameInProgress), (starts, mode.Get<GameModeStage>("gameStage")));
		Assert.False(F<MovementNetworked>(server, "Zombie(Clone)").Get<bool>("freezeMovement"));
		MatchManagerNetworked match = server.Run(() => MatchManagerNetworked.singleton);
		// Tickets start equal to the match's per-faction counts.
		Assert.Equal(match.humanCount + " " + match.robotCount + " " + match.zombieCount, tickets());
		kill("Zombie(Clone)"); // one faction out (below 0): the round goes on
		World.Step(2);
		Assert.Equal(("1 1 -1", 0, GameModeStage.gameInProgress), (tickets(), ends, mode.Get<GameModeStage>("gameStage")));
		kill("Robot(Clone)");
		World.Step(1);
		// A second kill on the already-dead robot takes no ticket.
		kill("Robot(Clone)"); // dead already: no ticket
		World.Step(1);
		Assert.Equal(("1 0 -1", 1, GameModeStage.gameEnded), (tickets(), ends, mode.Get<GameModeStage>("gameStage")));
		// The return to the lobby happens between 140 and 155 steps after the round ends, in every
		// world.
		World.Step(140);
		Assert.Equal("PlayScene", server.Run(() => SceneManager.GetActiveScene().name));
		World.Step(15);
		Assert.All(Session.clients.Append(server), w => Assert.Equal("LobbyScene", w.Run(() => SceneManager.GetActiveScene().name)));
	}

	[Fact]
	public void Health()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		World server = Session.server, alice = Session.clients[0], bob = Session.clients[1];
		World[] all = { server, alice, bob };
		var fired = new List<string>();
		foreach (World w in all)
		{
			// Listeners on all three events are added in every world, each tagged with that
			// world's name.
			HealthNetworked h = F<HealthNetworked>(w, "Robot(Clone)");
			h.OnDeathServer.AddListener(() => fired.Add(w.name + " server"));
			h.OnDeathLocal.AddListener(() => fired.Add(w.name + " local"));
			h.OnDeathClient.AddListener(() => fired.Add(w.name + " client"));
		}
		// The server has no Scaler, while alice has two.
		Assert.Empty(server.Run(() => Object.FindObjectsOfType<Scaler>()));
		Transform bar = alice.Run(() => Object.FindObjectsOfType<Attachmentment>().First(a => a.Get<Transform>("parent")?.name == "Robot(Clone)").transform);
		// The bar attached to the robot sits at the robot's position.
		Assert.Equal(2, alice.Run(() => Object.FindObjectsOfType<Scaler>().Length));
		Assert.Equal((Vector2)F<Transform>(alice, "Robot(Clone)").position, (Vector2)bar.position);
		HealthNetworked robot = F<HealthNetworked>(server, "Robot(Clone)");
		server.Run(() => robot.Sv_reduceHealth(30));
		World.Step(2);
		// 30 damage leaves the bar at 0.7 of full width.
		Assert.Equal(0.7f, bar.localScale.x, 3);
		// The robot dies at 70 more; the extra 10 adds no event.
		server.Run(() => { robot.Sv_reduceHealth(70); robot.Sv_reduceHealth(10); });
		World.Step(2);
		Assert.Equal(new[] { "alice client", "bob local", "server server" }, fired.OrderBy(x => x));
		foreach (World w in all)
			Assert.False(F<SpriteRenderer>(w, "Robot(Clone)").enabled || F<Collider2D>(w, "Robot(Clone)").enabled);
		// Each world raised exactly one death event by role: server on the server, local on bob
		// who owns the robot, client on alice; renderer and collider are off everywhere until
		// revive restores them and a full bar.
		server.Run(() => robot.Sv_revive());
		World.Step(2);
		Assert.Equal(1f, bar.localScale.x, 3);
		foreach (World w in all)
			Assert.True(F<SpriteRenderer>(w, "Robot(Clone)").enabled && F<Collider2D>(w, "Robot(Clone)").enabled);
	}

	[Fact]
	public void SnapshotSync()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		World server = Session.server, alice = Session.clients[0], bob = Session.clients[1];
		SnapShotNetSync mine = F<SnapShotNetSync>(alice, "Human(Clone)");
		// Alice writes into her own send buffer; the server copy receives it.
		mine.sendBuf_snapShot_i[(int)eSnapShot_int.ActiveSlot_Ammo] = 42;
		int sent = mine.Get<int>("_numUpdateSent");
		World.Step(50);
		// 50 steps yield 45 to 50 sends.
		Assert.InRange(mine.Get<int>("_numUpdateSent") - sent, 45, 50); // sendRatePerSecond 60: every 0.02 s frame
		Assert.Equal(42, F<SnapShotNetSync>(server, "Human(Clone)").receiveBuf_snapShot_i[(int)eSnapShot_int.ActiveSlot_Ammo]);
		// the server broadcasts its own buffers, not the player's
		Assert.Equal(0, F<SnapShotNetSync>(bob, "Human(Clone)").receiveBuf_snapShot_i[(int)eSnapShot_int.ActiveSlot_Ammo]);
		// The server's send buffer has ServerBatchMode set and both clients receive it, while
		// alice's own send buffer keeps it false.
		Assert.True(F<SnapShotNetSync>(server, "Human(Clone)").sendBuf_snapShot_b[(int)eSnapShot_bool.ServerBatchMode]);
		foreach (World w in new[] { alice, bob })
			Assert.True(F<SnapShotNetSync>(w, "Human(Clone)").receiveBuf_snapShot_b[(int)eSnapShot_bool.ServerBatchMode]);
		Assert.False(F<SnapShotNetSync>(alice, "Human(Clone)").sendBuf_snapShot_b[(int)eSnapShot_bool.ServerBatchMode]);
	}

	[Fact]
	public void MoveAndAim()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		World alice = Session.clients[0];
		World[] others = { Session.server, Session.clients[1] };
		Transform me = F<Transform>(alice, "Human(Clone)");
		float x = me.position.x;
		// Holding D gives alice a velocity above 1 along x, and the server and bob see the same
		// velocity.
		Session.Hold(alice, KeyCode.D, 10);
		World.Step(12);
		Assert.True(F<Rigidbody2D>(alice, "Human(Clone)").velocity.x > 1);
		foreach (World w in others)
			Assert.Equal(F<Rigidbody2D>(alice, "Human(Clone)").velocity, F<Rigidbody2D>(w, "Human(Clone)").velocity);
		// After A and 30 steps she is still more than 0.5 right of the start and faces the mouse
		// above her at 90 degrees; the other copies agree within 0.01 and 89 to 91 degrees.
		Session.Hold(alice, KeyCode.A, 10);
		alice.Run(() => Input.mousePosition = Camera.main.WorldToScreenPoint(me.position + Vector3.up * 3));
		World.Step(30);
		Assert.True(me.position.x > x + 0.5f);
		Assert.Equal(90, me.eulerAngles.z, 2);
		foreach (World w in others)
		{
			Transform copy = F<Transform>(w, "Human(Clone)");
			Assert.True(Vector2.Distance(me.position, copy.position) < 0.01f);
			Assert.InRange(copy.eulerAngles.z, 89, 91);
		}
	}

	[Fact]
	public void ServerTime()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		ServerTimeNetSync t = F<ServerTimeNetSync>(Session.clients[0], "Human(Clone)");
		float last = 0;
		for (int i = 0; i < 12; i++)
		{
			World.Step(1);
			float predicted = t.Get<float>("_syncL_serverTime_predicted");
			// Every step, the client's predicted server time is 0 to 0.03 behind the server's real
			// time (just over one 0.02 s step), and it strictly increases.
			Assert.InRange(Session.server.Run(() => Time.realtimeSinceStartup) - predicted, 0, 0.03f);
			Assert.True(predicted > last);
			last = predicted;
		}
	}

	[Fact]
	public void Inventory()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		World server = Session.server, alice = Session.clients[0], bob = Session.clients[1];
		World[] all = { server, alice, bob };
		World.Step(20);
		// E puts the Human gun in the first of four slots, in every world.
		Press(alice, KeyCode.E);
		foreach (World w in all)
			Assert.Equal(new[] { F<Transform>(w, "GunNew Human").gameObject, null, null, null },
				F<InventoryEquipmentNetSync>(w, "Human(Clone)").Get<List<GameObject>>("slots"));
		// Both clients receive 30 bullets for slot 1.
		foreach (World w in new[] { alice, bob })
			Assert.Equal(30, F<SnapShotNetSync>(w, "Human(Clone)").receiveBuf_snapShot_i[(int)eSnapShot_int.Inventory_Slot1_Bullet]);
		// After moving, the held gun stays on the player and its renderer is visible, while its
		// collider and NetworkTransform are off.
		Session.Hold(alice, KeyCode.W, 10);
		Session.Hold(alice, KeyCode.S, 10);
		World.Step(10);
		foreach (World w in all)
		{
			Transform gun = F<Transform>(w, "GunNew Human");
			Assert.True(Vector2.Distance(F<Transform>(w, "Human(Clone)").position, gun.position) < 0.01f);
			Assert.True(gun.Find("renderer").gameObject.activeSelf);
			Assert.False(gun.GetComponent<Collider2D>().enabled || gun.GetComponent<NetworkTransform>().enabled);
		}
		// Alpha2 selects an empty slot, so there is no active slot and the gun is hidden.
		Press(alice, KeyCode.Alpha2);
		foreach (World w in all)
		{
			Assert.Null(F<InventoryEquipmentNetSync>(w, "Human(Clone)").getActiveSlot());
			Assert.False(F<Transform>(w, "GunNew Human").Find("renderer").gameObject.activeSelf);
		}
	}

	[Fact]
	public void InventoryBranches()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		World server = Session.server, alice = Session.clients[0];
		World.Step(20);
		List<GameObject> slots() => F<InventoryEquipmentNetSync>(server, "Human(Clone)").Get<List<GameObject>>("slots");
		GameObject gun = F<Transform>(server, "GunNew Human").gameObject;
		// At (-4, 0) the gun is out of reach, so E picks up nothing.
		gun.transform.position = new Vector3(-4, 0, 0); // out of PICKUP_RADIUS
		Press(alice, KeyCode.E);
		Assert.All(slots(), Assert.Null);
		gun.transform.position = new Vector3(-7, 0, 0);
		// Four copies of the Robot gun are placed far away at y = 30 to 33 and fill every slot.
		List<GameObject> full = server.Run(() => Enumerable.Range(0, 4)
			.Select(i => Object.Instantiate(F<Transform>(server, "GunNew Robot").gameObject, new Vector3(0, 30 + i, 0), Quaternion.identity)).ToList());
		F<InventoryEquipmentNetSync>(server, "Human(Clone)").Set("slots", full.ToList());
		// With no free slot, E leaves the slots unchanged even though the gun is now in reach.
		Press(alice, KeyCode.E);
		Assert.Equal(full, slots());
		// Alpha3 selects the third slot (index 2) and G drops it, leaving null there; E then fills
		// that slot with the Human gun.
		Press(alice, KeyCode.Alpha3);
		Press(alice, KeyCode.G);
		Assert.Equal(new[] { full[0], full[1], null, full[3] }, slots());
		Press(alice, KeyCode.E);
		Assert.Equal(new[] { full[0], full[1], gun, full[3] }, slots());
	}

	[Fact]
	public void Fire()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		World server = Session.server, alice = Session.clients[0];
		World.Step(20);
		Press(alice, KeyCode.E);
		Session.Aim(alice, "Robot(Clone)");
		World.Step(2);
		// Firing spawns the bullet on alice at once; the server has none until 15 steps later.
		Session.Hold(alice, KeyCode.Mouse0, 1);
		BulletNew local = alice.Run(() => Object.FindObjectsOfType<BulletNew>().Single());
		Assert.Empty(server.Run(() => Object.FindObjectsOfType<BulletNew>()));
		World.Step(15);
		BulletNew remote = server.Run(() => Object.FindObjectsOfType<BulletNew>().Single());
		BulletNew other = Session.clients[1].Run(() => Object.FindObjectsOfType<BulletNew>().Single());
		// Only the server's bullet has authority, and alice's and bob's copies share its angle.
		Assert.True(remote.hasAuthority && !local.hasAuthority && !other.hasAuthority);
		Assert.Equal(local.transform.eulerAngles.z, other.transform.eulerAngles.z, 3);
		// The bullet deviates from the gun angle by at least 0.001 and at most 1 degree.
		float spread = Mathf.DeltaAngle(F<GunNew>(alice, "GunNew Human").getAngle(), local.transform.eulerAngles.z);
		Assert.InRange(System.Math.Abs(spread), 0.001f, 1);
		Assert.Equal(local.transform.eulerAngles.z, remote.transform.eulerAngles.z, 3);
		// The hit leaves the robot at health 60 in every world.
		foreach (World w in Session.clients.Append(server))
			Assert.Equal(60, F<HealthNetworked>(w, "Robot(Clone)").Get<float>("health"));
	}

	[Fact]
	public void FireRateAndModes()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		World alice = Session.clients[0], bob = Session.clients[1];
		World.Step(20);
		Press(alice, KeyCode.E);
		Press(bob, KeyCode.E);
		foreach (World w in Session.clients)
			w.Run(() => { Input.mousePosition = new Vector3(400, 600, 0); Input.SetKey(KeyCode.Mouse0, true); });
		World.Step(50);
		// The Human gun spends 8 to 13 of its 30 bullets, and the Robot gun spends exactly 1.
		Assert.InRange(30 - F<GunNew>(alice, "GunNew Human").bullet, 8, 13); // automatic, 12 a second
		Assert.Equal(1, 30 - F<GunNew>(bob, "GunNew Robot").bullet); // single shot
	}

	[Fact]
	public void CameraFollowsAndZooms()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		World alice = Session.clients[0];
		Transform me = F<Transform>(alice, "Human(Clone)");
		Camera cam = F<Camera>(alice, "Main Camera");
		Session.Hold(alice, KeyCode.W, 10);
		// The camera sits on the player's x and y at z = -10.
		Assert.Equal(new Vector3(me.position.x, me.position.y, -10), cam.transform.position);
		// The size changes by minus the scroll and is clamped to 10..30: starting at 10, -5 gives
		// 15, -100 gives 115 clamped to 30, 3 gives 27, and 100 gives -73 clamped to 10.
		foreach (var (scroll, size) in new[] { (-5, 15), (-100, 30), (3, 27), (100, 10) })
		{
			alice.Run(() => Input.mouseScrollDelta = new Vector2(0, scroll));
			World.Step(1);
			Assert.Equal(size, cam.orthographicSize);
		}
		PlayerControl control = alice.Run(() => Object.FindObjectOfType<PlayerControl>());
		// PlayerControl holds the local player's own sync components.
		Assert.Same(me.GetComponent<PlayerControlNetSync>(), control.Get<PlayerControlNetSync>("playerControlNetSync"));
		Assert.Same(me.GetComponent<InventoryEquipmentNetSync>(), control.Get<InventoryEquipmentNetSync>("inventoryEquipmentNetSync"));
	}

	[Fact]
	public void NetSyncDebugView()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		World bob = Session.clients[1];
		World.Step(20);
		Press(bob, KeyCode.E);
		Transform ui = F<Transform>(bob, "NetSyncTableDebugUI");
		string[] tables = { "boolTable", "floatTable", "intTable", "gameObjectTable" };
		// After a first Z all four tables are hidden; after that, each key shows only its own
		// table.
		Press(bob, KeyCode.Z);
		Assert.All(tables, t => Assert.False(ui.Find(t).gameObject.activeSelf));
		Session.Aim(bob, "Robot(Clone)");
		Press(bob, KeyCode.Mouse1);
		// Send and receive rows differ only in Server Batch and in the gun object shown in slot1.
		string x = "x\t\t" + F<Transform>(bob, "Robot(Clone)").position.x;
		string[] send = { "Server Batch\t\tfalse", x, "activeSlot\t\t1", "slot1\t\t" };
		string[] receive = { "Server Batch\t\ttrue", x, "activeSlot\t\t1", "slot1\t\t" + F<Transform>(bob, "GunNew Robot").gameObject };
		// The row index inside each table's Send and Receive children, for the bool, float, int
		// and gameObject tables.
		int[] row = { 2, 4, 5, 2 };
		KeyCode[] keys = { KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.V };
		for (int i = 0; i < 4; i++)
		{
			Press(bob, keys[i]);
			for (int t = 0; t < 4; t++) Assert.Equal(t == i, ui.Find(tables[t]).gameObject.activeSelf);
			Assert.Equal(send[i], ui.Find(tables[i] + "/Send").GetChild(row[i]).GetComponent<Text>().text);
			Assert.Equal(receive[i], ui.Find(tables[i] + "/Receive").GetChild(row[i]).GetComponent<Text>().text);
		}
		// The console keeps the last four lines, so "a" is pushed out.
		bob.Run(() => { foreach (string s in new[] { "a", "b", "c", "d", "e" }) NetSyncTableDebugUI.printString(s); });
		Assert.Equal(new[] { "b", "c", "d", "e" }, Enumerable.Range(0, 4).Select(l => ui.Find("Console").GetChild(l).GetComponent<Text>().text));
	}

	[Fact]
	public void LocalAuthorityBlue()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		World[] worlds = { Session.server, Session.clients[0], Session.clients[1] };
		string[] own = { null, "Human(Clone)", "Robot(Clone)" };
		// On each client its own player is blue and the others are white; on the server every
		// player is white.
		for (int i = 0; i < 3; i++)
			foreach (string n in new[] { "Human(Clone)", "Robot(Clone)" })
				Assert.Equal(n == own[i] ? Color.blue : Color.white, F<SpriteRenderer>(worlds[i], n).color);
	}
}
