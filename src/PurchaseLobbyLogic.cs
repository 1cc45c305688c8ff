/*
 * Hooks the lobby's buy-credits button to the VIP purchase dialog and forwards that dialog's
 * completion and close to the OnPurchaseComplete and OnPurchaseClose callbacks.
 */
using Engine;
using System;
using UnityEngine;

public class PurchaseLobbyLogic : MonoBehaviour
{
	public tk2dUIItem PurchaseButton;
	public tk2dUIItem PurchaseButtonLong;
	public GameObject OptionalScaledParent;

	public Action OnPurchaseComplete { get; set; }
	public Action OnPurchaseClose { get; set; }

	UILogic UI { get; set; }

	void Start()
	{
		this.UI = FindObjectOfType(typeof(UILogic)) as UILogic;

		// When the long button is assigned, it replaces the short one, which is hidden; only the
		// active button is subscribed.
		if (PurchaseButtonLong != null)
		{
			PurchaseButtonLong.OnClick += PurchaseButton_OnClick;
			PurchaseButtonLong.gameObject.SetActive(true);
			PurchaseButton.gameObject.SetActive(false);
		}
		else
		{
			PurchaseButton.OnClick += PurchaseButton_OnClick;
			PurchaseButton.gameObject.SetActive(true);
		}

		// Experiment 1 reskins both buttons with the yellow sprites, using the first tk2dSprite
		// found under each button.
		if (UserManager.Instance.GetExperiment("OrangeBuyButton") == 1 && PurchaseButtonLong != null)
		{
			tk2dSprite[] sprites = PurchaseButton.GetComponentsInChildren<tk2dSprite>();
			if (sprites != null && sprites.Length > 0)
			{
				tk2dSprite shortSprite = sprites[0];
				shortSprite.SetSprite("ui_top_button_buycredits_yellow");
			}
			if (PurchaseButtonLong != null)
			{
				tk2dSprite[] longSprites = PurchaseButtonLong.GetComponentsInChildren<tk2dSprite>();
				if (longSprites != null && longSprites.Length > 0)
				{
					tk2dSprite longSprite = longSprites[0];
					longSprite.SetSprite("ui_top_button_buycredits_yellow_long");
				}
			}
		}
	}

	void PurchaseButton_OnClick()
	{
		// A null dialog means nothing was shown, so no handlers are attached.
		VIPPurchaseDialog dialog = UI.ShowPurchaseDialog("lobby");
		if (dialog == null)
		{
			return;
		}

		dialog.OnPurchaseComplete += PurchaseDialog_OnPurchaseComplete;
		// Detaches the completion handler when the dialog closes so this component stops listening
		// to that dialog, then invokes the close callback.
		dialog.OnCloseEvent += (s, e) => {
			dialog.OnPurchaseComplete -= PurchaseDialog_OnPurchaseComplete;
			PurchaseDialog_OnClose(null, EventArgs.Empty);
		};

	}

	void PurchaseDialog_OnClose(object sender, EventArgs e)
	{
		if (OnPurchaseClose != null)
			OnPurchaseClose();
	}

	void PurchaseDialog_OnPurchaseComplete(object sender, EventArgs e)
	{
		if (OnPurchaseComplete != null)
			OnPurchaseComplete();
	}
}
