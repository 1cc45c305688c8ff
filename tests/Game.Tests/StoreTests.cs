/*
 * Exercises the store flow end to end through the lobby: opening the VIP store, paid and unpaid
 * purchases, the tier-up member dialog, the tier search, a mismatched package config and sales
 * that start, lack a timer or end mid-view. Each test resets the world, starts the lobby with
 * StartLobby (which closes every startup dialog), then drives clicks and advances engine time with
 * EngineLoop.Run before asserting on UI text, user state, saved data and logged stats events.
 * StartSale and Logged are shared helpers; the reset must come first, since sales and offers are
 * registered before the lobby starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Engine;
using Store;
using UnityEngine;
using Xunit;

public class StoreTests
{
	/// <summary>
	/// Closes dialogs one by one until none is current, so each test starts from a bare lobby; the
	/// loop ends only if Close changes DialogManager.Current.
	/// </summary>
	private static UILogic StartLobby()
	{
		TestWorld.StartLobby();
		UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();
		while (ui.DialogManager.Current != null)
		{
			ui.DialogManager.Current.Close();
		}
		EngineLoop.Run(0.5f);
		return ui;
	}

	/// <summary>
	/// Clicks the long purchase button by name and expects the store to be the current dialog half
	/// a second of engine time later.
	/// </summary>
	private static VIPPurchaseDialog OpenStore(UILogic ui)
	{
		Assert.True(LobbyHost.Click("PurchaseButtonLong"));
		EngineLoop.Run(0.5f);
		return Assert.IsType<VIPPurchaseDialog>(ui.DialogManager.Current);
	}

	/// <summary>
	/// Start is placed so the sale has run for duration minus left and ends left from now; for left
	/// 1h and duration 2h it began an hour ago and ends in an hour.
	/// </summary>
	private static Sale StartSale(TimeSpan left, TimeSpan duration)
	{
		Sale sale = new Sale { Start = DateTime.Now + left - duration, Duration = duration, PercentageDiscount = 0.25f };
		SaleManager.Instance.Sales.Add(sale);
		return sale;
	}

	/// <summary>
	/// Uses object.Equals, so the boxed types must match as well as the values: an int 1 does not
	/// equal a long 1.
	/// </summary>
	private static bool Logged(string name, string key, object value)
	{
		return StatsManager.Instance.Events.Any(e => e.Name == name && Equals(e.Params[key], value));
	}

	[Fact]
	public void BuyButtonOpensTheStoreWithTheTiersPackagesAndCard()
	{
		TestWorld.Reset();
		UILogic ui = StartLobby();
		PurchaseLobbyLogic purchase = UnityEngine.Object.FindObjectOfType<PurchaseLobbyLogic>();
		Assert.False(purchase.PurchaseButton.gameObject.activeSelf);
		Assert.Equal("ui_top_button_buycredits_yellow_long", purchase.PurchaseButtonLong.GetComponentInChildren<tk2dSprite>().CurrentSpriteName);
		Assert.Equal("ui_top_button_buycredits_yellow", purchase.PurchaseButton.GetComponent<tk2dSprite>().CurrentSpriteName);
		// 2500 points is past the 2000 Silver threshold that the tier search test checks, so the
		// store opens on the Silver card.
		TestWorld.User.AddVIPPoints(2500, "test");

		VIPPurchaseDialog store = OpenStore(ui);

		Assert.True(Logged("buyPageView", "source", "lobby"));
		Assert.False(PersistedLogicManager.Instance.JackpotResetRunning);
		// Rows are listed from the most to the least expensive package.
		Assert.Equal(new[] { "$99", "$49", "$19", "$9", "$4", "$1" }, store.PackageRows.Select(r => r.ButtonDollarText.text));
		VIPPackageRow row = store.PackageRows[2];
		Assert.Equal(".99", row.ButtonCentsText.text);
		Assert.Equal("+1,999 VIP", row.VIPPointText.text);
		Assert.Equal("26,000", row.CreditText.text);
		Assert.Equal("31%", store.PackageRows[0].SaveText.text);
		Assert.True(store.PackageRows[0].SaveText.gameObject.activeInHierarchy);
		Assert.False(store.PackageRows[4].SaveText.gameObject.activeInHierarchy);
		Assert.Equal("SILVER VIP", store.LevelNameText.text);
		Assert.Equal("SilverCardBg", store.CardSprite.CurrentSpriteName);
		// Gold starts at 6000 points, so 6000 − 2500 gives the 3,500 shown.
		Assert.Equal("Just 3,500 more points to Gold VIP", store.PointsRemainingText.text);
		// The bonus text starts fully transparent; it becomes visible only after the engine has
		// run for a while.
		Assert.Equal(0f, store.BonusPercentText.color.a);

		EngineLoop.Run(3.5f);
		// The Silver bonus of 10% is now applied to the row's credits: 26,000 × 1.1 = 28,600.
		Assert.Equal("28,600", row.CreditText.text);
		Assert.Equal("10%", store.BonusPercentText.text.Replace(" ", ""));
		Assert.Equal(1f, store.BonusPercentText.color.a);
		TestWorld.NoErrors();
	}

	[Fact]
	public void PaidPurchaseGrantsOnceSavesShowsCelebrationAndReachesTheLobby()
	{
		TestWorld.Reset();
		UILogic ui = StartLobby();
		VIPPurchaseDialog store = OpenStore(ui);
		bool completed = false;
		UnityEngine.Object.FindObjectOfType<PurchaseLobbyLogic>().OnPurchaseComplete += () => completed = true;
		double credits = TestWorld.User.Credits;
		StoreStandIn.AnswerPaid = true;

		store.PackageRows[1].BuyButton.Click();
		// The waiting message is shown at once, before any engine time runs.
		Assert.StartsWith("Please wait", store.MessageDialog.MessageText.text);
		EngineLoop.Run(1);

		// One request for the clicked package's platform id means the purchase was sent once.
		Assert.Equal(new[] { "credits_4999" }, StoreStandIn.Requests);
		Assert.True(Logged("purchaseAttempt", "source", "VIPDialog"));
		Assert.Equal(credits + 70000, TestWorld.User.Credits);
		Assert.Equal(4999, TestWorld.User.GetVIPPoints());
		Assert.Equal(4999, TestWorld.User.Stats.VIPPointInflow["VIPDialog"]);
		// Reloading the user checks that the grant was written to the save, not only to memory.
		User saved = UserManager.Instance.LoadUser();
		Assert.Equal(credits + 70000, saved.Credits);
		Assert.Equal(4999, saved.GetVIPPoints());
		Assert.True(store.CelebrationDialog.gameObject.activeSelf);
		Assert.False(store.PackageRows[1].BuyButton.gameObject.activeInHierarchy);
		Assert.Equal("70,000", store.CelebrationDialog.CreditsText.text);
		Assert.Equal("+4,999 VIP", store.CelebrationDialog.VIPPointsText.text);
		Assert.Equal("SILVER VIP", store.LevelNameText.text);
		Assert.True(completed);
		Assert.Equal("SILVER VIP", UnityEngine.Object.FindObjectOfType<VIPLobbyLogic>().VIPCardView.TierText.text);

		store.CelebrationDialog.CloseButton.Click();
		EngineLoop.Run(1);
		// The jackpot reset was not running when the store opened; it starts only once the
		// celebration is closed.
		Assert.True(PersistedLogicManager.Instance.JackpotResetRunning);
		Assert.Equal(credits + 70000, TestWorld.User.Credits);
		TestWorld.NoErrors();
	}

	[Fact]
	public void UnpaidAnswerShowsTheErrorAndGrantsNothing()
	{
		TestWorld.Reset();
		UILogic ui = StartLobby();
		VIPPurchaseDialog store = OpenStore(ui);
		double credits = TestWorld.User.Credits;

		store.PackageRows[2].BuyButton.Click();
		EngineLoop.Run(1);

		Assert.Contains("credits_1999", store.MessageDialog.MessageText.text);
		Assert.True(store.MessageDialog.CloseButton.gameObject.activeSelf);
		Assert.False(store.CelebrationDialog.gameObject.activeSelf);
		Assert.Equal(credits, TestWorld.User.Credits);
		Assert.Equal(0, TestWorld.User.GetVIPPoints());
		Assert.False(TestWorld.Logged("purchaseComplete"));
		Assert.Equal("BRONZE VIP", store.LevelNameText.text);
	}

	[Fact]
	public void ClosingTheStoreOnANewTierOpensTheMemberDialogAndTheLoungeButtonLoadsTheLounge()
	{
		TestWorld.Reset();
		UILogic ui = StartLobby();
		VIPLobbyLogic vip = UnityEngine.Object.FindObjectOfType<VIPLobbyLogic>();
		Assert.Equal("BRONZE VIP", vip.VIPCardView.TierText.text);
		TestWorld.User.AddVIPPoints(2500, "test");

		// The tier change is noticed on closing the store, not when the points were added.
		OpenStore(ui).CloseButton.Click();
		EngineLoop.Run(1);

		Assert.True(Logged("vipLevelUp", "vipTier", 1));
		Assert.Equal("SILVER VIP", vip.VIPCardView.TierText.text);
		Assert.Equal("SilverCardBg", vip.VIPCardView.CardSprite.CurrentSpriteName);
		VIPMemberDialog member = Assert.IsType<VIPMemberDialog>(ui.DialogManager.Current);
		Assert.Equal("SILVER VIP", member.BannerText1.text);
		Assert.False(member.MainView.activeSelf);
		member.ContinueButton.Click();
		Assert.False(member.IntroView.activeSelf);
		Assert.True(member.MainView.activeSelf);
		Assert.Equal("Silver Member", member.LevelName.text);
		Assert.Equal("2,500 VIP Points", member.PointsText.text);
		Assert.Equal("Silver", member.CurrentLevelIcon.CurrentSpriteName);
		Assert.Equal("Gold", member.NextLevelIcon.CurrentSpriteName);
		// 0.125 equals (2500 − 2000) / (6000 − 2000), the progress from the Silver threshold
		// towards Gold.
		Assert.Equal(0.125f, member.ProgressBarSprite.ClipRect.width);
		// Only the Silver line, index 1, is highlighted.
		Assert.Equal(new[] { false, true, false, false, false, false, false }, member.Lines.Take(7).Select(l => l.BackingHighlight.activeSelf));
		Assert.Equal("Black", member.Lines[6].LevelName.text);
		Assert.Equal("1,000,000", member.Lines[6].PointsRequiredText.text);
		Assert.Equal("+150%", member.Lines[6].CreditBonusText.text.Replace(" ", ""));
		Assert.Equal("Black", member.Lines[6].Icon.CurrentSpriteName);
		Assert.False(member.Lines[7].gameObject.activeSelf);
		Assert.True(member.ExclusiveContentColumn.activeSelf);

		member.CloseButton.Click();
		EngineLoop.Run(0.5f);
		Assert.Null(ui.DialogManager.Current);
		vip.VIPLoungeButton.Click();
		Assert.True(TestWorld.Logged("vipLobbyEnterClick"));
		Assert.Equal("VIPLounge", Application.LoadedLevels.Last());
		TestWorld.NoErrors();
	}

	[Fact]
	public void TierSearchAtAndBetweenRequirementsAgreesInVIPUserExAndVIPMainView()
	{
		TestWorld.Reset();
		VIPTier[] tiers = PlatformConstants.GetConfig<VIPConfig>().Tiers;
		VIPMainView view = new VIPMainView { LevelName = new GameObject("LevelName").AddComponent<tk2dTextMesh>(), Lines = new VIPInfoLine[0] };
		// Each point value pairs with the tier at the same index in expected: 1999 stays in tier
		// 0, 5999.5 in tier 1, and 5000000 stays in the top tier 6.
		double[] points = { 0, 1999, 2000, 2001, 5999.5, 6000, 99999, 100000, 999999, 1000000, 5000000 };
		int[] expected = { 0, 0, 1, 1, 1, 2, 3, 4, 5, 6, 6 };
		for (int i = 0; i < points.Length; i++)
		{
			User user = new User();
			user.AddVIPPoints(points[i], "test");
			// The view and CalculateVIPTier are given the same points and must name the same tier.
			view.Populate(tiers, user.GetVIPPoints());
			Assert.Equal(expected[i], user.CalculateVIPTier(tiers));
			Assert.Equal(tiers[expected[i]].Name + " Member", view.LevelName.text);
		}
	}

	[Fact]
	public void PackageCountDifferentFromTheRowsThrows()
	{
		TestWorld.Reset();
		// The dialog is built straight from the dialog manager without a lobby; trimming to five
		// rows leaves the six packages of tier 0 without a row.
		VIPPurchaseDialog store = new GameObject("UI").AddComponent<UILogic>().DialogManager.CreateDialog<VIPPurchaseDialog>("VIPPurchaseDialog");
		store.PackageRows = store.PackageRows.Take(5).ToArray();

		InvalidOperationException e = Assert.Throws<InvalidOperationException>(() => store.Populate(0, PlatformConstants.GetConfig<VIPConfig>()));
		Assert.Equal("VIPConfig tier 0 has 6 packages defined but the UI supports 5", e.Message);

		// A store page of five packages: the click's error is logged and the lobby goes on.
		string root = Resources.Root;
		// Resources are copied into a fresh temporary root so that editing StorePackages.json
		// leaves the shared files unchanged; the finally block deletes the copy and restores the
		// root.
		Resources.Root = Path.Combine(Path.GetTempPath(), "lobby-res", Guid.NewGuid().ToString("N"));
		foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
		{
			// Replacing the old root prefix maps each file to the same relative path under the new
			// root.
			Directory.CreateDirectory(Path.GetDirectoryName(file.Replace(root, Resources.Root)));
			File.Copy(file, file.Replace(root, Resources.Root));
		}
		JsonNode packages = JsonNode.Parse(File.ReadAllText(Path.Combine(root, "StorePackages.json")));
		// Removing the first main-page entry leaves five packages, so the real store no longer
		// fits its six rows.
		packages["Pages"]["MainPage"].AsArray().RemoveAt(0);
		File.WriteAllText(Path.Combine(Resources.Root, "StorePackages.json"), packages.ToJsonString());
		try
		{
			TestWorld.Reset();
			StartLobby();
			Assert.True(LobbyHost.Click("PurchaseButtonLong"));
			EngineLoop.Run(0.5f);
			// The exception is caught and logged as an error rather than stopping the lobby, which
			// still handles the daily bonus click next.
			Assert.Contains(Debug.Messages, m => m.StartsWith("[Error] System.InvalidOperationException: VIPConfig tier 0 has 5 packages"));
			Assert.True(LobbyHost.Click("DailyBonusButton") && TestWorld.Logged("collectDailyBonus"));
		}
		finally
		{
			Directory.Delete(Resources.Root, true);
			Resources.Root = root;
		}
	}

	[Fact]
	public void RunningSaleOpensTheSaleDialogShowsTheWidgetAndLeadsToTheSaleStore()
	{
		TestWorld.Reset();
		// One hour left of a two-hour sale, so the timers read 0:59 followed by seconds.
		StartSale(TimeSpan.FromHours(1), TimeSpan.FromHours(2)).PercentageDiscount = 0.3f;
		TestWorld.StartLobby();
		UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();

		Assert.Single(ui.GetComponentsInChildren<SaleDialog>(true));
		Assert.Contains(TestWorld.User.Incentives, i => i.Kind == "Sale");
		SaleLobbyLogic widget = UnityEngine.Object.FindObjectOfType<SaleLobbyLogic>();
		Assert.True(widget.SaleButton.gameObject.activeSelf);
		Assert.Equal("CarouselSale", widget.SaleImage.CurrentSpriteName);
		Assert.Matches("^0:59:[0-5][0-9]$", widget.SaleTimer.text);

		// Dialogs queued ahead of the sale dialog are closed until it becomes current.
		while (!(ui.DialogManager.Current is SaleDialog))
		{
			ui.DialogManager.Current.Close();
		}
		SaleDialog dialog = (SaleDialog)ui.DialogManager.Current;
		EngineLoop.Run(0.5f);
		Assert.Equal("30%", dialog.PercentText.text);
		Assert.Matches("^0:59:[0-5][0-9]$", dialog.TimeLeftText.text);
		dialog.ShopButton.Click();
		EngineLoop.Run(0.5f);

		VIPPurchaseDialog store = Assert.IsType<VIPPurchaseDialog>(ui.DialogManager.Current);
		Assert.True(Logged("buyPageView", "source", "sale"));
		Assert.True(store.SaleContainer.activeSelf);
		Assert.False(store.CardContainer.activeSelf);
		Assert.Equal("30%", store.SalePercentageDiscount.text);
		Assert.Matches("^0:59:[0-5][0-9]$", store.SaleTimeLeftText.text);
		VIPPackageRow row = store.PackageRows[0];
		// The full price is crossed out; 30% off $99.99 leaves $69.99, split into dollars and
		// cents.
		Assert.Equal("$99.99", row.CrossedOffText.text);
		Assert.True(row.SaleSprite.activeSelf);
		Assert.Equal("$69", row.ButtonDollarText.text);
		Assert.Equal(".99", row.ButtonCentsText.text);
		TestWorld.NoErrors();
	}

	[Fact]
	public void SaleWithoutDurationShowsNoTimerAndAnOfferUpKeepsTheSaleDialogClosed()
	{
		TestWorld.Reset();
		// Without a Duration the sale opens no sale dialog and its widget shows no timer.
		SaleManager.Instance.Sales.Add(new Sale { Start = DateTime.Now.AddHours(-1), PercentageDiscount = 0.25f });
		SpecialOfferDialog.CurrentOffer = new CreditPackage { Name = "Offer", PlatformId = "offer_499", Price = 499, BaseCredits = 9000, Quantity = 9000 };
		// An offer last seen an hour ago is shown again, and showing it stamps LastViewed with the
		// current UTC time.
		SpecialOfferDialog.LastViewed = DateTime.UtcNow.AddHours(-1);
		TestWorld.StartLobby();
		UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();

		Assert.Empty(ui.GetComponentsInChildren<SaleDialog>(true));
		while (!(ui.DialogManager.Current is SpecialOfferDialog))
		{
			ui.DialogManager.Current.Close();
		}
		Assert.Equal(DateTimeKind.Utc, SpecialOfferDialog.LastViewed.Kind);
		Assert.True(DateTime.UtcNow - SpecialOfferDialog.LastViewed < TimeSpan.FromMinutes(1));
		SaleLobbyLogic widget = UnityEngine.Object.FindObjectOfType<SaleLobbyLogic>();
		Assert.Equal("CarouselSaleNoTimer", widget.SaleImage.CurrentSpriteName);
		Assert.False(widget.SaleTimer.gameObject.activeSelf);
	}

	[Fact]
	public void SaleEndingWhileTheStoreIsOpenReturnsItToTheCardLayoutAndHidesTheWidget()
	{
		TestWorld.Reset();
		Sale sale = StartSale(TimeSpan.FromSeconds(3), TimeSpan.FromHours(1));
		UILogic ui = StartLobby();
		SaleLobbyLogic widget = UnityEngine.Object.FindObjectOfType<SaleLobbyLogic>();
		VIPPurchaseDialog store = OpenStore(ui);
		Assert.True(store.SaleContainer.activeSelf);

		// The sale's end is compared with wall-clock DateTime.Now, so frames are pumped and real
		// time slept until that moment passes; the extra 1.1 s gives the UI time to react.
		while (DateTime.Now < sale.Start + sale.Duration)
		{
			EngineLoop.RunFrames(1);
			Thread.Sleep(15);
		}
		EngineLoop.Run(1.1f);

		Assert.Null(SaleManager.Instance.ActiveSale);
		Assert.False(store.SaleContainer.activeSelf);
		Assert.True(store.CardContainer.activeSelf);
		// With the sale gone the card layout returns, still showing the Bronze tier since no
		// points were added.
		Assert.Equal("BronzeCardBg", store.CardSprite.CurrentSpriteName);
		Assert.Equal("$99", store.PackageRows[0].ButtonDollarText.text);
		Assert.False(store.PackageRows[0].SaleSprite.activeSelf);
		Assert.False(store.SaleTimeLeftText.gameObject.activeInHierarchy || store.PackageRows[0].CrossedOffText.gameObject.activeInHierarchy);
		Assert.False(widget.SaleButton.gameObject.activeSelf);
		Assert.False(widget.SaleImage.gameObject.activeInHierarchy || widget.SaleTimer.gameObject.activeInHierarchy);
		TestWorld.NoErrors();
	}
}
