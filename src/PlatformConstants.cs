/*
 * Holds app-wide settings in static fields. The static constructor runs once before first use and
 * builds the persistence backends, the list of service config objects, the retention and afternoon
 * incentives, and the VIP tiers. Other code fetches a config object with GetConfig<T>, which
 * searches that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlatformConstants
{
	// Platform Constants
	private static readonly List<object> PlatformConfigs = new List<object>();
	/// <summary>
	/// Filled in the static constructor with a single LocalFilePersistence backend.
	/// </summary>
	public static IPersistence[] Persistence;
	public static List<Engine.Incentive> RetentionIncentives;
	public static Engine.Incentive AfterNoonIncentive;

	public static string FACEBOOK_APP_ID = "YOUR_FACEBOOK_APP_ID";
	public static string FACEBOOK_STAGING_APP_ID = "YOUR_FACEBOOK_STAGING_APP_ID";
	public static string FACEBOOK_LIKE_URL = "https://www.facebook.com/pages/Lucky-Wheel-Slots-Community/000000000000000";
	public static string APP_PREFIX = "mtl";
	public static string LINK_SCHEME = "MultiLineSlots";
	public static string GAME_VERSION = "1.1.0";
	public static string STATS_GAME_VERSION = "1.1.0";
	public static string APP_TYPE = "slots";
	public static string REMOTE_BASE = "https://assets.slotsgame.example";
	public static string REMOTE_GAME_BASE = REMOTE_BASE + "/MultiLineSlots";

	public static string SUPPORT_EMAIL = "LuckyWheelSupport@slotsgame.example";
	public static string SUPPORT_FAQ = "https://help.slotsgame.example/hc/en-us";

	public static string HIGHEST_WIN_LEADERBOARD_NAME = "CSHighestWinLeaderboard";

	public static PurchaseManager PurchaseManager = new PurchaseManager();

	public static double StartingCredits = 2000; // Used to set the starting credits for the initial user
	static PlatformConstants()
	{
		Persistence = new IPersistence[]
		{
			new LocalFilePersistence()
		};

		// Replaces the empty list from the field initializer, and later entries are appended with
		// Add. RateAppConfig must already be in the list for the lookup below to find it.
		PlatformConfigs = new List<object>
		{
			new AdjustConfig("YOUR_ADJUST_APP_TOKEN", "YOUR_ADJUST_EVENT_TOKEN_1", "YOUR_ADJUST_EVENT_TOKEN_2"),
			new ChartboostConfig("YOUR_CHARTBOOST_APP_ID", "YOUR_CHARTBOOST_APP_SIGNATURE"),
			new GooglePaymentConfig("YOUR_GOOGLE_PLAY_LICENSE_KEY"),
			new RateAppConfig("market://details?id=" + "com.CalreTro.MultiLineSlots"),
			new AdMobConfig("YOUR_ADMOB_UNIT_ID_1", "YOUR_ADMOB_UNIT_ID_2"),
			new ApplovinConfig()
		};

		RetentionIncentives = new List<Engine.Incentive>()
		{
			new RetentionIncentive().Init(1, 500, 11000),
			new RetentionIncentive().Init(2, 500, 12000),
			new RetentionIncentive().Init(3, 500, 13000),
			new RetentionIncentive().Init(5, 500, 14000),
			new RetentionIncentive().Init(7, 500, 15000),
		};

		// StartingCredits is set by a field initializer, which runs before this constructor body,
		// so it is already 2000 here.
		AfterNoonIncentive = new NoonIncentive().Init(StartingCredits);

		PlatformConfigs.Add(new AmplitudeConfig("YOUR_AMPLITUDE_API_KEY", "YOUR_AMPLITUDE_SECRET_KEY"));
		PlatformConfigs.Add(new ParseConfig("YOUR_PARSE_APPLICATION_ID", "YOUR_PARSE_CLIENT_KEY", "YOUR_PARSE_DOTNET_KEY"));
		PlatformConfigs.Add(new BugsnagConfig("YOUR_BUGSNAG_API_KEY", Bugsnag.LogSeverity.Error));
		PlatformConfigs.Add(new FacebookConfig() { CreditGrantOnSignup = 1000 });
		PlatformConfigs.Add(new FacebookGiftConfig()
		{
			Gifts = new List<OpenGraphGift>()
			{
				new OpenGraphGift()
				{
					ObjectId = "YOUR_OPEN_GRAPH_OBJECT_ID",
					Title = "Send Credits to your friends", 
					Message = "Gift free credits to your friends", 
					Data = "{\"type\":\"credits\"}"
				}
			}
		});

		// Found by type after the list is built rather than configured in its constructor call. If
		// no RateAppConfig were present, the two credit amounts would simply not be set.
		RateAppConfig rateApp = PlatformConfigs.FirstOrDefault(o => o is RateAppConfig) as RateAppConfig;
		if (rateApp != null)
		{
			rateApp.CreditIncentive = 1000;
			rateApp.CreditReviewIncentive = 2000;
		}

		// Tiers are listed by rising PointRequirement, from 0 to 1000000, with both bonus values
		// rising alongside. At 100 PointsEarnedPerDollar, Silver's 2000 points match 20 dollars
		// and Black's 1000000 match 10000 dollars.
		PlatformConfigs.Add(new VIPConfig()
		{
			PointsEarnedPerDollar = 100,
			GrandFatherCreditsPerDollar = 0,
			Tiers = new[]
			{
				new VIPTier
				{
					Name = "Bronze",
					CreditBonusPercent = 0,
					DailyBonusPercent = 0,
					PointRequirement = 0
				},
				new VIPTier
				{
					Name = "Silver", 
					CreditBonusPercent = 0.10f,
					DailyBonusPercent = 0.10f,
					PointRequirement = 2000
				},
				new VIPTier
				{
					Name = "Gold", 
					CreditBonusPercent = 0.30f,
					DailyBonusPercent = 0.30f,
					PointRequirement = 6000
				},
				new VIPTier
				{
					Name = "Sapphire", 
					CreditBonusPercent = 0.50f,
					DailyBonusPercent = 0.50f,
					PointRequirement = 15000
				},
				new VIPTier
				{
					Name = "Emerald", 
					CreditBonusPercent = 0.75f,
					DailyBonusPercent = 0.75f,
					PointRequirement = 100000
				},
				new VIPTier
				{
					Name = "Diamond", 
					CreditBonusPercent = 1.00f,
					DailyBonusPercent = 1.00f,
					PointRequirement = 500000
				},
				new VIPTier
				{
					Name = "Black", 
					CreditBonusPercent = 1.50f,
					DailyBonusPercent = 1.50f,
					PointRequirement = 1000000
				}
			}
		});
	}

	/// <summary>
	/// Matches on exact runtime type, so a subclass of ConfigType is not returned. It gives null
	/// when nothing matches and the first entry when several do. For example,
	/// GetConfig&lt;RateAppConfig&gt;() returns the entry given 1000 and 2000 credits above.
	/// </summary>
	public static ConfigType GetConfig<ConfigType>() where ConfigType : class
	{
		if (PlatformConfigs == null)
		{
			return null;
		}

		Type type = typeof(ConfigType);
		return PlatformConfigs.FirstOrDefault(config => config.GetType() == type) as ConfigType;
	}
}
