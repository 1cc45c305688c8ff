using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rate-the-app prompt. Rate opens RateAppConfig's store page and grants its credit incentive once;
/// Later closes. CanShowFromMultiplier allows a prompt after a win of at least MinMultiplier times
/// the bet, while the app is not rated and no prompt opened in the last day.
/// </summary>
public class RateAppDialogV2 : DialogView
{
	private const string RatedKey = "RateAppRated";
	private const string ShownKey = "RateAppLastShown";
	private const double MinMultiplier = 10;

	public tk2dTextMesh RewardText;
	public tk2dUIItem RateButton;
	public tk2dUIItem LaterButton;

	public static bool CanShowFromMultiplier(double multiplier)
	{
		User user = UserManager.Instance.User;
		DateTime? shown = user.GetDate(ShownKey);
		return PlatformConstants.GetConfig<RateAppConfig>() != null
			&& multiplier >= MinMultiplier
			&& user.GetResource(RatedKey).Count == 0
			&& (!shown.HasValue || DateTime.Now - shown.Value >= TimeSpan.FromDays(1));
	}

	private void Start()
	{
		RateButton.OnClick += RateButton_OnClick;
		LaterButton.OnClick += Close;
	}

	public override void Open()
	{
		base.Open();
		UserManager.Instance.User.SetDate(ShownKey, DateTime.Now);
		RewardText.text = "+" + Util.CreditFormat(PlatformConstants.GetConfig<RateAppConfig>().CreditIncentive);
	}

	private void RateButton_OnClick()
	{
		RateAppConfig config = PlatformConstants.GetConfig<RateAppConfig>();
		User user = UserManager.Instance.User;
		Close();
		Application.OpenURL(config.Url);
		if (user.GetResource(RatedKey).Count == 0)
		{
			user.GetResource(RatedKey).Count = 1;
			user.Credits += config.CreditIncentive;
			StatsManager.Instance.LogEvent("rateAppRewarded", new Dictionary<string, object> { { "credits", config.CreditIncentive } });
		}
		UserManager.Instance.Save(true);
	}
}
