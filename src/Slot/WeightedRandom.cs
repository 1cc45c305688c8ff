using System;
using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Picks the index of an item by weight with the engine's Random (the last item when no weight is left).
	/// </summary>
	internal static class WeightedRandom
	{
		public static int Index<T>(List<T> items, Func<T, int> weight)
		{
			int total = 0;
			foreach (T item in items)
			{
				total += weight(item);
			}
			int roll = UnityEngine.Random.Range(0, total);
			for (int i = 0; i < items.Count - 1; i++)
			{
				roll -= weight(items[i]);
				if (roll < 0)
				{
					return i;
				}
			}
			return items.Count - 1;
		}
	}
}
