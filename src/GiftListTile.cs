/*
 * Fills one row of the gift list from a gift bulletin: the sender's localised message, a collect
 * action on the button, and the sender's profile picture, which a coroutine downloads and decodes
 * into a new texture for the avatar. A null bulletin leaves the tile as it is.
 */
using System.Collections;
using EvneDor.MiderelTrollRace2.Gifting;
using UnityEngine;

public class GiftListTile : MonoBehaviour
{
	[SerializeField] private UITexture m_Avatar;
	[SerializeField] private UILabel m_Label;
	[SerializeField] private UIButton m_Button;

	private Texture2D m_LoadedProfilePic;

	public void Init(GiftBulletin lData, EventDelegate lOnCollect)
	{
		if (lData != null)
		{
			// The third argument only names the created textures.
			StartCoroutine(LoadSocialNetworkProfilePictureAsync(lData.Sender.ImageUrl, m_Avatar, "GiftFriendImage"));
			m_Label.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.SentYouA), lData.Sender.DisplayName, SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Gift));
			m_Button.onClick.Add(lOnCollect);
		}
	}
	
	static Texture2D m_StaticTempTexture;
	public IEnumerator LoadSocialNetworkProfilePictureAsync(string url, UITexture texture, string displayName)
	{
		if (url == null)
		{
			yield break;
		}

		WWW getImageWWW = new WWW(url);
		yield return getImageWWW;

		// Download failures are only logged and leave the avatar unchanged.
		if(!string.IsNullOrEmpty(getImageWWW.error)) 
		{
			MoonBug.Log ("[UI] Error downloading image at url:" + url + "  error: "+getImageWWW.error);//An Error occured

		}else
		{
			m_StaticTempTexture = getImageWWW.textureNonReadable;
			m_StaticTempTexture.name = "www_image_" + displayName;
			
			// Decoded into a fresh RGB565 texture without mipmaps; the temporary download texture
			// only supplies the size and is destroyed afterwards.
			m_LoadedProfilePic = new Texture2D(m_StaticTempTexture.width, m_StaticTempTexture.height, TextureFormat.RGB565, false);
			m_LoadedProfilePic.name = "ProfilePic_" + displayName;
			getImageWWW.LoadImageIntoTexture(m_LoadedProfilePic);

			texture.mainTexture = m_LoadedProfilePic;

			DestroyImmediate(m_StaticTempTexture);
		}
		
		// Disposed on both the error and the success path.
		getImageWWW.Dispose();
	}
}
