/*
 * Drives a wheel menu where centering a wheel item opens the child window whose GameObject name
 * matches the item's name. When shown, it registers its handlers on the wheel grid and centers on
 * a requested name or the first child. Centering records the next window and closes the active
 * one, and finishing movement activates and opens it. Hiding deactivates every child and clears
 * all state.
 */
using UnityEngine;

/// <summary>
/// Base class for implements a wrapping grid based menu that will show child menus depending on what has been passwed into the selection wheel
/// </summary>
public class MultiChildMenu<T> : UISingletonScreen<MultiChildMenu<T>>
{
	#region Member Variables	
	[SerializeField] [Header("-= Control =-")] protected GameObject m_SelectionWheel;
	[Header("-= Content =-")]
	[SerializeField] protected FFWindow[] m_ChildScreens;
	[SerializeField] protected FFGridWrap m_WheelGrid;
	
	protected FFWindow m_NextScreen;
	protected FFWindow m_ActiveScreen;
	protected string m_NextFocus;
	#endregion
	
	#region Base Class Overides
	/// <summary>
	/// Overide of ShowMenu tht allows for selecting the child to focus on initially
	/// </summary>
	/// <param name="lInitialTarget">L initial target.</param>
	public void ShowMenuWithTarget(string lInitialTarget)
	{
		// The stored name is read in ShowMenu_InvokeNextFrame, which centers the wheel on it.
		m_NextFocus = lInitialTarget;
		
		ShowMenu();
	}
	
	public override void ShowMenu()
	{
		base.ShowMenu();
	}
	
	public override void ShowMenu_InvokeNextFrame()
	{
		base.ShowMenu_InvokeNextFrame();
		
		// Falls back to the first child window's name; an empty m_ChildScreens array throws here.
		if(string.IsNullOrEmpty(m_NextFocus))
		{
			m_NextFocus = m_ChildScreens[0].name;
		}
		
		if(m_WheelGrid == null)
		{
			// Found under the selection wheel only when not assigned in the inspector.
			m_WheelGrid = m_SelectionWheel.GetComponentInChildren<FFGridWrap>();
		}
		
		if(m_WheelGrid != null)
		{			
			m_WheelGrid.CenterOnChildCallback(_FinishedMovingCallback, _CenterOnChildCallback);
			m_WheelGrid.DragCallback(_OnDragStart, _OnDragFinish);
			
			Transform lGridTransform = m_WheelGrid.transform;
			
			// Each wheel item needs a child window of the same name; a mismatch is logged but does
			// not stop setup.
			for(int i=0; i<lGridTransform.childCount; i++)
			{
				if(GetChildPage(lGridTransform.GetChild(i).name) == null)
				{
					Debug.LogError("Unable to find child window matching the menu item name '" + lGridTransform.GetChild(i).name + "'");
				}
			}
			
			m_WheelGrid.CenterOnChild(m_NextFocus);
		}
	}
	
	public override void HideMenu()
	{
		base.HideMenu();
		
		for(int i=0; i<m_ChildScreens.Length; i++)
		{
			m_ChildScreens[i].gameObject.SetActive(false);
		}
		
		// Clearing the focus makes the next plain ShowMenu default to the first child.
		m_NextFocus = string.Empty;
		m_NextScreen = null;
		m_ActiveScreen = null;
	}
	#endregion
	
	#region Misc
	protected FFWindow GetChildPage(string lName)
	{
		// Exact, case-sensitive name match; the first match wins and null means none.
		for(int i=0; i<m_ChildScreens.Length; i++)
		{
			if(m_ChildScreens[i].name.Equals(lName))
			{
				return m_ChildScreens[i];
			}
		}
		
		return null;
	}
	#endregion
	
	#region Selection wheel callbacks
	protected virtual void _FinishedMovingCallback()
	{
		// Stops the window from being reopened when the wheel settles again on the already open
		// item.
		if(m_NextScreen == m_ActiveScreen)
		{
			return;
		}

		m_ActiveScreen = m_NextScreen;
		
		if(!m_ActiveScreen.gameObject.activeInHierarchy)
		{
			m_ActiveScreen.gameObject.SetActive(true);
		}
		
		m_ActiveScreen.OpenWindow();
	}

	protected virtual void _CenterOnChildCallback(GameObject lChild)
	{
		// Only records the target here; it is opened in _FinishedMovingCallback once movement
		// stops.
		m_NextScreen = GetChildPage(lChild.name);
		
		// Close the active screen if we've started dragging the wheel
		if(m_NextScreen != m_ActiveScreen)
		{
			_OnDragStart();
		}
		
		if(m_NextScreen == null)
		{
			Debug.LogError("CRITICAL ERROR: Unable to find child page matching the menu item name '" + lChild.name + "'");
		}
	}
	
	
	protected virtual void _OnDragStart()
	{
		if(m_ActiveScreen != null)
		{
			m_ActiveScreen.CloseWindow(m_ActiveScreen.name);
			// Clearing this means a later settle on the same item passes the guard in
			// _FinishedMovingCallback and reopens it.
			m_ActiveScreen = null;
		}
	}
	
	protected void _OnDragFinish()
	{
	
	}
	#endregion
}
