// Stand-in for UnityEngine.GameObject: active state, components, Find, tags, SendMessage and BroadcastMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_IsPlaceholder;
		bool m_ActiveSelf = true;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Type.EmptyTypes) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.Attach(this);
			m_Components.Add(m_Transform);
			s_All.Add(this);
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		// The clone made by Instantiate: components are created here, their fields are copied afterwards.
		GameObject(GameObject source, Dictionary<object, object> map, Transform parent) : this(source.name)
		{
			map[source] = this;
			map[source.transform] = m_Transform;
			m_ActiveSelf = false;
			tag = source.tag;
			layer = source.layer;
			m_IsPlaceholder = source.m_IsPlaceholder;
			m_Transform.CopyLocal(source.transform);
			if (parent != null)
			{
				m_Transform.SetParent(parent, false);
			}
			foreach (Component c in source.m_Components)
			{
				if (c is Transform)
				{
					continue;
				}
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(this);
				if (c is Behaviour b)
				{
					((Behaviour)copy).m_Enabled = b.enabled;
				}
				m_Components.Add(copy);
				map[c] = copy;
			}
			for (int i = 0; i < source.transform.childCount; i++)
			{
				GameObject child = source.transform.GetChild(i).gameObject;
				new GameObject(child, map, m_Transform).m_ActiveSelf = child.activeSelf;
			}
		}

		internal GameObject CloneHierarchy(Dictionary<object, object> map) { return new GameObject(this, map, null); }

		internal void AfterClone(bool active)
		{
			m_ActiveSelf = false;
			SetActive(active);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || !m_ActiveSelf)
				{
					return false;
				}
				Transform p = m_Transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			m_ActiveSelf = value;
			bool nowActive = activeInHierarchy;
			if (wasActive != nowActive)
			{
				EngineLoop.HierarchyActiveChanged(this, nowActive);
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
				{
					if (needed != null && GetComponent(needed) == null && !needed.IsAbstract)
					{
						AddComponent(needed);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.Attach(this);
			m_Components.Add(c);
			if (activeInHierarchy)
			{
				EngineLoop.ComponentAdded(c);
			}
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
			{
				if (c.GetType().Name == type && !c.m_Destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null;
		}

		public T[] GetComponents<T>() { var list = new List<Component>(); Collect(typeof(T), list, false, false); return (T[])(object)ToArray(typeof(T), list); }

		public Component[] GetComponents(Type type)
		{
			var list = new List<Component>();
			Collect(type, list, false, false);
			return (Component[])ToArray(type, list);
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component[] all = GetComponentsInChildren(type, includeInactive);
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var list = new List<Component>(); Collect(typeof(T), list, true, includeInactive); return (T[])(object)ToArray(typeof(T), list); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var list = new List<Component>();
			Collect(type, list, true, includeInactive);
			return (Component[])ToArray(type, list);
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.parent)
			{
				if (t.gameObject.activeInHierarchy)
				{
					Component c = t.gameObject.GetComponent(type);
					if (c != null)
					{
						return c;
					}
				}
			}
			return null;
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			var list = new List<Component>();
			for (Transform t = m_Transform; t != null; t = t.parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy)
				{
					t.gameObject.Collect(typeof(T), list, false, true);
				}
			}
			return (T[])(object)ToArray(typeof(T), list);
		}

		void Collect(Type type, List<Component> list, bool children, bool includeInactive)
		{
			if (!includeInactive && children && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
				{
					list.Add(c);
				}
			}
			if (children)
			{
				foreach (Transform child in m_Transform)
				{
					child.gameObject.Collect(type, list, true, includeInactive);
				}
			}
		}

		static Array ToArray(Type type, List<Component> list)
		{
			Array array = Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				array.SetValue(list[i], i);
			}
			return array;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy)
			{
				return;
			}
			bool received = false;
			foreach (Component c in m_Components.ToArray())
			{
				if (c is MonoBehaviour mb && !c.m_Destroyed)
				{
					received |= Messages.Send(mb, methodName, value);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>())
			{
				Messages.Send(mb, methodName, parameter);
			}
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject go in s_All)
				{
					if (go.transform.parent == null && go.name == parts[0] && go.activeInHierarchy)
					{
						Transform t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
						if (t != null && t.gameObject.activeInHierarchy)
						{
							return t.gameObject;
						}
					}
				}
				return null;
			}
			foreach (GameObject go in s_All)
			{
				if (go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed)
			{
				return;
			}
			if (activeInHierarchy)
			{
				EngineLoop.HierarchyActiveChanged(this, false);
			}
			foreach (Transform child in new List<Transform>(m_Transform.Children))
			{
				child.gameObject.DestroyNow();
			}
			foreach (Component c in m_Components.ToArray())
			{
				EngineLoop.ComponentDestroyed(c);
				c.m_Destroyed = true;
			}
			m_Destroyed = true;
			m_Transform.SetParent(null, false);
			s_All.Remove(this);
		}
	}
}
