/*
 * Pools inactive window transforms on a stack. Awake deactivates and pushes every child of this
 * object, PopWindow hands out the most recently pushed window moved onto the receiving parent's
 * layer, and PushWindow returns one. The background exit handler only hides the topmost screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FFWindowManager : SingletonMonoBehaviour<FFWindowManager>
{
	public	AnimationCurve					m_WindowMovemnt_In;
	public	AnimationCurve					m_WindowMovemnt_Out;
	public AudioPoolClip m_WindowAudioIn;
	public AudioPoolClip m_WindowAudioOut;
    private Stack<Transform>				m_WindowsTransformStack = null;

    public override void Awake()
    {
        base.Awake();

        m_WindowsTransformStack = new Stack<Transform>();

        for (int i = 0; i < m_Transform.childCount; i++)
        {
            PushWindow(m_Transform.GetChild(i));
        }
    }

    public Transform PopWindow(Transform lParent)
    {
        // Stack.Pop throws InvalidOperationException once no window is left, so every pop needs an
        // earlier push.
        Transform window = m_WindowsTransformStack.Pop();
        Generic.ForceLayer(window.gameObject, lParent.gameObject.layer);
        return window;
    }

    public void PushWindow(Transform lWindow)
    {
        if (lWindow != null)
        {
            m_WindowsTransformStack.Push(lWindow);

            lWindow.gameObject.SetActive(false);
        }
    }
	
	public void BackgroundExitCallback()
	{
		UIScreen.TopScreen.HideMenu();
	}
}
