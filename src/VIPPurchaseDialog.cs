/*
 * Runs the VIP credit store: it picks the player's tier, fills one VIPPackageRow per configured
 * package, shows either a sale banner with a countdown or an animated tier card, and reports
 * points left to the next tier. A row click starts a coroutine that polls the PurchaseAttempt
 * every frame and then swaps in success or error messaging. Initialize populates the full store,
 * while InitializeForExternalPurchase hides it so a caller can buy directly through
 * ExternalPurchase. Jackpot reset logic is suspended on open and restarted in OnClose.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class VIPPurchaseDialog : DialogView
{
	public tk2dTextMesh LevelNameText;
	public tk2dTextMesh PointsText;
	public tk2dUIItem CloseButton;
	public PurchaseMessageDialog MessageDialog;
	public PurchaseCelebrationDialog CelebrationDialog;
	public GameObject PurchaseDialog;
	public tk2dTextMesh PointsRemainingText;
	public VIPPackageRow[] PackageRows;
	
	public tk2dSlicedSprite CardSprite;
	public tk2dTextMesh BonusPercentText;
	public tk2dTextMesh BonusTitle;
	public tk2dTextMesh BonusDescriptionText;
	public tk2dTextMesh BonusDescriptionTitle;
	
	public tk2dTextMesh SaleTimeTitleText;
	public tk2dTextMesh SaleTimeLeftText;
	public tk2dTextMesh SalePercentageDiscount;
	public GameObject SaleContainer;
	public GameObject CardContainer;

	/// <summary>
	/// Non-empty only in the external flow; it replaces "VIPDialog" as the purchase source and
	/// makes errors wire the close button.
	/// </summary>
	string ExternalSource;
	float textAlpha;

	bool Populated { get; set; }
	VIPConfig Config { get; set; }
	
	public event EventHandler OnPurchaseComplete;
	public event EventHandler OnCloseEvent;

	public void Initialize(string source)
	{
		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		if (config == null)
		{
			throw new InvalidOperationException("Unable to show VIP Purchase dialog as no VIPConfig exists in PlatformConstants");
		}

		StatsManager.Instance.LogEvent ("buyPageView", new Dictionary<string, object>{{"source", source}, {"playerLevel", UserManager.Instance.User.Level.LevelNum.ToString()}});
		// Throws when no config exists, so a missing config fails before any logging or UI work.
		int tierIndex = UserManager.Instance.User.CalculateVIPTier (config.Tiers);
		
		Populate(tierIndex, config);

		CloseButton.OnClick += OnClose;
	}

	public void InitializeForExternalPurchase(string source)
	{
		StatsManager.Instance.LogEvent ("buyPageView", new Dictionary<string, object>{{"source", source}, {"playerLevel", UserManager.Instance.User.Level.LevelNum.ToString()}});
		PersistedLogicManager.Instance.SuspendJackpotResetLogic();
		Config = PlatformConstants.GetConfig<VIPConfig>();
		
		// Hides the store UI; Config is loaded here so ExternalPurchase can convert packages, but
		// the rows are never populated.
		PurchaseDialog.SetActive(false);
		ExternalSource = source;
		
		
		CloseButton.OnClick += OnClose;	
	}

	public override void Open()
	{
		base.Open();
		PersistedLogicManager.Instance.SuspendJackpotResetLogic();
		AnimateIn();
	}

	public void OnClose()
	{
		PersistedLogicManager.Instance.StartJackpotResetLogic();
		if(OnCloseEvent != null){
			OnCloseEvent(this, EventArgs.Empty);
		}
		this.Close();
	}

	public void Populate(int tierIndex, VIPConfig config, bool animate = false)
	{
		if (config == null || config.Tiers == null)
		{
			return;
		}

		Config = config;

		// Out-of-range tiers are clamped: -1 becomes 0, and 7 with four tiers becomes 3.
		if (tierIndex < 0)
		{
			tierIndex = 0;
		}
		else if (tierIndex >= config.Tiers.Length)
		{
			tierIndex = config.Tiers.Length - 1;
		}

		List<CreditPackage> packages = PlatformConstants.PurchaseManager.GetPackagesForPage<CreditPackage>("MainPage", 6);
		// Highest price first.
		packages.Sort((CreditPackage p1, CreditPackage p2) => p2.Price - p1.Price);

		VIPTier tier = config.Tiers[tierIndex];

		var sale = SaleManager.Instance.ActiveSale;
		// The banner needs both an active sale and at least one package flagged as on sale.
		bool saleActive = (sale != null) && packages.Exists(package => package.IsSale);
		SaleContainer.SetActive(saleActive);
		var packagesForTier = config.GetPackages(tierIndex, packages);
		if (packagesForTier == null)
		{
			throw new NullReferenceException("Packages not defined in VIPConfig for tier " + tierIndex);
		}

		// Rows and packages pair by index, so any count mismatch throws rather than leaving rows
		// stale.
		if (PackageRows.Length != packagesForTier.Count)
		{
			throw new InvalidOperationException(string.Format("VIPConfig tier {0} has {1} packages defined but the UI supports {2}",
			                                                  tierIndex, packagesForTier.Count, PackageRows.Length));
		}

		var lastPackage = packagesForTier[packagesForTier.Count - 1];
		// The last package's credits per dollar is the reference rate each row measures its value
		// burst against.
		var smallestCreditsPerDollar = lastPackage.BaseCredits / (lastPackage.Price / 100f);

		for (int i = 0; i < PackageRows.Length; i++)
		{
			var package = packagesForTier[i];

			var row = PackageRows[i];
			row.Populate(package, config, smallestCreditsPerDollar, saleActive);

			// Populate runs again after purchases and sale expiry, so the flag keeps each row's
			// click handler from being added twice.
			if (!Populated)
			{
				row.OnBuyClick += this.OnBuyClick;
			}
		}
		
		if(saleActive) {
			SalePercentageDiscount.text = string.Format("{0:G7}%", SaleManager.Instance.ActiveSale.PercentageDiscount * 100);
			string timeLeft = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);
			SaleTimeLeftText.gameObject.SetActive(!string.IsNullOrEmpty(timeLeft));
			SaleTimeTitleText.gameObject.SetActive(!string.IsNullOrEmpty(timeLeft));
			if(SaleTimeLeftText.gameObject.activeSelf) {
				SaleTimeLeftText.text = timeLeft;
			}
			CardContainer.gameObject.SetActive(false);
		} else {
		
		CardContainer.gameObject.SetActive(true);
		
		CardSprite.SetSprite(tier.Name + "CardBg");
		BonusDescriptionText.text = tier.Name.ToUpper() + "\nVIP";
		
		if(tier.CreditBonusPercent == 0) {
			BonusPercentText.gameObject.SetActive(false);
			BonusTitle.gameObject.SetActive(false);
		} else {
			BonusPercentText.text = string.Format("{0:p0}", tier.CreditBonusPercent);
			var textColor = BonusPercentText.color;
			// Bonus texts start transparent; after 2 s the TextAlpha tween fades them in over 1 s
			// while fading the tier description out, then the card scales to 0.6 and back to 0.5.
			textColor.a=0.0f;
			BonusPercentText.color = textColor;
			textColor = BonusTitle.color;
			textColor.a=0.0f;
			BonusTitle.color = textColor;
			
			var seq = new Sequence();
			seq.AppendInterval(2.0f);
			seq.Append(HOTween.To(this, 1.0f, new TweenParms().Prop ("TextAlpha", new PlugFloat (1.0f))));
			seq.Append(HOTween.To(CardContainer.transform, 0.5f, new TweenParms().Prop ("localScale", new PlugVector3(new Vector3(0.6f,0.6f,0.6f)))));
			seq.Append(HOTween.To(CardContainer.transform, 0.5f, new TweenParms().Prop ("localScale", new PlugVector3(new Vector3(0.5f,0.5f,0.5f)))));
			seq.Play();
		}
		}

		if (LevelNameText != null)
		{
			LevelNameText.text = tier.Name.ToUpper() + " VIP";
		}

		double currentPoints = UserManager.Instance.User.GetVIPPoints();
		
		if (PointsText != null)
		{
			PointsText.text = string.Format("{0:n0}", currentPoints);
		}

		double pointsRemainingToNextLevel = 0;
		if (tierIndex + 1 < config.Tiers.Length)
		{
			// Points are truncated first: a next tier needing 5000 with 3200.7 points leaves 1800.
			// At the top tier it stays 0, which hides the label.
			pointsRemainingToNextLevel = config.Tiers[tierIndex + 1].PointRequirement - (int) currentPoints;
		}

		if (PointsRemainingText != null)
		{
			if (pointsRemainingToNextLevel == 0)
			{
				PointsRemainingText.gameObject.SetActive(false);
			}
			else
			{
				var nextTier = config.Tiers[tierIndex + 1];
				PointsRemainingText.text = string.Format("Just {0:n0} more points to {1} VIP",
				                                         pointsRemainingToNextLevel, nextTier.Name);
			}
		}



		Populated = true;
	}

	/// <summary>
	/// Cross-fades the card: bonus percent and title take this alpha, the description texts take 1
	/// minus it, so 0.25 gives them 0.25 and 0.75.
	/// </summary>
	public float TextAlpha
	{
		get
		{
			return textAlpha;
		}
		set
		{
			this.textAlpha = value;
			var col = BonusPercentText.color;
			col.a =  this.textAlpha;
			BonusPercentText.color = col;
			col = BonusTitle.color;
			col.a =  this.textAlpha;
			BonusTitle.color = col;

			col = BonusDescriptionText.color;
			col.a =  1.0f - this.textAlpha;
			BonusDescriptionText.color = col;
			col = BonusDescriptionTitle.color;
			col.a =  1.0f - this.textAlpha;
			BonusDescriptionTitle.color = col;
		}
	}

	public void AnimateIn()
	{
		// Captures the target scale, shrinks to 20% of it and tweens back over 0.3 s, so a scale
		// of 1 goes 0.2 to 1.
		Vector3 scale = this.transform.localScale;
		
		var startScale = this.transform.localScale;
		startScale.Scale(new Vector3(.2f,.2f,.2f));
		this.transform.localScale = startScale;
		HOTween.To(this.gameObject.transform, 0.3f, new TweenParms().Prop("localScale", scale));
	}

	void OnBuyClick(CreditPackage package)
	{
		Debug.Log("Purchasing package " + package.Name + " from ID:" + package.PlatformId);
		UnityRunner.Instance.StartCoroutine(this.TryPurchase(package));
	}

	public void ExternalPurchase(CreditPackage package, bool convertToVip=true)
	{
		// Non-VIP packages are swapped for the matching package of the player's current tier,
		// which needs Config set by an earlier initialize or populate.
		if (convertToVip && (package as VIPPackage)==null) {// conversion: don't do it if external package is already of vip type
			package = this.Config.GetPackage (UserManager.Instance.User.CalculateVIPTier(), package);
		}
		OnBuyClick (package);
	}

	public void Update()
	{
		Sale sale = SaleManager.Instance.ActiveSale;
		bool saleActive = (sale != null);
		// A visible sale banner with no active sale means the sale just ended; repopulating with
		// the current tier swaps the banner back to the tier card.
		if (this.SaleContainer.activeSelf && !saleActive) {
			Populate(UserManager.Instance.User.CalculateVIPTier(), Config, true);
			return;
		}
		if(!saleActive) {
			return;
		}
		
		string timeLeft = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);
		SaleTimeLeftText.gameObject.SetActive(!string.IsNullOrEmpty(timeLeft));
		if(SaleTimeLeftText.gameObject.activeSelf) {
			SaleTimeLeftText.text = timeLeft;
		}
	}

	IEnumerator TryPurchase(CreditPackage package)
	{
		PurchaseAttempt attempt = PlatformConstants.PurchaseManager.Purchase(package,string.IsNullOrEmpty(ExternalSource) ? "VIPDialog" : ExternalSource);
		ShowWaiting(attempt);

		// Ensure we don't wait longer than the timeout time, after which we show an error
		DateTime timeout = DateTime.UtcNow + TimeSpan.FromSeconds(10);
		bool timedOut = false;

		// The error shows once at 10 s, but polling continues, so a late completion still shows
		// success and a late failure shows the error again.
		while (attempt.State == PurchaseAttempt.PurchaseState.Pending)
		{
			if (DateTime.UtcNow >= timeout && !timedOut)
			{
				this.ShowError(attempt);
				timedOut = true;
			}
			
			yield return null;
		}

		if (attempt.State == PurchaseAttempt.PurchaseState.Complete)
		{
			this.ShowSuccess(attempt);
		}
		else
		{
			this.ShowError(attempt);
		}
	}

	public void ShowWaiting(PurchaseAttempt attempt)
	{
		if (MessageDialog != null)
		{
			MessageDialog.ShowWaiting();
		}
	}

	public void ShowSuccess(PurchaseAttempt attempt)
	{
		// Read before the purchase dialog is hidden below; a false value means the store was
		// showing, so the rows are refreshed after a successful purchase.
		bool directPurchase = !PurchaseDialog.activeSelf;
		// This dialog type still exists in some apps that we need to support - so check if the dialog object has been
		// linked. If so, populate it.  If not assume we're doing a direct purchase so just skip it, unless we didn't open the dialog yet
		if (CelebrationDialog != null)
		{
			MessageDialog.gameObject.SetActive(false);
			CelebrationDialog.gameObject.SetActive(true);
			CelebrationDialog.SetData(attempt.Package);
			// Removing before adding keeps repeated purchases from stacking OnClose handlers on
			// the same button.
			CelebrationDialog.CloseButton.OnClick -= OnClose;
			CelebrationDialog.CloseButton.OnClick += OnClose;
		}
		else if (MessageDialog != null)
		{
			MessageDialog.ShowSuccess();
			MessageDialog.CloseButton.OnClick -= OnClose;
			MessageDialog.CloseButton.OnClick += OnClose;
		}
		
		PurchaseDialog.SetActive(false);

		SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1.0f, 0, -1);
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip, 1.0f, 0, -1);

		if (!directPurchase)
		{
			// A purchase can change the VIP tier, so the tier is recalculated before refilling.
			Populate(UserManager.Instance.User.CalculateVIPTier(), Config, true);	
		}

		if (this.OnPurchaseComplete != null)
		{
			this.OnPurchaseComplete(this, EventArgs.Empty);
		}
	}

	void ShowError(PurchaseAttempt attempt)
	{
		if (MessageDialog != null)
		{
			MessageDialog.ShowError(attempt.Package.PlatformId);
			// Only the external flow wires close here; the remove-then-add pair copes with the
			// timeout and final errors both arriving.
			if (!string.IsNullOrEmpty(ExternalSource))
			{
				MessageDialog.CloseButton.OnClick -= OnClose;
				MessageDialog.CloseButton.OnClick += OnClose;
			}
		}
	}
}
