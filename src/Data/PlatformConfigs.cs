using System;
using System.Collections.Generic;

namespace Engine
{
	// Platform configs listed in PlatformConstants; those that only hold keys keep them read-only.

	public class AdjustConfig
	{
		public string AppToken { get; private set; }
		public string[] EventTokens { get; private set; }

		public AdjustConfig(string appToken, params string[] eventTokens)
		{
			AppToken = appToken;
			EventTokens = eventTokens;
		}
	}

	public class ChartboostConfig
	{
		public string AppId { get; private set; }
		public string AppSignature { get; private set; }

		public ChartboostConfig(string appId, string appSignature)
		{
			AppId = appId;
			AppSignature = appSignature;
		}
	}

	public class GooglePaymentConfig
	{
		public string LicenseKey { get; private set; }

		public GooglePaymentConfig(string licenseKey)
		{
			LicenseKey = licenseKey;
		}
	}

	/// <summary>
	/// The store page to rate the game on and the credits given for rating and for reviewing.
	/// </summary>
	public class RateAppConfig
	{
		public string Url { get; private set; }
		public double CreditIncentive { get; set; }
		public double CreditReviewIncentive { get; set; }

		public RateAppConfig(string url)
		{
			Url = url;
		}
	}

	public class AdMobConfig
	{
		public string[] UnitIds { get; private set; }

		public AdMobConfig(params string[] unitIds)
		{
			UnitIds = unitIds;
		}
	}

	/// <summary>
	/// Present when the AppLovin ad network is in use; it needs no keys.
	/// </summary>
	public class ApplovinConfig
	{
	}

	public class AmplitudeConfig
	{
		public string ApiKey { get; private set; }
		public string SecretKey { get; private set; }

		public AmplitudeConfig(string apiKey, string secretKey)
		{
			ApiKey = apiKey;
			SecretKey = secretKey;
		}
	}

	public class ParseConfig
	{
		public string ApplicationKey { get; private set; }
		public string ClientKey { get; private set; }
		public string DotNetKey { get; private set; }

		public ParseConfig(string applicationKey, string clientKey, string dotNetKey)
		{
			ApplicationKey = applicationKey;
			ClientKey = clientKey;
			DotNetKey = dotNetKey;
		}
	}

	public class BugsnagConfig
	{
		public string ApiKey { get; private set; }
		public Bugsnag.LogSeverity NotifyLevel { get; private set; }

		public BugsnagConfig(string apiKey, Bugsnag.LogSeverity notifyLevel)
		{
			ApiKey = apiKey;
			NotifyLevel = notifyLevel;
		}
	}

	public class FacebookConfig
	{
		public double CreditGrantOnSignup { get; set; }
	}

	public class FacebookGiftConfig
	{
		public List<OpenGraphGift> Gifts { get; set; }
	}

	public class OpenGraphGift
	{
		public string ObjectId { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }
		public string Data { get; set; }
	}

	/// <summary>
	/// VIP tiers (ascending by PointRequirement) and how store packages turn into a tier's VIP
	/// packages: credits raised by the tier's CreditBonusPercent, points by PointsEarnedPerDollar.
	/// </summary>
	public class VIPConfig
	{
		public double PointsEarnedPerDollar { get; set; }
		public double GrandFatherCreditsPerDollar { get; set; }
		public VIPTier[] Tiers { get; set; }

		public List<VIPPackage> GetPackages(int tierIndex, List<CreditPackage> packages)
		{
			return packages.ConvertAll(package => GetPackage(tierIndex, package));
		}

		public VIPPackage GetPackage(int tierIndex, CreditPackage package)
		{
			VIPTier tier = Tiers[tierIndex];
			return new VIPPackage
			{
				Name = package.Name,
				PlatformId = package.PlatformId,
				Price = package.Price,
				BaseCredits = package.BaseCredits,
				Quantity = (int)Math.Round(package.Quantity * (1 + tier.CreditBonusPercent)),
				IsSale = package.IsSale,
				DisplayHighCost = package.DisplayHighCost,
				PointsEarned = (int)Math.Round(package.Price / 100.0 * PointsEarnedPerDollar)
			};
		}
	}

	public class VIPTier
	{
		public string Name { get; set; }
		public float CreditBonusPercent { get; set; }
		public float DailyBonusPercent { get; set; }
		public int PointRequirement { get; set; }
	}
}
