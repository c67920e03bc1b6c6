using System;
using System.Collections.Generic;
using EvneDor.Store.Core;
using UnityEngine;

//! Real-money purchases through the platform's billing (Unibill): the price of a product as the platform shows it,
//! and a purchase whose answer (paid or not) comes back later.
public class InAppPurchaseManager : SingletonMonoBehaviour<InAppPurchaseManager>
{
	private readonly Dictionary<string, KeyValuePair<StoreItem, Action<StoreItem, bool>>> m_Pending = new Dictionary<string, KeyValuePair<StoreItem, Action<StoreItem, bool>>>();

	public override void Awake()
	{
		base.Awake();
		Unibiller.onPurchaseComplete += OnPaid;
		Unibiller.onPurchaseCancelled += OnCancelled;
	}

	private void OnDestroy()
	{
		Unibiller.onPurchaseComplete -= OnPaid;
		Unibiller.onPurchaseCancelled -= OnCancelled;
	}

	private void OnPaid(string lProductId) { Answer(lProductId, true); }
	private void OnCancelled(string lProductId) { Answer(lProductId, false); }

	//! The localised price, or "ERROR" when the platform does not sell the product.
	public void GetCostOfItem(InAppPurchaseCost lCost, Action<string> lOnPrice)
	{
		string price = Unibiller.GetLocalizedPrice(lCost.ProductIdentifier);
		lOnPrice(price ?? "ERROR");
	}

	public void Purchase(StoreItem lItem, string lProductId, Action<StoreItem, bool> lOnAnswer)
	{
		m_Pending[lProductId] = new KeyValuePair<StoreItem, Action<StoreItem, bool>>(lItem, lOnAnswer);
		Unibiller.initiatePurchase(lProductId);
	}

	private void Answer(string lProductId, bool lPaid)
	{
		KeyValuePair<StoreItem, Action<StoreItem, bool>> pending;
		if (m_Pending.TryGetValue(lProductId, out pending))
		{
			m_Pending.Remove(lProductId);
			MetricsManager.LogEvent(lPaid ? "IAP_Purchased_" + lProductId : "IAP_Cancelled_" + lProductId);
			pending.Value(pending.Key, lPaid);
		}
	}
}
