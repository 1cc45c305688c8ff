using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Engine
{
	/// <summary>
	/// One slice of the mega wheel: its bet multiplier, its pick weight, its jackpot type ("" or
	/// "GrandJackpot") and its text and wedge colours as "R:G:B:A" (0-255).
	/// </summary>
	public class MegaWheelPayout
	{
		public double Multiplier;
		public int Weight;
		public string JackpotType = string.Empty;
		public string TextColor;
		public string WedgeColor;
	}

	/// <summary>
	/// The mega wheel's data file: the machine name (for its progressive jackpot) and the slices.
	/// </summary>
	public class MegaWheelConfig
	{
		public string Name;
		public List<MegaWheelPayout> Payouts = new List<MegaWheelPayout>();

		public static MegaWheelConfig FromFile(Stream stream)
		{
			return JsonSerializer.Deserialize<MegaWheelConfig>(stream, new JsonSerializerOptions { IncludeFields = true });
		}
	}

	/// <summary>
	/// Plays one mega wheel round: each slice pays its multiplier times the bet and the stop slice
	/// is picked by weight with the engine's Random.
	/// </summary>
	public class MegaWheelBonusMachine
	{
		public MegaWheelConfig Config { get; private set; }
		public int StopIndex { get; private set; }
		public List<double> SlicePayouts { get; private set; }

		public MegaWheelBonusMachine(MegaWheelConfig config)
		{
			this.Config = config;
		}

		public double Spin(double bet)
		{
			this.SlicePayouts = new List<double>();
			foreach (MegaWheelPayout payout in this.Config.Payouts)
			{
				this.SlicePayouts.Add(payout.Multiplier * bet);
			}
			this.StopIndex = WeightedRandom.Index(this.Config.Payouts, payout => payout.Weight);
			return this.SlicePayouts[this.StopIndex];
		}
	}

	/// <summary>
	/// Runs a bonus round: Start spins the machine and hands the stop slice, winnings and slice
	/// payouts to the view; when the view completes, the winnings go to the user, the slot's music
	/// comes back and OnBonusComplete is raised.
	/// </summary>
	public class BonusStateMachine
	{
		public enum State { Idle, Running, Complete }

		private MegaWheelBonusMachine Machine;
		private User User;
		private IBonusView View;
		private GameLogic Logic;

		public State CurrentState { get; private set; }
		public Resource Winnings { get; private set; }
		public event System.Action<Resource> OnBonusComplete;

		public BonusStateMachine(MegaWheelBonusMachine machine, User user, IBonusView view, GameLogic logic)
		{
			this.Machine = machine;
			this.User = user;
			this.View = view;
			this.Logic = logic;
			this.CurrentState = State.Idle;
		}

		public void Start(double bet)
		{
			this.Winnings = new Resource { Name = "Credits", Count = this.Machine.Spin(bet) };
			this.CurrentState = State.Running;
			this.View.OnComplete += this.Complete;
			this.View.Init(this.Machine.StopIndex, this.Winnings, this.Machine.SlicePayouts, bet);
		}

		private void Complete()
		{
			this.View.OnComplete -= this.Complete;
			this.User.Credits += this.Winnings.Count;
			this.CurrentState = State.Complete;
			if (this.Logic != null)
			{
				this.Logic.RestoreBGAudio(1f);
			}
			if (this.OnBonusComplete != null)
			{
				this.OnBonusComplete(this.Winnings);
			}
		}
	}
}
