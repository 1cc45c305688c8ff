using System;
using UnityEngine;

/// <summary>
/// Tells the player how many credits an ad redemption gave; closing raises OnClose.
/// </summary>
public class RedeemedCreditsDialog : DialogView
{
	public tk2dTextMesh AmountText;
	public tk2dUIItem CloseButton;

	public event Action OnClose;

	public void Init(float amount)
	{
		AmountText.text = "You earned " + Util.CreditFormat(amount) + " credits!";
		AmountText.Commit();
	}

	private void Start()
	{
		CloseButton.OnClick += Close;
	}

	public override void Close()
	{
		base.Close();
		if (OnClose != null)
		{
			OnClose();
		}
	}
}
