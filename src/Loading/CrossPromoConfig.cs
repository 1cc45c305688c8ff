/*
 * Fetches the cross promo list each time the caller runs LoadFromWeb as a coroutine. Loaded stays
 * false until a fetch succeeds and parses, and a failed fetch leaves any earlier list in place.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// The cross promotions listed in CrossPromoConfig.txt on the content server ({"CrossPromotions": [...]});
	/// image urls given relative are taken from the file's folder.
	/// </summary>
	public class CrossPromoConfig
	{
		private class ConfigFile
		{
			public List<CrossPromotion> CrossPromotions { get; set; }
		}

		public bool Loaded
		{
			get { return CrossPromotions != null; }
		}

		public List<CrossPromotion> CrossPromotions { get; private set; }

		public IEnumerator LoadFromWeb()
		{
			string url = RemoteAssetManager.GetPlatformUrl("CrossPromoConfig.txt");
			WWW www = new WWW(url);
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.Log("No cross promo config: " + www.error);
				yield break;
			}

			CrossPromotions = JsonSerializer.Deserialize<ConfigFile>(www.text, Util.JsonOptions).CrossPromotions;
			// No yield lies between setting CrossPromotions and this loop, so code polling Loaded
			// never sees unresolved urls. Resolve keeps empty urls and any containing a colon;
			// "a.png" becomes the config file's folder plus "a.png".
			foreach (CrossPromotion promo in CrossPromotions)
			{
				promo.ImageURL = RemoteAssetManager.Resolve(url, promo.ImageURL);
				promo.CarouselImageURL = RemoteAssetManager.Resolve(url, promo.CarouselImageURL);
				promo.ClassicDialogURL = RemoteAssetManager.Resolve(url, promo.ClassicDialogURL);
				promo.ClassicOocURL = RemoteAssetManager.Resolve(url, promo.ClassicOocURL);
				promo.ClassicLobbyURL = RemoteAssetManager.Resolve(url, promo.ClassicLobbyURL);
			}
		}
	}
}
