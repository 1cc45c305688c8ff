/*
 * Runs the Facebook earn-credits dialog, which has three reward blocks: log in, like, and invite
 * friends. Init fills the reward labels from the user's last bundle config. UpdateBlocks then sets
 * each button's state from the login status, the like flag and the invite targets.
 * SetButtonToState swaps the single click action each button holds and tracks it in ButtonActions.
 * Invites run as a chain: InviteChain sends, and InviteCallback grants and shows the bounty,
 * refreshes InviteTargets and sends again while the last send counted and targets remain. Each
 * positive reward shows a flyup text at its button, plays a sound and raises OnCreditGrant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Facebook.MiniJSON;
using UnityEngine; 

public class FBViralDialog : DialogView
{
    #region nested types
    
    /// <summary>
    /// States for SetButtonToState: Done gives a gray button with no click action, and every other
    /// state gives a green one.
    /// </summary>
    enum FBViralButtonState
    {
        LogInRequired,
        Done,
        LogIn,
        Like,
        Invite
    }
    
    #endregion
    
    #region fields
    
    /// <summary>
    /// Invite dialog buttons
    /// </summary>
    public tk2dUIItem LogInButton;
    public tk2dUIItem LikeButton;
    public tk2dUIItem InviteButton;
    public tk2dUIItem CloseButton;
    public tk2dClippedSprite InviteProgress;
    public tk2dTextMesh FriendRewardAmount;
    public tk2dTextMesh FriendIndividualAmount;
    public tk2dTextMesh LogInRewardAmount;
    public tk2dTextMesh LikeRewardAmount;
    public GameObject Content;
    
    public FlyupText FlyupTextPrefab;
    
    /// <summary>
    /// Friends still open for invites, refilled by Instance_OnFBFriendsUpdated; it stays null until
    /// that method first runs.
    /// </summary>
    private List<FBFriend> InviteTargets;
    
    /// <summary>
    /// Raised by Close after Content is hidden and before base.Close runs.
    /// </summary>
    public event Action OnClose;
    /// <summary>
    /// Raised after any positive login, like or invite reward has been shown.
    /// </summary>
    public event Action OnCreditGrant;
    
    #endregion

	// Use this for initialization
	void Start () 
    {
        // CloseButton is wired once here; the other three buttons get their actions from
        // SetButtonToState.
        CloseButton.OnClick += CloseButton_OnClick;
	}
    
    /// <summary>
    /// Closes the dialog on click.
    /// </summary>
    void CloseButton_OnClick()
    {
        Close();      
    }
    
    // Invites 1-by-1.
    private void InviteChain()
    {
        // The button stays disabled while a send is pending; InviteCallback enables it again.
        InviteButton.enabled = false;
        
        // The FBInvite experiment picks the mode. In_App_Request sends one friend per call and
        // relies on InviteCallback to chain the rest, while App_Request sends every target in one
        // call. Any other value sends nothing.
        if(UserManager.Instance.GetExperiment("FBInvite") == (int)FBPromptGrouping.In_App_Request)
        {
            // GrantInviteBounty runs inside the callback with the sent count, so the bounty is
            // granted before InviteCallback receives the reward amount.
            FacebookManager.Instance.SendInvites(InviteTargets.Take(1).ToList(), count => InviteCallback(count, UserManager.Instance.GrantInviteBounty(count)));
        }
        else if(UserManager.Instance.GetExperiment("FBInvite") == (int)FBPromptGrouping.App_Request)
        {
            FacebookManager.Instance.SendInvites(InviteTargets, count => InviteCallback(count, UserManager.Instance.GrantInviteBounty(count)));
        }
    }
    
    /// <summary>
    /// Steps run in this order: refresh InviteTargets so the next chained Take(1) reads the updated
    /// list, record the sent count, chain again only if this send counted and targets remain, then
    /// show the reward. A count of 0 ends the chain.
    /// </summary>
    public void InviteCallback(int count, double reward)
    {
        InviteButton.enabled = true;
        Instance_OnFBFriendsUpdated();
        
        if(count > 0)
        {
            UserManager.Instance.SetQuestResource("Invites_Sent", count);
        }
        if(count > 0 && InviteTargets.Count > 0)
        {
            InviteChain();
        }
        
        ShowInviteReward(reward);
    }
    
    /// <summary>
    /// Runs from the login callback whatever the login result; a returned amount of 0 or less shows
    /// nothing and raises no event.
    /// </summary>
    private void GrantLoginReward()
    {
        double amount = UserManager.Instance.GrantLoginReward();
        if(amount > 0)
        {
            FlyupText entry = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
			entry.SmallMode = true;
            entry.Fire("+" + amount + " Credits", LogInButton.transform.position + new Vector3(0f,0f,-1f));
            SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
            
            if(OnCreditGrant != null)
            {
                OnCreditGrant();
            }
        }
    }
    
    /// <summary>
    /// Same display as GrantLoginReward, anchored at the like button; the amount comes from the
    /// CheckLike callback.
    /// </summary>
    private void ShowLikeReward(double amount)
    {
        if(amount > 0)
        {
            FlyupText entry = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
			entry.SmallMode = true;
            entry.Fire("+" + amount + " Credits", LikeButton.transform.position + new Vector3(0f,0f,-1f));
            SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
            
            if(OnCreditGrant != null)
            {
                OnCreditGrant();
            }
        }
    }
    
    private void ShowInviteReward(double amount)
    {
        if(amount > 0)
        {
            FlyupText entry = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
			entry.SmallMode = true;
            entry.Fire("+" + amount + " Credits", InviteButton.transform.position + new Vector3(0f,0f,-1f));
            SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
            
            if(OnCreditGrant != null)
            {
                OnCreditGrant();
            }
        }
    }
    
    /// <summary>
    /// Called from UpdateBlocks only while logged in, and from InviteCallback.
    /// </summary>
    private void Instance_OnFBFriendsUpdated()
    {
        InviteTargets = UserManager.Instance.GetValidInviteFriends();
        // Invite stays active only while targets exist and the user's InviteBountyTotal resource
        // is under 50000; otherwise the button turns gray and has no action.
        if (InviteTargets.Count > 0 && UserManager.Instance.User.GetResource("InviteBountyTotal").Count < 50000)
        {
            SetButtonToState(InviteButton, FBViralButtonState.Invite);
        }
        else
        {
            SetButtonToState(InviteButton, FBViralButtonState.Done);
        }
    }
    
    /// <summary>
    /// Init this instance.
    /// </summary>
    public void Init()
    {
        // App_Request shows the InstallBounty gift as credits per friend; every other value shows
        // the InviteBounty gift as credits per invitation.
        if(UserManager.Instance.GetExperiment("FBInvite") == (int)FBPromptGrouping.App_Request)
        {
            // The headline is the per-friend Count times 1000, so a Count of 50 gives 50000 before
            // formatting; the second label shows the plain Count.
            FriendRewardAmount.text = Util.CreditFormat((UserManager.Instance.User.LastBundleConfig.GetGift("InstallBounty").Count * 1000), false, false, Util.DecimalFormat.NoDecimals);
            FriendIndividualAmount.text = "(Earn " + Util.CreditFormat((UserManager.Instance.User.LastBundleConfig.GetGift("InstallBounty").Count), false, false, Util.DecimalFormat.NoDecimals) + " credits per friend)";
        }
        else
        {
            FriendRewardAmount.text = Util.CreditFormat((UserManager.Instance.User.LastBundleConfig.GetGift("InviteBounty").Count * 1000), false, false, Util.DecimalFormat.NoDecimals);
            FriendIndividualAmount.text = "(Earn " + Util.CreditFormat((UserManager.Instance.User.LastBundleConfig.GetGift("InviteBounty").Count), false, false, Util.DecimalFormat.NoDecimals) + " credits per invitation)";
        }
        LikeRewardAmount.text = Util.CreditFormat((UserManager.Instance.User.LastBundleConfig.GetGift("LikeReward").Count), false, false, Util.DecimalFormat.NoDecimals);
        LogInRewardAmount.text = Util.CreditFormat((UserManager.Instance.User.LastBundleConfig.GetGift("FBLoginReward").Count), false, false, Util.DecimalFormat.NoDecimals);
            
        // commit text
        LikeRewardAmount.Commit();
        LogInRewardAmount.Commit();
        FriendRewardAmount.Commit();
        FriendIndividualAmount.Commit();
        
        // The like check reports through this callback, which refreshes the blocks and shows any
        // like reward. UpdateBlocks also runs just below, whether or not the callback has already
        // come.
        UserManager.Instance.CheckLike((result, amount) => 
        {
            UpdateBlocks();
            ShowLikeReward(amount);
        });
        UpdateBlocks();
        Content.SetActive(true);
        // Logged once per Init, tagged with the player's level number as a string.
        StatsManager.Instance.LogEvent("fbEarnCreditsDialogView", new Dictionary<string, object>
            {
                {"playerLevel", UserManager.Instance.User.Level.LevelNum.ToString()}
            });
       
    }
    
    public void Close()
    {
        // Content is hidden before listeners run and before the base close.
        Content.SetActive(false);
        if(OnClose != null)
        {
            OnClose();
        }
        
        base.Close();
    }
    
    /// <summary>
    /// Logged in: the login button goes Done, the like button goes Done once LikeRewardGranted is
    /// at least 1, and the invite button follows Instance_OnFBFriendsUpdated. Logged out: all three
    /// go green, and SetButtonToState makes each of them a login action.
    /// </summary>
    private void UpdateBlocks()
    {
        if(FB.IsLoggedIn)
        {
            SetButtonToState(LogInButton, FBViralButtonState.Done);
            if(UserManager.Instance.User.GetResource("LikeRewardGranted").Count >= 1)
            {
                SetButtonToState(LikeButton, FBViralButtonState.Done);
            }
            else
        {
                SetButtonToState(LikeButton, FBViralButtonState.Like);
            }
            Instance_OnFBFriendsUpdated();
        }
        else
        {
            SetButtonToState(LikeButton, FBViralButtonState.Like);
            SetButtonToState(InviteButton, FBViralButtonState.Invite);
            SetButtonToState(LogInButton, FBViralButtonState.LogIn);
        }
    }
    
    /// <summary>
    /// Acts only on resume (pauseStatus false) while the content is shown. The Like action opens a
    /// URL outside the app, so resuming is when the like state is checked again, using the same
    /// callback as Init.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if(Content.activeInHierarchy)
        {
            if(!pauseStatus)
            {
                UserManager.Instance.CheckLike((result, amount) =>
                {
                    UpdateBlocks();
                    ShowLikeReward(amount);
                });
            }
        }
    }
    
    /// <summary>
    /// The delegate added last time is looked up in ButtonActions and removed first, so each button
    /// holds exactly one action. Done stores null, which leaves the button with no click action.
    /// </summary>
    private void SetButtonToState(tk2dUIItem button, FBViralButtonState state)
    {
        // One click action per button, replaced with each state.
        Action previous;
        if (ButtonActions.TryGetValue(button, out previous))
        {
            button.OnClick -= previous;
        }
        Action action = null;
        // While logged out, any non-Done state becomes a login action, so Like and Invite also log
        // in first; LogIn and LogInRequired do so even when logged in.
        if (state != FBViralButtonState.Done && (!FB.IsLoggedIn || state == FBViralButtonState.LogIn || state == FBViralButtonState.LogInRequired))
        {
            // After the read-permissions login, the login reward is granted and UpdateBlocks
            // re-sets every button for the new login state.
            action = () => FB.LogInWithReadPermissions("user_friends,email", result => { GrantLoginReward(); UpdateBlocks(); });
        }
        else if (state == FBViralButtonState.Like)
        {
            action = () => Application.OpenURL(PlatformConstants.FACEBOOK_LIKE_URL);
        }
        else if (state == FBViralButtonState.Invite)
        {
            action = InviteChain;
        }
        ButtonActions[button] = action;
        button.OnClick += action;
        // A button with no child tk2dSlicedSprite keeps its look; only its action changes.
        tk2dSlicedSprite sprite = button.GetComponentInChildren<tk2dSlicedSprite>();
        if (sprite != null)
        {
            sprite.SetSprite(state == FBViralButtonState.Done ? "ui_button_chrome_gray" : "ui_button_chrome_green");
        }
    }

    /// <summary>
    /// Maps each button to the delegate SetButtonToState added to it, so that exact delegate can be
    /// removed on the next state change.
    /// </summary>
    private readonly Dictionary<tk2dUIItem, Action> ButtonActions = new Dictionary<tk2dUIItem, Action>();
}
