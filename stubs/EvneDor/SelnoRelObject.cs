// Stand-in for the EvneDor (SelnoRel) client SDK core: objects that serialise to JSON with "$classname" and come back
// as the class it names, requests, responses, errors, the safe readers and the server-synchronised clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using MiniJSON;

namespace EvneDor
{
	public class SelnoRelObject
	{
		// The object as JSON text.
		public string Serialise()
		{
			return Json.Serialize(EvneDorTools.Plain(this));
		}

		// Every public field by name, and "$classname"; the generated classes then write theirs again.
		protected virtual void SerialiseMembers(Dictionary<string, object> json)
		{
			json["$classname"] = GetType().FullName;
			foreach (FieldInfo field in EvneDorTools.Fields(GetType()))
			{
				json[field.Name] = field.GetValue(this);
			}
		}

		// Every public field found in the JSON, converted to the field's type.
		public virtual void Deserialise(Dictionary<string, object> json)
		{
			foreach (FieldInfo field in EvneDorTools.Fields(GetType()))
			{
				if (json.TryGetValue(field.Name, out object value) && EvneDorTools.TryConvert(value, field.FieldType, out object converted))
				{
					field.SetValue(this, converted);
				}
			}
		}

		internal Dictionary<string, object> ToJson()
		{
			var json = new Dictionary<string, object>();
			SerialiseMembers(json);
			foreach (string key in new List<string>(json.Keys))
			{
				json[key] = EvneDorTools.Plain(json[key]);
			}
			return json;
		}
	}

	public class SelnoRelRequest : SelnoRelObject
	{
		[NonSerialized] public Action<SelnoRelRequest> selnorelRequestCompleteCallback;
		[NonSerialized] public SelnoRelResponse selnorelResponse;
		[NonSerialized] public SelnoRelError selnorelError;
	}

	public class SelnoRelResponse : SelnoRelObject
	{
	}

	public class SelnoRelError : SelnoRelObject
	{
		public string message;
	}

	// Made by the client when no endpoint answers and the request asked for it (Options.networkErrorAsSelnoRelError).
	public class SelnorelNetworkAccessError : SelnoRelError
	{
	}

	public class SessionAuthenticationError : SelnoRelError
	{
	}

	public class DownForMaintenanceError : SelnoRelError
	{
	}

	public static class SafeDeserialisation
	{
		// The value under the key as T (numbers converted), or default(T) when it is missing, null or of another kind.
		public static T GetValueOrDefault<T>(Dictionary<string, object> json, string key)
		{
			if (json == null || !json.TryGetValue(key, out object value) || value == null)
			{
				return default(T);
			}
			if (value is T t)
			{
				return t;
			}
			return EvneDorTools.TryConvert(value, typeof(T), out object converted) && converted != null ? (T)converted : default(T);
		}

		public static T[] SafelyToArray<T>(List<T> list)
		{
			return list == null ? null : list.ToArray();
		}
	}

	public static class EvneDorTools
	{
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

		// The object of the class named by "$classname", filled from the dictionary; null for null or an unknown class.
		public static object ConvertObject(this object o)
		{
			return Rebuild(o as Dictionary<string, object>, null);
		}

		// Each element converted to T: objects by "$classname" (or T when it names none), numbers and strings by value.
		public static T[] ConvertArray<T>(this object[] array)
		{
			return array == null ? null : (T[])ToArray(array, typeof(T));
		}

		internal static SelnoRelObject Rebuild(Dictionary<string, object> json, Type expected)
		{
			if (json == null)
			{
				return null;
			}
			string name = SafeDeserialisation.GetValueOrDefault<string>(json, "$classname");
			Type type = name != null ? FindType(name) : expected;
			if (type == null || type.IsAbstract || !typeof(SelnoRelObject).IsAssignableFrom(type))
			{
				return null;
			}
			var obj = (SelnoRelObject)(type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type));
			obj.Deserialise(json);
			return obj;
		}

		internal static Type FindType(string name)
		{
			if (!s_Types.TryGetValue(name, out Type type))
			{
				type = typeof(SelnoRelObject).Assembly.GetType(name);
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					type = type ?? assembly.GetType(name);
				}
				s_Types[name] = type;
			}
			return type;
		}

		// The public fields that travel: not [NonSerialized], not delegates or engine objects.
		internal static List<FieldInfo> Fields(Type type)
		{
			if (!s_Fields.TryGetValue(type, out List<FieldInfo> list))
			{
				list = new List<FieldInfo>();
				foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					if (!f.IsNotSerialized && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
					{
						list.Add(f);
					}
				}
				s_Fields[type] = list;
			}
			return list;
		}

		// The JSON object model of a value: objects become dictionaries, arrays and lists become List<object>.
		internal static object Plain(object value)
		{
			switch (value)
			{
				case null:
				case string _:
					return value;
				case SelnoRelObject o:
					return o.ToJson();
				case IDictionary dict:
					var json = new Dictionary<string, object>();
					foreach (DictionaryEntry entry in dict)
					{
						json[entry.Key.ToString()] = Plain(entry.Value);
					}
					return json;
				case IEnumerable items:
					var list = new List<object>();
					foreach (object item in items)
					{
						list.Add(Plain(item));
					}
					return list;
				default:
					return value;
			}
		}

		internal static bool TryConvert(object value, Type type, out object result)
		{
			result = null;
			if (value == null)
			{
				return !type.IsValueType;
			}
			if (value is Dictionary<string, object> dict && typeof(SelnoRelObject).IsAssignableFrom(type))
			{
				result = Rebuild(dict, type);
				result = type.IsInstanceOfType(result) ? result : null;
				return true;
			}
			if (value is List<object> list && type.IsArray)
			{
				result = ToArray(list.ToArray(), type.GetElementType());
				return true;
			}
			if (type.IsInstanceOfType(value))
			{
				result = value;
				return true;
			}
			try
			{
				if (type.IsEnum)
				{
					result = value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
				}
				else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				{
					result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				}
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
			{
				result = null;
			}
			return result != null;
		}

		static Array ToArray(object[] items, Type element)
		{
			Array array = Array.CreateInstance(element, items.Length);
			for (int i = 0; i < items.Length; i++)
			{
				if (TryConvert(items[i], element, out object converted) && converted != null)
				{
					array.SetValue(converted, i);
				}
			}
			return array;
		}
	}
}

// The server's clock as the client knows it: epoch milliseconds, synchronised by GetServerList's answer.
public static class SelnoRelTime
{
	static readonly DateTime s_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	static long s_OffsetMilliseconds;

	public static DateTime UtcNow
	{
		get { return DateTime.UtcNow.AddMilliseconds(s_OffsetMilliseconds); }
	}

	// utc: a local time is turned to universal time first; false takes the value as it is.
	public static long DateTimeToEpoch(DateTime dateTime, bool utc = true)
	{
		return (long)((utc ? dateTime.ToUniversalTime() : dateTime) - s_Epoch).TotalMilliseconds;
	}

	public static DateTime EpochToDateTime(long epoch, bool utc = true)
	{
		DateTime time = s_Epoch.AddMilliseconds(epoch);
		return utc ? time : DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
	}

	public static void SynchroniseWithServerTime(long serverEpoch)
	{
		s_OffsetMilliseconds = serverEpoch - DateTimeToEpoch(DateTime.UtcNow);
	}
}
