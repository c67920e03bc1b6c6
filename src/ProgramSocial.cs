using UnityEngine;

// The start, continued: the social part. The naughty list and the Facebook sign-in (answered by the stand-in app,
// pointed at the game's server), the social menu with its leaderboard and gift pages, the friend list to give a gift
// box to, the end-of-run gift box page, the Facebook reward, and the friend chase of the run's HUD.
public static partial class Program
{
	private static void BuildSocial(GameObject ui, Transform prefabs)
	{
		new GameObject("NaughtyListHelper").AddComponent<NaughtyListHelper>();
		FacebookLoginManager facebook = Object.FindObjectOfType<FacebookLoginManager>();
		facebook.selnorelFacebookLoginUrl = "local://server";
		FacebookSignIn.Receiver = facebook.name;
		EngineLoop.Commands["facebook"] = user => { if (user == "cancel") FacebookSignIn.Cancel(); else FacebookSignIn.SignIn(user); };
		Object.FindObjectOfType<GameController>().facebookLoginRewards = new[]
		{
			new GameController.FacebookSigninRewards { rewardType = GameController.FacebookSigninRewards.ERewardType.kRewardCoins, quantity = 1000 },
			new GameController.FacebookSigninRewards { rewardType = GameController.FacebookSigninRewards.ERewardType.kRewardBoards, quantity = 3 },
		};

		SocialMenu menu = Screen<SocialMenu>(ui, "InnerSocialMenu", 12);
		Transform panel = menu.transform.Find("InnerSocialMenu");
		Text(panel, "Title", "Friends");
		Button(panel, "Close", menu, "HideMenu", "Close");
		UIScrollView wheel = Widget<UIScrollView>(panel, "Wheel");
		Set(menu, "m_SelectionWheel", wheel.gameObject);
		FFGridWrap grid = Widget<FFGridWrap>(wheel, "Grid");
		Set(menu, "m_WheelGrid", grid);
		Set(menu, "m_KillOnChinaBuild", new[] { Button(panel, "InviteFriends", null, null, "InviteFriends").gameObject });
		foreach (string sprite in new[] { "GPGLeaderobard", "DefaultLeaderboard", "GPGAchievement", "DefaultAchievement" })
		{
			Widget<UISprite>(panel, "ManagedSprite " + sprite);
		}
		Widget<UISprite>(Widget<SocialAPITest>(panel, "PlatformServices"), "SignedIn");

		LeaderboardsSocialPage leaderboards = SocialPage<LeaderboardsSocialPage>(panel, "Leaderboards", "Leaderboards_Connect");
		Button(leaderboards, "Connected/Friends", leaderboards, "ShowFriends", "Friends");
		Button(leaderboards, "Connected/Weekly", leaderboards, "ShowWeekly", "HighScores");
		Set(leaderboards, "m_RankLabel", Widget<UILabel>(leaderboards, "Connected/Rank"));
		Transform row = Widget<UIWidget>(prefabs, "LeaderboardRow").transform;
		foreach (string label in new[] { "Rank", "Name", "Score", "Medal" })
		{
			Widget<UILabel>(row, label);
		}
		Button(row, "Challenge", null, null, "Challenge");
		Set(leaderboards, "m_ListTemplate", row.gameObject);

		GiftsSocialPage gifts = SocialPage<GiftsSocialPage>(panel, "Gifts", "Leaderboards_Connect");
		gifts.gameObject.AddComponent<UIPanel>();
		GiftListTile tile = Widget<GiftListTile>(prefabs, "GiftTile");
		Set(tile, "m_Avatar", Widget<UITexture>(tile, "Avatar"));
		Set(tile, "m_Label", Widget<UILabel>(tile, "Label"));
		Set(tile, "m_Button", Button(tile, "Collect", null, null, "Collect"));
		Badge(tile.transform, null);
		Set(gifts, "m_ListTemplate", tile.gameObject);
		Set(menu, "m_GiftingPage", gifts);
		Set(menu, "m_ChildScreens", new[] { leaderboards.GetComponent<FFWindow>(), gifts.GetComponent<FFWindow>() });
		foreach (FFWindow page in new[] { leaderboards.GetComponent<FFWindow>(), gifts.GetComponent<FFWindow>() })
		{
			string name = page.name;
			Button(grid, name, null, null, name).onClick.Add(new EventDelegate(() => { menu.HideMenu(); menu.ShowMenuWithTarget(name); }));
			Badge(grid.transform.Find(name), name);
			page.gameObject.SetActive(false);
		}
		grid.Init();

		GiftBoxGive give = Screen<GiftBoxGive>(ui, "GiftBoxGive", 27);
		Text(give, "GiftBoxGive/Title", "SelectFriend");
		give.FriendsScrollView = Widget<UIScrollView>(give, "GiftBoxGive/Scroll View");
		give.FriendsScrollView.movement = UIScrollView.Movement.Vertical;
		give.GiftGrid = Widget<UIGrid>(give.FriendsScrollView, "Grid");
		give.GiftGrid.arrangement = UIGrid.Arrangement.Vertical;
		give.Loading = Text(give, "GiftBoxGive/Loading", "PleaseWait").gameObject;
		Button(give, "GiftBoxGive/Cancel", give, "CancelPressed", "Cancel");
		GiftFriendRow friend = Widget<GiftFriendRow>(prefabs, "GiftFriendRow");
		friend.button = Widget<UIButton>(friend, "Button");
		friend.gameObject.AddComponent<BoxCollider2D>();
		friend.m_RankLabel = Widget<UILabel>(friend.button, "Rank");
		friend.m_NameLabel = Widget<UILabel>(friend.button, "Name");
		friend.m_Background = Widget<UISprite>(friend.button, "Background");
		give.GiftFriendPrefab = friend.gameObject;

		GiftBoxPage giftBox = Screen<GiftBoxPage>(ui, "GiftBoxPage", 26);
		Text(giftBox, "GiftBoxPage/Title", "LuckyGift");
		giftBox.m_PrizeLabel = Widget<UILabel>(giftBox, "GiftBoxPage/Prize");
		Button(giftBox, "GiftBoxPage/Gift", giftBox, "GiftPressed", "Gift");
		Button(giftBox, "GiftBoxPage/Next", giftBox, "Next", "Next");

		FacebookReward reward = Screen<FacebookReward>(ui, "FacebookReward", 26);
		Text(reward, "FacebookReward/Title", "Facebook");
		Button(reward, "FacebookReward/Collect", reward, "ApplyRewards", "Collect");

		HUDEndlessPage hud = ui.GetComponentInChildren<HUDEndlessPage>(true);
		hud.m_FriendChaseAnchor = Widget<UIWidget>(hud, "HUDInternal/FriendChaseAnchor").gameObject;
		hud.m_FriendChaseAnchor.AddComponent<TweenPosition>();
		FriendChaserController chase = Widget<FriendChaserController>(prefabs, "FriendChase");
		Set(chase, "m_Score", Widget<UILabel>(chase, "Transform/Score"));
		Set(chase, "m_Texture", Widget<UITexture>(chase, "Transform/Avatar"));
		Set(chase, "m_ProgressBar", Widget<UISprite>(chase, "Transform/Progress"));
		Set(chase, "m_DialRotation", Widget<UIWidget>(chase, "Transform/Dial").gameObject);
		chase.transform.Find("Transform").gameObject.AddComponent<TweenPosition>();
		hud.m_friendChasePrefab = chase.gameObject;
	}

	// A page of the social menu: its window, the group shown when connected (a list from the template) or not (a
	// message and the button to connect), the loading indicator and the error label.
	private static T SocialPage<T>(Transform panel, string name, string connectKey) where T : SocialPageBase
	{
		T page = Widget<T>(panel, "Pages/" + name);
		page.gameObject.AddComponent<FFWindow>();
		UIScrollView list = Widget<UIScrollView>(page, "Connected/Scroll View");
		list.movement = UIScrollView.Movement.Vertical;
		Set(page, "m_ItemTable", Widget<UITable>(list, "Table"));
		Set(page, "m_FFGrid", Widget<FFGrid>(list, "Table"));
		Set(page, "m_Connected", page.transform.Find("Connected").gameObject);
		Set(page, "m_NotConnected", Text(page, "NotConnected/Label", connectKey).transform.parent.gameObject);
		Button(page, "NotConnected/Connect", page, "ConnectPressed", "Connect");
		Set(page, "m_LoadingIndicator", Text(page, "Loading", "PleaseWait").gameObject);
		Set(page, "m_ErrorLabel", Widget<UILabel>(page, "Error"));
		return page;
	}
}
