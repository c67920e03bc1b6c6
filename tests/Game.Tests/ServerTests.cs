using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.RewardCode;
using UnityEngine;
using Xunit;

// Server calls through the client SDK stand-in and the in-process server stand-in, answered on a later frame.
public class ServerTests : SceneTest
{
	[Fact]
	public void TheConnectivityMonitorFollowsTheServerAndARequestNotAskingForNetworkErrorsWaitsForItsAnswer()
	{
		var relter = new AuthenticatedSelnoRelter { endPointUrls = new List<string> { "local://server" } };
		ConnectivityMonitor.SelnoRelterLink link = ConnectivityMonitor.Instance.LinkSelnoRelter(relter).EnableRibbit();
		Wait(0.2f);
		Assert.True(link.CurrentlyOnline);
		// Once linked and online, the monitor has added a second endpoint.
		Assert.Contains("local://server-2", relter.endPointUrls);

		Server.Online = false;
		var plain = new RedeemRewardCode { RewardCode = "MIDERELTROLL" };
		var flagged = new RedeemRewardCode { RewardCode = "MIDERELTROLL" };
		relter.Send(plain);
		// Only the flagged request fails straight away with a network error. The plain one waits
		// for the server.
		relter.Send(flagged, new BasicSelnoRelter.Options { networkErrorAsSelnoRelError = true });
		int called = 0;
		// Callbacks set after Send still fire, because answers come on a later frame.
		plain.selnorelRequestCompleteCallback = flagged.selnorelRequestCompleteCallback = r => called++;
		EngineLoop.RunFrames(1);
		// Only the flagged request's callback has run so far.
		Assert.Equal(1, called);
		Assert.IsType<SelnorelNetworkAccessError>(flagged.selnorelError);
		Assert.False(link.CurrentlyOnline);

		Server.Online = true;
		// Once the server is back, the link is online again within 31 s and the plain request gets
		// its answer.
		Wait(31f);
		Assert.True(link.CurrentlyOnline);
		Assert.Equal(2, called);
		Assert.IsType<RedeemRewardCodeResponse>(plain.selnorelResponse);
		// The endpoint list keeps exactly two entries, with no duplicate added on reconnect.
		Assert.Equal(new[] { "local://server", "local://server-2" }, relter.endPointUrls);
	}
}
