using System;
using System.Collections.Generic;

namespace Engine.Machine
{
	/// <summary>
	/// The outcome of one lobby wheel spin: the reward it stopped on and the credits granted.
	/// </summary>
	public class LobbyWheelResult
	{
		public WheelReward WheelReward;
		public double CreditGain;
	}

	/// <summary>
	/// A lobby wheel: picks a reward by weight with the engine's Random, grants its credits on the
	/// user and tells when a spin is allowed.
	/// </summary>
	public abstract class LobbyWheelMachine
	{
		protected List<WheelReward> Rewards;
		protected Dictionary<string, double> Payouts;
		protected User User;

		protected LobbyWheelMachine(List<WheelReward> rewards, Dictionary<string, double> payouts, User user)
		{
			this.Rewards = rewards;
			this.Payouts = payouts;
			this.User = user;
		}

		public abstract bool CanSpin();

		public virtual Dictionary<string, double> GetPayoutMap()
		{
			return new Dictionary<string, double>(this.Payouts);
		}

		public virtual LobbyWheelResult Spin()
		{
			if (!CanSpin())
			{
				return null;
			}
			WheelReward picked = this.Rewards[WeightedRandom.Index(this.Rewards, reward => reward.Weight)];
			LobbyWheelResult result = new LobbyWheelResult { WheelReward = picked, CreditGain = GetPayoutMap()[picked.RewardType] };
			this.User.Credits += result.CreditGain;
			return result;
		}
	}

	/// <summary>
	/// The daily bonus wheel: spins once per daily bonus period (User.LastCollection +
	/// DailyBonusMinuteDuration), adds the VIP tier's daily bonus share to each payout, and stamps
	/// the collection time and saves the user on each spin.
	/// </summary>
	public class LobbyDailyBonusWheelMachine : LobbyWheelMachine
	{
		private VIPTier Tier;

		public LobbyDailyBonusWheelMachine(List<WheelReward> rewards, Dictionary<string, double> payouts, VIPTier tier, User user)
			: base(rewards, payouts, user)
		{
			this.Tier = tier;
		}

		public override bool CanSpin()
		{
			return (DateTime.Now - this.User.LastCollection) > TimeSpan.FromMinutes(this.User.DailyBonusMinuteDuration);
		}

		public override Dictionary<string, double> GetPayoutMap()
		{
			Dictionary<string, double> map = base.GetPayoutMap();
			if (this.Tier != null)
			{
				foreach (string type in new List<string>(map.Keys))
				{
					map[type] += Math.Round(map[type] * this.Tier.DailyBonusPercent);
				}
			}
			return map;
		}

		public override LobbyWheelResult Spin()
		{
			LobbyWheelResult result = base.Spin();
			if (result != null)
			{
				this.User.LastCollection = DateTime.Now;
				UserManager.Instance.Save(true);
			}
			return result;
		}
	}
}
