using System;
using Parse;

/// <summary>
/// The user saved on the game's backend (Parse), keyed by the logged-in Facebook id. LoadUser
/// answers null for a Facebook user never saved.
/// </summary>
public class ParsePersistence
{
	public void LoadUser(Action<User> callback)
	{
		string json = ParseStore.Load(FB.UserId);
		callback(json == null ? null : User.FromJson(json));
	}

	public void SaveUser(User user, Action callback)
	{
		ParseStore.Save(FB.UserId, user.ToJson());
		if (callback != null)
		{
			callback();
		}
	}
}
