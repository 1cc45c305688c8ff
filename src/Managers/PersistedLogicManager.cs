using UnityEngine;
using Facebook;

namespace Engine
{
	/// <summary>
	/// Logic that lives across scenes: the progressive jackpot reset logic (running or suspended,
	/// for the machines passing the filter) and the tournament player.
	/// </summary>
	public class PersistedLogicManager
	{
		private static PersistedLogicManager instance;
		public static PersistedLogicManager Instance
		{
			get { return instance ?? (instance = new PersistedLogicManager()); }
		}

		public string MachineFilter { get; private set; }
		public bool JackpotResetRunning { get; private set; }
		public TournamentManager TournamentManger { get; private set; }

		private PersistedLogicManager()
		{
			TournamentManger = new TournamentManager();
		}

		/// <summary>Limits the jackpot logic to one machine; empty means every machine.</summary>
		public void SetMachineFilter(string machineName)
		{
			MachineFilter = machineName;
		}

		public void StartJackpotResetLogic()
		{
			JackpotResetRunning = true;
			Debug.Log("Jackpot reset logic started" + (string.IsNullOrEmpty(MachineFilter) ? "" : " for " + MachineFilter));
		}

		public void SuspendJackpotResetLogic()
		{
			JackpotResetRunning = false;
			Debug.Log("Jackpot reset logic suspended");
		}
	}

	/// <summary>Fetches and updates the user's tournament player.</summary>
	public class TournamentManager
	{
		public bool Ready { get; private set; }
		public bool InializingUser { get; private set; }

		public void GetPlayer()
		{
			InializingUser = true;
			Ready = UserManager.Instance.User.TournamentCollection.UserPlayer != null;
			InializingUser = false;
		}

		/// <summary>Links the player to the signed-in Facebook account and saves.</summary>
		public void UpdatePlayer()
		{
			UserManager.Instance.User.TournamentCollection.UserPlayer.FacebookId = FB.UserId;
			UserManager.Instance.Save(true);
			Ready = true;
		}
	}
}
