/*
 * Wraps one daily event bulletin and the store changes it makes. Initialise keeps the server's
 * bulletin, builds a working bulletin from it, trims that working bulletin with ProcessBulletin to
 * what this client can show, and sets type from the bulletin's class. The time properties read the
 * working bulletin's timestamps. BeginEvent and EndEvent apply and remove store discounts for
 * trial and discount events, using the ids from GetDiscountedItems. The query methods test whether
 * an item id belongs to the event. Every instance member reads bulletin or type, so Initialise
 * must succeed before any of them is used.
 */
using System;
using System.Collections.Generic;
using DailyEventBulletins = EvneDor.MiderelTrollRace2.DailyEventBulletins;
using UnityEngine;
using System.Linq;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;

public class DailyEvent
{
	public DailyEventBulletins.DailyEventBulletin bulletin {
		get;
		private set;
	}

	public DailyEventBulletins.DailyEventBulletin serverBulletin {
		get;
		private set;
	}

	public System.DayOfWeek	  dayOfWeek {
		get {
			// EventDay is cast straight to DayOfWeek, so 0 is Sunday and 6 is Saturday.
			return (System.DayOfWeek)bulletin.EventDay;
		}
	}

	public eDailyEventType type {
		get;
		private set;
	}

	public DateTime startTime {
		get {
			return SelnoRelTime.EpochToDateTime(bulletin.StartTimestamp);
		}
	}
	
	public DateTime expiryTime {
		get {
			return SelnoRelTime.EpochToDateTime(bulletin.EndTimestamp);
		}
	}

	public float secondsLeft {
		get {
			// Goes negative once the end timestamp has passed.
			return (float)(expiryTime - DateTime.UtcNow).TotalSeconds;
		}
	}

	/// <summary>
	/// Returns false if ProcessBulletin rejects the bulletin or its class has no event type, and
	/// type is then left unset.
	/// </summary>
	public bool Initialise (DailyEventBulletins.DailyEventBulletin pServerBulletin, bool pFromSave)
	{
		serverBulletin = pServerBulletin;
		// bulletin is rebuilt from the server bulletin's serialised JSON; ProcessBulletin then
		// edits this rebuilt object in place, and serverBulletin keeps the reference that was
		// passed in.
		bulletin = (DailyEventBulletins.DailyEventBulletin)EvneDor.EvneDorTools.ConvertObject(MiniJSON.Json.Deserialize(pServerBulletin.Serialise()));
		
		if (!ProcessBulletin(bulletin, pFromSave)) {
			return false;	
		} 

		eDailyEventType buttletinEnum;
		// The type is taken from serverBulletin's class, which the rebuilt bulletin should share.
		if(!TryEnumFromObject(serverBulletin, out buttletinEnum)){
			MoonBug.LogError("[DailyEvent] Unrecognized bulletin : " + serverBulletin.GetType());
			return false;
		}

		type = buttletinEnum;

		return true;
	}

	/// <summary>
	/// Decides whether a bulletin can run on this client and edits it in place: a character bonus
	/// may get a random character, temporary item and trial id lists are trimmed, and a discount
	/// keeps one item set with unusable discounts zeroed. The kinds are tested in order and the
	/// first match decides.
	/// </summary>
	public static bool ProcessBulletin (DailyEventBulletins.DailyEventBulletin pBulletin, bool pFromSave)
	{
		if(!SingletonMonoBehaviour<CharacterManager>.Instance.IsBonusCharacterUnlocked()) {
			Debug.LogError("[DailyEvent] Programmer error Expected miderel to be enabled for events to run.");				
			return false;
		}

		// Process any special case bulletins
		if (pBulletin is DailyEventBulletins.DailyEventFootballBonus) {
			// A football bonus is accepted only after the tutorial is complete.
			return SingletonMonoBehaviour<GameController>.Instance.tutorialComplete;
		}

		if (pBulletin is DailyEventBulletins.DailyEventMysteryBoxBonus) {
			return true;	
		}

		DailyEventBulletins.DailyEventCharacterBonus characterBonus = (pBulletin as DailyEventBulletins.DailyEventCharacterBonus);
		if (characterBonus != null) {
			// If the server's character is not enabled, one is picked uniformly from the enabled
			// indices; with 0, 2 and 5 enabled, Random.Range(0, 3) selects one of those three.
			if(!SingletonMonoBehaviour<CharacterManager>.Instance.IsCharacterEnabled( characterBonus.character ) ){
				Debug.LogWarning("[DailyEvent] Randomly selecting character as the one from the server is unknown by the client: " + characterBonus.character + "  UniqueId: " + pBulletin.Identifier); 
				List<int> enabledCharacters = new List<int>();
				for (int i = 0; i < SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames.Length; i++)
				{
					if(SingletonMonoBehaviour<CharacterManager>.Instance.IsCharacterEnabled( i ) ){
						enabledCharacters.Add(i);
					}
				}
				characterBonus.character = enabledCharacters[UnityEngine.Random.Range(0, enabledCharacters.Count)];
			}

			return true;
		}

		DailyEventBulletins.DailyEventTemporaryItem tempItemEvent = (pBulletin as DailyEventBulletins.DailyEventTemporaryItem);
		if (tempItemEvent != null) {
			// Remove any ID's that are unknown to the client
			List<int> validItems = new List<int>();
			// Drops ids that are unknown, disabled or have no known characters; [10, 11, 12] with
			// 11 unknown becomes [10, 12].
			for (int i = 0; i < tempItemEvent.itemIds.Length; i++) {
				StoreItem item = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(tempItemEvent.itemIds[i]);
				if(item == null) {
					Debug.LogWarning("[DailyEvent] Skipped item - Unknown item on client. " +  tempItemEvent.itemIds[i]);
					continue;
				}
				if(!item.ItemEnabled)
				{
					Debug.LogError("[DailyEvent] Skipped item - Expected server to only send enabled items but received:" + item.Name);
					continue;
				}
				if (!item.HasKnownCharacters()) {
					Debug.LogWarning("[DailyEvent] Skipped item - No known characters on client. " + item.ItemId + " " + item.Name);
					continue;
				}

				validItems.Add(tempItemEvent.itemIds[i]);
			}

			if(validItems.Count == 0) {
				Debug.LogError("[DailyEvent] Ignoring bulletin because it has no known items. UniqueId: " + pBulletin.Identifier);
				return false;
			}

			tempItemEvent.itemIds = validItems.ToArray();
			return true;
		}

		DailyEventBulletins.DailyEventItemTrial trialEvent = (pBulletin as DailyEventBulletins.DailyEventItemTrial);
		if (trialEvent != null) {

			// Holds ids that pass every check but are already owned, used only when no unowned
			// item is left.
			List<int> existingTrials = new List<int>();

			List<int> validItems = new List<int>();
			// Remove any ID's that are unknown to the client
			for (int i = 0; i < trialEvent.itemIdHints.Length; i++) {
				
				int itemId = trialEvent.itemIdHints[i];
				StoreItem item = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(itemId);
				if(item == null) {
					Debug.LogWarning("[DailyEvent] Skipped item - Unknown item on client. " +  itemId);
					continue;
				}
				if(!item.ItemEnabled)
				{
					Debug.LogError("[DailyEvent] Skipped item - Expected server to only send enabled items but received:" + item.Name);
					continue;
				}
				if(CharacterManager.CheckHidden(item)) {
					Debug.LogWarning("[DailyEvent] Skipped item - It is hidden "+item.Name);
					continue;
				}
				if (item.Costs.Length == 0) {
					Debug.LogWarning("[DailyEvent] Skipped item - Did not expect trial items to be free. " + item.ItemId + " " + item.Name);
					continue;
				}
				if (!item.HasKnownCharacters()) {
					Debug.LogWarning("[DailyEvent] Skipped item - No known characters on client. " + item.ItemId + " " + item.Name);
					continue;
				}
				// prefer unowned items
				if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(itemId)) {
					existingTrials.Add(itemId);
					Debug.LogWarning("[DailyEvent] Skipped item - Already purchased. " + item.ItemId + " " + item.Name);
					continue;
				}

				validItems.Add(itemId);
			}
			
			// Example: no unowned items and owned [7, 9] gives a trial of 7 or 9.
			List<int> selectedItems = validItems.Count > 0 ? validItems : existingTrials;
			if(selectedItems.Count == 0) {
				Debug.LogWarning("[DailyEvent] All item ID's were skipped in event, see earlier logs for details");
				return false;
			}

			// Select only one
			trialEvent.itemIdHints = new int[] { selectedItems[UnityEngine.Random.Range(0, selectedItems.Count)] };
			return true;
		}

		DailyEventBulletins.DailyEventItemDiscount discountEvent = (pBulletin as DailyEventBulletins.DailyEventItemDiscount);
		if (discountEvent != null) {

			DailyEventBulletins.ItemSet validItemSet = null;

			// Find the first item set that has some valid items on the client
			for (int set = 0; set < discountEvent.itemSets.Length; set++) {
				DailyEventBulletins.ItemSet itemSet = discountEvent.itemSets[set];
				List<int> validItems = new List<int>();

				// Remove any ID's that are unknown to the client
				for (int i = 0; i < itemSet.itemIds.Length; i++) {
					int id = itemSet.itemIds[i];
					StoreItem item = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(id);
					if(item == null) {
						Debug.LogWarning("[DailyEvent] Skipped item - Unknown item on client. " +  id);
						continue;
					}
					if(!item.ItemEnabled)
					{
						Debug.LogError("[DailyEvent] Skipped item - Expected server to only send enabled items but received:" + item.Name);
						continue;
					}
					if(CharacterManager.CheckHidden(item)) {
						Debug.LogWarning("[DailyEvent] Skipped item - It is hidden "+item.Name);
						continue;
					}
					if(item.Costs.Length == 0) {
						Debug.LogError("[DailyEvent] Data Error: Skipped item - Did not expect discounted items to be free. " + item.ItemId + " " + item.Name);
						continue;
					}
					if(!HasCoinGemPurchase(item)) {
						Debug.LogError("[DailyEvent]  Data Error: Skipped item - Expected items to cost either coins or gems so we can discount them. " + item.ItemId + " " + item.Name);
						continue;
					}
					if (!item.HasKnownCharacters()) {
						Debug.LogWarning("[DailyEvent] Skipped item - No known characters on client. " + item.ItemId + " " + item.Name);
						continue;
					}
					if(SingletonMonoBehaviour<User>.Instance.CheckPurchase(item.ItemId)) {
						Debug.LogWarning("[DailyEvent] Skipped item - Already purchased. " + item.ItemId + " " + item.Name);
						continue;
					}

					validItems.Add(id);
				}

				if (validItems.Count == 0) {
					continue;
				}

				itemSet.itemIds = validItems.ToArray();
				validItemSet = itemSet;
				break;
			}

			// Both this and the next check return false when no set qualifies; pFromSave only
			// changes which message is logged.
			if(!pFromSave && validItemSet == null) {
				MoonBug.LogWarning("[DailyEvent] Ignoring event as we have all items that could be discounted");
				return false;
			}

			if(validItemSet == null) {
				MoonBug.LogWarning("[DailyEvent] DailyEvent has been completed");
				return false;
			}

			// Remove all other item sets
			discountEvent.itemSets = new DailyEventBulletins.ItemSet[]{ validItemSet };

			// remove discounts based on what costs the items have to keep the discounted price sensible
			bool hasGems = false;
			bool hasCoins = false;

			// Collects which currencies the kept items cost; if every item is coin-only,
			// gemDiscount is set to 0.
			for (int i = 0; i < discountEvent.itemSets[0].itemIds.Length; i++) {
				// Each id here survived the null check above, so FindItemID returns an item.
				StoreItem item = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(discountEvent.itemSets[0].itemIds[i]);	
				for (int c = 0; c < item.Costs.Length; c++) {
					if (item.Costs[c] is CoinPackage) {
						hasCoins = true;	
					}
					if (item.Costs[c] is GemPackage) {
						hasGems = true;	
					}
				}
			}

			if (!hasGems && !hasCoins) {
				Debug.LogError("[DailyEvent] Error with discounted items: should only be selecting items that have coin or gem costs so we can actually discount them ");
				return false;
			}

			if (!hasGems) {
				discountEvent.gemDiscount = 0;		
			}
			
			if (!hasCoins) {
				discountEvent.coinDiscount = 0;		
			}
			return true;
		}

		// Any other bulletin kind is rejected.
		Debug.LogError("[DailyEvent] Unhandled event: " + pBulletin.Serialise());
		return false;
	}

	/// <summary>
	/// Gathers items from the named store fronts that have known characters, are enabled, are not
	/// hidden, are not owned and are not free, and optionally only those with a coin or gem cost.
	/// </summary>
	private static List<StoreItem> FindUnpurchasedItems(string[] pStoreFrontNames, bool pCoinGemPurchasesOnly ) {
		var filtered = new List<StoreItem>();
		
		// Find all discountable items
		for (int i = 0; i < pStoreFrontNames.Length; i++) {
			StoreFront front = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(pStoreFrontNames[i]);
			
			for (int z = 0; z < front.Items.Length; z++) {
				StoreItem item = front.Items[z];
				// Can only discount items with known characters on the client
				if (!item.HasKnownCharacters()) {
					continue;
				}

				if(!item.ItemEnabled)
				{
					Debug.LogError("[DailyEvent] Skipped item - Expected server to only send enabled items but received:" + item.Name);
					continue;
				}

				if(CharacterManager.CheckHidden(item)) {
					continue;
				}

				if(SingletonMonoBehaviour<User>.Instance.CheckPurchase(item.ItemId) || item.Costs.Length == 0) {
					continue;
				}

				if(pCoinGemPurchasesOnly && !HasCoinGemPurchase(item)) {
					continue;
				}
				filtered.Add(item);
			}
		}
		
		return filtered;
		
	}

	/// <summary>
	/// True as soon as any cost is a coin or gem package, false for an item with no costs.
	/// </summary>
	private static bool HasCoinGemPurchase(StoreItem pItem) {
		for (int c = 0; c < pItem.Costs.Length; c++) {
			if (pItem.Costs[c] is CoinPackage || pItem.Costs[c] is GemPackage) {
				return true;	
			}
		}
		return false;
	}

	public static bool TryEnumFromObject(DailyEventBulletins.DailyEventBulletin pBulletin, out eDailyEventType pType) {

		if(pBulletin is DailyEventBulletins.DailyEventCharacterBonus) {
			pType = eDailyEventType.CharacterBonus;
			return true;
		}
		if(pBulletin is DailyEventBulletins.DailyEventTemporaryItem) {
			pType = eDailyEventType.TemporaryItem;
			return true;
		}
		if(pBulletin is DailyEventBulletins.DailyEventMysteryBoxBonus) {
			pType = eDailyEventType.MysteryBoxBonus;
			return true;
		}
		if(pBulletin is DailyEventBulletins.DailyEventItemTrial) {
			pType = eDailyEventType.ItemTrial;
			return true;
		}
		if(pBulletin is DailyEventBulletins.DailyEventItemDiscount) {
			pType = eDailyEventType.ItemDiscount;
			return true;
		}
		if(pBulletin is DailyEventBulletins.DailyEventFootballBonus) {
			pType = eDailyEventType.FootballCoinBonus;
			return true;
		}
		// The out value must be assigned even on failure; callers should rely on the false return,
		// not on pType.
		pType = eDailyEventType.MysteryBoxBonus;
		return false;
	}

	/// <summary>
	/// A discount event yields its one remaining set's ids with its coin and gem discounts; a trial
	/// yields its single hint id with both values set to 1; every other type yields null, 0 and
	/// false.
	/// </summary>
	public bool GetDiscountedItems(out int[] pStoreItemIds, out float pDiscountCoins, out float pDiscountGems) {
		
		if(type == eDailyEventType.ItemDiscount){
			var itemDiscount = (DailyEventBulletins.DailyEventItemDiscount) bulletin;
			pStoreItemIds = itemDiscount.itemSets[0].itemIds;
			pDiscountCoins = (float)itemDiscount.coinDiscount;
			pDiscountGems = (float)itemDiscount.gemDiscount;
			return true;
		}
		if(type == eDailyEventType.ItemTrial) {
			var itemTrial = (DailyEventBulletins.DailyEventItemTrial) bulletin;
			pStoreItemIds = itemTrial.itemIdHints;
			pDiscountCoins = 1f;
			pDiscountGems = 1f;
			return true;
		}
		pStoreItemIds = null;
		pDiscountCoins = 0f;
		pDiscountGems = 0f;
		return false;
	}

	public bool IsItemTrial(int pItemId) {

		var trial = bulletin as DailyEventBulletins.DailyEventItemTrial;
		// Returns false for any bulletin that is not a trial.
		if(trial != null) {
			for (int i = 0; i < trial.itemIdHints.Length; i++) {
				if(pItemId == trial.itemIdHints[i]) {
					return true;
				}
			}
		}
		return false;
	}

	public bool IsTemporaryItemEnabled(int pItemId) {
		// Returns false for any bulletin that is not a temporary item event.
		var tempItem = bulletin as DailyEventBulletins.DailyEventTemporaryItem;
		if(tempItem != null) {
			for (int i = 0; i < tempItem.itemIds.Length; i++) {
				if(pItemId == tempItem.itemIds[i]) {
					return true;
				}
			}
		}
		return false;
	}

	public void BeginEvent (){
		// Only trial and discount events change store costs; other types do nothing here or in
		// EndEvent.
		switch (type) {
			case eDailyEventType.ItemTrial:
			case eDailyEventType.ItemDiscount: ApplyItemDiscounts(); break;
		}
	}
	
	/// <summary>
	/// Walks every item of every store front and changes costs only where the item id is in the
	/// event's list; nothing changes if GetDiscountedItems returns false.
	/// </summary>
	public void ApplyItemDiscounts () {
		var storeFronts = SingletonMonoBehaviour<StoreManager>.Instance.StoreFrontList;
		int[] itemIds;
		float coinMul, gemMul;
		if(GetDiscountedItems(out itemIds, out gemMul, out coinMul)) {
			for (int i = 0; i < storeFronts.Length; i++) {
				for (int z = 0; z < storeFronts[i].Items.Length; z++) {
					StoreItem storeItem = storeFronts[i].Items[z];
					// Skip non discounted items
					if(Array.IndexOf(itemIds, storeItem.ItemId) == -1) {
						continue;
					}
					storeItem.SetDiscountedCosts(gemMul, coinMul);
				}
			}
		}
	}
	
	public void EndEvent () {
		switch (type) {
			case eDailyEventType.ItemTrial:
			case eDailyEventType.ItemDiscount: RemoveItemDiscounts(); break;
		}
	}

	/// <summary>
	/// Reached only from EndEvent for trial and discount types, where GetDiscountedItems fills
	/// itemIds, so its return value is not checked.
	/// </summary>
	private void RemoveItemDiscounts () {
		var storeFronts = SingletonMonoBehaviour<StoreManager>.Instance.StoreFrontList;
		int[] itemIds;
		float coinMul, gemMul;
		GetDiscountedItems(out itemIds, out gemMul, out coinMul);
		for (int i = 0; i < storeFronts.Length; i++) {
			for (int z = 0; z < storeFronts[i].Items.Length; z++) {
				StoreItem storeItem = storeFronts[i].Items[z];
				// Skip non discounted items
				if(Array.IndexOf(itemIds, storeItem.ItemId) == -1) {
					continue;
				}
				storeItem.RemoveDiscount();
			}
		}
	}

	/// <summary>
	/// Relies on type matching the bulletin's class, which Initialise sets from the same bulletin;
	/// discount events check only the single remaining set.
	/// </summary>
	public bool IsDailyEventItem(int pItemId) {
		switch (type) {
			case eDailyEventType.ItemDiscount:
				var discountEvent = (bulletin as DailyEventBulletins.DailyEventItemDiscount);
				DailyEventBulletins.ItemSet itemSet = discountEvent.itemSets[0];
				for(int i = 0; i < itemSet.itemIds.Length; ++i) {
					if(itemSet.itemIds[i] == pItemId) {
						return true;
					}
				}
			break;
			case eDailyEventType.ItemTrial:
				var trialEvent = (bulletin as DailyEventBulletins.DailyEventItemTrial);
				for(int i = 0; i < trialEvent.itemIdHints.Length; ++i) {
					if(trialEvent.itemIdHints[i] == pItemId) {
						return true;
					}
				}
			break;
			case eDailyEventType.TemporaryItem:
				var tempItemEvent = (bulletin as DailyEventBulletins.DailyEventTemporaryItem);
				for(int i = 0; i < tempItemEvent.itemIds.Length; ++i) {
					if(tempItemEvent.itemIds[i] == pItemId) {
						return true;
					}
				}
			break;
		}

		return false;
	}
}
