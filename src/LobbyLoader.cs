using Engine;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Downloads one lobby background bundle, versioned by LobbyConfig.Version, and pulls its prefab
/// out.
/// </summary>
public class LobbyLoader
{
	public WWW Request { get; private set; }
	public GameObject LobbyBG { get; private set; }
	public Engine.LobbyConfig LobbyConfig { get; private set; }
	public AssetBundle Asset { get; private set; }

	public LobbyLoader(Engine.LobbyConfig lobbyConfig)
	{
		LobbyConfig = lobbyConfig;
	}

	/// <summary>
	/// Pings the cache and checks if the version is cached
	/// </summary>
	/// <returns>If the current request's asset url and version are cached</returns>
	public bool IsCached()
	{
		return Caching.IsVersionCached(GetAssetUrl(), LobbyConfig.Version);
	}

	/// <summary>
	/// Loads the lobby and caches it if the network system is ready. Otherwise waits till its ready to load.
	/// </summary>
	public IEnumerator Load()
	{
		// LoadFromCacheOrDownload must not be called until Unity's cache is ready.
		while (!Caching.ready)
		{
			yield return null;
		}

		Request = WWW.LoadFromCacheOrDownload(GetAssetUrl(), LobbyConfig.Version);
		yield return Request;

		Asset = Request.assetBundle;
		Request.Dispose();
		if (Asset != null)
		{
			// The prefab is named after the file name up to its first '.'. A file name with no '.'
			// makes IndexOf return -1 and Substring throw.
			string prefabName = LobbyConfig.Filename.Substring(0, LobbyConfig.Filename.IndexOf("."));
			var prefabRequest = Asset.LoadAssetAsync(prefabName);
			yield return prefabRequest;

			LobbyBG = prefabRequest.asset as GameObject;

			// Unload(false) frees the bundle but keeps the loaded prefab, so LobbyBG stays usable.
			Asset.Unload(false);
		}
	}

	/// <summary> Get's the remote asset url for the AssetBundle to widen usage. </summary>
	/// <returns>The lobby config bundle url</returns>
	public string GetAssetUrl()
	{
		return string.Concat(PlatformConstants.REMOTE_GAME_BASE, "/Content/", PlatformConstants.GAME_VERSION, "/", Util.GetPromoPlatform(), "/Lobbies/", LobbyConfig.Filename);
	}
}
