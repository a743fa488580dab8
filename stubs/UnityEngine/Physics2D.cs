// Stand-in of the Unity engine's 2D physics (not the engine): bodies integrate in the fixed step with
// no collision response; colliders take their transform; queries give geometric answers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		[SerializeField] float m_Mass = 1;
		[SerializeField] bool m_Simulated = true;
		Vector2? movePosition;
		float? moveRotation;

		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public float mass { get { return m_Mass; } set { m_Mass = value; } }
		public bool simulated { get { return m_Simulated; } set { m_Simulated = value; } }
		public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
		public float rotation { get { return transform.eulerAngles.z; } set { transform.rotation = Quaternion.AngleAxis(value, Vector3.forward); } }

		/// <summary>Changes the velocity by force / mass over one step.</summary>
		public void AddForce(Vector2 force) { velocity += force / mass * Time.fixedDeltaTime; }
		public void AddRelativeForce(Vector2 force) { AddForce(transform.rotation * (Vector3)force); }
		public void MovePosition(Vector2 target) { movePosition = target; }
		public void MoveRotation(float angle) { moveRotation = angle; }

		/// <summary>
		/// No gravity, drag or collision is applied here. The body moves only by velocity,
		/// angularVelocity or a pending MovePosition or MoveRotation, unlike a dynamic body in
		/// Unity, which also falls under gravity.
		/// </summary>
		internal void Step(float dt)
		{
			if (movePosition.HasValue) position = movePosition.Value;
			else if (velocity != Vector2.zero) position += velocity * dt;
			if (moveRotation.HasValue) rotation = moveRotation.Value;
			else if (angularVelocity != 0) rotation += angularVelocity * dt;
			movePosition = null;
			moveRotation = null;
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		internal readonly HashSet<Collider2D> touching = new HashSet<Collider2D>();

		/// <summary>The outline in world space; null for a circle.</summary>
		internal abstract Vector2[][] Paths();
		internal virtual bool Contains(Vector2 p) { return Geometry.Inside(Paths(), p); }
		internal virtual float Distance(Vector2 p) { return Geometry.Distance(Paths(), p); }
		internal virtual float Ray(Vector2 o, Vector2 d) { return Geometry.Ray(Paths(), o, d); }

		public Bounds bounds
		{
			get
			{
				if (this is CircleCollider2D c) return new Bounds(c.Center, Vector3.one * 2 * c.Radius);
				Vector2[] all = Paths().SelectMany(p => p).ToArray();
				Bounds b = new Bounds(all[0], Vector3.zero);
				foreach (Vector2 v in all) b.Encapsulate(v);
				return b;
			}
		}

		internal bool Overlaps(Collider2D other)
		{
			if (other is CircleCollider2D c) return OverlapsCircle(c.Center, c.Radius);
			return Paths() != null ? OverlapsPaths(other.Paths()) : other.OverlapsCircle(((CircleCollider2D)this).Center, ((CircleCollider2D)this).Radius);
		}
		internal bool OverlapsCircle(Vector2 center, float radius) { return Contains(center) || Distance(center) <= radius; }
		internal bool OverlapsPaths(Vector2[][] paths)
		{
			if (this is CircleCollider2D c) return Geometry.Inside(paths, c.Center) || Geometry.Distance(paths, c.Center) <= c.Radius;
			Vector2[][] mine = Paths();
			return paths.Any(p => p.Any(Contains)) || mine.Any(p => p.Any(v => Geometry.Inside(paths, v)))
				|| Geometry.Edges(mine).Any(a => Geometry.Edges(paths).Any(b => Geometry.Cross(a.Item1, a.Item2, b.Item1, b.Item2)));
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		internal override Vector2[][] Paths()
		{
			Matrix4x4 m = transform.localToWorldMatrix;
			Vector2 h = size / 2;
			return new[] { new Vector2[] { m.MultiplyPoint(new Vector2(h.x, h.y)), m.MultiplyPoint(new Vector2(-h.x, h.y)),
				m.MultiplyPoint(new Vector2(-h.x, -h.y)), m.MultiplyPoint(new Vector2(h.x, -h.y)) } };
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		[SerializeField] List<Vector2[]> m_Paths = new List<Vector2[]>();
		public int pathCount
		{
			get { return m_Paths.Count; }
			set { while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]); m_Paths.RemoveRange(value, m_Paths.Count - value); }
		}
		public Vector2[] GetPath(int index) { return (Vector2[])m_Paths[index].Clone(); }
		public void SetPath(int index, Vector2[] points) { m_Paths[index] = (Vector2[])points.Clone(); }
		internal override Vector2[][] Paths()
		{
			Matrix4x4 m = transform.localToWorldMatrix;
			return m_Paths.Select(p => p.Select(v => (Vector2)m.MultiplyPoint(v)).ToArray()).ToArray();
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal Vector2 Center { get { return transform.position; } }
		internal float Radius { get { return radius * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y)); } }
		internal override Vector2[][] Paths() { return null; }
		internal override bool Contains(Vector2 p) { return (p - Center).sqrMagnitude <= Radius * Radius; }
		internal override float Distance(Vector2 p) { return Mathf.Max(0, (p - Center).magnitude - Radius); }
		internal override float Ray(Vector2 o, Vector2 d)
		{
			if (Contains(o)) return 0;
			Vector2 f = o - Center;
			float b = Vector2.Dot(f, d), c = f.sqrMagnitude - Radius * Radius, disc = b * b - c;
			if (disc < 0) return -1;
			float t = -b - Mathf.Sqrt(disc);
			return t >= 0 ? t : -1;
		}
	}

	static class Geometry
	{
		internal static IEnumerable<(Vector2, Vector2)> Edges(Vector2[][] paths)
		{
			foreach (Vector2[] p in paths)
				for (int i = 0; i < p.Length; i++) yield return (p[i], p[(i + 1) % p.Length]);
		}

		/// <summary>Even-odd rule over every path.</summary>
		internal static bool Inside(Vector2[][] paths, Vector2 q)
		{
			bool inside = false;
			foreach (var (a, b) in Edges(paths))
				if ((a.y > q.y) != (b.y > q.y) && q.x < a.x + (q.y - a.y) / (b.y - a.y) * (b.x - a.x)) inside = !inside;
			return inside;
		}

		internal static float Distance(Vector2[][] paths, Vector2 q)
		{
			float best = float.PositiveInfinity;
			foreach (var (a, b) in Edges(paths))
			{
				Vector2 ab = b - a;
				float t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(q - a, ab) / ab.sqrMagnitude) : 0;
				best = Mathf.Min(best, (a + ab * t - q).magnitude);
			}
			return best;
		}

		/// <summary>Distance along the unit direction to the first edge, 0 from inside, -1 for none.</summary>
		internal static float Ray(Vector2[][] paths, Vector2 o, Vector2 d)
		{
			if (Inside(paths, o)) return 0;
			float best = -1;
			foreach (var (a, b) in Edges(paths))
			{
				Vector2 e = b - a;
				float den = d.x * e.y - d.y * e.x;
				if (Mathf.Abs(den) < 1e-9f) continue;
				Vector2 w = a - o;
				float t = (w.x * e.y - w.y * e.x) / den, u = (w.x * d.y - w.y * d.x) / den;
				if (t >= 0 && u >= 0 && u <= 1 && (best < 0 || t < best)) best = t;
			}
			return best;
		}

		internal static bool Cross(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2)
		{
			float Side(Vector2 a, Vector2 b, Vector2 c) { return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x); }
			// on one line: they meet only where their extents overlap
			if (Side(p1, p2, q1) == 0 && Side(p1, p2, q2) == 0)
				return Mathf.Max(Mathf.Min(p1.x, p2.x), Mathf.Min(q1.x, q2.x)) <= Mathf.Min(Mathf.Max(p1.x, p2.x), Mathf.Max(q1.x, q2.x))
					&& Mathf.Max(Mathf.Min(p1.y, p2.y), Mathf.Min(q1.y, q2.y)) <= Mathf.Min(Mathf.Max(p1.y, p2.y), Mathf.Max(q1.y, q2.y));
			return Side(p1, p2, q1) * Side(p1, p2, q2) <= 0 && Side(q1, q2, p1) * Side(q1, q2, p2) <= 0;
		}
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		static IEnumerable<Collider2D> Colliders(int mask)
		{
			return World.current.Live<Collider2D>().Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0);
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			Vector2 d = direction.normalized;
			RaycastHit2D best = new RaycastHit2D();
			foreach (Collider2D c in Colliders(layerMask))
			{
				float t = c.Ray(origin, d);
				if (t >= 0 && t <= distance && (best.collider == null || t < best.distance))
					best = new RaycastHit2D { collider = c, point = origin + d * t, distance = t };
			}
			return best;
		}

		public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(start, end - start, (end - start).magnitude, layerMask);
		}

		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			return Colliders(layerMask).FirstOrDefault(c => c.Contains(point));
		}

		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			return OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			return Colliders(layerMask).Where(c => c.OverlapsCircle(point, radius)).ToArray();
		}

		/// <summary>With the zero distance the scripts use: the colliders touching the box at origin.</summary>
		public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			// Direction and distance are never read, and point is always origin, so a nonzero
			// distance still tests only the box at origin, unlike Unity, which sweeps the box.
			Quaternion r = Quaternion.AngleAxis(angle, Vector3.forward);
			Vector2 h = size / 2;
			Vector2[][] box = { new[] { new Vector2(h.x, h.y), new Vector2(-h.x, h.y), new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y) }
				.Select(v => origin + (Vector2)(r * v)).ToArray() };
			return Colliders(layerMask).Where(c => c.OverlapsPaths(box))
				.Select(c => new RaycastHit2D { collider = c, point = origin }).ToArray();
		}

		internal static void Step(World w)
		{
			foreach (Rigidbody2D b in w.Live<Rigidbody2D>())
				if (b.simulated) b.Step(Time.fixedDeltaTime);
			Collider2D[] all = w.Live<Collider2D>().Where(c => c.enabled).ToArray();
			// Only OnTriggerEnter2D is sent, and only to the trigger's own MonoBehaviours, with no
			// Rigidbody2D needed on either side. Unity also sends OnTriggerStay2D and
			// OnTriggerExit2D to both objects and needs a Rigidbody2D on one of the pair.
			foreach (Collider2D trigger in all.Where(c => c.isTrigger))
			{
				var now = new HashSet<Collider2D>(all.Where(o => o != trigger && o.gameObject != trigger.gameObject && trigger.Overlaps(o)));
				foreach (Collider2D other in now.Where(o => !trigger.touching.Contains(o)).ToArray())
					foreach (MonoBehaviour m in trigger.GetComponents<MonoBehaviour>())
						if (!m.destroyed && m.awakened) World.Call(m, "OnTriggerEnter2D", other);
				trigger.touching.Clear();
				trigger.touching.UnionWith(now);
			}
		}
	}
}
