using System.Collections;
using Facebook;
using UnityEngine;

namespace Engine
{
	/// <summary>A state of the game; entered and left by GameStateMachine.</summary>
	public abstract class GameState
	{
		public virtual void Enter()
		{
		}

		public virtual void Exit()
		{
		}
	}

	/// <summary>Holds the game's current state and moves between states.</summary>
	public class GameStateMachine
	{
		private static GameStateMachine instance;

		public static GameStateMachine Instance
		{
			get { return instance ?? (instance = new GameStateMachine()); }
		}

		public GameState CurrentState { get; private set; }

		public void TransitionTo(GameState next)
		{
			Debug.Log("Game state: " + (CurrentState == null ? "none" : CurrentState.GetType().Name) + " -> " + next.GetType().Name);
			if (CurrentState != null)
			{
				CurrentState.Exit();
			}
			CurrentState = next;
			next.Enter();
		}
	}

	/// <summary>
	/// The player is in the lobby scene. When the lobby asks to be reloaded (a user mod with a message
	/// has run), it is loaded again once its notice and any dialog before it are closed.
	/// </summary>
	public class LobbyGameState : GameState
	{
		public override void Enter()
		{
			LobbyBaseBehaviour lobby = Object.FindObjectOfType<LobbyBaseBehaviour>();
			lobby.ReloadLobby += () => lobby.StartCoroutine(ReloadAfterDialogs());
		}

		private static IEnumerator ReloadAfterDialogs()
		{
			UILogic ui = Object.FindObjectOfType<UILogic>();
			do
			{
				yield return null;
			}
			while (ui != null && ui.DialogManager.Current != null);
			Application.LoadLevel("Lobby");
		}
	}

	/// <summary>
	/// The game's loading start: loads (or makes and saves) the user, the game and bundle configs,
	/// initialises the game events and Facebook, and loads the lobby, which then moves on to LobbyGameState.
	/// </summary>
	public class InitLoadingGameState : GameState
	{
		public override void Enter()
		{
			GameConfig.Load();
			User user = UserManager.Instance.LoadUser();
			bool isNew = user == null;
			if (isNew)
			{
				user = new User { Credits = PlatformConstants.StartingCredits };
			}
			user.EnsureSetup(SystemInfo.deviceUniqueIdentifier);
			UserManager.Instance.User = user;
			if (isNew)
			{
				SlotMachine.ManagedMode mode = (SlotMachine.ManagedMode)UserManager.Instance.GetExperiment("ManagedUpDown");
				user.SetupNewUser(mode == SlotMachine.ManagedMode.AutomaticManaged || mode == SlotMachine.ManagedMode.AutomaticManagedCyclic);
				UserManager.Instance.Save(true);
			}

			GameEventManager.Initialize();
			FB.Init(() => UserManager.Instance.RaiseFBInitialized());
			Application.LoadLevel("Lobby");
		}
	}
}
