/*
 * Gathers helpers shared across the game: the JSON options that config and user loading use,
 * credit formatting, running totals, tracking-link parameters and a coroutine that saves lobby
 * card images from the content server to disk. The coroutine reads the current user's bundle list
 * and RemoteAssetManager's platform URL, so the user manager must be set up before it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// Shared helpers: credit formatting, the promo platform, tracking links and the lobby card
	/// images downloaded from the content server. CreditFormat: 1234567.8 gives "1,234,568",
	/// OptionalDecimals keeps up to two decimals, abbreviated gives "1.2M", with the sign "$1,000".
	/// </summary>
	public static class Util
	{
		public enum DecimalFormat
		{
			NoDecimals,
			OptionalDecimals
		}

		public static Dictionary<string, Texture2D> RemoteLobbyCardMap = new Dictionary<string, Texture2D>();

		/// <summary>
		/// Property names match regardless of case, and enums are read and written as their names.
		/// </summary>
		internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
		{
			IncludeFields = true,
			PropertyNameCaseInsensitive = true,
			WriteIndented = true,
			Converters = { new JsonStringEnumConverter() }
		};

		public static string CreditFormat(this double amount, bool abbreviate = false, bool dollarSign = false, DecimalFormat format = DecimalFormat.NoDecimals)
		{
			string pattern = format == DecimalFormat.NoDecimals ? "#,0" : "#,0.##";
			string suffix = string.Empty;
			if (abbreviate)
			{
				string[] units = { "K", "M", "B" };
				// Units are tried from the largest down, so 1234567.8 matches M, becomes 1.2345678
				// and prints as "1.2M"; a matching unit switches the pattern to one optional
				// decimal.
				for (int i = units.Length - 1; i >= 0; i--)
				{
					double scale = Math.Pow(1000, i + 1);
					if (Math.Abs(amount) >= scale)
					{
						amount /= scale;
						suffix = units[i];
						pattern = "#,0.#";
						break;
					}
				}
			}
			// Invariant culture keeps the comma grouping and the dot decimal whatever the device
			// locale.
			return (dollarSign ? "$" : string.Empty) + amount.ToString(pattern, CultureInfo.InvariantCulture) + suffix;
		}

		public static string GetPromoPlatform()
		{
			return "Android";
		}

		/// <summary>Adds amount to the running total kept under key.</summary>
		internal static void AddToTotal(Dictionary<string, double> totals, string key, double amount)
		{
			double total;
			totals.TryGetValue(key, out total);
			totals[key] = total + amount;
		}

		public static string SetAdjustParams(string url, string id, string source, string scheme)
		{
			// A URL that already has a query string gets the parameters after "&", otherwise after
			// "?".
			string separator = url.Contains("?") ? "&" : "?";
			return url + separator + "campaign=" + Uri.EscapeDataString(id) + "&adgroup=" + Uri.EscapeDataString(source)
				+ "&deep_link=" + Uri.EscapeDataString(scheme + "://");
		}

		public static IEnumerator TryDownloadBundleAndDependencies(RemoteAssetManager assetManager, tk2dSpriteCollectionData localSprites)
		{
			foreach (BundleDescription bundle in UserManager.Instance.User.LastBundleConfig.Bundles)
			{
				string path = Path.Combine(Application.persistentDataPath, bundle.Name + ".png");
				// Bundles in the local sprite collection or already saved as a PNG are skipped; a
				// failed download writes nothing, so it is tried again on the next run.
				if ((localSprites != null && localSprites.GetSpriteIdByName(bundle.Name) != -1) || File.Exists(path))
				{
					continue;
				}
				WWW download = new WWW(RemoteAssetManager.GetPlatformUrl("LobbyCards/" + bundle.Name + ".png"));
				yield return download;
				if (string.IsNullOrEmpty(download.error))
				{
					File.WriteAllBytes(path, download.bytes);
				}
				else
				{
					Debug.Log("No lobby card for " + bundle.Name + ": " + download.error);
				}
			}
		}
	}
}
