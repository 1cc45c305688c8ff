using UnityEngine;

namespace Engine
{
	/// <summary>
	/// Runs coroutines for plain classes on one object of its own that survives scene loads.
	/// </summary>
	public class UnityRunner : MonoBehaviour
	{
		private static UnityRunner instance;

		public static UnityRunner Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject runnerObject = new GameObject("UnityRunner");
					DontDestroyOnLoad(runnerObject);
					instance = runnerObject.AddComponent<UnityRunner>();
				}
				return instance;
			}
		}
	}
}
