using System;
using UnityEngine;

/// <summary>
/// Shows the current special offer (a store package); LastViewed is stamped in UTC when it opens.
/// Buy closes it and runs the store's purchase of the offer, whose completion reaches the handler
/// given to Initialize.
/// </summary>
public class SpecialOfferDialog : DialogView
{
	public static CreditPackage CurrentOffer { get; set; }
	public static DateTime LastViewed { get; set; }

	public tk2dTextMesh CreditsText;
	public tk2dTextMesh PriceText;
	public tk2dUIItem BuyButton;
	public tk2dUIItem CloseButton;

	private EventHandler OnPurchaseComplete;

	public void Initialize(EventHandler onPurchaseComplete)
	{
		OnPurchaseComplete = onPurchaseComplete;
	}

	private void Start()
	{
		BuyButton.OnClick += BuyButton_OnClick;
		CloseButton.OnClick += Close;
	}

	public override void Open()
	{
		base.Open();
		LastViewed = DateTime.UtcNow;
		CreditsText.text = string.Format("{0:n0}", CurrentOffer.Quantity);
		PriceText.text = string.Format("${0:0.00}", CurrentOffer.Price / 100.0);
	}

	private void BuyButton_OnClick()
	{
		UILogic ui = FindObjectOfType<UILogic>();
		VIPPurchaseDialog store = ui.DialogManager.CreateDialog<VIPPurchaseDialog>("VIPPurchaseDialog");
		store.InitializeForExternalPurchase("SpecialOffer");
		store.OnPurchaseComplete += OnPurchaseComplete;
		Close();
		ui.DialogManager.Queue(store, false);
		store.ExternalPurchase(CurrentOffer);
	}
}
