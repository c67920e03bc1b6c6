/*
 * Lets the player send a mystery box prize to a friend. A friends leaderboard request fills the
 * list: its callback caches the entries, builds a button row for each entry except the player's
 * own, and stores the friend count. Clicking a row sends a gift request and shows a confirmation
 * whose callback closes the screen and reports true to the gifting callback, while backing out
 * reports false. Display must run first, since it stores the prize the gift request reads.
 */
using System.Linq;
using System.Collections.Generic;
using EvneDor.Leaderboards.Standard;
using UnityEngine;
using EvneDor;
using EvneDor.MiderelTrollRace2;
using EvneDor.MiderelTrollRace2.Gifting;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;

public class GiftBoxGive : UISingletonScreen<GiftBoxGive>
{
	[Header("Local")]
	public UIGrid GiftGrid;
	public UIScrollView FriendsScrollView;
	public GameObject GiftFriendPrefab;
    public GameObject Loading;

	private MysteryBoxPrizeDistribution.MysteryBoxPrize mysteryBoxReward;
	private static LeaderboardEntry[] FriendList;

    /// <summary>
    /// -1 means not fetched yet or the last fetch failed, -2 means the FriendCount getter has
    /// started a fetch, and any other value is the number of friends, excluding the player.
    /// </summary>
    private static int _friendCount = -1;
	public static int FriendCount {
		get
		{
			if(_friendCount == -1)
			{
				// Set before the request so further reads return -2 instead of starting another
				// fetch.
				_friendCount = -2;
				GetFriendsList();
			}
			return _friendCount;
		}
	}

	void Start () 
	{
	}

	protected override string m_ScreenName { get { return "GiftBoxGive"; } }

	private System.Action<bool> m_GiftingCallback;
	
	public void SetGiftingCallback(System.Action<bool> lCallback)
	{
		m_GiftingCallback = lCallback;
	}

	public void Display(MysteryBoxPrizeDistribution.MysteryBoxPrize prize)
	{
		mysteryBoxReward = prize;
        // Only a missing or failed list triggers a fetch; otherwise the rows already in the grid
        // stay as they are.
        if (_friendCount == -1)
		{
            GetFriendsList();
		}
        ShowMenu();
	}

	public void UpdateFriends()
	{
		if(_friendCount == -1)
		{
            GetFriendsList();
		}
		else if (FriendList != null)
		{
			GenerateFriendsContent(FriendList);
		}
	}

	protected override void BackButton()
	{
		HideMenu();
		if(m_GiftingCallback != null)
		{
			m_GiftingCallback(false);
		}
	}

	public void CancelPressed()
	{
		BackButton();
	}

	public static void GetFriendsList()
	{
		// The method is static, so it finds the screen through its UI panel's parent instead of an
		// instance field.
		UIPanel panel = SingletonMonoBehaviour<UI>.Instance.GetPanel("GiftBoxGive");
		GiftBoxGive thisPage = panel.gameObject.transform.parent.GetComponent<GiftBoxGive>();

		var getL = new GetFriendLeaderboard
		{
			LeaderboardKey = "BestScore",
			UserBuffer = 10000,
			selnorelRequestCompleteCallback = lReq=>
			{
			    thisPage.Loading.SetActive(false);
				if (lReq.selnorelError != null)
				{
					Debug.LogError("[GiftBoxGive] Could not get friendslist. Error: " + lReq.selnorelError.message);
					// Back to -1 so the next Display, UpdateFriends or FriendCount read retries
					// the fetch.
					_friendCount = -1;
					if (GameController.Instance.state == GameController.State.MainMenu || 
                        GameController.Instance.state == GameController.State.Loading_Notifications)
					{
						UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error.ToString()), 
																SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()), null, null);
					}
					return;
				}

				var lLB = lReq.selnorelResponse as GetLeaderboardResponse;
				if (lLB != null)
				{
					FriendList = lLB.Entries;
					thisPage.GenerateFriendsContent(lLB.Entries);
					// Five entries that include the player give a count of 4.
					_friendCount = lLB.Entries.Count(l => !l.IsMe);//subtract me from the count
				}
			}
		};

        thisPage.Loading.SetActive(true);
		GameController.Instance.selnoRelter.Send(getL, new BasicSelnoRelter.Options {networkErrorAsSelnoRelError = true});
	}

	public void GenerateFriendsContent(LeaderboardEntry[] entries)
	{
		Generic.DestroyChildren(GiftGrid.gameObject);

		for (int i = 0; i < entries.Length; i++)
		{
			// The player's own entry gets no row, but the index i still counts it.
			if(entries[i].IsMe)
			{
				continue;
			}

			var newFriend = Instantiate(GiftFriendPrefab) as GameObject;
			newFriend.name = string.Format("GiftEntry_{0}", i);
			
			Generic.ObjectAttach(newFriend.transform, GiftGrid.transform);
			var row = newFriend.GetComponent<GiftFriendRow>();
			var colours = i % 2 == 0 ? new ColourData() : new ColourData();
			colours.BgColor = Color.white;
			colours.FgColor = Color.white;
			// The rank label is the 1-based index into the full entries array, so with the player
			// at index 0 the first friend row shows 2.
			row.Init(entries[i], "" + (i + 1), colours.BgColor, colours.FgColor, this);

			// EventDelegate looks up GiftTheGift by name and binds this row's entry as its
			// argument, so renaming that method breaks the click.
			var ec = new EventDelegate(this, "GiftTheGift");
			ec.parameters[0] = new EventDelegate.Parameter(entries[i]);
			row.button.onClick.Add(ec);
        }

		// After the grid lays out the new rows, the scroll view is reset to its start.
		GiftGrid.onReposition = FriendsScrollView.ResetPosition;
		GiftGrid.repositionNow = true;
	}

	public void GiftTheGift(LeaderboardEntry entry)
	{

		var request = new SendGift
					{
						GiftType = mysteryBoxReward.m_Id,
						Quantity = mysteryBoxReward.quantityAwarded,
						TargetIdentifier = entry.User.Identifier,
						selnorelRequestCompleteCallback = lReq =>
						{
							if (lReq.selnorelError != null)
							{
								MetricsManager.LogEventWithParameters("Gifting",
								                                      new Dictionary<string, string>
								                                      {
									                                      {"status", "server_error"},
									                                      {"message", lReq.selnorelError.message}
								                                      }, false);
							}
							else
							{
								SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(
									Mission.EObjectiveType.k_sendGifts, 1);

								MetricsManager.LogEventWithParameters("Gifting",
								                                      new Dictionary<string, string>
								                                      {
									                                      {"status", "gifted"},
									                                      {"gift", mysteryBoxReward.m_Id},
									                                      {"quantity", mysteryBoxReward.quantityAwarded.ToString()}
								                                      }, false);
							}
						}
					};
		GameController.Instance.selnoRelter.Send(request, new BasicSelnoRelter.Options{ networkErrorAsSelnoRelError = true});

		// The confirmation appears right after sending, without waiting for the reply; a server
		// error is only logged to metrics.
		UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.GiftSent.ToString()), string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.GiftSentMessage.ToString()),entry.User.DisplayName),GiftingComplete, null);
	}

	public void GiftingComplete()
	{
		HideMenu();
		
		if(m_GiftingCallback != null)
		{
			m_GiftingCallback(true);
		}
	}
}
