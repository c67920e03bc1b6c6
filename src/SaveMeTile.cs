/*
 * Fills a tile with two labels and either a named sprite, a given texture, or a profile picture
 * downloaded from a URL. The friend-chase initializer clears the texture and stores the URL, but
 * the download only starts in OnEnable, so it must run before the tile is enabled. The coroutine
 * copies the downloaded image into a texture owned by this tile, shows it, and destroys the
 * earlier copy; OnDestroy releases the last one.
 */
using UnityEngine;
using System.Collections;

public class SaveMeTile : MonoBehaviour {
	[SerializeField] private UILabel m_TopLabel;
	[SerializeField] private UILabel m_BottomLabel;
	[SerializeField] private UISprite m_Sprite;
	[SerializeField] private UITexture m_Texture;
	
	private string m_SocialURL;
	private Texture2D m_LoadedProfilePic;
	
	public void InitWithSprite( string lTopString, string lBottomString, string lSpriteName)
	{
		m_TopLabel.text = lTopString;
		m_BottomLabel.text = lBottomString;
		m_Texture.gameObject.SetActive(false);
		m_Sprite.gameObject.SetActive(true);
		UI.Instance.SetSprite(m_Sprite, lSpriteName);
	}
	
	public void InitWithTexture(string lTopString, string lBottomString, Texture2D lTexture)
	{
		m_TopLabel.text = lTopString;
		m_BottomLabel.text = lBottomString;
		m_Sprite.gameObject.SetActive(false);
		m_Texture.gameObject.SetActive(true);
		m_Texture.mainTexture = lTexture;
	}
	
	public void InitWithFriendChase( string lTopString, string lBottomString, EvneDor.MiderelTrollRace2.FriendChase.FriendChaseScore lChase)
	{
		m_TopLabel.text = lTopString;
		m_BottomLabel.text = lBottomString;
		m_Sprite.gameObject.SetActive(false);
		m_Texture.gameObject.SetActive(true);
		// Cleared so no earlier picture shows while the new one downloads.
		m_Texture.mainTexture = null;
		m_SocialURL = lChase.ImageUrl;
	}

	void OnEnable() {
		// Cancels any earlier download so it cannot finish later and replace the picture for the
		// current URL.
		StopAllCoroutines();
				
		if (string.IsNullOrEmpty(m_SocialURL) == false)
		{
			// Passing null as the name means the texture names end right after their prefix.
			StartCoroutine(LoadSocialNetworkProfilePictureAsync(m_SocialURL, m_Texture, null));
		}
	}

    private static Texture2D m_StaticTempTexture;
    public IEnumerator LoadSocialNetworkProfilePictureAsync(string url, UITexture texture, string displayName) {

        if (url == null) {
            yield break;
        }
        WWW getImageWWW = new WWW(url);

        yield return getImageWWW;

        // Add a safety net for those dodgy people out there who manage to get through the broken urls
        if (!string.IsNullOrEmpty(getImageWWW.error)) {
            MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error);
        }
        else {
			// Temporary decoded image, used only for its width and height and destroyed once
			// copied.
			m_StaticTempTexture = getImageWWW.textureNonReadable;
			m_StaticTempTexture.name = "www_image_" + displayName;

			// Frees the previous picture before replacing it, so repeated enables do not pile up
			// textures.
			if (m_LoadedProfilePic != null) DestroyImmediate(m_LoadedProfilePic);
			m_LoadedProfilePic = new Texture2D(m_StaticTempTexture.width, m_StaticTempTexture.height, TextureFormat.ARGB32, false);
			m_LoadedProfilePic.name = "ProfilePic_" + displayName;

			getImageWWW.LoadImageIntoTexture(m_LoadedProfilePic);
			
			texture.mainTexture = m_LoadedProfilePic;
			DestroyImmediate(m_StaticTempTexture);
        }
        getImageWWW.Dispose();
    }
	
	
	public void OnDestroy()
	{
		MoonBug.LogWarning("[UI]Destroying textures from save me tile.");
		
		if (m_Texture != null)
		{

		m_Texture.mainTexture = null;
		}
		DestroyImmediate(m_LoadedProfilePic);
		m_LoadedProfilePic = null;
		
		
 
		StopAllCoroutines();
	}
}
