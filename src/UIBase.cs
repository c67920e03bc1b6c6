using System;
using System.Collections.Generic;
using UnityEngine;

// What a screen asks of the UI root.
internal interface IUIRoot
{
	UIPanel GetPanel(string lName);
	UIPanel DisplayPanel(string lName, bool lShow);
}

// The root of the UI: the panels under it by name, shown and hidden with events, and the managed widgets by name.
public class UIBase<T> : SingletonMonoBehaviour<T>, IUIRoot where T : MonoBehaviour
{
	protected Dictionary<string, UIPanel> m_PanelList = new Dictionary<string, UIPanel>();

	public event Action<UIPanel> OnPanelEnabled;
	public event Action<UIPanel> OnPanelDisabled;

	public override void Awake()
	{
		base.Awake();
		foreach (UIPanel panel in GetComponentsInChildren<UIPanel>(true))
		{
			if (!m_PanelList.ContainsKey(panel.name))
			{
				m_PanelList[panel.name] = panel;
			}
		}
	}

	// The panel of that name, or null when the UI has none.
	public virtual UIPanel GetPanel(string lName)
	{
		UIPanel panel;
		if (lName == null || !m_PanelList.TryGetValue(lName, out panel) || panel == null)
		{
			panel = UIScreen.Find<UIPanel>(transform, lName);
			if (panel != null)
			{
				m_PanelList[lName] = panel;
			}
		}
		return panel;
	}

	public UIPanel DisplayPanel(string lName, bool lShow)
	{
		UIPanel panel = GetPanel(lName);
		if (panel != null && panel.gameObject.activeSelf != lShow)
		{
			panel.gameObject.SetActive(lShow);
			Action<UIPanel> handler = lShow ? OnPanelEnabled : OnPanelDisabled;
			if (handler != null)
			{
				handler(panel);
			}
		}
		return panel;
	}

	public UISprite GetSprite(string lName) { return UIScreen.Find<UISprite>(transform, lName); }
	public UIButton GetButton(string lName) { return UIScreen.Find<UIButton>(transform, lName); }
	public UITexture GetTexture(string lName) { return UIScreen.Find<UITexture>(transform, lName); }

	// The shown panel drawn on top of the others.
	public UIPanel GetTopPanel()
	{
		UIPanel top = null;
		foreach (UIPanel panel in m_PanelList.Values)
		{
			if (panel != null && panel.gameObject.activeInHierarchy && (top == null || panel.depth > top.depth))
			{
				top = panel;
			}
		}
		return top;
	}

	// Takes the item out of its grid or table at once and destroys it at the end of the frame.
	public void DestroyItemNGUI(GameObject lItem)
	{
		lItem.transform.parent = null;
		Destroy(lItem);
	}
}
