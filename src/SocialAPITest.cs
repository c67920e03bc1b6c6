/*
 * Each time the object is enabled, sets its children's visibility from the achievement login state
 * and shows the GPG leaderboard and achievement icons in place of the defaults.
 */
using UnityEngine;

public class SocialAPITest : MonoBehaviour {
		
	void OnEnable(){
		Generic.HideChildren(transform, FFAchievementManager.Instance.LoggedIn);		
		
		UI.Instance.GetSprite("ManagedSprite GPGLeaderobard").gameObject.SetActive(true);
		UI.Instance.GetSprite("ManagedSprite DefaultLeaderboard").gameObject.SetActive(false);
		UI.Instance.GetSprite("ManagedSprite GPGAchievement").gameObject.SetActive(true);
		UI.Instance.GetSprite("ManagedSprite DefaultAchievement").gameObject.SetActive(false);
		
	}
}
