/*
 * Drives the lobby's daily-bonus button. A coroutine counts down to the next collection once a
 * second, then sets the button bouncing in a loop. A click after the wait collects the bonus, adds
 * a VIP share, plays effects, logs stats and may queue a promo dialog. Collecting restarts the
 * same coroutine, so the button returns to its countdown state. The click handlers are attached in
 * Start and removed in OnDestroy, and the promo preload handler is attached only while a preload
 * is pending.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class DailyBonusLobbyLogic : MonoBehaviour
{
    public DooberEmitter CoinEmitter;
    public tk2dUIItem CollectButton;
    public tk2dUIItem WatchButton;
    public FlyupText FlyupTextPrefab;
    public tk2dTextMesh NextBonusInText;
    public tk2dTextMesh CollectText;
    public tk2dTextMesh BonusText;

    private UILogic UI { get; set; }
    /// <summary>
    /// Holds the looping bounce tween while the bonus is ready. It is null during the countdown,
    /// and BuildCollectionTimer kills and clears it before starting a new countdown.
    /// </summary>
    private Sequence CollectionButtonLoop { get; set; }

    void Start()
    {
        UI = FindObjectOfType<UILogic>();
        CollectButton.OnClick += CollectButton_OnClick;
        WatchButton.OnClick += WatchButton_OnClick;
        StartCoroutine(BuildCollectionTimer());
    }

    void OnDestroy()
    {
        CollectButton.OnClick -= CollectButton_OnClick;
        WatchButton.OnClick -= WatchButton_OnClick;
        MultiPromoConfig.Instance.OnPreloadComplete -= multiPromoConfig_OnPreloadComplete;
    }

    void CollectButton_OnClick()
    {
        Engine.User user = UserManager.Instance.User;
        // Re-checks the wait on the click itself, because the collect button stays visible and
        // clickable during the countdown when no watch-to-earn ad is offered. Such early clicks do
        // nothing.
        if (DateTime.Now - user.LastCollection > TimeSpan.FromMinutes(user.DailyBonusMinuteDuration))
        {
            // Saved at once. The coroutine restarted below re-reads LastCollection to decide
            // between the countdown and the ready state.
            Resource credits = user.CollectBonus();
            UserManager.Instance.Save(true);
            StartCoroutine(BuildCollectionTimer()); 

            if (credits != null)
            {
                SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);

                StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "dailyBonus", credits.Count);
                StatsManager.Instance.LogEvent("collectDailyBonus", new Dictionary<string, object>
                {
                    { "playerLevel", user.Level.LevelNum.ToString() },
                    { "credits", credits.Count.ToString() }
                });
                CoinEmitter.Emit(60, 3f, Rect.MinMaxRect(-50f, 100f, 50f, 40f));
                // The two flyups split the grant: DailyBonusCreditBuff is shown as the bonus part
                // and the rest as credits. Example: a Count of 1500 with a buff of 500 gives a
                // +1000 Credits flyup. A VIP percent of 0.1 then adds Math.Round(100) = 100, so
                // the second flyup reads +600 Bonus.
                double creditFlyupAmount = user.DailyBonusCreditBuff;
                double bonusFlyupAmount = credits.Count - creditFlyupAmount;

                FlyupText flyup = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
                if (flyup != null)
                {
                    flyup.Fire("+" + bonusFlyupAmount + " Credits", new Vector3(240.0954f, -164.8704f, 412f));
                }

                var vipConfig = PlatformConstants.GetConfig<VIPConfig>();
                var vipTier = vipConfig.Tiers[user.CalculateVIPTier(vipConfig.Tiers)];

                // Only the non-buff part earns the VIP percent. The result is added straight to
                // Credits outside CollectBonus, which is why the user is saved a second time.
                double VIPBonus = Math.Round(bonusFlyupAmount * vipTier.DailyBonusPercent);
                user.Credits += VIPBonus;
                UserManager.Instance.Save(true);
                creditFlyupAmount += VIPBonus;
                if (creditFlyupAmount > 0)
                {
                    FlyupText flyup2 = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
                    flyup2.Fire("+" + creditFlyupAmount + " Bonus", new Vector3(240.0954f, -140.0f, 412f));
                }
                // Win points are granted only when the balance before this collection (current
                // credits minus the collected amount and the VIP bonus) was under the level's
                // low-balance threshold.
                if (user.Credits - credits.Count - VIPBonus < user.Level.LowBalanceThreshold0)
                    user.GrantWinPoints(user.Level.WinPointsOnCollect);
                IncentiveManager.Instance.FlushAndCreateDailyBonusIncentive();
                UserManager.Instance.SetQuestResource("Daily_Bonus_Collected", 1, true);

                // The promo is offered only when its config is loaded. AttemptMultiPromo either
                // shows it now or defers it until preloading ends.
                if (MultiPromoConfig.Instance.Loaded)
                {
                    AttemptMultiPromo();
                }
            }
        }
    }

    void WatchButton_OnClick()
    {
        WatchToEarnDialog dialog = UI.DialogManager.CreateDialog<WatchToEarnDialog>("WatchToEarnDialog");
        dialog.Init("lobby", true);
        UI.DialogManager.Queue(dialog);
    }

    /// <summary>
    /// Runs once per Start and once per collection. Each second while the wait lasts, it shows the
    /// remaining time (for example 2h 5m 9s as 2:05:09). The time goes on the watch-to-earn button
    /// when an ad is available, or on the gray collect button otherwise. When the wait ends, it
    /// turns the collect button green, empties its text and starts the bounce.
    /// </summary>
    private IEnumerator BuildCollectionTimer()
    {
        CollectButton.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("ui_button_chrome_gray");
        NextBonusInText.gameObject.SetActive(true);

        CollectText.gameObject.SetActive(false);
        BonusText.gameObject.SetActive(false);

        // A loop left over from a previous ready state is killed and the button is put back at its
        // rest position. This is needed because the tween moves the button relatively and may be
        // stopped mid-bounce.
        if (CollectionButtonLoop != null)
        {
            CollectionButtonLoop.Kill();
            CollectionButtonLoop = null;
            CollectButton.transform.localScale = Vector3.one;
            CollectButton.transform.localPosition = new Vector3(5.443512f, -6.63501f, 0f);
        }

        Engine.User user = UserManager.Instance.User;
        while (DateTime.Now - user.LastCollection < TimeSpan.FromMinutes(user.DailyBonusMinuteDuration))
        {
            TimeSpan remaining = TimeSpan.FromMinutes(user.DailyBonusMinuteDuration) - (DateTime.Now - user.LastCollection);

            bool ShowWatchButton = (AdManager.Instance.IncentAdManager.EligableForWatchToEarn() && AdManager.Instance.IncentAdManager.HasAd);
            if (ShowWatchButton)
            {
                // Logs an impression only on the tick when the watch button goes from hidden to
                // shown, not on every one-second tick.
                if (!WatchButton.gameObject.activeSelf)
                    AdManager.Instance.LogEvent("watchToEarnButtonImpression", "lobby");

                WatchButton.gameObject.SetActive(true);
                CollectButton.gameObject.SetActive(false);

                WatchButton.GetComponentInChildren<tk2dTextMesh>().text = string.Format("{0}:{1:00}:{2:00}", remaining.Hours, remaining.Minutes, remaining.Seconds);
                WatchButton.GetComponentInChildren<tk2dTextMesh>().Commit();
            }
            else
            {
                WatchButton.gameObject.SetActive(false);
                CollectButton.gameObject.SetActive(true);

                CollectButton.GetComponentInChildren<tk2dTextMesh>().text = string.Format("{0}:{1:00}:{2:00}", remaining.Hours, remaining.Minutes, remaining.Seconds);
                CollectButton.GetComponentInChildren<tk2dTextMesh>().Commit();
            }

            yield return new WaitForSeconds(1f);
        }

        WatchButton.gameObject.SetActive(false);
        CollectButton.gameObject.SetActive(true);

        // Loops(-1) repeats forever: a 0.3 s rise of 15 units, a 0.5 s bounce back down by 15,
        // then a 1 s pause. Because the moves are relative, each cycle ends where it began.
        CollectionButtonLoop = new Sequence(new SequenceParms().Loops(-1));
        CollectionButtonLoop.Append(HOTween.To(CollectButton.transform, 0.3f, new TweenParms().Prop("localPosition", new Vector3(0, 15.0f, 0), true).Ease(EaseType.EaseOutQuad)));
        CollectionButtonLoop.Append(HOTween.To(CollectButton.transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(0, -15.0f, 0), true).Ease(EaseType.EaseOutBounce)));
        CollectionButtonLoop.AppendInterval(1f);
        CollectionButtonLoop.Play();
        CollectButton.GetComponentInChildren<tk2dTextMesh>().text = string.Empty;
        CollectButton.GetComponentInChildren<tk2dTextMesh>().Commit();
        CollectButton.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("ui_button_chrome_green");

        NextBonusInText.gameObject.SetActive(false);
        CollectText.gameObject.SetActive(true);
        BonusText.gameObject.SetActive(true);
        yield return null;
    }

    void AttemptMultiPromo()
    {
        if (MultiPromoConfig.Instance.Preloaded)
        {
            DisplayMultiPromoDialog();
        }
        else
        {
            // Removing before adding keeps a single subscription when several collections happen
            // before preloading finishes.
            MultiPromoConfig.Instance.OnPreloadComplete -= multiPromoConfig_OnPreloadComplete;
            MultiPromoConfig.Instance.OnPreloadComplete += multiPromoConfig_OnPreloadComplete;
        }
    }

    void multiPromoConfig_OnPreloadComplete()
    {
        // Unsubscribes itself, so the dialog is queued once per pending request.
        MultiPromoConfig.Instance.OnPreloadComplete -= multiPromoConfig_OnPreloadComplete;
        DisplayMultiPromoDialog();
    }

    private void DisplayMultiPromoDialog()
    {
        MultiPromoDialog dialog = UI.DialogManager.CreateDialog<MultiPromoDialog>("MultiPromoDialog");
        UI.DialogManager.Queue(dialog);
    }
}
