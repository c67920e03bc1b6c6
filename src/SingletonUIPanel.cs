/*
 * Generic base for a UI panel component that should exist once, reached through a static Instance
 * of type T. Instance looks the panel up lazily through the UI singleton by T's class name. Awake
 * registers the first instance itself, caches its transform and GameObject, and keeps the object
 * across scene loads. Show and Hide switch the cached GameObject, so they rely on Awake having
 * run.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class SingletonUIPanel<T> : MonoBehaviour
    where T : class
{
    #region METHODS
    #region Private Static
    private static T m_Instance;    // Entity that holds our one single representation.
    #endregion

    #region Public
	public static T Instance
	{
		get 
		{
			// The panel and its component are both found by T's class name, so the panel must be
			// registered under that name and carry a component of that type. If no panel is found,
			// the field stays null and the lookup runs again on the next access.
			if(m_Instance == null)
			{
				UIPanel newPanel = SingletonMonoBehaviour<UI>.Instance.GetPanel(typeof(T).Name);
				if(newPanel != null)
					m_Instance = newPanel.GetComponent(typeof(T).Name) as T;
			}
			return m_Instance;
		}
	}

	#endregion

	#region Protected
    /// <summary>
    /// Set in Awake. Show and Hide use m_GameObject, so a second instance that stopped early in
    /// Awake never sets these.
    /// </summary>
    protected GameObject m_GameObject;
	protected Transform m_Transform;
	
    #endregion
    #endregion
    //---------------------------------------------------------------------
    //                          S T A T I C
    //---------------------------------------------------------------------
    #region STATIC METHODS

    #region Constructors
    static SingletonUIPanel()
    {
    }
    #endregion

    #region Events
    #endregion

    #region Commands
    #endregion

    #region Queries
    #endregion
    #endregion

    //---------------------------------------------------------------------
    //                          P U B L I C
    //---------------------------------------------------------------------
    #region PUBLIC METHODS
    #region Instance Constructors
    #endregion

    #region Access Properties
    #endregion

    #region Mutator Properties
    #endregion

    #region Events
    #endregion

    #region Commands
    #endregion

    #region Queries
    #endregion

    //-------------------------------------------------------------
    #endregion PUBLIC

    //---------------------------------------------------------------------
    //                          P R O T E C T E D
    //---------------------------------------------------------------------
    #region PROTECTED METHODS
    #region Instance Constructors
    #endregion

    #region Access Properties
    #endregion

    #region Mutator Properties
    #endregion

    #region Events
    #endregion

    #region Commands
    #endregion

    #region Queries
    #endregion

    //-------------------------------------------------------------
    #endregion PROTECTED

    //---------------------------------------------------------------------
    //				    	P R I V A T E
    //---------------------------------------------------------------------
    #region PRIVATE METHODS
    #region Access Properties
    #endregion

    #region Instance Attribute Initialisation
    #endregion

    #region Mutator Properties
    #endregion

    #region Events
    #endregion

    #region Commands
    #endregion

    #region Queries
    #endregion
    #endregion PRIVATE

	#region UNITY METHODS
    #region Access Properties
    #endregion

    #region Mutator Properties
    #endregion

    #region Methods
    #region Awake
		public virtual void Awake()
		{
			// An object that equals the one Instance already found passes this check and completes
			// setup. Any other second instance logs a warning and stops before caching or being
			// kept across loads.
			if(m_Instance != null && this as T != m_Instance)
			{
				Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", GetType().Name));
				return;
			}
			
			m_Instance = this as T;
			m_Transform = transform;
			m_GameObject = gameObject;

            // Keeps the panel's object, and with it m_Instance, alive across scene loads.
            DontDestroyOnLoad(gameObject);
		}	
	#endregion
	
	#region Start
	#endregion
	
	#region Stop
	#endregion
	
	#region Update
	#endregion
	
	#region Destroy
	#endregion

    #region Show
    public void Show()
    {
        m_GameObject.SetActive(true);
    }
    #endregion

    #region Hide
    public void Hide()
    {
        m_GameObject.SetActive(false);
    }
    #endregion
    #endregion
    #endregion UNITY
}
