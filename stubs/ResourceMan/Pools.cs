// Stand-in for the maker's pools (ResourceMan.Pool): pools of instances of a loaded asset or of a component type, grouped by
// theme or by type, that hand out inactive instances through tokens and take them back; they grow when empty.
using System;
using System.Collections;
using System.Collections.Generic;
using ResourceMan;
using ResourceMan.Pool;
using UnityEngine;
using Object = UnityEngine.Object;

public interface IAssetFactory
{
	GameObject CreateInstance();
}

public interface IAssetPool
{
	bool TryTake(string pAssetPath, out AssetToken pAssetToken);
	void Take(string pAssetPath, out AssetToken pAssetToken);
	void Return(AssetToken pToken);
}

public interface IThemedAssetPool : IAssetPool
{
	Context currentContext { get; }
}

// Sent to the components of an instance as its pool hands it out and takes it back.
public interface IAssetTokenMessages
{
	void OnTakenFromPool();
	void OnReturnToPool();
}

// Sent to pooled instances shown once while loading, so that they are ready when first used.
public interface ILoadPresentMessages
{
	void OnWillPresentForLoad();
	void OnDidPresentForLoad();
}

public class AssetToken
{
	internal AssetPool m_Pool;
	IAssetPool m_Owner;

	public GameObject assetGameObject { get; private set; }
	public Transform assetTransform { get { return assetGameObject.transform; } }

	internal AssetToken(GameObject pInstance) { assetGameObject = pInstance; }

	internal static GameObject Instantiate(Object pReference)
	{
		GameObject source = pReference is Component c ? c.gameObject : (GameObject)pReference;
		return Object.Instantiate(source);
	}

	public static AssetToken InstantiateFromReference(IAssetPool pPool, Object pReference)
	{
		return new AssetToken(Instantiate(pReference)) { m_Owner = pPool };
	}

	public T GetAsset<T>() { return assetGameObject.GetComponent<T>(); }

	// The component of the instance, looked up once.
	public T GetCachedComponent<T>() where T : Component
	{
		if (!m_Cached.TryGetValue(typeof(T), out Component component))
		{
			m_Cached[typeof(T)] = component = assetGameObject.GetComponent<T>();
		}
		return (T)component;
	}

	readonly Dictionary<Type, Component> m_Cached = new Dictionary<Type, Component>();

	public void Return()
	{
		if (m_Pool != null)
		{
			m_Pool.Put(this);
		}
		else
		{
			m_Owner.Return(this);
		}
	}

	public void Destroy() { Object.Destroy(assetGameObject); }
}

// Instances of one of the loaded variations of an asset, taken in turn.
public class TrackAssetFactory : IAssetFactory
{
	readonly Object[] m_Variations;
	int m_Next;

	public TrackAssetFactory(Object[] pVariations) { m_Variations = pVariations; }

	public GameObject CreateInstance() { return AssetToken.Instantiate(m_Variations[m_Next++ % m_Variations.Length]); }
}

public class AssetPool
{
	readonly IAssetFactory m_Factory;
	readonly List<AssetToken> m_Free = new List<AssetToken>();
	int m_InUse;

	public AssetPool(IAssetFactory pFactory, Transform pParent)
	{
		m_Factory = pFactory;
		parentTransform = pParent;
	}

	// A pool of instances of one prefab, made towards that count.
	public AssetPool(Object pPrefab, int pTargetCount, Transform pParent) : this(new TrackAssetFactory(new[] { pPrefab }), pParent)
	{
		targetInstanceCount = pTargetCount;
	}

	// Makes one more instance towards the target count; false once it is reached.
	public bool UpdateInstanceCountNextStep() { return StepTowardsTarget(true); }

	public Transform parentTransform { get; private set; }
	public int targetInstanceCount { get; set; }
	public int freeInstances { get { return m_Free.Count; } }
	public int instanceCount { get { return m_Free.Count + m_InUse; } }
	public int highWatermark { get; private set; }

	// An inactive instance, for the taker to place and show.
	public AssetToken Take()
	{
		AssetToken token;
		if (m_Free.Count > 0)
		{
			token = m_Free[m_Free.Count - 1];
			m_Free.RemoveAt(m_Free.Count - 1);
		}
		else
		{
			token = Create();
		}
		m_InUse++;
		highWatermark = Mathf.Max(highWatermark, m_InUse);
		foreach (IAssetTokenMessages receiver in token.assetGameObject.GetComponentsInChildren<IAssetTokenMessages>(true))
		{
			receiver.OnTakenFromPool();
		}
		return token;
	}

	internal void Put(AssetToken pToken)
	{
		m_InUse--;
		foreach (IAssetTokenMessages receiver in pToken.assetGameObject.GetComponentsInChildren<IAssetTokenMessages>(true))
		{
			receiver.OnReturnToPool();
		}
		Store(pToken);
	}

	void Store(AssetToken pToken)
	{
		pToken.assetGameObject.SetActive(false);
		pToken.assetTransform.SetParent(parentTransform, false);
		m_Free.Add(pToken);
	}

	AssetToken Create()
	{
		return new AssetToken(m_Factory.CreateInstance()) { m_Pool = this };
	}

	public void ResetHighWatermarkUsage() { highWatermark = m_InUse; }

	// Makes or destroys one free instance towards the target count; false when there is nothing to do.
	internal bool StepTowardsTarget(bool pAdd)
	{
		if (pAdd && instanceCount < targetInstanceCount)
		{
			Store(Create());
			return true;
		}
		if (!pAdd && instanceCount > targetInstanceCount && m_Free.Count > 0)
		{
			Object.Destroy(m_Free[m_Free.Count - 1].assetGameObject);
			m_Free.RemoveAt(m_Free.Count - 1);
			return true;
		}
		return false;
	}

	internal static IEnumerator UpdateCounts(ICollection<AssetPool> pPools, bool pAdd, Action<float> pOnProgress)
	{
		int done = 0;
		foreach (AssetPool pool in pPools)
		{
			while (pool.StepTowardsTarget(pAdd))
			{
				yield return null;
			}
			if (pOnProgress != null)
			{
				pOnProgress(++done / (float)pPools.Count);
			}
		}
	}

	internal static Transform CreateParent(Transform pGroup, string pName)
	{
		var go = new GameObject(pName);
		go.transform.SetParent(pGroup, false);
		return go.transform;
	}
}

// The asset pools of one theme folder, by asset path (variations of a path share its pool).
public class TrackAssetPoolGroup
{
	public enum UpdateType
	{
		Destroy,
		Add
	}

	readonly Dictionary<string, AssetPool> m_Unique = new Dictionary<string, AssetPool>();
	readonly Dictionary<string, AssetPool> m_ByPath = new Dictionary<string, AssetPool>();
	readonly Transform m_Parent;

	public TrackAssetPoolGroup(string pTheme, Transform pParent)
	{
		theme = pTheme;
		m_Parent = pParent;
	}

	public string theme { get; private set; }

	internal ICollection<AssetPool> pools { get { return m_Unique.Values; } }

	public bool TryGetAssetPool(string pAssetPath, out AssetPool pPool) { return m_ByPath.TryGetValue(pAssetPath, out pPool); }

	public AssetPool AddAssetPool(IAssetFactory pFactory, string pAssetPath)
	{
		var pool = new AssetPool(pFactory, AssetPool.CreateParent(m_Parent, ResMan.PrettyAssetName(pAssetPath)));
		m_Unique[pAssetPath] = pool;
		m_ByPath[pAssetPath] = pool;
		return pool;
	}

	public void AddAssetPoolMap(string pAssetPath, string pVariationPath) { m_ByPath[pVariationPath] = m_ByPath[pAssetPath]; }

	public int GetUniquePoolsCount() { return m_Unique.Count; }

	public IEnumerator<KeyValuePair<string, AssetPool>> GetUniquePoolsEnumerator() { return m_Unique.GetEnumerator(); }

	public void ResetHighWatermarkUsage()
	{
		foreach (AssetPool pool in m_Unique.Values)
		{
			pool.ResetHighWatermarkUsage();
		}
	}
}

// The asset pools of every theme in use; assets are taken through the pushed theme context, last theme first.
public class ThemePoolGroup : MonoBehaviour, IThemedAssetPool
{
	readonly Dictionary<string, TrackAssetPoolGroup> m_Groups = new Dictionary<string, TrackAssetPoolGroup>();
	readonly List<Context> m_Contexts = new List<Context>();

	public Context currentContext { get { return m_Contexts.Count == 0 ? null : m_Contexts[m_Contexts.Count - 1]; } }
	public int themedPoolCount { get { return m_Groups.Count; } }

	public void PushThemeContext(Context pContext) { m_Contexts.Add(pContext); }
	public void PopThemeContext() { m_Contexts.RemoveAt(m_Contexts.Count - 1); }

	public bool TryGetAssetPoolGroup(string pTheme, out TrackAssetPoolGroup pGroup) { return m_Groups.TryGetValue(pTheme, out pGroup); }

	public TrackAssetPoolGroup CreatePoolGroup(string pTheme)
	{
		var group = new TrackAssetPoolGroup(pTheme, AssetPool.CreateParent(transform, pTheme));
		m_Groups.Add(pTheme, group);
		return group;
	}

	public IEnumerator GetThemedPoolEnumerator() { return m_Groups.Values.GetEnumerator(); }
	public IEnumerable<TrackAssetPoolGroup> GetThemedPoolGroups() { return m_Groups.Values; }

	public void ResetAllTargetInstances()
	{
		foreach (TrackAssetPoolGroup group in m_Groups.Values)
		{
			foreach (AssetPool pool in group.pools)
			{
				pool.targetInstanceCount = 0;
			}
		}
	}

	public IEnumerator UpdatePoolInstanceCounts(TrackAssetPoolGroup.UpdateType pUpdateType, YieldTimer pTimer, Action<float> pOnProgress = null)
	{
		var all = new List<AssetPool>();
		foreach (TrackAssetPoolGroup group in m_Groups.Values)
		{
			all.AddRange(group.pools);
		}
		return AssetPool.UpdateCounts(all, pUpdateType == TrackAssetPoolGroup.UpdateType.Add, pOnProgress);
	}

	public bool TryTake(string pAssetPath, out AssetToken pAssetToken)
	{
		pAssetToken = null;
		Context context = currentContext;
		for (int i = context == null ? -1 : context.count - 1; i >= 0; i--)
		{
			if (m_Groups.TryGetValue(context[i], out TrackAssetPoolGroup group) && group.TryGetAssetPool(pAssetPath, out AssetPool pool))
			{
				pAssetToken = pool.Take();
				return true;
			}
		}
		return false;
	}

	// Takes from the pools of that theme context rather than the current one.
	public bool TryTakeWithContext(string pAssetPath, Context pContext, out AssetToken pAssetToken)
	{
		PushThemeContext(pContext);
		bool taken = TryTake(pAssetPath, out pAssetToken);
		PopThemeContext();
		return taken;
	}

	public void Take(string pAssetPath, out AssetToken pAssetToken)
	{
		if (!TryTake(pAssetPath, out pAssetToken))
		{
			Debug.LogError("[ThemePoolGroup] No pool for " + pAssetPath + " in theme context " + currentContext);
		}
	}

	public void Return(AssetToken pToken) { pToken.Return(); }
}

// Pools of views, one a component type, each cloned from a reference component.
public class ObjectPoolGroup : MonoBehaviour
{
	readonly Dictionary<Type, AssetPool> m_Pools = new Dictionary<Type, AssetPool>();

	public bool TryGetAssetPool(Type pType, out AssetPool pPool) { return m_Pools.TryGetValue(pType, out pPool); }

	public AssetPool AddAssetPool(Type pType, Component pReference)
	{
		var pool = new AssetPool(new ComponentFactory(pReference), AssetPool.CreateParent(transform, pType.Name));
		m_Pools.Add(pType, pool);
		return pool;
	}

	public void ResetAllTargetInstances()
	{
		foreach (AssetPool pool in m_Pools.Values)
		{
			pool.targetInstanceCount = 0;
		}
	}

	public IEnumerator UpdateInstanceCounts(YieldTimer pTimer, Action<float> pOnProgress = null)
	{
		IEnumerator destroy = AssetPool.UpdateCounts(m_Pools.Values, false, null);
		while (destroy.MoveNext())
		{
			yield return null;
		}
		IEnumerator add = AssetPool.UpdateCounts(m_Pools.Values, true, pOnProgress);
		while (add.MoveNext())
		{
			yield return null;
		}
	}
}

namespace ResourceMan.Pool
{
	// Clones of a reference component's object.
	public class ComponentFactory : IAssetFactory
	{
		readonly Component m_Reference;

		public ComponentFactory(Component pReference) { m_Reference = pReference; }

		public GameObject CreateInstance() { return AssetToken.Instantiate(m_Reference); }
	}
}
