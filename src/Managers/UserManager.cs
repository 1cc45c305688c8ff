using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Facebook;

namespace Engine
{
	/// <summary>
	/// Holds the current user, saves it through every persistence, answers experiment buckets
	/// (Experiments.json, GAME_EXPERIMENT_<name> env vars, overrides) and keeps the cross promos.
	/// </summary>
	public class UserManager
	{
		private static UserManager instance;
		public static UserManager Instance
		{
			get { return instance ?? (instance = new UserManager()); }
		}

		public User User { get; set; }
		public double ExpMultiplierOverride { get; set; }
		public bool CrossPromosLoaded { get; set; }
		public List<CrossPromotion> CrossPromos { get; set; }
		public bool HasSeenCrossPromoDialog { get; set; }
		public event Action OnFBInitialized;

		private readonly List<IPersistence> persistences;
		private readonly Dictionary<string, int> experimentDefaults;
		private readonly Dictionary<string, int> experimentOverrides = new Dictionary<string, int>();

		private UserManager()
		{
			persistences = new List<IPersistence>(PlatformConstants.Persistence);
			experimentDefaults = JsonSerializer.Deserialize<Dictionary<string, int>>(Resources.Load<TextAsset>("Experiments").text);
		}

		/// <summary>The first user that a persistence of PlatformConstants has saved, or null.</summary>
		public User LoadUser()
		{
			return persistences.Select(p => p.Load()).FirstOrDefault(u => u != null);
		}

		public void Save(bool immediate = true)
		{
			foreach (IPersistence persistence in persistences)
			{
				persistence.Save(User);
			}
		}

		public void AddPersistence(IPersistence persistence)
		{
			persistences.Add(persistence);
		}

		public int GetExperiment(string name)
		{
			int value;
			if (experimentOverrides.TryGetValue(name, out value))
			{
				return value;
			}
			string env = Environment.GetEnvironmentVariable("GAME_EXPERIMENT_" + name);
			if (int.TryParse(env, out value))
			{
				return value;
			}
			return experimentDefaults.TryGetValue(name, out value) ? value : 0;
		}

		public void SetExperimentOverride(string name, int value)
		{
			experimentOverrides[name] = value;
		}

		/// <summary>Every experiment name known from the data file and the overrides.</summary>
		public IEnumerable<string> ExperimentNames
		{
			get { return experimentDefaults.Keys.Union(experimentOverrides.Keys); }
		}

		/// <summary>Sets a quest counter resource, or adds to it when add is true.</summary>
		public void SetQuestResource(string name, double count, bool add = false)
		{
			Resource resource = User.GetResource(name);
			resource.Count = add ? resource.Count + count : count;
		}

		public double GetExpMultiplier()
		{
			return ExpMultiplierOverride > 0 ? ExpMultiplierOverride : 1;
		}

		/// <summary>Called by whoever initialises Facebook once FB.Init has completed.</summary>
		public void RaiseFBInitialized()
		{
			if (OnFBInitialized != null)
			{
				OnFBInitialized();
			}
		}

		/// <summary>
		/// Loads the user saved for this Facebook account, raises the local experience to it and
		/// adds the Facebook persistence so later saves reach it.
		/// </summary>
		public IEnumerator TryFacebookPersistenceSync()
		{
			ParsePersistence parse = new ParsePersistence();
			bool waiting = true;
			User remote = null;
			parse.LoadUser(u =>
			{
				remote = u;
				waiting = false;
			});
			for (int tries = 0; waiting && tries < 20; tries++)
			{
				yield return new WaitForSeconds(0.5f);
			}
			if (waiting)
			{
				StatsManager.Instance.LogEvent("FBPersistenceSyncTimeout", new Dictionary<string, object>());
				yield break;
			}
			if (remote != null && remote.Exp > User.Exp)
			{
				User.Exp = remote.Exp;
				User.CheckLevelUp(true);
			}
			AddPersistence(FBParseSyncPersistence.FromParsePersistence(parse, remote ?? User));
			Save(true);
			StatsManager.Instance.LogEvent("FBPersistenceSynced", new Dictionary<string, object>());
		}

		/// <summary>Grants the Facebook login reward once to a signed-in user; returns the amount.</summary>
		public double GrantLoginReward()
		{
			if (!FB.IsLoggedIn || User.HasFlag("FBLoginRewardGranted"))
			{
				return 0;
			}
			double amount = User.LastBundleConfig.GetGift("FBLoginReward").Count;
			User.SetFlag("FBLoginRewardGranted");
			User.GrantCredits(amount, "fbLoginReward");
			Save(true);
			return amount;
		}

		/// <summary>
		/// Asks Facebook whether the user likes the game's page; grants the like reward once.
		/// Calls back with (liked, credits granted now).
		/// </summary>
		public void CheckLike(Action<bool, double> callback)
		{
			if (!FB.IsLoggedIn)
			{
				callback(false, 0);
				return;
			}
			FacebookManager.Instance.CheckPageLike(PlatformConstants.FACEBOOK_LIKE_URL, liked =>
			{
				double amount = 0;
				if (liked && !User.HasFlag("LikeRewardGranted"))
				{
					amount = User.LastBundleConfig.GetGift("LikeReward").Count;
					User.SetFlag("LikeRewardGranted");
					User.GrantCredits(amount, "likeReward");
					Save(true);
				}
				callback(liked, amount);
			});
		}

		/// <summary>
		/// Pays the bounty that the earn-credits dialog shows for each invite sent (InstallBounty for
		/// app requests, else InviteBounty) and keeps the running total that caps inviting.
		/// </summary>
		public double GrantInviteBounty(int count)
		{
			string gift = GetExperiment("FBInvite") == (int)FBPromptGrouping.App_Request ? "InstallBounty" : "InviteBounty";
			double amount = count * User.LastBundleConfig.GetGift(gift).Count;
			User.GrantCredits(amount, "inviteBounty");
			User.GetResource("InviteBountyTotal").Count += amount;
			Save(true);
			return amount;
		}

		/// <summary>Friends who don't play and were not invited yet (the friends list is loaded when needed).</summary>
		public List<FBFriend> GetValidInviteFriends()
		{
			List<FBFriend> result = new List<FBFriend>();
			FacebookManager.Instance.GetNonAppFriends(list => result.AddRange(list.Cast<FBFriend>().Where(f => !User.HasFlag("Invited_" + f.Id))));
			return result;
		}

		/// <summary>The first loaded promo for the placement whose link the user has not clicked.</summary>
		public CrossPromotion GetCrossPromotion(string placement)
		{
			if (CrossPromos == null)
			{
				return null;
			}
			return CrossPromos.FirstOrDefault(p => p.Placement == placement && !User.HasFlag("XPromoClick_" + p.ID));
		}

		public void RegisterCrossPromoClick(CrossPromotion promo)
		{
			User.GetResource("XPromoClick_" + promo.ID).Count += 1;
			Save(true);
		}

		public void RegisterCrossPromoFirstView(CrossPromotion promo)
		{
			if (!User.GetDate("XPromoFirstView_" + promo.ID).HasValue)
			{
				User.SetDate("XPromoFirstView_" + promo.ID, DateTime.Now);
				StatsManager.Instance.LogEvent("CrossPromoFirstView", new Dictionary<string, object> { { "promoID", promo.ID } });
			}
		}
	}
}
