/*
 * Sets up one mystery box category panel: InitWithCategory tints the background with the category
 * colour and fills the title label from a localised template.
 */
using UnityEngine;
using System;

public class MysteryBoxPanel : MonoBehaviour
{
	#region Member Variables
	public UISprite background;
	public UILabel categoryName;
	public UIGrid commonGrid;
	public UIGrid specialGrid;
	public UIGrid rareGrid;
	public GameObject categoryItemPrefab;
	#endregion

	
	#region MonoBehaviour Functions
	public void Start()
	{
	
	}
	#endregion

	#region Misc Functions
	public void InitWithCategory(MysteryBoxPrizeDistribution.Rarities category, float availableHeight)
	{
		background.color = category.m_CategoryColour;

		//Work around because Localise isn't working in editor
		string Localisation = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("MysteryBox_Category");
		// The category id itself is used as the localisation key, and its text is passed as the
		// single format argument.
		string CategoryLocalised = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(category.m_Id);

		categoryName.text=String.Format(Localisation, CategoryLocalised);
	}
	#endregion
}
