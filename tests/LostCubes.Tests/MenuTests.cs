using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
	[Fact]
	public void PlayShowsThreePlanetsWithTheirLocksAndMovesBetweenWorlds()
	{
		using (Game game = new Game())
		{
			game.Tap("ButtonPlay");
			Assert.Equal(Main.GS_MENU_WORLD_STORY, Game.main.gameState);
			Assert.Equal(3, game.Count("PlanetTemplate"));
			string show = game.session.Show();
			Assert.Contains("text TextTitle: Earth", show);
			Assert.Contains("text TextGridSize: 5X5", show);
			Assert.Contains("text TextAmount: 6", show);
			Assert.Contains("text TextPlanetStars: /063", show);

			game.session.Drag(new[] { new Vector2(400, 540), new Vector2(340, 540), new Vector2(280, 540), new Vector2(220, 540) });
			game.Wait(2);
			Assert.Contains("text TextTitle: Mars", game.session.Show());
			Assert.Equal(1, Game.main.userInfo.storyWorldIdInt);

			Vector3 firstPage = Player.Objects.First(o => o.name == "PageButton(Clone)").collider.bounds.center;
			game.session.Touch(firstPage.x, firstPage.y);
			game.Wait(2);
			Assert.Contains("text TextTitle: Earth", game.session.Show());

			game.Tap("ButtonBack(Clone)");
			Assert.Equal(Main.GS_MENU_WELCOME, Game.main.gameState & 0xFFFF0000);
			Assert.Equal(0, game.Count("PlanetTemplate"));
			Assert.NotNull(game.Find("ButtonPlay"));
		}
	}

	[Fact]
	public void AnUnlockedWorldOpensItsLevelPagesWithOnlyTheFirstLevelOpen()
	{
		using (Game game = new Game())
		{
			game.Tap("ButtonPlay");
			game.TapAt(320, 540);
			Assert.Equal(Main.GS_MENU_LEVEL, Game.main.gameState & 0xFFFF0000);
			GameObject[] buttons = Player.Objects.Where(o => o.name == "LevelButton(Clone)").ToArray();
			Assert.Equal(21, buttons.Length);
			Assert.Equal("up", buttons[0].GetComponent<tk2dAnimatedSprite>().CurrentClip.name);
			Assert.All(buttons.Skip(1), b => Assert.Equal("disable", b.GetComponent<tk2dAnimatedSprite>().CurrentClip.name));

			float firstX = buttons[0].transform.position.x;
			Vector3 secondPage = Player.Objects.Last(o => o.name == "PageButton(Clone)").collider.bounds.center;
			game.session.Touch(secondPage.x, secondPage.y);
			game.Wait(2);
			Assert.True(buttons[20].transform.position.x > 0 && buttons[20].transform.position.x < 640, "page 2 shows level 21");
			Assert.True(buttons[0].transform.position.x < firstX - 300, "page 1 moved out");

			game.Tap("ButtonBack(Clone)");
			Assert.Equal(Main.GS_MENU_WORLD_STORY, Game.main.gameState & 0xFFFF000F);
			Assert.Equal(0, game.Count("LevelButton(Clone)"));
			Assert.Equal(3, game.Count("PlanetTemplate"));
		}
	}

	[Fact]
	public void OptionsPopupButtonsRestoreResetAndCredits()
	{
		using (Game game = new Game())
		{
			Game.main.userInfo.UserWorldData(0).SetStoryLevelStars(0, 3);
			game.Tap("ButtonOptions");
			Assert.Equal(Main.GS_POPUP_WCS_OPTIONS | Main.GS_MENU_WELCOME, Game.main.gameState);
			game.Tap("ButtonMoreGames");
			game.Tap("ButtonFacebook");
			Assert.Equal(new[] { Main.URL_APPSTORE, Main.URL_FACEBOOK }, Application.openedURLs.Skip(Application.openedURLs.Count - 2));
			GoogleIABManager.owned.Add(new GooglePurchase { productId = "ppl.unity.lostcubes.world2", purchaseState = GooglePurchase.GooglePurchaseState.Purchased });
			game.Tap("ButtonRestore");
			game.Wait(1);
			Assert.Equal(0u, Game.main.gameState & Main.GS_WAIT_FOR_SERVER);
			Assert.True(Game.main.userInfo.UserWorldData(1).paid);
			Assert.True(Game.main.userInfo.UserWorldData(1).unlocked);

			game.Tap("ButtonReset");
			Assert.Equal("Confirm User Data Deletion", EtceteraAndroid.openAlert[0]);
			Assert.True(game.session.Alert("Cancel"));
			game.Wait(1);
			Assert.Equal(3, Game.main.userInfo.UserWorldData(0).GetStoryLevelStars(0));
			game.Tap("ButtonReset");
			Assert.True(game.session.Alert("OK"));
			game.Wait(1);
			Assert.Equal(0, Game.main.userInfo.UserWorldData(0).GetStoryLevelStars(0));

			game.Tap("ButtonCredits");
			Assert.NotNull(game.Find("Logo"));
			float logoY = game.Find("Logo").transform.position.y;
			game.Wait(3);
			Assert.True(game.Find("Logo").transform.position.y > logoY, "credits scroll");
			game.Tap("ButtonEUA");
			Assert.True(game.session.Alert("OK"));
			game.Wait(1);
			Assert.Equal(Main.URL_EULA, Application.openedURLs.Last());
			game.Tap("ButtonPolicy");
			Assert.True(game.session.Alert("OK"));
			game.Wait(1);
			Assert.Equal(Main.URL_PRIVACY, Application.openedURLs.Last());
			game.Wait(20);
			game.Tap("Logo");
			Assert.Equal(Main.URL_FANPAGE, Application.openedURLs.Last());
			game.Tap("ButtonBack");
			Assert.Equal(Main.GS_POPUP_WCS_OPTIONS | Main.GS_MENU_WELCOME, Game.main.gameState);
			Assert.Null(game.Find("Logo"));
			Assert.Empty(Player.errors);
		}
	}

	[Fact]
	public void SoundSwitchMutesAndIsSavedAcrossStarts()
	{
		using (Game game = new Game())
		{
			game.Tap("SwitchSound");
			Assert.Equal(0f, AudioListener.volume);
			Assert.Equal("off up", game.Clip("SwitchSound"));
			game.session.Pause(true);
			Assert.Contains("<soundEnabled>false</soundEnabled>", File.ReadAllText(Path.Combine(game.user, "UserInfo.xml")));

			game.Restart();
			Assert.Equal(0f, AudioListener.volume);
			Assert.Equal("off up", game.Clip("SwitchSound"));
			game.Tap("SwitchSound");
			Assert.Equal(1f, AudioListener.volume);
			// music asked for while the last fades out comes back at the music's level
			AudioManager.inst.FadeOutBGM();
			AudioManager.inst.PlayBGM(BGM.MASTER);
			game.Wait(3);
			Assert.Equal(0.4f, Game.main.bgmAudioSource.volume);
		}
	}

	[Fact]
	public void BackKeyClosesTheOpenScreenAndAsksToQuitOnWelcomeInAModalAlert()
	{
		using (Game game = new Game())
		{
			game.session.Back();
			Assert.Equal("Warning", EtceteraAndroid.openAlert[0]);
			// the native alert is modal: a tap behind it reaches nothing
			game.Tap("ButtonOptions");
			Assert.Equal(Main.GS_MENU_WELCOME, Game.main.gameState);
			Assert.True(game.session.Alert("Cancel"));

			game.Tap("ButtonOptions");
			game.session.Back();
			game.Wait(1);
			Assert.Equal(Main.GS_MENU_WELCOME, Game.main.gameState);

			game.Tap("ButtonPlay");
			game.TapAt(320, 540);
			game.session.Back();
			game.Wait(2);
			Assert.Equal(Main.GS_MENU_WORLD_STORY, Game.main.gameState & 0xFFFF000F);
			game.session.Back();
			game.Wait(2);
			Assert.Equal(Main.GS_MENU_WELCOME, Game.main.gameState & 0xFFFF0000);
			Assert.NotNull(game.Find("ButtonPlay"));
		}
	}
}
