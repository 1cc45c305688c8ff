/*
 * Manages the lobby's Facebook entry points. On Start it runs a one-time persistence sync for
 * Facebook users, sets the gift badge from pending requests and decides whether the connect and
 * gift buttons appear. It may also ask for the email permission or offer a login dialog. A login
 * confirmed in that dialog starts TryGrantFacebookBonus. That coroutine loads any stored
 * Facebook-side user, brings both copies up to the higher experience, grants the signup credits at
 * most once, and registers a persistence layer built from the remote copy. Static flags limit the
 * sync and the login reminder to once per run of the app, across lobby instances.
 */
using UnityEngine;
using System;
using System.Collections;
using Facebook;
using Engine;
using System.Collections.Generic;

[Serializable]
public class FacebookLobbyLogic : MonoBehaviour
{
    public tk2dUIItem GiftButton;
    public tk2dUIItem FacebookButton;
    public UIBadge GiftBadge;
    public DooberEmitter CoinEmitter;
    public FlyupText FlyupTextPrefab;
    /// <summary>
    /// Fallback signup grant, used when no FacebookConfig is available.
    /// </summary>
    private double CreditGrant = 2500;

    /// <summary>
    /// Invoked after a successful connect has added credits and saved the user. It also fires when
    /// the grant was zero.
    /// </summary>
    public Action OnCreditGrant { get; set; }

    private UILogic UI { get; set; }
    /// <summary>
    /// Static, so that returning to the lobby does not sync again. TryGrantFacebookBonus also sets
    /// it.
    /// </summary>
    private static bool TriedFBSync = false;

    void Start()
    {
        UI = FindObjectOfType<UILogic>();
        if (UserManager.Instance.User.IsFBUser && !TriedFBSync)
        {
            TriedFBSync = true;
            if (FB.IsInitialized)
            {
                StartCoroutine(UserManager.Instance.TryFacebookPersistenceSync());
            }
            else
            {
                // When the SDK is not ready yet, the sync waits for UserManager's initialized
                // event. Exceptions from starting the coroutine there are only logged.
                UserManager.Instance.OnFBInitialized += () =>
                {
                    try
                    {
                        StartCoroutine(UserManager.Instance.TryFacebookPersistenceSync());
                    }
                    catch
                    {
                        UnityEngine.Debug.Log("FB didnt initialize while user was in the lobby");
                    }
                };
            }
        }

        // Hidden first. Once the asynchronous request call returns, the badge is shown again with
        // the count of pending requests.
        if (GiftBadge != null) GiftBadge.Hide();

        if (FB.IsLoggedIn)
        {
            FacebookManager.Instance.GetRequests((requests) =>
                {
                    if (requests != null && GiftBadge != null && GiftBadge.gameObject != null) // in the time it took us to get requests, the badge could have been destroyed.
                        GiftBadge.Show(requests.Count);
                });
        }
        else
        {
            TryShowFBLogin();
        }

        // The connect button appears only while the one-time login bonus is unclaimed, the SDK is
        // initialized and the FacebookLogin experiment is on.
        if (FB.IsInitialized && !UserManager.Instance.User.Resources.ContainsKey("FBLoginBonus") && UserManager.Instance.GetExperiment("FacebookLogin") > 0) //initial connect
        {
            if (FacebookButton != null) FacebookButton.gameObject.SetActive(true);
        }
        else
        {
            if (FacebookButton != null) FacebookButton.gameObject.SetActive(false);
        }

        // An experiment value of 0 turns off both gifting here and the login reminder in
        // TryShowFBLogin.
        if (UserManager.Instance.GetExperiment("FacebookLogin") == 0) // gifting disabled
        {
            if (GiftButton != null)
            {
                GiftButton.gameObject.SetActive(false);
            }
        }
        else if (FB.IsInitialized && UserManager.Instance.User.IsFBUser) //keep gifting available, but if fb is are reporting we are connected wihtout email permissions ask for it here.
        {
            // Only a None result leads to a new login request for email. Any other result just
            // loads the Facebook user if none is held yet.
            FacebookManager.Instance.CheckPermission("email", (permissionResult) =>
            {
                if (permissionResult == FBPermissionResult.None)
                {
                    Debug.Log("FB: Asking for email permission");
                    FB.LogInWithReadPermissions("email", (FBResult result) =>
                    {
                        Debug.Log("FB: email permission result is " + result.Text + " " + result.Error);
                    });
                }
                else
                {
                    Debug.Log("Email permission is: " + permissionResult);//for our data
                    if (FacebookManager.Instance.LocalUser == null)
                    {
                        FacebookManager.Instance.LoadRemoteOrCachedUser((user) =>
                        {
                            if (user != null)
                            {
                                Debug.Log("Logged in with email permissions for stats calls");
                            }
                        });
                    }
                }
            });
        }

        // Handlers are attached after the visibility decisions, including on buttons that were
        // just hidden.
        if (FacebookButton != null) FacebookButton.OnClick += FacebookButton_OnClick;
        if (GiftButton != null) GiftButton.OnClick += GiftButton_OnClick;
    }

    public void Update()
    {
    }

    /// <summary>
    /// Each guard returns silently. The dialog is skipped for linked or logged-in users, when
    /// either experiment is 0, or while a sale is active. Otherwise it shows at most once per app
    /// run, because shownOnce is static.
    /// </summary>
    public void TryShowFBLogin()
    {
        Engine.User user = UserManager.Instance.User;
        if (user.IsFBUser || FB.IsLoggedIn) return;
        if (UserManager.Instance.GetExperiment("FacebookLogin") == 0) return;
        if (UserManager.Instance.GetExperiment("FacebookLoginReminder") == 0) return;
        if (SaleManager.Instance.ActiveSale != null) return;
        if (shownOnce) return;
        ShowFacebookLoginDialog();
        shownOnce = true;
    }
    public static bool shownOnce = false;

    void GiftButton_OnClick()
    {
        if (FB.IsLoggedIn)
        {
            // OnGiftOpened receives the count of requests still pending and refreshes the badge
            // with it.
            FBGiftDialog giftDialog = UI.DialogManager.CreateDialog<FBGiftDialog>("FacebookGiftDialog");
            giftDialog.Init(OnGiftOpened);
            UI.DialogManager.Queue(giftDialog);
        }
        else
        {
            // Not logged in: the generic dialog's action opens the login prompt.
            GenericDialog dialog = ShowGenericDialog(string.Empty, "You need to be logged into Facebook to send and receive gifts.", ShowFacebookLoginDialog);
        }
    }

    void OnGiftOpened(FBRequest request, int remaining)
    {
        if (GiftBadge != null)
        {
            GiftBadge.Show(remaining);
        }
    }

    void FacebookButton_OnClick()
    {
        StatsManager.Instance.LogEvent("FacebookAttemptAuth", new Dictionary<string, object>());
        ShowFacebookLoginDialog();
    }

    void ShowFacebookLoginDialog()
    {
        FBLoginPrompt dialog = UI.DialogManager.CreateDialog<FBLoginPrompt>("FacebookLoginPrompt");
        dialog.Init();
        UI.DialogManager.Queue(dialog);
        // The handler is attached after queuing. Both paths, already logged in or logged in now
        // with user_friends and email, hide the connect button and start the grant.
        dialog.OnLoginFacebook += () =>
        {
            if (FB.IsLoggedIn) // already granted perms 
            {
                StatsManager.Instance.LogEvent("FacebookAuthSuccess", new Dictionary<string, object>());
                if (FacebookButton != null) FacebookButton.gameObject.SetActive(false);
                StartCoroutine(TryGrantFacebookBonus());
            }
            else
            {
                FB.LogInWithReadPermissions("user_friends,email", r =>
                {
                    if (FB.IsLoggedIn)
                    {
                        StatsManager.Instance.LogEvent("FacebookAuthSuccess", new Dictionary<string, object>());
                        if (FacebookButton != null) FacebookButton.gameObject.SetActive(false);
                        StartCoroutine(TryGrantFacebookBonus());
                    }
                    else
                        StatsManager.Instance.LogEvent("FacebookAuthFailed", new Dictionary<string, object>());
                });
            }
        };
    }


    /// <summary>
    /// Coroutine that links the device user to Facebook. It waits for the remote load, reconciles
    /// experience, grants and saves credits and plays effects. It then waits for any remote save,
    /// confirms with a dialog and adds the sync persistence.
    /// </summary>
    private IEnumerator TryGrantFacebookBonus()
    {
        bool waiting = true;
        bool waitForSave = false;
        Engine.User facebookUser = null;
        Engine.User localUser = UserManager.Instance.User;
        // is there an existing facebook user here?
        ParsePersistence parse = new ParsePersistence();
        parse.LoadUser((user) =>
        {
            facebookUser = user;
            waiting = false;
        });

        // Polls every 0.5 s for at most 20 tries, so about 10 s. A timeout shows an error dialog
        // and grants nothing.
        int tries = 0;
        while (waiting && tries < 20)
        {
            yield return new WaitForSeconds(0.5f);
            tries++;
        }

        if (waiting)
        {
            StatsManager.Instance.LogEvent("ParseLoadUserTimeout", new Dictionary<string, object>());
            ShowGenericDialog(string.Empty, "There was an error synchronizing your progress. Please check your connection or try again later.", null);
            yield break;
        }

        bool forceSave = false;
        // No remote copy exists, so a fresh user with 25000 credits is built for this device. Its
        // managed mode comes from the ManagedUpDown experiment, and forceSave makes sure it is
        // saved remotely below.
        if (facebookUser == null) //no existing facebook user on another device, use application data.
        {
            StatsManager.Instance.LogEvent("ParseNewUser", new Dictionary<string, object>());
            facebookUser = new Engine.User { Credits = 25000 };
            facebookUser.EnsureSetup(SystemInfo.deviceUniqueIdentifier);
            Engine.SlotMachine.ManagedMode mode = (Engine.SlotMachine.ManagedMode)UserManager.Instance.GetExperiment("ManagedUpDown");
            facebookUser.SetupNewUser((mode == Engine.SlotMachine.ManagedMode.AutomaticManaged || mode == Engine.SlotMachine.ManagedMode.AutomaticManagedCyclic));
            forceSave = true;
        }
        else
        {
            StatsManager.Instance.LogEvent("ParseExistingUser", new Dictionary<string, object>());
        }

        // The higher experience wins. Example: remote 300 and local 500 copies 500 to the remote
        // user and saves it asynchronously, setting waitForSave. Remote 800 and local 500 copies
        // 800 locally, and that is persisted by the Save call after the grant.
        if (facebookUser.Exp < localUser.Exp || forceSave)//we must be new to facebook, mark us at least equal to this device for person experience.
        {
            facebookUser.Exp = localUser.Exp;
            facebookUser.CheckLevelUp(true);
            waitForSave = true;
            StatsManager.Instance.LogEvent("FBSyncTryUpdateFBExp", new Dictionary<string, object>());
            parse.SaveUser(facebookUser, () =>
            {
                StatsManager.Instance.LogEvent("FBSyncSavedFBExp", new Dictionary<string, object>());
                waitForSave = false;
            });
        }
        else if (localUser.Exp < facebookUser.Exp)//the local user is behind, bad kitty
        {
            localUser.Exp = facebookUser.Exp;
            localUser.CheckLevelUp(true);
            StatsManager.Instance.LogEvent("FBSyncSavedMobileExp", new Dictionary<string, object>());
        }
        else
        {
            waitForSave = false;
            StatsManager.Instance.LogEvent("FBSyncNotNeeded", new Dictionary<string, object>());
        }

        // CreditGrant is replaced by the config value whenever a FacebookConfig exists.
        double rewardCredits = CreditGrant;

        var fbConfig = PlatformConstants.GetConfig<FacebookConfig>();
        if (fbConfig != null)
            rewardCredits = fbConfig.CreditGrantOnSignup;
        
        // Granted once: a later login (from the gift button, or a second confirm) adds no credits.
        if (localUser.Resources.ContainsKey("FBLoginBonus"))
            rewardCredits = 0;
        else
            localUser.Resources.Add("FBLoginBonus", new Resource { Name = "FBLoginBonus", Count = 1 }); // mark as aleady granted
        // Credits and the linked flag are saved together before OnCreditGrant fires.
        localUser.Credits += rewardCredits;
        localUser.IsFBUser = true;
        UserManager.Instance.Save(true);
        if (OnCreditGrant != null)
            OnCreditGrant();

        // The tournament player is refreshed when none exists or it has no Facebook id yet.
        if (localUser.TournamentCollection.UserPlayer == null || string.IsNullOrEmpty(localUser.TournamentCollection.UserPlayer.FacebookId))
        {
            PersistedLogicManager.Instance.TournamentManger.UpdatePlayer();
        }
        StatsManager.Instance.LogEvent("FBSyncCreditsGranted", new Dictionary<string, object>());

        SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);

        // The audio always plays, but coins and the flyup appear only for a nonzero grant. The
        // wait below matches the 3 s emitter duration.
        float durationSeconds = 3f;
        if (CoinEmitter != null && rewardCredits > 0)
        {
            CoinEmitter.Emit(60, durationSeconds, Rect.MinMaxRect(-150f, 100f, -50f, 40f));
        }
        if (FlyupTextPrefab != null && rewardCredits > 0)
        {
            FlyupText flyup = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
            flyup.Fire("+" + rewardCredits + " Credits", new Vector3(240f, -164.8704f, 412f));
        }

        yield return new WaitForSeconds(durationSeconds);

        // wait until we are sure the save is finished before destroying
        while (waitForSave)
            yield return null;

        ShowGenericDialog(string.Empty, "You've successfully connected! Enjoy your free credits! You can now exchange gifts and play on anything!", null);

        // Added only after any remote save has finished. It is built from the same
        // ParsePersistence and the reconciled remote user.
        UserManager.Instance.AddPersistence(FBParseSyncPersistence.FromParsePersistence(parse, facebookUser));

        TriedFBSync = true;
    }

    /// <summary>
    /// Thin wrapper over UILogic.ShowGenericDialog that fixes its two boolean options.
    /// </summary>
    private GenericDialog ShowGenericDialog(string title, string message, Action action)
    {
        GenericDialog dialog = UI.ShowGenericDialog(title, message, action, false, true);
        return dialog;
    }
}
