/*
 * Renders a camera into a temporary render texture and copies the pixels into a Texture2D. The
 * three public methods set up the blur, the camera aspect and clear flags, or a UI panel, then
 * call the shared capture and undo their changes afterwards.
 */
using UnityEngine;

public class ScreenCapture : SingletonMonoBehaviour<ScreenCapture>
{ 
	public UnityStandardAssets.ImageEffects.BlurOptimized m_BlurEffect;
	
	public Texture2D CaptureScreenshot(Camera lCamera, int lSize, Texture2D lTexture, bool lBlur)
	{
		m_BlurEffect.enabled = lBlur;
		// DoCapture creates a new texture when given null, so callers must use the returned value.
		lTexture = DoCapture(lCamera, lTexture, lSize, lSize);
		m_BlurEffect.enabled = false;
		
		return lTexture;
	}
	
	public Texture2D CaptureScreenshot(Camera lCamera, int lSize, float lAspect) 
	{
		m_BlurEffect.enabled = false;
	
		float lPrevAspect = lCamera.aspect;
		CameraClearFlags lPrevClear = lCamera.clearFlags;
		
		lCamera.aspect = lAspect;
		lCamera.ResetProjectionMatrix();
		lCamera.clearFlags = CameraClearFlags.SolidColor;
		
		Texture2D lResult = DoCapture(lCamera, null, lSize, lSize);

		lCamera.aspect = lPrevAspect;
		lCamera.clearFlags = lPrevClear;
		lCamera.ResetProjectionMatrix();
		
		return lResult;
	}

	public Texture2D CaptureScreenshotUI(Camera lCamera, UIPanel lPanel, int lSize, Texture2D lTexture) 
	{
		lPanel.gameObject.SetActive(true);
		// These broadcasts run the panel's scripts so it can lay itself out before the single
		// render.
		lPanel.BroadcastMessage("Start");
		lPanel.BroadcastMessage("Update");
		lPanel.BroadcastMessage("LateUpdate");
		lTexture = DoCapture(lCamera, lTexture, lSize, lSize);
		lPanel.gameObject.SetActive(false);
		
		return lTexture;
	}
	
	Texture2D DoCapture(Camera lCamera, Texture2D lTexture, int lWidth, int lHeight)
	{
		GameObject lCamGO = lCamera.gameObject;
		bool lPrevState = lCamGO.activeSelf;
		lCamGO.SetActive(true);
		
		if(lTexture == null)
		{
			lTexture = new Texture2D(lWidth, lHeight, TextureFormat.ARGB32, false);
		}
		else
		{
			// A passed texture keeps its own size, so lSize is ignored in that case.
			lWidth = lTexture.width;
			lHeight = lTexture.height;
		}
		
		RenderTexture lRenderTex = RenderTexture.GetTemporary(lWidth, lHeight, 24);
		lRenderTex.DiscardContents();
		
		RenderTexture lOldActive = RenderTexture.active;
		
		lCamera.targetTexture = lRenderTex;
		
		RenderTexture.active = lRenderTex;
		lCamera.Render();
		// ReadPixels reads from RenderTexture.active, which is why it is set to lRenderTex first.
		lTexture.ReadPixels(new Rect(0, 0, lWidth, lHeight), 0, 0, false);
		lTexture.Apply();
		lTexture.name = "ScreenCapture";
		
		RenderTexture.active = lOldActive;
		
		lCamera.targetTexture = null;
		RenderTexture.ReleaseTemporary(lRenderTex);
		
		lCamGO.SetActive(lPrevState);
		
		return lTexture;
	}
}
