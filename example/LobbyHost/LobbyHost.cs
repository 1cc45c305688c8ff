using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// The engine's part for the lobby: settings, the boot scene, the lobby scene that the engine would
/// load from its scene file, and the commands that stand for a player's input.
/// </summary>
public static class LobbyHost
{
	/// <summary>
	/// Points the content server at this machine, adds the boot scene and runs the game's own
	/// loading start, which loads the lobby.
	/// </summary>
	public static void Start()
	{
		string remoteBase = Environment.GetEnvironmentVariable("LOBBY_REMOTE_BASE");
		if (string.IsNullOrEmpty(remoteBase))
		{
			remoteBase = new Uri(Path.Combine(AppContext.BaseDirectory, "cdn")).AbsoluteUri;
		}
		PlatformConstants.REMOTE_BASE = remoteBase;
		PlatformConstants.REMOTE_GAME_BASE = remoteBase + "/MultiLineSlots";

		EngineLoop.SceneLoader = LoadScene;
		new GameObject("Boot").AddComponent<DynamicParseInitializeBehaviour>();
		GameStateMachine.Instance.TransitionTo(new InitLoadingGameState());
	}

	private static void LoadScene(string name)
	{
		if (name == "Lobby")
		{
			BuildLobby();
		}
		else
		{
			Console.WriteLine("Scene loaded: " + name);
		}
	}

	/// <summary>
	/// The lobby scene: camera, UI root, ad manager, and the lobby object with its widgets; the lobby's
	/// screen in its UIContainer, the wheel's container beside it.
	/// </summary>
	public static GameObject BuildLobby()
	{
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<tk2dCamera>();

		new GameObject("UI").AddComponent<UILogic>();
		new GameObject("IncentAdManager").AddComponent<IncentAdManager>();

		GameObject lobby = new GameObject("Lobby");
		lobby.SetActive(false);
		LobbyOrthoLogic logic = lobby.AddComponent<LobbyOrthoLogic>();
		logic.ScrollArea.scrollAxes = tk2dUIScrollableArea.Axes.XAxis;
		logic.ScrollArea.VisibleAreaLength = 16f;
		logic.ScrollArea.contentContainer = logic.PageContainer.gameObject;
		logic.LobbyPagePrefab = Prefab<LobbyPage>("LobbyPage");
		logic.LobbyWheelPrefab = Prefab<LobbyWheel>("LobbyWheel");
		logic.FlyupTextPrefab = Prefab<FlyupText>("FlyupText");
		logic.Music = Resources.Load<AudioClip>("Audio/LobbyMusic");
		logic.LocalLobbyCardSprites.SpriteNames = BundleConfig.Load().Bundles.Where(b => b.LoadType == "Local").Select(b => b.Name).ToList();
		logic.LevelView.gameObject.AddComponent<ExpandToArea>();
		new GameObject("XPAttach").transform.SetParent(logic.LevelView.transform);
		Dress(logic.RateAppPostBonusUI);
		logic.Carousel.PrefabMapping = new[] { "CrossPromo", "Sale", "WatchToEarn" }
			.Select((card, i) => new LobbyCarousel.CarouselPrefabMap { CarouselType = (CarouselType)i, Prefab = Resources.Load<GameObject>("DialogPrefabs/Carousel" + card + "Card") })
			.ToArray();

		tk2dUIItem highRollerButton = lobby.AddComponent<HighRollerLobbyLogic>().HighRollerButton;
		Dress(highRollerButton);
		highRollerButton.GetComponentInChildren<tk2dSlicedSprite>(true).SetSprite("ui_button_chrome_gray");
		FacebookLobbyLogic facebook = lobby.AddComponent<FacebookLobbyLogic>();
		facebook.FlyupTextPrefab = logic.FlyupTextPrefab;
		facebook.GiftBadge.transform.SetParent(facebook.GiftButton.transform);
		DailyBonusLobbyLogic daily = lobby.AddComponent<DailyBonusLobbyLogic>();
		daily.FlyupTextPrefab = logic.FlyupTextPrefab;
		Dress(daily.CollectButton);
		Dress(daily.WatchButton);
		PurchaseLobbyLogic purchase = lobby.AddComponent<PurchaseLobbyLogic>();
		purchase.PurchaseButton.gameObject.AddComponent<tk2dSprite>();
		purchase.PurchaseButtonLong.gameObject.AddComponent<tk2dSprite>();
		lobby.AddComponent<VIPLobbyLogic>();
		// The lobby's screen sits in UIContainer, which the lobby hides while the bonus wheel is up.
		foreach (Transform part in lobby.transform.Cast<Transform>().Where(t => t != logic.UIContainer.transform && t != logic.WheelContainer))
		{
			part.SetParent(logic.UIContainer.transform);
		}
		lobby.SetActive(true);
		return lobby;
	}

	/// <summary>
	/// Gives a button the sliced sprite and the text that the scene's buttons hold.
	/// </summary>
	private static void Dress(tk2dUIItem button)
	{
		new GameObject("Sprite").AddComponent<tk2dSlicedSprite>().transform.SetParent(button.transform);
		new GameObject("Text").AddComponent<tk2dTextMesh>().transform.SetParent(button.transform);
	}

	private static T Prefab<T>(string name) where T : Component
	{
		return Resources.Load<GameObject>("DialogPrefabs/" + name).GetComponent<T>();
	}

	/// <summary>
	/// Runs one command line; returns false on quit.
	/// </summary>
	public static bool Execute(string line)
	{
		string[] parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0)
		{
			return true;
		}
		switch (parts[0])
		{
			case "click":
				if (parts.Length > 1 && Click(string.Join(" ", parts.Skip(1))))
				{
					EngineLoop.RunFrames(1);
					return true;
				}
				break;
			case "type":
				tk2dUITextInput input = parts.Length > 1 ? Find<tk2dUITextInput>(parts[1]) : null;
				if (input != null)
				{
					input.Type(parts.Length > 2 ? parts[2] : string.Empty);
					EngineLoop.RunFrames(1);
					return true;
				}
				break;
			case "wait":
				float seconds;
				if (parts.Length > 1 && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
				{
					Wait(seconds);
					return true;
				}
				break;
			case "key":
				KeyCode key;
				if (parts.Length > 1 && Enum.TryParse(parts[1], out key))
				{
					Input.PressKey(key);
					EngineLoop.RunFrames(1);
					return true;
				}
				break;
			case "show":
				Show();
				return true;
			case "quit":
				Application.SendQuit();
				return false;
		}
		Console.WriteLine("Unknown command or name: " + line);
		return true;
	}

	/// <summary>
	/// Runs the frames at the engine's pace: 1/60 s of the wall clock passes between one frame and the
	/// next, so game time never runs ahead of the wall clock.
	/// </summary>
	private static void Wait(float seconds)
	{
		for (int i = 0; i < Math.Round(seconds * 60); i++)
		{
			EngineLoop.RunFrames(1);
			DateTime next = DateTime.UtcNow.AddSeconds(EngineLoop.FrameTime);
			for (TimeSpan left; (left = next - DateTime.UtcNow) > TimeSpan.Zero; )
			{
				Thread.Sleep(left);
			}
		}
	}

	/// <summary>
	/// Clicks the newest active toggle or button of that name.
	/// </summary>
	public static bool Click(string name)
	{
		tk2dUIToggleButton toggle = Find<tk2dUIToggleButton>(name);
		if (toggle != null)
		{
			toggle.Click();
			return true;
		}
		tk2dUIItem item = Find<tk2dUIItem>(name);
		if (item != null)
		{
			item.Click();
			return true;
		}
		return false;
	}

	public static T Find<T>(string name) where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(c => c.gameObject.name == name && c.gameObject.activeInHierarchy);
	}

	/// <summary>
	/// The renderer's stand-in: prints the active texts and sprites.
	/// </summary>
	public static void Show()
	{
		foreach (tk2dTextMesh text in UnityEngine.Object.FindObjectsOfType<tk2dTextMesh>().Where(t => !string.IsNullOrEmpty(t.text)))
		{
			Console.WriteLine("text   " + text.gameObject.name + ": " + text.text);
		}
		foreach (tk2dBaseSprite sprite in UnityEngine.Object.FindObjectsOfType<tk2dBaseSprite>().Where(s => !string.IsNullOrEmpty(s.CurrentSpriteName)))
		{
			Console.WriteLine("sprite " + sprite.gameObject.name + ": " + sprite.CurrentSpriteName);
		}
	}
}
