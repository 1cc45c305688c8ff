using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// Knows where the remote bundles live and keeps the cache filled: DownloadNewData queues every
	/// remote bundle of the user's bundle config that is not cached, and PreloadLoop downloads the queue.
	/// </summary>
	public class AssetBundleManager
	{
		private static AssetBundleManager instance;

		public static AssetBundleManager Instance
		{
			get { return instance ?? (instance = new AssetBundleManager()); }
		}

		public event Action OnLoadError;

		/// <summary>True once a download the player asked for failed; the lobby clears it.</summary>
		public bool PromotedDownloadFailure { get; set; }

		private readonly Queue<BundleDescription> queue = new Queue<BundleDescription>();

		public static string GetBundleUrl(BundleDescription bundle)
		{
			return RemoteAssetManager.GetPlatformUrl("Bundles/" + bundle.Name + ".unity3d");
		}

		internal void ReportLoadError(bool promoted)
		{
			if (promoted)
			{
				PromotedDownloadFailure = true;
			}
			if (OnLoadError != null)
			{
				OnLoadError();
			}
		}

		public void DownloadNewData()
		{
			foreach (BundleDescription bundle in UserManager.Instance.User.LastBundleConfig.Bundles)
			{
				if (bundle.LoadType == "Remote" && !queue.Contains(bundle) && !Caching.IsVersionCached(GetBundleUrl(bundle), bundle.Version))
				{
					Debug.Log("Queued download of " + bundle.Name);
					queue.Enqueue(bundle);
				}
			}
		}

		public IEnumerator PreloadLoop()
		{
			while (true)
			{
				if (queue.Count == 0)
				{
					yield return null;
					continue;
				}

				BundleDescription bundle = queue.Dequeue();
				AssetBundleLoader loader = new AssetBundleLoader { warmCache = true, Background = true };
				yield return loader.LoadBundle(GetBundleUrl(bundle), bundle.Version, bundle.Name + "Machine");
				Debug.Log("Preloaded " + bundle.Name + (loader.Error == null ? "" : " failed: " + loader.Error));
			}
		}
	}
}
