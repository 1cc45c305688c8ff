using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// The machines (bundles), how the lobby pages place them, the high-roller rooms, the carousel
	/// items and the Facebook gift amounts (GetGift: a new Credits resource); read from
	/// Resources/BundleConfig.json. A bundle's LoadType is "Local", "Remote" or "ComingSoon".
	/// </summary>
	public class BundleConfig
	{
		public List<BundleDescription> Bundles { get; set; } = new List<BundleDescription>();
		public List<LobbyLayoutConfig> LobbyLayouts { get; set; } = new List<LobbyLayoutConfig>();
		public List<HighRollerConfig> HighRollerConfigs { get; set; } = new List<HighRollerConfig>();
		public List<LobbyCarouselItem> LobbyCarouselItems { get; set; } = new List<LobbyCarouselItem>();
		public Dictionary<string, double> Gifts { get; set; } = new Dictionary<string, double>();

		public Resource GetGift(string name)
		{
			return new Resource { Name = "Credits", Count = Gifts[name] };
		}

		public static BundleConfig Load()
		{
			return JsonSerializer.Deserialize<BundleConfig>(Resources.Load<TextAsset>("BundleConfig").text, Util.JsonOptions);
		}
	}

	public class BundleDescription
	{
		public string Name { get; set; }
		public string LoadType { get; set; }
		public int Version { get; set; }
		public int Level { get; set; }
	}

	/// <summary>
	/// One lobby page: the names of the bundles it shows, in card order.
	/// </summary>
	public class LobbyLayoutConfig
	{
		public string Name { get; set; }
		public List<string> Cards { get; set; } = new List<string>();
	}

	public class HighRollerConfig
	{
		public string Id { get; set; }
		public double CreditAmount { get; set; }

		public string GetUnlockKey()
		{
			return "HighRollerUnlocked_" + Id;
		}
	}

	public enum CarouselType
	{
		Promo,
		Sale,
		WatchToEarn
	}

	public class LobbyCarouselItem
	{
		public CarouselType CarouselType { get; set; }
		public string Experiment { get; set; }
		public int Variant { get; set; }
	}

	public class LobbyConfig
	{
		public string Filename { get; set; }
		public int Version { get; set; }
	}

	public class CrossPromotion
	{
		public string ID { get; set; }
		public string Placement { get; set; }
		public string ImageURL { get; set; }
		public string LinkURL { get; set; }
		public string CarouselImageURL { get; set; }
		public string ClassicDialogURL { get; set; }
		public string ClassicOocURL { get; set; }
		public string ClassicLobbyURL { get; set; }
	}

	public enum AdditionalPlacement
	{
		Dialog,
		Ooc
	}
}
