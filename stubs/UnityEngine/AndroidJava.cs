// Stand-in for UnityEngine.AndroidJavaObject and AndroidJavaClass: this machine has no Android, so a Java class is
// the C# class of that full name among the stand-ins (e.g. a plug-in's), and a class it lacks answers empty values.
using System;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public T Call<T>(string methodName, params object[] args) { return Empty<T>(); }

		public void Dispose() { }

		protected static T Empty<T>() { return typeof(T) == typeof(string) ? (T)(object)"" : default(T); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		private readonly Type m_Class;

		public AndroidJavaClass(string className)
		{
			m_Class = Type.GetType(className.Replace('$', '+'));
		}

		public T GetStatic<T>(string fieldName)
		{
			FieldInfo field = m_Class == null ? null : m_Class.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
			return field == null ? Empty<T>() : (T)field.GetValue(null);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			if (m_Class != null)
			{
				m_Class.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
			}
		}
	}
}
