/*
 * Controls the lobby button that leads to the high-roller room. The button is shown when the
 * HighRoller experiment is on and a high-roller config exists, and it turns blue once an unlock
 * resource is recorded. Every credit change checks the configs and records the unlock when the
 * balance reaches a config's amount. A click on an unlocked button plays a transition prefab and,
 * 3 seconds later, moves the lobby into the slot of the first config. A locked click shows the
 * required amount instead.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Holoville.HOTween;

public class HighRollerLobbyLogic : MonoBehaviour
{
    public tk2dUIItem HighRollerButton;
    public Transform TransitionParent;
    public GameObject MapContent;
    private LobbyBaseBehaviour Lobby { get; set; }

    private UILogic UI { get; set; }
    /// <summary>
    /// Stops repeated clicks from starting a second transition until EndHighRollerTransition resets
    /// it.
    /// </summary>
    private bool TransitioningToHighRoller = false;

    void Start()
    {
        UI = FindObjectOfType<UILogic>();
        Lobby = GetComponent<LobbyBaseBehaviour>();

        if (UserManager.Instance.GetExperiment("HighRoller") > 0)
        {
            HighRollerConfig hrConfig = UserManager.Instance.User.LastBundleConfig.HighRollerConfigs.FirstOrDefault();
            bool canEnterHR=(hrConfig !=null);

            HighRollerButton.gameObject.SetActive(canEnterHR);
            if ((hrConfig != null) && (UserManager.Instance.User.Resources.ContainsKey(hrConfig.GetUnlockKey())))
            {
                HighRollerButton.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("ui_button_chrome_blue");
            }      
        }
        else
        {
            HighRollerButton.gameObject.SetActive(false);
        }

        HighRollerButton.OnClick += HighRollerButton_OnClick;
        UserManager.Instance.User.OnCreditsChanged += User_OnCreditsChanged;
    }

    void OnDestroy()
    {
        HighRollerButton.OnClick -= HighRollerButton_OnClick;
        UserManager.Instance.User.OnCreditsChanged -= User_OnCreditsChanged;
    }

    /// <summary>
    /// Unlocks are stored as resources and never removed here, so dropping below the amount later
    /// keeps the room open. Every config is checked here, while entry uses only the first.
    /// </summary>
    void User_OnCreditsChanged(double oldValue, double newValue)
    {
        Engine.User user = UserManager.Instance.User;
        foreach (var config in user.LastBundleConfig.HighRollerConfigs)
        {
            string key = config.GetUnlockKey();
            if (!user.Resources.ContainsKey(key) && user.Credits >= config.CreditAmount)
            {
                user.Resources.Add(key, new Resource { Name = key, Count = 1 });
                HighRollerButton.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("ui_button_chrome_blue");
            }
        }
    }

    void HighRollerButton_OnClick()
    {
        HighRollerConfig hrConfig = UserManager.Instance.User.LastBundleConfig.HighRollerConfigs.FirstOrDefault();
        if (hrConfig == null)
            throw new System.NotImplementedException("Missing High Roller config in Bundles.bytes in HighRoller Tab");

        if (UserManager.Instance.User.Resources.ContainsKey(hrConfig.GetUnlockKey()))
        {
            BeginHighRollerTransition();
        }
        else
        {
            // The requirement text gets the first config's CreditAmount, formatted without
            // decimals.
            string description = string.Format(GameStrings.HighRollerRequirementText, Util.CreditFormat(hrConfig.CreditAmount, false, false, Util.DecimalFormat.NoDecimals));
            UI.ShowGenericTextDialog(description, null, null, true, true, false);
        }

    }

    private void BeginHighRollerTransition()
    {
        if (TransitioningToHighRoller)
            return;

        TransitioningToHighRoller = true;

        StatsManager.Instance.LogEvent("HighRollerEnterClick", new Dictionary<string, object>
        {
            {"whichLobby",UserManager.Instance.User.CurrentLobby}//record the previous lobby for step data.
        });

        // now load fake screenshot that expands and transitions back into the high roller lobby.
        GameObject transitionPrefab = Resources.Load("HighRollerTransition") as GameObject;
        GameObject transition = GameObject.Instantiate(transitionPrefab) as GameObject;
        transition.transform.parent = TransitionParent;

        CameraTransitionType transitionType = transition.GetComponent<CameraTransitionType>();
        // Only a FlyUp transition moves the map: 1500 units down over 4 s, measured from where it
        // currently is.
        if (transitionType != null && transitionType.TransitionType == "FlyUp" && MapContent != null)
        {
            //we also clip the map at this point, place it below cam view in anticipation of the fast approaching, clip save.
            Vector3 mapLoc = MapContent.transform.localPosition;
            mapLoc.y -= 1500;
            HOTween.To(MapContent.transform, 4f, new TweenParms().Prop("localPosition", mapLoc));
        }

        // this is slightly longer than the length of the anim based on animation timing curve.
        Invoke("EndHighRollerTransition", 3f);
    }

    /// <summary>
    /// Called by name through Invoke, so the method name and that string must match. It clears the
    /// guard before loading the first config's slot with "Local".
    /// </summary>
    private void EndHighRollerTransition()
    {
        TransitioningToHighRoller = false;

        HighRollerConfig hrConfig = UserManager.Instance.User.LastBundleConfig.HighRollerConfigs.FirstOrDefault();
        Lobby.TransitionToSlot(hrConfig.Id, "Local", null);
    }
}
