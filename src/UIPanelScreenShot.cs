/*
 * Singleton component whose TakeScreenshot takes a name and has an empty body.
 */
using UnityEngine;

public class UIPanelScreenShot : SingletonMonoBehaviour<UIPanelScreenShot>
{
	public void TakeScreenshot(object name)
	{
	}
}
