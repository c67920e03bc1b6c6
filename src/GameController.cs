using System;
using System.Collections;
using System.Collections.Generic;
using EvneDor;
using EvneDor.SignIn.Request;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.MiderelTrollRace2.StoreItems;
using MiniJSON;
using UnityEngine;

//! The game's controller: the game's state and its events, the back button, the connection to the game's server
//! (sign-in, the store catalogue, bulletins) and the boot: the loading screen with its progress, then the main menu.
//! The run's entry points: the track laid, the intro, the run, the death, the save me, the results, restart and exit.
public class GameController : SingletonMonoBehaviour<GameController>
{
	public enum State
	{
		Loading,
		Loading_Notifications,
		MainMenu,
		Endless,
		Death,
		Result,
	}

	//! Unity layers of the game's colliders
	public enum GameLayers
	{
		Obstacle = 8,
		ObstacleTrigger = 9,
	}

	[Flags]
	public enum GameLayersFlags
	{
		kNone = 0,
	}

	[Serializable]
	public class Stats
	{
		public float vegasDayDistance;
	}

	[Serializable]
	public class FacebookSigninRewards
	{
		public enum ERewardType { kRewardCoins, kRewardGems, kRewardBoostStart, kRewardScoreBoost, kRewardBoards, kGoldLuckyDice }

		public ERewardType rewardType;
		public int quantity;
	}

	[Serializable]
	public class DailyReward
	{
		public int quantity;
	}

	public delegate void backButtonDelegate();

	private const string k_IdentifierKey = "SelnoRelIdentifier";
	private const string k_StoreCacheKey = "StoreCatalogue";
	//! The boot's requests hear of a network error, so an offline start goes on
	private static readonly BasicSelnoRelter.Options k_BootOptions = new BasicSelnoRelter.Options { networkErrorAsSelnoRelError = true };

	public EndlessTrackController endlessController;
	public ThemeData activeTheme;
	public Stats stats = new Stats();
	public IntroModelController introController;
	public FacebookSigninRewards[] facebookLoginRewards = new FacebookSigninRewards[0];
	//! The coins for completing the daily word, by day of the five-day streak
	public DailyReward[] dailyRewards = new DailyReward[0];
	//! The servers the game first asks (the Ribbit seeds); the server list they answer adds the others
	public string[] m_ServerEndpoints = new string[0];
	public string CurrentCity = "City_Shanghai";

	public event Action<State, State> OnDidBeginState;
	public event Action<State, State> OnDidExitState;
	public event Action OnEndlessWillBeReset;
	public event Action<ResourceMan.Context> OnEndlessWillStart;
	public event Action<bool> PauseCallback;

	public AuthenticatedSelnoRelter selnoRelter { get; private set; }
	public ConnectivityMonitor.IndicatorController OfflineIndicatorController { get; private set; }
	public State state { get; private set; }
	//! The back button's action, for the screen on top when it was set
	public backButtonDelegate BackButtonFN
	{
		get { return m_BackButtonFN; }
		set { m_BackButtonFN = value; m_BackButtonScreen = UIScreen.TopScreen; }
	}
	public bool BackButtonEnabled { get; set; }
	public int RunCount { get; set; }

	private bool m_SkipPauseOnNextResume;
	private backButtonDelegate m_BackButtonFN;
	private UIScreen m_BackButtonScreen;

	public static GameController GetInstanceOrPrefab()
	{
		return Instance;
	}

	public ThemeData GetActiveThemeData()
	{
		return activeTheme;
	}

	public bool HasInternet
	{
		get { return ConnectivityMonitor.Primary != null && ConnectivityMonitor.Primary.CurrentlyOnline; }
	}

	//! The first run teaches the controls; its last step (the tilt) marks the tutorial done.
	public bool tutorialComplete
	{
		get
		{
			int done;
			User.Instance.GetSetting("Tutorial_Tilt", out done);
			return done > 0;
		}
	}

	public bool hasFBLoggedInEver
	{
		get
		{
			bool ever;
			User.Instance.GetSetting("FacebookLoggedInEver", out ever);
			return ever;
		}
	}

	public string CurrentCharacter
	{
		get { return CharacterManager.Instance.CharacterName; }
	}

	public override void Awake()
	{
		base.Awake();
		BackButtonEnabled = true;
		selnoRelter = new AuthenticatedSelnoRelter();
		selnoRelter.endPointUrls = new List<string>(m_ServerEndpoints);
	}

	private void Start()
	{
		ConnectivityMonitor.Primary = ConnectivityMonitor.Instance.LinkSelnoRelter(selnoRelter).EnableRibbit();
		ConnectivityMonitor.Primary.OnSessionRequiresReauthentication = (relter, done) => SignIn(done);
		OfflineIndicatorController = new ConnectivityMonitor.IndicatorController(ConnectivityMonitor.Primary);
		OfflineIndicatorController.OnDisplayStatusChange += show => UI.Instance.DisplayPanel("OfflineIndicator", show);
		StartCoroutine(Boot());
	}

	//! The loading screen while the game signs in, reads the store catalogue and the bulletins; then the main menu.
	private IEnumerator Boot()
	{
		UI.Instance.BeginGame();
		bool signedIn = false;
		SignIn(ok => signedIn = true);
		while (!signedIn)
		{
			yield return null;
		}
		LoadingScreen.Instance.SetLoadingProgress(0.4f);

		GetStoreFronts catalogue = new GetStoreFronts();
		bool received = false;
		catalogue.selnorelRequestCompleteCallback = request => received = true;
		selnoRelter.Send(catalogue, k_BootOptions);
		while (!received)
		{
			yield return null;
		}
		UI.Instance.InitStore(StoreCatalogue(catalogue.selnorelResponse as GetStoreFrontsResponse));
		CharacterManager.Instance.InitCharacter(CharacterManager.Instance.CharacterIndex, false);
		MissionManager.Instance.GetFromServer();
		LoadingScreen.Instance.SetLoadingProgress(0.7f);

		SetState(State.Loading_Notifications);
		BulletinManager.Instance.RequestBulletins();
		LoadingScreen.Instance.SetLoadingProgress(1f);
		yield return new WaitForSecondsRealtime(0.6f);

		SetState(State.MainMenu);
		UI.Instance.LoadingEndCallback();
	}

	//! Signs the player in (a new player the first time), keeping the session for the requests that follow.
	private void SignIn(Action<bool> lDone)
	{
		string identifier;
		User.Instance.GetSetting(k_IdentifierKey, out identifier);
		AnonymousSignIn signIn = new AnonymousSignIn { Identifier = identifier };
		signIn.selnorelRequestCompleteCallback = request =>
		{
			AnonymousSignInResponse response = request.selnorelResponse as AnonymousSignInResponse;
			if (response != null)
			{
				selnoRelter.Session = response.Session;
				User.Instance.SetSetting(k_IdentifierKey, response.Identifier);
				User.Instance.SetSetting("AccountVersion", 1);
			}
			lDone(response != null);
		};
		selnoRelter.Send(signIn, k_BootOptions);
	}

	//! The catalogue the server sent, kept for the next start; offline, the one kept last time.
	private StoreFront[] StoreCatalogue(GetStoreFrontsResponse lResponse)
	{
		if (lResponse != null)
		{
			User.Instance.SetSetting(k_StoreCacheKey, lResponse.Serialise());
			return lResponse.StoreFronts;
		}
		string kept;
		User.Instance.GetSetting(k_StoreCacheKey, out kept);
		GetStoreFrontsResponse cached = Json.Deserialize(kept).ConvertObject() as GetStoreFrontsResponse;
		return cached != null ? cached.StoreFronts : null;
	}

	private void SetState(State lNewState)
	{
		State old = state;
		if (OnDidExitState != null)
		{
			OnDidExitState(old, lNewState);
		}
		state = lNewState;
		OfflineIndicatorController.IsInsideDisplayableZone = lNewState == State.MainMenu;
		if (OnDidBeginState != null)
		{
			OnDidBeginState(old, lNewState);
		}
	}

	//! The back button (Escape): the action a screen asked for, once, while that screen is on top, else the screen on top.
	private void Update()
	{
		CheckForResult();
		if (!Input.GetKeyDown(KeyCode.Escape) || !BackButtonEnabled)
		{
			return;
		}
		backButtonDelegate action = m_BackButtonScreen == UIScreen.TopScreen ? BackButtonFN : null;
		if (action != null)
		{
			BackButtonFN = null;
			action();
		}
		else if (UIScreen.TopScreen != null)
		{
			UIScreen.TopScreen.PressBackButton();
		}
	}

	//! Back from the background during a run shows the pause menu, unless an advert or a purchase was the reason.
	private void OnApplicationPause(bool lPaused)
	{
		if (PauseCallback != null)
		{
			PauseCallback(lPaused);
		}
		if (!lPaused && state == State.Endless)
		{
			if (m_SkipPauseOnNextResume)
			{
				m_SkipPauseOnNextResume = false;
			}
			else if (!PauseMenu.Instance.IsScreenActive)
			{
				PauseMenu.Instance.ShowMenu();
			}
		}
	}

	public void SkipPauseOnNextResume(bool lSkip = true)
	{
		m_SkipPauseOnNextResume = lSkip;
	}

	public void SetCameraBehaviour(string lBehaviour, object lOption)
	{
		CameraController.Instance.Behaviour = lBehaviour;
	}

	public void ResetTutorial()
	{
		User.Instance.SetSetting("Tutorial_Tilt", 0);
	}

	//! True when Facebook was joined before; the first join is remembered. Joined, the catalogue's Facebook items
	//! become the player's.
	public bool FacebookConnected()
	{
		bool before = hasFBLoggedInEver;
		User.Instance.SetSetting("FacebookLoggedInEver", true);
		foreach (StoreFront front in StoreManager.Instance.StoreFrontList ?? new StoreFront[0])
		{
			foreach (StoreItem item in Array.FindAll(front.Items, i => i.Costs.Length > 0 && i.Costs[0] is FacebookPackage))
			{
				StoreManager.Instance.Purchase(item);
			}
		}
		return before;
	}

	public IEnumerator RegisterForPushNotifications()
	{
		Debug.Log("[Push] Registering for push notifications");
		yield break;
	}

	//! Last week's rank on the weekly leaderboard, shown once a week.
	public void CheckCollectLeaderboard()
	{
		GetLastWeeksLeaderboardRank request = new GetLastWeeksLeaderboardRank();
		request.selnorelRequestCompleteCallback = answer =>
		{
			GetLastWeeksLeaderboardRankResponse rank = answer.selnorelResponse as GetLastWeeksLeaderboardRankResponse;
			int shownWeek;
			User.Instance.GetSetting("TopRunWeek", out shownWeek);
			if (rank != null && rank.Rank > 0 && rank.WeekNumber != shownWeek)
			{
				TopRunResults.Instance.ShowMenu(rank.OldScore, rank.WeekNumber, LeaderboardHelper.GetRankName(rank.OldScore));
			}
		};
		selnoRelter.Send(request);
	}

	// ---- The run: its track, the intro, the run, the death, the save me and the results ----

	//! The track of a run: built with its pools the first time, then the start piece and the pieces ahead laid afresh
	public IEnumerator FinishInitialisingTrack()
	{
		if (endlessController.builder == null)
		{
			YieldTimer timer = new YieldTimer(0.05f);
			yield return endlessController.Build(activeTheme, DecorationLevel.High, timer);
			yield return endlessController.CreatePools(timer);
		}
		endlessController.Reset();
		endlessController.SetQueueThemeContext(activeTheme.GetThemeContext(ThemeEnum.Day));
		int added = 0;
		endlessController.EnqueueStartTrack(ref added, endlessController.intialTransitionDistance);
		endlessController.UpdateLayersAhead(ref added);
	}

	public void GameIntro()
	{
		MissionManager.Instance.ResetSessionProgress();
		if (OnEndlessWillBeReset != null)
		{
			OnEndlessWillBeReset();
		}
	}

	//! The intro is over: the HUD shows and the runner runs
	public void StartEndless()
	{
		if (OnEndlessWillStart != null)
		{
			OnEndlessWillStart(activeTheme != null ? activeTheme.GetThemeContext(ThemeEnum.Day) : null);
		}
		SetState(State.Endless);
		HUDEndlessPage.Instance.ShowMenu();
		MiderelController.Instance.StartRunning();
	}

	//! The runner died: a flash, then the offer to save the run
	public void Death()
	{
		SetState(State.Death);
		UI.Instance.DisplayPanel("FlashDeath", true);
		Invoke("ShowSaveMe", 1f);
	}

	private void ShowSaveMe()
	{
		if (state == State.Death)
		{
			SaveMeScreen.Instance.ShowMenu();
		}
	}

	public void SaveMeResume()
	{
		SetState(State.Endless);
	}

	//! Once the save me has run out and the end of the run shows, the run's HUD goes: the results
	private void CheckForResult()
	{
		if (state == State.Death && !HUDEndlessPage.Instance.IsScreenActive && !SaveMeScreen.Instance.IsScreenActive)
		{
			HUDEndlessPage.Instance.EndGame();
			SetState(State.Result);
		}
	}

	public void RestartGame(UI.UICallback lTrackBuilt)
	{
		StartCoroutine(LeaveRun(lTrackBuilt));
	}

	public void ExitGame(UI.UICallback lTrackBuilt)
	{
		StartCoroutine(LeaveRun(lTrackBuilt));
	}

	//! Out of the run (time runs again if it was paused), the start of the track laid again behind the menu
	private IEnumerator LeaveRun(UI.UICallback lTrackBuilt)
	{
		Time.timeScale = 1f;
		if (HUDEndlessPage.Instance.IsScreenActive)
		{
			HUDEndlessPage.Instance.EndGame();
		}
		SetState(State.MainMenu);
		yield return FinishInitialisingTrack();
		lTrackBuilt();
	}
}
