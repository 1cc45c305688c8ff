/*
 * Drives the lobby sale button. On start it may open the sale dialog automatically, and a click
 * opens it on demand. A coroutine then checks the sale manager every second, showing or hiding the
 * button, picking the image with or without a timer, and refreshing the countdown text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;

public class SaleLobbyLogic : MonoBehaviour
{
  public tk2dUIItem SaleButton;
  public tk2dSprite SaleImage;
  public tk2dTextMesh SaleTimer;

  private UILogic UI { get; set; }

  // Use this for initialization
  private void Start()
  {
    UI = FindObjectOfType<UILogic>();

    SaleButton.OnClick += SaleButton_OnClick;

    // The dialog opens by itself only when a sale is active and no special offer is current; when
    // an offer is current, the button simply stays as it is.
    if (SpecialOfferDialog.CurrentOffer == null && SaleManager.Instance.ActiveSale != null)
    {
      IncentiveManager.Instance.FlushAndCreateSaleIncentive();
      SaleDialog dialog = UI.ShowSaleDialog();
      dialog.Initialize(PurchaseDialog_OnPurchaseComplete);
    }
    else if (SaleManager.Instance.ActiveSale == null)
    {
      SaleButton.gameObject.SetActive(false);
    }

    StartCoroutine(SaleCheckCoroutine());
  }

  private void SaleButton_OnClick()
  {
    SaleDialog dialog = UI.ShowSaleDialog();
    dialog.Initialize(PurchaseDialog_OnPurchaseComplete);
  }

  private void PurchaseDialog_OnPurchaseComplete(object sender, System.EventArgs e)
  {
  }

  private IEnumerator SaleCheckCoroutine()
  {
    while (true)
    {
      if (SaleManager.Instance.ActiveSale != null)
      {
        if (!SaleButton.gameObject.activeSelf)
        {
          SaleButton.gameObject.SetActive(true);
        }

        // A sale with a zero duration uses the sprite without a timer.
        SaleImage.SetSprite(SaleManager.Instance.ActiveSale.Duration.TotalSeconds == 0 ?
          "CarouselSaleNoTimer" : "CarouselSale");

        string timeRemaining = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);
        // An empty remaining-time string hides the timer.
        SaleTimer.gameObject.SetActive(!string.IsNullOrEmpty(timeRemaining));
        // The text is changed and committed only when it differs, so the mesh is not committed
        // again every second.
        if (SaleTimer.gameObject.activeSelf && timeRemaining != SaleTimer.text)
        {
          SaleTimer.text = timeRemaining;
          SaleTimer.Commit();
        }
      }
      else if (SaleButton.gameObject.activeSelf)
      {
        SaleButton.gameObject.SetActive(false);
      }

      yield return new WaitForSeconds(1);
    }
  }
}
