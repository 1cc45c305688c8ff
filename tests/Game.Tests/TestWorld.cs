using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Ads;
using Store;
using Push;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh user and a fresh scene: the engine loop, the game's singletons,
/// its static state and the stand-ins are reset, and the user is saved in a new folder.
/// </summary>
public static class TestWorld
{
	public static void Reset()
	{
		Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "lobby-tests", Guid.NewGuid().ToString("N")));
		Restart();
	}

	/// <summary>
	/// Everything but the saved data, as between two runs of the game.
	/// </summary>
	public static void Restart()
	{
		EngineLoop.Reset();
		foreach (Type type in typeof(LobbyBaseBehaviour).Assembly.GetTypes())
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (field.FieldType == type && !field.IsInitOnly && !field.IsLiteral)
				{
					field.SetValue(null, null);
				}
			}
		}
		LobbyBaseBehaviour.UnlockAllMachines = false;
		LobbyBaseBehaviour.DailyBonusMultiplier = 0;
		FacebookLobbyLogic.shownOnce = false;
		typeof(FacebookLobbyLogic).GetField("TriedFBSync", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		MFSDialog.SentRequests.Clear();
		Util.RemoteLobbyCardMap.Clear();
		SpecialOfferDialog.CurrentOffer = null;
		CrossPromoDialog.CrossPromo = null;
		CrossPromoDialog.CrossPromoImage = null;
		OutOfCreditsDialogXPromo.CrossPromo = null;
		OutOfCreditsDialogXPromo.CrossPromoImage = null;
		MultiSlotLoader.TargetMachine = null;
		PlatformConstants.PurchaseManager = new PurchaseManager();
		FB.Reset();
		StoreStandIn.Reset();
		AdNetwork.Reset();
		PushService.Reset();
	}

	/// <summary>
	/// Starts the game as the host does and runs a second of game time in the lobby.
	/// </summary>
	public static LobbyOrthoLogic StartLobby()
	{
		LobbyHost.Start();
		EngineLoop.Run(1f);
		return UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>();
	}

	public static User User
	{
		get { return UserManager.Instance.User; }
	}

	/// <summary>
	/// The engine logs what a callback throws; a job that ran cleanly logged no error.
	/// </summary>
	public static void NoErrors()
	{
		Assert.DoesNotContain(UnityEngine.Debug.Messages, m => m.StartsWith("[Error] "));
	}

	public static bool Logged(string eventName)
	{
		return StatsManager.Instance.Events.Any(e => e.Name == eventName);
	}
}
