/*
 * Sizes, positions and animates a pooled popup window for this object. OnEnable borrows a window
 * root from FFWindowManager, sets up its backgrounds and frame from the public settings, and sizes
 * it through UpdateWindow, which also re-rolls the decal texture; OnDisable hands the root back.
 * OpenWindow and CloseWindow only set a countdown and a direction, and LateUpdate advances it each
 * frame, fading the Background widget and moving this transform between m_StartPosition and the
 * captured end position. Because the class runs in edit mode, the frame follows this transform
 * outside play mode too, while the animation runs only when playing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FFWindow : MonoBehaviour
{
	[HideInInspector]
	[SerializeField]
	private Transform				m_Transform = null;
	[HideInInspector]
	[SerializeField]
	private Transform				m_WindowRootTransform = null;

	[SerializeField]
	[HideInInspector]
	private Transform				m_WindowTransform = null;

	public	Vector3					m_StartPosition = Vector3.zero;

	/// <summary>
	/// Once true, ResetToStart stops recapturing the end position, so the position from the first
	/// capture stays the open target for the component's lifetime.
	/// </summary>
	private	bool					m_FirstRun = false;
	/// <summary>
	/// Seconds left in the current fade and move; LateUpdate counts it down and IsAnimating reports
	/// whether it is above zero.
	/// </summary>
	private	float					m_AnimateTime = 0f;
	private	Vector3					m_AnimateEndPosition = Vector3.zero;
	/// <summary>
	/// Direction currently running, or None when idle.
	/// </summary>
	private	eAnimationState			m_AnimateState = eAnimationState.None;
	/// <summary>
	/// Direction of the last finished animation; OpenWindow and CloseWindow return early when idle
	/// and already in the state they ask for.
	/// </summary>
	private	eAnimationState			m_CurrentAnimateState = eAnimationState.None;

    private UIWidget				m_Widget = null;

	public	bool					m_Fullscreen = false;
	public	int						m_Width = 0;
	public	int						m_Height = 0;

	public	bool					m_TintBackground;
	public	bool					m_BlurBackground = false;
	public	bool					m_BackgroundExit;

	public	int						m_Depth = 0;

	public	bool m_Animate;
	public	float m_Time = 0.5f;
	public	bool m_Manual = false;

	/// <summary>
	/// Panel that LateUpdate hides once a close finishes; null or empty hides nothing.
	/// </summary>
	private string m_ClosePanel = string.Empty;

	private enum eAnimationState
	{
		None = 0,
		In,
		Out,
	}

	public bool IsAnimating
	{
		get
		{
			return m_AnimateTime > 0f;
		}
	}

    public int Width
    {
        get { return m_Width; }
		// Setting either size resizes sprite and collider at once; with no borrowed root only the
		// value is stored.
		set { m_Width = value; UpdateWindow(); }
    }
    public int Height
    {
        get { return m_Height; }
		set { m_Height = value; UpdateWindow(); }
    }

    // -------------------------------------

    void OnEnable()
    {
		m_Transform = transform;

		// When the manager returns null the whole setup is skipped, and UpdateWindow and
		// LateUpdate leave the frame alone.
		m_WindowRootTransform = FFWindowManager.Instance.PopWindow(m_Transform);

		if (m_WindowRootTransform != null)
        {
			
		    m_WindowRootTransform.GetComponent<UIPanel>().depth = m_Depth;
			
			m_Widget = m_WindowRootTransform.FindChild("Background").GetComponent<UIWidget>();
			
			Transform windowBg = m_WindowRootTransform.FindChild("Background/FadeBackground");
			windowBg.gameObject.SetActive(m_TintBackground);
			windowBg.GetComponent<UIButton>().enabled = m_BackgroundExit;
			
			windowBg = m_WindowRootTransform.FindChild("Background/BlurredBackground");
			windowBg.gameObject.SetActive(m_BlurBackground);
			windowBg.GetComponent<UIButton>().enabled = m_BackgroundExit;
			
			// Frame that UpdateWindow sizes and LateUpdate keeps at this object's position.
			m_WindowTransform = m_WindowRootTransform.FindChild("Texture Frame");
			
			UpdateWindow();
			
			RepositionDecal();
			
			m_AnimateState = eAnimationState.None;
			
			if(Application.isPlaying)
			{
                if (m_Animate)
                {
                    // Snaps to the start position before opening, so the fade-in starts there
                    // rather than at the placed position.
                    ResetToStart();
					if(!m_Manual)
						OpenWindow();
                }
                else
                {
                    // Without animation the window is shown fully opaque at once.
                    m_Widget.alpha = 1f;
                }
			}

			m_WindowRootTransform.gameObject.SetActive(true);
			
			m_FirstRun = true;

        }
    }
	

	
	public void ResetToStart()
	{
		if(m_Animate)
		{
			// Only the first call records the placed layout position; a later call would otherwise
			// store m_StartPosition itself, since this method moves the transform there.
			if(!m_FirstRun)
			{
				m_AnimateEndPosition = m_Transform.localPosition;
			}
			
			m_Transform.localPosition = m_StartPosition;
			// Marks the window as closed so a following OpenWindow is not skipped.
			m_CurrentAnimateState = eAnimationState.Out;
			
			m_FirstRun = true;
		}
	}
	
	
	
	private void RepositionDecal()
	{
		Transform decal = m_WindowRootTransform.FindChild("Texture Frame/Texture Decal");
		UITexture tex = decal.GetComponent<UITexture>();

        Rect uvRect = tex.uvRect;
        // Random offset in 1/1024 steps, from 0 up to 1023/1024, so windows show different patches
        // of the decal.
        uvRect.x = UnityEngine.Random.Range(0, 1024) / 1024f;
        uvRect.y = UnityEngine.Random.Range(0, 1024) / 1024f;
		// Size in texture units: a 512-pixel window over a 256-pixel texture gives 2, spanning two
		// texture widths at 1:1 pixel scale.
		uvRect.width = (float)m_Width / (float)tex.mainTexture.width;
        uvRect.height = (float)m_Height / (float)tex.mainTexture.height;
        tex.uvRect = uvRect;
    }

    // -------------------------------------

    void OnDisable()
    {
        if (m_WindowRootTransform != null)
        {
            // Pass en-stack the Pop-Up.
            FFWindowManager.Instance.PushWindow(m_WindowRootTransform);

            // Cleared so UpdateWindow and LateUpdate stop touching a root the manager now holds.
            m_WindowRootTransform = null;
            m_WindowTransform = null;
        }
    }

	public void OpenWindow()
	{
        // Idle: start a full-length animation unless the window is already open.
        if (m_AnimateState == eAnimationState.None)
        {
            if (m_CurrentAnimateState == eAnimationState.In)
            {
                return;
            }

            m_AnimateTime = m_Time;
        }
        else
        {
            // Mirrors the remaining time so progress continues from the current spot: with m_Time
            // 0.5 and 0.2 left of a close (progress 0.6, alpha 0.4), opening gets 0.3 left,
            // progress 0.4, alpha 0.4.
            m_AnimateTime = m_Time - m_AnimateTime;
        }
		
        m_AnimateState = eAnimationState.In;

		FFWindowManager.Instance.m_WindowAudioIn.PlayClip(1f);
	}

	public void CloseWindow(string lPanel)
	{
		// Stored even when the call returns early below.
		m_ClosePanel = lPanel;

        if (m_AnimateState == eAnimationState.None)
        {
            if (m_CurrentAnimateState == eAnimationState.Out)
            {
                return;
            }

            m_AnimateTime = m_Time;
        }
        else
        {
            m_AnimateTime = m_Time - m_AnimateTime;
        }
		
        m_AnimateState = eAnimationState.Out;

		FFWindowManager.Instance.m_WindowAudioOut.PlayClip(1f);
	}
	
	private void UpdateWindow()
    {
        if (m_WindowRootTransform != null)
        {
            // The root sits at world origin; only the frame is placed, copying this object's
            // position and rotation.
            m_WindowRootTransform.position = Vector3.zero;

            m_WindowTransform.position = m_Transform.position;
            m_WindowTransform.rotation = m_Transform.rotation;

            UISprite sprite = m_WindowTransform.GetComponent<UISprite>();
            if (m_Fullscreen)
            {
                // Fullscreen overrides the stored size with the screen plus 64 pixels, e.g.
                // 1920x1080 becomes 1984x1144, and writes it back to m_Width and m_Height so the
                // decal UVs use it.
                sprite.width = m_Width = UnityEngine.Screen.width + 64;
                sprite.height = m_Height = UnityEngine.Screen.height + 64;
            }
            else
            {
                sprite.width = m_Width;
                sprite.height = m_Height;
            }

            BoxCollider2D collider = m_WindowTransform.GetComponent<BoxCollider2D>();
            Vector2 size = Vector2.zero;
            size.x = sprite.width;
            size.y = sprite.height;

            // The collider is kept the same size as the sprite so it covers the whole frame.
            collider.size = size;

			RepositionDecal();
        }
    }

    void LateUpdate()
    {
        if (Application.isPlaying)
        {
            switch (m_AnimateState)
            {
			case eAnimationState.In:
				
				// Unscaled time keeps the animation running while Time.timeScale is zero.
				m_AnimateTime -= Time.unscaledDeltaTime;
				
				// Progress from 0 to 1: with m_Time 0.5 and 0.125 left it is 0.75. Both Lerp calls
				// clamp it, so overshooting past zero stays at the end value.
				float sinEase = 1f - (m_AnimateTime * (1f / m_Time));

				if(m_Widget != null)
					m_Widget.alpha = Mathf.Lerp(0f, 1f, sinEase);
				
				// Movement eases through the manager's curve while the fade stays linear.
				m_Transform.localPosition = Vector3.Lerp(m_StartPosition, m_AnimateEndPosition, FFWindowManager.Instance.m_WindowMovemnt_In.Evaluate(sinEase));

				if(m_AnimateTime <= 0f)
				{
					// Snaps exactly to the end and records the finished direction.
					m_Transform.localPosition = m_AnimateEndPosition;
					m_CurrentAnimateState = m_AnimateState;
					m_AnimateState = eAnimationState.None;
					
					if(m_Widget != null)
						m_Widget.alpha = 1f;
				}

                	break;
            case eAnimationState.Out:
				
				m_AnimateTime -= Time.unscaledDeltaTime;
				
				float sinEase2 = 1f -(m_AnimateTime * (1f / m_Time));
				
				if(m_Widget != null)
					m_Widget.alpha = Mathf.Lerp(1f, 0f, sinEase2);
				
				// Closing reuses the opening curve with the endpoints swapped.
				m_Transform.localPosition = Vector3.Lerp(m_AnimateEndPosition, m_StartPosition, FFWindowManager.Instance.m_WindowMovemnt_In.Evaluate(sinEase2));

				if(m_AnimateTime <= 0f)
				{
					m_Transform.localPosition = m_StartPosition;
					m_CurrentAnimateState = m_AnimateState;
					m_AnimateState = eAnimationState.None;
					
					if(!string.IsNullOrEmpty(m_ClosePanel))
					{
						// Hides the panel passed to CloseWindow once the window has moved out.
						UI.Instance.DisplayPanel(m_ClosePanel, false);
					}
					
					if(m_Widget != null)
						m_Widget.alpha = 0f;
				}
				
                	break;
            }
        }

        if (m_WindowRootTransform != null)
        {
            // Also runs in edit mode, so the frame tracks this object while it is moved in the
            // editor.
            m_WindowTransform.position = m_Transform.position;
        }
    }
}
