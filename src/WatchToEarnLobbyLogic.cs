/*
 * Shows the watch-to-earn lobby button only while the ad manager reports the user eligible and an
 * ad is available, checking once a second while the object is enabled. A click creates the
 * watch-to-earn dialog for the carousel placement and queues it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;

public class WatchToEarnLobbyLogic : MonoBehaviour
{
  public tk2dUIItem WatchToEarnButton;
  
  private IncentAdManager AdManager { get; set; }
  private Coroutine CheckCoroutine { get; set; }

  void Start()
  {
    AdManager = FindObjectOfType<IncentAdManager>();
    WatchToEarnButton.OnClick += WatchToEarnButtonOnClick;
  }

  void OnEnable()
  {
    // Looked up here as well because OnEnable runs before Start, and the coroutine reads the
    // manager on its first check, which runs at once.
    AdManager = FindObjectOfType<IncentAdManager>();
    CheckCoroutine = StartCoroutine(WteCheckCoroutine());
  }

  void OnDisable()
  {
    if (CheckCoroutine != null)
    {
      // Stopping on disable and restarting on enable keeps only one checking loop running.
      StopCoroutine(CheckCoroutine);
    }
  }

  private void WatchToEarnButtonOnClick()
  {
    UILogic ui = FindObjectOfType<UILogic>();
    WatchToEarnDialog dialog = ui.DialogManager.CreateDialog<WatchToEarnDialog>("WatchToEarnDialog");
    dialog.Init("carousel", true);
    ui.DialogManager.Queue(dialog, false);
  }

  private IEnumerator WteCheckCoroutine()
  {
    while (true)
    {
      if (AdManager.EligableForWatchToEarn() && AdManager.HasAd)
      {
        if (!WatchToEarnButton.gameObject.activeSelf)
        {
          WatchToEarnButton.gameObject.SetActive(true);
          // The impression is logged only when the button turns from hidden to shown, not on every
          // check.
          AdManager.LogEvent("watchToEarnButtonImpression", "carousel");
        }
      }
      else if (WatchToEarnButton.gameObject.activeSelf)
      {
        WatchToEarnButton.gameObject.SetActive(false);
      }

      yield return new WaitForSeconds(1);
    }
  }
}
