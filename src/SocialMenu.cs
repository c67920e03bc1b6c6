/*
 * Inner social menu screen built on MultiChildMenu. Start subscribes to bulletin loading so the
 * gifting page receives the gift list, and destroys each object in m_KillOnChinaBuild. The
 * centring and movement-finished callbacks call the base behaviour only when no child screen is
 * active, and badges are refreshed each time movement finishes.
 */
using UnityEngine;
using SelnoRelBase;

public class SocialMenu : MultiChildMenu<SocialMenu>
{
	override protected string m_ScreenName { get { return "InnerSocialMenu"; } }

	[SerializeField] private GiftsSocialPage m_GiftingPage;
	[SerializeField] private GameObject[] m_KillOnChinaBuild;

	private void Start()
	{
		// Removing before adding keeps a single subscription if Start runs again.
		BulletinManager.Instance.OnBulletinsLoaded -= _OnBulletinsLoaded;
		BulletinManager.Instance.OnBulletinsLoaded += _OnBulletinsLoaded;

		for(int i=0; i<m_KillOnChinaBuild.Length; ++i)
		{
			Destroy (m_KillOnChinaBuild[i]);
		}
	}

	override public void ShowMenu()
	{
		base.ShowMenu();
	}

	override public void ShowMenu_InvokeNextFrame()
	{
		base.ShowMenu_InvokeNextFrame();
	}

	override public void HideMenu()
	{
		base.HideMenu();
	}

	override protected void _FinishedMovingCallback()
	{
		// Base handling is skipped while a child screen is active, but badges are refreshed either
		// way.
		if(m_ActiveScreen == null)
		{
			base._FinishedMovingCallback();
		}

		BadgeManager.Instance.RefreshBadgesForScreen(GetPanel("InnerSocialMenu"));
	}

	override protected void _CenterOnChildCallback(GameObject lChild)
	{
		if(m_ActiveScreen == null)
		{
			base._CenterOnChildCallback(lChild);
		}
	}

	/// <summary>
	/// The empty override means a drag start runs none of the base handling.
	/// </summary>
	override protected void _OnDragStart()
	{

	}

	private void _OnBulletinsLoaded()
	{
		m_GiftingPage.SetGifts(BulletinManager.Instance.giftList);
	}
}
