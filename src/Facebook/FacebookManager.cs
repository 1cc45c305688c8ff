/*
 * Wraps Facebook graph and request calls behind callbacks, caching two results on the shared
 * instance: LocalUser, filled by LoadRemoteOrCachedUser from three chained graph calls, and
 * Requests, filled by GetRequests and trimmed by DeleteRequest. Friend lookups and the coroutine
 * LoadLocalUser go through LoadRemoteOrCachedUser, so once a load succeeds, later calls answer
 * from the cache, while a failed load caches nothing and the next call asks again. Graph answers
 * holding a list are read through Data, which expects a top-level "data" array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook;
using Facebook.MiniJSON;
using UnityEngine;

/// <summary>
/// The game's Facebook calls: loads the local user and friends once, keeps the pending gift
/// requests, deletes and sends requests (gifts, invites) and checks permissions.
/// </summary>
public class FacebookManager
{
	private static FacebookManager instance;
	public static FacebookManager Instance
	{
		get { return instance ?? (instance = new FacebookManager()); }
		// The setter replaces the shared instance, and with it the cached user and requests.
		set { instance = value; }
	}

	public FBUser LocalUser { get; private set; }

	/// <summary>
	/// Null until a GetRequests load succeeds; a failed load leaves it as it was, so a later call
	/// fetches again.
	/// </summary>
	private List<FBRequest> Requests;

	public void GetRequests(Action<List<FBRequest>> callback, bool forceRefresh = false)
	{
		// With forceRefresh the cache is skipped, and the callback then runs from the graph answer
		// instead of at once.
		if (Requests != null && !forceRefresh)
		{
			callback(Requests);
			return;
		}
		FB.API("me/apprequests", HttpMethod.GET, result =>
		{
			if (result.Error != null)
			{
				Debug.LogWarning("FB: loading requests failed: " + result.Error);
				// A failure answers null, not an empty list, and keeps any earlier cached list.
				callback(null);
				return;
			}
			Requests = Data(result).Select(r => new FBRequest
			{
				Id = (string)r["id"],
				From = FBUser.FromGraph<FBUser>((Dictionary<string, object>)r["from"])
			}).ToList();
			callback(Requests);
		});
	}

	public void DeleteRequest(string id)
	{
		FB.API(id, HttpMethod.DELETE, result =>
		{
			// Only a successful delete trims the cache, and only if requests were loaded before.
			if (result.Error == null && Requests != null)
			{
				Requests.RemoveAll(r => r.Id == id);
			}
		});
	}

	public void SendGift(string objectId, string message, string[] to, string title, string data)
	{
		FB.AppRequest(message, objectId, to, data, title, result =>
		{
			Debug.Log("FB: gift request " + (result.Error ?? result.Text));
		});
	}

	/// <summary>Sends one invite request to the friends, marks each on the user as "Invited_&lt;id&gt;" and reports how many were sent.</summary>
	public void SendInvites(List<FBFriend> friends, Action<int> onSent)
	{
		string[] to = friends.Select(f => f.Id).ToArray();
		FB.AppRequest("Come and spin with me!", null, to, null, "Invite your friends", result =>
		{
			if (result.Error != null)
			{
				onSent(0);
				return;
			}
			// Flags are set only after a successful send, so onSent gets either friends.Count or
			// 0.
			foreach (string id in to)
			{
				UserManager.Instance.User.SetFlag("Invited_" + id);
			}
			UserManager.Instance.Save(true);
			onSent(to.Length);
		});
	}

	public void GetAppFriends(Action<List<FBUser>> callback)
	{
		GetFriends(true, callback);
	}

	public void GetNonAppFriends(Action<List<FBUser>> callback)
	{
		GetFriends(false, callback);
	}

	private void GetFriends(bool installed, Action<List<FBUser>> callback)
	{
		LoadRemoteOrCachedUser(user =>
		{
			// The cast holds for friends built by LoadRemoteOrCachedUser, which makes each one
			// through Friend; a failed load gives an empty list.
			callback(user == null ? new List<FBUser>() : user.Friends.Where(f => ((FBFriend)f).Installed == installed).ToList());
		});
	}

	/// <summary>Coroutine form of LoadRemoteOrCachedUser; calls back on a later frame, as a network wait would.</summary>
	public IEnumerator LoadLocalUser(Action<FBUser> callback)
	{
		// The user passed to the lambda is ignored: on failure LocalUser stays null and the
		// callback gets null. The do-while yields at least once, so even a cached user arrives on
		// a later frame.
		bool done = false;
		LoadRemoteOrCachedUser(user => done = true);
		do
		{
			yield return null;
		}
		while (!done);
		callback(LocalUser);
	}

	/// <summary>Answers the loaded local user, or loads it with its friends from the graph (null on failure).</summary>
	public void LoadRemoteOrCachedUser(Action<FBUser> callback)
	{
		if (LocalUser != null)
		{
			callback(LocalUser);
			return;
		}
		FB.API("me?fields=id,name,picture", HttpMethod.GET, me =>
		FB.API("me/friends?fields=id,name,picture", HttpMethod.GET, app =>
		FB.API("me/invitable_friends?fields=id,name,picture", HttpMethod.GET, invitable =>
		{
			// Each call starts from the previous one's answer; the first error among the three
			// fails the whole load.
			string error = me.Error ?? app.Error ?? invitable.Error;
			if (error != null)
			{
				Debug.LogWarning("FB: loading the user failed: " + error);
				callback(null);
				return;
			}
			FBUser user = FBUser.FromGraph<FBUser>((Dictionary<string, object>)Json.Deserialize(me.Text));
			// App friends come first, marked installed, then invitable ones, not installed: two
			// and three give five friends, the first two Installed.
			user.Friends = Data(app).Select(n => Friend(n, true)).Concat(Data(invitable).Select(n => Friend(n, false))).ToList();
			LocalUser = user;
			callback(LocalUser);
		})));
	}

	/// <summary>Answers whether the user likes the page whose id ends the URL.</summary>
	public void CheckPageLike(string pageUrl, Action<bool> onResult)
	{
		// The last path segment is taken as the page id: "pages/123/" gives "123".
		FB.API("me/likes/" + pageUrl.TrimEnd('/').Split('/').Last(), HttpMethod.GET, result =>
		{
			onResult(result.Error == null && Data(result).Any());
		});
	}

	public void CheckPermission(string permission, Action<FBPermissionResult> callback)
	{
		FB.API("me/permissions", HttpMethod.GET, result =>
		{
			FBPermissionResult answer = FBPermissionResult.None;
			if (result.Error == null)
			{
				// If several entries name the permission, the last one decides; none found, or an
				// error, leaves None.
				foreach (Dictionary<string, object> p in Data(result).Where(p => (string)p["permission"] == permission))
				{
					answer = (string)p["status"] == "granted" ? FBPermissionResult.Granted : FBPermissionResult.Declined;
				}
			}
			callback(answer);
		});
	}

	private static FBUser Friend(Dictionary<string, object> node, bool installed)
	{
		FBFriend friend = FBUser.FromGraph<FBFriend>(node);
		friend.Installed = installed;
		return friend;
	}

	private static IEnumerable<Dictionary<string, object>> Data(FBResult result)
	{
		return ((List<object>)((Dictionary<string, object>)Json.Deserialize(result.Text))["data"]).Cast<Dictionary<string, object>>();
	}
}
