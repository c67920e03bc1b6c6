/*
 * Shows the current daily event on a Unity UI page. When enabled, it asks the DailyEventManager
 * singleton for the current event. With no event it shows a no-event group titled with today's
 * weekday; otherwise SetData fills the labels and one of four image layouts from the event's
 * bulletin, and stores a per-type "show me" action that OnShowMore runs after marking the bulletin
 * seen. Textures loaded from Resources are tracked and unloaded on disable only if the main menu
 * screen was active at enable time. Update refreshes the countdown label every frame while an
 * event is set.
 */
using System;
using System.Collections.Generic;
using DailyEventLayouts;
using EvneDor.MiderelTrollRace2.DailyEventBulletins;
using EvneDor.Store.Core;
using UnityEngine;

public class DailyEventPage : MonoBehaviour
{
	[HideInInspector]
	public string[] kDayOfWeekLocaliseId = new string[] { "DayOfWeek_Sunday", "DayOfWeek_Monday", "DayOfWeek_Tuesday", "DayOfWeek_Wednesday", "DayOfWeek_Thursday", "DayOfWeek_Friday", "DayOfWeek_Saturday" };
	[Header("~ Setup Common Assets ~")]
	public UILabel showMeLabel;
	public UILabel titleText;
	public UILabel descriptionLabel;
	public UILabel timeLabel;
	[Header("~ Image Layouts ~")]
	public DefaultLayout layoutRootSprite;
	public DefaultLayout layoutRootTexture;
	public ItemDiscountsLayout layoutRootMultiSprite;
	public ItemDiscountsLayout layoutRootMultiTexture;
	[Header("~ Extras ~")]
	public GameObject discountStar;
	public UILabel discountLabel;
	public GameObject noEventGroup;
	public GameObject eventGroup;
	public Texture footballTexture;
	/// <summary>
	/// Every texture that LoadTexture finds is appended here for UnloadTextures; footballTexture is
	/// assigned directly and is never added.
	/// </summary>
	private List<Texture2D> loadedTextures = new List<Texture2D>();
	private DailyEvent eventData;
	/// <summary>
	/// Assigned by SetData for each event type; when it stays null, OnShowMore only dismisses the
	/// bulletin.
	/// </summary>
	private Action showMeFunc;
	/// <summary>
	/// Snapshot taken in OnEnable, so OnDisable acts on the screen state at enable time rather than
	/// at disable time.
	/// </summary>
	private bool unloadTextures;
	
	// Lifecycle Methods: OnEnable:

	private void OnEnable()
	{
		unloadTextures = UISingletonScreen<MainMenuScreen>.Instance.IsScreenActive;
		if (SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent == null)
		{
			eventGroup.SetActive(false);
			noEventGroup.SetActive(true);
			// Uses the device's local weekday from DateTime.Now, while the event path uses the
			// event's own dayOfWeek.
			titleText.text = Localise(kDayOfWeekLocaliseId[(int)DateTime.Now.DayOfWeek]);
		}
		else
		{
			eventGroup.SetActive(true);
			noEventGroup.SetActive(false);
			SetData(SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent);
		}
	}

	private void OnDisable()
	{
		if (unloadTextures)
		{
			UnloadTextures();
		}
		if (eventData != null)
		{
			// Disabling the page counts as seeing the bulletin, the same as OnDismissed.
			SingletonMonoBehaviour<DailyEventManager>.Instance.MarkBulletinAsSeen(eventData.bulletin);
		}
		// Resetting all four layouts lets the next SetData start from default values.
		layoutRootSprite.ResetValues();
		layoutRootTexture.ResetValues();
		layoutRootMultiSprite.ResetValues();
		layoutRootMultiTexture.ResetValues();
	}

	// Public Methods: OnEventExpired, OnEventBegan:

	public void OnEventExpired()
	{
		// Rebuilds the page from the manager's current event. When the page is inactive this is
		// skipped, because Unity calls OnEnable anyway once the page becomes active.
		if (base.gameObject.activeInHierarchy)
		{
			OnEnable();
		}
	}

	public void OnEventBegan()
	{
		if (base.gameObject.activeInHierarchy)
		{
			OnEnable();
		}
	}

	// Private Methods: Localise, UnloadTextures, LoadTexture, SetData:

	private string Localise(string id)
	{
		return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(id);
	}

	private void UnloadTextures()
	{
		for (int i = 0; i < loadedTextures.Count; i++)
		{
			Resources.UnloadAsset(loadedTextures[i]);
		}
		// After the tracked textures are released, this also frees any other assets that nothing
		// references any more.
		Resources.UnloadUnusedAssets();
	}

	private Texture2D LoadTexture(string pPath)
	{
		Texture2D texture2D = Resources.Load<Texture2D>(pPath);
		// On failure the texture is logged and not tracked, and null is returned, so the caller's
		// mainTexture becomes null.
		if (texture2D == null)
		{
			Debug.LogError("[DailyEvent] Could not load texture at: " + pPath);
		}
		else
		{
			loadedTextures.Add(texture2D);
		}
		return texture2D;
	}

	private void SetData(DailyEvent pEventData)
	{
		// Hides every layout and the discount star first, so that only the layout the switch turns
		// on is visible.
		eventData = pEventData;
		showMeFunc = null;
		discountStar.SetActive(false);
		layoutRootSprite.gameObject.SetActive(false);
		layoutRootTexture.gameObject.SetActive(false);
		layoutRootMultiSprite.gameObject.SetActive(false);
		layoutRootMultiTexture.gameObject.SetActive(false);
		layoutRootMultiTexture.ResetValues();
		layoutRootMultiSprite.ResetValues();
		if (eventData != null)
		{
			StoreItem showMeItem = null;
			// Default button text; each case below sets it again, and only the football case
			// changes it, to "Okay".
			showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
			switch (eventData.type)
			{
			case eDailyEventType.CharacterBonus:
			{
				DailyEventCharacterBonus bulletin = pEventData.bulletin as DailyEventCharacterBonus;
				titleText.text = Localise(string.Format("DailyEvent_CharacterBonus_Title_{0}", bulletin.character));
				string characterName = Localise(string.Format("CharacterName{0}", bulletin.character));
				// The thumbnail path combines two lookups from the same character index: the
				// folder comes from CharacterNames and the file prefix from CharacterAssetNames
				// plus "Character".
				string assetName = string.Format("{0}Character", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterAssetNames[bulletin.character]);
				descriptionLabel.text = string.Format(Localise("DailyEvent_CharacterBonus_Body"), characterName);
				layoutRootTexture.bodyTexture.mainTexture = LoadTexture(string.Format("Characters/{0}/Thumbnails/{1}_No_Headgear", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames[bulletin.character], assetName));
				layoutRootTexture.gameObject.SetActive(true);
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				// The delegate captures bulletin, so pressing the button switches to the
				// advertised character even if SetData has since run again.
				showMeFunc = delegate
				{
					UISingletonScreen<MainMenuScreen>.Instance.Character_Force(bulletin.character);
					UISingletonScreen<MultiChildMenu<GoalsMenu>>.Instance.HideMenu();
				};
				break;
			}
			case eDailyEventType.FootballCoinBonus:
			{
				DailyEventFootballBonus dailyEventFootballBonus = (DailyEventFootballBonus)pEventData.bulletin;
				titleText.text = Localise("DailyEvent_FootballCoins_Title");
				descriptionLabel.text = Localise("DailyEvent_FootballCoins_Body");
				layoutRootTexture.gameObject.SetActive(true);
				layoutRootTexture.bodyTexture.mainTexture = footballTexture;
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Okay.ToString());
				showMeFunc = delegate
				{
					UISingletonScreen<MultiChildMenu<GoalsMenu>>.Instance.HideMenu();
				};
				break;
			}
			case eDailyEventType.ItemTrial:
			{
				DailyEventItemTrial dailyEventItemTrial = (DailyEventItemTrial)pEventData.bulletin;
				// Throws if no hinted item suits the current character; nothing here catches the
				// exception.
				showMeItem = PickStoreItemForCurrentCharacter(dailyEventItemTrial.itemIdHints);
				titleText.text = Localise("DailyEvent_ItemTrial_Title");
				descriptionLabel.text = string.Format(Localise("DailyEvent_ItemTrial_Body"), Localise(showMeItem.GetLocaleId()));
				layoutRootTexture.bodyTexture.mainTexture = LoadTexture(GetClothingTexturePath(showMeItem));
				layoutRootTexture.gameObject.SetActive(true);
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				showMeFunc = delegate
				{
					ShowItem(showMeItem);
				};
				break;
			}
			case eDailyEventType.ItemDiscount:
			{
				DailyEventItemDiscount dailyEventItemDiscount = (DailyEventItemDiscount)pEventData.bulletin;
				// This display expects the bulletin to have been reduced already to exactly one
				// item set; any other count is only logged.
				if (dailyEventItemDiscount.itemSets.Length == 0)
				{
					Debug.LogError("[DailyEvent] Expected bulletin to be ignored if there are no valid item sets to be discounted");
				}
				else
				{
					if (dailyEventItemDiscount.itemSets.Length > 1)
					{
						Debug.LogError("[DailyEvent] Expected bulletin to have been processed before this and only one item set been selected. Instead found " + dailyEventItemDiscount.itemSets.Length);
					}
					if (dailyEventItemDiscount.itemSets[0].itemIds.Length == 0)
					{
						Debug.LogError("[DailyEvent] Expected bulletin to have been processed before this and an item set been selected with at least one valid item");
					}
					else
					{
						ItemSet itemSet = dailyEventItemDiscount.itemSets[0];
						titleText.text = Localise("DailyEvent_ItemDiscounts_Title");
						if (itemSet.itemIds.Length == 1)
						{
							descriptionLabel.text = Localise("DailyEvent_ItemDiscounts_Body_Singular");
						}
						else
						{
							descriptionLabel.text = string.Format(Localise("DailyEvent_ItemDiscounts_Body_Plural"), itemSet.itemIds.Length);
						}
						showMeItem = null;
						int textureCount = 0;
						float discount = 0f;
						// First pass: skips unknown and already purchased items. The first
						// remaining item becomes the show-me target, the discount is the largest
						// coin or gem discount seen, and at most as many textures are filled as
						// the layout has slots.
						for (int k = 0; k < itemSet.itemIds.Length; k++)
						{
							StoreItem storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(itemSet.itemIds[k]);
							if (storeItem == null)
							{
								Debug.LogError("[DailyEvent] Expected unknown items to have been caught during event processing");
								continue;
							}
							if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(storeItem.ItemId))
							{
								continue;
							}
							if (showMeItem == null)
							{
								showMeItem = storeItem;
							}
							discount = Mathf.Max(discount, storeItem.coinDiscount, storeItem.gemDiscount);
							if (textureCount < layoutRootMultiTexture.layoutTextures.Length)
							{
								layoutRootMultiTexture.layoutTextures[textureCount++].mainTexture = LoadTexture(GetClothingTexturePath(storeItem));
							}
						}
						// Reached when every item was purchased or unknown; purchased items are
						// then shown anyway, up to the layout's capacity.
						if (textureCount == 0)
						{
							for (int l = 0; l < itemSet.itemIds.Length; l++)
							{
								StoreItem fallbackItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(itemSet.itemIds[l]);
								if (fallbackItem == null)
								{
									Debug.LogError("[DailyEvent] Expected unknown items to have been caught during event processing");
									continue;
								}
								if (showMeItem == null)
								{
									showMeItem = fallbackItem;
								}
								layoutRootMultiTexture.layoutTextures[textureCount++].mainTexture = LoadTexture(GetClothingTexturePath(fallbackItem));
								discount = Mathf.Max(discount, fallbackItem.coinDiscount, fallbackItem.gemDiscount);
								if (textureCount >= layoutRootMultiTexture.layoutTextures.Length)
								{
									break;
								}
							}
						}
						// Example: a largest discount of 0.25 becomes 0.75 here, so
						// discountPercent is 75. If no item was processed, discount stays 0 and
						// the label shows 100.
						discount = 1f - discount;
						int discountPercent = Mathf.RoundToInt(100f * discount);
						discountLabel.text = string.Format(Localise("DailyEvent_ItemDiscounts_OfferText"), discountPercent);
						discountStar.SetActive(true);
						layoutRootMultiTexture.gameObject.SetActive(true);
						showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
						showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
						// showMeItem stays null if every lookup failed, and then the button has no
						// action.
						if (showMeItem != null)
						{
							showMeFunc = delegate
							{
								ShowItem(showMeItem);
							};
						}
					}
				}
				break;
			}
			case eDailyEventType.MysteryBoxBonus:
			{
				DailyEventMysteryBoxBonus dailyEventMysteryBoxBonus = (DailyEventMysteryBoxBonus)pEventData.bulletin;
				titleText.text = Localise("DailyEvent_Jackpot_Title");
				descriptionLabel.text = Localise("DailyEvent_Jackpot_Body");
				layoutRootMultiSprite.gameObject.SetActive(true);
				// Fixed indices 0 to 3 require layoutSprites to have at least four entries.
				SingletonMonoBehaviour<UI>.Instance.SetSprite(layoutRootMultiSprite.layoutSprites[0], "Icon_coins_vault");
				SingletonMonoBehaviour<UI>.Instance.SetSprite(layoutRootMultiSprite.layoutSprites[1], "Icon_Graphic_Earn");
				SingletonMonoBehaviour<UI>.Instance.SetSprite(layoutRootMultiSprite.layoutSprites[2], "Icon_Graphic_Earn");
				SingletonMonoBehaviour<UI>.Instance.SetSprite(layoutRootMultiSprite.layoutSprites[3], "Icon_Graphic_Earn");
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				showMeFunc = delegate
				{
					UISingletonScreen<MultiChildMenu<GoalsMenu>>.Instance.HideMenu();
					ShopBaseSingleton<ShopPage>.Instance.ShowMenu();
					ShopBaseSingleton<ShopPage>.Instance.SpringToMysteryBox();
				};
				break;
			}
			case eDailyEventType.TemporaryItem:
			{
				DailyEventTemporaryItem dailyEventTemporaryItem = (DailyEventTemporaryItem)pEventData.bulletin;
				// For this type the title is the item's own localised name rather than a fixed
				// title key.
				showMeItem = PickStoreItemForCurrentCharacter(dailyEventTemporaryItem.itemIds);
				titleText.text = Localise(showMeItem.GetLocaleId());
				descriptionLabel.text = string.Format(Localise("DailyEvent_TemporaryItem_Body"), Localise(showMeItem.GetLocaleId()));
				layoutRootTexture.bodyTexture.mainTexture = LoadTexture(GetClothingTexturePath(showMeItem));
				layoutRootTexture.gameObject.SetActive(true);
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				showMeFunc = delegate
				{
					ShowItem(showMeItem);
				};
				break;
			}
			default:
				Debug.LogError("[DailyEvent] Unsupported event type:" + eventData.type);
				break;
			}
			UILabel titleLabel = titleText;
			// Appended after the switch, so every event type gets the weekday suffix, including
			// unsupported ones.
			titleLabel.text = titleLabel.text + " " + Localise(kDayOfWeekLocaliseId[(int)pEventData.dayOfWeek]);
			UpdateTime();
		}
	}

	// Helper Methods: PickStoreItemForCurrentCharacter, GetClothingTexturePath, UpdateTime:

	private StoreItem PickStoreItemForCurrentCharacter(int[] itemIds)
	{
		// Returns the first item, in array order, that CheckCharacter accepts for the current
		// character name. The FindItemID result is used without a null check.
		for (int i = 0; i < itemIds.Length; i++)
		{
			StoreItem storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(itemIds[i]);
			if (storeItem.CheckCharacter(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName))
			{
				return storeItem;
			}
		}
		throw new Exception("[DailyEvent] Expected Item Trial with no items compatible for client's available characters to be caught before here");
	}

	/// <summary>
	/// When pCharacter is -1, a random character is chosen from the item's list; Random.Range with
	/// ints excludes the maximum, so a three-character item yields index 0, 1 or 2.
	/// </summary>
	public string GetClothingTexturePath(StoreItem pItem, int pCharacter = -1)
	{
		eAvatar[] characters = pItem.GetCharacters();
		if (pCharacter == -1)
		{
			pCharacter = (int)characters[UnityEngine.Random.Range(0, characters.Length)];
		}
		return pItem.GetClothingItemTexturePath(pCharacter);
	}

	private void UpdateTime()
	{
		// One second is subtracted and the result is clamped at zero, so 90.4 seconds remaining
		// displays as 89.4, and an expired event shows zero.
		TimeSpan timeSpan = eventData.expiryTime - SelnoRelTime.UtcNow;
		timeSpan -= new TimeSpan(0, 0, 0, 1);
		if (timeSpan.TotalSeconds < 0.0)
		{
			timeSpan = new TimeSpan(0L);
		}
		timeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TimeLeft.ToString()) + " " + timeSpan.ToReadableString();
	}

	// Lifecycle Methods: Update:

	private void Update()
	{
		// Recomputed every frame so the countdown keeps moving while the page is open.
		if (eventData != null)
		{
			UpdateTime();
		}
	}

	// Public Methods: OnDismissed, OnShowMore:

	public void OnDismissed()
	{
		// Also called on OnDisable, so a bulletin may be marked seen more than once.
		SingletonMonoBehaviour<DailyEventManager>.Instance.MarkBulletinAsSeen(eventData.bulletin);
	}

	public void OnShowMore()
	{
		// The bulletin is marked seen before the action runs, so it counts as seen even if the
		// action navigates away.
		OnDismissed();
		if (showMeFunc != null)
		{
			showMeFunc();
		}
	}

	// Private Methods: ShowItem:

	private void ShowItem(StoreItem item)
	{
		eAvatar[] characters = item.GetCharacters();
		if (characters.Length > 0)
		{
			// Looks for the current character among the item's characters. If it is not there, the
			// game switches to the item's first character so the preview fits the avatar.
			int index = Array.FindIndex(characters, (eAvatar character) => (int)character == SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex);
			if (index == -1)
			{
				UISingletonScreen<MainMenuScreen>.Instance.Character_Force((int)characters[0]);
			}
		}
		else
		{
			Debug.LogError("[DailyEventPage] Did not expect a storeitem with no valida characters. ItemId:" + item.ItemId);
		}
		// Whatever the character outcome, the goals menu is closed and the Character screen opens
		// previewing the item.
		UISingletonScreen<MultiChildMenu<GoalsMenu>>.Instance.HideMenu();
		UISingletonScreen<Character>.Instance.ShowMenu();
		UISingletonScreen<Character>.Instance.Screen_PreviewItem(item);
	}
}
