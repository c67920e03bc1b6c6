using System;
using System.Collections.Generic;
using UnityEngine;

//! What an outfit part gives in a run (the icon table of Character lists them by value)
public enum eOutfitPower
{
	None = 0,
	MagnetTimer = 1,
	DoubleJumpTimer = 2,
	ScoreMultiplierTimer = 3,
	WingSuitTimer = 5,
	SkateboardTimer = 6,
	SkateboardCooldownTimer = 7,
	PointsDistance = 9,
	PointsDuckJump = 10,
}

//! What a skateboard upgrade gives in a run
public enum eSkateboardPower { None, TrailEffect, GrindRecharging, ComboMultiplier, Magnet, Invincibility, CoinMultiplier, SpeedBoost, JumpHeight, ScyllaTimer, Teleport }

//! The powers of the outfit parts and skateboard upgrades, by store item name, and the boards whose power is on.
public class OutfitPowerManager : SingletonMonoBehaviour<OutfitPowerManager>
{
	[Serializable]
	public class OutfitPower
	{
		public string m_ItemName;
		public eOutfitPower m_PowerType;
		public float m_Value;
	}

	[Serializable]
	public class SkateboardPower
	{
		public string m_ItemName;
		public eSkateboardPower m_PowerType;
		public float m_Value;
		public ParticleSystem m_Particles;
	}

	public List<OutfitPower> m_OutfitPowers = new List<OutfitPower>();
	public List<SkateboardPower> m_SkateboardPowers = new List<SkateboardPower>();

	private readonly HashSet<string> m_Boards = new HashSet<string>();

	public OutfitPower GetPower(string lItem)
	{
		return m_OutfitPowers.Find(p => p.m_ItemName == lItem);
	}

	public SkateboardPower GetSkateboardPower(string lItem)
	{
		return m_SkateboardPowers.Find(p => p.m_ItemName == lItem);
	}

	//! Turns the board's power on, or off when it was on; true when it is now on
	public bool RegisterSkateboard(string lBoard)
	{
		if (!m_Boards.Add(lBoard))
		{
			m_Boards.Remove(lBoard);
			return false;
		}
		return true;
	}
}
