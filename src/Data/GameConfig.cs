/*
 * Deserializes the game-wide settings from the GameConfig text resource into one cached instance
 * and answers two lookups on them: which level an experience total falls in and how far through
 * that level it is, and which progressive jackpot config belongs to a machine name.
 */
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// Game-wide settings read from Resources/GameConfig.json: levels, the daily bonus wheel, the
	/// managed-game settings and the progressive jackpots.
	/// </summary>
	public class GameConfig
	{
		private static GameConfig instance;

		public static GameConfig Instance
		{
			// The first read loads and caches the config; later reads return the cached copy until
			// Load is called again.
			get { return instance ?? Load(); }
		}

		public List<Level> Levels { get; set; } = new List<Level>();
		public List<WheelReward> WheelRewards { get; set; } = new List<WheelReward>();
		public Dictionary<string, double> WheelRewardPayouts { get; set; } = new Dictionary<string, double>();
		public ManagedGameConfig ManagedGameConfig { get; set; } = new ManagedGameConfig();
		public List<ProgressiveJackpotConfig> ProgressiveJackpotConfigs { get; set; } = new List<ProgressiveJackpotConfig>();

		public static GameConfig Load()
		{
			instance = JsonSerializer.Deserialize<GameConfig>(Resources.Load<TextAsset>("GameConfig").text, Util.JsonOptions);
			return instance;
		}

		/// <summary>
		/// Levels must be sorted ascending by ExpRequired, because the loop walks forward only
		/// while the next level's requirement is met. With requirements 0, 100 and 300 and exp 150,
		/// i stops at 1 and Percent is (150 - 100) / (300 - 100) = 0.25; on the last level Percent
		/// stays 1.
		/// </summary>
		public LevelWithPercentage CalculateLevelForExp(double exp)
		{
			int i = 0;
			while (i + 1 < Levels.Count && Levels[i + 1].ExpRequired <= exp)
			{
				i++;
			}
			Level current = Levels[i];
			float percent = 1f;
			if (i + 1 < Levels.Count)
			{
				percent = (float)((exp - current.ExpRequired) / (Levels[i + 1].ExpRequired - current.ExpRequired));
			}
			return new LevelWithPercentage { Level = current, Percent = percent };
		}

		public ProgressiveJackpotConfig GetProgressiveConfigForMachine(string machineName)
		{
			// Returns null when no config names the machine.
			return ProgressiveJackpotConfigs.Find(c => c.MachineName == machineName);
		}
	}

	public class Level
	{
		public int LevelNum { get; set; }
		public double ExpRequired { get; set; }
		public double LowBalanceThreshold0 { get; set; }
		public double WinPointsOnCollect { get; set; }
		public double DailyBonus { get; set; }
		public double DailyBonusCreditBuff { get; set; }
		public double DailyBonusMinutes { get; set; }
	}

	public class LevelWithPercentage
	{
		public Level Level { get; set; }
		public float Percent { get; set; }
	}

	public class ManagedGameConfig
	{
		public string DailyBonusType { get; set; }
	}

	public class ProgressiveJackpotConfig
	{
		public string MachineName { get; set; }
		public string JackpotType { get; set; }
		public double MinBet { get; set; }
	}

	public class WheelReward
	{
		public string RewardType { get; set; }
		public int Weight { get; set; }
	}
}
