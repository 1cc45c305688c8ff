/*
 * Holds the player's saved state and the rules that change it: the balance and experience raise
 * change events, resources are kept by name, and the level is derived from experience through the
 * game config rather than saved. Credit grants go to the balance and record their source in the
 * stats, and the daily bonus is paid only once its interval has passed since the last collection.
 * The whole object round-trips through JSON with the shared options.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Engine
{
	/// <summary>
	/// The player's saved state: balance, experience and level, resources and flags, dates, stats,
	/// settings and scheduled incentives. Saved as JSON by the persistences. GetResource creates a
	/// missing entry; a "Credits" resource goes to the balance; CollectBonus grants the level's daily
	/// bonus plus its credit buff when due (else null) and stamps LastCollection.
	/// </summary>
	public class User
	{
		private double credits;
		private double exp;
		private Level level;
		private BundleConfig lastBundleConfig;

		public event Action<double, double> OnCreditsChanged;
		public event Action<double> OnExpChanged;

		public string UserID { get; set; }
		public string DeviceID { get; set; }

		public double Credits
		{
			get { return credits; }
			set
			{
				// The event fires on every set, even when the value is unchanged, with the old and
				// the new balance.
				double old = credits;
				credits = value;
				if (OnCreditsChanged != null)
				{
					OnCreditsChanged(old, value);
				}
			}
		}

		public double Exp
		{
			get { return exp; }
			set
			{
				exp = value;
				if (OnExpChanged != null)
				{
					OnExpChanged(value);
				}
			}
		}

		public bool IsFBUser { get; set; }
		public bool ManagedPlay { get; set; }
		public DateTime LastCollection { get; set; }
		public int CurrentLobby { get; set; } = 1;
		public bool LobbyPositionSaved { get; set; }
		public double LastLobbyPosition { get; set; }
		public bool MuteMusic { get; set; }
		public bool MuteSound { get; set; }
		public Dictionary<string, Resource> Resources { get; set; } = new Dictionary<string, Resource>();
		public Dictionary<string, DateTime> Dates { get; set; } = new Dictionary<string, DateTime>();
		public UserStats Stats { get; set; } = new UserStats();
		public TournamentCollection TournamentCollection { get; set; } = new TournamentCollection();
		public List<Incentive> Incentives { get; set; } = new List<Incentive>();

		/// <summary>
		/// The level is cached and not serialized; setting Exp leaves the cache as it is, so
		/// CheckLevelUp must run to move it.
		/// </summary>
		[JsonIgnore]
		public Level Level
		{
			get
			{
				if (level == null)
				{
					CheckLevelUp(true);
				}
				return level;
			}
		}

		[JsonIgnore]
		public double DailyBonusMinuteDuration { get { return Level.DailyBonusMinutes; } }

		[JsonIgnore]
		public double DailyBonusCreditBuff { get { return Level.DailyBonusCreditBuff; } }

		/// <summary>
		/// Loaded once per User instance and not saved with it.
		/// </summary>
		[JsonIgnore]
		public BundleConfig LastBundleConfig
		{
			get { return lastBundleConfig ?? (lastBundleConfig = BundleConfig.Load()); }
		}

		public bool CheckLevelUp(bool silent)
		{
			// A null cache counts as level 0, so the first computation never reports a level up;
			// going from level 3 to level 5 returns true.
			int before = level == null ? 0 : level.LevelNum;
			level = GameConfig.Instance.CalculateLevelForExp(Exp).Level;
			bool up = before > 0 && level.LevelNum > before;
			if (up && !silent)
			{
				UnityEngine.Debug.Log("Level up: " + level.LevelNum);
			}
			return up;
		}

		public Resource GetResource(string name)
		{
			Resource resource;
			if (!Resources.TryGetValue(name, out resource))
			{
				resource = new Resource { Name = name };
				Resources[name] = resource;
			}
			return resource;
		}

		public void UpdateResource(Resource resource)
		{
			// Credits go through the Credits setter, so they raise OnCreditsChanged and never land
			// in Resources.
			if (resource.Name == "Credits")
			{
				Credits += resource.Count;
			}
			else
			{
				GetResource(resource.Name).Count += resource.Count;
			}
		}

		public void SetFlag(string name)
		{
			GetResource(name).Count = 1;
		}

		public bool HasFlag(string name)
		{
			// Unlike GetResource, a missing name is not added to the dictionary.
			Resource resource;
			return Resources.TryGetValue(name, out resource) && resource.Count > 0;
		}

		/// <summary>Adds credits to the balance and tracks where they came from.</summary>
		public void GrantCredits(double amount, string source)
		{
			Credits += amount;
			Stats.TrackInflow(source, amount);
		}

		public DateTime? GetDate(string key)
		{
			DateTime date;
			return Dates.TryGetValue(key, out date) ? date : (DateTime?)null;
		}

		public void SetDate(string key, DateTime date)
		{
			Dates[key] = date;
		}

		public Resource CollectBonus()
		{
			// With 1440 bonus minutes, a collection 23 hours ago returns null and one 25 hours ago
			// pays the level's DailyBonus plus its credit buff.
			if (DateTime.Now - LastCollection <= TimeSpan.FromMinutes(DailyBonusMinuteDuration))
			{
				return null;
			}
			Resource bonus = new Resource { Name = "Credits", Count = Level.DailyBonus + DailyBonusCreditBuff };
			GrantCredits(bonus.Count, "dailyBonus");
			LastCollection = DateTime.Now;
			return bonus;
		}

		public void GrantWinPoints(double points)
		{
			GetResource("WinPoints").Count += points;
		}

		public void EnsureSetup(string deviceId)
		{
			if (string.IsNullOrEmpty(UserID))
			{
				// Only an empty id is replaced, with a new GUID written as 32 hex digits; the
				// device id is overwritten on every call.
				UserID = Guid.NewGuid().ToString("N");
			}
			DeviceID = deviceId;
			CheckLevelUp(true);
		}

		public void SetupNewUser(bool managed)
		{
			ManagedPlay = managed;
			Exp = 0;
			// DateTime.MinValue makes the first daily bonus due at once.
			LastCollection = DateTime.MinValue;
			CheckLevelUp(true);
		}

		/// <summary>
		/// Uses the shared options, so enums are written as their names.
		/// </summary>
		public string ToJson()
		{
			return JsonSerializer.Serialize(this, Util.JsonOptions);
		}

		public static User FromJson(string json)
		{
			return JsonSerializer.Deserialize<User>(json, Util.JsonOptions);
		}
	}

	public class Resource
	{
		public string Name { get; set; }
		public double Count { get; set; }
	}

	public class Experiment
	{
		public string Name { get; set; }
		public int Value { get; set; }
	}

	/// <summary>
	/// Where the user's credits and VIP points came from, by source, and whether they ever paid.
	/// </summary>
	public class UserStats
	{
		public bool PayerStatus { get; set; }
		public Dictionary<string, double> Inflow { get; set; } = new Dictionary<string, double>();
		public Dictionary<string, double> VIPPointInflow { get; set; } = new Dictionary<string, double>();

		public void TrackInflow(string source, double amount)
		{
			// Amounts add to a running total kept per source.
			Util.AddToTotal(Inflow, source, amount);
		}

		public void TrackVIPPointInflow(string source, double amount)
		{
			Util.AddToTotal(VIPPointInflow, source, amount);
		}
	}

	public class TournamentCollection
	{
		public TournamentPlayer UserPlayer { get; set; } = new TournamentPlayer();
	}

	public class TournamentPlayer
	{
		public string FacebookId { get; set; }
	}

	public static class SlotMachine
	{
		public enum ManagedMode
		{
			None,
			AutomaticManaged,
			AutomaticManagedCyclic
		}
	}
}
