// Stand-in of the Unity engine (not the engine): objects, game objects, components, transforms and
// Instantiate with copied serialized state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal bool destroyed, pendingDestroy;
		readonly int id = ++nextId;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public int GetInstanceID() { return id; }
		public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }

		/// <summary>
		/// The delay t is never read, unlike Unity, which destroys the object only after t seconds
		/// have passed.
		/// </summary>
		public static void Destroy(Object obj, float t = 0) { World.current.Destroy(obj); }
		public static void DestroyImmediate(Object obj) { World.current.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keep = true;
		}

		/// <summary>
		/// Only live components are searched, so a type such as GameObject or ScriptableObject
		/// gives an empty array, unlike Unity, which also finds those objects.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return World.current.Live<Component>().OfType<T>().ToArray();
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, null, (position, rotation));
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Clone(original, parent, (position, rotation));
		}

		static Object Clone(Object original, Transform parent, (Vector3, Quaternion)? pose)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			// An original that is neither a GameObject nor a Component, such as a
			// ScriptableObject, throws InvalidCastException here, unlike Unity, which can
			// instantiate any Object.
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneTree(source, map);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
			copy.transform.SetParent(parent, false);
			if (pose.HasValue)
			{
				copy.transform.position = pose.Value.Item1;
				copy.transform.rotation = pose.Value.Item2;
			}
			World.current.Awake(copy);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
			copy.activeSelf = source.activeSelf;
			copy.tag = source.tag;
			copy.layer = source.layer;
			map[source] = copy;
			Transform st = source.transform, ct = copy.transform;
			map[st] = ct;
			ct.localPosition = st.localPosition;
			ct.localRotation = st.localRotation;
			ct.localScale = st.localScale;
			foreach (Component c in source.components)
				if (!(c is Transform)) map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
			foreach (Transform child in st.children)
				CloneTree(child.gameObject, map).transform.SetParent(ct, false);
			return copy;
		}

		static readonly object Skip = new object();

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) yield return f;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
			{
				object value = CloneValue(f.GetValue(from), map);
				if (value != Skip) f.SetValue(to, value);
			}
			FillNulls(to);
		}

		/// <summary>As the engine's serializer does, a serialized list, array or string is never null.</summary>
		internal static void FillNulls(object c)
		{
			foreach (FieldInfo f in SerializedFields(c.GetType()))
			{
				Type t = f.FieldType;
				if (f.GetValue(c) != null) continue;
				if (t == typeof(string)) f.SetValue(c, "");
				else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
			}
		}

		/// <summary>
		/// Besides Object references, strings, value types, arrays, List&lt;T&gt; and
		/// UnityEventBase, any other reference value gives Skip, so a nested serializable class
		/// keeps whatever the copy's own constructor set, unlike Unity, which deep-copies such
		/// fields.
		/// </summary>
		static object CloneValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (v is Array a)
			{
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CloneValue(a.GetValue(i), map), i);
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) r.Add(CloneValue(x, map));
				return r;
			}
			if (v is UnityEventBase e) return e.Clone(map);
			return Skip;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf_ = true, keep;
		internal readonly bool template;
		internal readonly World world;
		Transform t;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			world = World.current;
			template = world.templateDepth > 0;
			if (!template) world.objects.Add(this);
			t = (Transform)Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
			foreach (Type type in types) if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
		}

		public Transform transform { get { return t; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return activeSelf_; } internal set { activeSelf_ = value; } }
		public bool activeInHierarchy
		{
			get { return activeSelf_ && !destroyed && (t.parent == null || t.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			activeSelf_ = value;
			if (value && !template && activeInHierarchy) world.Awake(this);
		}

		internal Component Attach(Component c)
		{
			c.go = this;
			components.Add(c);
			if (!template) world.components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = Attach((Component)Activator.CreateInstance(type, true));
			FillNulls(c);
			if (c is Networking.NetworkIdentity id && !template && world.toAwake != null) id.sceneId = ++world.nextSceneId;
			if (!template && activeInHierarchy) world.Awake(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			Collect(this, found, includeInactive);
			return found.ToArray();
		}
		static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy && !go.template) return;
			found.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.t.children) Collect(child.gameObject, found, includeInactive);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform p = t; p != null; p = p.parent)
			{
				T c = p.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		internal bool awakened;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	}

	public class Coroutine { }

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			World.current.StartCoroutine(this, routine);
			// The returned Coroutine is a new empty object with no link to routine, unlike
			// Unity's, which can be yielded on or passed to StopCoroutine.
			return new Coroutine();
		}
	}

	public class Transform : Component
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public Transform Find(string path)
		{
			Transform found = this;
			foreach (string part in path.Split('/'))
				if ((found = found?.children.FirstOrDefault(c => c.name == part)) == null) return null;
			return found;
		}

		public void SetParent(Transform newParent) { SetParent(newParent, true); }
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 p = position, s = lossyScale;
			Quaternion r = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays)
			{
				position = p;
				rotation = r;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
			}
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.localToWorldMatrix.MultiplyPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
		}
		public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
	}

	public class RectTransform : Transform { }

	public class ScriptableObject : Object
	{
		/// <summary>
		/// The instance is only constructed here, while Unity's CreateInstance also calls Awake and
		/// OnEnable on it.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
	}

	public struct AnimatorStateInfo { }

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	/// <summary>Runs its state behaviours' OnStateUpdate once a frame, after Update.</summary>
	public class Animator : Behaviour
	{
		public StateMachineBehaviour[] behaviours;
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] Color m_Color = Color.white;
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	/// <summary>Orthographic camera over a fixed 800 x 600 screen.</summary>
	public class Camera : Behaviour
	{
		public const float screenWidth = 800, screenHeight = 600;
		public float orthographicSize = 5;

		/// <summary>
		/// The first enabled camera is returned whatever its tag, unlike Unity, which looks for an
		/// enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main { get { return World.current.Live<Camera>().FirstOrDefault(c => c.enabled); } }

		/// <summary>
		/// Only the camera's position is used and its rotation is ignored, unlike Unity, which also
		/// applies the rotation.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float unit = 2 * orthographicSize / screenHeight;
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - screenWidth / 2) * unit, c.y + (p.y - screenHeight / 2) * unit, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float unit = 2 * orthographicSize / screenHeight;
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / unit + screenWidth / 2, (p.y - c.y) / unit + screenHeight / 2, p.z - c.z);
		}
	}
}
