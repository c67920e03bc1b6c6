using System.Collections.Generic;
using UnityEngine;

// The base of every screen of the game. A screen shows the panel named m_ScreenName and sits on the screen stack
// while it is shown; when the top screen hides, the screen below it is shown again if it was only pushed.
// Panels, labels, buttons and sprites are looked up by name across the whole UI.
public class UIScreen : MonoBehaviour
{
	private static readonly List<UIScreen> s_Stack = new List<UIScreen>();

	[SerializeField] protected Transform m_CameraPosition;
	//! Shown over another screen rather than in its place
	public bool m_Popup;

	private bool m_IsScreenActive;

	protected virtual string m_ScreenName
	{
		get { return null; }
	}

	public bool IsScreenActive
	{
		get { return m_IsScreenActive; }
	}

	internal string ScreenName
	{
		get { return m_ScreenName; }
	}

	public static UIScreen TopScreen
	{
		get { return Stack.Count > 0 ? Stack[Stack.Count - 1] : null; }
	}

	private static List<UIScreen> Stack
	{
		get
		{
			s_Stack.RemoveAll(s => s == null);
			return s_Stack;
		}
	}

	public virtual void Awake() { }
	public virtual void Start() { }
	public virtual void OnEnable() { }
	public virtual void OnDisable() { }

	public virtual void ShowMenu()
	{
		Stack.Remove(this);
		Stack.Add(this);
		m_IsScreenActive = true;
		DisplayPanel(m_ScreenName, true);
		if (gameObject.activeInHierarchy)
		{
			this.InvokeFrameFF("ShowMenu_InvokeNextFrame", 1);
		}
	}

	public virtual void ShowMenu_InvokeNextFrame() { }

	public virtual void HideMenu()
	{
		this.CancelInvokeFF("ShowMenu_InvokeNextFrame");
		m_IsScreenActive = false;
		DisplayPanel(m_ScreenName, false);
		bool wasTop = TopScreen == this;
		Stack.Remove(this);
		UIScreen below = TopScreen;
		if (wasTop && below != null && !below.IsScreenActive)
		{
			below.ShowMenu();
		}
	}

	// The hardware back button closes the screen on top.
	protected virtual void BackButton()
	{
		if (TopScreen == this)
		{
			HideMenu();
		}
	}

	// GameController hands the hardware back button (Escape) to the screen on top of the stack.
	internal void PressBackButton()
	{
		BackButton();
	}

	public UI UiInstance
	{
		get { return UI.Instance; }
	}

	// Empties the stack, hiding the screens that are shown when asked to.
	public static void ClearStack(bool lHide)
	{
		List<UIScreen> screens = new List<UIScreen>(Stack);
		s_Stack.Clear();
		if (lHide)
		{
			for (int i = screens.Count - 1; i >= 0; i--)
			{
				if (screens[i].IsScreenActive)
				{
					screens[i].HideMenu();
				}
			}
		}
	}

	// Queues a screen under the top one: it is shown when the screens above it hide.
	public static void PushWithoutShowing(UIScreen lScreen)
	{
		Stack.Remove(lScreen);
		Stack.Add(lScreen);
	}

	public UIPanel GetPanel(string lName)
	{
		IUIRoot root = Root;
		return root != null ? root.GetPanel(lName) : Find<UIPanel>(transform.root, lName);
	}

	public UIPanel DisplayPanel(string lName, bool lShow)
	{
		IUIRoot root = Root;
		if (root != null)
		{
			return root.DisplayPanel(lName, lShow);
		}
		UIPanel panel = GetPanel(lName);
		if (panel != null)
		{
			panel.gameObject.SetActive(lShow);
		}
		return panel;
	}

	public UILabel GetLabel(string lName) { return Find<UILabel>(transform.root, lName); }
	public UIButton GetButton(string lName) { return Find<UIButton>(transform.root, lName); }
	public UISprite GetSprite(string lName) { return Find<UISprite>(transform.root, lName); }

	private IUIRoot Root
	{
		get { return transform.root.GetComponent(typeof(IUIRoot)) as IUIRoot; }
	}

	// The first component of that type on an object of that name under the root, shown or not.
	internal static T Find<T>(Transform lRoot, string lName) where T : Component
	{
		if (!string.IsNullOrEmpty(lName))
		{
			foreach (T found in lRoot.GetComponentsInChildren<T>(true))
			{
				if (found.name == lName)
				{
					return found;
				}
			}
		}
		return null;
	}
}
