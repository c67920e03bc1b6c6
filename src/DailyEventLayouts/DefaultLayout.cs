/*
 * Holds the label, texture and sprite of a default daily event layout, and clears whichever of
 * them are assigned before hiding the layout object.
 */
using UnityEngine;

namespace DailyEventLayouts
{
	public class DefaultLayout : MonoBehaviour
	{
		public UILabel bodyText;
		[Tooltip("BodyTexture or BodySprite may be used.")]
		public UITexture bodyTexture;
		[Tooltip("BodyTexture or BodySprite may be used.")]
		public UISprite bodySprite;

		public void ResetValues()
		{
			if (bodyText != null)
			{
				bodyText.text = null;
			}
			if (bodyTexture != null)
			{
				bodyTexture.mainTexture = null;
			}
			if (bodySprite != null)
			{
				bodySprite.spriteName = null;
			}
			// The object is hidden even when no field is assigned.
			gameObject.SetActive(false);
		}
	}
}
