// Stand-in for the maker's ResourceMan asset loader: objects the start registers under (theme, path), found through a
// theme context (a list of theme folders searched from the last to the first) or a stack of pushed contexts.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ResourceMan
{
	[Serializable]
	public class Context
	{
		public string[] themes = new string[0];

		public Context() { }
		public Context(params string[] pThemes) { themes = pThemes; }

		public int count { get { return themes.Length; } }
		public string this[int index] { get { return themes[index]; } }

		public override string ToString() { return "[" + string.Join(", ", themes) + "]"; }
		public override int GetHashCode() { return string.Join("/", themes).GetHashCode(); }

		public override bool Equals(object other)
		{
			var context = other as Context;
			if (context == null || context.themes.Length != themes.Length)
			{
				return false;
			}
			for (int i = 0; i < themes.Length; i++)
			{
				if (context.themes[i] != themes[i])
				{
					return false;
				}
			}
			return true;
		}
	}

	public interface IResManSettings
	{
		string GetResourcesRoot();
	}

	public class ResMan
	{
		static ResMan s_Instance;
		readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>();
		readonly List<Context> m_Contexts = new List<Context>();

		public static ResMan Instance { get { return s_Instance ?? (s_Instance = new ResMan()); } }

		public Context currentContext { get { return m_Contexts.Count == 0 ? null : m_Contexts[m_Contexts.Count - 1]; } }

		// What the game's asset folders hold: the start registers each asset it builds.
		public void Register(string pTheme, string pPath, Object pAsset) { m_Assets[pTheme + "/" + pPath] = pAsset; }

		public void PushThemeContext(Context pContext) { m_Contexts.Add(pContext); }
		public void PopThemeContext() { m_Contexts.RemoveAt(m_Contexts.Count - 1); }

		public bool HasFile(string pTheme, string pPath)
		{
			return pPath != null && m_Assets.TryGetValue(pTheme + "/" + pPath, out Object asset) && asset != null;
		}

		public bool HasFile(Context pContext, string pPath)
		{
			for (int i = pContext.count - 1; i >= 0; i--)
			{
				if (HasFile(pContext[i], pPath))
				{
					return true;
				}
			}
			return false;
		}

		public T LoadObjectWithTheme<T>(string pTheme, string pPath) where T : Object
		{
			return HasFile(pTheme, pPath) ? As<T>(m_Assets[pTheme + "/" + pPath]) : null;
		}

		public bool TryLoadObjectWithContext<T>(Context pContext, string pPath, out T pObject) where T : Object
		{
			pObject = null;
			for (int i = pContext.count - 1; i >= 0 && pObject == null; i--)
			{
				pObject = LoadObjectWithTheme<T>(pContext[i], pPath);
			}
			return pObject != null;
		}

		public T LoadObjectWithContext<T>(Context pContext, string pPath) where T : Object
		{
			TryLoadObjectWithContext(pContext, pPath, out T found);
			return found;
		}

		public T LoadObject<T>(string pPath) where T : Object
		{
			return currentContext == null ? null : LoadObjectWithContext<T>(currentContext, pPath);
		}

		static T As<T>(Object asset) where T : Object
		{
			if (asset is T found)
			{
				return found;
			}
			GameObject go = asset is Component c ? c.gameObject : asset as GameObject;
			if (go == null)
			{
				return null;
			}
			return typeof(T) == typeof(GameObject) ? go as T : go.GetComponent(typeof(T)) as T;
		}

		// "Prefabs/Track Prefabs/Straight.prefab" -> "Straight"
		public static string PrettyAssetName(string pPath)
		{
			if (string.IsNullOrEmpty(pPath))
			{
				return pPath;
			}
			string name = pPath.Substring(pPath.LastIndexOf('/') + 1);
			int dot = name.IndexOf('.');
			return dot > 0 ? name.Substring(0, dot) : name;
		}
	}

	// The folder and extension of the asset a string field names (read by the editor's asset pickers).
	[AttributeUsage(AttributeTargets.Field)]
	public class ResManAsset : PropertyAttribute
	{
		public string folder;
		public string extension;
		public string filter;
		public string label;

		public ResManAsset() { }
		public ResManAsset(string pFolder, string pExtension) : this(pFolder, pExtension, null, null) { }

		public ResManAsset(string pFolder, string pExtension, string pFilter, string pLabel)
		{
			folder = pFolder;
			extension = pExtension;
			filter = pFilter;
			label = pLabel;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ResManThemePopupAttribute : PropertyAttribute
	{
		public bool allowNone;
		public ResManThemePopupAttribute(bool pAllowNone) { allowNone = pAllowNone; }
	}
}
