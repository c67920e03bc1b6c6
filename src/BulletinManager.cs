/*
 * Fetches bulletins from the server and passes each one to the manager that handles its kind.
 * RequestBulletins and RequestBulletinsDebugDocument both send a request whose completion callback
 * is HandleBulletinRequest. That callback records when the response arrived and hands the bulletin
 * array to HandleBulletins. HandleBulletins dispatches each bulletin by its type, collects outfit
 * sales to give to OutfitPromoPopup after the loop, keeps gifts in giftList and then raises
 * OnBulletinsLoaded. When the app resumes after more than 180 seconds without a response, a new
 * request is sent.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Bulletin.Core;
using EvneDor.MiderelTrollRace2;
using EvneDor.MiderelTrollRace2.Gifting;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Bulletin;
using EvneDor.Store.Core;
using Facebook.MiniJSON;
using DailyEventBulletins = EvneDor.MiderelTrollRace2.DailyEventBulletins;

public class BulletinManager : SingletonMonoBehaviour<BulletinManager> 
{
	public delegate void BulletinsLoaded();
	/// <summary>
	/// Raised at the end of every HandleBulletins pass, after the outfit popup has its bulletins
	/// and giftList has been updated.
	/// </summary>
	public event BulletinsLoaded OnBulletinsLoaded;

	/// <summary>
	/// Seconds from Time.realtimeSinceStartup at the last response, set even when the response
	/// failed, so a failed request also delays the resume re-request.
	/// </summary>
	private float lastBulletinReceivedTime;

    private bool debugBulletinsDone = false;

    /// <summary>
    /// Grows across passes and is not cleared in this class; a gift is added only if its Identifier
    /// is new to the list and GiftsSocialPage does not report it collected.
    /// </summary>
    public List<GiftBulletin> giftList = new List<GiftBulletin>(); 

    /// <summary>
    /// Gates flash sales, daily events and outfit sales only; push sales and gifts are handled
    /// whatever this returns.
    /// </summary>
    public bool bulletinsEnabled
    {
    	// Currently requires Miderel to be unlocked
    	get
    	{
    		return SingletonMonoBehaviour<CharacterManager>.Instance.IsBonusCharacterUnlocked();
    	}
    }

	void Start()
	{
		// The callback's status is false on resume, which is the only case ApplicationPause acts
		// on.
		GameController.Instance.PauseCallback += ApplicationPause;
	}
	
	private void ApplicationPause(bool status) 
	{
		if(!status)
		{
			// Example: a response at 100 s and a resume at 400 s gives 300, which is above 180, so
			// bulletins are requested again.
			double durationInBackground = Time.realtimeSinceStartup - lastBulletinReceivedTime;
	        if(durationInBackground > 180) // 3 minutes
			{
				Debug.Log("[Bulletins] OnAppUnpause: It been "+(durationInBackground/60)+" minutes since last bulletin received, requesting again");
				RequestBulletins();
			}
		}
	}

    public void RequestBulletins(long pDebugTimeOffset = 0)
    {
        GetActiveBulletins request = new GetActiveBulletins();
        request.DebugTimeOffset = pDebugTimeOffset;
        // Local time minus UTC in milliseconds; at UTC+2 this is 7,200,000, and the TimeSpan built
        // from it is used only for the log line.
        request.LocalTimeOffset = (long)(DateTime.Now-DateTime.UtcNow).TotalMilliseconds;
        var localUTCOffset = new TimeSpan(0,0,0,0,(int)request.LocalTimeOffset);
        Debug.Log("[Bulletin] Localtime UTC offset (hours): "+localUTCOffset.TotalHours); 
        // Both request kinds share this callback, so debug documents go through the same dispatch
        // as live bulletins.
        request.selnorelRequestCompleteCallback += HandleBulletinRequest;
        GameController.Instance.selnoRelter.Send(request);
    }

    public void RequestBulletinsDebugDocument(string pDebugServerDocumentName) 
    {
        GetDebugBulletins request = new GetDebugBulletins();
        request.DebugDocumentName = pDebugServerDocumentName;
        request.selnorelRequestCompleteCallback += HandleBulletinRequest;
        GameController.Instance.selnoRelter.Send(request);
    }

    void HandleBulletinRequest(SelnoRelRequest pRequest)
    {
        lastBulletinReceivedTime = Time.realtimeSinceStartup;

        // A null here means an error or a response of another type; nothing is dispatched and
        // OnBulletinsLoaded is not raised.
        GetActiveBulletinsResponse response = pRequest.selnorelResponse as GetActiveBulletinsResponse;
        if (response == null)
        {
            Debug.LogError("Could not get bulletins from server. " + pRequest.selnorelError.message);

            return;
        }

        HandleBulletins(response.Bulletins);
	}

    public void HandleBulletins(Bulletin[] pBulletins)
    {
        // Outfit sales are gathered and handed over together after the loop rather than one at a
        // time.
        List<OutfitSaleBulletin> saleBulletins = new List<OutfitSaleBulletin>();

        for (int i = 0; i < pBulletins.Length; i++)
        {
            
            if(pBulletins[i] == null)
            {
                continue;
            }

            Type bulletinType = pBulletins[i].GetType();
            // The first two branches compare the exact runtime type, so a subclass of
            // PushSalesBulletin or SalesBulletin would not match them; the later branches use is.
            if (bulletinType == typeof(PushSalesBulletin))
            {
                SingletonMonoBehaviour<PushSaleMgr>.Instance.OnBulletin((PushSalesBulletin)pBulletins[i]);

            }
            else if (bulletinType == typeof(SalesBulletin))
            {
                //Flash Sale
                if (!bulletinsEnabled)
                {
                    MoonBug.LogWarning("[Bulletins] Skipped bulletin as bulletinsEnabled = false");
                }
                else
                {
                	
               	 	SingletonMonoBehaviour<FlashSaleMgr>.Instance.OnBulletin((SalesBulletin)pBulletins[i]);
                	
                }
            }
            else if (pBulletins[i] is DailyEventBulletins.DailyEventBulletin)
            {
                if (!bulletinsEnabled)
                {
                    MoonBug.LogWarning("[Bulletins] Skipped bulletin as bulletinsEnabled = false");
                }
                else
                {
                    SingletonMonoBehaviour<DailyEventManager>.Instance.OnBulletin((DailyEventBulletins.DailyEventBulletin) pBulletins[i], false);
                }
            }
            else if (pBulletins[i] is OutfitSaleBulletin)
            {
                if (!bulletinsEnabled)
                {
                    MoonBug.LogWarning("[Bulletins] Skipped bulletin as bulletinsEnabled = false");
                }
                else
                {
                    saleBulletins.Add(pBulletins[i] as OutfitSaleBulletin);
                }
            }
            else if (pBulletins[i] is GiftBulletin)
            {
                // Identifier is checked against gifts already held, so a repeated response does
                // not add the same gift twice.
                if (!giftList.Any(g => g.Identifier == pBulletins[i].Identifier) && !GiftsSocialPage._Collected(pBulletins[i] as GiftBulletin))
                {
                    giftList.Add(pBulletins[i] as GiftBulletin);
                }
            }
            else
            {
                Debug.LogWarning("Unsupported bulletin " + bulletinType.ToString());
            }
        }
        
        // Called on every pass, including when no outfit sale arrived and the list is empty.
        UISingletonScreen<OutfitPromoPopup>.Instance.SetBulletins( saleBulletins );
        
        if (OnBulletinsLoaded != null) { OnBulletinsLoaded(); }
    }
	    
    /// <summary>
    /// Turns an absolute expiry into a remaining window: expiry 1,000,600 with now at 1,000,000
    /// gives a TimeWindow of 600, in the units SelnoRelTime uses for epochs.
    /// </summary>
    private void ShowFlashSale(long pExpiry, string pActiveFlashSaleJSON )
    {
    	var now = SelnoRelTime.DateTimeToEpoch( SelnoRelTime.UtcNow );
		
		var dict = (Dictionary<string, object>) Json.Deserialize( pActiveFlashSaleJSON );
		SalesBulletin bulletin = new SalesBulletin();
		bulletin.Deserialise( dict );
		
		bulletin.TimeWindow = (int)(pExpiry - now);
		
		SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage( "FlashSale", bulletin ); 
		
    }
}
