/*
 * Holds the labels, textures and sprites of an item-discount daily event layout, and its reset
 * clears each texture and sprite in the arrays.
 */
using UnityEngine;

namespace DailyEventLayouts
{
	public class ItemDiscountsLayout : MonoBehaviour
	{
		public UILabel discountLine0;
		public UILabel discountLine1;
		public UITexture[] layoutTextures;
		public UISprite[] layoutSprites;
		public UILabel bodyText;

		public void ResetValues()
		{
			if (layoutTextures != null)
			{
				// Every array element must be assigned, because each one is dereferenced without a
				// null check.
				for (int i = 0; i < layoutTextures.Length; i++)
				{
					layoutTextures[i].mainTexture = null;
				}
			}
			if (layoutSprites != null)
			{
				for (int j = 0; j < layoutSprites.Length; j++)
				{
					layoutSprites[j].spriteName = string.Empty;
				}
				gameObject.SetActive(false);
			}
		}
	}
}
