using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Engine
{
	/// <summary>A store sale: from Start for Duration (zero = no end), PercentageDiscount a fraction.</summary>
	public class Sale
	{
		public DateTime Start;
		public TimeSpan Duration;
		public float PercentageDiscount;

		public bool IsRunning(DateTime now)
		{
			return now >= Start && (Duration == TimeSpan.Zero || now < Start + Duration);
		}
	}

	/// <summary>Reads the sales of Resources/Sales.json and answers the one running now.</summary>
	public class SaleManager
	{
		private static SaleManager instance;
		public static SaleManager Instance
		{
			get { return instance ?? (instance = new SaleManager()); }
		}

		public List<Sale> Sales { get; private set; }

		private SaleManager()
		{
			Sales = JsonDocument.Parse(Resources.Load<TextAsset>("Sales").text).RootElement.GetProperty("Sales").Deserialize<List<Sale>>(Util.JsonOptions);
		}

		public Sale ActiveSale
		{
			get { return Sales.FirstOrDefault(s => s.IsRunning(DateTime.Now)); }
		}

		/// <summary>Time left as h:mm:ss; empty for a sale without an end.</summary>
		public string FormatRemainingTime(Sale sale)
		{
			if (sale.Duration == TimeSpan.Zero)
			{
				return string.Empty;
			}
			TimeSpan left = sale.Start + sale.Duration - DateTime.Now;
			if (left < TimeSpan.Zero)
			{
				left = TimeSpan.Zero;
			}
			return string.Format("{0}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
		}
	}
}
