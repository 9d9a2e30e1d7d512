// A plain stand-in for part of the Unity engine (not Unity's code): objects, components, the
// transform hierarchy and the messages Unity sends to scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, DontSave = 52 }

	public class HideInInspector : Attribute { }
	public class ExecuteInEditMode : Attribute { }

	public class Object
	{
		internal bool destroyed;
		string objectName = "";
		public virtual string name { get => objectName; set => objectName = value; }
		public HideFlags hideFlags;

		static bool IsNull(Object o) => o is null || o.destroyed;
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object other ? this == other : o is null && IsNull(this);
		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		/// <summary>
		/// Gives the bare name in this stub; Unity's ToString adds the type in parentheses after
		/// the name.
		/// </summary>
		public override string ToString() => name;

		/// <summary>Destroys at the end of the frame, after OnDisable and OnDestroy.</summary>
		public static void Destroy(Object obj) { if (obj) Host.pendingDestroys.Add(obj); }

		/// <summary>Keeps the object's root GameObject through scene loads.</summary>
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			// Marks the root of whatever hierarchy the object sits in, whereas Unity only accepts
			// a root GameObject or a component on one and warns for any other.
			if (go) go.transform.root.gameObject.keptOnLoad = true;
		}

		/// <summary>Every component of the type on an active object.</summary>
		public static T[] FindObjectsOfType<T>() where T : Object =>
			Host.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToArray();

		internal Object MemberwiseCopy() => (Object)MemberwiseClone();

		/// <summary>Clones a GameObject (or a component's GameObject) with its children and components; any other Object (a Mesh) member-wise.</summary>
		public static T Instantiate<T>(T original) where T : Object
		{
			if (original is not GameObject && original is not Component) {
				// Shallow here: reference fields, such as a Material's property store, stay shared
				// with the original, whereas Unity's copy of an asset holds its own data.
				Object copy = original.MemberwiseCopy();
				copy.name = original.name + "(Clone)";
				return (T)copy;
			}
			GameObject source = original as GameObject ?? (original as Component).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject clone = GameObject.CloneHierarchy(source, null, map);
			clone.name = source.name + "(Clone)";
			foreach (var pair in map) {
				if (pair.Value is Component c) RemapFields(c, map);
			}
			clone.PropagateActivation();
			return (T)map[original];
		}

		static void RemapFields(Component c, Dictionary<Object, Object> map)
		{
			// Only fields holding an Object or an Object array are remapped to the clones in this
			// stub; Unity also remaps references inside lists and nested serializable classes.
			for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					object v = f.GetValue(c);
					if (v is Object o && map.TryGetValue(o, out Object m)) {
						f.SetValue(c, m);
					} else if (v is Object[] arr && arr.Any(e => e is not null && map.ContainsKey(e))) {
						var copy = (Object[])arr.Clone();
						for (int i = 0; i < copy.Length; i++) {
							if (copy[i] is not null && map.TryGetValue(copy[i], out Object e)) copy[i] = e;
						}
						f.SetValue(c, copy);
					}
				}
			}
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool keptOnLoad;
		bool activeSelfFlag = true;
		public string tag = "Untagged";

		/// <summary>
		/// An unnamed object is called GameObject in this stub, while Unity names it New Game
		/// Object.
		/// </summary>
		public GameObject(string name = "GameObject") : this(name, Array.Empty<Type>()) { }

		/// <summary>Active, in the active scene, with a Transform (a RectTransform when asked).</summary>
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			AddRaw(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
			Host.objects.Add(this);
			foreach (Type t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
		}

		GameObject(string name, Transform t)
		{
			this.name = name;
			AddRaw(t);
			Host.objects.Add(this);
		}

		void AddRaw(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => activeSelfFlag;
		public bool activeInHierarchy => !destroyed && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public bool active { get => activeInHierarchy; set => SetActive(value); }

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			if (!value) {
				foreach (Behaviour b in ActiveBehavioursBelow()) b.CallDisable();
				activeSelfFlag = false;
			} else {
				activeSelfFlag = true;
				PropagateActivation();
			}
		}

		/// <summary>Wakes and enables every component below that is now active in the hierarchy.</summary>
		internal void PropagateActivation()
		{
			if (!activeInHierarchy) return;
			foreach (Component c in components.ToArray()) c.Wake();
			foreach (Transform child in transform.children.ToArray()) child.gameObject.PropagateActivation();
		}

		IEnumerable<Behaviour> ActiveBehavioursBelow()
		{
			if (!activeInHierarchy) yield break;
			foreach (Component c in components.ToArray()) {
				if (c is Behaviour b && b.awake && b.enabled) yield return b;
			}
			foreach (Transform child in transform.children.ToArray()) {
				foreach (Behaviour b in child.gameObject.ActiveBehavioursBelow()) yield return b;
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		/// <summary>Fills fields as Unity's scene loader leaves them, then Awake and OnEnable if active.</summary>
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			Serialization.FillDefaults(c, 0);
			AddRaw(c);
			if (activeInHierarchy) c.Wake();
			return c;
		}

		public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T && !c.destroyed);
		internal T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

		/// <summary>This object first, then its children depth first.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			found.AddRange(GetComponents<T>());
			foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
		}

		internal static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var t = (Transform)source.transform.MemberwiseCopy();
			t.children = new List<Transform>();
			var clone = new GameObject(source.name, t) { tag = source.tag, activeSelfFlag = false };
			t.parent_ = null;
			if (parent != null) {
				t.parent_ = parent;
				parent.children.Add(t);
			}
			map[source] = clone;
			map[source.transform] = t;
			foreach (Component c in source.components.Skip(1)) {
				// Copies every field, private and non-serialized ones included, where Unity's
				// Instantiate copies only serialized fields and leaves the rest at their initial
				// values.
				Component copy = (Component)c.MemberwiseCopy();
				copy.ResetState();
				clone.AddRaw(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children) CloneHierarchy(child.gameObject, t, map);
			clone.activeSelfFlag = source.activeSelfFlag;
			return clone;
		}

		internal void DestroyNow()
		{
			foreach (Behaviour b in ActiveBehavioursBelow()) b.CallDisable();
			DestroyTree();
			if (transform.parent != null) transform.parent.children.Remove(transform);
		}

		void DestroyTree()
		{
			foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
			foreach (Component c in components.ToArray()) {
				if (c.awake) c.SendMessageIfPresent("OnDestroy");
				c.destroyed = true;
			}
			destroyed = true;
			Host.objects.Remove(this);
		}

		internal void RemoveComponent(Component c)
		{
			if (c is Behaviour b && b.awake && b.enabled && activeInHierarchy) b.CallDisable();
			if (c.awake) c.SendMessageIfPresent("OnDestroy");
			c.destroyed = true;
			components.Remove(c);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		internal bool awake;
		internal bool started;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		/// <summary>This object first, then its parents.</summary>
		public T GetComponentInParent<T>()
		{
			// Searches inactive parents too in this stub; Unity's GetComponentInParent skips
			// inactive objects unless asked to include them.
			for (Transform t = transform; t != null; t = t.parent) {
				T found = t.gameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return default;
		}

		internal virtual void ResetState() { awake = false; started = false; }

		internal virtual void Wake() { awake = true; }

		/// <summary>Calls a message by name on the runtime type, most derived first, public or private.</summary>
		internal bool SendMessageIfPresent(string message, params object[] args)
		{
			MethodInfo m = Host.FindMessage(GetType(), message, args.Length);
			if (m == null) return false;
			try {
				m.Invoke(this, args);
			} catch (TargetInvocationException e) {
				// As in Unity, a script's exception is logged and the frame goes on.
				Debug.LogError(e.InnerException);
			}
			return true;
		}
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;
		public bool enabled
		{
			get => enabledFlag;
			set
			{
				if (enabledFlag == value) return;
				if (!value && awake && gameObject.activeInHierarchy) CallDisable();
				enabledFlag = value;
				if (value && gameObject.activeInHierarchy) {
					if (!awake) Wake(); else SendMessageIfPresent("OnEnable");
				}
			}
		}
		public bool isActiveAndEnabled => enabledFlag && gameObject.activeInHierarchy;

		internal override void Wake()
		{
			if (!awake) {
				awake = true;
				SendMessageIfPresent("Awake");
			}
			if (enabledFlag && gameObject.activeInHierarchy) SendMessageIfPresent("OnEnable");
		}

		internal void CallDisable() => SendMessageIfPresent("OnDisable");
	}

	public class MonoBehaviour : Behaviour { }

	public class Transform : Component, IEnumerable
	{
		internal Transform parent_;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		/// <summary>Assigning the parent keeps the world position.</summary>
		public Transform parent
		{
			get => parent_;
			set => SetParent(value);
		}

		public Transform root => parent == null ? this : parent.root;
		public int childCount => children.Count;
		public Transform GetChild(int i) => children[i];
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (parent != null) parent.children.Remove(this);
			parent_ = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
			}
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parent == null ? local : parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = (parent == null ? p : parent.InverseTransformPoint(p)) - localPosition;
			local = Quaternion.Inverse(localRotation) * local;
			return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
		}

		public Vector3 position
		{
			get => parent == null ? localPosition : parent.TransformPoint(localPosition);
			set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 forward => rotation * Vector3.forward;

		/// <summary>Turns about an axis given in local space.</summary>
		public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
		public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
		/// <summary>Moves along the local axes.</summary>
		public void Translate(Vector3 v) { position += rotation * v; }
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// No pivot or anchorMax here, and rect just centres sizeDelta; in Unity rect depends on
		/// the pivot and grows with the anchors' spread in the parent.
		/// </summary>
		public Vector2 anchorMin, sizeDelta, anchoredPosition;
		/// <summary>Centred on the pivot, sized by sizeDelta.</summary>
		public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
	}

	/// <summary>What Unity's scene loader leaves in a freshly added component's fields.</summary>
	static class Serialization
	{
		internal static void FillDefaults(object o, int depth)
		{
			if (depth > 4) return;
			foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
				if (f.GetValue(o) != null || f.IsInitOnly) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) {
					f.SetValue(o, "");
				} else if (t.IsArray) {
					f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
				} else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && !t.GetGenericArguments()[0].IsInterface) {
					f.SetValue(o, Activator.CreateInstance(t));
				} else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)) {
					object v = t.GetConstructor(Type.EmptyTypes) != null
						? Activator.CreateInstance(t)
						: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
					FillDefaults(v, depth + 1);
					f.SetValue(o, v);
				}
			}
		}
	}
}
