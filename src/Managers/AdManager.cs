using System;
using System.Collections.Generic;
using UnityEngine;
using Ads;

namespace Engine
{
	/// <summary>
	/// Game side of the ad network: preloads ads, records ad hooks, and turns offer-wall credits
	/// redeemed by the network into user credits (raising OnCreditsRedeemed).
	/// </summary>
	public class AdManager
	{
		private static AdManager instance;
		public static AdManager Instance
		{
			get { return instance ?? (instance = new AdManager()); }
		}

		public event Action<float> OnCreditsRedeemed;
		public bool LoadedLobbyOnce { get; set; }

		private AdManager()
		{
			AdNetwork.CreditsRedeemed += Network_CreditsRedeemed;
		}

		/// <summary>The scene's IncentAdManager; one is made (kept across scenes) if the scene has none.</summary>
		public IncentAdManager IncentAdManager
		{
			get
			{
				IncentAdManager manager = UnityEngine.Object.FindObjectOfType<IncentAdManager>();
				if (manager == null)
				{
					GameObject go = new GameObject("IncentAdManager");
					UnityEngine.Object.DontDestroyOnLoad(go);
					manager = go.AddComponent<IncentAdManager>();
				}
				return manager;
			}
		}

		public void PreloadAds()
		{
			if (!AdNetwork.HasAd)
			{
				AdNetwork.Load();
			}
		}

		public void TriggerAdHook(string hook)
		{
			StatsManager.Instance.LogEvent("adHook", new Dictionary<string, object> { { "hook", hook } });
		}

		public void LogEvent(string name, string source)
		{
			StatsManager.Instance.LogEvent(name, new Dictionary<string, object> { { "source", source } });
		}

		private void Network_CreditsRedeemed(float credits)
		{
			UserManager.Instance.User.GrantCredits(credits, "adCredits");
			UserManager.Instance.Save(true);
			if (OnCreditsRedeemed != null)
			{
				OnCreditsRedeemed(credits);
			}
		}
	}

	/// <summary>
	/// Watch-to-earn videos: eligible when the WatchToEarn experiment is on and a reward is
	/// configured (BundleConfig gift "WatchToEarnReward"); a finished view grants that reward.
	/// </summary>
	public class IncentAdManager : MonoBehaviour
	{
		public bool HasAd
		{
			get { return AdNetwork.HasAd; }
		}

		public double WatchToEarnCredits
		{
			get { return UserManager.Instance.User.LastBundleConfig.GetGift("WatchToEarnReward").Count; }
		}

		public bool EligableForWatchToEarn()
		{
			return UserManager.Instance.GetExperiment("WatchToEarn") != 0 && WatchToEarnCredits > 0;
		}

		public void LogEvent(string name, string source)
		{
			AdManager.Instance.LogEvent(name, source);
		}

		/// <summary>Shows the video; onFinished(finished, credits granted).</summary>
		public void WatchAd(string source, Action<bool, double> onFinished)
		{
			AdNetwork.Show(finished =>
			{
				double credits = 0;
				if (finished)
				{
					credits = WatchToEarnCredits;
					UserManager.Instance.User.GrantCredits(credits, "watchToEarn");
					UserManager.Instance.Save(true);
					LogEvent("watchToEarnComplete", source);
				}
				onFinished(finished, credits);
			});
		}
	}
}
