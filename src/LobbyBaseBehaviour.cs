/*
 * Runs the slot lobby scene. Start keeps a single LoadTarget, moves the state machine into the
 * lobby and loads cached lobby card images. It also subscribes to push, asset-bundle error and
 * scroll button events, and queues the daily bonus and special offer dialogs. DoNetworkUpdates
 * then runs as a coroutine that chains the version-upgrade check, bundle downloads, user mods,
 * cross-promo and multi-promo setup, and ends with the heavy data download. Choosing a machine
 * goes through TransitionToSlot, which records the choice on LoadTarget before loading the Slot or
 * MultiSlot scene. Incentive and push rewards are applied to the user and saved through
 * UserManager, and subclasses supply the scroll area and may override the display hooks.
 */
using Engine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.IO;

public abstract class LobbyBaseBehaviour : MonoBehaviour
{
	public static bool UnlockAllMachines { get; set; }
	public static double DailyBonusMultiplier { get; set; }

	public tk2dSpriteCollectionData LocalLobbyCardSprites;
	public tk2dUIItem ScrollLeftButton;
	public tk2dUIItem ScrollRightButton;
	/// <summary>
	/// Amount added to or subtracted from BaseScrollArea.Value on each scroll button click; with
	/// 0.1, a click tweens the value from 0.4 to 0.5 or to 0.3 over half a second.
	/// </summary>
	public float ScrollButtonInterval = 0.1f;
	public DooberEmitter CreditEmitter;
	public GameObject CreditWinPrefab;

	/// <summary>
	/// Receives the chosen machine name, load type and high-roller flag in LoadSlot; Start finds or
	/// creates it and destroys any duplicates.
	/// </summary>
	protected LoadTarget LoadTarget;

	public abstract tk2dUIScrollableArea BaseScrollArea { get; }

	protected CrossPromoConfig crossPromoConfig = new CrossPromoConfig();
	/// <summary>
	/// Used by DoNetworkUpdates both for the upgrade-info JSON and for downloading bundles and
	/// their dependencies.
	/// </summary>
	private RemoteAssetManager AssetManager = new RemoteAssetManager();
	/// <summary>
	/// Filled by CheckGameEventTriggers with the events that GameEventManager reports as valid.
	/// </summary>
	protected IEnumerable<GameEvent> ActiveEvents { get; set; }

	/// <summary>
	/// Raised by DoNetworkUpdates after a user mod executes and carries a message, right after
	/// ShowUserMod is called.
	/// </summary>
	public event Action ReloadLobby;

	public virtual void Start()
	{
		StatsManager.Instance.QuickEvent("Lobby_Started");

		// Target 60 fps for smoothness, use the system's sleep timeout
		Application.targetFrameRate = 60;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		// Reuses a LoadTarget already in the scene; if none is found, one is created on a new
		// GameObject so that LoadSlot has a target to write to.
		LoadTarget = LoadTarget.FindObjectOfType<LoadTarget>();
		if (LoadTarget == null)
		{
			GameObject ltObj = new GameObject("LoadTarget");
			LoadTarget = ltObj.AddComponent<LoadTarget>();
		}

		// if there is more than one load target delete it to fix duped load targets
		var loadTargets = FindObjectsOfType(typeof(LoadTarget));
		foreach (var v in loadTargets)
		{
			if (v != LoadTarget)
			{
				Destroy((v as LoadTarget).gameObject);
			}
		}

		// Only moves to a fresh LobbyGameState when coming from initial loading or when already in
		// the lobby; any other state is left untouched.
		if(GameStateMachine.Instance.CurrentState is InitLoadingGameState || GameStateMachine.Instance.CurrentState is LobbyGameState)
		{
			GameStateMachine.Instance.TransitionTo(new LobbyGameState());
		}

		LoadCachedLobbyCards();

		// Started as a coroutine so the network steps proceed across frames while Start goes on
		// with the synchronous checks below.
		StartCoroutine(DoNetworkUpdates());
		AdManager.Instance.PreloadAds();

		AssetBundleManager.Instance.OnLoadError += OnAssetBundleLoadError;

		ScrollLeftButton.OnClick += ScrollLeftButton_OnClick;
		ScrollRightButton.OnClick += ScrollRightButton_OnClick;
		UpdateScrollButtonVisibility();

		PushHandler.Instance.OnPushDataReceived += OnPushDataReceived;

		// Both run on every Start; the daily bonus dialog is queued here, and its credits are
		// granted only when the dialog closes.
		CheckForConsecutiveDailyBonus();
		CheckGameEventTriggers();

		// Nag users with the special offer if they haven't viewed it in last 30 minutes (and offer is still valid)
		if (SpecialOfferDialog.CurrentOffer != null)
		{
			if ((DateTime.UtcNow - SpecialOfferDialog.LastViewed).TotalMinutes >= 30)
			{
				var ui = FindObjectOfType<UILogic>();
				var dialog = ui.DialogManager.CreateDialog<SpecialOfferDialog>("SpecialOfferDialog");
				dialog.Initialize((sender, e) => { });
				ui.DialogManager.Queue(dialog);
			}
		}
	}

	/// <summary>
	/// Second-phase setup. It checks incentives and flushes the noon incentive. When the
	/// RememberLobbyPosition experiment is 1 and a position was saved, it restores the scroll value
	/// that Update writes every frame.
	/// </summary>
	protected void PostStart()
	{
		CheckIncentives();

		// Trigger any incentives that will be ready shortly
		IncentiveManager.Instance.FlushAndCreateNoonIncentive();

		int rememberLobbyPosExp = UserManager.Instance.GetExperiment("RememberLobbyPosition");
		if (rememberLobbyPosExp == 1 && UserManager.Instance.User.LobbyPositionSaved)
		{
			BaseScrollArea.Value = (float)UserManager.Instance.User.LastLobbyPosition;
		}

		StatsManager.Instance.QuickEvent("Lobby_StartCompleted");
	}

	public virtual void Update()
	{
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

		// save cloud data
		UserManager.Instance.User.LobbyPositionSaved = true;
	    // Writing this every frame keeps the stored position current for PostStart to restore on
	    // the next lobby load; nothing here calls Save, so the value persists only through later
	    // saves.
	    UserManager.Instance.User.LastLobbyPosition = BaseScrollArea.Value;
	}

	/// <summary>
	/// Hides both scroll buttons unconditionally; it runs at Start and again after each scroll
	/// tween finishes.
	/// </summary>
	private void UpdateScrollButtonVisibility()
	{
		ScrollLeftButton.gameObject.SetActive(false);
		ScrollRightButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Rebuilds lobby card textures from PNG files in persistentDataPath, using the last bundle
	/// config the user received; it returns early when there is no config or no local sprite
	/// collection.
	/// </summary>
	private void LoadCachedLobbyCards()
	{
		Engine.BundleConfig bundleConfig = UserManager.Instance.User.LastBundleConfig;
		if (bundleConfig == null)
		{
			return;
		}

		if (LocalLobbyCardSprites == null)
		{
			return;
		}

		foreach (Engine.BundleDescription bundle in bundleConfig.Bundles)
		{
			// Skips bundles that are already in the shared remote card map or are already in the
			// local sprite collection, where GetSpriteIdByName returns -1 for a missing name;
			// bundles with no saved PNG are skipped too.
			if(Util.RemoteLobbyCardMap.ContainsKey(bundle.Name))
			{
				continue;
			}

			// dont load ones we already have
			if (LocalLobbyCardSprites.GetSpriteIdByName(bundle.Name) != -1)
			{
				continue;
			}

			string filepath = System.IO.Path.Combine(Application.persistentDataPath, bundle.Name + ".png");
			if (!System.IO.File.Exists(filepath))
			{
				continue;
			}

			// LoadImage resizes the 2x2 texture to the image's own dimensions, and the texture
			// enters the map only when decoding succeeds.
			var tex = new Texture2D(2, 2, TextureFormat.ARGB4444, false);
			if (tex.LoadImage(System.IO.File.ReadAllBytes(filepath)))
			{
				Util.RemoteLobbyCardMap[bundle.Name] = tex;
			}
		}
	}

	private void ScrollLeftButton_OnClick()
	{
		Holoville.HOTween.Sequence sequence = new Holoville.HOTween.Sequence();
		// Tweens the scroll value down by one interval over 0.5 seconds, then reruns the
		// visibility update; the target value is not clamped here.
		sequence.Append(Holoville.HOTween.HOTween.To(this.BaseScrollArea, 0.5f, "Value", this.BaseScrollArea.Value - ScrollButtonInterval));
		sequence.AppendCallback(() => this.UpdateScrollButtonVisibility());
		sequence.Play();
	}

	private void ScrollRightButton_OnClick()
	{
		Holoville.HOTween.Sequence sequence = new Holoville.HOTween.Sequence();
		sequence.Append(Holoville.HOTween.HOTween.To(this.BaseScrollArea, 0.5f, "Value", this.BaseScrollArea.Value + ScrollButtonInterval));
		sequence.AppendCallback(() => this.UpdateScrollButtonVisibility());
		sequence.Play();
	}

	private void OnDestroy()
	{
		// Without this, a destroyed lobby would stay subscribed and receive push and asset-bundle
		// error callbacks. The scroll button subscriptions made in Start are not removed here.
		PushHandler.Instance.OnPushDataReceived -= OnPushDataReceived;
		AssetBundleManager.Instance.OnLoadError -= OnAssetBundleLoadError;
	}

	private void OnApplicationQuit()
	{
		UnityEngine.Debug.Log("Lobby Session End Quit");
		StatsManager.Instance.SessionEnd();
	}

	/// <summary>
	/// Pausing ends the stats session. Resuming logs and clears the notification id, collects any
	/// incentive rewards that are now available, and starts a new session.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			UnityEngine.Debug.Log("Lobby Session End Pause");
			StatsManager.Instance.SessionEnd();
		}
		else
		{
			UnityEngine.Debug.Log("Lobby Session Start Pause");
			UnityEngine.Debug.Log("NOTIF ID: " + ELANManager.GetNotifID());
			ELANManager.ClearNotifID();

			// This was when the game is coming back in focus (or resumed, not being shut down)
			CheckIncentives();

			StatsManager.Instance.SessionStart();
		}
	}

	/// <summary>
	/// Hook for subclasses to display a cross-promo image; LoadPromoImage calls it after a
	/// successful download.
	/// </summary>
	public virtual void ShowPromoImage(Engine.CrossPromotion promo, Texture2D texture)
	{
		// Do nothing
	}

	/// <summary>
	/// Hook called by DoNetworkUpdates when an executed user mod carries a message.
	/// </summary>
	public virtual void ShowUserMod(UserMod userMod)
	{
		// Do nothing
	}

	/// <summary>
	/// Clears the promoted-download failure flag whenever AssetBundleManager reports a load error;
	/// an override drops this reset unless it calls base.
	/// </summary>
	public virtual void OnAssetBundleLoadError()
	{
		AssetBundleManager.Instance.PromotedDownloadFailure = false;
	}

	public void TransitionToSlot(Engine.BundleDescription bundle, DownloadableLobbyCard card)
	{
		TransitionToSlot(bundle.Name, bundle.LoadType, card);
	}

	/// <summary>
	/// ComingSoon cards are ignored. Remote machines are downloaded first through LoadSlotAsync,
	/// and any other load type goes straight to LoadSlot.
	/// </summary>
	public void TransitionToSlot(string name, string type, DownloadableLobbyCard card)
	{
		if (name == "ComingSoon")
		{
			return;
		}

		UnityEngine.Debug.Log(name + " " + type);
		if (type == "Remote")
		{
			StartCoroutine(LoadSlotAsync(name, card));
		}
		else
		{
			LoadSlot(name, type);
		}
	}

	/// <summary>
	/// Logs the selection, then records it on LoadTarget, marking it high roller when a
	/// HighRollerConfig Id equals the name. Expects LastBundleConfig to be non-null.
	/// </summary>
	private void LoadSlot(string name, string type)
	{
		StatsManager.Instance.LogEvent("selectMachine", new Dictionary<string, object>{ {"machine", name} });

		bool isHighRoller = false;
		if (UserManager.Instance.User.LastBundleConfig.HighRollerConfigs != null)
		{
			foreach (Engine.HighRollerConfig highRollerConfig in UserManager.Instance.User.LastBundleConfig.HighRollerConfigs)
			{
				if (highRollerConfig.Id == name)
				{
					isHighRoller = true;
					break;
				}
			}
		}

		UnityEngine.Debug.Log("TRANSITIONING TO " + name);
		LoadTarget.MachineName = name;
		LoadTarget.LoadType = type;
		LoadTarget.IsHighRoller = isHighRoller;

		// A non-empty TextAsset named after the machine plus Config selects MultiSlot. For
		// example, machine Foo with Resources/FooConfig loads MultiSlot, with the name passed
		// through MultiSlotLoader.TargetMachine. Otherwise the single Slot scene loads.
		TextAsset mszConfigFile = Resources.Load<TextAsset>(name + "Config");
		if (mszConfigFile == null || mszConfigFile.bytes.Length == 0)
		{
			// Single Slot
			Application.LoadLevel("Slot");
		}
		else
		{
			// MSZ
			MultiSlotLoader.TargetMachine = name;
			Application.LoadLevel("MultiSlot");
		}
	}

	// Coroutine method for loading ios/android slots and advancing the comingsoon meter
	private IEnumerator LoadSlotAsync(string machineName, DownloadableLobbyCard card)
	{
		// disallow starting a download if already downloading
		if (card.IsRemoteDownloading())
		{
			UnityEngine.Debug.Log("Lobby already downloading");
			yield break;
		}

		// get the bundle info
		Engine.BundleDescription bundle = UserManager.Instance.User.LastBundleConfig.Bundles.Find((Engine.BundleDescription b) => b.Name == machineName);
		if (bundle == null)
		{
			UnityEngine.Debug.Log("Couldnt find bundle description for slot " + machineName);
			yield break;
		}

		AssetBundleLoader loader = new AssetBundleLoader();

		// get remote bundle and store it locally
		// the boolean flag makes it preload by adding it to the cache
		loader.warmCache = true;

		// start showing download progress, wait for the bundle to pre cache
		card.ShowDownloadProgress(loader);
		string url = AssetBundleManager.GetBundleUrl(bundle);
		// Waits until the bundle is fetched into the cache; the asset name passed is the machine
		// name with Machine appended.
		yield return StartCoroutine(loader.LoadBundle(url, bundle.Version, machineName + "Machine"));

		// done downloading, default back to comingsoon immediately (it should only stick for a few frames until the slot loads)
		card.EndDownloadProgress();

		// load the requested slot now that its pre-cached
		LoadSlot(machineName, bundle.LoadType);
	}

	/// <summary>
	/// Runs once per lobby start as a chain of network steps. Each yield return makes a step wait
	/// for the one before it, while plain StartCoroutine calls run alongside the chain.
	/// </summary>
	private IEnumerator DoNetworkUpdates()
	{
		string upgradeUrl = RemoteAssetManager.GetPlatformUrl("VersionUpgrade.txt");
		RemoteJSON remoteUpgradeInfo = AssetManager.Load<RemoteJSON>(upgradeUrl, 0, minCache: 10);
		// Runs whenever the upgrade JSON finishes loading, independent of the steps below. When
		// the data has an upgradeInfo entry, it shows an install dialog built from the message,
		// url and required values, with defaults for any missing key.
		remoteUpgradeInfo.OnComplete += (RemoteAsset remoteAsset) =>
		{
			string command = "upgradeInfo";
			if (remoteUpgradeInfo.Data != null && remoteUpgradeInfo.Data.ContainsKey(command))
			{
				Dictionary<string, object> info = remoteUpgradeInfo.Data[command] as Dictionary<string, object>;

				string updateMessage = info.ContainsKey("message") ?
					info["message"] as string :
					"Upgrade your app now for the latest improvements, fixes, and machines!";

				RateAppConfig rateAppConfig = PlatformConstants.GetConfig<Engine.RateAppConfig>();
				string defaultUrl = rateAppConfig != null ?
					rateAppConfig.Url :
					"http://games.example/";

				string targetUrl = info.ContainsKey("url") ?
					info["url"] as string :
					defaultUrl;

				// A required value that is missing or is not a bool counts as false; the dialog
				// receives the negated value for both of its flags.
				bool required = info.ContainsKey("required") ?
					info["required"] as bool? ?? false :
					false;

				UILogic uiController = GameObject.FindObjectOfType<UILogic>();
				uiController.ShowGenericDialog("Install Update?", updateMessage, () => { Application.OpenURL(targetUrl); }, !required, !required);
			}
			else
			{
				UnityEngine.Debug.Log("No version upgade data currently found.");
			}
			// Disposed after handling, whether or not upgrade data was present.
			remoteUpgradeInfo.Dispose();
		};

		// Waits for the lobby bundles and their dependencies before moving on to the user mod.
		yield return StartCoroutine(Util.TryDownloadBundleAndDependencies(AssetManager, LocalLobbyCardSprites));

		//Usermod attempt
		string usrModUrl = PlatformConstants.REMOTE_GAME_BASE + "/Users/" + UserManager.Instance.User.UserID + "/UserMod.bytes";
		WWW usrModWWW = new WWW(usrModUrl);
		yield return usrModWWW;

		if (string.IsNullOrEmpty(usrModWWW.error))
		{
			try
			{
				StatsManager.Instance.QuickEvent("UserMod_Found", true);
				Stream usrModStream = new MemoryStream(usrModWWW.bytes);
				UserMod usrMod = new UserMod(usrModStream);
				// Only a successful execution saves the user and logs the version; a non-empty
				// message also triggers ShowUserMod and ReloadLobby. Experiment overrides below
				// are applied whether or not the mod executed.
				if (usrMod.TryExecuteMod(UserManager.Instance.User))
				{
					UserManager.Instance.Save(true);
					StatsManager.Instance.LogEvent("UserMod_Executed", new Dictionary<string, object>{ { "Version" , usrMod.Version } }, true);

					if (!string.IsNullOrEmpty(usrMod.Message))
					{
						ShowUserMod(usrMod);
						
						if(ReloadLobby != null)
						{
							ReloadLobby();
						}
					}
				}

				if (usrMod.Experiments != null)
				{
					foreach (Engine.Experiment exp in usrMod.Experiments)
					{
						UserManager.Instance.SetExperimentOverride(exp.Name, exp.Value);
					}
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("Exception while retrieving usermod file from net:\n" + e.ToString());
			}
		}
		else
		{
			UnityEngine.Debug.Log("No UserMod found!");
		}

		// Sent after any user-mod experiment overrides have been applied.
		StatsManager.Instance.SendExperimentStats();

		// Started without waiting, so preloading runs in parallel with the steps that follow.
		StartCoroutine(AssetBundleManager.Instance.PreloadLoop());

		// Download Xpromo config, if it doesn't exist (different from load from web)
		if (!UserManager.Instance.CrossPromosLoaded)
		{
			yield return StartCoroutine(LoadCrossPromoConfig());
		}
		Engine.CrossPromotion promo;
		// Each placement downloads its image only when its experiment is nonzero. The dialog and
		// out-of-credits placements also store the promo on those dialog classes.
		if (TryGetCrossPromo(out promo))
		{
			// Download the Xpromo image for the game
			if (UserManager.Instance.GetExperiment("XPromoLobby") != 0)
			{
				StartCoroutine(LoadPromoImage(promo));
			}
			// Download the Xpromo image, if applicable, for the dialog
			if (UserManager.Instance.GetExperiment("XPromoOOCDialog") != 0 || UserManager.Instance.GetExperiment("XPromoLobbyDialog") != 0)
			{
				CrossPromoDialog.CrossPromo = promo;
				StartCoroutine(LoadPromoImage(promo.ClassicDialogURL, AdditionalPlacement.Dialog));
			}
			// Download the Xpromo image, if applicable, for OOC
			if (UserManager.Instance.GetExperiment("XPromoOOC") != 0)
			{
				OutOfCreditsDialogXPromo.CrossPromo = promo;
				StartCoroutine(LoadPromoImage(promo.ClassicOocURL, AdditionalPlacement.Ooc));
			}
		}

		// The first lobby load in the AdManager's lifetime fires session_start and sets the flag;
		// every later load fires return_to_lobby.
		if (AdManager.Instance.LoadedLobbyOnce)
		{
			AdManager.Instance.TriggerAdHook("return_to_lobby");
		}
		else
		{
			AdManager.Instance.TriggerAdHook("session_start");
			AdManager.Instance.LoadedLobbyOnce = true;
		}

		if (UserManager.Instance.GetExperiment("MultiPromoDisabled") == 0)
		{
			yield return StartCoroutine(MultiPromoConfig.Instance.LoadFromWeb());

			// Images are preloaded only when the config loaded, the user level is above 5 and
			// preloading has not already happened. At most the first 8 valid entries are
			// preloaded, so 3 entries load all 3 and 12 entries load 8.
			if (MultiPromoConfig.Instance.Loaded && UserManager.Instance.User.Level.LevelNum > 5 && !MultiPromoConfig.Instance.Preloaded)
			{
				for (int i = 0; i < MultiPromoConfig.Instance.ValidMultiPromo.Entries.Count && i < 8; i++)
				{
					StartCoroutine(MultiPromoConfig.Instance.PreloadEntryImage(MultiPromoConfig.Instance.ValidMultiPromo.Entries[i].ImageURL));
				}
			}
		}

		// download heaviest bundle last, intended to block slot loads
		AssetBundleManager.Instance.DownloadNewData();
	}

	/// <summary>
	/// Takes its URL from the overridable GetPromoImageURL. On success it passes the texture to
	/// ShowPromoImage, records the first view and logs CrossPromoView. A download error or an empty
	/// URL is only logged.
	/// </summary>
	private IEnumerator LoadPromoImage(Engine.CrossPromotion promo)
	{
		string image = GetPromoImageURL(promo);
		if (!String.IsNullOrEmpty(image))
		{
			UnityEngine.Debug.Log("Attempting load of: " + image);
			UnityEngine.WWW imageDownload = new UnityEngine.WWW(image);
			yield return imageDownload;

			if (String.IsNullOrEmpty(imageDownload.error))
			{
				Texture2D formattedTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
				imageDownload.LoadImageIntoTexture(formattedTexture);

				ShowPromoImage(promo, formattedTexture);

				UserManager.Instance.RegisterCrossPromoFirstView(promo);

				StatsManager.Instance.LogEvent("CrossPromoView", new Dictionary<string, object>{
					{"promoID", promo.ID},
					{"source", promo.Placement},
					{"version", "V_1.0"}
				});
			}
			else
			{
				UnityEngine.Debug.LogError("Error loading profile image: " + image);
			}
		}
		else
		{
			UnityEngine.Debug.LogWarning("Xpromo image URL empty; not attempting to load.");
		}
	}

	/// <summary>
	/// Stores the downloaded texture in the static image field that matches the placement; any
	/// placement other than Ooc or Dialog throws ArgumentOutOfRangeException inside the coroutine.
	/// </summary>
	private IEnumerator LoadPromoImage(string image, AdditionalPlacement placement)
	{
		if (!String.IsNullOrEmpty(image))
		{
			UnityEngine.Debug.Log("Attempting load of: " + image);
			UnityEngine.WWW imageDownload = new UnityEngine.WWW(image);
			yield return imageDownload;

			if (String.IsNullOrEmpty(imageDownload.error))
			{
				Texture2D formattedTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
				imageDownload.LoadImageIntoTexture(formattedTexture);

				switch (placement)
				{
					case AdditionalPlacement.Ooc:
						OutOfCreditsDialogXPromo.CrossPromoImage = formattedTexture;
						break;
					case AdditionalPlacement.Dialog:
						CrossPromoDialog.CrossPromoImage = formattedTexture;
						break;
					default:
						throw new ArgumentOutOfRangeException("placement", placement, null);
				}
			}
			else
			{
				UnityEngine.Debug.LogError("Error loading profile image: " + image);
			}
		}
		else
		{
			UnityEngine.Debug.LogWarning("Xpromo image URL empty; not attempting to load.");
		}
	}

	protected virtual string GetPromoImageURL(Engine.CrossPromotion promo)
	{
		return promo.ImageURL;
	}

	/// <summary>
	/// CrossPromosLoaded is set only when the config reports Loaded, so a failed fetch is tried
	/// again on the next DoNetworkUpdates run.
	/// </summary>
	private IEnumerator LoadCrossPromoConfig()
	{
		yield return StartCoroutine(crossPromoConfig.LoadFromWeb());

		if (crossPromoConfig.Loaded)
		{
			OnCrossPromoConfigLoaded();
		}
	}

	private void OnCrossPromoConfigLoaded()
	{
		UserManager.Instance.CrossPromosLoaded = true;
		UserManager.Instance.CrossPromos = crossPromoConfig.CrossPromotions;
	}

	/// <summary>
	/// Registers the click, then opens the promo link with tracking parameters added by
	/// Engine.Util.SetAdjustParams and logs the click. A null or empty placement falls back to the
	/// promo's own placement.
	/// </summary>
	public static void TriggerCrossPromo(Engine.CrossPromotion promo, string placement = null)
	{
		UserManager.Instance.RegisterCrossPromoClick(promo);

		string trackingLink = Engine.Util.SetAdjustParams(promo.LinkURL, promo.ID, "Game", PlatformConstants.LINK_SCHEME);
		Application.OpenURL(trackingLink);

		StatsManager.Instance.LogEvent("CrossPromoClick", new Dictionary<string, object>
		{
			{"promoID", promo.ID},
			{"source", String.IsNullOrEmpty(placement) ? promo.Placement : placement},
			{"version", "V_1.0"}
		});
	}

	/// <summary>
	/// Returns false with promo null when the user is level 4 or below, the cross-promo experiment
	/// is disabled, the current lobby is not 1, or the user is a payer while payers are excluded.
	/// Otherwise it returns the Lobby promotion from UserManager, or false if there is none.
	/// </summary>
	public static bool TryGetCrossPromo(out Engine.CrossPromotion promo)
	{
		promo = null;

		if (UserManager.Instance.User.Level.LevelNum <= 4)
		{
			return false;
		}
		if (UserManager.Instance.GetExperiment("CrossPromoDisabled") != 0)
		{
			return false;
		}
		// CrossPromo only ever runs on classic lobby
		if (UserManager.Instance.User.CurrentLobby != 1)
		{
			return false;
		}
		// Don't show the promotion to paying users if the exclude payers experiment is on
		if (UserManager.Instance.User.Stats.PayerStatus && UserManager.Instance.GetExperiment("CrossPromoExcludePayers") != 0)
		{
			return false;
		}

		promo = UserManager.Instance.GetCrossPromotion("Lobby");

		if (promo == null)
		{
			return false;
		}

		return true;
	}

	public void OnPushDataReceived() // to be re-called when a push data is received while game is running
	{
		CheckPushData();
	}
	
	/// <summary>
	/// Applies every pending push reward the user is eligible for, flags it by ID as collected and
	/// logs it. Only a Credits reward makes the result true. With handleRewardResults false, the
	/// caller must play the sounds and save.
	/// </summary>
	protected bool CheckPushData(bool handleRewardResults = true) // implying we should handle the reward here through UILobby card graph stuff, if it hasn't been updated yet
	{
		bool hasReward = false;
		System.Collections.Generic.List<PushData> pendingPush = Engine.PushHandler.Instance.PendingPushData;
		foreach(PushData pd in pendingPush)
		{
			if(pd.IsUserEligible(Engine.UserManager.Instance.User) && pd.Reward != null)
			{
				Engine.UserManager.Instance.User.UpdateResource(pd.Reward);
				Engine.UserManager.Instance.User.SetFlag("CollectedPush_" + pd.ID);
				UnityEngine.Debug.Log(String.Format("Collected {0} {1} from push data: {2}!", pd.Reward.Count, pd.Reward.Name, pd.ID));

				StatsManager.Instance.LogEvent("pushRewardCollected", new Dictionary<string, object>{ {"pushID", pd.ID}, {"token", Engine.PushHandler.Instance.DeviceToken}, {"variant", Engine.UserManager.Instance.GetExperiment("PushNotifs")} });

				if(pd.Reward.Name == "Credits")
				{
					StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "PushNotif", pd.Reward.Count);
					hasReward = true; // only be set to true when we actually have a credit reward, else show no celebration
				}
			}
		}
		
		if(handleRewardResults)
		{
			if (hasReward)
			{
				SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1.0f, 0, -1);
				SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip, 1.0f, 0, -1);
			}
			
			Engine.UserManager.Instance.Save(true);
		}
		
		return hasReward;
	}

	/// <summary>
	/// Collects incentive rewards before refreshing them, checks whether any collected incentive
	/// granted Credits, and then plays the payout sounds and saves exactly once.
	/// </summary>
	public void CheckIncentives()
	{
		System.Collections.Generic.List<Engine.Incentive> collectedIncentives = Engine.IncentiveManager.Instance.CollectRewards();
		Engine.IncentiveManager.Instance.RefreshIncentives();

		bool hasReward = false;
		foreach (Engine.Incentive incent in collectedIncentives)
		{
			if (incent.Reward != null && incent.Reward.Count > 0)
			{
				foreach (Engine.Resource res in incent.Reward)
				{
					if (res.Name == "Credits")
					{
						hasReward = true;
						break;
					}
				}
				if (hasReward)
				{
					break;
				}
			}
		}
		if (hasReward)
		{
			StatsManager.Instance.QuickEvent("Incentives_ReceivedCredits");
		}
		
		// Because || short-circuits, CheckPushData runs only when no incentive granted credits. It
		// is passed false because this method plays the sounds and saves below.
		hasReward = hasReward || CheckPushData(false);

		if (hasReward)
		{
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1.0f, 0, -1);
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip, 1.0f, 0, -1);
		}

		// Keep this last, so all credit grants/resets complete before we save our data
		UserManager.Instance.Save(true);
	}

	public virtual void EmitCoinDoobers() {}

	/// <summary>
	/// Runs only for users in DailyBonusStreak experiment 1. Days are counted as truncated local
	/// day numbers from a fixed base date, so a collection yesterday at 23:00 and now at 00:30 are
	/// one day apart. A gap of zero or a negative gap shows no dialog.
	/// </summary>
	public void CheckForConsecutiveDailyBonus()
	{
		if (UserManager.Instance.GetExperiment("DailyBonusStreak") == 1)
		{
			DateTime? lastCollected = UserManager.Instance.User.GetDate("ConsecutiveDailyBonusCollect");

			// Some old users can have this set without the UseLocalTime experiment set, port it over now to fix their system local datetime;
			//   only bust old value if we've successfully converted
			if (lastCollected.HasValue)
			{
				var convertedTime = lastCollected.Value.ToLocalTime();
				UserManager.Instance.User.Dates.Remove("ConsecutiveDailyBonusCollect");
				UserManager.Instance.User.SetDate("ConsecutiveDailyBonusLocal", convertedTime);
			}
			lastCollected = UserManager.Instance.User.GetDate("ConsecutiveDailyBonusLocal");

			var now = DateTime.Now;

			int streakMult = 1;
			int displayStreak = 1;
			bool updateStreak = false;
			if (!lastCollected.HasValue)
			{
				streakMult = 1;
				displayStreak = streakMult;
				updateStreak = true;
			}
			else
			{
				var ceBaseDate = new DateTime(1900, 1, 1);
				var nowDelta = now - ceBaseDate;
				var nowDaysFromBase = (int)nowDelta.TotalDays;
				
				var lastCollectedDelta = lastCollected.Value - ceBaseDate;
				var lastCollectedDaysFromBase = (int)lastCollectedDelta.TotalDays;

				int daysSinceLastCollect = nowDaysFromBase - lastCollectedDaysFromBase;
				// A gap of more than one day resets the streak and multiplier to 1 and logs the
				// reset.
				if (daysSinceLastCollect > 1)
				{
					streakMult = 1;
					displayStreak = streakMult;
					updateStreak = true;

					StatsManager.Instance.QuickEvent("DailyBonusStreakReset");
				}
				else if (daysSinceLastCollect == 1)
				{
					// A one-day gap extends the streak: a stored count of 6 gives displayStreak 7,
					// while the multiplier is capped at 5.
					streakMult = Convert.ToInt32(UserManager.Instance.User.GetResource("ConsecutiveDailyBonus").Count + 1);
					displayStreak = streakMult;
					streakMult = Math.Min(streakMult, 5);
					updateStreak = true;
				}
			}

			if (updateStreak)
			{
				int baseBonusCredits = 500;
				var ui = FindObjectOfType(typeof(UILogic)) as UILogic;
				var dialog = ui.DialogManager.CreateDialog<DailyBonusDialog>("DailyBonusDialog");

				var vipLevels = PlatformConstants.GetConfig<VIPConfig>();
				var vipTier = vipLevels.Tiers[UserManager.Instance.User.CalculateVIPTier(vipLevels.Tiers)];

				// Example: streakMult 5 gives 500 * 5 = 2500; with a VIP DailyBonusPercent of 0.1,
				// the VIP bonus rounds to 250, for 2750 in total.
				double streakBonus = baseBonusCredits * streakMult;
				double vipBonus = Math.Round(streakBonus * vipTier.DailyBonusPercent);
				double totalCreditGrant = streakBonus + vipBonus;

				StatsManager.Instance.LogEvent("DailyBonusStreakRewarded", new Dictionary<string, object>
				{
					{ "streak",					displayStreak },
					{ "multiplier",				streakMult },
					{ "total",					totalCreditGrant }
				});

				dialog.Init(displayStreak, baseBonusCredits, streakMult, vipBonus, totalCreditGrant);
				ui.DialogManager.Queue(dialog);
				// Credits, the streak count and the collection date are written only when the
				// dialog closes, using the now captured above. A dialog that never closes grants
				// nothing, and the check runs again on the next Start.
				dialog.OnClose += () =>
				{
					EmitCoinDoobers();
					UserManager.Instance.User.Credits += totalCreditGrant;
					UserManager.Instance.User.GetResource("ConsecutiveDailyBonus").Count = displayStreak;
					UserManager.Instance.User.SetDate("ConsecutiveDailyBonusLocal", now);
					StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "dailyStreak", totalCreditGrant);
					UserManager.Instance.Save(true);
				};
			}
		}
	}

	/// <summary>
	/// Stores the valid events for subclasses and activates only those not already active, so
	/// repeated calls leave running events alone.
	/// </summary>
	public void CheckGameEventTriggers()
	{
		this.ActiveEvents = GameEventManager.Instance.GetValid();
		foreach (GameEvent gameEvent in ActiveEvents)
		{
			if (!gameEvent.IsActive)
			{
				gameEvent.Activate();
			}
		}
	}
}
