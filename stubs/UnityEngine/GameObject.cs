// Stand-in for the Unity engine: GameObject, Component, Behaviour, Transform and the component lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		/// Scene objects in creation order; templates (prefabs) are kept out.
		internal static readonly List<GameObject> Scene = new List<GameObject>();
		internal readonly List<Component> Components = new List<Component>();
		internal bool ActiveSelf = true;
		internal bool IsPrefab;
		internal bool KeepOnLoad;
		readonly Transform ownTransform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool prefab)
		{
			this.name = name;
			tag = "Untagged";
			IsPrefab = prefab;
			ownTransform = new Transform();
			ownTransform.gameObject = this;
			Components.Add(ownTransform);
			if (!prefab)
			{
				Scene.Add(this);
			}
		}

		public Transform transform { get { return ownTransform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; }
		public bool activeSelf { get { return ActiveSelf; } }
		public bool activeInHierarchy { get { return !IsPrefab && !Destroyed && ActiveChain; } }
		internal bool ActiveChain { get { return ActiveSelf && (transform.parent == null || transform.parent.gameObject.ActiveChain); } }

		public void SetActive(bool value)
		{
			if (ActiveSelf == value)
			{
				return;
			}
			bool was = activeInHierarchy;
			ActiveSelf = value;
			Lifecycle.ActivationChanged(this, was);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			return Lifecycle.Add(this, type, 0);
		}

		public T GetComponent<T>()
		{
			return Components.OfType<T>().FirstOrDefault();
		}

		public Component GetComponent(Type type)
		{
			return Components.FirstOrDefault(type.IsInstanceOfType);
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return Tree(includeInactive).SelectMany(g => g.Components).OfType<T>().ToArray();
		}

		/// Calls the named method (any access) on every component that has it, with value when it takes one.
		public void SendMessage(string methodName, object value = null)
		{
			object[] one = { value };
			object[] none = new object[0];
			foreach (Component c in Components.ToArray())
			{
				// A method that no component has is skipped silently here. Unity's default
				// SendMessageOptions.RequireReceiver logs an error when no component receives the
				// message.
				if (!Lifecycle.Call(c, methodName, value == null ? none : one))
				{
					Lifecycle.Call(c, methodName, value == null ? one : none);
				}
			}
		}

		/// This object, active or not, and its descendants (only active ones unless includeInactive), as the engine searches.
		internal IEnumerable<GameObject> Tree(bool includeInactive = true)
		{
			yield return this;
			foreach (Transform child in transform.Children.ToArray())
			{
				foreach (GameObject g in includeInactive || child.gameObject.ActiveChain ? child.gameObject.Tree(includeInactive) : Enumerable.Empty<GameObject>())
				{
					yield return g;
				}
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public string tag
		{
			get { return gameObject.tag; }
			set { gameObject.tag = value; }
		}

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		internal bool Awoken;
		internal bool Started;
		internal bool EnabledNow;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				isEnabled = value;
				if (value)
				{
					Lifecycle.Enable(this);
				}
				else
				{
					Lifecycle.Disable(this, true);
				}
			}
		}
	}

	/// Position, rotation and scale relative to the parent; the object tree.
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> Children = new List<Transform>();
		Transform parentTransform;
		Vector3 scale = Vector3.one;
		Quaternion rotationLocal = Quaternion.identity;

		internal Transform()
		{
		}

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get { return scale; } set { scale = value; } }
		public Quaternion localRotation { get { return rotationLocal; } set { rotationLocal = value; } }
		public int childCount { get { return Children.Count; } }
		public Transform root { get { return parent == null ? this : parent.root; } }

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
			set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		/// <summary>
		/// The stub takes this as a component-wise product of the local scales up the chain and
		/// ignores rotation. Unity derives it from the world matrix, so a rotated, non-uniformly
		/// scaled parent gives different values there.
		/// </summary>
		public Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parent == null ? local : parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = Quaternion.Inverse(localRotation) * ((parent == null ? p : parent.InverseTransformPoint(p)) - localPosition);
			return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
		}

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			bool was = gameObject.activeInHierarchy;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			AttachTo(newParent);
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 s = newParent == null ? Vector3.one : newParent.lossyScale;
				localScale = new Vector3(worldScale.x / s.x, worldScale.y / s.y, worldScale.z / s.z);
			}
			Lifecycle.ActivationChanged(gameObject, was);
		}

		internal void AttachTo(Transform newParent)
		{
			if (parentTransform != null)
			{
				parentTransform.Children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent != null)
			{
				newParent.Children.Add(this);
			}
		}

		/// Finds a child by name, or a descendant by a path of names separated by '/'.
		public Transform Find(string path)
		{
			Transform found = this;
			foreach (string part in path.Split('/'))
			{
				found = found.Children.FirstOrDefault(c => c.name == part);
				if (found == null)
				{
					return null;
				}
			}
			return found;
		}

		public Transform GetChild(int index)
		{
			return Children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return Children.ToList().GetEnumerator();
		}
	}

	/// Finds and calls lifecycle methods by name; runs Awake/OnEnable/OnDisable as objects change state.
	internal static class Lifecycle
	{
		static readonly Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();
		static readonly Dictionary<Type, FieldInfo[]> SerializedFields = new Dictionary<Type, FieldInfo[]>();
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static MethodInfo Find(Type type, string name, int argCount)
		{
			string key = type.FullName + "." + name + "/" + argCount;
			MethodInfo found;
			if (!Methods.TryGetValue(key, out found))
			{
				for (Type t = type; t != null && found == null; t = t.BaseType)
				{
					found = t.GetMethods(Any).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
				}
				Methods[key] = found;
			}
			return found;
		}

		/// Calls target.name(args) if it exists; an exception is logged as the engine does.
		internal static bool Call(object target, string name, params object[] args)
		{
			MethodInfo m = Find(target.GetType(), name, args.Length);
			if (m == null)
			{
				return false;
			}
			try
			{
				object result = m.Invoke(target, args);
				if (result is IEnumerator && target is MonoBehaviour)
				{
					((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException.ToString());
			}
			return true;
		}

		internal static Component Add(GameObject go, Type type, int depth)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (go.GetComponent(r.Required) == null)
				{
					Add(go, r.Required, depth);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = go;
			go.Components.Add(c);
			// The stub fills null serialized GameObject, Transform and component fields with blank
			// child objects, down to three levels. Unity's AddComponent leaves such fields null.
			AddPlaceholders(c, depth);
			if (c is Behaviour b)
			{
				Wake(b);
			}
			return c;
		}

		/// A blank child of parent named name; returns it, its Transform or a new component of type on it.
		internal static object Child(GameObject parent, string name, Type type, int depth)
		{
			GameObject child = new GameObject(name, parent.IsPrefab);
			child.transform.AttachTo(parent.transform);
			return type == typeof(GameObject) ? child : type == typeof(Transform) ? child.transform : (object)Add(child, type, depth);
		}

		/// Gives each null serialized GameObject/Transform/component field a blank child named after the field.
		static void AddPlaceholders(Component c, int depth)
		{
			if (depth >= 3)
			{
				return;
			}
			foreach (FieldInfo f in FieldsOf(c.GetType()))
			{
				Type t = f.FieldType;
				bool engineType = t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract
					&& t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour));
				if (!engineType || f.GetValue(c) != null)
				{
					continue;
				}
				f.SetValue(c, Child(c.gameObject, f.Name, t, depth + 1));
			}
		}

		static FieldInfo[] FieldsOf(Type type)
		{
			FieldInfo[] fields;
			if (!SerializedFields.TryGetValue(type, out fields))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				{
					list.AddRange(t.GetFields(Any).Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly));
				}
				fields = list.ToArray();
				SerializedFields[type] = fields;
			}
			return fields;
		}

		internal static void Enable(Behaviour b)
		{
			if (b.enabled && !b.EnabledNow && b.Awoken && b.gameObject.activeInHierarchy)
			{
				b.EnabledNow = true;
				Call(b, "OnEnable");
			}
		}

		internal static void Disable(Behaviour b, bool callbacks)
		{
			if (b.EnabledNow)
			{
				b.EnabledNow = false;
				if (callbacks)
				{
					Call(b, "OnDisable");
				}
			}
		}

		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			if (wasActive && !go.activeInHierarchy)
			{
				Deactivate(go);
			}
			else if (!wasActive && go.activeInHierarchy)
			{
				Activate(go);
			}
		}

		/// Awake (first time) and OnEnable for each behaviour of the now active part of the tree.
		internal static void Activate(GameObject root)
		{
			foreach (GameObject go in root.Tree(false))
			{
				foreach (Behaviour b in go.Components.OfType<Behaviour>().ToArray())
				{
					Wake(b);
				}
			}
		}

		/// Awake (first time) and OnEnable, while the behaviour's object is active.
		static void Wake(Behaviour b)
		{
			if (!b.Awoken && b.gameObject.activeInHierarchy)
			{
				b.Awoken = true;
				Call(b, "Awake");
			}
			Enable(b);
		}

		/// OnDisable for each enabled behaviour of the tree; their coroutines stop.
		internal static void Deactivate(GameObject root)
		{
			foreach (GameObject go in root.Tree())
			{
				foreach (Behaviour b in go.Components.OfType<Behaviour>().ToArray())
				{
					if (b is MonoBehaviour)
					{
						((MonoBehaviour)b).StopAllCoroutines();
					}
					Disable(b, true);
				}
			}
		}

		/// Enabled behaviours on active scene objects, in scene order.
		internal static Behaviour[] Live()
		{
			return GameObject.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<Behaviour>()).Where(b => b.EnabledNow).ToArray();
		}
	}
}
