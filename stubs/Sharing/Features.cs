// Stand-in for the device's sharing plugin (Features): the share sheet. There is none here: what was to be shared is
// logged.
using UnityEngine;

public class Features
{
	private static readonly Features s_Instance = new Features();

	public static Features Instance
	{
		get { return s_Instance; }
	}

	public void SocialSharing(string text, string imagePath)
	{
		Debug.Log("[Features] Share \"" + text + "\" with " + imagePath);
	}
}
