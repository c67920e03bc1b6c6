using System.Collections.Generic;
using UnityEngine;

//! The run's pickups: their data (m_Pickups, by name), upgrade levels, the coins on the track, and the pickups that are
//! on: each lasts its (upgraded) duration while the run goes on, with its bar on the HUD, telling its listeners when it
//! starts and ends. The magnet pulls the coins near the runner.
public class PickupManager : SingletonMonoBehaviour<PickupManager>
{
	public delegate void PickupStateChanged(ePickups pPickup, bool pEnabled);

	//! A pickup's time: what is left of it, out of how long it lasts, and its bar on the HUD while it is on
	public class PickupHandler
	{
		public ePickups Pickup;
		public float TimeLeft;
		public float Duration;
		public PickupBar Bar;

		public void AddTime(float pSeconds)
		{
			TimeLeft += pSeconds;
			Duration += pSeconds;
		}
	}

	readonly Dictionary<ePickups, PickupStateChanged> m_Delegates = new Dictionary<ePickups, PickupStateChanged>();
	readonly Dictionary<ePickups, int> m_Upgrades = new Dictionary<ePickups, int>();
	readonly HashSet<ePickups> m_EnabledPickups = new HashSet<ePickups>();
	readonly Dictionary<ePickups, PickupHandler> m_Handlers = new Dictionary<ePickups, PickupHandler>();
	readonly List<CoinPickup> m_Coins = new List<CoinPickup>();

	public Pickup[] m_Pickups = new Pickup[0];
	public PlaceholderPickupMgr.Data m_PlaceholderData = new PlaceholderPickupMgr.Data();
	public float m_MagnetRange = 20f;
	public float m_MagnetStrength = 60f;

	public bool Boosting { get { return IsPickupEnabled(ePickups.Boost) || IsPickupEnabled(ePickups.BoostStart) || IsPickupEnabled(ePickups.Rocket); } }
	public bool Magnet { get { return IsPickupEnabled(ePickups.Magnet); } }

	//! The placeholder pickups (mystery boxes, letters ...) are chosen for the track by PlaceholderPickupMgr
	void Start()
	{
		var placeholders = new List<PlaceholderPickupMgr.PickupData>();
		foreach (Pickup pickup in m_Pickups)
		{
			if (pickup.HasFlags(Pickup.eFlags.PlaceholderPickup))
			{
				placeholders.Add(pickup.m_PlaceholderPickupData);
			}
		}
		PlaceholderPickupMgr.Instance.Initialise(m_PlaceholderData, placeholders);
	}

	//! The looping effect of the pickup of that name ("Pickup_Magnet"), for the menus to show
	public ParticleSystem GetPickupLoopingEffect(string pName)
	{
		Pickup pickup = System.Array.Find(m_Pickups, p => p.m_Name == pName);
		return pickup != null && pickup.m_EffectLooping != null ? pickup.m_EffectLooping.GetComponentInChildren<ParticleSystem>() : null;
	}

	public Pickup GetPickup(ePickups pPickup)
	{
		return System.Array.Find(m_Pickups, p => p.m_Type == pPickup);
	}

	//! How long the pickup lasts at its upgrade level
	public float GetUpgradedDuration(ePickups pPickup)
	{
		Pickup pickup = GetPickup(pPickup);
		return pickup.m_Duration + pickup.m_UpgradeDuration * GetPickupUpgrade(pPickup);
	}

	//! Reads the upgrade level of each pickup from User's settings ("Upgrade_Magnet"), ready for a run
	public void PreparePickups()
	{
		for (ePickups pickup = 0; pickup < ePickups.Count; pickup++)
		{
			int level;
			User.Instance.GetSetting("Upgrade_" + pickup, out level);
			m_Upgrades[pickup] = level;
		}
	}

	public void RegisterCoin(CoinPickup pCoin)
	{
		m_Coins.Add(pCoin);
	}

	public void DeregisterCoin(CoinPickup pCoin)
	{
		m_Coins.Remove(pCoin);
	}

	//! A coin touched: counted (and as a magnet's or a boost's coin), then gone
	public void CollectCoin(CoinPickup pCoin)
	{
		UI.Instance.AddCoins(1);
		UI.Instance.PickupCounter++;
		if (Magnet)
		{
			UI.Instance.MagnetCoins++;
		}
		pCoin.gameObject.SetActive(false);
	}

	//! The pickup of that name is picked up (from the track, pSource, or from the player's stock): it goes if it is
	//! collected, does what it does, and, if it lasts, is on for its duration (more time if it was on already and adds time)
	public void OnPickup(PickupBase pSource, string pName, bool pPlayEffects)
	{
		Pickup pickup = System.Array.Find(m_Pickups, p => p.m_Name == pName);
		if (pickup == null)
		{
			Debug.LogWarning("[Pickups] No pickup named " + pName);
			return;
		}
		if (pSource != null && pickup.m_Collect)
		{
			pSource.gameObject.SetActive(false);
		}
		if (pPlayEffects && pickup.m_AudioOnPickedUp != null)
		{
			pickup.m_AudioOnPickedUp.PlayClip(1f);
		}
		MissionManager.Instance.UsedPickup(pickup.m_Type, 1);
		switch (pickup.m_Type)
		{
			case ePickups.LetterPickup:
				LetterPickupManager.Instance.CollectLetter();
				break;
			case ePickups.MysteryBox:
				MiderelController.Instance.MysteryBoxesCollected++;
				break;
			case ePickups.GiftDice:
				MiderelController.Instance.GiftBoxesCollected++;
				break;
			case ePickups.Token:
				UI.Instance.m_Tokens += Mathf.Max(1, pickup.m_Value);
				break;
		}
		if (pickup.m_Duration <= 0f)
		{
			return;
		}
		PickupHandler handler = GetActivePickupHandler(pickup.m_Type);
		float duration = GetUpgradedDuration(pickup.m_Type);
		if (handler.TimeLeft > 0f && pickup.m_AddTime)
		{
			handler.AddTime(duration);
		}
		else
		{
			handler.TimeLeft = handler.Duration = duration;
		}
		if (handler.Bar == null)
		{
			handler.Bar = UI.Instance.CreatePickupBar(pickup.m_Type, duration);
			handler.Bar.tweenPosition.PlayForward();
		}
		if (m_EnabledPickups.Add(pickup.m_Type))
		{
			Changed(pickup.m_Type, true);
		}
	}

	//! The time of a pickup (its handler is kept when it is off, with no time left)
	public PickupHandler GetActivePickupHandler(ePickups pPickup)
	{
		PickupHandler handler;
		if (!m_Handlers.TryGetValue(pPickup, out handler))
		{
			m_Handlers[pPickup] = handler = new PickupHandler { Pickup = pPickup };
		}
		return handler;
	}

	//! The pickup goes off: its bar slides out and its listeners hear
	public void EndPickup(ePickups pPickup)
	{
		if (!m_EnabledPickups.Remove(pPickup))
		{
			return;
		}
		PickupHandler handler = GetActivePickupHandler(pPickup);
		handler.TimeLeft = 0f;
		if (handler.Bar != null)
		{
			TweenPosition tween = handler.Bar.tweenPosition;
			tween.AddOnFinished(new EventDelegate.Callback(HUDEndlessPage.Instance.PickupBarOutComplete));
			tween.PlayReverse();
			handler.Bar = null;
		}
		Changed(pPickup, false);
	}

	//! Turns every pickup off, telling their listeners
	public void ClearPickups()
	{
		foreach (ePickups pickup in new List<ePickups>(m_EnabledPickups))
		{
			EndPickup(pickup);
		}
	}

	//! The pickups on count down while the run goes on; the magnet pulls the coins in its range
	void Update()
	{
		if (GameController.Instance.state != GameController.State.Endless)
		{
			return;
		}
		foreach (ePickups pickup in new List<ePickups>(m_EnabledPickups))
		{
			PickupHandler handler = GetActivePickupHandler(pickup);
			handler.TimeLeft -= Time.deltaTime;
			if (handler.Bar != null)
			{
				handler.Bar.progress = Mathf.Clamp01(handler.TimeLeft / handler.Duration);
			}
			if (handler.TimeLeft <= 0f)
			{
				EndPickup(pickup);
			}
		}
		if (!Magnet)
		{
			return;
		}
		Vector3 runner = MiderelController.Instance.m_MiderelTransform.position;
		foreach (CoinPickup coin in m_Coins)
		{
			if (coin.IsCollectable && coin.gameObject.activeInHierarchy && (coin.m_BehaviourFlags & PickupBase.eBehaviour.IgnoredByPickup) == 0
				&& Vector3.Distance(coin.m_Transform.position, runner) < m_MagnetRange)
			{
				coin.Attract(runner, m_MagnetStrength);
			}
		}
	}

	void Changed(ePickups pPickup, bool pEnabled)
	{
		PickupStateChanged changed;
		if (m_Delegates.TryGetValue(pPickup, out changed) && changed != null)
		{
			changed(pPickup, pEnabled);
		}
	}

	public int GetPickupUpgrade(ePickups pPickup)
	{
		int level;
		m_Upgrades.TryGetValue(pPickup, out level);
		return level;
	}

	public bool IsPickupEnabled(ePickups pPickup)
	{
		return m_EnabledPickups.Contains(pPickup);
	}

	public void AddPickupEventDelegate(ePickups pPickup, PickupStateChanged pDelegate)
	{
		PickupStateChanged current;
		m_Delegates.TryGetValue(pPickup, out current);
		m_Delegates[pPickup] = current + pDelegate;
	}

	public void RemovePickupEventDelegate(ePickups pPickup, PickupStateChanged pDelegate)
	{
		PickupStateChanged current;
		if (m_Delegates.TryGetValue(pPickup, out current))
		{
			m_Delegates[pPickup] = current - pDelegate;
		}
	}
}
