using System.IO;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// Saves the user as JSON in user.json under the persistent data path.
	/// </summary>
	public class LocalFilePersistence : IPersistence
	{
		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "user.json"); }
		}

		public User Load()
		{
			return File.Exists(FilePath) ? User.FromJson(File.ReadAllText(FilePath)) : null;
		}

		public void Save(User user)
		{
			File.WriteAllText(FilePath, user.ToJson());
		}
	}
}
