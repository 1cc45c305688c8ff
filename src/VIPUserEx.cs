/*
 * Extension methods on User that store VIP points and the last tier shown as named resources, and
 * map points to a tier index using the configured tiers.
 */
using Engine;

public static class VIPUserEx
{
	private const string VIPPointKey = "VIPPoints";
	private const string VIPLastSeenKey = "VIPLastSeenTier";

	public static double GetVIPPoints(this User user)
	{
		// A missing user, resource set or points entry all count as zero.
		if (user == null || user.Resources == null) {
			return 0;
		}

		if (!user.Resources.ContainsKey(VIPPointKey)) {
            return 0;
        }

		return user.GetResource(VIPPointKey).Count;
	}

	public static void AddVIPPoints (this User user, double amount, string source)
	{
		// The amount goes through UpdateResource under the VIPPoints name, then the inflow is
		// tracked with its source.
		user.UpdateResource(new Resource() { Name = VIPPointKey, Count = amount });
		user.Stats.TrackVIPPointInflow(source, amount);
    }

	public static int CalculateVIPTier (this User user, VIPTier[] tiers) {
		var vipPoints = GetVIPPoints(user);
		
		for (int i = 1; i < tiers.Length; i++){
			if (vipPoints < tiers[i].PointRequirement) {
                return i - 1;
			}
		}

		return tiers.Length - 1;
	}

	public static int CalculateVIPTier (this User user) {
		var config = PlatformConstants.GetConfig<VIPConfig>();

		// Without a VIP config, every user is tier 0.
		if (config == null) {
			return 0;
		}

		return CalculateVIPTier(user, config.Tiers);
	}

	public static int LastSeenVIPTier (this User user) {
		if (!user.Resources.ContainsKey(VIPLastSeenKey)) {
			// -1 means no tier has been recorded yet.
			return -1;
		}
		return (int)user.GetResource(VIPLastSeenKey).Count;
	}

	public static void SetLastSeenVIPTier (this User user, int tier) {
		user.GetResource(VIPLastSeenKey).Count = tier;
	}
}
