using UnityEngine;

/// <summary>
/// The store's message panel (a part of VIPPurchaseDialog): waiting, success or error text. It hides
/// at start unless already shown; its close button hides it (the store may hook it to close too).
/// </summary>
public class PurchaseMessageDialog : MonoBehaviour
{
	public tk2dTextMesh MessageText;
	public tk2dUIItem CloseButton;

	private bool Used;

	private void Start()
	{
		CloseButton.OnClick += () => gameObject.SetActive(false);
		if (!Used)
		{
			gameObject.SetActive(false);
		}
	}

	public void ShowWaiting()
	{
		Show("Please wait while your purchase is processed...", false);
	}

	public void ShowSuccess()
	{
		Show("Thank you! Your purchase is complete.", true);
	}

	public void ShowError(string platformId)
	{
		Show("The purchase of " + platformId + " could not be completed. Please try again later.", true);
	}

	private void Show(string message, bool closable)
	{
		Used = true;
		gameObject.SetActive(true);
		MessageText.text = message;
		MessageText.Commit();
		CloseButton.gameObject.SetActive(closable);
	}
}

/// <summary>
/// The store's celebration panel after a purchase: the credits and VIP points the package gave.
/// It hides at start unless already shown; its close button hides it.
/// </summary>
public class PurchaseCelebrationDialog : MonoBehaviour
{
	public tk2dTextMesh CreditsText;
	public tk2dTextMesh VIPPointsText;
	public tk2dUIItem CloseButton;

	private bool Used;

	private void Start()
	{
		CloseButton.OnClick += () => gameObject.SetActive(false);
		if (!Used)
		{
			gameObject.SetActive(false);
		}
	}

	public void SetData(CreditPackage package)
	{
		Used = true;
		CreditsText.text = string.Format("{0:n0}", package.Quantity);
		VIPPackage vipPackage = package as VIPPackage;
		VIPPointsText.gameObject.SetActive(vipPackage != null);
		if (vipPackage != null)
		{
			VIPPointsText.text = string.Format("+{0:n0} VIP", vipPackage.PointsEarned);
		}
	}
}
