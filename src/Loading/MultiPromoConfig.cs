using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Engine
{
	/// <summary>One promo tile of a multi promo.</summary>
	public class MultiPromoEntry
	{
		public string ID { get; set; }
		public string ImageURL { get; set; }
		public string LinkURL { get; set; }
	}

	/// <summary>A set of promo tiles shown together between its start and end dates.</summary>
	public class MultiPromo
	{
		public string Name { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public List<MultiPromoEntry> Entries { get; set; }
	}

	/// <summary>
	/// The multi promos in MultiPromoConfig.txt on the content server ({"MultiPromos": [...]}). Loaded
	/// once one is valid today (ValidMultiPromo); PreloadEntryImage keeps entry images, and when every
	/// started preload has finished, Preloaded is set and OnPreloadComplete raised.
	/// </summary>
	public class MultiPromoConfig
	{
		private class ConfigFile
		{
			public List<MultiPromo> MultiPromos { get; set; }
		}

		private static MultiPromoConfig instance;

		public static MultiPromoConfig Instance
		{
			get { return instance ?? (instance = new MultiPromoConfig()); }
		}

		public bool Loaded
		{
			get { return ValidMultiPromo != null; }
		}

		public bool Preloaded { get; private set; }
		public MultiPromo ValidMultiPromo { get; private set; }
		public event Action OnPreloadComplete;

		private readonly Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();
		private int pendingPreloads;

		public IEnumerator LoadFromWeb()
		{
			string url = RemoteAssetManager.GetPlatformUrl("MultiPromoConfig.txt");
			WWW www = new WWW(url);
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.Log("No multi promo config: " + www.error);
				yield break;
			}

			List<MultiPromo> promos = JsonSerializer.Deserialize<ConfigFile>(www.text, Util.JsonOptions).MultiPromos;
			ValidMultiPromo = promos.Find(p => p.StartDate <= DateTime.Now && DateTime.Now < p.EndDate);
			if (ValidMultiPromo != null)
			{
				foreach (MultiPromoEntry entry in ValidMultiPromo.Entries)
				{
					entry.ImageURL = RemoteAssetManager.Resolve(url, entry.ImageURL);
				}
			}
		}

		public IEnumerator PreloadEntryImage(string url)
		{
			pendingPreloads++;
			// Every preload started this frame counts before the first can finish.
			yield return null;
			WWW www = new WWW(url);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				images[url] = www.texture;
			}
			else
			{
				Debug.LogError("Multi promo image failed: " + url);
			}

			pendingPreloads--;
			if (pendingPreloads == 0)
			{
				Preloaded = true;
				if (OnPreloadComplete != null)
				{
					OnPreloadComplete();
				}
			}
		}

		/// <summary>The preloaded image of an entry, or null.</summary>
		public Texture2D GetImage(string url)
		{
			Texture2D texture;
			images.TryGetValue(url, out texture);
			return texture;
		}
	}
}
