/*
 * Drives the lobby's daily-bonus features end to end on a simulated engine loop and checks their
 * visible and stored results. Most tests call TestWorld.Reset, set experiment overrides, start the
 * lobby, press buttons by name through LobbyHost or by a button's Click, and advance simulated
 * time with EngineLoop.Run or RunFrames. They then check the shared global state: user credits and
 * resources, the user reloaded from UserManager, events in StatsManager, flyup texts and label
 * texts. Cooldowns are skipped by moving User.LastCollection back rather than running the clock.
 * Streak cases write user state, save it and restart, so the next lobby start reads it back.
 */
using System;
using System.Linq;
using Engine;
using UnityEngine;
using Xunit;

public class DailyBonusTests
{
	/// <summary>
	/// Sets the DailyBonusStreak override to 0 before the lobby starts. The tests that leave it
	/// unset (FirstStartOfADayRevealsTheStreakBonus and StartOnDay) are the ones that find a
	/// DailyBonusDialog open at start.
	/// </summary>
	private static LobbyOrthoLogic StartWithoutStreak()
	{
		UserManager.Instance.SetExperimentOverride("DailyBonusStreak", 0);
		return StartWithoutReminder();
	}

	/// <summary>
	/// The FacebookLoginReminder override is set before TestWorld.StartLobby so it is already in
	/// place when the lobby comes up.
	/// </summary>
	private static LobbyOrthoLogic StartWithoutReminder()
	{
		UserManager.Instance.SetExperimentOverride("FacebookLoginReminder", 0);
		return TestWorld.StartLobby();
	}

	/// <summary>
	/// Steps one frame at a time until the summed EngineLoop.FrameTime reaches seconds, and tracks
	/// the highest localPosition.y seen. It returns how far that peak rose above the start. Because
	/// top starts at the resting y, movement only downward gives 0.
	/// </summary>
	private static float Rise(Transform transform, float seconds)
	{
		float rest = transform.localPosition.y, top = rest;
		for (float t = 0; t < seconds; t += EngineLoop.FrameTime)
		{
			EngineLoop.RunFrames(1);
			top = Mathf.Max(top, transform.localPosition.y);
		}
		return top - rest;
	}

	/// <summary>
	/// Sorts ordinally so assertions see a fixed order whatever the spawn order. "+100 Bonus" comes
	/// before "+1000 Credits" because a space sorts below '0'. "+1000 Credits" comes before "+200
	/// Bonus" because '1' sorts below '2'. Empty flyup texts are dropped.
	/// </summary>
	private static string[] Flyups()
	{
		return UnityEngine.Object.FindObjectsOfType<FlyupText>().Select(f => f.Text.text).Where(t => t != "").OrderBy(t => t, StringComparer.Ordinal).ToArray();
	}

	private static int Count(string eventName)
	{
		return StatsManager.Instance.Events.Count(e => e.Name == eventName);
	}

	/// <summary>
	/// Reads the dialog manager of the first UILogic in the scene. The tests expect null when no
	/// dialog is open.
	/// </summary>
	private static DialogView CurrentDialog
	{
		get { return UnityEngine.Object.FindObjectOfType<UILogic>().DialogManager.Current; }
	}

	[Fact]
	public void CoinBonusIsCollectedOnceAndCountedUp()
	{
		TestWorld.Reset();
		LobbyOrthoLogic lobby = StartWithoutStreak();
		User user = TestWorld.User;
		// Starting credits are 2000 in these tests (the wheel test derives its gain from that), so
		// 3100 below is 2000 plus the 1000 base and the 100 bonus shown as flyups.
		Assert.Equal("Ready", lobby.DailyBonusText.text);
		Assert.True(Rise(lobby.DailyBonusImage.transform, 2f) > 0.5f);

		Assert.True(LobbyHost.Click("DailyBonusButton"));

		Assert.Equal(3100, user.Credits);
		Assert.True(DateTime.Now - user.LastCollection < TimeSpan.FromSeconds(5));
		Assert.Equal(new[] { "+100 Bonus", "+1000 Credits" }, Flyups());
		Assert.Equal(1, Count("collectDailyBonus"));
		// 10 WinPoints are granted because 2000 credits before collecting is under the 5000
		// threshold.
		Assert.Equal(10, user.GetResource("WinPoints").Count);
		Assert.Equal(1, user.GetResource("Daily_Bonus_Collected").Count);
		Incentive incentive = user.Incentives.Single(i => i.Kind == "DailyBonus");
		Assert.Equal(GameStrings.DailyBonusIncentiveTitle, incentive.Title);
		Assert.Equal(GameStrings.DailyBonusIncentiveSubtitle, incentive.Message);
		// The reminder fires 240 minutes after the collection, the same wait after which the
		// button is ready again in the later tests.
		Assert.Equal(user.LastCollection.AddMinutes(240), incentive.FireTime);
		// Reloading from UserManager shows the collection was saved, not just applied in memory.
		Assert.Equal(3100, UserManager.Instance.LoadUser().Credits);

		// The credit counter animates. After 1.5 s it is partway between old and new values, and
		// after 3.5 s in total it shows the final 3,100.
		EngineLoop.Run(1.5f);
		double shown = double.Parse(lobby.CreditView.CreditText.text.Replace(",", ""));
		Assert.InRange(shown, 2001, 3099);
		EngineLoop.Run(2f);
		Assert.Equal("3,100", lobby.CreditView.CreditText.text);

		// A second press during the cooldown must change neither credits nor the event count.
		LobbyHost.Click("DailyBonusButton");
		EngineLoop.Run(0.1f);
		Assert.Equal(3100, user.Credits);
		Assert.Equal(1, Count("collectDailyBonus"));
		TestWorld.NoErrors();
	}

	[Fact]
	public void CoinBonusAddsTheSilverShareAndTheMultiplier()
	{
		TestWorld.Reset();
		StartWithoutStreak();
		TestWorld.User.GetResource("VIPPoints").Count = 2000;
		TestWorld.User.Credits = 9000;
		// The multiplier is a static on LobbyBaseBehaviour, so it is set on the class rather than
		// on the running lobby.
		LobbyBaseBehaviour.DailyBonusMultiplier = 2;

		LobbyHost.Click("DailyBonusButton");

		// 1100 collected, 100 Silver share of the 1000 base, (1000 + 200) more for the multiplier.
		Assert.Equal(9000 + 1100 + 100 + 1200, TestWorld.User.Credits);
		// 1400 is the 100 bonus, the 100 Silver share and the 1200 multiplier extra. The 1000 base
		// shows as its own credits flyup.
		Assert.Contains("+1400 Bonus", Flyups());
		// No WinPoints here because 9000 credits before collecting is above the 5000 threshold.
		Assert.Equal(0, TestWorld.User.GetResource("WinPoints").Count);

		// 4900 before the collection is under the 5000 threshold, whatever the bonuses add.
		TestWorld.User.Credits = 4900;
		// 241 minutes back is one minute past the 240-minute wait, so the button is ready without
		// advancing time.
		TestWorld.User.LastCollection = DateTime.Now.AddMinutes(-241);
		LobbyHost.Click("DailyBonusButton");
		Assert.Equal(10, TestWorld.User.GetResource("WinPoints").Count);
	}

	[Fact]
	public void ButtonCountsDownThenOffersRatingAndIsReadyAgain()
	{
		TestWorld.Reset();
		UserManager.Instance.SetExperimentOverride("WatchToEarn", 0);
		LobbyOrthoLogic lobby = StartWithoutStreak();
		LobbyHost.Click("DailyBonusButton");
		EngineLoop.Run(1.1f);

		// About a second after collecting, the 4:00:00 wait reads 3:59:5x.
		Assert.Matches(@"^3:59:5\d$", lobby.DailyBonusText.text);
		// Moving the collection 61 minutes earlier shortens the remaining wait by 1:01:00, so one
		// second later it reads 2:58:5x.
		TestWorld.User.LastCollection -= TimeSpan.FromMinutes(61);
		EngineLoop.Run(1f);
		Assert.Matches(@"^2:58:5\d$", lobby.DailyBonusText.text);
		// With WatchToEarn off, the waiting state shows the timer sprite and the rate-app button
		// instead of the bonus image. The rate-app label mirrors the countdown.
		Assert.True(lobby.DailyBonusTimerSprite.activeSelf);
		Assert.False(lobby.DailyBonusImage.gameObject.activeSelf);
		Assert.True(lobby.RateAppPostBonusUI.gameObject.activeSelf);
		Assert.Equal(lobby.DailyBonusText.text, lobby.RateAppPostBonusUI.GetComponentInChildren<tk2dTextMesh>().text);

		// Switching WatchToEarn on mid-wait changes the button to "Get Credits" within a second
		// and hides the rate-app button. It is switched back off so the rate-app button returns
		// before it is clicked.
		UserManager.Instance.SetExperimentOverride("WatchToEarn", 1);
		EngineLoop.Run(1f);
		Assert.Equal("Get Credits", lobby.DailyBonusText.text);
		Assert.True(lobby.DailyBonusImage.gameObject.activeSelf);
		Assert.False(lobby.RateAppPostBonusUI.gameObject.activeSelf);
		UserManager.Instance.SetExperimentOverride("WatchToEarn", 0);
		EngineLoop.Run(1f);

		Assert.True(LobbyHost.Click("RateAppPostBonusUI"));
		Assert.IsType<RateAppDialogV2>(CurrentDialog);

		// Exactly 240 minutes back is enough for the button to be ready again.
		TestWorld.User.LastCollection = DateTime.Now.AddMinutes(-240);
		EngineLoop.Run(1.1f);
		Assert.Equal("Ready", lobby.DailyBonusText.text);
		Assert.True(lobby.DailyBonusImage.gameObject.activeSelf);
		Assert.False(lobby.RateAppPostBonusUI.gameObject.activeSelf);
		TestWorld.NoErrors();
	}

	[Fact]
	public void WhileWaitingTheButtonOffersWatchToEarn()
	{
		TestWorld.Reset();
		LobbyOrthoLogic lobby = StartWithoutStreak();
		LobbyHost.Click("DailyBonusButton");
		double credits = TestWorld.User.Credits;
		EngineLoop.Run(3f);

		Assert.Equal("Get Credits", lobby.DailyBonusText.text);
		// Only one impression is logged over three seconds of waiting, and it is tagged with the
		// lobby as its source.
		Assert.Equal(1, StatsManager.Instance.Events.Count(e => e.Name == "watchToEarnButtonImpression" && (string)e.Params["source"] == "lobby"));

		// While waiting, the same DailyBonusButton opens the WatchToEarnDialog instead of
		// collecting.
		Assert.True(LobbyHost.Click("DailyBonusButton"));
		WatchToEarnDialog dialog = Assert.IsType<WatchToEarnDialog>(CurrentDialog);
		Assert.True(TestWorld.Logged("watchToEarnDialogView"));
		EngineLoop.RunFrames(1);
		dialog.WatchButton.Click();

		// Watching pays a flat 250 credits and closes the dialog.
		Assert.Equal(credits + 250, TestWorld.User.Credits);
		Assert.True(TestWorld.Logged("watchToEarnComplete"));
		Assert.Null(CurrentDialog);
		TestWorld.NoErrors();
	}

	[Fact]
	public void WheelSpinsOnceStopsOnTheResultAndCloses()
	{
		TestWorld.Reset();
		UserManager.Instance.SetExperimentOverride("WatchToEarn", 0);
		LobbyOrthoLogic lobby = StartWithoutStreak();
		// The bonus type is changed after the lobby has started, and the press below still opens
		// the wheel.
		GameConfig.Instance.ManagedGameConfig.DailyBonusType = "Wheel";
		User user = TestWorld.User;

		LobbyHost.Click("DailyBonusButton");
		LobbyWheel wheel = lobby.WheelContainer.GetComponentInChildren<LobbyWheel>();
		Assert.True(wheel.gameObject.activeInHierarchy);
		Assert.False(lobby.UIContainer.activeSelf);
		// While the wheel is up, its CreditView is the only one in the scene and no LobbyCard
		// exists. There is one text label per configured payout.
		Assert.Equal(new[] { wheel.CreditView }, UnityEngine.Object.FindObjectsOfType<CreditView>());
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<LobbyCard>());
		Assert.Equal(GameConfig.Instance.WheelRewardPayouts.Count, wheel.Wheel.GetComponentsInChildren<tk2dTextMesh>().Length);
		// Leaving without spinning closes the wheel and restores the lobby. The wheel can then be
		// reopened from the same button.
		wheel.BackToLobbyButton.Click();
		Assert.False(wheel.gameObject.activeSelf);
		Assert.True(lobby.UIContainer.activeSelf);

		LobbyHost.Click("DailyBonusButton");
		EngineLoop.RunFrames(1);
		wheel.SpinButton.Click();
		// The gain is looked up by payout value with First, so it maps to the first reward key
		// that has that amount.
		double gain = user.Credits - 2000;
		string reward = GameConfig.Instance.WheelRewardPayouts.First(p => p.Value == gain).Key;
		Assert.True(TestWorld.Logged("collectDailyBonus"));
		Assert.True(DateTime.Now - user.LastCollection < TimeSpan.FromSeconds(5));
		// A second press while the wheel is spinning must not pay again.
		wheel.SpinButton.Click();
		Assert.Equal(2000 + gain, user.Credits);

		EngineLoop.Run(4.2f);
		Assert.True(wheel.IsIdle);
		int index = GameConfig.Instance.WheelRewardPayouts.Keys.ToList().IndexOf(reward);
		float angle = wheel.Wheel.localEulerAngles.z;
		// 72 degrees per slot. The double modulo maps negative angles into 0 to 360. For example,
		// index 0 and angle 359.8 give off 359.8, and Min(359.8, 0.2) = 0.2 passes. Index 2 and
		// angle 144.3 give off 0.3.
		float off = ((angle - index * 72f) % 360f + 360f) % 360f;
		Assert.InRange(Mathf.Min(off, 360f - off), 0f, 0.5f);
		// 5.7 s after the spin the wheel's counter still shows 2,000. The counted-up total appears
		// only after 3.5 s more.
		EngineLoop.Run(1.5f);
		Assert.Equal("2,000", wheel.CreditView.CreditText.text);
		wheel.SpinButton.Click();
		Assert.Equal(2000 + gain, user.Credits);
		EngineLoop.Run(3.5f);
		Assert.Equal(Util.CreditFormat(2000 + gain), wheel.CreditView.CreditText.text);
		Assert.True(wheel.gameObject.activeSelf);
		// The wheel closes by itself after the count, without any button press.
		EngineLoop.Run(1.5f);
		Assert.False(wheel.gameObject.activeSelf);
		Assert.True(lobby.UIContainer.activeSelf);

		// During the cooldown the button does not reopen the wheel and shows the countdown
		// instead.
		LobbyHost.Click("DailyBonusButton");
		Assert.False(wheel.gameObject.activeSelf);
		Assert.Matches(@"^3:59:\d\d$", lobby.DailyBonusText.text);
		TestWorld.NoErrors();
	}

	/// <summary>
	/// Writes the streak count, VIP points and the streak date daysAgo days back, saves, then
	/// restarts. The second lobby start therefore decides the streak dialog from the saved state.
	/// It returns null rather than throwing when the open dialog is not a DailyBonusDialog.
	/// </summary>
	private static DailyBonusDialog StartOnDay(double streak, int daysAgo, double vipPoints)
	{
		TestWorld.Reset();
		StartWithoutReminder();
		User user = TestWorld.User;
		user.GetResource("ConsecutiveDailyBonus").Count = streak;
		user.GetResource("VIPPoints").Count = vipPoints;
		user.SetDate("ConsecutiveDailyBonusLocal", DateTime.Now.AddDays(-daysAgo));
		UserManager.Instance.Save(true);
		TestWorld.Restart();
		StartWithoutReminder();
		return CurrentDialog as DailyBonusDialog;
	}

	[Fact]
	public void FirstStartOfADayRevealsTheStreakBonus()
	{
		TestWorld.Reset();
		StartWithoutReminder();
		DailyBonusDialog dialog = Assert.IsType<DailyBonusDialog>(CurrentDialog);
		Assert.Equal("x1", dialog.MultiplierText.text);
		Assert.Equal("Today", dialog.DayText[0].text);
		Assert.Equal("Tomorrow", dialog.DayText[1].text);
		Assert.False(dialog.CollectButton.gameObject.activeSelf);
		// The multiplier starts at scale 0 and the collect button stays hidden until the reveal
		// and the count are done.
		Assert.Equal(0f, dialog.MultiplierText.transform.localScale.x);

		EngineLoop.Run(3.7f);
		Assert.Equal(1f, dialog.MultiplierText.transform.localScale.x, 2);
		AudioSource cues = SlotsAudioManager.Instance.GetComponent<AudioSource>();
		// By 3.7 s four one-shot cues have played, the last being PayoutSound.
		Assert.True(cues.OneShotCount == 4 && cues.LastOneShot.name == "PayoutSound");
		double counting = double.Parse(dialog.TotalText.text.Replace(",", ""));
		Assert.InRange(counting, 1, 499);
		Assert.False(dialog.CollectButton.gameObject.activeSelf);
		EngineLoop.Run(1f);
		Assert.Equal("500", dialog.TotalText.text);
		Assert.True(dialog.CollectButton.gameObject.activeSelf);

		dialog.CollectButton.Click();
		EngineLoop.RunFrames(1);
		Assert.True(dialog == null);
		// 2500 is the 2000 starting credits plus the 500 day-one total.
		Assert.Equal(2500, TestWorld.User.Credits);
		User saved = UserManager.Instance.LoadUser();
		Assert.Equal(2500, saved.Credits);
		Assert.Equal(1, saved.GetResource("ConsecutiveDailyBonus").Count);
		Assert.Equal(DateTime.Today, saved.GetDate("ConsecutiveDailyBonusLocal").Value.Date);

		// A restart on the same day opens no streak dialog, since today's date is already saved.
		TestWorld.Restart();
		StartWithoutReminder();
		Assert.Null(CurrentDialog);
		Assert.Equal(1, Count("Lobby_Started"));
		TestWorld.NoErrors();
	}

	[Fact]
	public void StreakGrowsOnTheNextDayResetsAfterAGapAndCapsAtFive()
	{
		DailyBonusDialog next = StartOnDay(1, 1, 0);
		// 5.6 s is past the 4.7 s the day-one reveal and count needed.
		EngineLoop.Run(5.6f);
		Assert.Equal("x2", next.MultiplierText.text);
		// Day two doubles the 500 day-one total to 1,000, and "Today" moves to the second day
		// label.
		Assert.Equal("1,000", next.TotalText.text);
		Assert.Equal("Today", next.DayText[1].text);

		// Two days since the last streak date resets a streak of 3 back to x1 and logs the reset.
		DailyBonusDialog gap = StartOnDay(3, 2, 0);
		EngineLoop.Run(5.6f);
		Assert.Equal("x1", gap.MultiplierText.text);
		Assert.Equal("500", gap.TotalText.text);
		Assert.True(TestWorld.Logged("DailyBonusStreakReset"));

		// Day seven stays capped at x5: 5 × 500 = 2,500. The 250 VIP part is a tenth of that, the
		// same share 2000 VIP points gave on the 1000 coin base, so the total is 2,750. StreakText
		// still shows the uncapped 7, which is also what gets stored.
		DailyBonusDialog capped = StartOnDay(6, 1, 2000);
		EngineLoop.Run(5.6f);
		Assert.Equal("x5", capped.MultiplierText.text);
		Assert.Equal("250", capped.VIPText.text);
		Assert.Equal("2,750", capped.TotalText.text);
		Assert.Equal("7", capped.StreakText.text);
		Assert.True(capped.StreakUnit.gameObject.activeSelf);
		capped.CollectButton.Click();
		Assert.Equal(7, TestWorld.User.GetResource("ConsecutiveDailyBonus").Count);
		TestWorld.NoErrors();
	}

	[Fact]
	public void WidgetCollectsCountsDownOffersTheVideoAndPulsesWhenReady()
	{
		TestWorld.Reset();
		UserManager.Instance.SetExperimentOverride("WatchToEarn", 0);
		LobbyOrthoLogic lobby = StartWithoutStreak();
		DailyBonusLobbyLogic widget = lobby.GetComponent<DailyBonusLobbyLogic>();
		tk2dSlicedSprite sprite = widget.CollectButton.GetComponentInChildren<tk2dSlicedSprite>();
		TestWorld.User.GetResource("VIPPoints").Count = 2000;
		TestWorld.User.Credits = 4950;
		Assert.Equal("ui_button_chrome_green", sprite.CurrentSpriteName);
		Assert.True(widget.CollectText.gameObject.activeSelf);

		widget.CollectButton.Click();
		EngineLoop.RunFrames(1);

		// 4950 + 1000 + 200 = 6150. The 200 bonus flyup is the 100 bonus plus the 100 VIP share.
		// WinPoints are granted because 4950 is under 5000.
		Assert.Equal(6150, TestWorld.User.Credits);
		Assert.Equal(10, TestWorld.User.GetResource("WinPoints").Count);
		Assert.Equal(new[] { "+1000 Credits", "+200 Bonus" }, Flyups());
		Assert.True(TestWorld.Logged("collectDailyBonus"));
		Assert.Equal("ui_button_chrome_gray", sprite.CurrentSpriteName);
		Assert.Matches(@"^3:59:5\d$", widget.CollectButton.GetComponentInChildren<tk2dTextMesh>().text);
		Assert.True(widget.NextBonusInText.gameObject.activeSelf);
		Assert.False(widget.CollectText.gameObject.activeSelf);

		UserManager.Instance.SetExperimentOverride("WatchToEarn", 1);
		EngineLoop.Run(1.1f);
		// With WatchToEarn on, the watch button replaces the collect button and carries the
		// countdown.
		Assert.True(widget.WatchButton.gameObject.activeSelf);
		Assert.False(widget.CollectButton.gameObject.activeSelf);
		Assert.Matches(@"^3:59:\d\d$", widget.WatchButton.GetComponentInChildren<tk2dTextMesh>().text);
		widget.WatchButton.Click();
		Assert.IsType<WatchToEarnDialog>(CurrentDialog);

		TestWorld.User.LastCollection = DateTime.Now.AddMinutes(-240);
		EngineLoop.Run(1.1f);
		Assert.True(widget.CollectButton.gameObject.activeSelf);
		Assert.False(widget.WatchButton.gameObject.activeSelf);
		Assert.Equal("ui_button_chrome_green", sprite.CurrentSpriteName);
		// Once ready, the collect button turns green again and moves within 0.2 s, which is
		// checked as a change in its y.
		float y = widget.CollectButton.transform.localPosition.y;
		EngineLoop.Run(0.2f);
		Assert.NotEqual(y, widget.CollectButton.transform.localPosition.y);
		TestWorld.NoErrors();
	}

	[Fact]
	public void WidgetShowsTheMultiPromoAfterACollection()
	{
		TestWorld.Reset();
		StartWithoutStreak();
		// Exp is raised and saved before the restart so the restarted lobby reads it back.
		TestWorld.User.Exp = 30000;
		UserManager.Instance.Save(true);
		TestWorld.Restart();
		// The overrides are set again after Restart and before LobbyHost.Start, the same order the
		// helpers use.
		UserManager.Instance.SetExperimentOverride("DailyBonusStreak", 0);
		UserManager.Instance.SetExperimentOverride("FacebookLoginReminder", 0);
		LobbyHost.Start();
		// Frames run until the promo config finishes loading. It is expected not to have come
		// preloaded.
		while (!MultiPromoConfig.Instance.Loaded)
		{
			EngineLoop.RunFrames(1);
		}
		Assert.False(MultiPromoConfig.Instance.Preloaded);
		DailyBonusLobbyLogic widget = UnityEngine.Object.FindObjectOfType<DailyBonusLobbyLogic>();

		widget.CollectButton.Click();
		// The promo does not open at the moment of collecting, only after half a second.
		Assert.Null(CurrentDialog);
		EngineLoop.Run(0.5f);
		Assert.IsType<MultiPromoDialog>(CurrentDialog);

		CurrentDialog.Close();
		TestWorld.User.LastCollection = DateTime.Now.AddMinutes(-240);
		EngineLoop.Run(1.1f);
		// After a second collection the promo dialog is open at once, with no half-second wait.
		widget.CollectButton.Click();
		Assert.IsType<MultiPromoDialog>(CurrentDialog);
		TestWorld.NoErrors();
	}
}
