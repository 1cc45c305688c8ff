/*
 * Turns the push service's messages into PushData. The constructor converts the messages already
 * received and subscribes for later ones, which are added to PendingPushData before
 * OnPushDataReceived fires; this class never removes entries or pays rewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Push;

namespace Engine
{
	/// <summary>A received push and its reward; each push pays a user once.</summary>
	public class PushData
	{
		public string ID;
		public Resource Reward;

		public bool IsUserEligible(User user)
		{
			// Eligibility rests only on the user flag named after the push ID, so two pushes
			// sharing an ID pay once between them.
			return !user.HasFlag("CollectedPush_" + ID);
		}
	}

	/// <summary>Keeps the pushes the device received (push stand-in) and announces new ones.</summary>
	public class PushHandler
	{
		private static PushHandler instance;
		public static PushHandler Instance
		{
			get { return instance ?? (instance = new PushHandler()); }
		}

		public event Action OnPushDataReceived;
		public List<PushData> PendingPushData { get; private set; }

		public string DeviceToken
		{
			get { return PushService.DeviceToken; }
		}

		private PushHandler()
		{
			PendingPushData = PushService.Received.Select(ToPushData).ToList();
			PushService.OnReceived += Service_OnReceived;
		}

		private static PushData ToPushData(PushMessage message)
		{
			// A message without a reward name gives a null Reward.
			return new PushData
			{
				ID = message.ID,
				Reward = string.IsNullOrEmpty(message.RewardName) ? null : new Resource { Name = message.RewardName, Count = message.RewardCount }
			};
		}

		private void Service_OnReceived(PushMessage message)
		{
			PendingPushData.Add(ToPushData(message));
			if (OnPushDataReceived != null)
			{
				OnPushDataReceived();
			}
		}
	}
}
