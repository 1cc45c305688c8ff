// Stand-in for the platform store (billing): every purchase answers unpaid (cancelled) on the next
// frame, unless a test's own call sets AnswerPaid = true.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Store
{
	public static class StoreStandIn
	{
		public static bool AnswerPaid;
		public static readonly List<string> Requests = new List<string>();
		private static readonly List<Action> pending = new List<Action>();

		public static void Buy(string platformId, Action<bool> onAnswer)
		{
			Requests.Add(platformId);
			Debug.Log("[Store] buy " + platformId);
			pending.Add(() =>
			{
				Debug.Log("[Store] " + platformId + (AnswerPaid ? " paid" : " cancelled"));
				onAnswer(AnswerPaid);
			});
			EngineLoop.OnFrame -= Answer;
			EngineLoop.OnFrame += Answer;
		}

		private static void Answer()
		{
			EngineLoop.OnFrame -= Answer;
			List<Action> answers = new List<Action>(pending);
			pending.Clear();
			answers.ForEach(a => a());
		}

		public static void Reset()
		{
			EngineLoop.OnFrame -= Answer;
			AnswerPaid = false;
			Requests.Clear();
			pending.Clear();
		}
	}
}
