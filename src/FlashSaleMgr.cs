/*
 * Keeps the single active flash sale: Start restores it from saved settings and positions the
 * popup, OnBulletin accepts a new sale, fixes its time window from the current time, saves it and
 * raises a "FlashSale" message, and HasActiveSale checks its end time against now. A debug
 * bulletin from the inspector goes through BulletinManager like a real delivery.
 */
using System.Collections.Generic;

using UnityEngine;
using MiniJSON;

using EvneDor;
using EvneDor.Bulletin.Core;
using EvneDor.MiderelTrollRace2.GameBulletins;

public class FlashSaleMgr : SingletonMonoBehaviour<FlashSaleMgr>
{
    [Multiline]
    [SerializeField]
    private string debugSalesBulletin;
    public SalesBulletin activeSale { get; private set; }

    void Start()
    {
        CheckForInvalidPrefs();

        string active;

        if (User.Instance.GetSetting("ActiveFlashSaleV2", out active))
        {
            SalesBulletin bulletin = new SalesBulletin();
            bulletin.Deserialise(Json.Deserialize(active) as Dictionary<string, object>);
            activeSale = bulletin;

            // This setup will make sure the pop up is already positioned correctly
            UISingletonScreen<FlashSalePopup>.Instance.SetupFromBulletin(bulletin);
        }
    }

    public void CheckForInvalidPrefs()
    {
        // This is a client side check that we are not overwriting a pref
        // that is already set in the database.
        int accountVersion = 0;
        User.Instance.GetSetting("AccountVersion", out accountVersion);
        // When AccountVersion reads as 0, both stored sale settings are cleared before Start tries
        // to restore one.
        if (accountVersion == 0)
        {
            User.Instance.ClearSetting("ActiveFlashSaleV2");
            User.Instance.ClearSetting("ActiveFlashSale");
        }
    }

    public void OnBulletin(SalesBulletin sale)
    {
        // A sale with the same identifier as the active one is ignored, so it is not saved or
        // announced again.
        if (activeSale != null && activeSale.Identifier == sale.Identifier)
        {
            return;
        }

        sale.StartTimestamp = SelnoRelTime.DateTimeToEpoch(SelnoRelTime.UtcNow);

        // A positive TimeWindow sets the end relative to now, e.g. a window of 3600000 gives an
        // end one hour of milliseconds ahead; otherwise the window is derived from the bulletin's
        // own end.
        if (sale.TimeWindow > 0)
        {
            sale.EndTimestamp = sale.StartTimestamp + sale.TimeWindow;
        }
        else
        {
            sale.TimeWindow = (int)(sale.EndTimestamp - sale.StartTimestamp);
        }

        // Sales already ended by their computed end time are dropped without changing the active
        // sale.
        if (sale.EndTimestamp <= SelnoRelTime.DateTimeToEpoch(SelnoRelTime.UtcNow))
        {
            return;
        }

        activeSale = sale;

        User.Instance.SetSetting("ActiveFlashSaleV2", sale.Serialise());

        // Removes the older flash sale keys now that the V2 setting holds the sale.
        User.Instance.DeleteKey("ActiveFlashSale");
        User.Instance.DeleteKey("ActiveFlashSaleExpiry");
        User.Instance.DeleteKey("FlashSaleStartTime");

        MessageManager.Instance.CreateMessage("FlashSale", sale);
    }

    public bool HasActiveSale()
    {
        return activeSale != null &&
               activeSale.EndTimestamp >= SelnoRelTime.DateTimeToEpoch(SelnoRelTime.UtcNow);
    }

    [ContextMenu("Execute Debug Bulletin")]
    public void ExecuteDebugBulletin()
    {
        TriggerDebugBulletin(debugSalesBulletin, 3);
    }

    private void TriggerDebugBulletin(string pJSON, float pExpiryMinutes)
    {
        var bulletin = EvneDorTools.ConvertObject(Json.Deserialize(pJSON) as Dictionary<string, object>) as SalesBulletin;

        bulletin.Identifier = "Test Bulletin:" + UnityEngine.Random.Range(0, int.MaxValue);
        bulletin.StartTimestamp = 0;
        // For the 3-minute inspector call, end and window are both 3 * 60 * 1000 = 180000 ms, and
        // the positive window makes OnBulletin recompute the end from now.
        bulletin.EndTimestamp = SelnoRelTime.DateTimeToEpoch(System.DateTime.UtcNow) + (long)(pExpiryMinutes * 60f * 1000f);
        bulletin.TimeWindow = (int)(pExpiryMinutes * 60f * 1000f);
        Debug.Log("[FlashSalePopup] Triggering debug sale");
        BulletinManager.Instance.HandleBulletins(new Bulletin[] { bulletin });
    }
}
