// Stand-in for the Parse backend's user storage: one JSON file per Facebook id in a folder under
// Application.persistentDataPath.
using System.IO;
using UnityEngine;

namespace Parse
{
	public static class ParseStore
	{
		public static string Folder
		{
			get { return Path.Combine(Application.persistentDataPath, "parse-users"); }
		}

		/// <summary>The saved JSON of this Facebook user, or null when none was saved.</summary>
		public static string Load(string fbId)
		{
			string file = FileOf(fbId);
			return File.Exists(file) ? File.ReadAllText(file) : null;
		}

		public static void Save(string fbId, string json)
		{
			Directory.CreateDirectory(Folder);
			File.WriteAllText(FileOf(fbId), json);
		}

		static string FileOf(string fbId)
		{
			return Path.Combine(Folder, fbId + ".json");
		}
	}
}
