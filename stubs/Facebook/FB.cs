// Stand-in for the Facebook SDK (FB, FBResult): logs in at once (the host's user grants what the data
// file allows; Init restores that login on a later run) and answers the graph calls and app requests
// from stubs/facebook-data.json. Sent requests and deleted requests change that state for the rest of the run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook;
using Facebook.MiniJSON;

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		DELETE
	}
}

// FB and FBResult sit in the global namespace: callers reach FB with only "using Facebook.MiniJSON;".
public class FBResult
{
	public string Text { get; private set; }
	public string Error { get; private set; }

	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}
}

/// <summary>An app request (gift or invite) sent through FB.AppRequest during this run.</summary>
public class FBAppRequest
{
	public string Id;
	public string Message;
	public string ObjectId;
	public string[] To;
	public string Data;
	public string Title;
}

public static class FB
{
	/// <summary>The data file; read at start and again by Reset.</summary>
	public static string DataPath = Path.Combine(AppContext.BaseDirectory, "facebook-data.json");
	/// <summary>Folder that the data file's relative picture paths are resolved against (file:// URLs).</summary>
	public static string PictureBase = Environment.GetEnvironmentVariable("FB_PICTURE_BASE") ?? Path.Combine(AppContext.BaseDirectory, "cdn");

	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get; private set; }
	/// <summary>Permission name to "granted" or "declined", as answered by me/permissions.</summary>
	public static readonly Dictionary<string, string> Permissions = new Dictionary<string, string>();
	public static readonly List<FBAppRequest> SentRequests = new List<FBAppRequest>();
	/// <summary>Ids of the pages the user likes (data file "likes"); a test may add one.</summary>
	public static readonly List<string> Likes = new List<string>();

	private static Dictionary<string, object> Data;

	static FB()
	{
		Reset();
	}

	private static string SessionPath
	{
		get { return Path.Combine(UnityEngine.Application.persistentDataPath, "fb-session.json"); }
	}

	private static List<object> Requests
	{
		get { return (List<object>)Data["apprequests"]; }
	}

	/// <summary>Logs out and reads the data file (DataPath) again.</summary>
	public static void Reset()
	{
		Data = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(DataPath));
		Likes.Clear();
		Likes.AddRange(((List<object>)Data["likes"]).Cast<string>());
		IsInitialized = false;
		IsLoggedIn = false;
		UserId = null;
		Permissions.Clear();
		SentRequests.Clear();
	}

	public static void Init(Action onInitComplete)
	{
		IsInitialized = true;
		if (File.Exists(SessionPath))
		{
			// Like the SDK, restores the login (and its permissions) kept from an earlier run on this device.
			foreach (KeyValuePair<string, object> p in (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(SessionPath)))
			{
				Permissions[p.Key] = (string)p.Value;
			}
			IsLoggedIn = true;
			UserId = (string)((Dictionary<string, object>)Data["me"])["id"];
		}
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	public static void LogInWithReadPermissions(string perms, Action<FBResult> callback)
	{
		List<object> grantable = (List<object>)Data["permissions"];
		foreach (string p in perms.Split(',').Select(p => p.Trim()))
		{
			Permissions[p] = grantable.Contains(p) ? "granted" : "declined";
		}
		IsLoggedIn = true;
		UserId = (string)((Dictionary<string, object>)Data["me"])["id"];
		File.WriteAllText(SessionPath, Json.Serialize(Permissions));
		Console.WriteLine("[FB] logged in as " + UserId + " (" + perms + ")");
		callback(new FBResult(Json.Serialize(new Dictionary<string, object> { { "user_id", UserId }, { "permissions", Permissions } })));
	}

	public static void API(string query, HttpMethod method, Action<FBResult> callback)
	{
		if (!IsLoggedIn)
		{
			callback(new FBResult(null, "An active access token must be used to query information about the current user."));
			return;
		}
		string path = query.TrimStart('/').Split('?')[0];
		List<object> friends = (List<object>)Data["friends"];
		object answer;
		if (method == HttpMethod.DELETE)
		{
			int removed = Requests.RemoveAll(r => (string)((Dictionary<string, object>)r)["id"] == path);
			answer = new Dictionary<string, object> { { "success", removed > 0 } };
		}
		else if (path == "me")
		{
			answer = Person(Data["me"]);
		}
		else if (path == "me/friends" || path == "me/invitable_friends")
		{
			bool installed = path == "me/friends";
			answer = Page(friends.Where(f => (bool)((Dictionary<string, object>)f)["installed"] == installed).Select(Person));
		}
		else if (path.StartsWith("me/likes/"))
		{
			string page = path.Substring("me/likes/".Length);
			answer = Page(Likes.Where(l => l == page).Select(l => new Dictionary<string, object> { { "id", l } }));
		}
		else if (path == "me/apprequests")
		{
			answer = Page(Requests);
		}
		else if (path == "me/permissions")
		{
			answer = Page(Permissions.Select(p => new Dictionary<string, object> { { "permission", p.Key }, { "status", p.Value } }));
		}
		else
		{
			callback(new FBResult(null, "Unsupported path: " + path));
			return;
		}
		callback(new FBResult(Json.Serialize(answer)));
	}

	public static void AppRequest(string message, string objectId, string[] to, string data, string title, Action<FBResult> callback)
	{
		if (!IsLoggedIn)
		{
			callback(new FBResult(null, "Not logged in."));
			return;
		}
		FBAppRequest request = new FBAppRequest { Id = (900100 + SentRequests.Count).ToString(), Message = message, ObjectId = objectId, To = to, Data = data, Title = title };
		SentRequests.Add(request);
		Console.WriteLine("[FB] app request " + request.Id + " \"" + title + "\" to " + string.Join(",", to));
		callback(new FBResult(Json.Serialize(new Dictionary<string, object> { { "request", request.Id }, { "to", to } })));
	}

	private static Dictionary<string, object> Page(IEnumerable<object> items)
	{
		return new Dictionary<string, object> { { "data", items.ToList() } };
	}

	private static object Person(object entry)
	{
		Dictionary<string, object> person = (Dictionary<string, object>)entry;
		string url = new Uri(Path.Combine(PictureBase, (string)person["picture"])).AbsoluteUri;
		return new Dictionary<string, object>
		{
			{ "id", person["id"] },
			{ "name", person["name"] },
			{ "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", url } } } } }
		};
	}
}
