// Stand-in of the Unity engine (not the engine): attributes, Debug and Gizmos (recorded, not drawn),
// simulated Time, seeded Random, per-world Input, Application, scenes, assertions and events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.All)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.All)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.All)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.All)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

	public static class Debug
	{
		public static void Log(object message) { World.Print("", message); }
		public static void LogWarning(object message) { World.Print("Warning: ", message); }
		public static void LogError(object message) { World.Print("Error: ", message); }
		public static void LogException(Exception e) { World.Print("Exception: ", e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0)
		{
			World.current.lines.Add(new DrawnLine { start = start, end = end, color = color, duration = duration });
		}
	}

	public static class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to)
		{
			World.current.lines.Add(new DrawnLine { start = from, end = to, color = color, gizmo = true });
		}
		public static void DrawIcon(Vector3 center, string name, bool allowScaling)
		{
			World.current.lines.Add(new DrawnLine { start = center, end = center, color = color, gizmo = true, icon = name });
		}
	}

	/// <summary>Simulated time, the same for every world: each frame lasts 0.02 s.</summary>
	public static class Time
	{
		public static float time { get { return World.frames * deltaTime; } }
		public static float deltaTime { get { return 0.02f; } }
		public static float fixedDeltaTime { get { return 0.02f; } }
		/// <summary>Follows the simulated clock, and grows a little at each read as a real clock does.</summary>
		public static float realtimeSinceStartup { get { return (float)World.current.Realtime(); } }
	}

	public static class Random
	{
		public static int seed { get { return World.current.seed; } set { Reseed(World.current, value); } }
		public static float value { get { return (Next() >> 8) / 16777215f; } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) { return max <= min ? min : min + (int)(Next() % (uint)(max - min)); }

		internal static void Reseed(World w, int s)
		{
			w.seed = s;
			w.rng = (uint)s * 2654435761u ^ 0x9E3779B9u;
			if (w.rng == 0) w.rng = 1;
		}

		static uint Next()
		{
			World w = World.current;
			uint x = w.rng;
			x ^= x << 13;
			x ^= x >> 17;
			x ^= x << 5;
			return w.rng = x;
		}
	}

	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow, DownArrow, RightArrow, LeftArrow, Mouse0, Mouse1, Mouse2,
	}

	/// <summary>Per-world input; a run or a test holds and releases keys and moves the mouse.</summary>
	public static class Input
	{
		public static bool GetKey(KeyCode key) { return World.current.keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key)
		{
			World w = World.current;
			return w.keys.Contains(key) && w.pressFrame.TryGetValue(key, out int f) && f == w.frame;
		}
		public static Vector3 mousePosition { get { return World.current.mouse; } set { World.current.mouse = value; } }
		/// <summary>The wheel's movement in this frame; set before a frame, it is cleared after it.</summary>
		public static Vector2 mouseScrollDelta { get { return World.current.scroll; } set { World.current.scroll = value; } }

		/// <summary>Stand-in only: holds (true) or releases (false) a key from the next frame on.</summary>
		public static void SetKey(KeyCode key, bool down)
		{
			World w = World.current;
			if (down && w.keys.Add(key)) w.pressFrame[key] = w.frame;
			if (!down) w.keys.Remove(key);
		}
	}

	public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, OSXPlayer, WebGLPlayer }

	public static class Application
	{
		public static bool isBatchMode { get { return World.current.args.Contains("-batchmode"); } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
	}

	namespace SceneManagement
	{
		public struct Scene
		{
			public string name { get; internal set; }
			public int buildIndex { get; internal set; }
		}

		public static class SceneManager
		{
			/// <summary>Loads the scene at the end of the frame.</summary>
			public static void LoadScene(string sceneName) { World.current.LoadScene(sceneName); }
			public static Scene GetActiveScene() { return GetSceneByBuildIndex(World.current.sceneIndex); }
			public static Scene GetSceneByBuildIndex(int index)
			{
				string[] list = World.current.buildList;
				return new Scene { name = index >= 0 && index < list.Length ? list[index] : null, buildIndex = index };
			}
		}
	}

	namespace Assertions
	{
		public class AssertionException : Exception { public AssertionException(string message) : base(message) { } }

		public static class Assert
		{
			public static void IsNotNull(Object value, string message = null)
			{
				if (value == null) throw new AssertionException("Value was Null. " + message);
			}
			public static void IsNotNull(object value, string message = null)
			{
				if (value == null || (value is Object o && o == null)) throw new AssertionException("Value was Null. " + message);
			}
			public static void IsTrue(bool condition, string message = null)
			{
				if (!condition) throw new AssertionException("Value was False. " + message);
			}
		}
	}

	namespace Events
	{
		public delegate void UnityAction();
		public delegate void UnityAction<T0>(T0 arg0);

		/// <summary>Listeners are kept with their target, so Instantiate can point them at the copy.</summary>
		public abstract class UnityEventBase
		{
			internal class Call { public Delegate method; public bool fixedArg; public object arg; }
			internal List<Call> calls = new List<Call>();

			/// <summary>Stand-in only: a listener called with a fixed argument, as set up in the editor.</summary>
			public void AddPersistentListener<T>(UnityAction<T> call, T argument)
			{
				calls.Add(new Call { method = call, fixedArg = true, arg = argument });
			}


			protected void Add(Delegate d) { calls.Add(new Call { method = d }); }

			protected void Fire(object[] args)
			{
				foreach (Call c in calls.ToArray())
				{
					if (c.method.Target is Object o && o == null) continue;
					try { c.method.DynamicInvoke(c.fixedArg ? new[] { c.arg } : args); }
					catch (TargetInvocationException e) { throw e.InnerException; }
				}
			}

			internal UnityEventBase Clone(Dictionary<object, object> map)
			{
				UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
				copy.calls = calls.Select(c => new Call
				{
					method = c.method.Target != null && map.TryGetValue(c.method.Target, out object target)
						? Delegate.CreateDelegate(c.method.GetType(), target, c.method.Method) : c.method,
					fixedArg = c.fixedArg,
					arg = c.arg is Object a && map.TryGetValue(a, out object mapped) ? mapped : c.arg,
				}).ToList();
				return copy;
			}
		}

		[Serializable]
		public class UnityEvent : UnityEventBase
		{
			public void AddListener(UnityAction call) { Add(call); }
			public void Invoke() { Fire(new object[0]); }
		}

		[Serializable]
		public class UnityEvent<T0> : UnityEventBase
		{
			public void AddListener(UnityAction<T0> call) { Add(call); }
			public void Invoke(T0 arg0) { Fire(new object[] { arg0 }); }
		}
	}
}
