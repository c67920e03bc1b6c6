// Stand-in for the Unity player loop: 30 frames a second, the MonoBehaviour messages in Unity's order
// (Awake, OnEnable, Start before the first Update, Update, coroutines, Invoke, LateUpdate, end of frame, Destroy),
// and the host's typed commands read from standard input (wait, frames, tap, click, swipe, key, quit and those a start adds).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public const int FramesPerSecond = 30;

		internal class Invocation
		{
			public string method;
			public float due;
			public float rate;
		}

		class State
		{
			public bool awoken;
			public bool started;
		}

		static readonly Dictionary<MonoBehaviour, State> s_States = new Dictionary<MonoBehaviour, State>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();

		// Commands a start adds to the host (e.g. "show", "type"); each gets the rest of the line.
		public static readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>();
		public static TextWriter Out = Console.Out;
		// What `click` finds when no active object has that name (e.g. a button by the text it shows); set by a start.
		public static Func<string, GameObject> FindClickable;
		public static bool QuitRequested { get; internal set; }

		// Clears the scene, the time and the input, as a new start of the player would.
		public static void Reset()
		{
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				if (go.transform.parent == null)
				{
					go.DestroyNow();
				}
			}
			GameObject.s_All.Clear();
			s_States.Clear();
			s_Behaviours.Clear();
			s_DestroyQueue.Clear();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reload();
			QuitRequested = false;
		}

		static State StateOf(MonoBehaviour mb)
		{
			if (!s_States.TryGetValue(mb, out State s))
			{
				s = new State();
				s_States[mb] = s;
			}
			return s;
		}

		internal static void Track(MonoBehaviour mb)
		{
			if (!s_States.ContainsKey(mb))
			{
				StateOf(mb);
				s_Behaviours.Add(mb);
			}
		}

		static void Awaken(Component c)
		{
			if (!(c is MonoBehaviour mb) || c.m_Destroyed)
			{
				return;
			}
			State s = StateOf(mb);
			if (!s_Behaviours.Contains(mb))
			{
				s_Behaviours.Add(mb);
			}
			if (!s.awoken)
			{
				s.awoken = true;
				if (!mb.gameObject.m_IsPlaceholder)
				{
					Serialisation.FillPlaceholders(mb);
				}
				Messages.Run(mb, "Awake");
			}
		}

		internal static void ComponentAdded(Component c)
		{
			Awaken(c);
			if (c is MonoBehaviour mb && mb.enabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
			{
				Messages.Run(mb, "OnEnable");
			}
		}

		internal static void HierarchyActiveChanged(GameObject go, bool active)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || c.m_Destroyed)
				{
					continue;
				}
				if (active)
				{
					if (!go.activeInHierarchy)
					{
						return;
					}
					Awaken(mb);
					if (mb.enabled && go.activeInHierarchy)
					{
						Messages.Run(mb, "OnEnable");
					}
				}
				else
				{
					if (mb.enabled && StateOf(mb).awoken)
					{
						Messages.Run(mb, "OnDisable");
					}
					mb.StopAllCoroutines();
				}
			}
			foreach (Transform child in go.transform.Children.ToArray())
			{
				if (child.gameObject.activeSelf && !child.m_Destroyed)
				{
					HierarchyActiveChanged(child.gameObject, active);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			if (b is MonoBehaviour mb && StateOf(mb).awoken)
			{
				Messages.Run(mb, enabled ? "OnEnable" : "OnDisable");
			}
		}

		internal static void ComponentDestroyed(Component c)
		{
			if (!(c is MonoBehaviour mb))
			{
				return;
			}
			State s = StateOf(mb);
			if (s.awoken && mb.enabled && mb.gameObject.activeInHierarchy)
			{
				Messages.Run(mb, "OnDisable");
			}
			mb.StopAllCoroutines();
			mb.CancelInvoke();
			if (s.awoken)
			{
				Messages.Run(mb, "OnDestroy");
			}
			s_States.Remove(mb);
			s_Behaviours.Remove(mb);
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		// One frame of the player loop.
		public static void Frame()
		{
			Time.Advance();
			Input.NextFrame();
			MonoBehaviour[] all = s_Behaviours.ToArray();
			foreach (MonoBehaviour mb in all)
			{
				if (mb.isActiveAndEnabled && s_States.TryGetValue(mb, out State s) && s.awoken && !s.started)
				{
					s.started = true;
					Messages.Run(mb, "Start");
				}
			}
			// Physics steps once a frame here and no FixedUpdate is sent, while Unity may run
			// several fixed steps a frame, each with FixedUpdate.
			Physics.Simulate();
			Run(all, "Update");
			RunCoroutines(all, false);
			RunInvokes(all);
			Run(all, "LateUpdate");
			RunCoroutines(all, true);
			foreach (KeyValuePair<Object, float> pair in s_DestroyQueue.ToArray())
			{
				if (pair.Value <= Time.time)
				{
					s_DestroyQueue.Remove(pair);
					Object.DestroyImmediate(pair.Key);
				}
			}
		}

		static void Run(MonoBehaviour[] all, string message)
		{
			foreach (MonoBehaviour mb in all)
			{
				if (mb.isActiveAndEnabled && s_States.TryGetValue(mb, out State s) && s.started)
				{
					Messages.Run(mb, message);
				}
			}
		}

		static void RunCoroutines(MonoBehaviour[] all, bool endOfFrame)
		{
			foreach (MonoBehaviour mb in all)
			{
				if (mb.m_Coroutines.Count == 0 || mb.m_Destroyed)
				{
					continue;
				}
				foreach (Coroutine co in mb.m_Coroutines.ToArray())
				{
					if (co.Ready(endOfFrame))
					{
						co.Step();
					}
				}
			}
		}

		static void RunInvokes(MonoBehaviour[] all)
		{
			foreach (MonoBehaviour mb in all)
			{
				if (mb.m_Invokes.Count == 0 || mb.m_Destroyed)
				{
					continue;
				}
				foreach (Invocation inv in mb.m_Invokes.ToArray())
				{
					if (inv.due > Time.time || !mb.m_Invokes.Contains(inv))
					{
						continue;
					}
					if (inv.rate > 0f)
					{
						inv.due += inv.rate;
					}
					else
					{
						mb.m_Invokes.Remove(inv);
					}
					Messages.Call(mb, inv.method, null, out bool found);
					if (!found)
					{
						Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.method + " couldn't be called.");
					}
				}
			}
		}

		public static void RunFrames(int frames)
		{
			for (int i = 0; i < frames && !QuitRequested; i++)
			{
				Frame();
			}
		}

		public static void RunSeconds(float seconds) { RunFrames(Mathf.RoundToInt(seconds * FramesPerSecond)); }

		// Reads typed commands until "quit" or the end of the input.
		public static void RunCommands(TextReader input)
		{
			string line;
			while (!QuitRequested && (line = input.ReadLine()) != null)
			{
				Execute(line);
			}
		}

		public static void Execute(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
			{
				return;
			}
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
			try
			{
				switch (command)
				{
					case "wait": RunSeconds(float.Parse(rest, CultureInfo.InvariantCulture)); break;
					case "frames": RunFrames(int.Parse(rest, CultureInfo.InvariantCulture)); break;
					case "tap": Tap(rest); break;
					case "click": Click(rest); break;
					case "swipe": Input.Swipe(rest); RunFrames(Input.PendingFrames); break;
					case "key": Input.PressKey(rest); RunFrames(Input.PendingFrames); break;
					case "quit": QuitRequested = true; break;
					default:
						if (Commands.TryGetValue(command, out Action<string> action))
						{
							action(rest);
						}
						else
						{
							Out.WriteLine("unknown command: " + command);
						}
						break;
				}
			}
			catch (Exception e) when (!(e is OutOfMemoryException))
			{
				Out.WriteLine(command + " failed: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message);
			}
		}

		// What a button bound in the scene does: calls that public method on the live instance of that component.
		static void Tap(string rest)
		{
			string[] parts = rest.Split(new[] { ' ' }, 2);
			int dot = parts[0].LastIndexOf('.');
			string typeName = parts[0].Substring(0, dot), methodName = parts[0].Substring(dot + 1);
			MonoBehaviour target = null;
			foreach (MonoBehaviour mb in s_Behaviours)
			{
				if (!mb.m_Destroyed && Messages.IsNamed(mb.GetType(), typeName) && (target == null || (mb.isActiveAndEnabled && !target.isActiveAndEnabled)))
				{
					target = mb;
				}
			}
			if (target == null)
			{
				Out.WriteLine("tap: no live " + typeName);
				return;
			}
			string arg = parts.Length > 1 ? parts[1] : null;
			MethodInfo method = null;
			foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
			{
				if (m.Name == methodName && m.GetParameters().Length == (arg == null ? 0 : 1))
				{
					method = m;
				}
			}
			if (method == null)
			{
				Out.WriteLine("tap: " + typeName + " has no public " + methodName + (arg == null ? "()" : "(arg)"));
				return;
			}
			object[] args = arg == null ? new object[0] : new[] { Messages.Convert(arg, method.GetParameters()[0].ParameterType) };
			if (method.Invoke(target, args) is IEnumerator routine)
			{
				target.StartCoroutine(routine);
			}
		}

		static void Click(string name)
		{
			GameObject go = FindActive(name);
			if (go == null && FindClickable != null)
			{
				go = FindClickable(name);
			}
			if (go == null)
			{
				Out.WriteLine("click: no active " + name);
				return;
			}
			// As NGUI's raycast, a disabled collider (3D or 2D) takes no click.
			Collider col = go.GetComponent<Collider>();
			BoxCollider2D col2D = go.GetComponent<BoxCollider2D>();
			if ((col != null && !col.enabled) || (col2D != null && !col2D.enabled))
			{
				Out.WriteLine("click: " + name + " is disabled");
				return;
			}
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		// The active GameObject of that name, or whose path ends with that name ("Parent/Child").
		public static GameObject FindActive(string name)
		{
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				if (go.activeInHierarchy && (go.name == name || (name.Contains("/") && PathOf(go).EndsWith("/" + name))))
				{
					return go;
				}
			}
			return null;
		}

		public static string PathOf(GameObject go)
		{
			return go.transform.parent == null ? "/" + go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
		}
	}

	// Calls Unity's messages and methods by name, as the engine does, public or not, in the class or a base class.
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_Cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		static MethodInfo[] Find(Type type, string name)
		{
			var key = new KeyValuePair<Type, string>(type, name);
			if (!s_Cache.TryGetValue(key, out MethodInfo[] found))
			{
				var list = new List<MethodInfo>();
				var seen = new HashSet<string>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(Flags))
					{
						if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && seen.Add(Signature(m)))
						{
							list.Add(m);
						}
					}
				}
				found = list.ToArray();
				s_Cache[key] = found;
			}
			return found;
		}

		static string Signature(MethodInfo m)
		{
			ParameterInfo[] p = m.GetParameters();
			return p.Length == 0 ? "" : p[0].ParameterType.FullName;
		}

		internal static bool IsNamed(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				if (t.Name == name || t.FullName == name)
				{
					return true;
				}
			}
			return false;
		}

		// Calls the method with no argument or with one that takes the value; IEnumerator results are returned, not started.
		internal static object Call(MonoBehaviour target, string name, object value, out bool found)
		{
			MethodInfo best = null;
			foreach (MethodInfo m in Find(target.GetType(), name))
			{
				ParameterInfo[] p = m.GetParameters();
				bool takes = p.Length == 1 && (value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(value));
				if ((value == null) == (p.Length == 0) && (p.Length == 0 || takes))
				{
					best = m;
					break;
				}
				if (best == null && (p.Length == 0 || takes))
				{
					best = m;
				}
			}
			found = best != null;
			if (best == null)
			{
				return null;
			}
			try
			{
				return best.Invoke(target, best.GetParameters().Length == 0 ? null : new[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target);
				return null;
			}
		}

		// A Unity message: a method returning IEnumerator is started as a coroutine.
		internal static bool Send(MonoBehaviour target, string name, object value)
		{
			object result = Call(target, name, value, out bool found);
			if (result is IEnumerator routine && target.gameObject.activeInHierarchy)
			{
				target.StartCoroutine(routine);
			}
			return found;
		}

		internal static void Run(MonoBehaviour target, string name) { Send(target, name, null); }

		internal static object Convert(string text, Type type)
		{
			if (type == typeof(string) || type == typeof(object))
			{
				return text;
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text, true);
			}
			if (type == typeof(GameObject))
			{
				return EngineLoop.FindActive(text);
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = EngineLoop.FindActive(text);
				return go == null ? null : go.GetComponent(type);
			}
			return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}
}
