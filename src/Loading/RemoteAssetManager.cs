using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// Downloads remote assets on the UnityRunner and keeps each good download for at least minCache
	/// minutes, so a repeated request for the same url and version is answered from memory.
	/// </summary>
	public class RemoteAssetManager
	{
		private class CacheEntry
		{
			public int Version;
			public DateTime Time;
			public byte[] Bytes;
		}

		private readonly Dictionary<string, CacheEntry> cache = new Dictionary<string, CacheEntry>();

		/// <summary>The url of a file in this game version's platform folder on the content server.</summary>
		public static string GetPlatformUrl(string file)
		{
			return string.Concat(PlatformConstants.REMOTE_GAME_BASE, "/Content/", PlatformConstants.GAME_VERSION, "/", Util.GetPromoPlatform(), "/", file);
		}

		/// <summary>A url given relative in a remote file is taken from the folder of that file.</summary>
		public static string Resolve(string fileUrl, string url)
		{
			if (string.IsNullOrEmpty(url) || url.Contains(":"))
			{
				return url;
			}
			return fileUrl.Substring(0, fileUrl.LastIndexOf('/') + 1) + url;
		}

		public T Load<T>(string url, int version, int minCache = 0) where T : RemoteAsset, new()
		{
			T asset = new T();
			asset.Url = url;
			asset.Version = version;
			UnityRunner.Instance.StartCoroutine(Download(asset, minCache));
			return asset;
		}

		private IEnumerator Download(RemoteAsset asset, int minCache)
		{
			// Lets the caller subscribe to OnComplete first.
			yield return null;

			CacheEntry entry;
			if (cache.TryGetValue(asset.Url, out entry) && entry.Version >= asset.Version && (DateTime.Now - entry.Time).TotalMinutes < minCache)
			{
				asset.Complete(entry.Bytes);
				yield break;
			}

			WWW www = new WWW(asset.Url);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				cache[asset.Url] = new CacheEntry { Version = asset.Version, Time = DateTime.Now, Bytes = www.bytes };
				asset.Complete(www.bytes);
			}
			else
			{
				Debug.Log("Remote asset " + asset.Url + ": " + www.error);
				asset.Complete(null);
			}
			www.Dispose();
		}
	}
}
