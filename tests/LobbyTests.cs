/*
 * Runs the networked lobby end to end in separate worlds: a dedicated server world and client
 * worlds, advanced together by World.Step and read inside each world through Run. Lobby(n) is the
 * shared setup; it clears every world first, so each test starts from a fresh set with index 0 as
 * the server. The tests depend on their order of steps, because each assert only holds once enough
 * steps have passed for messages to cross between worlds. They cover joining and leaving, lobby
 * row sync, the ready countdown and its cancellation, returning from play, and the server-only
 * round timer.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class LobbyTests
{
	// a dedicated server and n of alice, bob, joined on "localhost"
	static World[] Lobby(int n) { World.Clear(); World[] w = new[] { "server", "alice", "bob" }.Take(n + 1).Select(s => s == "server" ? Game.Server() : Game.Client(s)).ToArray(); World.Step(2); foreach (World c in w.Skip(1)) Session.Join(c, "localhost"); World.Step(10); return w; }
	/// <summary>
	/// Run executes the lambda in the given world, so this reads that world's active scene, not a
	/// shared one.
	/// </summary>
	static string Scene(World w) { return w.Run(() => SceneManager.GetActiveScene().name); }
	/// <summary>
	/// Returns null when the world holds no MatchManagerNetworked, which the tests use to check
	/// that the match is gone after a stop or a failed join.
	/// </summary>
	static MatchManagerNetworked Match(World w) { return w.Run(() => Object.FindObjectOfType<MatchManagerNetworked>()); }

	[Fact]
	public void DedicatedServerListensAndMirrorsMatchInfo()
	{
		World[] w = Lobby(1);
		World server = w[0], alice = w[1];
		// The client world must neither run a server nor show the DedicatedServer element under
		// its LobbyCanvas.
		Assert.True(server.Run(() => NetworkServer.active));
		Assert.False(alice.Run(() => NetworkServer.active || Game.Find<CanvasGroup>("LobbyCanvas").transform.Find("DedicatedServer").gameObject.activeSelf));
		// The value is set only on the server; three steps later the client's
		// MatchManagerNetworked must carry 1 connected player, a minimum of 2 and the same 7
		// seconds.
		server.Run(() => LobbyManager.l_singleton.countDownRemain = 7);
		World.Step(3);
		MatchManagerNetworked info = Match(alice);
		Assert.Equal((1, 2, 7f), (info.numPlayersConnected, info.minimumPlayersToStart, info.lobbyCountDownRemain));
		// Stopping through the button shuts the server down, and the match object disappears from
		// both the server and the client world.
		server.Run(() => Game.Find<Button>("StopServerButton").onClick.Invoke());
		World.Step(3);
		Assert.False(server.Run(() => NetworkServer.active));
		Assert.Null(Match(server));
		Assert.Null(Match(alice));
	}

	[Fact]
	public void ClientJoinsAndLeaves()
	{
		// Lobby(0) creates only the server, so alice is made here and her listener is attached
		// before she joins.
		World[] w = Lobby(0);
		World server = w[0], alice = Game.Client("alice");
		int connected = 0;
		// The counter must end at exactly 1, so a single join raises OnClientConnected once.
		alice.Run(() => LobbyManager.l_singleton.Get<UnityEvent>("OnClientConnected").AddListener(() => connected++));
		Session.Join(alice, "localhost");
		World.Step(10);
		Assert.Equal(1, connected);
		Assert.NotNull(alice.Run(Session.Row));
		Assert.Equal(1, server.Run(() => LobbyManager.l_singleton.numPlayers));
		// Leaving through the button must free every server slot and remove all of alice's local
		// PlayerLobby rows.
		alice.Run(() => Game.Find<Button>("LeaveButton").onClick.Invoke());
		World.Step(5);
		Assert.Equal(0, server.Run(() => LobbyManager.l_singleton.numPlayers));
		Assert.All(server.Run(() => LobbyManager.l_singleton.lobbySlots), s => Assert.Null(s));
		Assert.Empty(alice.Run(() => Object.FindObjectsOfType<PlayerLobby>()));
		// A second join after leaving must be accepted again with a fresh slot.
		Session.Join(alice, "localhost");
		World.Step(10);
		Assert.Equal(1, server.Run(() => LobbyManager.l_singleton.numPlayers));
		// Destroying the Client object without the button must also count as a disconnect on the
		// server.
		alice.Run(() => Object.Destroy(Game.Find<Client>("Client")));
		World.Step(5);
		Assert.Equal(0, server.Run(() => LobbyManager.l_singleton.numPlayers));
	}

	[Fact]
	public void WrongAddressDoesNotConnect()
	{
		World[] w = Lobby(0);
		World bob = Game.Client("bob");
		// An address with no server behind it leaves the server count at 0, and bob gets no lobby
		// rows and no match object.
		Session.Join(bob, "10.1.2.3");
		World.Step(10);
		Assert.Equal(0, w[0].Run(() => LobbyManager.l_singleton.numPlayers));
		Assert.Empty(bob.Run(() => Object.FindObjectsOfType<PlayerLobby>()));
		Assert.Null(Match(bob));
	}

	[Fact]
	public void LobbyRowCarriesNameFactionAndReady()
	{
		World[] w = Lobby(2);
		// The asserts below run in every world, the server included, so the name and faction must
		// reach all sides.
		Session.Choose(w[1], "alice", Faction.Human);
		World.Step(5);
		foreach (World x in w)
			x.Run(() =>
			{
				PlayerLobby row = Object.FindObjectsOfType<PlayerLobby>().Single(r => r.Get<string>("playerName") == "alice");
				Assert.Equal(Faction.Human, row.getFactionChoice());
				Assert.Equal("alice", row.Get<InputField>("nameField").text);
				// The chosen faction's button is the disabled one, while the spectator button
				// stays usable.
				Assert.False(row.Get<Button>("buttonHuman").interactable);
				Assert.True(row.Get<Button>("buttonSpectator").interactable);
				Assert.Equal("PanelPlayers", row.transform.parent.name);
			});
		// Each press toggles readiness: the first shows Ready in every world and marks exactly one
		// server slot, and the second clears it everywhere.
		Session.Press(w[1], "buttonReady");
		World.Step(5);
		Assert.All(w, x => Assert.Contains("Ready", x.Run(() => Object.FindObjectsOfType<PlayerLobby>().Select(r => r.Get<Text>("textReady").text))));
		Assert.True(w[0].Run(() => LobbyManager.l_singleton.lobbySlots.Count(s => s != null && s.readyToBegin)) == 1);
		Session.Press(w[1], "buttonReady");
		World.Step(5);
		Assert.All(w, x => Assert.DoesNotContain("Ready", x.Run(() => Object.FindObjectsOfType<PlayerLobby>().Select(r => r.Get<Text>("textReady").text))));
	}

	[Fact]
	public void LateJoinerSeesNamesAndFactionsOfEarlierRows()
	{
		// Both rows get their state before carol exists, so she must receive it on joining.
		World[] w = Lobby(2);
		Session.Choose(w[1], "alice", Faction.Human);
		Session.Choose(w[2], "bob", Faction.Robot);
		World.Step(5);
		World carol = Game.Client("carol");
		Session.Join(carol, "localhost");
		World.Step(10);
		carol.Run(() =>
		{
			PlayerLobby[] rows = Object.FindObjectsOfType<PlayerLobby>().Where(r => !r.isLocalPlayer).ToArray();
			Assert.Equal(new[] { "alice", "bob" }, rows.Select(r => r.Get<InputField>("nameField").text).OrderBy(n => n));
			// The button name is built from the faction, so Faction.Robot gives "buttonRobot", and
			// that one must be disabled.
			Assert.All(rows, r => Assert.False(r.Get<Button>("button" + r.getFactionChoice()).interactable));
			Assert.All(rows, r => Assert.True(r.Get<Button>("buttonSpectator").interactable));
		});
	}

	[Fact]
	public void OtherPlayersRowIsLocked()
	{
		// Index 2 is bob's world, and on it alice's row is the only one that is not local.
		World bob = Lobby(2)[2];
		bob.Run(() =>
		{
			PlayerLobby other = Object.FindObjectsOfType<PlayerLobby>().Single(r => !r.isLocalPlayer), own = Session.Row();
			Assert.False(other.Get<Button>("buttonReady").interactable || other.Get<InputField>("nameField").interactable);
			Assert.False(other.Get<GameObject>("buttonsGroup").activeSelf);
			Assert.True(own.Get<Button>("buttonReady").interactable && own.Get<InputField>("nameField").interactable);
			Assert.True(own.Get<GameObject>("buttonsGroup").activeSelf);
		});
	}

	[Fact]
	public void LobbyScreenShowsCountsAndHidesOutsideLobby()
	{
		string needs = null, countdown = null;
		// Session.Play calls the callback with a label at each stage; the texts are taken at the
		// "joined" and "all ready" stages.
		Session.Play(step =>
		{
			if (step.StartsWith("joined")) needs = Session.clients[0].Run(() => Game.Find<Text>("TextNumPlayerToStart").text);
			if (step.StartsWith("all ready")) countdown = Session.clients[0].Run(() => Game.Find<Text>("TextCountDown").text);
		}, Faction.Human, Faction.Robot);
		World alice = Session.clients[0];
		// With two players and a minimum of two, no more players are needed.
		Assert.Equal("Needs 0 more player(s) to start...", needs);
		Assert.Equal("Start in 9 seconds...", countdown);
		Assert.Equal("PlayScene", alice.Run(() => Game.Find<InputField>("InputMapName").text));
		// The same CanvasGroup is read again after the return to the lobby, so the object survives
		// the scene changes; in PlayScene it is hidden and not interactable.
		CanvasGroup canvas = alice.Run(() => Game.Find<CanvasGroup>("LobbyCanvas"));
		World.Step(5);
		Assert.Equal((0f, false), (canvas.alpha, canvas.interactable));
		// A return started by the server brings alice back to LobbyScene, where the canvas is
		// visible and interactable again.
		Session.server.Run(() => LobbyManager.l_singleton.ServerReturnToLobby());
		Session.Until(() => Scene(alice) == "LobbyScene", 20);
		World.Step(2);
		Assert.Equal((1f, true), (canvas.alpha, canvas.interactable));
		// Just after the return, the PanelPlayers layout group flips enabled from one step to the
		// next.
		VerticalLayoutGroup layout = alice.Run(() => Game.Find<VerticalLayoutGroup>("PanelPlayers"));
		bool before = layout.enabled;
		World.Step(1);
		Assert.NotEqual(before, layout.enabled);
		// After 110 more steps the flipping must have stopped.
		World.Step(110);
		before = layout.enabled;
		World.Step(1);
		Assert.Equal(before, layout.enabled);
	}

	[Fact]
	public void CountdownLocksScreenInLastSeconds()
	{
		World[] w = Lobby(2);
		Session.Press(w[1], "buttonReady");
		Session.Press(w[2], "buttonReady");
		CanvasGroup canvas = w[1].Run(() => Game.Find<CanvasGroup>("LobbyCanvas"));
		// While 0 < remaining < 4 the canvas still accepts input.
		Session.Until(() => Match(w[1]).lobbyCountDownRemain is > 0 and < 4, 500);
		World.Step(1);
		Assert.True(canvas.interactable);
		// Once remaining drops below 3, the canvas is locked.
		Session.Until(() => Match(w[1]).lobbyCountDownRemain is > 0 and < 3, 100);
		World.Step(1);
		Assert.False(canvas.interactable);
	}

	[Fact]
	public void CountdownTextShowsSecondsRoundedUp()
	{
		World[] w = Lobby(1);
		// Sets the server countdown, waits three steps and returns the text alice sees.
		string Shown(float remain)
		{
			w[0].Run(() => LobbyManager.l_singleton.countDownRemain = remain);
			World.Step(3);
			return w[1].Run(() => Game.Find<Text>("TextCountDown").text);
		}
		// 7.5 is shown as 8 and 0.5 as 1, so the text uses the ceiling and never shows 0 while
		// time remains.
		Assert.Equal("Start in 8 seconds...", Shown(7.5f));
		Assert.Equal("Start in 1 seconds...", Shown(0.5f));
	}

	[Fact]
	public void CountdownStartsThePlaySceneUnready()
	{
		float counting = 0;
		// Stores the server countdown at the moment every player is ready.
		Session.Play(step => { if (step.StartsWith("all ready")) counting = Session.server.Run(() => LobbyManager.l_singleton.countDownRemain); }, Faction.Human, Faction.Robot);
		Assert.InRange(counting, 7f, 9.9f);
		Assert.All(Session.clients.Append(Session.server), x => Assert.Equal("PlayScene", Scene(x)));
		// After the scene change the two slots are kept, but none of them is still ready.
		Assert.All(Session.server.Run(() => LobbyManager.l_singleton.lobbySlots.Where(s => s != null).ToArray()), s => Assert.False(s.readyToBegin));
		Assert.Equal(2, Session.server.Run(() => LobbyManager.l_singleton.lobbySlots.Count(s => s != null)));
	}

	[Fact]
	public void UnreadyOrTooFewPlayersCancelCountdown()
	{
		World[] w = Lobby(2);
		World server = w[0], alice = w[1];
		Session.Press(alice, "buttonReady");
		Session.Press(w[2], "buttonReady");
		// Fifty steps after both players are ready, the countdown is running.
		World.Step(50);
		Assert.True(server.Run(() => LobbyManager.l_singleton.countDownRemain) > 0);
		// One player becoming unready resets the countdown to exactly 0.
		Session.Press(alice, "buttonReady");
		World.Step(5);
		Assert.Equal(0, server.Run(() => LobbyManager.l_singleton.countDownRemain));
		Session.Press(alice, "buttonReady");
		World.Step(50);
		Assert.True(server.Run(() => LobbyManager.l_singleton.countDownRemain) > 0);
		// After a re-ready restarts it, bob leaving also resets it, and alice is told one more
		// player is needed.
		w[2].Run(() => Game.Find<Button>("LeaveButton").onClick.Invoke());
		World.Step(5);
		Assert.Equal(0, server.Run(() => LobbyManager.l_singleton.countDownRemain));
		Assert.Equal("Needs 1 more player(s) to start...", alice.Run(() => Game.Find<Text>("TextNumPlayerToStart").text));
		// Six hundred more steps without a scene change show that a stopped countdown stays
		// stopped; each cause writes its own log line.
		World.Step(600);
		Assert.Equal("LobbyScene", Scene(server));
		Assert.Contains(server.log, l => l.Contains("One or more client not ready, countdown stopped"));
		Assert.Contains(server.log, l => l.Contains("Not enough player, countdown stopped"));
	}

	[Fact]
	public void ReturnLobbyGivesLobbyPlayersBack()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		// Slot 0 is forced ready before the return so the test can show that the return clears
		// readiness.
		Session.server.Run(() => LobbyManager.l_singleton.lobbySlots[0].readyToBegin = true);
		World.Step(1);
		// The ServerReturnLobby component is created on the spot, and its method is called
		// directly on the server.
		Session.server.Run(() => new GameObject("Return").AddComponent<ServerReturnLobby>().sv_ReturnLobby());
		World.Step(10);
		Assert.All(Session.clients.Append(Session.server), x => Assert.Equal("LobbyScene", Scene(x)));
		Assert.All(Session.clients, c => c.Run(() =>
		{
			// Each client is back in its lobby row as unready, with no PlayerGame left.
			Assert.False(Session.Row().readyToBegin);
			Assert.Empty(Object.FindObjectsOfType<PlayerGame>());
		}));
		Assert.Equal(2, Session.server.Run(() => LobbyManager.l_singleton.numPlayers));
		Assert.DoesNotContain(Session.server.Run(() => LobbyManager.l_singleton.lobbySlots), s => s != null && s.readyToBegin);
	}

	[Fact]
	public void ReturnLobbyWhenServerEmptyOnce()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		World server = Session.server;
		// DontDestroyOnLoad keeps this watcher alive through the scene changes it causes.
		server.Run(() => Object.DontDestroyOnLoad(new GameObject("Empty", typeof(ReturnLobbyOnServerEmpty))));
		World.Step(5);
		Assert.Equal("PlayScene", Scene(server));
		// The server stays in PlayScene while players are connected, and returns to the lobby once
		// both have left.
		foreach (World c in Session.clients) c.Run(() => Game.Find<Button>("LeaveButton").onClick.Invoke());
		World.Step(50);
		Assert.Equal("LobbyScene", Scene(server));
		// Assert.Single requires the log line exactly once.
		Assert.Single(server.log, l => l.Contains("delete new lobby manager"));
	}

	[Fact]
	public void RoundTimerRunsOnServerOnly()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		World server = Session.server;
		// The client's copy of RoundTimer has no LogicTimerServer, so only the server counts time.
		Assert.Null(Session.clients[0].Run(() => Session.GameObject("RoundTimer").GetComponent<LogicTimerServer>()));
		LogicTimerServer timer = server.Run(() => Game.Find<LogicTimerServer>("RoundTimer"));
		int fired = 0;
		server.Run(() => { timer.Get<UnityEvent>("OnTimer").AddListener(() => fired++); timer.Enable(); });
		// Steps are 0.02 s, so no firing by 245 steps, one by 260 and two by 510 fits a period of
		// about 5 s.
		World.Step(245);
		Assert.Equal(0, fired);
		World.Step(15);
		Assert.Equal(1, fired);
		World.Step(250);
		Assert.Equal(2, fired);
		// Random mode with a 1 to 2 s range; the chosen duration is read after the next firing.
		timer.Set("useRandomDuration", true).Set("minDuration", 1f).Set("maxDuration", 2f);
		Session.Until(() => fired == 3, 300);
		float d = timer.Get<float>("duration");
		Assert.InRange(d, 1f, 2f);
		// For example, d = 1.5 gives 75 steps: 72 steps do not fire, and 6 more (78 in all) fire
		// once.
		World.Step((int)(d / 0.02f) - 3);
		Assert.Equal(3, fired);
		World.Step(6);
		Assert.Equal(4, fired);
		// Once disabled, the timer does not fire in 300 further steps.
		server.Run(timer.Disable);
		World.Step(300);
		Assert.Equal(4, fired);
	}
}
