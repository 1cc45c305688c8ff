/*
 * Exercises lobby navigation: page layout and paging, the saved scroll position, clicks on local,
 * multi-slot and downloadable cards, the high-roller button, the promotional carousel and
 * background bundle loading. Each test resets the world and starts the lobby, then advances the
 * simulated engine loop by frames or seconds so that slides, timers and coroutines finish before
 * it asserts. Analytics checks use Count, which filters StatsManager's recorded events by name and
 * one parameter value. Positions are compared to three decimal places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class NavigationTests
{
	private static T Card<T>(string bundle) where T : Component
	{
		return LobbyHost.Find<T>(bundle);
	}

	private static int Count(string eventName, string key, object value)
	{
		// object.Equals compares by value, but only when the runtime types match, so an int
		// argument counts only an int parameter.
		return StatsManager.Instance.Events.Count(e => e.Name == eventName && Equals(e.Params[key], value));
	}

	private static void StartSale()
	{
		// The sale started an hour ago and lasts a day, so it is active during the test.
		SaleManager.Instance.Sales.Add(new Sale { Start = DateTime.Now.AddHours(-1), Duration = TimeSpan.FromDays(1) });
	}

	private static Transform[] CarouselCards(LobbyCarousel carousel)
	{
		Transform strip = carousel.ScrollArea.contentContainer.transform;
		// Returns the strip's children in sibling order, which matches the carousel's display
		// order.
		return Enumerable.Range(0, strip.childCount).Select(strip.GetChild).ToArray();
	}

	private static float StripX(LobbyCarousel carousel)
	{
		return carousel.ScrollArea.contentContainer.transform.localPosition.x;
	}

	private static string HighRollerSprite(HighRollerLobbyLogic highRoller)
	{
		return highRoller.HighRollerButton.GetComponentInChildren<tk2dSlicedSprite>().CurrentSpriteName;
	}

	[Fact]
	public void PagesSitAPageApartWithLockedCardsAndSlideWithinBounds()
	{
		TestWorld.Reset();
		LobbyOrthoLogic lobby = TestWorld.StartLobby();

		LobbyPage[] pages = lobby.PageContainer.GetComponentsInChildren<LobbyPage>();
		Assert.Equal(2, pages.Length);
		// Pages start at PageOffset and sit one 16-unit page width apart.
		Assert.Equal(lobby.PageOffset, pages[0].transform.localPosition.x, 3);
		Assert.Equal(lobby.PageOffset + 16f, pages[1].transform.localPosition.x, 3);
		Assert.False(Card<LobbyCard>("LuckyWheel").Locked);
		Assert.True(Card<LobbyCard>("GoldRush").Locked);
		Assert.True(Card<LobbyCard>("GoldRush").LockOverlay.activeSelf);
		Assert.False(lobby.ScrollLeftButton.gameObject.activeSelf);
		Assert.False(lobby.ScrollRightButton.gameObject.activeSelf);

		// Going back from the first page must leave the container at 0.
		lobby.PrevPageButton.Click();
		EngineLoop.Run(0.5f);
		Assert.Equal(0f, lobby.PageContainer.position.x, 3);

		// Two quick next clicks, the second during the slide, must end one page over at -16, not
		// -32, and a further click on the last page must not move it.
		lobby.NextPageButton.Click();
		EngineLoop.Run(0.1f);
		lobby.NextPageButton.Click();
		EngineLoop.Run(0.2f);
		Assert.Equal(-16f, lobby.PageContainer.position.x, 3);
		lobby.NextPageButton.Click();
		EngineLoop.Run(0.5f);
		Assert.Equal(-16f, lobby.PageContainer.position.x, 3);

		lobby.PrevPageButton.Click();
		EngineLoop.Run(0.3f);
		Assert.Equal(0f, lobby.PageContainer.position.x, 3);
		TestWorld.NoErrors();
	}

	[Fact]
	public void ScrollPositionIsSavedAndRestoredAtTheNextStart()
	{
		TestWorld.Reset();
		LobbyOrthoLogic lobby = TestWorld.StartLobby();
		// Setting the value directly must update LastLobbyPosition after one frame, and the forced
		// save persists it.
		lobby.ScrollArea.Value = 0.5f;
		EngineLoop.RunFrames(1);
		Assert.Equal(0.5, TestWorld.User.LastLobbyPosition, 3);
		UserManager.Instance.Save(true);

		TestWorld.Restart();
		lobby = TestWorld.StartLobby();
		Assert.Equal(0.5f, lobby.ScrollArea.Value, 3);
		// The scrollable span is the content length minus one 16-unit view, so 0.5 places the
		// container halfway: for a content length of 32, x = -(32 - 16) / 2 = -8.
		Assert.Equal(-(lobby.ScrollArea.ContentLength - 16f) / 2f, lobby.PageContainer.position.x, 3);
	}

	[Fact]
	public void ClickingAnUnlockedLocalCardLoadsItsSlot()
	{
		TestWorld.Reset();
		TestWorld.StartLobby();

		// A locked card and a coming-soon card accept the click, but neither loads a level.
		Assert.True(LobbyHost.Click("GoldRush"));
		Assert.True(LobbyHost.Click("ComingSoon"));
		EngineLoop.RunFrames(2);
		Assert.Empty(Application.LoadedLevels.Where(l => l != "Lobby"));

		Assert.True(LobbyHost.Click("LuckyWheel"));
		EngineLoop.RunFrames(2);

		Assert.True(TestWorld.Logged("selectMachine"));
		Assert.Equal("Slot", Application.LoadedLevels.Last());
		LoadTarget target = UnityEngine.Object.FindObjectsOfType<LoadTarget>().Single();
		Assert.Equal("LuckyWheel", target.MachineName);
		// The unlocked local card loads the Slot level with a LoadTarget naming the machine and
		// its Local load type.
		Assert.Equal("Local", target.LoadType);
		Assert.False(target.IsHighRoller);
		TestWorld.NoErrors();
	}

	[Fact]
	public void UnlockAllMachinesOpensLockedCardsAndAMultiSlotMachineLoadsMultiSlot()
	{
		TestWorld.Reset();
		// This static flag is set before the lobby starts, so the cards are created unlocked.
		LobbyBaseBehaviour.UnlockAllMachines = true;
		TestWorld.StartLobby();
		Assert.False(Card<LobbyCard>("CherryBlast").Locked);

		Assert.True(LobbyHost.Click("GoldRush"));
		EngineLoop.RunFrames(2);

		// GoldRush loads MultiSlot instead of Slot and names itself as the target machine.
		Assert.Equal("MultiSlot", Application.LoadedLevels.Last());
		Assert.Equal("GoldRush", MultiSlotLoader.TargetMachine);
		TestWorld.NoErrors();
	}

	[Fact]
	public void RemoteCardDownloadsWithProgressThenLoadsAndIgnoresASecondClick()
	{
		TestWorld.Reset();
		LobbyHost.Start();
		EngineLoop.RunFrames(2);
		DownloadableLobbyCard card = Card<DownloadableLobbyCard>("SevensHigh");
		BundleDescription bundle = TestWorld.User.LastBundleConfig.Bundles.Find(b => b.Name == "SevensHigh");
		// The bundle starts uncached, so the first click must download it.
		Assert.False(Caching.IsVersionCached(AssetBundleManager.GetBundleUrl(bundle), bundle.Version));

		Assert.True(LobbyHost.Click("SevensHigh"));
		Assert.True(card.IsRemoteDownloading());
		// A second click while the download is running is only logged and does not start a second
		// download or load.
		Assert.True(LobbyHost.Click("SevensHigh"));
		Assert.Contains("[Log] Lobby already downloading", Debug.Messages);
		EngineLoop.RunFrames(1);
		Assert.True(card.ProgressBar.gameObject.activeSelf);
		Assert.Equal("100%", card.ProgressText.text);
		EngineLoop.RunFrames(3);

		// After the download, Slot is loaded exactly once as a Remote target, and the bundle
		// version is now cached.
		Assert.Single(Application.LoadedLevels.Where(l => l == "Slot"));
		Assert.Equal("SevensHigh", UnityEngine.Object.FindObjectOfType<LoadTarget>().MachineName);
		Assert.Equal("Remote", UnityEngine.Object.FindObjectOfType<LoadTarget>().LoadType);
		Assert.True(Caching.IsVersionCached(AssetBundleManager.GetBundleUrl(bundle), bundle.Version));
		TestWorld.NoErrors();
	}

	[Fact]
	public void HighRollerButtonUnlocksForGoodOnceTheBalanceReachesTheCreditAmount()
	{
		TestWorld.Reset();
		TestWorld.StartLobby();
		HighRollerLobbyLogic highRoller = UnityEngine.Object.FindObjectOfType<HighRollerLobbyLogic>();
		string key = TestWorld.User.LastBundleConfig.HighRollerConfigs[0].GetUnlockKey();
		Assert.True(highRoller.HighRollerButton.gameObject.activeSelf);
		Assert.Equal("ui_button_chrome_gray", HighRollerSprite(highRoller));

		TestWorld.User.Credits = 999999;
		// 999,999 is one short of the threshold, so the button stays gray until the balance
		// reaches 1,000,000.
		Assert.Equal("ui_button_chrome_gray", HighRollerSprite(highRoller));
		TestWorld.User.Credits = 1000000;
		Assert.Equal("ui_button_chrome_blue", HighRollerSprite(highRoller));
		TestWorld.User.Credits = 10;
		// Dropping to 10 and then rising again must not record the unlock twice, and the unlock
		// resource persists across a relaunch.
		TestWorld.User.Credits = 2000000;
		Assert.Equal(1, TestWorld.User.Resources[key].Count);
		UserManager.Instance.Save(true);

		TestWorld.Restart();
		TestWorld.StartLobby();
		Assert.Equal("ui_button_chrome_blue", HighRollerSprite(UnityEngine.Object.FindObjectOfType<HighRollerLobbyLogic>()));
		TestWorld.NoErrors();
	}

	[Fact]
	public void HighRollerClickShowsTheRequirementWhileLockedAndEntersThePenthouseOnceUnlocked()
	{
		TestWorld.Reset();
		TestWorld.StartLobby();
		HighRollerLobbyLogic highRoller = UnityEngine.Object.FindObjectOfType<HighRollerLobbyLogic>();

		highRoller.HighRollerButton.Click();
		EngineLoop.RunFrames(1);
		GenericTextDialog requirement = UnityEngine.Object.FindObjectOfType<UILogic>().GetComponentsInChildren<GenericTextDialog>(true).Single();
		Assert.Equal("You require at least 1,000,000 credits to enter the Penthouse.", requirement.BodyText.text);
		// While locked, the click only shows the requirement and records no enter event.
		Assert.Equal(0, Count("HighRollerEnterClick", "whichLobby", 1));

		TestWorld.User.Credits = 1000000;
		highRoller.HighRollerButton.Click();
		EngineLoop.Run(1f);
		// After the second click, a FlyUp transition plays and moves the map down before any Slot
		// load.
		highRoller.HighRollerButton.Click();
		EngineLoop.Run(1.5f);
		CameraTransitionType transition = highRoller.TransitionParent.GetComponentInChildren<CameraTransitionType>();
		Assert.Equal("FlyUp", transition.TransitionType);
		Assert.True(highRoller.MapContent.transform.localPosition.y < 0f);
		Assert.DoesNotContain("Slot", Application.LoadedLevels);
		EngineLoop.Run(1f);

		// Even with two clicks, only one enter event is recorded, and Penthouse loads once as a
		// high-roller target.
		Assert.Equal(1, Count("HighRollerEnterClick", "whichLobby", 1));
		Assert.Single(Application.LoadedLevels.Where(l => l == "Slot"));
		LoadTarget target = UnityEngine.Object.FindObjectOfType<LoadTarget>();
		Assert.Equal("Penthouse", target.MachineName);
		Assert.True(target.IsHighRoller);
		TestWorld.NoErrors();
	}

	[Fact]
	public void CarouselShowsEachAvailableCardSpacingApartAndLogsClicksByKind()
	{
		TestWorld.Reset();
		UserManager.Instance.SetExperimentOverride("WatchToEarn", 0);
		LobbyCarousel carousel = TestWorld.StartLobby().Carousel;
		// With no sale and WatchToEarn set to 0, the carousel has no cards.
		Assert.Empty(CarouselCards(carousel));

		StartSale();
		UserManager.Instance.SetExperimentOverride("WatchToEarn", 1);
		// The huge Exp and the level-up check qualify the user for every card; the reload rebuilds
		// the carousel.
		TestWorld.User.Exp = 1e9;
		TestWorld.User.CheckLevelUp(true);
		Application.LoadLevel("Lobby");
		EngineLoop.Run(1.5f);
		carousel = UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>().Carousel;

		Transform[] cards = CarouselCards(carousel);
		Assert.Equal(new[] { "CarouselCrossPromoCard(Clone)", "CarouselSaleCard(Clone)", "CarouselWatchToEarnCard(Clone)" }, cards.Select(c => c.name));
		// Cards are placed 18 units apart in order: cross-promo, sale, watch-to-earn.
		Assert.Equal(new[] { 0f, 18f, 36f }, cards.Select(c => c.localPosition.x));
		Assert.Equal(1, Count("watchToEarnButtonImpression", "source", "carousel"));

		cards[1].GetComponent<SaleLobbyLogic>().SaleButton.Click();
		cards[2].GetComponent<WatchToEarnLobbyLogic>().WatchToEarnButton.Click();
		Assert.Equal(1, Count("clickCarousel", "item", "Sale"));
		Assert.Equal(1, Count("clickCarousel", "item", "WatchToEarn"));
		Assert.Equal(1, Count("watchToEarnDialogView", "source", "carousel"));

		CrossPromotion promo = UserManager.Instance.GetCrossPromotion("Lobby");
		CarouselCrossPromoLogic promoCard = cards[0].GetComponent<CarouselCrossPromoLogic>();
		Assert.Equal("Image", promoCard.Image.CurrentSpriteName);
		promoCard.Button.Click();
		Assert.Equal(1, Count("clickCarousel", "item", "CrossPromo"));
		Assert.Equal(1, Count("CrossPromoClick", "promoID", promo.ID));
		// The promo click must open the link with tracking parameters added and record a per-promo
		// click resource.
		Assert.Equal(Util.SetAdjustParams(promo.LinkURL, promo.ID, "Game", PlatformConstants.LINK_SCHEME), Application.OpenedURLs.Last());
		Assert.Equal(1, TestWorld.User.GetResource("XPromoClick_" + promo.ID).Count);

		// While an ad is shown, the watch-to-earn button hides; loading a new ad brings it back
		// with a second impression.
		Ads.AdNetwork.Show(finished => { });
		EngineLoop.Run(1.1f);
		Assert.False(cards[2].GetComponent<WatchToEarnLobbyLogic>().WatchToEarnButton.gameObject.activeSelf);
		Ads.AdNetwork.Load();
		EngineLoop.Run(1.1f);
		Assert.Equal(2, Count("watchToEarnButtonImpression", "source", "carousel"));
		TestWorld.NoErrors();
	}

	[Fact]
	public void CarouselGateAdmitsAnyBucketForVariantMinusOneElseAnExactMatch()
	{
		TestWorld.Reset();
		StartSale();
		LobbyCarousel carousel = TestWorld.StartLobby().Carousel;
		UserManager.Instance.SetExperimentOverride("GateA", 3);
		UserManager.Instance.SetExperimentOverride("GateB", 2);
		UserManager.Instance.SetExperimentOverride("GateC", 1);

		// A Variant of -1 admits any bucket, and other variants need an exact match: GateA (-1,
		// bucket 3) passes, GateB (2 = 2) passes, GateC (2 versus 1) fails, GateD -1 passes, and
		// GateD 0 fails because GateD has no override of 0.
		carousel.Populate(new List<LobbyCarouselItem>
		{
			new LobbyCarouselItem { CarouselType = CarouselType.Sale, Experiment = "GateA", Variant = -1 },
			new LobbyCarouselItem { CarouselType = CarouselType.Sale, Experiment = "GateB", Variant = 2 },
			new LobbyCarouselItem { CarouselType = CarouselType.Sale, Experiment = "GateC", Variant = 2 },
			new LobbyCarouselItem { CarouselType = CarouselType.Sale, Experiment = "GateD", Variant = -1 },
			new LobbyCarouselItem { CarouselType = CarouselType.Sale, Experiment = "GateD", Variant = 0 },
		});
		EngineLoop.RunFrames(1);

		Assert.Equal(3, CarouselCards(carousel).Length);
		// Three admitted cards at 18 units each give 54.
		Assert.Equal(54f, carousel.ScrollArea.ContentLength);
	}

	[Fact]
	public void CarouselMovesOnAfterSixSecondsArrowsMoveAtOnceWrappingAndDelayTheNextMove()
	{
		TestWorld.Reset();
		StartSale();
		LobbyCarousel carousel = TestWorld.StartLobby().Carousel;
		Assert.Equal(2, CarouselCards(carousel).Length);

		EngineLoop.Run(5.5f);
		Assert.Equal(-18f, StripX(carousel), 3);
		// From the last card the right arrow wraps straight back to 0, and from the first card the
		// left arrow wraps to the last.
		carousel.RightScrollArrow.Click();
		EngineLoop.Run(0.3f);
		Assert.Equal(0f, StripX(carousel), 3);
		carousel.LeftScrollArrow.Click();
		EngineLoop.Run(0.3f);
		Assert.Equal(-18f, StripX(carousel), 3);

		Application.LoadLevel("Lobby");
		EngineLoop.Run(1f);
		carousel = UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>().Carousel;
		// An arrow click after the reload moves at once and delays the automatic move, so the
		// strip is still at -18 after 5.5 seconds.
		carousel.RightScrollArrow.Click();
		EngineLoop.Run(5.5f);
		Assert.Equal(-18f, StripX(carousel), 3);
		TestWorld.NoErrors();
	}

	[Fact]
	public void LobbyLoaderHandsOutTheBackgroundPrefabFromTheContentServer()
	{
		TestWorld.Reset();
		TestWorld.StartLobby();
		LobbyLoader classic = new LobbyLoader(new LobbyConfig { Filename = "ClassicLobby.unity3d", Version = 3 });
		LobbyLoader missing = new LobbyLoader(new LobbyConfig { Filename = "Missing.unity3d", Version = 1 });
		Assert.False(classic.IsCached());

		UnityRunner.Instance.StartCoroutine(classic.Load());
		UnityRunner.Instance.StartCoroutine(missing.Load());
		// Both loads run as coroutines: the known bundle yields a cached background prefab, and
		// the missing one leaves LobbyBG null and uncached without logging an error.
		EngineLoop.RunFrames(3);

		Assert.NotNull(classic.LobbyBG);
		Assert.StartsWith("ClassicLobby", classic.LobbyBG.name);
		Assert.True(classic.IsCached());
		Assert.Null(missing.LobbyBG);
		Assert.False(missing.IsCached());
		TestWorld.NoErrors();
	}
}
