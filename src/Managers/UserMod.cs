using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Engine
{
	/// <summary>
	/// A per-user fix-up file (JSON): { "Version", "Message", "Grant": [resources added],
	/// "Set": [resources set], "Experiments": [overrides] }. It runs once per version: the
	/// executed version is kept on the user as the resource "UserModVersion".
	/// </summary>
	public class UserMod
	{
		public int Version;
		public string Message;
		public List<Resource> Grant;
		public List<Resource> Set;
		public List<Experiment> Experiments;

		[JsonConstructor]
		private UserMod()
		{
		}

		public UserMod(Stream stream)
		{
			UserMod mod = JsonSerializer.Deserialize<UserMod>(stream, Util.JsonOptions);
			Version = mod.Version;
			Message = mod.Message;
			Grant = mod.Grant ?? new List<Resource>();
			Set = mod.Set ?? new List<Resource>();
			Experiments = mod.Experiments;
		}

		public bool TryExecuteMod(User user)
		{
			Resource executed = user.GetResource("UserModVersion");
			if (executed.Count >= Version)
			{
				return false;
			}
			foreach (Resource grant in Grant)
			{
				user.UpdateResource(grant);
			}
			foreach (Resource set in Set)
			{
				if (set.Name == "Credits")
				{
					user.Credits = set.Count;
				}
				else
				{
					user.GetResource(set.Name).Count = set.Count;
				}
			}
			executed.Count = Version;
			return true;
		}
	}
}
