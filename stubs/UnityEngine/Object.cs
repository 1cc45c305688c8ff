// Stand-in for the Unity engine: Object (engine-style null, Instantiate, Destroy, Find), the scene list and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool Destroyed;
		string objectName;
		static readonly List<Object> PendingDestroy = new List<Object>();
		static readonly object Keep = new object();

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.Destroyed;
			bool bNull = (object)b == null || b.Destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj)
		{
			if (obj != null && !PendingDestroy.Contains(obj))
			{
				PendingDestroy.Add(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			// The stub marks the root of any object it is given. Unity only honours
			// DontDestroyOnLoad on root objects and logs a warning when given a child.
			go.transform.root.gameObject.KeepOnLoad = true;
		}

		/// Runs the destroys requested during the frame.
		internal static void FlushDestroys()
		{
			while (PendingDestroy.Count > 0)
			{
				Object o = PendingDestroy[0];
				PendingDestroy.RemoveAt(0);
				DestroyNow(o, true);
			}
		}

		internal static void DestroyNow(Object o, bool callbacks)
		{
			if (o.Destroyed)
			{
				return;
			}
			GameObject go = o as GameObject;
			if (go == null)
			{
				Component c = (Component)o;
				if (c is Behaviour)
				{
					Lifecycle.Disable((Behaviour)c, callbacks);
					if (callbacks && ((Behaviour)c).Awoken)
					{
						Lifecycle.Call(c, "OnDestroy");
					}
				}
				c.gameObject.Components.Remove(c);
				c.Destroyed = true;
				return;
			}
			if (callbacks && go.activeInHierarchy)
			{
				Lifecycle.Deactivate(go);
			}
			foreach (GameObject each in go.Tree())
			{
				foreach (Behaviour b in each.Components.OfType<Behaviour>().ToArray())
				{
					Lifecycle.Disable(b, false);
					if (callbacks && b.Awoken)
					{
						Lifecycle.Call(b, "OnDestroy");
					}
				}
			}
			if (go.transform.parent != null)
			{
				go.transform.parent.Children.Remove(go.transform);
			}
			foreach (GameObject each in go.Tree())
			{
				each.Destroyed = true;
				each.Components.ForEach(c => c.Destroyed = true);
				GameObject.Scene.Remove(each);
			}
		}

		/// Destroys every object at once, without callbacks (EngineLoop.Reset).
		internal static void DestroyAll()
		{
			PendingDestroy.Clear();
			foreach (GameObject go in GameObject.Scene.ToArray())
			{
				DestroyNow(go, false);
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>().FirstOrDefault();
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.Scene)
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				found.AddRange(go.Components.Where(c => type.IsInstanceOfType(c)));
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, t =>
			{
				t.position = position;
				t.rotation = rotation;
			});
		}

		/// Deep-clones the object tree of original; references into the tree point at the clones.
		static Object Clone(Object original, Action<Transform> place = null)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject root = CloneTree(source, null, map);
			root.name = source.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map.ToArray())
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			root.transform.position = source.transform.position;
			root.transform.rotation = source.transform.rotation;
			if (place != null)
			{
				place(root.transform);
			}
			if (root.activeInHierarchy)
			{
				Lifecycle.Activate(root);
			}
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name, false);
			map[source] = go;
			map[source.transform] = go.transform;
			go.tag = source.tag;
			go.ActiveSelf = source.ActiveSelf;
			go.transform.AttachTo(parent);
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.Components)
			{
				if (!(c is Transform))
				{
					Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
					copy.gameObject = go;
					go.Components.Add(copy);
					map[c] = copy;
				}
			}
			foreach (Transform child in source.transform.Children)
			{
				CloneTree(child.gameObject, go.transform, map);
			}
			return go;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Every instance field is copied here, serialized or not, except values that
					// CopyValue keeps as the clone made them. Unity's Instantiate copies only
					// serialized fields.
					object value = CopyValue(f.GetValue(from), map);
					if (value != Keep && (t != typeof(Behaviour) || f.Name == "isEnabled"))
					{
						f.SetValue(to, value);
					}
				}
			}
		}

		/// Copies one field value as the engine serializes it: values and strings as they are, engine objects
		/// remapped, lists/arrays and own serializable classes copied; anything else (Keep) stays as the clone made it.
		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value.GetType().IsValueType)
			{
				return value;
			}
			object mapped;
			if (value is Object)
			{
				return map.TryGetValue(value, out mapped) ? mapped : value;
			}
			Type type = value.GetType();
			if (value is Array)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					copy.SetValue(Element(source.GetValue(i), map), i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					list.Add(Element(item, map));
				}
				return list;
			}
			if (!(value is Delegate) && type.IsDefined(typeof(SerializableAttribute), false) && (type.Namespace == null || !type.Namespace.StartsWith("System")))
			{
				object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
				CopyFields(value, copy, map);
				return copy;
			}
			return Keep;
		}

		static object Element(object value, Dictionary<object, object> map)
		{
			object copy = CopyValue(value, map);
			return copy == Keep ? null : copy;
		}
	}
}
