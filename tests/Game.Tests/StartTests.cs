/*
 * Starts the lobby through TestWorld and LobbyHost and checks what a user sees: a new user's
 * starting credits, level and pages, a saved user reloaded after Restart, and text commands sent
 * to the host.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartShowsTheLobbyOfANewUser()
	{
		TestWorld.Reset();
		LobbyOrthoLogic lobby = TestWorld.StartLobby();

		Assert.Equal("2,000", lobby.CreditView.CreditText.text);
		Assert.Equal("Level 1", lobby.LevelView.LevelText.text);
		LobbyPage[] pages = lobby.GetComponentsInChildren<LobbyPage>().Where(p => p.transform.parent == lobby.PageContainer).ToArray();
		// One lobby page per layout in the user's bundle config, and the first page has one card
		// per entry in its layout.
		Assert.Equal(TestWorld.User.LastBundleConfig.LobbyLayouts.Count, pages.Length);
		Assert.Equal(TestWorld.User.LastBundleConfig.LobbyLayouts[0].Cards.Count, pages[0].GetComponentsInChildren<LobbyCard>().Length);
		Assert.True(TestWorld.Logged("Lobby_Started"));
		Assert.True(TestWorld.Logged("Lobby_StartCompleted"));
		Assert.IsType<LobbyGameState>(GameStateMachine.Instance.CurrentState);
		TestWorld.NoErrors();
	}

	[Fact]
	public void NextStartLoadsTheSavedUser()
	{
		TestWorld.Reset();
		TestWorld.StartLobby();
		string userId = TestWorld.User.UserID;
		TestWorld.User.Credits = 4321;
		// The user is saved before Restart, so the next start loads this user instead of creating
		// a new one.
		UserManager.Instance.Save(true);

		TestWorld.Restart();
		LobbyOrthoLogic lobby = TestWorld.StartLobby();

		Assert.Equal(userId, TestWorld.User.UserID);
		Assert.Equal(4321, TestWorld.User.Credits);
		Assert.Equal("4,321", lobby.CreditView.CreditText.text);
	}

	[Fact]
	public void HostCommandsDriveTheLobbyAndAnUnknownOneIsReported()
	{
		TestWorld.Reset();
		LobbyHost.Start();
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		// Host output is captured by redirecting Console, and the finally block restores the
		// writer even if an assert throws.
		Console.SetOut(output);
		try
		{
			DateTime begun = DateTime.Now;
			Assert.True(LobbyHost.Execute("wait 1"));
			// "wait 1" runs 60 frames and takes at least one second of real time.
			Assert.True(DateTime.Now - begun >= TimeSpan.FromSeconds(1) && Time.frameCount == 60);
			Assert.True(LobbyHost.Execute("show"));
			Assert.True(LobbyHost.Execute("click Nothing"));
			Assert.True(LobbyHost.Execute("click DailyBonusButton"));
			Assert.True(LobbyHost.Execute("key Escape"));
			// Every command returns true, even an unknown one, which is only reported. "quit"
			// returns false and quits the application.
			Assert.False(LobbyHost.Execute("quit"));
		}
		finally
		{
			Console.SetOut(console);
		}

		Assert.Contains("Unknown command or name: click Nothing", output.ToString());
		Assert.Contains("text   CreditText: 2,000", output.ToString());
		Assert.True(TestWorld.Logged("collectDailyBonus"));
		Assert.True(Application.QuitCalled);
		Assert.True(TestWorld.Logged("session_end"));
	}
}
