// Stand-in for the push-notification plugin: holds the device token and the pushes the device has
// received (read from push-data.json beside the program). Nothing is delivered by itself; a test's
// own call to Receive delivers a push while the game runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Push
{
	public class PushMessage
	{
		public string ID { get; set; }
		public string RewardName { get; set; }
		public double RewardCount { get; set; }
	}

	public static class PushService
	{
		public static string DataPath = Path.Combine(AppContext.BaseDirectory, "push-data.json");
		public static string DeviceToken { get; private set; }
		public static List<PushMessage> Received { get; private set; }
		public static event Action<PushMessage> OnReceived;

		static PushService()
		{
			Reset();
		}

		public static void Receive(PushMessage message)
		{
			Received.Add(message);
			if (OnReceived != null)
			{
				OnReceived(message);
			}
		}

		public static void Reset()
		{
			Received = new List<PushMessage>();
			OnReceived = null;
			DeviceToken = null;
			if (File.Exists(DataPath))
			{
				JsonElement root = JsonDocument.Parse(File.ReadAllText(DataPath)).RootElement;
				DeviceToken = root.GetProperty("DeviceToken").GetString();
				Received = JsonSerializer.Deserialize<List<PushMessage>>(root.GetProperty("Received").GetRawText());
			}
		}
	}
}
