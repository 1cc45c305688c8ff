using System;
using UnityEngine;

/// <summary>
/// Shows the running sale (percentage off and time left) and leads to the store; purchases made
/// there reach the handler given to Initialize. It closes itself when the sale ends.
/// </summary>
public class SaleDialog : DialogView
{
	public tk2dTextMesh PercentText;
	public tk2dTextMesh TimeLeftText;
	public tk2dUIItem ShopButton;
	public tk2dUIItem CloseButton;

	private EventHandler OnPurchaseComplete;

	public void Initialize(EventHandler onPurchaseComplete)
	{
		OnPurchaseComplete = onPurchaseComplete;
	}

	private void Start()
	{
		ShopButton.OnClick += ShopButton_OnClick;
		CloseButton.OnClick += Close;
	}

	private void Update()
	{
		Sale sale = SaleManager.Instance.ActiveSale;
		if (sale == null)
		{
			Close();
			return;
		}

		PercentText.text = string.Format("{0:G7}%", sale.PercentageDiscount * 100);
		string timeLeft = SaleManager.Instance.FormatRemainingTime(sale);
		TimeLeftText.gameObject.SetActive(!string.IsNullOrEmpty(timeLeft));
		TimeLeftText.text = timeLeft;
	}

	private void ShopButton_OnClick()
	{
		Close();
		VIPPurchaseDialog store = FindObjectOfType<UILogic>().ShowPurchaseDialog("sale");
		store.OnPurchaseComplete += OnPurchaseComplete;
	}
}
