// Stand-in of the Unity engine (not the engine): a World is one running copy of the game, as its own
// process would be, with its own objects, prefabs, scene, input, random draws and script statics.
// All worlds step in lockstep, frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public struct DrawnLine
	{
		public Vector3 start, end;
		public Color color;
		public float duration;
		public bool gizmo;
		public string icon;
	}

	public partial class World
	{
		public static World current;
		public static bool echo = true;
		static readonly List<World> worlds = new List<World>();
		internal static int frames;
		static List<FieldInfo> statics;
		static object[] initialStatics;

		public readonly string name;
		public readonly List<string> log = new List<string>();
		public readonly List<DrawnLine> lines = new List<DrawnLine>();
		internal readonly string[] buildList, args;
		readonly Action<string> buildScene;
		internal readonly List<GameObject> objects = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
		readonly List<Object> toDestroy = new List<Object>();
		readonly List<KeyValuePair<MonoBehaviour, IEnumerator>> coroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
		internal readonly List<Action> inbox = new List<Action>();
		internal List<Component> toAwake;
		internal int templateDepth, frame, sceneIndex = -1, nextSceneId;
		internal string pendingScene;
		internal double realtime;
		internal uint rng;
		internal int seed;
		internal readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal readonly Dictionary<KeyCode, int> pressFrame = new Dictionary<KeyCode, int>();
		internal Vector3 mouse;
		internal Vector2 scroll;
		object[] staticValues;

		/// <summary>Makes a world from its name, the build list, the code that builds a scene by name and a
		/// command line, and loads the first scene of the build list.</summary>
		public World(string name, string[] buildList, Action<string> buildScene, params string[] args)
		{
			this.name = name;
			this.buildList = buildList;
			this.buildScene = buildScene;
			this.args = args;
			// Each world's random sequence is seeded from a hash of its name, so it repeats on
			// every run; Unity seeds its generator anew at each launch.
			Random.Reseed(this, name.Aggregate(17, (h, c) => h * 31 + c));
			Discover();
			worlds.Add(this);
			Run(() => LoadSceneNow(buildList[0], false));
		}

		/// <summary>Runs code inside this world (its objects, input, statics).</summary>
		public void Run(Action action)
		{
			World prev = current;
			Switch(this);
			try { action(); }
			finally { if (prev != null) Switch(prev); }
		}

		public T Run<T>(Func<T> f)
		{
			T result = default(T);
			Run(() => { result = f(); });
			return result;
		}

		/// <summary>Steps every world by the given number of frames, in lockstep.</summary>
		public static void Step(int count = 1)
		{
			for (int i = 0; i < count; i++)
			{
				foreach (World w in worlds.ToArray())
					w.Run(w.Frame);
				frames++;
			}
		}

		/// <summary>Ends every world and restores the scripts' statics to their first values.</summary>
		public static void Clear()
		{
			worlds.Clear();
			Switch(null);
			frames = 0;
		}

		/// <summary>The prefab of that name in the current world, built by <paramref name="build"/> the first time.
		/// A prefab is a template: it lives in no scene and gets no lifecycle calls.</summary>
		public static GameObject Prefab(string name, Action<GameObject> build)
		{
			World w = current;
			if (w.prefabs.TryGetValue(name, out GameObject found)) return found;
			w.templateDepth++;
			try
			{
				GameObject root = new GameObject(name);
				w.prefabs[name] = root;
				build(root);
				foreach (var id in root.GetComponentsInChildren<Networking.NetworkIdentity>(true)) id.assetId = name;
				return root;
			}
			finally { w.templateDepth--; }
		}

		static void Discover()
		{
			if (statics != null) return;
			var found = new List<FieldInfo>();
			foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
			{
				Assembly asm;
				try { asm = Assembly.Load(AssemblyName.GetAssemblyName(file)); } catch { continue; }
				if (!asm.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine")) continue;
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (Type t in types)
					if (typeof(Object).IsAssignableFrom(t) && !t.ContainsGenericParameters)
						found.AddRange(t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
							.Where(f => !f.IsLiteral && !f.IsInitOnly));
			}
			statics = found;
			initialStatics = found.Select(f => f.GetValue(null)).ToArray();
		}

		static void Switch(World w)
		{
			if (current == w) return;
			if (statics != null)
			{
				if (current != null) current.staticValues = statics.Select(f => f.GetValue(null)).ToArray();
				object[] values = w?.staticValues ?? initialStatics;
				for (int i = 0; i < statics.Count; i++) statics[i].SetValue(null, values[i]);
			}
			current = w;
		}

		void Frame()
		{
			lines.Clear();
			Action[] messages = inbox.ToArray();
			inbox.Clear();
			foreach (Action m in messages) Guard(m);
			StartPending();
			// FixedUpdate runs exactly once per frame here, whereas Unity runs it as many times as
			// fixed steps fit in the elapsed time, possibly zero.
			Send("FixedUpdate");
			Physics2D.Step(this);
			StartPending();
			Send("Update");
			// Every StateMachineBehaviour of an enabled Animator gets OnStateUpdate each frame
			// with an empty state info and layer 0; Unity calls it only for behaviours on a
			// playing state, with that state's info.
			foreach (Animator a in Live<Animator>().Where(a => a.enabled && a.behaviours != null))
				foreach (StateMachineBehaviour b in a.behaviours)
					Guard(() => b.OnStateUpdate(a, new AnimatorStateInfo(), 0));
			foreach (var co in coroutines.ToArray())
			{
				bool alive = co.Key && co.Key.gameObject.activeInHierarchy;
				bool more = false;
				// A coroutine advances one step every frame, whatever it yielded; Unity waits on
				// yields such as WaitForSeconds.
				if (alive) Guard(() => more = co.Value.MoveNext());
				if (!more) coroutines.Remove(co);
			}
			NetworkFlush();
			ProcessDestroys();
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				LoadSceneNow(scene, true);
			}
			scroll = Vector2.zero;
			frame++;
		}

		internal IEnumerable<T> Live<T>() where T : Component
		{
			foreach (Component c in components.ToArray())
				if (c is T t && !c.destroyed && c.gameObject.activeInHierarchy) yield return t;
		}

		internal static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
		}

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Calls an engine message found by name on the most derived class, private or not.</summary>
		internal static void Call(Component c, string message, params object[] args)
		{
			Type type = c.GetType();
			if (!methods.TryGetValue((type, message), out MethodInfo m))
			{
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == message);
				methods[(type, message)] = m;
			}
			if (m == null) return;
			object[] pass = m.GetParameters().Length == args.Length ? args : m.GetParameters().Length == 0 ? null : args;
			Guard(() => m.Invoke(c, pass));
		}

		void Send(string message)
		{
			foreach (MonoBehaviour b in Live<MonoBehaviour>())
				if (b.started && b.enabled && !b.pendingDestroy) Call(b, message);
		}

		void StartPending()
		{
			for (int i = 0; i < toStart.Count; i++)
			{
				MonoBehaviour b = toStart[i];
				if (!b.destroyed && (!b.enabled || !b.gameObject.activeInHierarchy || b.pendingDestroy)) continue;
				toStart.RemoveAt(i--);
				if (b.destroyed) continue;
				b.started = true;
				Call(b, "Start");
			}
		}

		internal void Awake(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (!c.awakened && !c.destroyed && go.activeInHierarchy) Awake(c);
			foreach (Transform child in go.transform.children.ToArray())
				Awake(child.gameObject);
		}

		internal void Awake(Component c)
		{
			if (toAwake != null) { if (!toAwake.Contains(c)) toAwake.Add(c); return; }
			c.awakened = true;
			if (c is MonoBehaviour b)
			{
				toStart.Add(b);
				Call(b, "Awake");
			}
		}

		internal void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			bool more = false;
			Guard(() => more = routine.MoveNext());
			if (more) coroutines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(owner, routine));
		}

		internal void Destroy(Object o)
		{
			if (o == null || toDestroy.Contains(o)) return;
			toDestroy.Add(o);
			if (o is GameObject g) foreach (Component c in g.GetComponentsInChildren<Component>(true)) c.pendingDestroy = true;
			else if (o is Component c) c.pendingDestroy = true;
		}

		void ProcessDestroys()
		{
			while (toDestroy.Count > 0)
			{
				Object o = toDestroy[0];
				toDestroy.RemoveAt(0);
				DestroyNow(o);
			}
		}

		internal void DestroyNow(Object o)
		{
			if (o == null) return;
			if (o is GameObject g)
			{
				foreach (Transform child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in g.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				g.transform.SetParent(null, false);
				g.transform.destroyed = true;
				components.Remove(g.transform);
				objects.Remove(g);
				g.destroyed = true;
			}
			else if (o is Component c)
			{
				if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
				// Only OnDestroy is called; Unity calls OnDisable first on an enabled behaviour
				// that is being destroyed.
				if (c is MonoBehaviour b && c.awakened) Call(b, "OnDestroy");
				if (c is Networking.NetworkIdentity id) NetworkDestroyed(id);
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				components.Remove(c);
				toStart.Remove(c as MonoBehaviour);
			}
			else o.destroyed = true;
		}

		internal void LoadScene(string scene)
		{
			if (Array.IndexOf(buildList, scene) < 0)
			{
				Debug.LogError("Scene '" + scene + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			pendingScene = scene;
		}

		void LoadSceneNow(string scene, bool loaded)
		{
			foreach (GameObject root in objects.Where(g => g.transform.parent == null && !g.keep
				&& g.GetComponent<Networking.NetworkManager>() == null).ToArray())
				DestroyNow(root);
			sceneIndex = Array.IndexOf(buildList, scene);
			nextSceneId = 0;
			toAwake = new List<Component>();
			List<Component> built;
			try { buildScene(scene); }
			finally { built = toAwake; toAwake = null; }
			NetworkSceneBuilt();
			foreach (Component c in built)
				if (!c.destroyed && !c.awakened && c.gameObject.activeInHierarchy) Awake(c);
			NetworkSceneLoaded();
			if (loaded)
				foreach (MonoBehaviour b in Live<MonoBehaviour>().Where(b => b.awakened))
					Call(b, "OnLevelWasLoaded", sceneIndex);
		}

		internal double Realtime()
		{
			// Real time here comes from the shared frame count times deltaTime and grows by at
			// least 1e-4 per call, unlike Unity's real time, which follows the wall clock.
			realtime = Math.Max(realtime + 1e-4, frames * (double)Time.deltaTime);
			return realtime;
		}

		internal static void Print(string kind, object message)
		{
			string line = "[" + (current != null ? current.name : "-") + "] " + kind + message;
			current?.log.Add(line);
			if (echo) Console.WriteLine(line);
		}
	}
}
