/*
 * Plays a session with a zombie and a human player, then checks the server world and both client
 * worlds: the action objects spawned for each client, frozen and live movement, picking up and
 * dropping, the server's refusals, and the replay and damage of shots. Each test acts inside one
 * world through Run, by holding keys, moving the mouse or calling methods, and then steps every
 * world in lockstep. It then reads state back inside each world, because statics such as the
 * singleton fields belong to one world. Private fields are read and set by name, so renaming them
 * breaks these tests.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

// Jobs 9-12: the first design's player (the Zombie prefab) and its per-client action objects.
public class FirstDesignTests
{
	/// <summary>
	/// Z gets a component of the zombie's instance, whose name carries the (Clone) suffix of an
	/// instantiated prefab; inside a world's Run it reads that world's copy.
	/// </summary>
	static T Z<T>() where T : Component => Game.Find<T>("Zombie(Clone)");
	/// <summary>
	/// Reads the private static singleton of T; each world keeps its own statics, so the value
	/// comes from the world whose Run makes the call.
	/// </summary>
	static object Single<T>() => typeof(T).GetField("singleton", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	/// <summary>
	/// The server comes first and then the clients in order, so an index picks the same world each
	/// time All is rebuilt.
	/// </summary>
	static World[] All => Session.clients.Prepend(Session.server).ToArray();
	// until the server's copy of the zombie stands where its client put it (snapshots at sendRate)
	static void Synced() => Session.Until(() => Session.server.Run(() => Z<Transform>().position.y > 7), 40);

	[Fact]
	public void ActionObjectsSpawnOnePerClientThenSpawnersGo()
	{
		Session.Play(null, Faction.Zombie, Faction.Human);
		Session.server.Run(() =>
		{
			Assert.Null(Game.Find<SpawnRemoteActions>("SpawnRemoteActions"));
			Assert.Null(Game.Find<DistributeLocalNetSync>("DistributeLocalNetSync"));
			// one server copy owned by no client, and one given to each client connection
			foreach (NetworkBehaviour[] copies in new NetworkBehaviour[][] { Object.FindObjectsOfType<RemoteAction>(), Object.FindObjectsOfType<LocalNetSync>() })
			{
				Assert.Single(copies, a => a.connectionToClient == null);
				// Distinct makes this fail if one connection got two copies; with two clients, 2
				// means each client got its own copy.
				Assert.Equal(2, copies.Select(a => a.connectionToClient).Where(c => c != null).Distinct().Count());
			}
		});
		foreach (World w in All)
			w.Run(() =>
			{
				RemoteAction[] remote = Object.FindObjectsOfType<RemoteAction>();
				LocalNetSync[] local = Object.FindObjectsOfType<LocalNetSync>();
				// Each world holds three copies of each type, the server's own plus one per
				// client, and exactly one of them has authority: the one stored as that world's
				// singleton.
				Assert.Equal(3, remote.Length);
				Assert.Equal(3, local.Length);
				Assert.Same(remote.Single(a => a.hasAuthority), Single<RemoteAction>());
				Assert.Same(local.Single(a => a.hasAuthority), Single<LocalNetSync>());
			});
	}

	[Fact]
	public void SecondSpawnerFiresItsEventAndItsExtraCopiesRemoveThemselves()
	{
		Session.Play(null, Faction.Zombie, Faction.Human);
		// Captured in the order of All, so index i below compares the same world before and after
		// the second spawner.
		object[] before = All.Select(w => w.Run(() => Single<RemoteAction>())).ToArray();
		int fired = 0;
		Session.server.Run(() =>
		{
			GameObject again = new GameObject("Again", typeof(NetworkIdentity));
			again.GetComponent<NetworkIdentity>().serverOnly = true;
			// A null builder works only because the server world already holds a RemoteAction
			// prefab, which Prefab returns without calling the builder.
			again.AddComponent<SpawnRemoteActions>().Set("prefabLocalClient", World.Prefab("RemoteAction", null))
				.Get<UnityEvent>("OnAllLocalClientsSpawned").AddListener(() => fired++);
			NetworkServer.Spawn(again);
		});
		World.Step(5);
		Assert.Equal(1, fired);
		Assert.Null(Session.server.Run(() => Game.Find<SpawnRemoteActions>("Again")));
		for (int i = 0; i < All.Length; i++)
			All[i].Run(() =>
			{
				// six copies now, but the second one with authority dropped its RemoteAction
				Assert.Equal(6, Object.FindObjectsOfType<NetworkIdentity>().Count(n => n.name == "RemoteAction(Clone)"));
				Assert.Equal(5, Object.FindObjectsOfType<RemoteAction>().Length);
				// The first copy stays the singleton in every world.
				Assert.Same(before[i], Single<RemoteAction>());
			});
		Assert.All(All, w => Assert.Contains(w.log, l => l.Contains("Warning: More than one local client found, deleting new one")));
	}

	[Fact]
	public void FrozenZombieNeitherMovesNorTurnsUntilTheGameStarts()
	{
		Session.Play(null, Faction.Zombie, Faction.Human);
		World alice = Session.clients[0];
		World.Step(2); // the camera reaches the player
		Vector2 spawn = alice.Run(() => (Vector2)Z<Transform>().position);
		// Abs accepts either mirrored spawn point, x = 1 or x = -1, with y = 8.
		Assert.Equal(new[] { 1f, 8f }, new[] { Mathf.Abs(spawn.x), spawn.y }); // SnapTo a zombie spawn point
		alice.Run(() =>
		{
			// The mouse is one unit above the player. While the zombie is frozen, the direct
			// MoveTo and lookAtStep calls and ten frames of D must leave its position, velocity
			// and rotation unchanged.
			Input.mousePosition = Camera.main.WorldToScreenPoint(spawn + Vector2.up);
			Z<MovementNetworked>().MoveTo(Vector2.zero);
			Z<MovementNetworked>().lookAtStep(Vector2.zero);
		});
		Session.Hold(alice, KeyCode.D, 10);
		alice.Run(() =>
		{
			Assert.Equal(spawn, (Vector2)Z<Transform>().position);
			Assert.Equal(Vector2.zero, Z<Rigidbody2D>().velocity);
			Assert.Equal(0, Z<Rigidbody2D>().rotation);
		});
		Session.Until(() => alice.Run(() => !Z<MovementNetworked>().Get<bool>("freezeMovement")), 100);
		World.Step(1);
		alice.Run(() =>
		{
			// Once unfrozen, the zombie faces the earlier mouse point straight above it, which is
			// 90 degrees from +x.
			Assert.Equal(90, Z<Rigidbody2D>().rotation, 1f);
			Z<MovementNetworked>().MoveTo(spawn + Vector2.down);
			Assert.True(Z<Rigidbody2D>().velocity.y < 0);
			Z<MovementNetworked>().lookAtStep(spawn + Vector2.right);
			// Facing right would be 0 degrees; 63 shows that one lookAtStep call turned only 27
			// degrees from 90.
			Assert.Equal(63, Z<Rigidbody2D>().rotation, 1f);
		});
	}

	[Fact]
	public void KeysMoveMouseAimsCameraFollowsAndOthersGetSmoothedSnapshots()
	{
		Session.Play(null, Faction.Zombie, Faction.Human);
		World server = Session.server, alice = Session.clients[0], bob = Session.clients[1];
		Session.Until(() => server.Run(() => !Z<MovementNetworked>().Get<bool>("freezeMovement")), 100);
		alice.Run(() => Input.mousePosition = Camera.main.WorldToScreenPoint(Z<Transform>().position + Vector3.right));
		World.Step(20);
		Vector2 start = alice.Run(() => (Vector2)Z<Transform>().position);
		Session.Hold(alice, KeyCode.D, 10);
		Session.Hold(alice, KeyCode.A, 10);
		alice.Run(() =>
		{
			Input.mousePosition = Camera.main.WorldToScreenPoint(Z<Transform>().position + Vector3.up * 3);
			Input.mouseScrollDelta = new Vector2(0, -5);
		});
		// Records bob's view of the rotation on each of 45 frames, while alice's zombie turns
		// toward the mouse three units above it.
		float[] seen = Enumerable.Range(0, 45).Select(_ => { World.Step(); return bob.Run(() => Z<Rigidbody2D>().rotation); }).ToArray();
		Vector2 end = alice.Run(() =>
		{
			Assert.Equal(90, Z<Rigidbody2D>().rotation, 1f);
			Assert.Equal((Vector2)Z<Transform>().position, (Vector2)Camera.main.transform.position);
			Assert.Equal(15, Camera.main.orthographicSize);
			return (Vector2)Z<Transform>().position;
		});
		Assert.True(end.x > start.x + 0.3f && Mathf.Abs(end.y - start.y) < 0.01f);
		// After 45 frames the server's and bob's copies stand exactly where alice's does.
		Assert.Equal(end, server.Run(() => (Vector2)Z<Transform>().position));
		Assert.Equal(end, bob.Run(() => (Vector2)Z<Transform>().position));
		Assert.Contains(seen, r => r > 5 && r < 85); // InterpolatorRB turns it in steps
		Assert.Equal(90, seen.Last(), 1f);
	}

	[Fact]
	public void PickUpGoesToTheWeaponBoneEverywhereAndDropPushesItAway()
	{
		Session.Play(null, Faction.Zombie, Faction.Human);
		World alice = Session.clients[0];
		Synced();
		Session.Hold(alice, KeyCode.E, 1);
		World.Step(3);
		Assert.All(All, w => w.Run(() =>
		{
			Gun gun = Game.Find<Gun>("Gun");
			Assert.Same(Z<Transform>().Find("WeaponBone"), gun.transform.parent);
			Assert.Same(gun, Z<InventoryNetworked>().Get<ItemBase>("currentItem"));
			Assert.Same(Z<PlayerGame>(), gun.getUser());
			Assert.Equal(11, Z<Rigidbody2D>().mass);
			// A held gun neither simulates nor collides; after G both come back and the gun moves
			// toward +x.
			Assert.False(gun.GetComponent<Rigidbody2D>().simulated || gun.GetComponent<Collider2D>().enabled);
		}));
		Session.Hold(alice, KeyCode.G, 1);
		World.Step(3);
		Assert.All(All, w => w.Run(() =>
		{
			Gun gun = Game.Find<Gun>("Gun");
			Assert.Null(gun.transform.parent);
			Assert.Null(gun.getUser());
			Assert.Equal(1, Z<Rigidbody2D>().mass);
			Assert.True(gun.GetComponent<Rigidbody2D>().velocity.x > 0 && gun.GetComponent<Collider2D>().enabled);
		}));
	}

	[Fact]
	public void ServerRefusesAnItemOutOfRangeOwnedByAnotherOrWithAFullHand()
	{
		Session.Play(null, Faction.Zombie, Faction.Human);
		World server = Session.server, alice = Session.clients[0];
		// Asks for a pickup from alice's world, steps three frames, then checks that no world has
		// parented the gun.
		void Try()
		{
			alice.Run(() => Z<InventoryNetworked>().pickUpNearBy());
			World.Step(3);
			Assert.All(All, w => w.Run(() => Assert.Null(Game.Find<Gun>("Gun").transform.parent)));
		}
		Synced();
		server.Run(() => Z<Transform>().position = Vector3.zero); // the server's copy is far from the gun
		Try();
		// Resyncing puts the server's copy back in range, so the next refusal can only come from
		// the gun's owner.
		Synced();
		server.Run(() => Game.Find<Gun>("Gun").setUser(Game.Find<PlayerGame>("Human(Clone)")));
		Try();
		server.Run(() =>
		{
			Assert.Same(Game.Find<PlayerGame>("Human(Clone)"), Game.Find<Gun>("Gun").getUser());
			Game.Find<Gun>("Gun").setUser(null);
			// Frees the gun but fills the server copy's hand with a new ItemBase, so only the full
			// hand can refuse the third try.
			Z<InventoryNetworked>().Set("currentItem", new GameObject("Knife").AddComponent<ItemBase>());
		});
		Try();
		Assert.Null(server.Run(() => Game.Find<Gun>("Gun").getUser()));
		Assert.Equal(1, server.Run(() => Z<Rigidbody2D>().mass));
	}

	[Fact]
	public void ShotPelletsSpreadAlikeEverywhereAndOnlyTheShootersWorldDamages()
	{
		Session.Play(null, Faction.Zombie, Faction.Human);
		World server = Session.server, alice = Session.clients[0], bob = Session.clients[1];
		foreach (World w in All) w.Run(() => Game.Find<Gun>("Gun").Set("pellet", 3));
		Synced();
		Session.Hold(alice, KeyCode.E, 1);
		Session.Until(() => alice.Run(() => !Z<MovementNetworked>().Get<bool>("freezeOrient")), 100);
		Session.Aim(alice, "Human(Clone)");
		World.Step(2);
		Session.Hold(alice, KeyCode.Mouse0, 1);
		World.Step(10);
		float[] Angles(World w) => w.Run(() => Object.FindObjectsOfType<Bullet>().Select(b => b.transform.eulerAngles.z).OrderBy(a => a).ToArray());
		Assert.Empty(Angles(server));
		Assert.Equal(3, Angles(alice).Distinct().Count()); // three pellets, each its own spread
		Assert.Equal(Angles(alice), Angles(bob)); // bob replays the shot with the same seed, alice does not twice
		// all six bullets hit, but only alice's three report
		Assert.Equal(3, server.log.Count(l => l.EndsWith("Damage reported: 30")));
		// Three reports of 30 take 90 off the human, and health 10 shows that bob's replayed
		// pellets added no damage.
		Assert.Equal(10, server.Run(() => Game.Find<HealthNetworked>("Human(Clone)").Get<float>("health")));
	}

	[Fact]
	public void FireArmAndLocalNetSyncShotsDamageFromTheShootersWorld()
	{
		Session.Play(null, Faction.Zombie, Faction.Human);
		World server = Session.server, alice = Session.clients[0], bob = Session.clients[1];
		Synced();
		Session.Hold(alice, KeyCode.E, 1);
		World.Step(20);
		alice.Run(() =>
		{
			// The muzzle is one unit from the zombie toward the human; the angle is
			// counterclockwise from +x.
			Vector2 from = Z<Transform>().position, to = Game.Find<Transform>("Human(Clone)").position;
			float angle = Vector2.SignedAngle(Vector2.right, to - from);
			Vector2 muzzle = from + (to - from).normalized;
			LocalNetSync.shootGun(muzzle, Quaternion.AngleAxis(angle, Vector3.forward), 5, Game.Find<Gun>("Gun"));
			Game.Find<FireArm>("FireArm").attack1(muzzle, angle, 9, 1 << Game.Player, Z<Transform>().gameObject);
		});
		World.Step(10);
		Assert.Equal(1, bob.Run(() => Object.FindObjectsOfType<Bullet>().Length)); // replayed through LocalNetSync
		Assert.Equal(0, bob.Run(() => Object.FindObjectsOfType<BulletBase>().Length));
		Assert.Contains(server.log, l => l.EndsWith("Damage reported: 10"));
		Assert.Equal(60, server.Run(() => Game.Find<HealthNetworked>("Human(Clone)").Get<float>("health")));
	}
}
