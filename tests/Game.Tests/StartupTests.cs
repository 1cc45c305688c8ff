/*
 * Checks what the lobby's start and later entries do: update notices, downloaded card images,
 * per-user mods, cross promotions, ad hooks, incentives, push rewards, a seasonal event, the menu
 * and effects. Serve copies the content folder to a new temp root with one extra file and points
 * LOBBY_REMOTE_BASE at it, so it must run before Start. Start boots through LobbyHost and runs one
 * simulated second, Reenter reloads the lobby within the same run, and TestWorld.Restart begins a
 * new run with the saved user. Front closes queued dialogs until the wanted type leads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ads;
using Push;
using UnityEngine;
using Xunit;

public class StartupTests : IDisposable
{
	/// <summary>
	/// Path of the update notice under the content folder for the current game version.
	/// </summary>
	private static readonly string Upgrade = "Content/" + PlatformConstants.GAME_VERSION + "/Android/VersionUpgrade.txt";
	/// <summary>
	/// Read when the test class is constructed. xUnit builds one instance per test and calls
	/// Dispose afterwards, so each test's Serve change is undone.
	/// </summary>
	private readonly string RemoteBase = Environment.GetEnvironmentVariable("LOBBY_REMOTE_BASE");

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("LOBBY_REMOTE_BASE", RemoteBase);
	}

	// Points the next start at a copy of the content server with one more file (below MultiLineSlots).
	private static void Serve(string path, string text)
	{
		string source = Path.Combine(AppContext.BaseDirectory, "cdn");
		string root = Path.Combine(Path.GetTempPath(), "lobby-cdn", Guid.NewGuid().ToString("N"));
		// The extra path is appended to the copy list. That entry is written from text under
		// MultiLineSlots, and every real file is copied byte for byte to the same relative place.
		// For example, Serve(Upgrade, ...) writes
		// root/MultiLineSlots/Content/<version>/Android/VersionUpgrade.txt.
		foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories).Append(path))
		{
			string target = file == path ? Path.Combine(root, "MultiLineSlots", path) : Path.Combine(root, Path.GetRelativePath(source, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.WriteAllBytes(target, file == path ? System.Text.Encoding.UTF8.GetBytes(text) : File.ReadAllBytes(file));
		}
		Environment.SetEnvironmentVariable("LOBBY_REMOTE_BASE", new Uri(root).AbsoluteUri);
	}

	private static LobbyOrthoLogic Start(Action<LobbyOrthoLogic> beforeFirstFrame = null)
	{
		LobbyHost.Start();
		// The hook sees the lobby before its first frame, which lets OnLaborDay swap an event
		// before the lobby reads it.
		beforeFirstFrame?.Invoke(UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>());
		EngineLoop.Run(1f);
		return UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>();
	}

	// The lobby entered again in the same run (as back from a slot).
	private static LobbyOrthoLogic Reenter()
	{
		Application.LoadLevel("Lobby");
		EngineLoop.Run(1f);
		return UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>();
	}

	private static void LevelUp(double exp)
	{
		TestWorld.User.Exp = exp;
		TestWorld.User.CheckLevelUp(true);
	}

	private static DialogView Current
	{
		get { return UnityEngine.Object.FindObjectOfType<UILogic>().DialogManager.Current; }
	}

	// Closes the dialogs in front of the first T in the queue; null when none comes.
	private static T Front<T>() where T : DialogView
	{
		while (Current != null && !(Current is T))
		{
			Current.Close();
			// A frame after each close lets the dialog manager bring the next queued dialog
			// forward.
			EngineLoop.RunFrames(1);
		}
		return Current as T;
	}

	/// <summary>
	/// Reads 12 when a promo or event card pushes the pages along, and 0 otherwise.
	/// </summary>
	private static float FirstPageX(LobbyOrthoLogic lobby)
	{
		return lobby.PageContainer.GetComponentsInChildren<LobbyPage>().First().transform.localPosition.x;
	}

	private static AudioSource OneShots
	{
		// Here the shared source itself is returned, so tests can read its clip lists.
		get { return SlotsAudioManager.Instance.GetComponent<AudioSource>(); }
	}

	private static StatsEvent Last(string name)
	{
		// The latest event with this name, or null when none was logged.
		return StatsManager.Instance.Events.LastOrDefault(e => e.Name == name);
	}

	/// <summary>
	/// A notice that is not required can be dismissed and opens its own URL. A required one hides
	/// X, opens the rate-app URL and stays up. Text that is not JSON shows nothing.
	/// </summary>
	[Fact]
	public void UpdateNoticeOpensAndARequiredOneCannotBeDismissed()
	{
		TestWorld.Reset();
		Serve(Upgrade, "{\"upgradeInfo\": {\"message\": \"v2 is out\", \"url\": \"market://update\", \"required\": false}}");
		Start();
		GenericDialog dialog = Front<GenericDialog>();
		Assert.Equal("Install Update?", dialog.TitleText.text);
		Assert.Equal("v2 is out", dialog.BodyText.text);
		Assert.True(dialog.XButton.gameObject.activeSelf);
		Assert.True(LobbyHost.Click("ActionButton"));
		Assert.Equal("market://update", Application.OpenedURLs.Last());
		Assert.NotSame(dialog, Current);

		// Restart plus a new Serve gives the next start a different notice file.
		TestWorld.Restart();
		Serve(Upgrade, "{\"upgradeInfo\": {\"message\": \"Update now\", \"required\": true}}");
		Start();
		dialog = Front<GenericDialog>();
		Assert.False(dialog.XButton.gameObject.activeSelf);
		Assert.True(LobbyHost.Click("ActionButton"));
		Assert.Equal(PlatformConstants.GetConfig<RateAppConfig>().Url, Application.OpenedURLs.Last());
		Assert.Same(dialog, Current);

		TestWorld.Restart();
		Serve(Upgrade, "Not JSON");
		Start();
		Assert.Contains("[Log] No version upgade data currently found.", Debug.Messages);
		Assert.Null(Front<GenericDialog>());
		TestWorld.NoErrors();
	}

	[Fact]
	public void RemoteCardImagesAreDownloadedAndShownAtTheNextStart()
	{
		TestWorld.Reset();
		Start();
		string[] remote = { "CherryBlast", "SevensHigh" };
		foreach (string name in remote)
		{
			// The first start downloads each remote card image into persistent storage.
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, name + ".png")));
			Assert.Equal(name, LobbyHost.Find<LobbyCard>(name).CardImage.CurrentSpriteName);
		}

		TestWorld.Restart();
		Start();
		Assert.Equal(remote, Util.RemoteLobbyCardMap.Keys.OrderBy(n => n));
		// At the next start both images are in the remote card map and the cards show the "Image"
		// sprite.
		Assert.All(remote, name => Assert.Equal("Image", LobbyHost.Find<LobbyCard>(name).CardImage.CurrentSpriteName));
		TestWorld.NoErrors();
	}

	[Fact]
	public void UserModRunsOncePerVersion()
	{
		TestWorld.Reset();
		Start();
		Assert.Contains("[Log] No UserMod found!", Debug.Messages);
		Assert.Contains("[Log] No version upgade data currently found.", Debug.Messages);
		Assert.Null(Front<GenericDialog>());
		double credits = TestWorld.User.Credits;
		// Served only after the first start, because the file path needs the user's ID.
		Serve("Users/" + TestWorld.User.UserID + "/UserMod.bytes", "{\"Version\": 3, \"Message\": \"Fixed\", \"Grant\": [{\"Name\": \"Credits\", \"Count\": 5000}],"
			+ " \"Set\": [{\"Name\": \"VIPPoints\", \"Count\": 40}], \"Experiments\": [{\"Name\": \"XPromoLobby\", \"Value\": 0}]}");

		TestWorld.Restart();
		Start();
		Assert.True(TestWorld.Logged("UserMod_Found"));
		Assert.Equal(3, Last("UserMod_Executed").Params["Version"]);
		Assert.Equal(credits + 5000, TestWorld.User.Credits);
		Assert.Equal(40, TestWorld.User.GetResource("VIPPoints").Count);
		Assert.Equal(0, UserManager.Instance.GetExperiment("XPromoLobby"));
		UserModNotif notice = Front<UserModNotif>();
		Assert.Equal("Fixed", notice.Text.text);
		notice.OkButton.Click();
		EngineLoop.Run(1f);
		// OK on the notice reloads the lobby, so it is loaded twice and starts twice.
		Assert.Equal(new[] { "Lobby", "Lobby" }, Application.LoadedLevels);
		Assert.Equal(2, StatsManager.Instance.Events.Count(e => e.Name == "Lobby_Started"));

		// The served mod is still present at the third start, yet it is not run again and the
		// credits are unchanged, because version 3 was already applied.
		TestWorld.Restart();
		Start();
		Assert.False(TestWorld.Logged("UserMod_Executed"));
		Assert.Single(Application.LoadedLevels);
		Assert.Equal(credits + 5000, TestWorld.User.Credits);
		Assert.Null(Front<UserModNotif>());
		TestWorld.NoErrors();
	}

	/// <summary>
	/// Above level four a promo card shows in the lobby and opens its link. Its dialog appears at
	/// the next lobby entry and only once.
	/// </summary>
	[Fact]
	public void CrossPromoShowsACardAboveLevelFourAndItsDialogAtTheNextStart()
	{
		TestWorld.Reset();
		Start();
		List<CrossPromotion> promos = UserManager.Instance.CrossPromos;
		LevelUp(15000);
		LobbyOrthoLogic lobby = Reenter();
		// Re-entering keeps the same promo list object, so promos are not reloaded.
		Assert.Same(promos, UserManager.Instance.CrossPromos);
		Assert.Equal("PokerPromo", Last("CrossPromoView").Params["promoID"]);
		Assert.True(TestWorld.Logged("CrossPromoFirstView"));
		Assert.Equal(12f, FirstPageX(lobby));
		// Pages shifted by the 12-wide card: 2 × 16 + 12 + 5 = 49.
		Assert.Equal(2 * 16f + 12f + 5f, lobby.ScrollArea.ContentLength);
		tk2dUIItem card = lobby.PageContainer.GetComponentsInChildren<tk2dUIItem>().Single(i => i.transform.localPosition.x == -14f);
		Assert.Equal("Image", card.GetComponent<tk2dSprite>().CurrentSpriteName);
		Assert.Equal("PokerPromo", OutOfCreditsDialogXPromo.CrossPromo.ID);

		card.Click();
		CrossPromotion promo = promos[0];
		Assert.Equal(Util.SetAdjustParams(promo.LinkURL, promo.ID, "Game", PlatformConstants.LINK_SCHEME), Application.OpenedURLs.Last());
		Assert.Equal("Lobby", Last("CrossPromoClick").Params["source"]);
		Assert.Equal(1, TestWorld.User.GetResource("XPromoClick_PokerPromo").Count);

		// After the click, the next entry shows the promo dialog and the one after shows none.
		Reenter();
		Assert.Equal("Image", Front<CrossPromoDialog>().Image.CurrentSpriteName);
		Reenter();
		Assert.Null(Front<CrossPromoDialog>());
		TestWorld.NoErrors();
	}

	/// <summary>
	/// TryGetCrossPromo refuses below the level gate (7000 exp), for payers and outside lobby 1's
	/// setting, checked without re-entering.
	/// </summary>
	[Fact]
	public void CrossPromoIsWithheldByItsGates()
	{
		TestWorld.Reset();
		LobbyOrthoLogic lobby = Start();
		Assert.True(UserManager.Instance.CrossPromosLoaded);
		Assert.False(TestWorld.Logged("CrossPromoView"));
		Assert.Null(CrossPromoDialog.CrossPromo);
		Assert.Equal(0f, FirstPageX(lobby));

		CrossPromotion promo;
		LevelUp(7000);
		Assert.False(LobbyBaseBehaviour.TryGetCrossPromo(out promo));
		LevelUp(15000);
		Assert.True(LobbyBaseBehaviour.TryGetCrossPromo(out promo));
		TestWorld.User.Stats.PayerStatus = true;
		Assert.False(LobbyBaseBehaviour.TryGetCrossPromo(out promo));
		TestWorld.User.Stats.PayerStatus = false;
		TestWorld.User.CurrentLobby = 2;
		Assert.False(LobbyBaseBehaviour.TryGetCrossPromo(out promo));
	}

	[Fact]
	public void LobbyStartSendsAdHooksExperimentsAndPreloadsContent()
	{
		TestWorld.Reset();
		Start();
		// The first entry sends the session_start hook and the XPromoLobby experiment at 1, loads
		// the multi-promo config without preloading it, and caches every remote bundle at its
		// version.
		Assert.Equal("session_start", Last("adHook").Params["hook"]);
		Assert.Equal(1, Last("experiments").Params["XPromoLobby"]);
		Assert.True(MultiPromoConfig.Instance.Loaded);
		Assert.False(MultiPromoConfig.Instance.Preloaded);
		Assert.All(TestWorld.User.LastBundleConfig.Bundles.Where(b => b.LoadType == "Remote"),
			b => Assert.True(Caching.IsVersionCached(AssetBundleManager.GetBundleUrl(b), b.Version)));

		// After levelling up, the next entry sends return_to_lobby and preloads the first
		// multi-promo image.
		LevelUp(30000);
		Reenter();
		Assert.Equal("return_to_lobby", Last("adHook").Params["hook"]);
		Assert.True(MultiPromoConfig.Instance.Preloaded);
		Assert.NotNull(MultiPromoConfig.Instance.GetImage(MultiPromoConfig.Instance.ValidMultiPromo.Entries[0].ImageURL));
		TestWorld.NoErrors();
	}

	[Fact]
	public void DueIncentivesPayAtStartAndTheNoonIncentiveIsScheduled()
	{
		TestWorld.Reset();
		Start();
		// The noon incentive is already stored, as LoadUser reads it back, and its notification is
		// scheduled for 12:00.
		Assert.Contains(UserManager.Instance.LoadUser().Incentives, i => i.Kind == "Noon");
		Incentive noon = TestWorld.User.Incentives.Single(i => i.Kind == "Noon");
		Assert.Equal(12, noon.FireTime.Hour);
		Assert.Contains(ELANManager.Scheduled, n => n.Id == noon.NotificationId);
		Incentive due = TestWorld.User.Incentives.First(i => i.Kind != "Noon" && i.Reward.Count > 0);
		// An incentive made due a minute ago is paid at the next start with the payout sound, and
		// the start after that pays nothing more.
		due.FireTime = DateTime.Now.AddMinutes(-1);
		double credits = TestWorld.User.Credits + due.Reward[0].Count;
		UserManager.Instance.Save(true);

		TestWorld.Restart();
		Start();
		Assert.True(TestWorld.Logged("Incentives_ReceivedCredits"));
		Assert.Equal(credits, TestWorld.User.Credits);
		Assert.Contains(OneShots.OneShotClips, c => c.name == "PayoutSound");
		TestWorld.Restart();
		Start();
		Assert.Equal(credits, TestWorld.User.Credits);
		TestWorld.NoErrors();
	}

	[Fact]
	public void PushRewardsArePaidOncePerPush()
	{
		TestWorld.Reset();
		// A push received before start is paid and recorded as CollectedPush_p1.
		PushService.Received.Add(new PushMessage { ID = "p1", RewardName = "Credits", RewardCount = 700 });
		Start();
		double credits = TestWorld.User.Credits;
		Assert.Equal(1, TestWorld.User.GetResource("CollectedPush_p1").Count);
		Assert.Equal(PushService.DeviceToken, Last("pushRewardCollected").Params["token"]);
		Assert.Contains(OneShots.OneShotClips, c => c.name == "PayoutSound");

		Application.SendPause(true);
		// Pausing logs session_end with the 700 counted as push inflow. Resuming logs
		// session_start and pays nothing again.
		Assert.Equal(700d, Last("session_end").Params["Inflow.PushNotif"]);
		Application.SendPause(false);
		Assert.Equal("session_start", StatsManager.Instance.Events.Last().Name);
		Assert.Equal(credits, TestWorld.User.Credits);
		// A push received while running pays at once.
		PushService.Receive(new PushMessage { ID = "p2", RewardName = "Credits", RewardCount = 300 });
		Assert.Equal(credits + 300, TestWorld.User.Credits);

		TestWorld.Restart();
		// The same push ID after Restart is not paid again.
		PushService.Received.Add(new PushMessage { ID = "p1", RewardName = "Credits", RewardCount = 700 });
		Start();
		Assert.Equal(credits + 300, TestWorld.User.Credits);
		Assert.False(TestWorld.Logged("pushRewardCollected"));
		Application.SendQuit();
		Assert.Equal("session_end", StatsManager.Instance.Events.Last().Name);
		TestWorld.NoErrors();
	}

	// The Labor Day event as on 6 Sep 2015 (the stand-in's clock is the wall clock).
	private class LaborDayOnItsDates : LaborDayEvent
	{
		/// <summary>
		/// Always valid, so the event is active whatever the clock says.
		/// </summary>
		public override bool IsValid()
		{
			return true;
		}
	}

	private static void OnLaborDay(LobbyOrthoLogic lobby)
	{
		// Reads the manager's non-public GameEvents list by reflection and replaces its first
		// entry with the always-valid subclass.
		object events = typeof(GameEventManager).GetProperty("GameEvents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameEventManager.Instance);
		((List<GameEvent>)events)[0] = new LaborDayOnItsDates();
	}

	/// <summary>
	/// The active event names itself in the start stats, unlocks all machines, doubles the daily
	/// bonus and exp, adds an XP attachment and a 12-wide lobby card, and shows its dialog only at
	/// the first start.
	/// </summary>
	[Fact]
	public void LaborDayEventDoublesBonusesOpensMachinesAndShowsItsCard()
	{
		TestWorld.Reset();
		LobbyOrthoLogic lobby = Start(OnLaborDay);
		Assert.Equal("LaborDay", Last("Lobby_StartCompleted").Params["event"]);
		Assert.True(LobbyBaseBehaviour.UnlockAllMachines);
		Assert.False(LobbyHost.Find<LobbyCard>("CherryBlast").Locked);
		Assert.Equal(2, LobbyBaseBehaviour.DailyBonusMultiplier);
		Assert.Equal(2, UserManager.Instance.GetExpMultiplier());
		Assert.NotNull(lobby.LevelView.transform.Find("XPAttach").GetComponentInChildren<tk2dSprite>());
		Assert.Equal(12f, FirstPageX(lobby));
		Front<LaborDayDialog>().CloseButton.Click();
		EngineLoop.RunFrames(1);

		Reenter();
		Assert.Null(Front<LaborDayDialog>());
		// After the first start the dialog opens only from the event's lobby card.
		Assert.True(LobbyHost.Click("LaborDayLobbyCard(Clone)"));
		Assert.NotNull(Front<LaborDayDialog>());

		TestWorld.Restart();
		Start(OnLaborDay);
		Assert.Null(Front<LaborDayDialog>());
		TestWorld.NoErrors();
	}

	/// <summary>
	/// Without the override the event changes nothing: no stats field, machines locked, multiplier
	/// 1 and no card.
	/// </summary>
	[Fact]
	public void LaborDayOutsideItsDatesChangesNothing()
	{
		TestWorld.Reset();
		LobbyOrthoLogic lobby = Start();
		Assert.False(Last("Lobby_StartCompleted").Params.ContainsKey("event"));
		Assert.False(LobbyBaseBehaviour.UnlockAllMachines);
		Assert.True(LobbyHost.Find<LobbyCard>("CherryBlast").Locked);
		Assert.Equal(1, UserManager.Instance.GetExpMultiplier());
		Assert.Equal(0f, FirstPageX(lobby));
		Assert.Null(Front<LaborDayDialog>());
	}

	[Fact]
	public void MenuSwitchesMusicAndRedeemedAdCreditsOpenTheirDialog()
	{
		TestWorld.Reset();
		Start();
		AudioSource music = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(a => a.clip != null && a.clip.name == "LobbyMusic");
		Assert.True(LobbyHost.Click("MenuButton"));
		Assert.True(TestWorld.Logged("optionsClick"));
		MenuDialog menu = Front<MenuDialog>();
		Assert.Equal("lobby", Last("optionsView").Params["source"]);
		menu.MusicToggle.Click();
		// The music toggle sets the lobby music's volume to 0 and back to 1.
		Assert.Equal(0f, music.volume);
		menu.MusicToggle.Click();
		Assert.Equal(1f, music.volume);
		menu.CloseButton.Click();

		double credits = TestWorld.User.Credits;
		// Redeemed ad credits are added after one frame and open a dialog with the amount. Closing
		// it plays CreditsRollUp.
		AdNetwork.Redeem(250);
		EngineLoop.RunFrames(1);
		Assert.Equal(credits + 250, TestWorld.User.Credits);
		RedeemedCreditsDialog dialog = Front<RedeemedCreditsDialog>();
		Assert.Contains("250", dialog.AmountText.text);
		dialog.CloseButton.Click();
		Assert.Equal("CreditsRollUp", OneShots.LastOneShot.name);
		TestWorld.NoErrors();
	}

	[Fact]
	public void EffectsTakeTurnsEscapeQuitsAndJackpotLogicNeedsConfigs()
	{
		TestWorld.Reset();
		LobbyOrthoLogic lobby = Start();
		Func<int> shimmers = () => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == "BackgroundShimmerVFX(Clone)");
		EngineLoop.Run(0.5f);
		// After 0.5 s there is one shimmer, the gifting effect is on and VIP is off. After 6.5 s
		// there are five shimmers and the two effects have swapped.
		Assert.Equal(1, shimmers());
		Assert.True(lobby.GiftingVFX.activeSelf);
		Assert.False(lobby.VIPVFX.activeSelf);
		Assert.Contains(lobby.PageContainer.GetComponentsInChildren<LobbyCard>(), c => c.ShineSprite.gameObject.activeSelf);
		EngineLoop.Run(6f);
		Assert.Equal(5, shimmers());
		Assert.False(lobby.GiftingVFX.activeSelf);
		Assert.True(lobby.VIPVFX.activeSelf);
		Input.PressKey(KeyCode.Escape);
		EngineLoop.RunFrames(1);
		Assert.True(Application.QuitCalled);

		Assert.True(PersistedLogicManager.Instance.JackpotResetRunning);
		Assert.True(PersistedLogicManager.Instance.TournamentManger.Ready);
		// With no progressive jackpot configs, the next entry suspends the jackpot reset and logs
		// it.
		GameConfig.Instance.ProgressiveJackpotConfigs.Clear();
		Reenter();
		Assert.False(PersistedLogicManager.Instance.JackpotResetRunning);
		Assert.Contains("[Log] Jackpot reset logic suspended", Debug.Messages);
		TestWorld.NoErrors();
	}
}
