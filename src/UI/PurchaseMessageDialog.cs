using UnityEngine;

/// <summary>
/// A panel of the store (VIPPurchaseDialog), hidden in the view until shown; its close button hides it
/// (the store may hook it to close too).
/// </summary>
public abstract class StorePanel : MonoBehaviour
{
	public tk2dUIItem CloseButton;

	private void Start()
	{
		CloseButton.OnClick += () => gameObject.SetActive(false);
	}
}

/// <summary>
/// The store's message panel: waiting, success or error text.
/// </summary>
public class PurchaseMessageDialog : StorePanel
{
	public tk2dTextMesh MessageText;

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
		gameObject.SetActive(true);
		MessageText.text = message;
		MessageText.Commit();
		CloseButton.gameObject.SetActive(closable);
	}
}

/// <summary>
/// The store's celebration panel after a purchase: the credits and VIP points the package gave.
/// </summary>
public class PurchaseCelebrationDialog : StorePanel
{
	public tk2dTextMesh CreditsText;
	public tk2dTextMesh VIPPointsText;

	public void SetData(CreditPackage package)
	{
		CreditsText.text = string.Format("{0:n0}", package.Quantity);
		VIPPackage vipPackage = package as VIPPackage;
		VIPPointsText.gameObject.SetActive(vipPackage != null);
		if (vipPackage != null)
		{
			VIPPointsText.text = string.Format("+{0:n0} VIP", vipPackage.PointsEarned);
		}
	}
}
