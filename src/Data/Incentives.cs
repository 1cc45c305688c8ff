/*
 * Builds local-notification incentives from templates, schedules them through the notification
 * plugin and keeps the scheduled copies in the current user's Incentives list, so they are saved
 * with the user. Replace is how the manager adds entries: it cancels and drops every pending entry
 * of the template's Kind before scheduling a fresh copy. CollectRewards later removes the entries
 * whose fire time has passed and pays their rewards to the user.
 */
using System;
using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A local notification that may carry a reward, paid when the game is next opened after its
	/// fire time. Scheduled copies are kept on the user (saved with it).
	/// </summary>
	public class Incentive
	{
		public string Kind { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }
		public List<Resource> Reward { get; set; } = new List<Resource>();
		public DateTime FireTime { get; set; }
		public int NotificationId { get; set; }

		/// <summary>
		/// Returns a new copy with its own reward list, so the template can be scheduled again; a
		/// fire time already in the past gives a delay of zero.
		/// </summary>
		public Incentive Schedule(DateTime fireTime)
		{
			double delay = Math.Max(0, (fireTime - DateTime.Now).TotalSeconds);
			return new Incentive
			{
				Kind = Kind,
				Title = Title,
				Message = Message,
				Reward = Reward.ConvertAll(r => new Resource { Name = r.Name, Count = r.Count }),
				FireTime = fireTime,
				NotificationId = ELANManager.ScheduleNotification(Title, Message, delay)
			};
		}

		protected static List<Resource> Credits(double amount)
		{
			return new List<Resource> { new Resource { Name = "Credits", Count = amount } };
		}
	}

	/// <summary>
	/// Credits for coming back after Days days away.
	/// </summary>
	public class RetentionIncentive : Incentive
	{
		public int Days { get; private set; }
		public int Id { get; private set; }

		public RetentionIncentive Init(int days, double credits, int id)
		{
			Days = days;
			Id = id;
			// The id goes into Kind, so retention incentives with different ids are replaced
			// independently of each other.
			Kind = "Retention" + id;
			Title = string.Format(GameStrings.RetentionIncentiveTitle, Util.CreditFormat(credits));
			Message = GameStrings.RetentionIncentiveSubtitle;
			Reward = Credits(credits);
			return this;
		}
	}

	/// <summary>
	/// Credits at the next noon.
	/// </summary>
	public class NoonIncentive : Incentive
	{
		public NoonIncentive Init(double credits)
		{
			Kind = "Noon";
			Title = GameStrings.NoonIncentiveTitle;
			Message = GameStrings.NoonIncentiveSubtitle;
			Reward = Credits(credits);
			return this;
		}
	}

	/// <summary>
	/// Schedules the game's incentives through the notification plugin, keeps them on the user and
	/// pays those whose time has come.
	/// </summary>
	public class IncentiveManager
	{
		public const double SaleIncentiveDelayHours = 4;

		private static IncentiveManager instance;

		public static IncentiveManager Instance
		{
			get { return instance ?? (instance = new IncentiveManager()); }
		}

		private List<Incentive> Pending
		{
			get { return UserManager.Instance.User.Incentives; }
		}

		public List<Incentive> CollectRewards()
		{
			User user = UserManager.Instance.User;
			// The due entries are gathered first, so removing them from Pending inside the loop
			// does not disturb the iteration.
			List<Incentive> due = Pending.FindAll(i => i.FireTime <= DateTime.Now);
			foreach (Incentive incentive in due)
			{
				Pending.Remove(incentive);
				foreach (Resource reward in incentive.Reward)
				{
					user.UpdateResource(reward);
					// Only credit rewards are tracked as inflow, under the source "incentive".
					if (reward.Name == "Credits")
					{
						user.Stats.TrackInflow("incentive", reward.Count);
					}
				}
			}
			return due;
		}

		public void RefreshIncentives()
		{
			foreach (Incentive template in PlatformConstants.RetentionIncentives)
			{
				// Every template in the list is cast to RetentionIncentive, and each one fires its
				// Days after now.
				Replace(template, DateTime.Now.AddDays(((RetentionIncentive)template).Days));
			}
		}

		public void FlushAndCreateDailyBonusIncentive()
		{
			User user = UserManager.Instance.User;
			Incentive template = new Incentive { Kind = "DailyBonus", Title = GameStrings.DailyBonusIncentiveTitle, Message = GameStrings.DailyBonusIncentiveSubtitle };
			// Fires once the interval that User.CollectBonus waits for has passed since
			// LastCollection.
			Replace(template, user.LastCollection.AddMinutes(user.DailyBonusMinuteDuration));
		}

		public void FlushAndCreateNoonIncentive()
		{
			DateTime noon = DateTime.Today.AddHours(12);
			// Before today's noon the incentive fires today at 12:00, otherwise tomorrow: at 09:00
			// it is today, at 15:00 it is tomorrow.
			Replace(PlatformConstants.AfterNoonIncentive, DateTime.Now < noon ? noon : noon.AddDays(1));
			UserManager.Instance.Save(true);
		}

		public void FlushAndCreateSaleIncentive()
		{
			Incentive template = new Incentive { Kind = "Sale", Title = GameStrings.SaleIncentiveTitle, Message = GameStrings.SaleIncentiveSubtitle };
			Replace(template, DateTime.Now.AddHours(SaleIncentiveDelayHours));
		}

		private void Replace(Incentive template, DateTime fireTime)
		{
			foreach (Incentive old in Pending.FindAll(i => i.Kind == template.Kind))
			{
				ELANManager.CancelNotification(old.NotificationId);
				Pending.Remove(old);
			}
			Pending.Add(template.Schedule(fireTime));
		}
	}
}
