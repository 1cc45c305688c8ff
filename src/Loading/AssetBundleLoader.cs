using System.Collections;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// Fetches one asset bundle through the engine's cache. With warmCache it only fills the cache;
	/// otherwise it keeps the bundle.
	/// </summary>
	public class AssetBundleLoader
	{
		public bool warmCache;
		public WWW Request { get; private set; }
		public AssetBundle Bundle { get; private set; }
		public string Error { get; private set; }
		public bool IsDone { get; private set; }

		// Set by AssetBundleManager for its own background downloads; any other download was asked for by the player.
		internal bool Background;

		public float Progress
		{
			get { return IsDone ? 1f : (Request == null ? 0f : Request.progress); }
		}

		public IEnumerator LoadBundle(string url, int version, string assetName)
		{
			while (!Caching.ready)
			{
				yield return null;
			}

			Request = WWW.LoadFromCacheOrDownload(url, version);
			yield return Request;

			if (!string.IsNullOrEmpty(Request.error) || Request.assetBundle == null)
			{
				Error = Request.error ?? "Not an asset bundle";
				Debug.LogError("Asset bundle " + url + " failed: " + Error);
				IsDone = true;
				AssetBundleManager.Instance.ReportLoadError(!Background);
				yield break;
			}

			if (warmCache)
			{
				Request.assetBundle.Unload(false);
			}
			else
			{
				Bundle = Request.assetBundle;
			}
			IsDone = true;
		}
	}
}
