using UnityEngine;

/// <summary>
/// VIP member dialog: first the intro banner naming the player's tier (VIPIntroView), then, on
/// Continue, the main view (VIPMainView.Populate) with points, progress and one line per tier. The
/// two views are wired from this dialog's own parts, each view's parts parented under its View.
/// CanShowVIPContent gates the exclusive VIP content (experiment VIP = 2).
/// </summary>
public class VIPMemberDialog : DialogView
{
	public GameObject IntroView;
	public tk2dTextMesh BannerText1;
	public tk2dTextMesh BannerText2;
	public tk2dUIItem ContinueButton;

	public GameObject MainView;
	public tk2dTextMesh LevelName;
	public tk2dTextMesh PointsText;
	public tk2dSprite CurrentLevelIcon;
	public tk2dSprite NextLevelIcon;
	public tk2dClippedSprite ProgressBarSprite;
	public VIPInfoLine[] Lines;
	public GameObject ExclusiveContentColumn;
	public tk2dUIItem CloseButton;

	private VIPIntroView Intro;
	private VIPMainView Main;

	public static bool CanShowVIPContent()
	{
		return UserManager.Instance.GetExperiment("VIP") == 2;
	}

	private void Awake()
	{
		Intro = new VIPIntroView { View = IntroView, BannerText1 = BannerText1, BannerText2 = BannerText2, ContinueButton = ContinueButton };
		foreach (Component part in new Component[] { BannerText1, BannerText2, ContinueButton })
		{
			part.transform.parent = IntroView.transform;
		}

		Main = new VIPMainView
		{
			View = MainView,
			LevelName = LevelName,
			PointsText = PointsText,
			CurrentLevelIcon = CurrentLevelIcon,
			NextLevelIcon = NextLevelIcon,
			ProgressBarSprite = ProgressBarSprite,
			Lines = Lines,
			ExclusiveContentColumn = ExclusiveContentColumn
		};
		foreach (Component part in new Component[] { LevelName, PointsText, CurrentLevelIcon, NextLevelIcon, ProgressBarSprite, CloseButton })
		{
			part.transform.parent = MainView.transform;
		}
		foreach (VIPInfoLine line in Lines)
		{
			line.transform.parent = MainView.transform;
		}
		ExclusiveContentColumn.transform.parent = MainView.transform;
	}

	private void Start()
	{
		ContinueButton.OnClick += ContinueButton_OnClick;
		CloseButton.OnClick += Close;
	}

	public override void Open()
	{
		base.Open();
		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		User user = UserManager.Instance.User;
		Intro.BannerText = config.Tiers[user.CalculateVIPTier(config.Tiers)].Name.ToUpper() + " VIP";
		Main.Populate(config.Tiers, user.GetVIPPoints());
		Intro.Show(true);
		Main.Show(false);
	}

	private void ContinueButton_OnClick()
	{
		Intro.Show(false);
		Main.Show(true);
	}
}
