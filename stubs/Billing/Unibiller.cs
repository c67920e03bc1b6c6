// Stand-in for Unibill (Unibiller), the platform billing: the price of each product, purchases and restores, answered
// on the next frame. A purchase answers unpaid (the player cancels) unless a test has called PayNextPurchase; a restore
// finds nothing more to bring back and succeeds.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Unibiller : MonoBehaviour
{
	private static readonly Dictionary<string, string> s_Prices = new Dictionary<string, string>
	{
		{ "com.miderel.starterpack", "¥12.00" }, { "com.miderel.doublecoins", "¥18.00" }, { "com.miderel.skateboardpack", "¥6.00" },
		{ "com.miderel.gems1", "¥6.00" }, { "com.miderel.gems2", "¥30.00" }, { "com.miderel.saveme", "¥2.00" },
		{ "com.miderel.agentpack", "¥25.00" }, { "com.miderel.runnerpack", "¥12.00" },
	};
	private static Unibiller s_Runner;
	private static bool s_PayNext;
	private readonly List<KeyValuePair<int, Action>> m_Answers = new List<KeyValuePair<int, Action>>();

	public static event Action<bool> onTransactionsRestored;
	public static event Action<string> onPurchaseComplete;
	public static event Action<string> onPurchaseCancelled;

	// The price shown to the player, or null for a product the store does not sell.
	public static string GetLocalizedPrice(string productId)
	{
		string price;
		return productId != null && s_Prices.TryGetValue(productId, out price) ? price : null;
	}

	public static void initiatePurchase(string productId)
	{
		bool paid = s_PayNext && GetLocalizedPrice(productId) != null;
		s_PayNext = false;
		Debug.Log("[Unibill] Purchase " + productId + (paid ? ": paid" : ": cancelled"));
		Later(() =>
		{
			Action<string> answer = paid ? onPurchaseComplete : onPurchaseCancelled;
			if (answer != null)
			{
				answer(productId);
			}
		});
	}

	public static void restoreTransactions()
	{
		Later(() =>
		{
			if (onTransactionsRestored != null)
			{
				onTransactionsRestored(true);
			}
		});
	}

	// For tests only: the next purchase is paid.
	public static void PayNextPurchase()
	{
		s_PayNext = true;
	}

	private static void Later(Action answer)
	{
		if (s_Runner == null)
		{
			GameObject go = new GameObject("Unibill");
			go.hideFlags = HideFlags.HideAndDontSave;
			s_Runner = go.AddComponent<Unibiller>();
		}
		s_Runner.m_Answers.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
	}

	private void Update()
	{
		List<KeyValuePair<int, Action>> due = m_Answers.FindAll(a => a.Key < Time.frameCount);
		m_Answers.RemoveAll(a => a.Key < Time.frameCount);
		foreach (KeyValuePair<int, Action> answer in due)
		{
			answer.Value();
		}
	}
}

// The iOS restore plugin: there is no iOS device here, so no iOS restore is ever running.
public static class FFInAppPurchaseIOS
{
	public static bool HasRestorePurchasesCompleted() { return false; }
	public static bool HasRestorePurchasesFailed() { return false; }
}
