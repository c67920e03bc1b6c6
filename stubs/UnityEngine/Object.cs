// Stand-in for UnityEngine.Object: Unity's "destroyed equals null" rule, Destroy at the end of the frame,
// and Instantiate, which clones a hierarchy and points references inside it at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;
		readonly int m_InstanceId = ++s_NextId;
		string m_Name = "";
		internal bool m_Destroyed;

		public string name { get { return NameOf(); } set { SetName(value); } }
		public HideFlags hideFlags { get; set; }

		internal virtual string NameOf() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value ?? ""; }

		public int GetInstanceID() { return m_InstanceId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
		public override int GetHashCode() { return m_InstanceId; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
			{
				return;
			}
			EngineLoop.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (!IsNull(obj))
			{
				obj.DestroyNow();
			}
		}

		internal virtual void DestroyNow() { m_Destroyed = true; }

		public static void DontDestroyOnLoad(Object target) { }

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (T found in FindObjectsOfType<T>())
			{
				return found;
			}
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in GameObject.s_All)
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsAssignableFrom(typeof(GameObject)))
				{
					found.Add(go);
				}
				foreach (Component c in go.m_Components)
				{
					if (type.IsInstanceOfType(c) && !(c is Behaviour b && !b.enabled))
					{
						found.Add(c);
					}
				}
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent); }

		static Object Clone(Object original, Transform parent)
		{
			if (IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceRoot = original is GameObject g ? g : original is Component c ? c.gameObject : null;
			if (sourceRoot == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.ResetIdentity();
				copy.m_Name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = sourceRoot.CloneHierarchy(map);
			root.name = sourceRoot.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				if (pair.Key is Component from && !(from is Transform))
				{
					Serialisation.CopyFields(from, pair.Value, map);
				}
			}
			Transform t = root.transform;
			if (parent != null)
			{
				t.SetParent(parent, false);
			}
			root.AfterClone(sourceRoot.activeSelf);
			return (Object)map[original];
		}

		void ResetIdentity()
		{
			typeof(Object).GetField("m_InstanceId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, ++s_NextId);
		}
	}

	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	// What Unity's serialiser would copy or fill: public or [SerializeField] fields that are not [NonSerialized].
	public static class Serialisation
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

		internal static List<FieldInfo> SerialisedFields(Type type)
		{
			if (s_Fields.TryGetValue(type, out List<FieldInfo> list))
			{
				return list;
			}
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsLiteral || f.Attributes.HasFlag(FieldAttributes.NotSerialized) || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute)))
					{
						continue;
					}
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerialisableType(f.FieldType))
					{
						list.Add(f);
					}
				}
			}
			s_Fields[type] = list;
			return list;
		}

		internal static bool IsSerialisableType(Type t)
		{
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && IsSerialisableType(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerialisableType(t.GetGenericArguments()[0]);
			}
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition)
			{
				return false;
			}
			return t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine";
		}

		// Copies the serialised fields of a component into its clone, pointing references inside the cloned hierarchy at the clones.
		internal static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in SerialisedFields(from.GetType()))
			{
				f.SetValue(to, CopyValue(f.GetValue(from), map));
			}
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
			{
				return value;
			}
			if (value is Object o)
			{
				return map.TryGetValue(o, out object clone) ? clone : o;
			}
			if (map.TryGetValue(value, out object done))
			{
				return done;
			}
			Type type = value.GetType();
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				map[value] = copy;
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map), i);
				}
				return copy;
			}
			if (value is IList list && type.IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, map));
				}
				return copy;
			}
			if (type.IsValueType || !IsSerialisableType(type))
			{
				return value;
			}
			object copied = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			map[value] = copied;
			foreach (FieldInfo f in AllFields(type))
			{
				f.SetValue(copied, f.Attributes.HasFlag(FieldAttributes.NotSerialized) ? f.GetValue(value) : CopyValue(f.GetValue(value), map));
			}
			return copied;
		}

		static IEnumerable<FieldInfo> AllFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					yield return f;
				}
			}
		}

		// Libraries whose objects the engine may create as blank placeholders (besides UnityEngine's own).
		static readonly List<Type> s_LibraryBases = new List<Type>();

		public static void RegisterLibrary(params Type[] bases) { s_LibraryBases.AddRange(bases); }

		static bool IsLibraryType(Type t)
		{
			if (t.IsAbstract || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour))
			{
				return false;
			}
			if (t.Namespace == "UnityEngine")
			{
				return true;
			}
			foreach (Type b in s_LibraryBases)
			{
				if (b.IsAssignableFrom(t))
				{
					return true;
				}
			}
			return false;
		}

		// A missing scene object: each null serialised field of an engine or library type gets a blank placeholder
		// (not those hidden from the inspector: the code fills them, not the scene).
		internal static void FillPlaceholders(Component owner)
		{
			foreach (FieldInfo f in SerialisedFields(owner.GetType()))
			{
				Type t = f.FieldType;
				if ((f.GetValue(owner) is Object current && current != null) || f.IsDefined(typeof(HideInInspector), true))
				{
					continue;
				}
				if (t == typeof(GameObject))
				{
					f.SetValue(owner, Child(owner, f.Name));
				}
				else if (t == typeof(Transform))
				{
					f.SetValue(owner, Child(owner, f.Name).transform);
				}
				else if (typeof(Component).IsAssignableFrom(t) && IsLibraryType(t))
				{
					GameObject child = Child(owner, f.Name);
					child.m_IsPlaceholder = true;
					f.SetValue(owner, child.AddComponent(t));
				}
				else if (typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && IsLibraryType(t) && t.GetConstructor(Type.EmptyTypes) != null)
				{
					var asset = (Object)Activator.CreateInstance(t);
					asset.name = f.Name;
					f.SetValue(owner, asset);
				}
			}
		}

		static GameObject Child(Component owner, string name)
		{
			var go = new GameObject(name);
			go.m_IsPlaceholder = true;
			go.transform.SetParent(owner.transform, false);
			return go;
		}
	}
}
