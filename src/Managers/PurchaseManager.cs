using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Store;

namespace Engine
{
	/// <summary>A store package; Price and DisplayHighCost in cents, Quantity = credits granted.</summary>
	public class CreditPackage
	{
		public string Name;
		public string PlatformId;
		public int Price;
		public int BaseCredits;
		public int Quantity;
		public bool IsSale;
		public int DisplayHighCost;
	}

	/// <summary>A package for a VIP tier: its credits include the tier's bonus, plus VIP points.</summary>
	public class VIPPackage : CreditPackage
	{
		public int PointsEarned;
	}

	/// <summary>One purchase in flight; State leaves Pending when the store answers.</summary>
	public class PurchaseAttempt
	{
		public enum PurchaseState
		{
			Pending,
			Complete,
			Cancelled,
			Failed
		}

		public PurchaseState State { get; set; }
		public CreditPackage Package { get; set; }
		public string Source { get; set; }
	}

	/// <summary>
	/// Store pages from Resources/StorePackages.json (sale prices while a sale runs) and purchases
	/// through the store stand-in; a paid answer grants the package's credits and VIP points.
	/// </summary>
	public class PurchaseManager
	{
		private Dictionary<string, List<CreditPackage>> pages;

		public List<T> GetPackagesForPage<T>(string page, int count) where T : CreditPackage
		{
			if (pages == null)
			{
				pages = JsonDocument.Parse(Resources.Load<TextAsset>("StorePackages").text).RootElement.GetProperty("Pages")
					.Deserialize<Dictionary<string, List<CreditPackage>>>(Util.JsonOptions);
			}
			Sale sale = SaleManager.Instance.ActiveSale;
			return pages[page].Take(count).Select(p => new CreditPackage
			{
				Name = p.Name,
				PlatformId = p.PlatformId,
				Price = sale != null ? (int)Math.Round(p.Price * (1 - sale.PercentageDiscount)) : p.Price,
				BaseCredits = p.BaseCredits,
				Quantity = p.BaseCredits,
				IsSale = sale != null,
				DisplayHighCost = sale != null ? p.Price : 0
			}).OfType<T>().ToList();
		}

		public PurchaseAttempt Purchase(CreditPackage package, string source, Action<PurchaseAttempt> callback = null)
		{
			PurchaseAttempt attempt = new PurchaseAttempt { State = PurchaseAttempt.PurchaseState.Pending, Package = package, Source = source };
			StatsManager.Instance.LogEvent("purchaseAttempt", new Dictionary<string, object> { { "package", package.PlatformId }, { "source", source } });
			StoreStandIn.Buy(package.PlatformId, paid =>
			{
				if (paid)
				{
					Grant(package, source);
					attempt.State = PurchaseAttempt.PurchaseState.Complete;
				}
				else
				{
					attempt.State = PurchaseAttempt.PurchaseState.Cancelled;
				}
				StatsManager.Instance.LogEvent(paid ? "purchaseComplete" : "purchaseCancelled",
					new Dictionary<string, object> { { "package", package.PlatformId }, { "source", source }, { "price", package.Price } });
				if (callback != null)
				{
					callback(attempt);
				}
			});
			return attempt;
		}

		private void Grant(CreditPackage package, string source)
		{
			User user = UserManager.Instance.User;
			user.GrantCredits(package.Quantity, "purchase");
			user.Stats.PayerStatus = true;
			VIPPackage vip = package as VIPPackage;
			if (vip != null)
			{
				user.AddVIPPoints(vip.PointsEarned, source);
			}
			UserManager.Instance.Save(true);
		}
	}
}
