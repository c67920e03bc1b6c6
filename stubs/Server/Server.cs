// Stand-in for the game's server (a SelnoRel cluster): answers the client SDK's JSON batches in-process, from its own
// state (players, sessions, scores, gifts, friend challenges, ghosts) and the data files in Data/ (ServerData/ at run time).
// The state outlives a start, as the server outlives its clients: it is kept in ServerData/state.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EvneDor;
using EvneDor.Bulletin.Core;
using EvneDor.Facebook.SignIn;
using EvneDor.GenericConfiguration.Core;
using EvneDor.GeoIP.GeoLocation;
using EvneDor.Leaderboards.Standard;
using EvneDor.MiderelTrollRace2.Challenge;
using EvneDor.MiderelTrollRace2.EventChallengeLeaderboards;
using EvneDor.MiderelTrollRace2.FriendChallenge;
using EvneDor.MiderelTrollRace2.FriendChase;
using EvneDor.MiderelTrollRace2.FriendInteraction;
using EvneDor.MiderelTrollRace2.GhostHack;
using EvneDor.MiderelTrollRace2.Gifting;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.MiderelTrollRace2.MysteryBox;
using EvneDor.Ribbit.LoadBalancing;
using EvneDor.SignIn.Request;
using EvneDor.Store.Core;
using EvneDor.Store.RewardCode;
using EvneDor.UserAccount.Common;
using MiniJSON;
using Ranked = EvneDor.Leaderboards.Ranked;
using Daily = EvneDor.MiderelTrollRace2.DailyChallenge;

public static class Server
{
	const long Day = 24L * 60 * 60 * 1000;

	// Off, no endpoint answers: the client sees the network down.
	public static bool Online = true;
	// How far the server's clock runs ahead of this machine's: SERVER_DAYS_AHEAD days at start (7: a week later); a test sets it.
	public static TimeSpan ClockOffset = TimeSpan.FromDays(double.Parse(Environment.GetEnvironmentVariable("SERVER_DAYS_AHEAD") ?? "0", CultureInfo.InvariantCulture));

	class Player : SelnoRelObject
	{
		public string Identifier, DisplayName, ImageUrl, FacebookId;
	}

	class Refusal : Exception
	{
		public readonly SelnoRelError Error;

		public Refusal(SelnoRelError error) { Error = error; }
	}

	static Dictionary<string, object> s_Config, s_Bulletins, s_Challenges, s_Codes;
	static StoreFront[] s_Store;
	static readonly Dictionary<string, Player> s_Players = new Dictionary<string, Player>();
	static readonly Dictionary<string, Player> s_Sessions = new Dictionary<string, Player>();
	// The best score per player, under "key" (all time) and "key@week".
	static readonly Dictionary<string, Dictionary<Player, int>> s_Scores = new Dictionary<string, Dictionary<Player, int>>();
	// Runs per "player@week", and the runs a player has seen of a friend, per "player>friend@week".
	static readonly Dictionary<string, int> s_Runs = new Dictionary<string, int>();
	static readonly List<GiftBulletin> s_Gifts = new List<GiftBulletin>();
	static readonly List<FriendChallenge> s_FriendChallenges = new List<FriendChallenge>();
	static readonly Dictionary<string, string[]> s_Ghosts = new Dictionary<string, string[]>();
	static long s_LastId;
	static string s_Saved;
	// Whether the batch being answered has counted its run: a run's submits come in one batch (three, in the China build).
	static bool s_RunCounted;

	static string StatePath { get { return Path.Combine(AppContext.BaseDirectory, "ServerData", "state.json"); } }

	// Forgets every player and what they did (its state file too), and reads the data files again.
	public static void Reset()
	{
		s_Config = null;
		s_Saved = null;
		File.Delete(StatePath);
		s_Players.Clear();
		s_Sessions.Clear();
		s_Scores.Clear();
		s_Runs.Clear();
		s_Gifts.Clear();
		s_FriendChallenges.Clear();
		s_Ghosts.Clear();
		Online = true;
		ClockOffset = TimeSpan.Zero;
	}

	static object Read(string file)
	{
		return Json.Deserialize(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData", file)));
	}

	static void Load()
	{
		if (s_Config != null)
		{
			return;
		}
		s_Config = (Dictionary<string, object>)Read("config.json");
		s_Bulletins = (Dictionary<string, object>)Read("bulletins.json");
		s_Challenges = (Dictionary<string, object>)Read("challenges.json");
		s_Codes = (Dictionary<string, object>)Read("rewardcodes.json");
		var store = new List<StoreFront>();
		foreach (KeyValuePair<string, object> front in (Dictionary<string, object>)Read("store.json"))
		{
			var items = new List<StoreItem>();
			foreach (List<object> item in (List<object>)front.Value)
			{
				items.Add(new StoreItem
				{
					ItemId = Convert.ToInt32(item[0]), Name = (string)item[1], ItemEnabled = true,
					Costs = new[] { Package<StoreCostPackage>((string)item[2]) },
					Rewards = item.Skip(3).Select(r => Package<StoreRewardPackage>((string)r)).ToArray()
				});
			}
			store.Add(new StoreFront { Name = front.Key, Items = items.ToArray() });
		}
		s_Store = store.ToArray();
		if (File.Exists(StatePath))
		{
			Restore((Dictionary<string, object>)Json.Deserialize(s_Saved = File.ReadAllText(StatePath)));
			return;
		}
		foreach (Dictionary<string, object> seed in ((List<object>)Read("users.json")).Cast<Dictionary<string, object>>())
		{
			Player friend = NewPlayer((string)seed["Identifier"], (string)seed["DisplayName"]);
			friend.ImageUrl = (string)seed["ImageUrl"];
			foreach (KeyValuePair<string, object> score in (Dictionary<string, object>)seed["Scores"])
			{
				Submit(friend, score.Key, Convert.ToInt32(score.Value), false, false);
			}
		}
	}

	// "CoinPackage 500", "ItemReferenceReward RonCharacter_Agent Gear": a package class of the game or the SDK, its fields in order.
	static T Package<T>(string text) where T : SelnoRelObject
	{
		string[] parts = text.Split(' ');
		Type type = EvneDorTools.FindType("EvneDor.MiderelTrollRace2.StoreItems." + parts[0]) ?? EvneDorTools.FindType("EvneDor.Store.Core." + parts[0]);
		var json = new Dictionary<string, object> { { "$classname", type.FullName } };
		List<System.Reflection.FieldInfo> fields = EvneDorTools.Fields(type);
		for (int i = 1; i < parts.Length; i++)
		{
			json[fields[i - 1].Name] = long.TryParse(parts[i], out long n) ? (object)n : parts[i];
		}
		return (T)json.ConvertObject();
	}

	static T Make<T>(object json) where T : SelnoRelObject
	{
		return (T)EvneDorTools.Rebuild((Dictionary<string, object>)json, typeof(T));
	}

	static List<object> List(Dictionary<string, object> json, string key)
	{
		return SafeDeserialisation.GetValueOrDefault<List<object>>(json, key) ?? new List<object>();
	}

	// The answer to a batch from that endpoint, or null when it cannot be reached.
	public static string Handle(string url, string text)
	{
		Load();
		if (!Online || !List(s_Config, "Endpoints").Contains(url))
		{
			return null;
		}
		var batch = Json.Deserialize(text) as Dictionary<string, object>;
		string session = SafeDeserialisation.GetValueOrDefault<string>(batch, "Session");
		var answers = new List<object>();
		s_RunCounted = false;
		foreach (object json in List(batch, "Requests"))
		{
			SelnoRelObject answer;
			try
			{
				var request = json.ConvertObject() as SelnoRelRequest;
				if ((bool)s_Config["DownForMaintenance"] && !(request is GetServerList))
				{
					throw new Refusal(new DownForMaintenanceError { message = "The server is down for maintenance." });
				}
				answer = Answer(request, session);
			}
			catch (Refusal refusal)
			{
				answer = refusal.Error;
			}
			answers.Add(EvneDorTools.Plain(answer));
		}
		Save();
		return Json.Serialize(new Dictionary<string, object> { { "RequiredClientVersion", s_Config["RequiredClientVersion"] }, { "Responses", answers } });
	}

	static SelnoRelResponse Answer(SelnoRelRequest request, string session)
	{
		long now = Now();
		switch (request)
		{
			case null:
				throw new Refusal(new SelnoRelError { message = "Unknown request." });
			case GetServerList _:
				return new GetServerListResponse { serverList = List(s_Config, "Endpoints").Cast<string>().ToArray(), dateTime = now };
			case AnonymousSignIn signIn:
				return SignIn(signIn);
			case GetStoreFronts _:
				return new GetStoreFrontsResponse { StoreFronts = s_Store };
			case GetGenericConfiguration _:
				return new GetGenericConfigurationResponse { Elements = (Dictionary<string, object>)s_Config["Elements"] };
			case GetRegionInformation region:
				return Region(region.LanguageCode);
			case MysteryBoxRequest _:
				return Make<MysteryBoxResponse>(s_Config["MysteryBox"]);
			case RedeemRewardCode code:
				return Redeem(code.RewardCode);
			case GetActiveBulletins active:
				return new GetActiveBulletinsResponse { Bulletins = Bulletins(now + active.DebugTimeOffset, active.LocalTimeOffset, session) };
			case GetDebugBulletins debug:
				return new GetActiveBulletinsResponse { Bulletins = DebugBulletins(debug.DebugDocumentName, now) };
			case Daily.DailyChallengeRequest daily:
				return DailyWord(now + daily.TimeZoneOffset);
			case DailyChallengeRequest _:
				return new ChallengeResponse { m_Challenges = DailyChallenges(now / Day) };
			case EventChallengeRequest _:
				return new ChallengeResponse { m_Challenges = EventChallenges(now) };
		}
		Player me = Me(session);
		switch (request)
		{
			case SubmitChallengeLeaderboardEntry entry:
				Submit(me, "Challenge" + entry.ChallengeId, entry.Score, entry.Ascending, false);
				return new SelnoRelResponse();
			case EvneDor.Leaderboards.Standard.SubmitScore score:
				Submit(me, score.LeaderboardKey, score.Score, score.Ascending, !s_RunCounted);
				s_RunCounted = true;
				// The China build sends its bests to the weekly board alone: they are the player's best score too (the gift list, the chase).
				if (score.LeaderboardKey == (string)s_Config["WeeklyLeaderboardKey"])
				{
					Submit(me, (string)s_Config["ChaseLeaderboardKey"], score.Score, score.Ascending, false);
				}
				return new SelnoRelResponse();
			case GetChallengeLeaderboard board:
				var challengeBoard = new GetChallengeLeaderboardResponse();
				Board(challengeBoard, board, "Challenge" + board.ChallengeId, s_Players.Values, me, false);
				challengeBoard.FirstEntryPosition = challengeBoard.Entries.Length == 0 ? 0 : Ranking("Challenge" + board.ChallengeId, board.Ascending, s_Players.Values).FindIndex(p => p.Key.Identifier == challengeBoard.Entries[0].User.Identifier) + 1;
				return challengeBoard;
			case EvneDor.Leaderboards.Friend.GetFriendLeaderboard board:
				return Board(new GetLeaderboardResponse(), board, board.LeaderboardKey, s_Players.Values, me, false);
			case Ranked.GetRankedLeaderboard board:
				return Board(new GetLeaderboardResponse(), board, board.LeaderboardKey + "@" + Week(now), s_Players.Values, me, true);
			case GetLeaderboard board:
				return Board(new GetLeaderboardResponse(), board, board.LeaderboardKey, s_Players.Values, me, false);
			case Ranked.GetRanksList _:
				Ranked.LeaderboardRank[] ranks = List(s_Config, "Ranks").Select(Make<Ranked.LeaderboardRank>).ToArray();
				int week = Week(now);
				return request is GetRanksList ? new WeeklyRankedLeaderboardResponse { Ranks = ranks, WeekNumber = week, CurrentWeekEndTime = WeekStart(week + 1) } : new Ranked.GetRankedLeaderboardResponse { Ranks = ranks };
			case GetLastWeeksLeaderboardRank _:
				string lastWeek = (string)s_Config["WeeklyLeaderboardKey"] + "@" + (Week(now) - 1);
				int rank = Ranking(lastWeek, false, s_Players.Values).FindIndex(p => p.Key == me) + 1;
				return new GetLastWeeksLeaderboardRankResponse { Rank = rank, WeekNumber = Week(now) - 1, OldScore = rank == 0 ? 0 : s_Scores[lastWeek][me] };
			case GetFriendRaceCounts _:
				return new GetFriendRaceCountsResponse { FriendCounters = Friends(me).Select(f => new FriendRunCounter { User = Info(f), Count = Runs(f.Identifier + "@" + Week(now)) - Runs(me.Identifier + ">" + f.Identifier + "@" + Week(now)) }).ToArray() };
			case CollectFriendRaceCount collect:
				foreach (string friend in collect.Identifiers ?? new string[0])
				{
					s_Runs[me.Identifier + ">" + friend + "@" + Week(now)] = Runs(friend + "@" + Week(now));
				}
				return new SelnoRelResponse();
			case GetFriendChaseStream chase:
				string chaseKey = (string)s_Config["ChaseLeaderboardKey"];
				return new GetFriendChaseStreamResponse
				{
					FriendChaseScores = Ranking(chaseKey, true, Friends(me)).Where(p => p.Value > chase.Score).Take(chase.FriendBuffer > 0 ? chase.FriendBuffer : 10)
						.Select(p => new FriendChaseScore { Score = p.Value, DisplayName = p.Key.DisplayName, ImageUrl = ImageUrl(p.Key) }).ToArray()
				};
			case SendGift gift:
				Player target = Find(gift.TargetIdentifier);
				long id = ++s_LastId;
				s_Gifts.Add(new GiftBulletin
				{
					UniqueIdentifier = id, Identifier = "Gift" + id, GiftType = gift.GiftType, Quantity = gift.Quantity, Sender = Info(me),
					TargetUserIdentifier = target.Identifier, SourceUserIdentifier = me.Identifier, SentTimestamp = now
				});
				return new SelnoRelResponse();
			case PokeFriend poke:
				Find(poke.Identifier);
				return new SelnoRelResponse();
			case ConnectFacebook facebook:
				return ConnectFacebook(me, facebook);
			case ProposeFriendChallenge propose:
				s_FriendChallenges.Add(new FriendChallenge
				{
					ChallengeId = ++s_LastId, Challenger = Info(me), Challengee = Info(Find(propose.TargetIdentifier)),
					LeaderboardType = propose.LeaderboardType, Result = propose.Result, State = "Proposed"
				});
				return new SelnoRelResponse();
			case GetFriendChallenges _:
				return new GetFriendChallengesResponse { FriendChallenges = s_FriendChallenges.Where(c => c.State != "Acknowledged" && (c.Challenger.Identifier == me.Identifier || c.Challengee.Identifier == me.Identifier)).ToArray() };
			case AttemptFriendChallenge attempt:
				Challenge(attempt.ChallengeId, me, false, "Proposed").State = "Attempted";
				return new SelnoRelResponse();
			case CompleteFriendChallenge complete:
				FriendChallenge challenge = Challenge(complete.ChallengeId, me, false, "Proposed", "Attempted");
				challenge.State = complete.Result > challenge.Result ? "Beaten" : "Failed";
				return new SelnoRelResponse();
			case AcknowledgeCompletedFriendChallenge acknowledge:
				Challenge(acknowledge.ChallengeId, me, true, "Beaten", "Failed").State = "Acknowledged";
				return new SelnoRelResponse();
			case SubmitGhostHack ghost:
				s_Ghosts[ghost.TrackIdentifier + "@" + me.Identifier] = new[] { ghost.FacebookId, ghost.GhostKey };
				return new SelnoRelResponse();
			case RetrieveGhostHack retrieve:
				string[][] ghosts = Friends(me).Select(f => s_Ghosts.TryGetValue(retrieve.TrackIdentifier + "@" + f.Identifier, out string[] g) ? g : null).Where(g => g != null).ToArray();
				return new RetrieveGhostHackResponse { FacebookIds = ghosts.Select(g => g[0]).ToArray(), GhostKeys = ghosts.Select(g => g[1]).ToArray() };
		}
		throw new Refusal(new SelnoRelError { message = "Unknown request: " + request.GetType().FullName });
	}

	// Writes the state when it has changed.
	static void Save()
	{
		var state = new Dictionary<string, object>
		{
			{ "LastId", s_LastId }, { "Players", s_Players.Values }, { "Sessions", s_Sessions.ToDictionary(s => s.Key, s => s.Value.Identifier) },
			{ "Scores", s_Scores.ToDictionary(b => b.Key, b => b.Value.ToDictionary(s => s.Key.Identifier, s => s.Value)) },
			{ "Runs", s_Runs }, { "Gifts", s_Gifts }, { "FriendChallenges", s_FriendChallenges }, { "Ghosts", s_Ghosts }
		};
		string text = Json.Serialize(EvneDorTools.Plain(state));
		if (text != s_Saved)
		{
			File.WriteAllText(StatePath, s_Saved = text);
		}
	}

	static void Restore(Dictionary<string, object> state)
	{
		s_LastId = Convert.ToInt64(state["LastId"]);
		foreach (Player player in List(state, "Players").Select(Make<Player>))
		{
			s_Players[player.Identifier] = player;
		}
		foreach (KeyValuePair<string, object> session in (Dictionary<string, object>)state["Sessions"])
		{
			s_Sessions[session.Key] = s_Players[(string)session.Value];
		}
		foreach (KeyValuePair<string, object> board in (Dictionary<string, object>)state["Scores"])
		{
			s_Scores[board.Key] = ((Dictionary<string, object>)board.Value).ToDictionary(s => s_Players[s.Key], s => Convert.ToInt32(s.Value));
		}
		foreach (KeyValuePair<string, object> runs in (Dictionary<string, object>)state["Runs"])
		{
			s_Runs[runs.Key] = Convert.ToInt32(runs.Value);
		}
		s_Gifts.AddRange(List(state, "Gifts").Select(Make<GiftBulletin>));
		s_FriendChallenges.AddRange(List(state, "FriendChallenges").Select(Make<FriendChallenge>));
		foreach (KeyValuePair<string, object> ghost in (Dictionary<string, object>)state["Ghosts"])
		{
			s_Ghosts[ghost.Key] = ((List<object>)ghost.Value).Cast<string>().ToArray();
		}
	}

	static long Now() { return (DateTimeOffset.UtcNow + ClockOffset).ToUnixTimeMilliseconds(); }

	// Weeks from Monday to Monday (the epoch was a Thursday).
	static int Week(long time) { return (int)((time / Day + 3) / 7); }

	static long WeekStart(int week) { return (week * 7L - 3) * Day; }

	static int Runs(string key) { return s_Runs.TryGetValue(key, out int n) ? n : 0; }

	static Player NewPlayer(string identifier, string name)
	{
		var player = new Player { Identifier = identifier, DisplayName = name, ImageUrl = "" };
		s_Players[identifier] = player;
		return player;
	}

	static Player Me(string session)
	{
		if (session == null || !s_Sessions.TryGetValue(session, out Player me))
		{
			throw new Refusal(new SessionAuthenticationError { message = "No valid session: sign in again." });
		}
		return me;
	}

	static Player Find(string identifier)
	{
		if (identifier == null || !s_Players.TryGetValue(identifier, out Player player))
		{
			throw new Refusal(new SelnoRelError { message = "No such player: " + identifier });
		}
		return player;
	}

	// Every other player is a friend: the seeded ones and those signed in here.
	static IEnumerable<Player> Friends(Player me) { return s_Players.Values.Where(p => p != me); }

	static BasicSocialUserInformation Info(Player p)
	{
		return new BasicSocialUserInformation { Identifier = p.Identifier, DisplayName = p.DisplayName, ImageUrl = ImageUrl(p) };
	}

	// A player's picture: a file beside the server's data (a blank avatar unless the player has one), as a URL.
	static string ImageUrl(Player p)
	{
		return "file://" + Path.Combine(AppContext.BaseDirectory, "ServerData", string.IsNullOrEmpty(p.ImageUrl) ? "avatar.png" : p.ImageUrl);
	}

	static AnonymousSignInResponse SignIn(AnonymousSignIn signIn)
	{
		long id = ++s_LastId;
		if (signIn.Identifier == null || !s_Players.TryGetValue(signIn.Identifier, out Player player))
		{
			player = NewPlayer("player-" + id, "Player " + id);
		}
		player.DisplayName = signIn.DisplayName ?? player.DisplayName;
		string session = Guid.NewGuid().ToString("N");
		s_Sessions[session] = player;
		return new AnonymousSignInResponse { Identifier = player.Identifier, DisplayName = player.DisplayName, Session = session };
	}

	static ConnectFacebookResponse ConnectFacebook(Player me, ConnectFacebook facebook)
	{
		Player joined = s_Players.Values.FirstOrDefault(p => p.FacebookId == facebook.UserId);
		if (joined == null && string.IsNullOrEmpty(facebook.AccessToken))
		{
			throw new Refusal(new SelnoRelError { message = "This Facebook user needs an access token to join." });
		}
		if (joined == null)
		{
			me.FacebookId = facebook.UserId;
			joined = me;
		}
		return new ConnectFacebookResponse { DisplayName = joined.DisplayName, NewAccessToken = Guid.NewGuid().ToString("N"), ExistingIdentifier = joined.Identifier };
	}

	static GetRegionInformationResponse Region(string language)
	{
		var region = (Dictionary<string, object>)s_Config["Region"];
		var names = (Dictionary<string, object>)region["Names"];
		var localised = (List<object>)(language != null && names.ContainsKey(language) ? names[language] : names["en"]);
		return new GetRegionInformationResponse
		{
			CountryIsoCode = (string)region["CountryIsoCode"], ContinentIsoCode = (string)region["ContinentIsoCode"],
			CountryLocalisedName = (string)localised[0], ContinentLocalisedName = (string)localised[1]
		};
	}

	static StoreItem FindItem(string reference)
	{
		string[] parts = reference.Split('/');
		StoreFront front = s_Store.FirstOrDefault(f => f.Name == parts[0]);
		return front == null ? null : front.Items.FirstOrDefault(i => i.Name == parts[1]);
	}

	static RedeemRewardCodeResponse Redeem(string code)
	{
		if (code == null || !s_Codes.ContainsKey(code))
		{
			throw new Refusal(new NoSuchRewardCode { message = "No such reward code: " + code });
		}
		return new RedeemRewardCodeResponse { RewardItems = ((List<object>)s_Codes[code]).Select(r => FindItem((string)r)).ToArray() };
	}

	static void Submit(Player player, string key, int score, bool ascending, bool run)
	{
		int week = Week(Now());
		foreach (string board in new[] { key, key + "@" + week })
		{
			if (!s_Scores.TryGetValue(board, out Dictionary<Player, int> scores))
			{
				s_Scores[board] = scores = new Dictionary<Player, int>();
			}
			if (!scores.TryGetValue(player, out int best) || (ascending ? score < best : score > best))
			{
				scores[player] = score;
			}
		}
		if (run)
		{
			s_Runs[player.Identifier + "@" + week] = Runs(player.Identifier + "@" + week) + 1;
		}
	}

	// The players of that board in order, best first.
	static List<KeyValuePair<Player, int>> Ranking(string key, bool ascending, IEnumerable<Player> players)
	{
		if (key == null || !s_Scores.TryGetValue(key, out Dictionary<Player, int> scores))
		{
			return new List<KeyValuePair<Player, int>>();
		}
		var ranked = players.Where(scores.ContainsKey).Select(p => new KeyValuePair<Player, int>(p, scores[p]));
		return (ascending ? ranked.OrderBy(p => p.Value) : ranked.OrderByDescending(p => p.Value)).ThenBy(p => p.Key.DisplayName, StringComparer.Ordinal).ToList();
	}

	// The entries around the player, UserBuffer each side (10 when not given); ranked boards name the rank reached.
	static GetLeaderboardResponse Board(GetLeaderboardResponse answer, GetLeaderboard request, string key, IEnumerable<Player> players, Player me, bool decorated)
	{
		List<KeyValuePair<Player, int>> ranking = Ranking(key, request.Ascending, players);
		int mine = ranking.FindIndex(p => p.Key == me);
		int buffer = request.UserBuffer > 0 ? request.UserBuffer : 10;
		int first = Math.Max(0, mine - buffer);
		answer.PersonalPositionEstimate = mine + 1;
		answer.Entries = ranking.Skip(first).Take(buffer * 2 + 1).Select(p =>
		{
			LeaderboardEntry entry = decorated ? new DecoratedLeaderboardEntry { MedalType = RankName(p.Value) } : new LeaderboardEntry();
			entry.User = Info(p.Key);
			entry.Score = p.Value;
			entry.IsMe = p.Key == me;
			return entry;
		}).ToArray();
		return answer;
	}

	static string RankName(int score)
	{
		var ranks = List(s_Config, "Ranks").Cast<Dictionary<string, object>>();
		return (string)ranks.Last(r => score >= (long)r["MinimumScore"])["Name"];
	}

	static Bulletin Stamp(Dictionary<string, object> data, long start, long end, long unique, string identifier)
	{
		var json = new Dictionary<string, object>(data) { ["StartTimestamp"] = start, ["EndTimestamp"] = end, ["UniqueIdentifier"] = unique, ["Identifier"] = identifier };
		if (json.TryGetValue("RewardItem", out object item) && item is string reference)
		{
			json["RewardItem"] = FindItem(reference);
		}
		if (json.TryGetValue("OldCosts", out object costs) && costs is List<object> list)
		{
			json["OldCosts"] = list.Select(c => Package<StoreCostPackage>((string)c)).ToList();
		}
		return Make<Bulletin>(EvneDorTools.Plain(json));
	}

	// The daily event of the player's day (from their midnight), this week's sales, and the gifts sent to the player.
	static Bulletin[] Bulletins(long now, long localOffset, string session)
	{
		var bulletins = new List<Bulletin>();
		List<object> events = List(s_Bulletins, "DailyEvents");
		long day = (now + localOffset) / Day;
		if (events.Count > 0)
		{
			var daily = new Dictionary<string, object>((Dictionary<string, object>)events[(int)(day % events.Count)]) { ["EventDay"] = (int)SelnoRelTime.EpochToDateTime(day * Day).DayOfWeek };
			bulletins.Add(Stamp(daily, day * Day - localOffset, (day + 1) * Day - localOffset, day, "DailyEvent" + day));
		}
		int week = Week(now);
		List<object> sales = List(s_Bulletins, "Sales");
		for (int i = 0; i < sales.Count; i++)
		{
			var sale = (Dictionary<string, object>)sales[i];
			bulletins.Add(Stamp(sale, WeekStart(week), WeekStart(week + 1), week * 100L + i, sale["Identifier"] + "_" + week));
		}
		if (session != null && s_Sessions.TryGetValue(session, out Player me))
		{
			bulletins.AddRange(s_Gifts.Where(g => g.TargetUserIdentifier == me.Identifier));
		}
		return bulletins.ToArray();
	}

	// A named document of bulletins, all active for a day from now.
	static Bulletin[] DebugBulletins(string name, long now)
	{
		var documents = (Dictionary<string, object>)s_Bulletins["Debug"];
		if (name == null || !documents.ContainsKey(name))
		{
			throw new Refusal(new SelnoRelError { message = "No such debug document: " + name });
		}
		var list = (List<object>)documents[name];
		return list.Select((b, i) => Stamp((Dictionary<string, object>)b, now, now + Day, ++s_LastId, name + i)).ToArray();
	}

	// The word of the player's day, and the seconds left until their midnight.
	static Daily.DailyChallengeResponse DailyWord(long localTime)
	{
		DateTime local = SelnoRelTime.EpochToDateTime(localTime);
		List<object> words = List(s_Config, "DailyWords");
		return new Daily.DailyChallengeResponse
		{
			DayOfYear = local.DayOfYear, DailyWord = (string)words[local.DayOfYear % words.Count],
			SecondsRemaining = (int)(local.Date.AddDays(1) - local).TotalSeconds
		};
	}

	// Three of the pool a day, in turn.
	static SelnorelChallengeBasic[] DailyChallenges(long day)
	{
		List<object> pool = List(s_Challenges, "Daily");
		return Enumerable.Range(0, Math.Min(3, pool.Count)).Select(i => (SelnorelChallengeBasic)Make<SelnorelChallengeDaily>(pool[(int)((day * 3 + i) % pool.Count)])).ToArray();
	}

	// The event challenges, each running this week.
	static SelnorelChallengeBasic[] EventChallenges(long now)
	{
		int week = Week(now);
		return List(s_Challenges, "Event").Select(c =>
		{
			SelnorelEventChallenge challenge = Make<SelnorelEventChallenge>(c);
			challenge.m_StartDate = SelnoRelTime.EpochToDateTime(WeekStart(week)).ToString(SelnorelEventChallenge.DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
			challenge.m_EndDate = SelnoRelTime.EpochToDateTime(WeekStart(week + 1)).ToString(SelnorelEventChallenge.DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
			return (SelnorelChallengeBasic)challenge;
		}).ToArray();
	}

	// A friend challenge that the player takes part in (as its challenger, or else as its challengee) in one of those states.
	static FriendChallenge Challenge(long id, Player me, bool challenger, params string[] states)
	{
		FriendChallenge challenge = s_FriendChallenges.FirstOrDefault(c => c.ChallengeId == id);
		if (challenge == null || (challenger ? challenge.Challenger : challenge.Challengee).Identifier != me.Identifier || !states.Contains(challenge.State))
		{
			throw new Refusal(new SelnoRelError { message = "No such friend challenge for this player in that state: " + id });
		}
		return challenge;
	}
}
