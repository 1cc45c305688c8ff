using UnityEngine;

namespace Engine
{
	/// <summary>Carries the machine to load from the lobby into the slot scene; survives scene loads.</summary>
	public class LoadTarget : MonoBehaviour
	{
		public string MachineName;
		public string LoadType;
		public bool IsHighRoller;

		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}
	}
}
