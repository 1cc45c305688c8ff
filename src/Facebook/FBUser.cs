using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A Facebook person as the graph answers it (id, name, picture); the local user also holds the
/// friends list.
/// </summary>
public class FBUser
{
	public string Id { get; set; }
	public string Name { get; set; }
	public string ImageUrl { get; set; }
	public List<FBUser> Friends { get; set; }

	public FBUser()
	{
		Friends = new List<FBUser>();
	}

	public List<FBUser> SearchFriends(string text)
	{
		return Friends.Where(f => f.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
	}

	/// <summary>Reads a graph node: { "id", "name", "picture": { "data": { "url" } } }.</summary>
	public static T FromGraph<T>(Dictionary<string, object> node) where T : FBUser, new()
	{
		T user = new T { Id = (string)node["id"], Name = (string)node["name"] };
		object picture;
		if (node.TryGetValue("picture", out picture))
		{
			user.ImageUrl = (string)((Dictionary<string, object>)((Dictionary<string, object>)picture)["data"])["url"];
		}
		return user;
	}
}

/// <summary>A friend of the local user; Installed tells whether the friend plays the game.</summary>
public class FBFriend : FBUser
{
	public bool Installed { get; set; }
}

/// <summary>A pending app request (gift) sent to the local user.</summary>
public class FBRequest
{
	public string Id { get; set; }
	public FBUser From { get; set; }
}

/// <summary>How invites are sent (values of the FBInvite experiment).</summary>
public enum FBPromptGrouping
{
	None = 0,
	In_App_Request = 1,
	App_Request = 2
}

public enum FBPermissionResult
{
	None,
	Granted,
	Declined
}
