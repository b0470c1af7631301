// Stand-in for the Unity engine: objects, game objects, components, behaviours and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { HideInHierarchy = 1, NotEditable = 8 }

	/// <summary>Base of every engine object. A destroyed object compares equal to null, as in Unity.</summary>
	public partial class Object
	{
		static int nextId = 1;
		readonly int instanceId = nextId++;
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }
		/// <summary>
		/// The value is dropped and cannot be read back; Unity stores the flags and uses them to
		/// hide or lock the object.
		/// </summary>
		public HideFlags hideFlags { set { } }
		public int GetInstanceID() { return instanceId; }

		public static bool operator ==(Object a, Object b) {
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && destroyed); }
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Removes the object at the end of the frame.</summary>
		public static void Destroy(Object obj) { PlayerLoop.ScheduleDestroy(obj); }
		public static void DestroyImmediate(Object obj) { PlayerLoop.DestroyNow(obj); }

		internal virtual void OnDestroyed() { }

		public static Object FindObjectOfType(Type type) {
			// Components on inactive game objects are found too; Unity's FindObjectOfType skips
			// them.
			foreach (GameObject go in PlayerLoop.Objects())
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
	}

	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool activeSelfFlag = true;

		public GameObject(string name) {
			this.name = name;
			AddComponent(typeof(Transform));
			PlayerLoop.Register(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeInHierarchy {
			get { return activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		/// <summary>
		/// Only the flag changes; Unity also calls OnEnable or OnDisable on the object's
		/// behaviours.
		/// </summary>
		public void SetActive(bool value) { activeSelfFlag = value; }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className) {
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type t = a.GetType(className, false) ?? a.GetType("UnityEngine." + className, false);
				if (t != null && typeof(Component).IsAssignableFrom(t)) return AddComponent(t);
			}
			Debug.LogError("AddComponent: no component class named " + className);
			return null;
		}
		/// <summary>Creates the component (non-public constructors allowed) and calls its Awake and OnEnable.</summary>
		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = this;
			components.Add(c);
			// Awake and OnEnable run even on an inactive game object; Unity holds them back until
			// it is activated.
			if (c is MonoBehaviour) {
				PlayerLoop.Call(c, "Awake");
				PlayerLoop.Call(c, "OnEnable");
			}
			return c;
		}

		public T GetComponent<T>() where T : class {
			foreach (Component c in components) if (c is T && !c.destroyed) return c as T;
			return null;
		}
		public T[] GetComponents<T>() where T : class {
			return components.FindAll(c => c is T && !c.destroyed).ConvertAll(c => c as T).ToArray();
		}
		public T[] GetComponentsInChildren<T>() where T : class {
			var all = new List<T>(GetComponents<T>());
			// Inactive children are included; Unity's overload without arguments leaves them out.
			foreach (Transform child in transform) all.AddRange(child.gameObject.GetComponentsInChildren<T>());
			return all.ToArray();
		}

		/// <summary>Calls the named method on every behaviour of this object, with the argument when it takes one; an exception is logged, as in Unity.</summary>
		public void SendMessage(string methodName, object value = null) {
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) PlayerLoop.Run(() => PlayerLoop.Call(c, methodName, value));
		}

		public static GameObject Find(string name) {
			foreach (GameObject go in PlayerLoop.Objects())
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		internal override void OnDestroyed() {
			foreach (Transform child in new List<Transform>(transform.children)) PlayerLoop.DestroyNow(child.gameObject);
			foreach (Component c in components.ToArray()) PlayerLoop.DestroyNow(c);
			if (transform.parent != null) transform.parent.children.Remove(transform);
			PlayerLoop.Unregister(this);
		}
	}

	public partial class Component : Object
	{
		internal GameObject owner;
		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner == null ? null : owner.transform; } }
		public override string name { get { return owner == null ? base.name : owner.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
		public Renderer renderer { get { return owner.renderer; } }
		public T GetComponent<T>() where T : class { return owner.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>() where T : class { return owner.GetComponentsInChildren<T>(); }
		public void SendMessage(string methodName, object value = null) { owner.SendMessage(methodName, value); }
		internal override void OnDestroyed() {
			if (this is MonoBehaviour) {
				PlayerLoop.Call(this, "OnDisable");
				PlayerLoop.Call(this, "OnDestroy");
			}
			if (owner != null) owner.components.Remove(this);
		}
	}

	public partial class Behaviour : Component
	{
		bool enabledFlag = true;
		public bool enabled {
			get { return enabledFlag; }
			set {
				if (enabledFlag == value) return;
				enabledFlag = value;
				// The call is made whatever the game object's state; Unity makes it only while the
				// game object is active.
				if (this is MonoBehaviour) PlayerLoop.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal bool started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary>Runs the coroutine's first step at once, the rest in later frames.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			// Starts even on an inactive game object; Unity refuses and logs an error there.
			Coroutine c = new Coroutine(this, routine);
			coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopAllCoroutines() { foreach (Coroutine c in coroutines) c.done = true; }
	}

	public partial class YieldInstruction { }

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>A running coroutine: a stack of enumerators, stepped once a frame by the player loop.</summary>
	public sealed partial class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingFor;
		float resumeTime;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

		bool Waiting() {
			if (waitingFor is WaitForSeconds) return Time.time < resumeTime;
			if (waitingFor is Coroutine) return !((Coroutine)waitingFor).done;
			if (waitingFor is WWW) return !((WWW)waitingFor).isDone;
			return false;
		}

		internal void Step() {
			if (done) return;
			if (owner.destroyed) { done = true; return; }
			if (Waiting()) return;
			waitingFor = null;
			while (stack.Count > 0) {
				IEnumerator top = stack.Peek();
				if (!top.MoveNext()) { stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
				if (y is WaitForSeconds) resumeTime = Time.time + ((WaitForSeconds)y).seconds;
				waitingFor = y;
				return;
			}
			done = true;
		}
	}

	public partial class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		/// <summary>Reparenting keeps the world pose.</summary>
		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 wp = position; Quaternion wr = rotation;
				if (parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null) value.children.Add(this);
				// World position and rotation are kept but localScale is not adjusted, unlike
				// Unity, which keeps the world scale too.
				position = wp; rotation = wr;
			}
		}
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
		/// <summary>
		/// Only direct children match, by exact name; Unity's Find also takes a slash-separated
		/// path.
		/// </summary>
		public Transform Find(string n) { foreach (Transform c in children) if (c.name == n) return c; return null; }

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		public Vector3 localEulerAngles { set { localRotation = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 local = localRotation * Vector3.Scale(localScale, p) + localPosition;
			return parentTransform == null ? local : parentTransform.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
