/*
 * Every event goes through LogEvent, which copies the caller's data, adds value and count when
 * they are nonzero, lets UserPropertyHook edit the copy, then appends the event to Events and logs
 * it. Heartbeat totals build up between SessionStart and SessionEnd. SessionEnd flattens them into
 * one session_end event and clears them, and SendExperimentStats records each experiment's current
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Engine
{
	/// <summary>One analytics event as built by StatsManager.</summary>
	public class StatsEvent
	{
		public string Name;
		public Dictionary<string, object> Params;
		public bool Important;

		public override string ToString()
		{
			return Name + " {" + string.Join(", ", Params.Select(p => p.Key + "=" + p.Value)) + "}";
		}
	}

	/// <summary>
	/// The game's analytics: builds each event (UserPropertyHook adds global properties), keeps it
	/// in Events and prints it. Heartbeat data is summed per session and logged at SessionEnd.
	/// Nothing is sent.
	/// </summary>
	public class StatsManager
	{
		private static StatsManager instance;
		public static StatsManager Instance
		{
			get { return instance ?? (instance = new StatsManager()); }
		}

		public event Action<string, Dictionary<string, object>> UserPropertyHook;
		public readonly List<StatsEvent> Events = new List<StatsEvent>();
		public readonly Dictionary<string, Dictionary<string, double>> Heartbeat = new Dictionary<string, Dictionary<string, double>>();
		public DateTime? SessionStartTime { get; private set; }

		public void LogEvent(string name, Dictionary<string, object> data, bool important = false, double value = 0, bool unique = false, double count = 0)
		{
			// The copy keeps the hook and the added entries out of the caller's dictionary; a null
			// data throws here.
			Dictionary<string, object> parameters = new Dictionary<string, object>(data);
			// Zero means absent, so a real value or count of 0 is never recorded.
			if (value != 0)
			{
				parameters["value"] = value;
			}
			if (count != 0)
			{
				parameters["count"] = count;
			}
			if (UserPropertyHook != null)
			{
				UserPropertyHook(name, parameters);
			}
			StatsEvent e = new StatsEvent { Name = name, Params = parameters, Important = important };
			Events.Add(e);
			Debug.Log("[Stats] " + e);
		}

		public void QuickEvent(string name, bool important = false)
		{
			LogEvent(name, new Dictionary<string, object>(), important);
		}

		/// <summary>Adds amount to the session's heartbeat total of category/key.</summary>
		public void AppendHeartbeatStatsData(string category, string key, double amount)
		{
			Dictionary<string, double> totals;
			if (!Heartbeat.TryGetValue(category, out totals))
			{
				// A category is created on first use, so no setup call is needed before appending.
				Heartbeat[category] = totals = new Dictionary<string, double>();
			}
			Util.AddToTotal(totals, key, amount);
		}

		public void SessionStart()
		{
			SessionStartTime = DateTime.Now;
			QuickEvent("session_start");
		}

		/// <summary>Logs the session's length and heartbeat totals, then clears them.</summary>
		public void SessionEnd()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			foreach (KeyValuePair<string, Dictionary<string, double>> h in Heartbeat)
			{
				foreach (KeyValuePair<string, double> total in h.Value)
				{
					// An empty key folds into the bare category name: category "spin" with keys ""
					// and "bet" gives "spin" and "spin.bet".
					data[string.IsNullOrEmpty(total.Key) ? h.Key : h.Key + "." + total.Key] = total.Value;
				}
			}
			if (SessionStartTime.HasValue)
			{
				// Whole seconds, truncated: a 90.7 second session logs 90. When SessionStart has
				// not run since the last end, length is left out.
				data["length"] = (int)(DateTime.Now - SessionStartTime.Value).TotalSeconds;
			}
			LogEvent("session_end", data);
			// Clearing here makes the next session start from zero; a SessionEnd without a
			// SessionStart still logs an event.
			Heartbeat.Clear();
			SessionStartTime = null;
		}

		public void SendExperimentStats()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			foreach (string name in UserManager.Instance.ExperimentNames)
			{
				data[name] = UserManager.Instance.GetExperiment(name);
			}
			LogEvent("experiments", data);
		}
	}
}
