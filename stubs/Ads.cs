// Stand-in for the ad network SDK (video ads and offer-wall credits): it loads an ad when asked and
// reports a finished view when one is shown. It invents no ad money: credits are redeemed only by a
// test's own call to Redeem.
using System;
using UnityEngine;

namespace Ads
{
	public static class AdNetwork
	{
		public static bool HasAd { get; private set; }
		public static event Action<float> CreditsRedeemed;

		public static void Load()
		{
			HasAd = true;
			Debug.Log("[Ads] ad loaded");
		}

		/// <summary>Plays the loaded ad; onFinished(true) after a full view, false without an ad.</summary>
		public static void Show(Action<bool> onFinished)
		{
			bool had = HasAd;
			HasAd = false;
			if (had)
			{
				Debug.Log("[Ads] ad shown to the end");
			}
			onFinished(had);
		}

		/// <summary>A test's call: the network reports offer-wall credits redeemed.</summary>
		public static void Redeem(float credits)
		{
			if (CreditsRedeemed != null)
			{
				CreditsRedeemed(credits);
			}
		}

		public static void Reset()
		{
			HasAd = false;
			CreditsRedeemed = null;
		}
	}
}
