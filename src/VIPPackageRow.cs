/*
 * Fills one store row from a VIPPackage: the credit amount, the price split into dollar and cent
 * labels, VIP points, a struck-through sale price and an optional value burst measured against a
 * reference rate. The owning dialog calls Populate and subscribes OnBuyClick, and a BuyButton
 * click hands back the package last populated. Outside a sale, bonus credits make HOTween count
 * the label up through the Credits property.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class VIPPackageRow : MonoBehaviour
{
	public tk2dTextMesh CreditText;
	public tk2dTextMesh VIPPointText;
	public tk2dTextMesh ButtonDollarText;
	public tk2dTextMesh ButtonCentsText;
	public tk2dUIItem BuyButton;
	public tk2dSprite IconSprite;
	public Transform NoBonusCreditPosition;
	public Transform NoBonusVIPPointPosition;
	public tk2dTextMesh CrossedOffText;
	public GameObject SaleSprite;
	public GameObject ExtraInfoRoot;
	public tk2dTextMesh SaveText;
	public tk2dTextMesh ValueText;

	public Action<VIPPackage> OnBuyClick { get; set; }
	VIPPackage Package { get; set; }

	Vector3 StartingCreditPosition { get; set; }
	Vector3 StartingVIPPointPosition { get; set; }
	bool Started { get; set; }
	const float TransitionTimeSec = 0.6f;


	void Start()
	{
		if (BuyButton != null)
		{
			BuyButton.OnClick += BuyButton_OnClick;
		}

		SafeStart();
	}

	/// <summary>
	/// Guarded by Started so it runs once, whether Start or an earlier Populate call reaches it
	/// first.
	/// </summary>
	void SafeStart()
	{
		if (Started)
		{
			return;
		}
		Started = true;

		if (CreditText != null)
		{
			StartingCreditPosition = CreditText.transform.localPosition;
		}

		if (VIPPointText != null)
		{
			StartingVIPPointPosition = VIPPointText.transform.localPosition;
		}
	}
	void BuyButton_OnClick()
	{
		if (Package == null)
		{
			return;
		}

		if (OnBuyClick != null)
		{
			OnBuyClick(Package);
		}
	}
	public void Populate(VIPPackage package, VIPConfig config, float smallestCreditsPerDollar, bool saleActive)
	{
		this.SafeStart();
		Package = package;

		if (CreditText != null)
		{
			CreditText.text = string.Format("{0:n0}", package.BaseCredits);

			if (saleActive)
			{
				CreditText.text = string.Format("{0:n0}", package.Quantity);
			}
			else if (package.Quantity > package.BaseCredits)
			{
				// Set through the field, not the setter, so the base amount already shown stays;
				// after 0.9 s the tween drives Credits up to Quantity over 2 s, and the string
				// "Credits" must match the property name.
				credits = package.BaseCredits;
				
				HOTween.To(this, 2f, new TweenParms().Prop("Credits", new PlugDouble(package.Quantity)).Delay(0.9f));
			}
		}

		if (BuyButton != null)
		{
			// Price is in cents: 499 gives "$4" and ".99", with the cent part truncated and padded
			// to two digits.
			decimal dollars = (decimal)package.Price  / 100;
			ButtonDollarText.text = "$" + decimal.Truncate(dollars);
			ButtonCentsText.text =  "."+decimal.Truncate((dollars - decimal.Truncate(dollars)) * 100).ToString("00");
		}

		if (VIPPointText != null)
		{
			VIPPointText.text = string.Format("+{0:n0} VIP", package.PointsEarned);
		}

		if (SaleSprite != null && CrossedOffText != null)
		{
			if (package.IsSale && saleActive) {
				CrossedOffText.text = "$" + string.Format ("{0:0.00}", (package.DisplayHighCost/100.0f));
				SaleSprite.gameObject.SetActive (true);
			} else {
				SaleSprite.gameObject.SetActive (false);
			}
		}

		if (ExtraInfoRoot != null && smallestCreditsPerDollar > 0)
		{
			// Estimate function does rounding appropriate for the value
			
			var creditsPerDollar = (package.BaseCredits / (package.Price / 100f));
			// Rows priced at exactly the reference rate, and every row while a sale is open, get
			// no burst.
			if(creditsPerDollar != smallestCreditsPerDollar && SaleManager.Instance.ActiveSale == null) {

				// Example: 10000 base credits at 1000 per dollar cost 10; at a price of 799 the
				// saving is Estimate(2.01) = 2 and percent is 20.
				var smallestCost = Estimate (package.BaseCredits / smallestCreditsPerDollar);
				var value = Estimate (smallestCost - package.Price/100.0f);
				var percent = Mathf.Round (value/smallestCost * 100.0f);
				
				// 1 shows the reference cost, 2 the saving, 3 the percent; the root is only
				// switched on when the saving is positive.
				int burstStyle = UserManager.Instance.GetExperiment ("StoreBurstStyle");

				if (burstStyle != 0 && percent > 0f && value > 0f)
				{
					ExtraInfoRoot.SetActive(true);
				}

				switch (burstStyle) {
				case 1:
					ValueText.transform.parent.gameObject.SetActive(true);
					ValueText.text = string.Format ("${0:n0}" , smallestCost);
					ValueText.Commit();
					break;
				case 2:
					SaveText.transform.parent.gameObject.SetActive(true);
					SaveText.text = string.Format ("${0:n0}" , value);
					SaveText.Commit();
					break;
				case 3:
					SaveText.transform.parent.gameObject.SetActive(true);
					SaveText.text = string.Format ("{0:n0}%" , percent);
					SaveText.Commit();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Above 20 it floors to a multiple of 5 (37.4 gives 35); otherwise it rounds to a whole number
	/// (12.6 gives 13).
	/// </summary>
	protected float Estimate(float val)
	{
		if (val > 20.0f)
		{
			return Mathf.Floor(val / 5.0f) * 5.0f;
		}
		return Mathf.Round(val);
	}

	public double Credits
	{
		get
		{
			return this.credits;
		}
		set
		{
			this.credits = value;
			CreditText.text = string.Format("{0:n0}", this.credits);
		}
	}

	double credits;
	Tweener CreditTween;
}
