/*
 * Runs the lobby screen. Start reads the lobby layouts from the user's last bundle config and
 * places one page per layout side by side in PageContainer, each one PageUnitWidth apart and
 * shifted right by PageOffset. It then sets up the buttons, music, an optional event card,
 * cross-promotions and the background effects, and calls PostStart last. The daily bonus works in
 * one of two modes, picked by the managed config's DailyBonusType: "CollectCoin" adds credits
 * directly, and any other value opens a lobby wheel driven by WheelMachine. UpdateDailyBonusTimer
 * refreshes the bonus button once a second until the bonus can be collected. The event card and
 * the cross-promo card each add 12 to PageOffset, and a repeating UpdateLobbyVFX call uses the
 * VFXTick counter to cycle the effects.
 */
using UnityEngine;
using Engine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Holoville.HOTween;
using Engine.Machine;

public class LobbyOrthoLogic : LobbyBaseBehaviour
{
    public LobbyCarousel Carousel;
    public tk2dUIItem NextPageButton;
    public tk2dUIItem PrevPageButton;
    public tk2dUIItem DailyBonusButton;
    public tk2dUIItem MenuButton;
    public tk2dUIItem OfferWallButton;

    public DooberEmitter DailyBonusCoinEmitter;
    public GameObject DailyBonusAnimationPrefab;

    public FlyupText FlyupTextPrefab;

    public LobbyPage LobbyPagePrefab;
    public Transform PageContainer;

    /// <summary>
    /// Distance added to every page's x position. It grows by 12 when an event card or a
    /// cross-promo card is placed in front of the pages.
    /// </summary>
    public float PageOffset;

    public tk2dUIScrollableArea ScrollArea;

    public CreditView CreditView;
    public LevelView LevelView;

    public LobbyWheel LobbyWheelPrefab;
    public Transform WheelContainer;
    public GameObject UIContainer;

    public tk2dTextMesh DailyBonusText;
    public tk2dSprite DailyBonusImage;
    public tk2dSlicedSprite DailyBonusButtonSprite;
    public tk2dSprite DailyTitleSprite;
    public GameObject DailyBonusTimerSprite;

    public tk2dUIItem RateAppPostBonusUI;

    public override tk2dUIScrollableArea BaseScrollArea { get { return this.ScrollArea; } }

    public AudioClip Music;

    public GameObject DailyBonusVFX;
    public GameObject BackgroundShimmerVFX;
    public GameObject GiftingVFX;
    public GameObject VIPVFX;

    /// <summary>
    /// Saved when the bounce sequence is built, so that killing the sequence can put the image back
    /// where it started.
    /// </summary>
    private Vector3 DailyBonusBounceStartingPosition;
    /// <summary>
    /// Makes sure the watch-to-earn impression event is logged at most once for each lobby
    /// instance.
    /// </summary>
    private bool sentWTEStat;

    private AudioSource BackgroundMusic { get; set; }

    private List<LobbyLayoutConfig> Layouts { get; set; }
    private int CurrentPageIndex { get; set; }
    private LobbyPage[] AllPages { get; set; }
    /// <summary>
    /// Blocks further prev/next clicks while a page tween is running. The tween's OnComplete
    /// callback clears it.
    /// </summary>
    private bool AnimatingPage { get; set; }
    private LobbyWheel WheelInstance { get; set; }
    private LobbyDailyBonusWheelMachine WheelMachine { get; set; }
    private float PageUnitWidth { get; set; }
    private tk2dCamera TK2DCamera { get; set; }
    private UILogic UI { get; set; }

    private Sequence DailyBonusBounce { get; set; }

    /// <summary>
    /// Counts calls to UpdateLobbyVFX. Every effect choice in that method takes this value modulo
    /// some size.
    /// </summary>
    private int VFXTick { get; set; }
    /// <summary>
    /// Holds six inactive shimmer instances. The pool, and the repeating UpdateLobbyVFX call that
    /// uses it, exist only when BackgroundShimmerVFX is set.
    /// </summary>
    private GameObject[] VFXShimmerPool { get; set; }

    private UserModNotif ModNotif { get; set; }

    private tk2dTextMesh RateAppTimerText { get; set; }

    public override void Start()
    {
        base.Start();
        this.UI = FindObjectOfType<UILogic>();

        // The number of layouts sets the page count, the scroll content length and
        // ScrollButtonInterval.
        this.Layouts = UserManager.Instance.User.LastBundleConfig.LobbyLayouts;

        if (UI != null)
        {
            // The mod notice is created once and kept inactive. ShowUserMod later fills in its
            // text and queues it.
            this.ModNotif = UI.DialogManager.CreateDialog<UserModNotif>("UserModNotif");
            if (this.ModNotif != null)
            {
	            ModNotif.CloseOnReload = true;
				this.ModNotif.gameObject.SetActive(false);
				this.ModNotif.transform.localPosition = new Vector3(0f, 0f, -388.2f);
	        }
        }

        this.TK2DCamera = Camera.main.GetComponent<tk2dCamera>();
        // Width of one page in local units. For example, a native width of 960 and an orthographic
        // size of 20 give 48.
        this.PageUnitWidth = (float)this.TK2DCamera.nativeResolutionWidth / this.TK2DCamera.CameraSettings.orthographicSize;

        this.InitProgressives();

        // The cross-promo dialog needs a nonzero experiment value, a loaded image and a user who
        // has not seen it. The seen flag is set before queuing, so it is not shown again.
        bool createXPromo = UserManager.Instance.GetExperiment("XPromoLobbyDialog") != 0;
        createXPromo = createXPromo && (OutOfCreditsDialogXPromo.CrossPromoImage != null);
        createXPromo = createXPromo && !UserManager.Instance.HasSeenCrossPromoDialog;

        if (createXPromo)
        {
            UserManager.Instance.HasSeenCrossPromoDialog = true;
            var xPromo = UI.DialogManager.CreateDialog<CrossPromoDialog>("XPromoDialog");
            xPromo.Init("XPromoLobbyDialog");
            this.UI.DialogManager.Queue(xPromo, false);
        }

        // Make room for an event card
        var eventList = ActiveEvents.ToList();
        // Only the first active event gets a card. PageOffset has to grow before the page loop
        // below, so that every page starts 12 units to the right of the card at x = -14.
        if (eventList.Count > 0)
        {
            this.PageOffset += 12;
            
            var contentEvent = eventList.First();
            string eventCardName = contentEvent.Name + "LobbyCard";
            GameObject eventCardPrefab = Resources.Load<GameObject>("DialogPrefabs/" + eventCardName);
            if (eventCardPrefab != null)
            {
                eventCardPrefab = (GameObject)Instantiate(eventCardPrefab);
                eventCardPrefab.transform.parent = this.PageContainer;
                eventCardPrefab.transform.localScale = Vector3.one;
                eventCardPrefab.transform.localPosition = new Vector3(-14f, 0f, -0.5f);

                tk2dUIItem clickable = eventCardPrefab.GetComponent<tk2dUIItem>();
                if (clickable != null)
                {
                    // The handler captures contentEvent and opens the dialog named after that
                    // event.
                    clickable.OnClick += delegate { 
                        string dialogName = contentEvent.Name + "Dialog"; 
                        this.UI.DialogManager.CreateAndQueueDialog<DialogView>(dialogName, false); 
                    };
                }
            }
        }

        this.AllPages = new LobbyPage[this.Layouts.Count];
        for (int i = 0; i < this.Layouts.Count; i++)
        {
            LobbyPage page = (LobbyPage)Instantiate(this.LobbyPagePrefab);
            page.ForceUnlock = UnlockAllMachines;
            page.transform.parent = this.PageContainer;
            page.Populate(this.Layouts[i]);
            // Page i sits at i * PageUnitWidth + PageOffset. With a width of 48 and an offset of
            // 12, page 2 sits at 108.
            page.transform.localPosition = new Vector3((i * this.PageUnitWidth) + this.PageOffset, 0.0f, 0.0f);
            page.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            page.OnCardClick += OnCardClick;

            this.AllPages[i] = page;
        }

        // For example, 3 layouts at width 48 with offset 12 give 144 + 12 + 5 = 161, and each
        // scroll button step is 1/3.
        ScrollArea.ContentLength = (Layouts.Count * PageUnitWidth) + PageOffset + 5f;
        ScrollButtonInterval = 1f / Layouts.Count;

        // Created in both bonus modes. CanCollectDailyBonus asks it whether a spin is allowed when
        // the mode is not "CollectCoin".
        WheelMachine = new LobbyDailyBonusWheelMachine(GameConfig.Instance.WheelRewards, GameConfig.Instance.WheelRewardPayouts, null, UserManager.Instance.User);

        if (this.Music != null)
        {
            // A muted user still gets a playing loop, only at volume 0, so OnMusicToggled can turn
            // it back up later.
            this.BackgroundMusic = SlotsAudioManager.Instance.Loop(this.Music, 1f, 0f, 5f, null);
            if (UserManager.Instance.User.MuteMusic && this.BackgroundMusic)
            {
                this.BackgroundMusic.volume = 0.0f;
            }
        }

        // The multiplier is cut to an int, and the badge prefab name is built from it. A
        // multiplier of 2 loads "2xExpBadge" and attaches it under LevelView's XPAttach child.
        var multiplier = (int)UserManager.Instance.GetExpMultiplier();
        if (multiplier > 1)
        {
           	var xpBadgeName = multiplier + "xExpBadge";
			var xpBadgeKey = "DialogPrefabs/" + xpBadgeName;
			var xpBadgePrefab = Resources.Load<GameObject>(xpBadgeKey);
			if (xpBadgePrefab != null)
			{
        		xpBadgePrefab = (GameObject)Instantiate(xpBadgePrefab);
        		xpBadgePrefab.transform.parent = this.LevelView.transform.Find("XPAttach");
    		}
        }

        if (this.CreditView != null)
        {
            CreditView.ListenForChanges(UserManager.Instance.User);
        }

        if (this.LevelView != null)
        {
            LevelView.ListenForChanges(UserManager.Instance.User);
        }

        if (this.DailyBonusButton != null)
        {
            this.DailyBonusButton.OnClick += BonusButton_OnClick;
        }

        if (this.NextPageButton != null)
        {
            this.NextPageButton.OnClick += NextPageButton_OnClick;
        }

        if (this.PrevPageButton != null)
        {
            this.PrevPageButton.OnClick += PrevPageButton_OnClick;
        }
        
        if (Carousel != null)
        {
            Carousel.Populate(UserManager.Instance.User.LastBundleConfig.LobbyCarouselItems);
            Carousel.OnCrossPromoClick = promo => TriggerCrossPromo(promo, null);
            StartCoroutine(LoadCarouselPromoImage());
        }
        
        if (MenuButton != null)
        {
            MenuButton.OnClick += OnMenuButtonClick;
        }

        if (OfferWallButton != null)
        {
            OfferWallButton.gameObject.SetActive(false);
        }

        // The rate-app button is wired only when a RateAppConfig exists. Otherwise
        // RateAppTimerText stays null, and the rate-app branch in UpdateDailyBonusButtonState is
        // skipped.
        if ((this.RateAppPostBonusUI != null) && PlatformConstants.GetConfig<RateAppConfig>() != null)
        {
            var textReference = this.RateAppPostBonusUI.transform.Find("Text");
            if (textReference != null)
            {
                this.RateAppTimerText = textReference.GetComponent<tk2dTextMesh>();
            }

            this.RateAppPostBonusUI.OnClick += delegate
            {
                this.UI.DialogManager.CreateAndQueueDialog<RateAppDialogV2>("RateAppDialog_Step1", false);
            };
        }

        if (this.BackgroundShimmerVFX != null)
        {
            // Six pooled shimmer effects. UpdateLobbyVFX then runs once a second, starting after
            // one second.
            this.VFXShimmerPool = new GameObject[6];
            for (int i = 0; i < this.VFXShimmerPool.Length; i++)
            {
                var shimmerEffect = Instantiate(this.BackgroundShimmerVFX) as GameObject;
                shimmerEffect.SetActive(false);
                this.VFXShimmerPool[i] = shimmerEffect;
            }
            this.InvokeRepeating("UpdateLobbyVFX", 1.0f, 1.0f);
        }

        // The player request is sent only when the tournament manager is neither ready nor already
        // setting up the user, so a request in progress is not started again.
        if (!PersistedLogicManager.Instance.TournamentManger.Ready && !PersistedLogicManager.Instance.TournamentManger.InializingUser)
        {
            PersistedLogicManager.Instance.TournamentManger.GetPlayer();
        }

		// Keeps the bonus button up to date until the bonus can be collected. Later collections
		// and spins start it again.
		StartCoroutine(UpdateDailyBonusTimer());

        // Runs after all pages, buttons and views are set up.
        PostStart();
    }

    // Subscribed in OnEnable and unsubscribed in OnDisable, so a re-enabled lobby shows redeemed
    // credits again.
    private void OnEnable()
    {
        AdManager.Instance.OnCreditsRedeemed += Ads_OnCreditsRedeemed;
    }

    private void OnDisable()
    {
        AdManager.Instance.OnCreditsRedeemed -= Ads_OnCreditsRedeemed;
    }

    private void OnMusicToggled()
    {
        if (BackgroundMusic == null)
        {
            return;
        }

        // Reads the current mute setting and uses full volume or silence. It is hooked to each
        // menu dialog's sound settings event.
        BackgroundMusic.volume = UserManager.Instance.User.MuteMusic ? 0f : 1f;
    }

    private void OnMenuButtonClick()
    {
        StatsManager.Instance.QuickEvent("optionsClick", false);
        // Each time the menu opens it returns a dialog, and this adds the music handler to that
        // new dialog.
        MenuDialog dialog = UI.OpenMenu("lobby");
        dialog.OnSoundSettingsChanged += OnMusicToggled;
    }

    private void RedeemedCreditsDialog_OnClose()
    {
        AudioClip creditUp = Resources.Load("Audio/CreditsRollUp") as AudioClip;
        SlotsAudioManager.Instance.Play(creditUp, 1.0f, 0.0f, -1.0f);
    }

    private void Ads_OnCreditsRedeemed(float credits)
    {
        // Finds the UILogic again here instead of using this.UI. The credit roll-up sound plays
        // only when the dialog closes.
        var ui = (UILogic)FindObjectOfType(typeof(UILogic));
        var dialog = ui.DialogManager.CreateDialog<RedeemedCreditsDialog>("RedeemCreditsDialog");
        dialog.Init(credits);
        dialog.OnClose += RedeemedCreditsDialog_OnClose;
        ui.DialogManager.Queue(dialog, false);
    }

    private void InitProgressives()
    {
        // The machine filter is always cleared. Jackpot reset logic is started or suspended only
        // when the Progressive experiment equals 1, and any other value leaves it as it is.
        PersistedLogicManager.Instance.SetMachineFilter(string.Empty);
        if (UserManager.Instance.GetExperiment("Progressive") == 1)
        {
            if (GameConfig.Instance.ProgressiveJackpotConfigs.Count > 0)
            {
                PersistedLogicManager.Instance.StartJackpotResetLogic();
            }
            else
            {
                PersistedLogicManager.Instance.SuspendJackpotResetLogic();
            }
        }
    }

    bool CanShowWatchToEarn()
    {
        // Watch-to-earn is offered only when the user is eligible and an incentive ad is loaded.
        return (AdManager.Instance.IncentAdManager.EligableForWatchToEarn() && AdManager.Instance.IncentAdManager.HasAd);
    }

    private IEnumerator UpdateDailyBonusTimer()
    {
        // Polls once a second while the bonus can't be collected. The last call after the loop
        // shows the Ready state.
        while (!CanCollectDailyBonus())
        {
        	UpdateDailyBonusButtonState();
            yield return new WaitForSeconds(1f);
        }
  		UpdateDailyBonusButtonState();
    }

    private void UpdateDailyBonusButtonState()
    {
    	// Update Animation Sequence
		if(CanShowWatchToEarn() || CanCollectDailyBonus())
        {
			if (DailyBonusBounce == null)
			{
                DailyBonusBounceStartingPosition = DailyBonusImage.transform.localPosition;
				// Loops(-1) repeats forever. The two relative moves, up 1 and then down 1, cancel
				// out, so each loop ends where it began, followed by a 1-second pause.
				DailyBonusBounce = new Sequence(new SequenceParms().Loops(-1));
				DailyBonusBounce.Append(HOTween.To(DailyBonusImage.transform, .3f, new TweenParms().Prop("localPosition", new Vector3(0, 1, 0), true).Ease(EaseType.EaseOutQuad)));
				DailyBonusBounce.Append(HOTween.To(DailyBonusImage.transform, .5f, new TweenParms().Prop("localPosition", new Vector3(0, -1, 0), true).Ease(EaseType.EaseOutBounce)));
				DailyBonusBounce.AppendInterval(1.0f);
				DailyBonusBounce.Play();
			}

            if (this.DailyBonusVFX != null && !this.DailyBonusVFX.activeSelf)
            {
                this.DailyBonusVFX.SetActive(true);
            }

            // The countdown sprite is hidden whenever something can be clicked. The countdown
            // branch turns it back on.
            DailyBonusTimerSprite.SetActive(false);
        }

        if(!CanCollectDailyBonus())
        {
        	// Show watch to earn
        	if(CanShowWatchToEarn())
			{
				// Reached only when the bonus can't be collected but an ad is available.
				if(!sentWTEStat)
				{
					sentWTEStat = true;
					AdManager.Instance.LogEvent("watchToEarnButtonImpression", "lobby");
				}

				//Set Images
				if(DailyBonusButtonSprite != null)
				{
					DailyBonusButtonSprite.SetSprite("ui_button_no_chrome_yellow");	
				}
				DailyBonusImage.SetSprite("videobonusbutton");
				DailyTitleSprite.SetSprite("watchtoearn");
				DailyBonusImage.gameObject.SetActive(true);
				if (this.RateAppPostBonusUI != null)
				{
					RateAppPostBonusUI.gameObject.SetActive(false);
				}
				
				DailyBonusText.text = "Get Credits";
				// Returns early so that the green daily bonus sprites set at the end of the method
				// don't replace the watch-to-earn look.
				return;
			} else
			{
				// Kill Animation Sequence
				if(DailyBonusBounce != null)
				{
					// Nothing to click, so the bounce is stopped and the image goes back to its
					// saved position.
					DailyBonusBounce.Kill();
					DailyBonusBounce = null;
					DailyBonusImage.transform.localPosition = DailyBonusBounceStartingPosition;
				}

				if (this.DailyBonusVFX != null && this.DailyBonusVFX.activeSelf)
	            {
	                this.DailyBonusVFX.SetActive(false);
	            }

	            User user = UserManager.Instance.User;
        		// Time left is the last collection plus the bonus duration, minus now. For
        		// example, a collection at 10:00 with 1440 minutes checked at 13:15:30
        		// next-day-minus leaves 20:44:30, shown as "20:44:30".
        		var nextCredit = user.LastCollection + TimeSpan.FromMinutes(user.DailyBonusMinuteDuration);
				var timeRemaining = nextCredit - DateTime.Now;
				string timeLeft = string.Format("{0}:{1:00}:{2:00}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);

	            DailyBonusText.text = timeLeft;
	            DailyBonusTimerSprite.SetActive(true);

	            if (this.RateAppTimerText != null)
	            {
	                // When RateAppDialogV2 allows it at a multiplier of 100, the rate-app button
	                // replaces the bonus image. Otherwise the bonus image is shown. Both show the
	                // same countdown.
	                var shouldShowRate = RateAppDialogV2.CanShowFromMultiplier(100d);
	                if (shouldShowRate)
	                {
	                    if (DailyBonusImage.gameObject.activeSelf)
	                    {
	                        DailyBonusImage.gameObject.SetActive(false);
	                    }

	                    if (!RateAppPostBonusUI.gameObject.activeSelf)
	                    {
	                        RateAppPostBonusUI.gameObject.SetActive(true);
	                    }
	                }
	                else
	                {
	                    if (!DailyBonusImage.gameObject.activeSelf)
	                    {
	                        DailyBonusImage.gameObject.SetActive(true);
	                    }

	                    if (RateAppPostBonusUI.gameObject.activeSelf)
	                    {
	                        RateAppPostBonusUI.gameObject.SetActive(false);
	                    }
	                }

	                this.RateAppTimerText.text = timeLeft;
	            }
        	}
        } else
        {
			// The bonus can be collected, so the bonus image is shown and the rate-app button is
			// hidden.
			DailyBonusText.text = "Ready";


			if (!DailyBonusImage.gameObject.activeSelf)
            {
                DailyBonusImage.gameObject.SetActive(true);
            }

            if (this.RateAppPostBonusUI != null && this.RateAppPostBonusUI.gameObject.activeSelf)
            {
            	RateAppPostBonusUI.gameObject.SetActive(false);
            }
        }

        // Reached in the countdown and Ready states. The watch-to-earn state has already returned.
        if(DailyBonusButtonSprite != null)
        {
			DailyBonusButtonSprite.SetSprite("ui_button_no_chrome_green");	
		}
		
		DailyBonusImage.SetSprite("DailyBonusButton");
		DailyTitleSprite.SetSprite("DailyBonus");
    }

    private void BonusButton_OnClick()
    {
		// A collectible bonus comes before watch-to-earn. When neither is available, a click does
		// nothing.
		if (CanCollectDailyBonus())
		{
			DailyBonusButton_OnClick();
		}
		else if (CanShowWatchToEarn())
		{
			OnWatchToEarnClick();
		}
    }

    private void OnWatchToEarnClick()
    {
        var dialog = UI.DialogManager.CreateDialog<WatchToEarnDialog>("WatchToEarnDialog");

        dialog.Init("lobby", true);

        UI.DialogManager.Queue(dialog, false);
    }

    private void DailyBonusButton_OnClick()
    {
        // Checked again so that a direct call cannot collect early.
        if (!this.CanCollectDailyBonus())
        {
            return;
        }

        if (GameConfig.Instance.ManagedGameConfig.DailyBonusType == "CollectCoin")
        {
            var user = UserManager.Instance.User;
            // The collection is saved at once. When CollectBonus returns null, none of the
            // effects, stats or extra credits below happen.
            var resource = user.CollectBonus();
            UserManager.Instance.Save(true);

            if (resource != null)
            {
                // Track daily bonus inflow
                StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "dailyBonus", resource.Count);
                StatsManager.Instance.LogEvent("collectDailyBonus",
                        new Dictionary<string, object>() {{"playerLevel", user.Level.LevelNum.ToString()},
                                                        {"credits", resource.Count.ToString()}});

                if (this.DailyBonusAnimationPrefab)
                {
                    Instantiate(this.DailyBonusAnimationPrefab, this.DailyBonusCoinEmitter.transform.position, Quaternion.identity);
                    AudioClip creditUp = Resources.Load("Audio/CreditsRollUp") as AudioClip;
                    SlotsAudioManager.Instance.Play(creditUp, 1.0f, 0.0f, -1.0f);
                }

                double creditSum = user.DailyBonusCreditBuff;

                // The credit buff is kept apart from the base amount. For example, a count of 1200
                // with a buff of 200 shows "+1000 Credits".
                double bonusFlyupAmount = resource.Count - creditSum;

                var scrollText = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
                if (scrollText != null)
                {
                    scrollText.Fire("+" + bonusFlyupAmount + " Credits", new Vector3(240.0954f, -164.8704f, 412.0f));
                }

                VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
                VIPTier tierReward = config.Tiers[user.CalculateVIPTier(config.Tiers)];
                // The VIP bonus is the base times the tier percentage, rounded. A base of 1000 at
                // 0.1 adds 100 credits, which makes creditSum 300 with the 200 buff.
                double creditPercentBonus = System.Math.Round(bonusFlyupAmount * tierReward.DailyBonusPercent);
                user.Credits += creditPercentBonus;
                creditSum += creditPercentBonus;

                double multiplierBonus = 0f;
                if (DailyBonusMultiplier > 1.0f)
                {
                    // The multiplier applies to the base plus the bonuses so far. With the numbers
                    // above and a multiplier of 2, (1000 + 300) * 1 = 1300 is added, and creditSum
                    // becomes 1600.
                    multiplierBonus = ((bonusFlyupAmount + creditSum) * (DailyBonusMultiplier - 1.0f));
                    user.Credits += multiplierBonus;
                    creditSum += multiplierBonus;
                }

                // A second save stores the VIP and multiplier credits added after the first save.
                UserManager.Instance.Save(true);

                if (creditSum > 0)
                {
                    scrollText = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
                    // The bonus flyup sits a little above the base flyup, and only appears when
                    // some extra credits were given.
                    scrollText.Fire("+" + creditSum + " Bonus", new Vector3(240.0954f, -140f, 412.0f));
                }

                // Win points are granted only when the balance before this collection (minus the
                // collected count and the VIP and multiplier credits) is under the level's
                // low-balance threshold.
                if (user.Credits - resource.Count - creditPercentBonus - multiplierBonus < (user.Level.LowBalanceThreshold0))
                {
                    user.GrantWinPoints(user.Level.WinPointsOnCollect);
                }

				IncentiveManager.Instance.FlushAndCreateDailyBonusIncentive();

				UserManager.Instance.SetQuestResource("Daily_Bonus_Collected", 1, true);

                // A new timer loop is needed, because the previous one ended once the bonus became
                // collectible.
                StartCoroutine(UpdateDailyBonusTimer());
            }
        } 
        else
        {
            if (WheelInstance == null)
            {
                // The wheel is built once on first use and then only shown or hidden. The lobby UI
                // is hidden while the wheel is shown.
                WheelInstance = Instantiate(this.LobbyWheelPrefab) as LobbyWheel;
                WheelInstance.transform.SetParent(this.WheelContainer.transform, false);
                WheelInstance.UpdatePayouts(WheelMachine.GetPayoutMap());

	            if (WheelInstance.CreditView != null)
	            {
	                WheelInstance.CreditView.ListenForChanges(UserManager.Instance.User);
	            }

                WheelInstance.OnSpinClick += OnWheelSpinClick;
                WheelInstance.BackToLobbyButton.OnClick += OnBackToLobbyClick;
            }

            if(UIContainer != null)
            {
            	UIContainer.SetActive(false);
            }

            WheelInstance.gameObject.SetActive(true);
        }
    }

    private bool CanCollectDailyBonus()
    {
        if (GameConfig.Instance.ManagedGameConfig.DailyBonusType == "CollectCoin")
        {
            var user = UserManager.Instance.User;
            // The comparison is strict. With 1440 minutes, exactly 24 hours after the last
            // collection still returns false.
            return (DateTime.Now - user.LastCollection) > (TimeSpan.FromMinutes(user.DailyBonusMinuteDuration));
        }
        else
        {
            return WheelMachine.CanSpin();
        }
    }

    private void OnBackToLobbyClick()
    {
    	if(UIContainer != null)
    	{
    		UIContainer.SetActive(true);
    	}

        // Shows the lobby UI again and hides the wheel without destroying it, so the next visit
        // reuses it.
        WheelInstance.gameObject.SetActive(false);
	}

    private void OnWheelSpinClick(LobbyWheel wheel)
    {
        // Clicks are ignored while the wheel is moving.
        if (!wheel.IsIdle)
        {
            return;
        }

        if (WheelInstance.CreditView != null)
        {
            // Credit updates are paused before the spin, so the balance doesn't change before the
            // wheel stops. A null result means no spin, so updates resume and nothing else
            // happens.
            WheelInstance.CreditView.PauseUpdates();
        }

        LobbyWheelResult result = WheelMachine.Spin();
        if (result == null)
        {
            if (WheelInstance.CreditView != null)
            {
                WheelInstance.CreditView.ResumeUpdates();
            }
            return;
        }

        // Track daily bonus inflow
        StatsManager.Instance.QuickEvent("collectDailyBonus", false);
        IncentiveManager.Instance.FlushAndCreateDailyBonusIncentive();
        UserManager.Instance.User.Stats.TrackInflow("wheel", result.CreditGain);

        StartCoroutine(this.SpinWheel(WheelInstance, result));
        StartCoroutine(UpdateDailyBonusTimer());
    }

    private IEnumerator SpinWheel(LobbyWheel wheel, LobbyWheelResult result)
    {
        // Called with WheelInstance, so the wheel parameter and the field point to the same wheel.
        // The steps are: start, wait out the start-up phase, stop on the reward, wait until idle,
        // wait 2 seconds, let the credits update, then wait 4 more seconds and go back to the
        // lobby.
        WheelInstance.StartSpin();
        while (wheel.IsStarting)
        {
            yield return null;
        }

        wheel.StopAtReward(result.WheelReward.RewardType);
        while (!wheel.IsIdle)
        {
            yield return null;
        }

        yield return new WaitForSeconds(2);

        if (wheel.CreditView != null)
        {
            wheel.CreditView.ResumeUpdates();
        }

        yield return new WaitForSeconds(4);

        OnBackToLobbyClick();
    }

    private void OnCardClick(LobbyCard card)
    {
        // Only cards with a bundle start a slot transition. The cast expects such cards to be
        // DownloadableLobbyCard.
        if (card.Bundle != null)
        {
            TransitionToSlot(card.Bundle, (DownloadableLobbyCard)card);
        }
    }

    protected override string GetPromoImageURL(CrossPromotion promo)
    {
        return promo.ClassicLobbyURL;
    }

    public override void ShowPromoImage(CrossPromotion promo, Texture2D image)
    {
        // Builds a one-sprite collection from the downloaded texture, with its pivot at the
        // centre, and puts it at the same x = -14 spot as an event card. Shift(12) then moves the
        // existing pages, so a page at 60 moves to 72.
        this.PageOffset += 12f;

        GameObject crossPromoImage = Resources.Load<GameObject>("DialogPrefabs/CrossPromoLobbyCard");
        crossPromoImage = (GameObject)Instantiate(crossPromoImage);
        crossPromoImage.transform.parent = this.PageContainer;

        tk2dSprite spriteContainer = crossPromoImage.GetComponent<tk2dSprite>();
        tk2dSpriteCollectionData data = tk2dSpriteCollectionData.CreateFromTexture(image, tk2dSpriteCollectionSize.Default(), new string[] { "Image" }, new Rect[] { new Rect(0, 0, image.width, image.height) }, new Vector2[] { new Vector2(image.width / 2f, image.height / 2f) });
        spriteContainer.SetSprite(data, "Image");

        crossPromoImage.transform.localScale = Vector3.one;
        crossPromoImage.transform.localPosition = new Vector3(-14f, 0f, -0.5f);

        Shift(12);

        tk2dUIItem clickable = crossPromoImage.GetComponent<tk2dUIItem>();
        if (clickable != null)
        {
            clickable.OnClick += delegate { TriggerCrossPromo(promo, null); };
        }
    }

    private IEnumerator LoadCarouselPromoImage()
    {
        CrossPromotion promo;
        // Downloads only when a cross-promo exists and has a carousel image URL. A failed download
        // leaves the carousel as it is.
        if (TryGetCrossPromo(out promo) && !string.IsNullOrEmpty(promo.CarouselImageURL))
        {
            WWW imageDownload = new WWW(promo.CarouselImageURL);
            yield return imageDownload;
            if (string.IsNullOrEmpty(imageDownload.error))
            {
                // The 2x2 texture takes on the downloaded image's size when LoadImageIntoTexture
                // runs.
                Texture2D image = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                imageDownload.LoadImageIntoTexture(image);
                Carousel.SetCrossPromoImage(promo, image);
            }
        }
    }

    public void Shift(int amount)
    {
        // Moves every page by the same amount and grows the scroll length by it. A negative amount
        // moves pages left and shortens the scroll length.
        foreach (LobbyPage page in this.AllPages)
        {
           page.transform.localPosition += new Vector3(amount, 0, 0);
        }
        ScrollArea.ContentLength += amount;
    }

    public override void ShowUserMod(UserMod userMod)
    {
        // Does nothing when the notice dialog could not be created in Start.
        if (ModNotif == null)
        {
            return;
        }

        ModNotif.Text.text = userMod.Message;
        ModNotif.Text.Commit();

        if (UI != null)
        {
            UI.DialogManager.Queue(ModNotif, false);
        }
    }

    private void PrevPageButton_OnClick()
    {
        // Allowed only when the container is at least one page width to the left. The tween is
        // relative, so with a width of 48 it moves from -48 to 0.
        if (this.PageContainer.position.x <= -this.PageUnitWidth && !this.AnimatingPage)
        {
            this.AnimatingPage = true;
            HOTween.To(this.PageContainer, .2f, new TweenParms().Ease(EaseType.EaseOutQuad).Prop("position", new Vector3(this.PageUnitWidth, 0), true).OnComplete(delegate(TweenEvent t) { this.AnimatingPage = false; }));
        }
    }

    private void NextPageButton_OnClick()
    {
        // Allowed while the container is to the right of the last page. With 3 layouts and a width
        // of 48 the limit is -96, so a click at -48 moves to -96 and further clicks do nothing.
        if (this.PageContainer.position.x > -(this.PageUnitWidth * (this.Layouts.Count - 1))
            && !this.AnimatingPage)
        {
            this.AnimatingPage = true;
            HOTween.To(this.PageContainer, .2f, new TweenParms().Ease(EaseType.EaseOutQuad).Prop("position", new Vector3(-this.PageUnitWidth, 0), true).OnComplete(delegate(TweenEvent t) { this.AnimatingPage = false; }));
        }
    }

    private void UpdateLobbyVFX()
    {
        // The slot one ahead of the shown slot is hidden each tick, so a shimmer stays on for
        // about five ticks. For example, tick 7 with a pool of 6 shows slot 1 and hides slot 2.
        int showSlot = VFXTick % VFXShimmerPool.Length;
        int hideSlot = (showSlot + 1) % VFXShimmerPool.Length;

        // The step is the page width divided by 5, cut to an int. It is used both as the number of
        // positions and as the spacing. With a width of 48, the step is 9, and tick 7 puts the
        // shimmer at x = 63.
        int layoutCount = (int)PageUnitWidth / 5;
        int index = VFXTick % layoutCount;
        var vfxLive = VFXShimmerPool[showSlot];
        var livePos = vfxLive.transform.position;
        livePos.x = index * layoutCount;
        vfxLive.transform.position = livePos;
        vfxLive.SetActive(true);

        vfxLive = VFXShimmerPool[hideSlot];
        vfxLive.SetActive(false);

        // Pages shine in turn, one per tick, starting again from the first page after the last.
        int pageToShimmer = VFXTick % AllPages.Length;
        if (AllPages[pageToShimmer] != null)
        {
            AllPages[pageToShimmer].ShineRandom();
        }

        if (GiftingVFX != null)
        {
            // Gifting shows on ticks where tick % 9 is 0 or 1. VIP shows where (tick + 3) % 9 is 0
            // or 1, which means tick % 9 is 6 or 7, so the two never show at the same time.
            GiftingVFX.SetActive((VFXTick % 9) < 2);
        }

        if (VIPVFX != null)
        {
            VIPVFX.SetActive(((VFXTick + 3) % 9) < 2);
        }

        VFXTick++;
    }

    public override void EmitCoinDoobers()
    {
        // Spawns the credit win effect at CreditEmitter's position and plays the same roll-up
        // sound used for redeemed credits and the daily bonus.
        Instantiate(this.CreditWinPrefab, this.CreditEmitter.transform.position, Quaternion.identity);
        AudioClip creditUp = Resources.Load("Audio/CreditsRollUp") as AudioClip;
        SlotsAudioManager.Instance.Play(creditUp, 1.0f, 0.0f, -1.0f);
    }
}
