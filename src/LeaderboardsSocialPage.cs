using System.Collections.Generic;
using EvneDor.Leaderboards.Standard;
using EvneDor.MiderelTrollRace2.Leaderboard;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using UnityEngine;

//! The social menu's leaderboard page: the friends' best scores, or the weekly ranked board with each player's rank,
//! best first, a row each (place, name, score, and a button to challenge a friend to beat the player's best); the
//! weekly board also shows the player's rank and the score to the next one, the friends' board each friend's runs since
//! the player last looked.
public class LeaderboardsSocialPage : SocialPageBase
{
	[SerializeField] private UILabel m_RankLabel;

	private LeaderboardHelper.LeaderboardScope m_Scope = LeaderboardHelper.LeaderboardScope.Friends;

	public void ShowFriends()
	{
		m_Scope = LeaderboardHelper.LeaderboardScope.Friends;
		_SetupMenu();
	}

	public void ShowWeekly()
	{
		m_Scope = LeaderboardHelper.LeaderboardScope.Weekly;
		_SetupMenu();
	}

	protected override void OnConnected()
	{
		base.OnConnected();
		Generic.DestroyChildren(m_FFGrid.transform);
		m_RankLabel.text = string.Empty;
		if (m_Scope == LeaderboardHelper.LeaderboardScope.Weekly)
		{
			LeaderboardHelper.RequestServerRanksList();
		}
		LeaderboardHelper.AggregateLeaderboardsForType(m_Scope, LeaderboardType.BestScore, _ShowEntries, 20);
	}

	private void _ShowEntries(LeaderboardEntry[] lEntries, LeaderboardType lType)
	{
		if (this == null || !isActiveAndEnabled)
		{
			return;
		}
		m_LoadingIndicator.SetActive(false);
		if (lEntries == null || lEntries.Length == 0)
		{
			_DisplayError(LocalisationManager.Instance.GetLocalisation(lEntries == null ? LocalisationEnum.Leaderboard_No_InternetError : LocalisationEnum.Leaderboards_NoResults));
			return;
		}
		Generic.DestroyChildren(m_FFGrid.transform);
		Dictionary<string, UILabel> runs = new Dictionary<string, UILabel>();
		for (int i = 0; i < lEntries.Length; i++)
		{
			LeaderboardEntry entry = lEntries[i];
			GameObject row = Instantiate(m_ListTemplate);
			row.name = "LeaderboardEntry_" + i;
			row.SetActive(true);
			Generic.ObjectAttach(row.transform, m_FFGrid.transform);
			UILabel[] labels = row.GetComponentsInChildren<UILabel>(true);
			DecoratedLeaderboardEntry ranked = entry as DecoratedLeaderboardEntry;
			string[] texts = { (i + 1).ToString(), entry.User.DisplayName, entry.Score.ToString(), ranked != null ? ranked.MedalType : string.Empty };
			for (int iLabel = 0; iLabel < texts.Length; iLabel++)
			{
				labels[iLabel].text = texts[iLabel];
			}
			runs[entry.User.Identifier] = labels[3];
			UIButton challenge = row.GetComponentInChildren<UIButton>(true);
			challenge.gameObject.SetActive(!entry.IsMe);
			challenge.onClick.Add(new EventDelegate(() => ChallengeManager.Instance.ProposeFriendChallenge(lType, entry.User.Identifier, entry.User.DisplayName)));
		}
		m_ItemTable.repositionNow = true;
		if (m_Scope == LeaderboardHelper.LeaderboardScope.Friends)
		{
			LeaderboardHelper.CollectFriendRaceCounts(lCounters =>
			{
				foreach (FriendRunCounter counter in lCounters)
				{
					UILabel label;
					if (counter.Count > 0 && runs.TryGetValue(counter.User.Identifier, out label) && label != null)
					{
						label.text = string.Format(LocalisationManager.Instance.GetLocalisation("FriendRuns"), counter.Count);
					}
				}
			});
		}
		else
		{
			int best = User.Instance.BestScore;
			LocalisationManager text = LocalisationManager.Instance;
			m_RankLabel.text = LeaderboardHelper.GetRankName(best) + ": " + string.Format(text.GetLocalisation(LocalisationEnum.VariableAway), LeaderboardHelper.GetScoreToNextRank(best)) + " " + text.GetLocalisation(LocalisationEnum.FromNextRank);
		}
	}
}
