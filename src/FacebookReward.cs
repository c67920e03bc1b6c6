/*
 * Grants the sign-in rewards configured on GameController. ApplyRewards hides this screen, then
 * walks facebookLoginRewards in order and adds each entry's quantity to the User setting for its
 * currency or boost; the gold lucky dice entry instead opens the mystery box rewards page set to
 * the Super type. Reward types missing from the switch are ignored. Afterwards the UI values and
 * the main menu badges are refreshed so the new totals show.
 */
using UnityEngine;

public class FacebookReward : UISingletonScreen<FacebookReward>
{
	/// <summary>
	/// Screen name supplied to the UISingletonScreen base.
	/// </summary>
	protected override string m_ScreenName { get { return "FacebookReward"; } }
	
	public void ApplyRewards()
	{
		HideMenu();
		
		for(int i = 0; i < SingletonMonoBehaviour<GameController>.Instance.facebookLoginRewards.Length; ++i)
		{
			switch(SingletonMonoBehaviour<GameController>.Instance.facebookLoginRewards[i].rewardType)
			{
				case GameController.FacebookSigninRewards.ERewardType.kRewardCoins:
					SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Coins", SingletonMonoBehaviour<GameController>.Instance.facebookLoginRewards[i].quantity);
					break;
				case GameController.FacebookSigninRewards.ERewardType.kRewardGems:
					SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Gems", SingletonMonoBehaviour<GameController>.Instance.facebookLoginRewards[i].quantity);
					break;
				case GameController.FacebookSigninRewards.ERewardType.kRewardBoostStart:
					SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_BoostStart", SingletonMonoBehaviour<GameController>.Instance.facebookLoginRewards[i].quantity);
					break;
				case GameController.FacebookSigninRewards.ERewardType.kRewardScoreBoost:
					SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_ScoreBoost", SingletonMonoBehaviour<GameController>.Instance.facebookLoginRewards[i].quantity);
					break;
				case GameController.FacebookSigninRewards.ERewardType.kRewardBoards:
					SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_Skateboard", SingletonMonoBehaviour<GameController>.Instance.facebookLoginRewards[i].quantity);
					break;
					
				case GameController.FacebookSigninRewards.ERewardType.kGoldLuckyDice:
					// The type is set before ShowMenu so the page opens with the Super box.
					MysteryBoxRewardsPage.SetType(MysteryBoxManager.EMysteryBoxType.Super);
                    UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
					break;
			}
		}
		
		SingletonMonoBehaviour<UI>.Instance.UpdateValues();
		
		SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(SingletonMonoBehaviour<UI>.Instance.GetPanel("MainMenu"));
	}
}
