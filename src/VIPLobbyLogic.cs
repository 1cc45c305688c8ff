/*
 * Connects the lobby VIP card and lounge button to purchase events from a sibling
 * PurchaseLobbyLogic. A completed purchase updates the card to the tier computed from the user.
 * Closing the purchase flow shows the member card and logs a level-up only when that tier differs
 * from the card's last tier. The lounge button appears only when VIP content may be shown, and a
 * click loads the VIPLounge scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class VIPLobbyLogic : MonoBehaviour
{
  public VIPLobbyView VIPCardView;
  public tk2dUIItem VIPLoungeButton;

  private PurchaseLobbyLogic PurchaseLogic { get; set; }

  private void Start()
  {
    PurchaseLogic = GetComponent<PurchaseLobbyLogic>();
    if (PurchaseLogic != null)
    {
      PurchaseLogic.OnPurchaseComplete += OnPurchaseComplete;
      PurchaseLogic.OnPurchaseClose += OnPurchaseClose;
    }

    VIPCardView.Initialize();

    // Without a lounge button, only the card and the purchase hooks are set up.
    if (VIPLoungeButton == null)
      return;
    bool show = VIPMemberDialog.CanShowVIPContent();
    VIPLoungeButton.gameObject.SetActive(show);
    if (show)
    {
      VIPLoungeButton.OnClick += () =>
      {
        StatsManager.Instance.LogEvent("vipLobbyEnterClick", new Dictionary<string, object>());
        Application.LoadLevel("VIPLounge");
      };
    }
  }

  private void OnPurchaseClose()
  {
    int actualTier = UserManager.Instance.User.CalculateVIPTier();
    if (actualTier == VIPCardView.LastVIPTier)
      return;

    StatsManager.Instance.LogEvent("vipLevelUp", new Dictionary<string, object> { { "vipTier", actualTier } });
    VIPCardView.ShowVIPMemberCard();
  }

  private void OnPurchaseComplete()
  {
    VIPCardView.UpdateVIPCard(UserManager.Instance.User.CalculateVIPTier());
  }

  private void OnDestroy()
  {
    // Unsubscribes only when Start found the purchase logic, matching what was hooked.
    if (PurchaseLogic == null)
      return;

    PurchaseLogic.OnPurchaseComplete -= OnPurchaseComplete;
    PurchaseLogic.OnPurchaseClose -= OnPurchaseClose;
  }
}
