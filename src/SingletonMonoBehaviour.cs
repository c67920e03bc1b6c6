using UnityEngine;

// One live instance of a component, reachable through Instance once it has woken (null until then).
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T s_Instance;

	protected Transform m_Transform;

	public static T Instance
	{
		get { return s_Instance; }
	}

	public virtual void Awake()
	{
		s_Instance = this as T;
		m_Transform = transform;
	}
}
