using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// worlds for sale, ads, sharing, achievements, analytics: the services the game reaches through their stand-ins
public class MarketTests
{
	[Fact]
	public void AWorldForSaleStaysLockedWhenBillingAnswersUnpaidLeavesTheNextAlertWorkingAndStarsUnlockIt()
	{
		using (Game game = new Game())
		{
			game.Tap("ButtonPlay");
			game.TapAt(720, 540);
			game.TapAt(320, 540);
			Assert.Equal(Main.GS_POPUP_WORLD_BUY, Game.main.gameState & Main.GS_POPUP_WORLD_BUY);
			string show = game.session.Show();
			Assert.Contains("text TextStars: 6", show);
			Assert.Contains("text TextPrice: $0.99", show);
			game.Tap("ButtonBuy");
			Assert.Contains("GoogleIAB.purchaseProduct ppl.unity.lostcubes.world2: unpaid", game.log.ToString());
			Assert.Equal("unpaid: ppl.unity.lostcubes.world2", EtceteraAndroid.openAlert[1]);
			Assert.True(game.session.Alert("OK"));
			game.Wait(1);
			Assert.False(Game.main.userInfo.UserWorldData(1).unlocked);
			Assert.False(Game.main.userInfo.UserWorldData(1).paid);

			// the failed purchase leaves no popup bits behind: the next alert's OK is taken at once
			Game.main.userInfo.UserWorldData(0).SetStoryLevelStars(0, 3);
			game.session.Back();
			game.Wait(1);
			game.Tap("ButtonOptions");
			game.Tap("ButtonReset");
			Assert.True(game.session.Alert("OK"));
			game.Wait(1);
			Assert.Null(EtceteraAndroid.openAlert);
			Assert.Equal(0, Game.main.userInfo.UserWorldData(0).GetStoryLevelStars(0));
			game.session.Back();
			game.Wait(1);

			UserWorldData earth = Game.main.userInfo.UserWorldData(0);
			for (int level = 0; level < 2; level++)
			{
				earth.SetStoryLevelUnlocked(level, true);
				earth.SetStoryLevelStars(level, 3);
			}
			game.Tap("ButtonPlay");
			Assert.True(Game.main.userInfo.UserWorldData(1).unlocked);
			Assert.Equal(AchievementManager.UNLOCK_WORLD2, Game.main.userInfo.achievementUnlock & AchievementManager.UNLOCK_WORLD2);
		}
	}

	[Fact]
	public void AdsAskedAtTheirPlacementsShowTheHouseBannerAndStopWhenRemoved()
	{
		using (Game game = new Game())
		{
			Assert.Contains("RequestAndDisplayInterstitial(0) no ad", game.log.ToString());
			Device.aspectRatio = ASPECT_RATIO.RATIO4_3;
			game.Tap("ButtonPlay");
			Assert.NotNull(game.Find("AdBanner(Clone)"));
			game.Tap("AdBanner(Clone)");
			Assert.Equal(Main.URL_FACEBOOK, Application.openedURLs.Last());
			game.Tap("ButtonBack(Clone)");
			Assert.Null(game.Find("AdBanner(Clone)"));

			Game.main.userInfo.conclusionInterstitialCounter = 1;
			Game.main.userInfo.tutorialId = -1;
			StoryTests.OpenLevel(game, 1);
			StoryTests.SolveRows(game);
			Assert.Contains("RequestAndDisplayInterstitial(3) no ad", game.log.ToString());
			Assert.Equal(Game.main.gameConfig.conclusionInterstitial, Game.main.userInfo.conclusionInterstitialCounter);

			Game.main.userInfo.adRemoved = true;
			game.Tap("ButtonStageSelect");
			game.Tap("ButtonBack(Clone)");
			game.Tap("ButtonBack(Clone)");
			int asked = game.log.ToString().Split('\n').Count(l => l.Contains("AdsManager:"));
			game.Tap("ButtonPlay");
			Assert.Null(game.Find("AdBanner(Clone)"));
			Assert.Equal(asked, game.log.ToString().Split('\n').Count(l => l.Contains("AdsManager:")));
		}
	}

	[Fact]
	public void SharingAndSignInThroughTheHiddenSocialButtonsAreRefusedWithoutAnAccount()
	{
		using (Game game = new Game())
		{
			// the hidden switches keep their empty bounds at the world's origin, where a tap still reaches them
			game.TapAt(0, 0);
			string log = game.log.ToString();
			Assert.Contains("PPLGameCenterManager:Init() authenticated:False", log);
			Assert.Contains("FacebookUtility:login() signed in:False", log);
			Assert.Contains("TwitterUtility:login() signed in:False", log);

			Game.main.userInfo.tutorialId = -1;
			StoryTests.OpenLevel(game, 1);
			StoryTests.SolveRows(game);
			Vector3 origin = Vector3.zero - LostCubes.Host.HostSession.CameraPosition;
			game.TapAt(origin.x, origin.y);
			log = game.log.ToString();
			Assert.Contains("SocialManager: Facebook post refused, not signed in", log);
			Assert.Contains("TwitterAndroid.postStatusUpdate refused, not logged in", log);
			Assert.Contains("PopupManager.onTwitterPostFailed", log);
			Assert.Equal(0u, Game.main.gameState & Main.GS_WAIT_FOR_SERVER);
		}
	}

	[Fact]
	public void AchievementsAnalyticsAndNotificationsReachTheirServices()
	{
		using (Game game = new Game())
		{
			Assert.Contains("NotificationManager:Init(LostCubesForAndroid)", game.log.ToString());
			Game.main.userInfo.tutorialId = -1;
			StoryTests.OpenLevel(game, 1);
			StoryTests.SolveRows(game);
			Assert.Contains("FlurryAndroid.logEvent CompleteLevel", game.log.ToString());
			Assert.NotEqual(0u, Game.main.userInfo.achievementStoryMode);
			Assert.Contains("<achievementStoryMode>" + Game.main.userInfo.achievementStoryMode + "</achievementStoryMode>",
				File.ReadAllText(Path.Combine(game.user, "UserInfo.xml")));

			game.session.Pause(true);
			game.session.Pause(false);
			string log = game.log.ToString();
			Assert.True(log.LastIndexOf("FlurryAndroid.onStartSession") > log.LastIndexOf("FlurryAndroid.onEndSession"));
			Assert.Contains("FlurryAndroid.onEndSession", log);
		}
	}
}
