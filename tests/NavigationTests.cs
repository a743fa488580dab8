/*
 * Tests the navigation graph and the movement code around it. Node_Generator places nodes around
 * obstacle colliders on layer 8 and links them, PathFind gives AIController agents a node path,
 * and bullets, one-shot triggers and InterpolatorRB are checked in small scenes. Each test builds
 * a World, either from its own setup callback or from PlayScene through Game.Build, and does its
 * work inside w.Run so that physics queries see that world's colliders. Node positions are
 * compared with small distance tolerances rather than exact equality.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class NavigationTests
{
	/// <summary>
	/// Takes the component's transform position as a 2D point; every distance check uses it.
	/// </summary>
	static Vector2 P(Component c) { return c.transform.position; }

	[Fact]
	public void NodesAtConcaveCornersOffsetInsideFrame()
	{
		World.Clear();
		World w = new World("n", new[] { "S" }, _ =>
		{
			// Creates an obstacle with collider type T at (x, y) on layer 8, the only layer in the
			// generator's terrainMask.
			T O<T>(float x, float y) where T : Collider2D { var g = new GameObject("o", typeof(T)) { layer = 8 }; g.transform.position = new Vector3(x, y); return g.GetComponent<T>(); }
			O<CircleCollider2D>(-7, 0).radius = 2;
			O<CircleCollider2D>(0, 20); // outside the frame
			var crate = O<BoxCollider2D>(-2, 2);
			crate.size = new Vector2(2, 2);
			crate.transform.rotation = Quaternion.Euler(0, 0, 30);
			O<BoxCollider2D>(-2, -2.5f).size = new Vector2(2, 2);
			O<BoxCollider2D>(-0.5f, -1); // shares a corner with the box above: each one's node there lies in the other
			O<BoxCollider2D>(10, 5).size = new Vector2(2, 2); // on the frame's corner: one node inside
			O<BoxCollider2D>(8, 0).enabled = false;
			var poly = O<PolygonCollider2D>(3, 0);
			poly.pathCount = 3;
			poly.SetPath(0, new Vector2[] { new(0, 0), new(2, 0), new(2, 1), new(1, 1), new(1, 2), new(0, 2) }); // L: no node at its inner corner
			poly.SetPath(1, new Vector2[] { new(3, -3), new(4, -3), new(3.5f, -2) });
			poly.SetPath(2, new Vector2[] { new(5, -4), new(5, -3), new(6, -3), new(6, -4) }); // clockwise: every corner counts as convex
			// gapDistanceAgainstWall sets how far each node sits outside the corner it belongs to.
			new GameObject("Gen").AddComponent<Node_Generator>().Set("terrainMask", (LayerMask)(1 << 8))
				.Set("gapDistanceAgainstWall", 0.25f).Set("prefabNode", World.Prefab("Node", n => n.AddComponent<Node>()));
		});
		w.Run(() =>
		{
			Game.Find<Node_Generator>("Gen").generateNodesInFrame();
			Vector2[] n = Object.FindObjectsOfType<Node>().Select(P).ToArray();
			// circle 7, crate 4, the two boxes 3 + 3, L 5, triangle 3, corner box 1
			Assert.Equal(26, n.Length);
			// Every node lies inside the frame (|x| <= 10, |y| <= 5) and outside every layer-8
			// collider.
			Assert.All(n, p => Assert.True(Mathf.Abs(p.x) <= 10 && Mathf.Abs(p.y) <= 5 && !Physics2D.OverlapPoint(p, 1 << 8)));
			// The crate is 2 by 2 and turned 30 degrees, so its corners lie at 75 + 90k degrees
			// from (-2, 2) at a distance of sqrt 2; each node sits 0.25 further out, about 1.664
			// from the centre.
			for (int k = 0; k < 4; k++)
				Assert.Contains(n, p => Vector2.Distance(p, new Vector2(-2, 2) + (Vector2)(Quaternion.Euler(0, 0, 75 + 90 * k) * Vector3.right) * (Mathf.Sqrt(2) + 0.25f)) < 0.001f);
			// No node at the L's inner corner (3,0)+(1,1) = (4,1), and none around the clockwise
			// square's centre (8.5, -3.5).
			Assert.DoesNotContain(n, p => Vector2.Distance(p, new Vector2(4, 1)) < 0.5f || Vector2.Distance(p, new Vector2(8.5f, -3.5f)) < 1);
			// Takes the nodes within 3 of the circle's centre, measured relative to that centre.
			Vector2[] c = n.Where(p => Vector2.Distance(p, new Vector2(-7, 0)) < 3).Select(p => p - new Vector2(-7, 0)).ToArray();
			float[] a = c.Select(p => Vector2.SignedAngle(Vector2.right, p)).OrderBy(x => x).ToArray();
			Assert.Equal(7, a.Length);
			for (int i = 0; i < 7; i++)
			{
				Assert.Equal(2.25f, c[i].magnitude, 3);
				// Each of the seven is at 2 + 0.25 = 2.25 from the centre, and consecutive sorted
				// angles are 360/7, about 51.43 degrees, apart.
				Assert.Equal(360f / 7, Mathf.Repeat(a[(i + 1) % 7] - a[i], 360), 3);
			}
		});
	}


	[Fact]
	public void ConnectLinksVisiblePairsBothWaysAndCleanRemovesNodes()
	{
		World.Clear();
		World w = new World("w", new[] { "PlayScene" }, Game.Build);
		w.Run(() =>
		{
			Node_Generator g = Game.Find<Node_Generator>("Node_Generator");
			// The first clean makes sure the count starts from zero; the 15 new nodes have no
			// links until connect is called.
			g.cleanNodesInWorkSpace();
			Assert.Empty(Object.FindObjectsOfType<Node>());
			g.generateNodesInFrame();
			Node[] n = Object.FindObjectsOfType<Node>();
			Assert.Equal(15, n.Length);
			Assert.All(n, x => Assert.Empty(x.neighboor));
			// Calling connect a second time leaves the link total unchanged, so links are not
			// added twice.
			g.connectNodesInWorkSpace();
			int links = n.Sum(x => x.neighboor.Count);
			g.connectNodesInWorkSpace();
			Assert.Equal(links, n.Sum(x => x.neighboor.Count));
			// Every link goes both ways, and no layer-8 collider lies on the line between its two
			// nodes.
			foreach (Node a in n)
				foreach (Node b in a.neighboor)
				{
					Assert.Contains(a, b.neighboor);
					Assert.Null(Physics2D.Linecast(P(a), P(b), 1 << 8).collider);
				}
			// the rock's right node: its two side nodes; not the one behind the rock, nor the crate's left
			// node in clear sight but inside both nodes' wedges
			Node right = n.Single(x => Vector2.Distance(P(x), new Vector2(-5, -20)) < 0.01f);
			Assert.Equal(2, right.neighboor.Count);
			Assert.All(new[] { new Vector2(-6, -21), new Vector2(-6, -19) }, q => Assert.Contains(right.neighboor, x => Vector2.Distance(P(x), q) < 0.01f));
			Assert.Null(Physics2D.Linecast(P(right), new Vector2(-1.85f, -19.5f), 1 << 8).collider);
			g.cleanNodesInWorkSpace();
			Assert.Empty(Object.FindObjectsOfType<Node>());
		});
	}

	[Fact]
	public void NodeNormalAndGizmoColours()
	{
		World.Clear();
		// With neighbours at (0,1) and (1,0) around the origin, the normal is (-1,-1) normalized,
		// pointing away from both.
		Assert.True(Vector2.Distance(new Vector2(-1, -1).normalized, Node.calculateNormalVec(new Vector2(0, 1), Vector2.zero, new Vector2(1, 0))) < 1e-5f);
		World w = new World("w", new[] { "PlayScene" }, Game.Build);
		w.Run(() =>
		{
			// Takes a node with at least two links, so it has two bound vectors.
			Node a = Object.FindObjectsOfType<Node>().First(x => x.neighboor.Count > 1);
			// The normal has the length of bound2Vec, makes equal angles with both bounds, and is
			// more than 90 degrees from each.
			Vector2 normal = a.getNormalVec(a.bound1Vec, a.bound2Vec);
			Assert.Equal(a.bound2Vec.magnitude, normal.magnitude, 4);
			Assert.Equal(Vector2.Angle(normal, a.bound1Vec), Vector2.Angle(normal, a.bound2Vec), 3);
			Assert.True(Vector2.Angle(normal, a.bound1Vec) > 90);
			// Removing a from its first neighbour's list leaves that link one-way; the gizmo draws
			// it red and the others green.
			a.neighboor[0].neighboor.Remove(a);
			w.lines.Clear();
			// OnDrawGizmos is not public, so it is called through reflection.
			typeof(Node).GetMethod("OnDrawGizmos", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(a, null);
			var links = w.lines.Where(l => l.gizmo).ToArray();
			Assert.Equal(a.neighboor.Select(x => (Vector3)P(x)), links.Select(l => l.end));
			Assert.Equal(new[] { Color.red }.Concat(Enumerable.Repeat(Color.green, links.Length - 1)), links.Select(l => l.color));
			Assert.Equal(new[] { Color.blue, Color.blue, Color.white }, w.lines.Where(l => !l.gizmo).Select(l => l.color));
			// The line at index 2 ends 2 units along the normalized normal from the node.
			Assert.Equal((Vector3)(P(a) + normal.normalized * 2), w.lines[2].end);
		});
	}

	[Fact]
	public void AgentPathNodeByNodeAndSteersToMouse()
	{
		World.Clear();
		World s = Game.Server();
		World.Step(5);
		// PlayScene loaded on a server world supplies the AIAgent, the nodes and PathFind.
		s.Run(() => SceneManager.LoadScene("PlayScene"));
		World.Step(2);
		s.Run(() =>
		{
			AIController ai = Game.Find<AIController>("AIAgent");
			Vector2 from = ai.transform.position, to = new Vector2(10, -20);
			// Setting both ends and stepping once is enough for needNav to clear and for nodePath
			// to be filled.
			ai.fromPos = from;
			ai.toPos = to;
			World.Step(1);
			Node[] all = Object.FindObjectsOfType<Node>(), path = ai.nodePath.ToArray();
			Node Near(Vector2 q) => all.OrderBy(x => Vector2.Distance(P(x), q)).First();
			// The path has more than two nodes, starts at the node nearest from, ends at the node
			// nearest to, and each step follows a link.
			Assert.False(ai.needNav);
			Assert.True(path.Length > 2);
			Assert.Same(Near(from), path[0]);
			Assert.Same(Near(to), path.Last());
			for (int i = 0; i + 1 < path.Length; i++) Assert.Contains(path[i + 1], path[i].neighboor);
			// Off the path, the target is the first node; standing on node i it is node i + 1, and
			// on the last node it is toPos.
			Assert.Equal(P(path[0]), ai.getMoveToPosFromPath());
			for (int i = 0; i < path.Length; i++)
			{
				ai.transform.position = path[i].transform.position;
				Assert.Equal(i + 1 < path.Length ? P(path[i + 1]) : to, ai.getMoveToPosFromPath());
			}
			ai.transform.position = from;
			Vector2 mouse = from + new Vector2(3, 4);
			// The mouse is 3 right and 4 up, 5 units away; after 20 steps the agent must have
			// moved more than 0.1 in that direction, to within 1 degree.
			Input.mousePosition = Camera.main.WorldToScreenPoint(mouse);
			ai.GetComponent<Animator>().enabled = true;
			World.Step(20);
			Vector2 moved = P(ai) - from;
			Assert.True(moved.magnitude > 0.1f);
			Assert.True(Vector2.Angle(moved, mouse - from) < 1);
		});
	}

	[Fact]
	public void PathFindQuotaDestroyedAgentAndNoChain()
	{
		World.Clear();
		World w = new World("w", new[] { "PlayScene" }, Game.Build);
		w.Run(() =>
		{
			// With processQuota 1, a single agent is served per step: a gets its path first while
			// b and c keep needNav.
			PathFind pf = Game.Find<PathFind>("PathFind").Set("processQuota", 1);
			AIController a = Game.Find<AIController>("AIAgent"), b = new GameObject("B").AddComponent<AIController>(), c = new GameObject("C").AddComponent<AIController>();
			a.toPos = b.toPos = c.toPos = new Vector2(8, -20);
			World.Step(1);
			Assert.True(!a.needNav && b.needNav && c.needNav);
			// c is destroyed while still queued; the next step serves b, drops c from agents and
			// logs no exception.
			Object.Destroy(c.gameObject);
			World.Step(1);
			Assert.False(b.needNav);
			Assert.DoesNotContain(c, pf.Get<List<AIController>>("agents"));
			World.Step(1);
			Assert.DoesNotContain(w.log, l => l.Contains("Exception"));
			// unlinked nodes, then none: empty path, and the agent heads straight for toPos
			Node_Generator g = Game.Find<Node_Generator>("Node_Generator");
			g.cleanNodesInWorkSpace();
			g.generateNodesInFrame();
			// First pass: nodes exist but are not connected; second pass: the earlier clean has
			// removed them all.
			for (int i = 0; i < 2; i++)
			{
				a.fromPos = new Vector2(-9, -20);
				World.Step(1);
				Assert.False(a.needNav);
				Assert.Empty(a.nodePath);
				Assert.Equal(a.toPos, a.getMoveToPosFromPath());
				g.cleanNodesInWorkSpace();
			}
		});
	}

	[Fact]
	public void BulletsMoveAlongFacingAndStopAtHit()
	{
		World.Clear();
		World w = new World("b", new[] { "S" }, _ =>
		{
			for (int i = 0; i < 2; i++)
			{
				GameObject wall = new GameObject("Wall", typeof(BoxCollider2D)) { layer = 8 };
				wall.transform.position = new Vector3(0, 1 - i * 0.5f);
				wall.GetComponent<BoxCollider2D>().size = new Vector2(20, 0.2f);
				wall.GetComponent<BoxCollider2D>().enabled = i == 0; // the nearer wall is off
			}
		});
		Transform[] t = w.Run(() =>
		{
			// Each bullet faces 90 degrees, so it moves along +y from its own x.
			GameObject B(int x) { var g = new GameObject("b"); g.transform.position = new Vector3(x, 0); g.transform.rotation = Quaternion.Euler(0, 0, 90); return g; }
			var b1 = B(0).AddComponent<Bullet>();
			b1.initializeBullet(1, 10, true, 1 << 8, null);
			var b2 = B(2).AddComponent<BulletBase>();
			b2.initializeBullet(1, 10, 1 << 8, null);
			var b3 = B(4).AddComponent<BulletNew>().Set("damageMask", (LayerMask)(1 << 8));
			var b4 = B(6).AddComponent<BulletNew>().Set("damageMask", (LayerMask)(1 << 9));
			b3.speed = b4.speed = 10;
			b3.hasAuthority = true;
			return new[] { b1.transform, b2.transform, b3.transform, b4.transform };
		});
		// After one step every bullet is at y = 0.2, which is speed 10 times a 0.02 s step.
		World.Step(1);
		Assert.All(t, x => Assert.Equal(0.2f, x.position.y, 4));
		World.Step(9);
		// By now the first three have stopped at 0.9, the lower face of the 0.2-thick wall at y =
		// 1; turning the wall off must not move them again.
		w.Run(() => Object.FindObjectOfType<BoxCollider2D>().enabled = false); // stopped for good, wall or not
		World.Step(2);
		for (int i = 0; i < 4; i++)
		{
			Assert.Equal(2 * i, t[i].position.x, 4);
			// b4's damageMask is layer 9, so it passes the wall and reaches 12 steps times 0.2 =
			// 2.4.
			Assert.Equal(i < 3 ? 0.9f : 2.4f, t[i].position.y, 4);
		}
		Assert.DoesNotContain(w.log, l => l.Contains("Exception"));
	}

	[Fact]
	public void TriggerOnceFiresForItsTagAndGoes()
	{
		World.Clear();
		var fired = new List<string>();
		World w = new World("t", new[] { "S" }, _ => { });
		w.Run(() =>
		{
			// C makes a tagged solid box at (x, 0); T makes a trigger box there with a TriggerOnce
			// listening for the given tag.
			GameObject C(string tag, float x) { var g = new GameObject(tag, typeof(BoxCollider2D)) { tag = tag }; g.transform.position = new Vector3(x, 0); return g; }
			GameObject T(string tag, float x)
			{
				GameObject g = C("Trigger", x);
				g.GetComponent<BoxCollider2D>().isTrigger = true;
				g.AddComponent<TriggerOnce>().Set("triggerTag", tag).Get<UnityEvent>("OnStartTouch").AddListener(() => fired.Add(tag));
				return g;
			}
			// The "" trigger at x = 5 has an empty triggerTag and, as asserted below, fires for an
			// Enemy.
			GameObject player = T("Player", 0), any = T("", 5);
			C("Enemy", 0);
			World.Step(2);
			// An Enemy at the Player trigger does not fire it.
			Assert.Empty(fired);
			C("Player", 0);
			World.Step(2);
			Assert.Equal(new[] { "Player" }, fired);
			// Unity's == null holds for a destroyed object, so the trigger removes itself after
			// firing once.
			Assert.True(player == null);
			C("Enemy", 5);
			World.Step(2);
			// The empty-tag trigger fires for the Enemy and is removed as well.
			Assert.Equal(new[] { "Player", "" }, fired);
			Assert.True(any == null);
		});
	}

	[Fact]
	public void InterpolatorRBMovesByRatiosAndStops()
	{
		World.Clear();
		World w = new World("i", new[] { "S" }, _ => { });
		w.Run(() =>
		{
			Rigidbody2D rb = new GameObject("Body", typeof(Rigidbody2D)).GetComponent<Rigidbody2D>();
			InterpolatorRB ip = rb.gameObject.AddComponent<InterpolatorRB>().Set("RB", rb);
			// Targets are 10 units along x and 90 degrees of rotation.
			ip.interpolateToPosition(new Vector2(10, 0));
			ip.interpolateToRotation(90);
			// After two steps the position has covered a tenth of the way and the rotation a
			// fifth, so they advance by different ratios.
			World.Step(2);
			Assert.Equal(1f, rb.position.x, 4);
			Assert.Equal(18f, rb.rotation, 3);
			// After 100 more steps both are within tolerance of the target.
			World.Step(100);
			Assert.True(Vector2.Distance(rb.position, new Vector2(10, 0)) < 0.1f && Mathf.Abs(rb.rotation - 90) < 0.3f);
			// Velocities set after arrival are left untouched, so the interpolator has stopped
			// driving the body.
			rb.velocity = Vector2.up;
			rb.angularVelocity = 5;
			World.Step(2);
			Assert.True(rb.velocity == Vector2.up && rb.angularVelocity == 5);
		});
	}
}
