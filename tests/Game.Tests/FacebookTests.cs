/*
 * Drives the lobby's Facebook features end to end on a simulated engine loop: first connect, later
 * starts as a connected user, the gift inbox, the friend picker and its search, the earn-credits
 * dialog and the Parse keys. Each test resets the world and starts the lobby, then clicks UI items
 * and advances frames or seconds with EngineLoop so that dialogs, timers and saves have run before
 * it asserts. The UI and Lobby helpers look up live objects on every access, so they follow the
 * scene across restarts and level loads. StartAsFacebookUser expects a fresh TestWorld.Reset and
 * leaves a relaunched lobby whose saved user is connected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

public class FacebookTests
{
	/// <summary>
	/// Not cached, because a cached reference would point at a destroyed object after
	/// TestWorld.Restart or Application.LoadLevel.
	/// </summary>
	private static UILogic UI
	{
		get { return UnityEngine.Object.FindObjectOfType<UILogic>(); }
	}

	private static FacebookLobbyLogic Lobby
	{
		get { return UnityEngine.Object.FindObjectOfType<FacebookLobbyLogic>(); }
	}

	/// <summary>
	/// Closing one dialog may bring a queued one forward, so the loop repeats until nothing is
	/// current, and the final frame lets the closes take effect.
	/// </summary>
	private static void CloseDialogs()
	{
		while (UI.DialogManager.Current != null)
		{
			UI.DialogManager.Current.Close();
		}
		EngineLoop.RunFrames(1);
	}

	/// <summary>
	/// The two frames let the UI react to the click before the caller asserts on the result.
	/// </summary>
	private static void Step(Action action)
	{
		action();
		EngineLoop.RunFrames(2);
	}

	/// <summary>Connects through the lobby's button and prompt, then starts the game again as a Facebook user.</summary>
	private static void StartAsFacebookUser()
	{
		TestWorld.StartLobby();
		// Eight seconds lets the start-up dialogs appear, and the first is expected to be the
		// daily bonus; if another dialog is current instead, the cast throws.
		EngineLoop.Run(8f);
		Step(() => ((DailyBonusDialog)UI.DialogManager.Current).CollectButton.Click());
		CloseDialogs();
		Step(() => LobbyHost.Click("FacebookButton"));
		Step(() => LobbyHost.Click("OkButton"));
		// Waits out the post-connect work, then clears the success dialog so that nothing is left
		// open before the relaunch.
		EngineLoop.Run(3.5f);
		CloseDialogs();
		// Relaunching makes the test begin as a later start whose saved user is already connected.
		TestWorld.Restart();
		TestWorld.StartLobby();
	}

	/// <summary>
	/// Assert.IsType matches the exact type only, so a subclass of T showing instead also fails the
	/// test.
	/// </summary>
	private static T Open<T>() where T : DialogView
	{
		Step(() => Lobby.GiftButton.Click());
		return Assert.IsType<T>(UI.DialogManager.Current);
	}

	/// <summary>
	/// Rows come back in hierarchy order, which is the order that the name assertions compare
	/// against.
	/// </summary>
	private static FBFriendCell[] Rows(MFSDialog mfs)
	{
		return mfs.ScrollArea.contentContainer.GetComponentsInChildren<FBFriendCell>();
	}

	private static string[] Names(MFSDialog mfs)
	{
		return Rows(mfs).Select(r => r.Name.text).ToArray();
	}

	/// <summary>
	/// Any logged error fails the test unless it mentions SEARCH_KEY.
	/// </summary>
	private static void AssertNoErrors()
	{
		Assert.DoesNotContain(Debug.Messages, m => m.StartsWith("[Error] ") && !m.Contains("SEARCH_KEY"));
	}

	[Fact]
	public void ConnectGrantsTheSignUpCreditsAndSyncsToParse()
	{
		TestWorld.Reset();
		TestWorld.StartLobby();
		Assert.True(Lobby.FacebookButton.gameObject.activeSelf);
		// Closing the first start-up dialog must bring up the login reminder next.
		Step(() => UI.DialogManager.Current.Close());
		FBLoginPrompt reminder = Assert.IsType<FBLoginPrompt>(UI.DialogManager.Current);
		Step(() => reminder.CloseButton.Click());
		Assert.Null(UI.DialogManager.Current);
		Assert.False(FB.IsLoggedIn);
		// This is the balance before connecting, and the 1000-credit sign-up bonus is measured
		// from it.
		double credits = TestWorld.User.Credits;

		Step(() => LobbyHost.Click("FacebookButton"));
		Assert.True(TestWorld.Logged("FacebookAttemptAuth"));
		Step(() => Assert.IsType<FBLoginPrompt>(UI.DialogManager.Current).OkButton.Click());

		Assert.Equal("granted", FB.Permissions["user_friends"]);
		Assert.Equal("granted", FB.Permissions["email"]);
		Assert.True(TestWorld.Logged("FacebookAuthSuccess"));
		Assert.False(Lobby.FacebookButton.gameObject.activeSelf);
		// The Parse copy is stored under the Facebook user id and must hold 25000 credits and the
		// same Exp, while the local balance is the pre-connect value plus 1000.
		User parseCopy = User.FromJson(ParseStore.Load(FB.UserId));
		Assert.Equal(25000, parseCopy.Credits);
		Assert.Equal(TestWorld.User.Exp, parseCopy.Exp);
		Assert.Equal(credits + 1000, TestWorld.User.Credits);
		User saved = UserManager.Instance.LoadUser();
		// The saved user must carry the Facebook flag, exactly one FBLoginBonus resource and the
		// bonus-raised balance.
		Assert.True(saved.IsFBUser && saved.Resources["FBLoginBonus"].Count == 1 && saved.Credits == credits + 1000);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<FlyupText>(), f => f.Text.text == "+1000 Credits");

		EngineLoop.Run(3.5f);
		Assert.StartsWith("You've successfully connected!", Assert.IsType<GenericDialog>(UI.DialogManager.Current).BodyText.text);
		// A forced save must push a changed balance to the Parse copy, here 4321.
		TestWorld.User.Credits = 4321;
		UserManager.Instance.Save(true);
		Assert.Equal(4321, User.FromJson(ParseStore.Load(FB.UserId)).Credits);
		AssertNoErrors();
	}

	[Fact]
	public void LaterStartSyncsOnceAndNeverGrantsTheBonusAgain()
	{
		TestWorld.Reset();
		StartAsFacebookUser();
		double credits = TestWorld.User.Credits;

		Assert.True(FB.IsLoggedIn);
		Assert.False(Lobby.FacebookButton.gameObject.activeSelf);
		// Click returns false because the hidden button cannot be clicked, and no dialog opens.
		Assert.False(LobbyHost.Click("FacebookButton"));
		Assert.Null(UI.DialogManager.Current);
		// Reloading the lobby must sync with Parse exactly once and must not ask for email again,
		// because that permission is already granted.
		Application.LoadLevel("Lobby");
		EngineLoop.Run(1f);
		Assert.Single(StatsManager.Instance.Events, e => e.Name == "FBPersistenceSynced");
		Assert.DoesNotContain(Debug.Messages, m => m.Contains("Asking for email"));
		Assert.Equal(credits, TestWorld.User.Credits);
		Assert.Equal(1, TestWorld.User.Resources["FBLoginBonus"].Count);
		// After FB.Reset the gift button goes through the login path again, and reconnecting must
		// leave the balance unchanged because the bonus resource already exists.
		FB.Reset();
		Step(() => Lobby.GiftButton.Click());
		Step(() => Assert.IsType<GenericDialog>(UI.DialogManager.Current).ActionButton.Click());
		Step(() => Assert.IsType<FBLoginPrompt>(UI.DialogManager.Current).OkButton.Click());
		EngineLoop.Run(3.5f);
		Assert.StartsWith("You've successfully connected!", Assert.IsType<GenericDialog>(UI.DialogManager.Current).BodyText.text);
		Assert.Equal(credits, TestWorld.User.Credits);
		AssertNoErrors();
	}

	[Fact]
	public void LaterStartAsksForAMissingEmailPermission()
	{
		TestWorld.Reset();
		TestWorld.StartLobby();
		// Logging in with user_friends only and saving the user as a Facebook user makes the next
		// start find email missing and request it.
		FB.LogInWithReadPermissions("user_friends", r => { });
		TestWorld.User.IsFBUser = true;
		UserManager.Instance.Save(true);
		TestWorld.Restart();
		TestWorld.StartLobby();

		Assert.Contains(Debug.Messages, m => m.Contains("Asking for email"));
		Assert.Equal("granted", FB.Permissions["email"]);
	}

	[Fact]
	public void GiftButtonNeedsFacebookAndBadgeCountsRequests()
	{
		TestWorld.Reset();
		TestWorld.StartLobby();
		CloseDialogs();
		// Without Facebook, the gift button shows a generic dialog whose action button leads to
		// the login prompt.
		GenericDialog dialog = Open<GenericDialog>();
		Assert.Equal("You need to be logged into Facebook to send and receive gifts.", dialog.BodyText.text);
		Step(() => dialog.ActionButton.Click());
		Assert.IsType<FBLoginPrompt>(UI.DialogManager.Current);

		TestWorld.Reset();
		StartAsFacebookUser();
		Assert.True(Lobby.GiftBadge.gameObject.activeSelf);
		// The badge counts the two pending app requests of the connected user.
		Assert.Equal("2", Lobby.GiftBadge.TextMesh.text);
		Open<FBGiftDialog>();

		TestWorld.Reset();
		// With FacebookLogin overridden to 0, both buttons are hidden, and the badge is active
		// itself but inactive in the hierarchy, so an inactive ancestor hides it.
		UserManager.Instance.SetExperimentOverride("FacebookLogin", 0);
		FB.LogInWithReadPermissions("user_friends,email", r => { });
		TestWorld.StartLobby();
		Assert.False(Lobby.GiftButton.gameObject.activeSelf);
		Assert.False(Lobby.FacebookButton.gameObject.activeSelf);
		Assert.True(Lobby.GiftBadge.gameObject.activeSelf && !Lobby.GiftBadge.gameObject.activeInHierarchy);
	}

	[Fact]
	public void GiftInboxAcceptsAllSendsBackAndClearsTheBadge()
	{
		TestWorld.Reset();
		StartAsFacebookUser();
		double credits = TestWorld.User.Credits;
		FBGiftDialog dialog = Open<FBGiftDialog>();
		FBGiftCell[] cells = dialog.Inbox.ScrollArea.contentContainer.GetComponentsInChildren<FBGiftCell>();

		// The sender without a name is shown as "A friend". Each gift is worth 1000, so two gifts
		// total 2,000.
		Assert.Equal(new[] { "Alice Carter", "A friend" }, cells.Select(c => c.Name.text));
		Assert.All(cells, c => Assert.Equal("+1,000", c.Reward.text));
		Assert.Equal("2,000", dialog.Inbox.TotalReward.text);
		// The toggle makes Accept All also send a gift back to each sender, which the two ids in
		// the single sent request confirm.
		dialog.Inbox.SendGiftsToggle.Click();
		Step(() => dialog.Inbox.AcceptAllButton.Click());

		Assert.Equal(credits + 2000, TestWorld.User.Credits);
		Assert.Equal(credits + 2000, UserManager.Instance.LoadUser().Credits);
		int left = -1;
		// The forced fetch must report no remaining requests; left stays -1 unless the callback
		// has run before the assertion.
		FacebookManager.Instance.GetRequests(r => left = r.Count, true);
		Assert.Equal(0, left);
		Assert.Equal(new[] { "10150011", "10150099" }, FB.SentRequests.Single().To);
		Assert.Subset(MFSDialog.SentRequests, new HashSet<string> { "10150011", "10150099" });
		// Once the inbox is emptied, the dialog switches to the friend picker and the lobby badge
		// is hidden.
		Assert.False(dialog.Inbox.gameObject.activeSelf);
		Assert.True(dialog.Mfs.gameObject.activeSelf);
		Assert.False(Lobby.GiftBadge.gameObject.activeSelf);
		// Populating directly with one request and a blank user totals 1,000, so the total is 1000
		// per request.
		dialog.Inbox.Populate(new List<FBRequest> { new FBRequest { Id = "1" } }, new List<FBUser> { new FBUser() }, null, null);
		Assert.Equal("1,000", dialog.Inbox.TotalReward.text);
		AssertNoErrors();
	}

	[Fact]
	public void FriendPickerSelectsSendsAndRemovesRows()
	{
		TestWorld.Reset();
		StartAsFacebookUser();
		// Deleting both pending requests makes the gift dialog open on the picker instead of the
		// inbox.
		FacebookManager.Instance.DeleteRequest("900001_10150001");
		FacebookManager.Instance.DeleteRequest("900002_10150001");
		FBGiftDialog dialog = Open<FBGiftDialog>();
		MFSDialog mfs = dialog.Mfs;
		tk2dSlicedSprite sendLook = mfs.SendAllButton.GetComponentInChildren<tk2dSlicedSprite>();

		Assert.True(mfs.gameObject.activeSelf && mfs.PlayingToggle.IsOn && !dialog.Inbox.gameObject.activeSelf);
		Assert.Equal(new[] { "Alice Carter", "Ben Dawson", "Cleo Evans" }, Names(mfs));
		Assert.False(mfs.NoFriendsDisplay.activeSelf);
		Assert.All(Rows(mfs), r => Assert.NotNull(r.Image.GetComponent<Renderer>().material.mainTexture));
		// Sending stays disabled while no row is checked.
		Assert.False(mfs.SendAllButton.GetComponent<Collider>().enabled);
		Step(() => mfs.SelectAllToggle.Click());
		Assert.All(Rows(mfs), r => Assert.True(r.Checkbox.IsOn));
		Assert.Equal("ui_button_chrome_green", sendLook.CurrentSpriteName);
		// Unchecking one row also clears Select All.
		Step(() => Rows(mfs)[2].Checkbox.Click());
		Assert.False(mfs.SelectAllToggle.IsOn);
		// The two checked friends get one request; their rows are removed, Cleo remains, and the
		// button turns gray again.
		Step(() => mfs.SendAllButton.Click());

		Assert.Equal(new[] { "10150011", "10150012" }, FB.SentRequests.Single().To);
		Assert.True(TestWorld.Logged("FacebookGiftReciprocated"));
		Assert.Equal(new[] { "Cleo Evans" }, Names(mfs));
		Assert.Equal("ui_button_chrome_gray", sendLook.CurrentSpriteName);
		// Checking and then unchecking the only row must leave sending disabled.
		Step(() => Rows(mfs)[0].Checkbox.Click());
		Step(() => Rows(mfs)[0].Checkbox.Click());
		Assert.False(mfs.SendAllButton.GetComponent<Collider>().enabled);

		Step(() => mfs.SuggestedToggle.Click());
		Assert.Equal(new[] { "Dana Fisher", "Eli Grant", "Fay Hughes" }, Names(mfs));
		Step(() => LobbyHost.Click("SendButton"));
		Assert.Equal(new[] { "10150023" }, FB.SentRequests.Last().To);
		// Each row's own send button sends to that friend alone, here Dana at 10150021.
		Step(() => Rows(mfs)[0].transform.Find("SendButton").GetComponent<tk2dUIItem>().Click());
		Assert.Equal(new[] { "10150021" }, FB.SentRequests.Last().To);
		Assert.Equal(new[] { "Eli Grant" }, Names(mfs));
		// After removals the remaining row is repositioned into the first slot, at y = -30.
		Assert.Equal(-30f, Rows(mfs)[0].transform.localPosition.y);
		AssertNoErrors();
	}

	[Fact]
	public void FriendPickerSkipsSentFriendsAndShowsAtMostFifty()
	{
		// A unique temp file keeps concurrent runs from sharing data.
		string data = Path.Combine(Path.GetTempPath(), "fb-sixty-" + Guid.NewGuid().ToString("N") + ".json");
		// This builds 60 friends with ids 200 to 259 named Pal 0 to Pal 59, and only Pal 0 is
		// installed.
		string friends = string.Join(",", Enumerable.Range(0, 60).Select(i => "{ \"id\": \"" + (200 + i) + "\", \"name\": \"Pal " + i + "\", \"picture\": \"fb/ben.png\", \"installed\": " + (i == 0 ? "true" : "false") + " }"));
		File.WriteAllText(data, "{ \"me\": { \"id\": \"1\", \"name\": \"Me\", \"picture\": \"fb/sam.png\" }, \"permissions\": [\"user_friends\", \"email\"], \"likes\": [], \"apprequests\": [], \"friends\": [" + friends + "] }");
		string original = FB.DataPath;
		// The swapped data path is restored in finally, with FB.Reset and the file deleted, so
		// later tests see the normal fixture.
		FB.DataPath = data;
		try
		{
			TestWorld.Reset();
			StartAsFacebookUser();
			MFSDialog.SentRequests.UnionWith(new[] { "200", "201", "202" });
			MFSDialog mfs = Open<FBGiftDialog>().Mfs;

			Assert.True(mfs.SuggestedToggle.IsOn);
			// 60 friends minus the 3 already sent leaves 57, capped at 50, so the list runs from
			// Pal 3 to Pal 52.
			Assert.Equal(Enumerable.Range(3, 50).Select(i => "Pal " + i), Names(mfs));
			// With every id marked as sent, reselecting the tab rebuilds the list as empty and
			// shows the no-friends display.
			MFSDialog.SentRequests.UnionWith(Enumerable.Range(200, 60).Select(i => i.ToString()));
			Step(() => mfs.SuggestedToggle.Click());
			Assert.Empty(Rows(mfs));
			Assert.True(mfs.NoFriendsDisplay.activeSelf);
		}
		finally
		{
			FB.DataPath = original;
			FB.Reset();
			File.Delete(data);
		}
	}

	[Fact]
	public void SearchListsMatchingFriendsUntilCleared()
	{
		TestWorld.Reset();
		StartAsFacebookUser();
		FacebookManager.Instance.DeleteRequest("900001_10150001");
		FacebookManager.Instance.DeleteRequest("900002_10150001");
		MFSDialog mfs = Open<FBGiftDialog>().Mfs;

		// "da" must match Ben Dawson and Dana Fisher across both tabs regardless of case, and the
		// search unselects both tab toggles.
		Step(() => mfs.SearchBox.Type("da"));
		Assert.Equal(new[] { "Ben Dawson", "Dana Fisher" }, Names(mfs));
		Assert.False(mfs.PlayingToggle.IsOn || mfs.SuggestedToggle.IsOn);
		Step(() => mfs.SearchBox.Type("zzz"));
		Assert.Empty(Rows(mfs));
		Assert.True(mfs.NoFriendsDisplay.activeSelf);
		// Select All on an empty result must not enable sending.
		Step(() => mfs.SelectAllToggle.Click());
		Assert.False(mfs.SendAllButton.GetComponent<Collider>().enabled);
		// Clearing the search restores the playing tab with its three rows.
		Step(() => LobbyHost.Click("ClearButton"));
		Assert.False(mfs.NoFriendsDisplay.activeSelf);
		Assert.True(mfs.PlayingToggle.IsOn);
		Assert.Equal(3, Rows(mfs).Length);
	}

	private static FBViralDialog OpenEarnCredits()
	{
		TestWorld.StartLobby();
		CloseDialogs();
		// Builds the earn-credits dialog directly instead of opening it through a button. Init
		// runs before queueing, and two frames let it display.
		FBViralDialog dialog = UI.DialogManager.CreateDialog<FBViralDialog>("FBViralDialog");
		dialog.Init();
		UI.DialogManager.Queue(dialog);
		EngineLoop.RunFrames(2);
		return dialog;
	}

	/// <summary>
	/// The sliced sprite name tells an available button (green) from a used one (gray).
	/// </summary>
	private static string Look(tk2dUIItem button)
	{
		return button.GetComponentInChildren<tk2dSlicedSprite>().CurrentSpriteName;
	}

	[Fact]
	public void EarnCreditsDialogGrantsEachRewardOnce()
	{
		TestWorld.Reset();
		FBViralDialog dialog = OpenEarnCredits();
		double credits = TestWorld.User.Credits;

		Assert.Equal(new[] { "5,000,000", "(Earn 5,000 credits per friend)", "2,500", "5,000" },
			new[] { dialog.FriendRewardAmount.text, dialog.FriendIndividualAmount.text, dialog.LikeRewardAmount.text, dialog.LogInRewardAmount.text });
		Assert.All(new[] { dialog.LogInButton, dialog.LikeButton, dialog.InviteButton }, b => Assert.Equal("ui_button_chrome_green", Look(b)));
		// The second login click must not pay again, so the balance rises by 5000 only once.
		Step(() => dialog.LogInButton.Click());
		Step(() => dialog.LogInButton.Click());
		Assert.True(FB.IsLoggedIn);
		Assert.Equal(credits + 5000, TestWorld.User.Credits);
		Assert.Equal("ui_button_chrome_gray", Look(dialog.LogInButton));

		// One request goes to all three friends and pays 5000 per friend, 15000 in total, and
		// three invites are recorded.
		Step(() => dialog.InviteButton.Click());
		Assert.Equal(new[] { "10150021", "10150022", "10150023" }, FB.SentRequests.Single().To);
		Assert.Equal(credits + 5000 + 15000, TestWorld.User.Credits);
		Assert.Equal(3, TestWorld.User.GetResource("Invites_Sent").Count);
		Assert.Equal("ui_button_chrome_gray", Look(dialog.InviteButton));

		Step(() => dialog.LikeButton.Click());
		Assert.Equal(PlatformConstants.FACEBOOK_LIKE_URL, Application.OpenedURLs.Last());
		// A like is simulated by adding the last path segment of the like URL to FB.Likes.
		FB.Likes.Add(PlatformConstants.FACEBOOK_LIKE_URL.Split('/').Last());
		// Two pause and resume cycles must grant the 2500 like reward only once.
		for (int i = 0; i < 2; i++)
		{
			Application.SendPause(true);
			Step(() => Application.SendPause(false));
		}
		Assert.Equal(credits + 5000 + 15000 + 2500, TestWorld.User.Credits);
		Assert.Equal("ui_button_chrome_gray", Look(dialog.LikeButton));
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<FlyupText>(), f => f.Text.text == "+2500 Credits");
		AssertNoErrors();
	}

	[Fact]
	public void EarnCreditsInAppInvitesGoOneByOne()
	{
		TestWorld.Reset();
		// Under In_App_Request, each friend gets a separate request and 100 credits, so three
		// friends give 300.
		UserManager.Instance.SetExperimentOverride("FBInvite", (int)FBPromptGrouping.In_App_Request);
		FB.LogInWithReadPermissions("user_friends,email", r => { });
		FBViralDialog dialog = OpenEarnCredits();
		double credits = TestWorld.User.Credits;

		Assert.Equal("(Earn 100 credits per invitation)", dialog.FriendIndividualAmount.text);
		Step(() => dialog.InviteButton.Click());
		Assert.Equal(new[] { "10150021", "10150022", "10150023" }, FB.SentRequests.Select(r => r.To.Single()));
		Assert.Equal(credits + 300, TestWorld.User.Credits);
		Assert.Equal("ui_button_chrome_gray", Look(dialog.InviteButton));
	}

	[Fact]
	public void ParseGetsTheConfiguredKeys()
	{
		TestWorld.Reset();
		TestWorld.StartLobby();
		ParseConfig config = PlatformConstants.GetConfig<ParseConfig>();
		// Parse must be initialized with the application and .NET keys from ParseConfig.
		Assert.Equal(config.ApplicationKey, ParseInitializeBehaviour.InitializedApplicationID);
		Assert.Equal(config.DotNetKey, ParseInitializeBehaviour.InitializedDotnetKey);
	}
}
