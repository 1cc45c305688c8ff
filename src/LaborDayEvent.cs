using System;
using Engine;
using UnityEngine;

public class LaborDayEvent : GameEvent
{
  public override string Name
  {
    get
    {
      return "LaborDay";
    }
  }

  public override bool IsValid()
  {
    int variant = UserManager.Instance.GetExperiment("LaborDayEvent");
    // 0 is the control group. Don't activate this event for these users.
    if (variant == 0)
    {
      return false;
    }

    DateTime now = DateTime.Now;
    DateTime firstday = new DateTime(2015, 9, 5);
    DateTime lastday = new DateTime(2015, 9, 7);

    // The end is midnight after the last day, so the whole last day is included.
    var lastDayEnd = lastday + TimeSpan.FromDays(1);

    // Currently set up to run all day on three days starting Sept 5.
    if (now < firstday)
    {
      return false;
    }
    else if (now > lastDayEnd)
    {
      return false;
    }

    return true;
  }

  public override void Activate()
  {
    // Guards against adding the stats hook again and showing the popup twice.
    if (IsActive)
      return;

    IsActive = true;

    // Send this event with all outgoing calls to help in analysis.
    StatsManager.Instance.UserPropertyHook += (eventName, data) => 
    {
        data["event"] = "LaborDay"; 
    };

    LobbyBaseBehaviour.UnlockAllMachines = true;
    LobbyBaseBehaviour.DailyBonusMultiplier = 2;
    UserManager.Instance.ExpMultiplierOverride = 2;

    // Show a popup the first time the user enables this event.
    var user = UserManager.Instance.User;
    // The stored date marks that the popup has been shown, so it appears once per user.
    DateTime? trigger = user != null ? user.GetDate("LaborDayEvent") : null;
    if (user != null && trigger.HasValue == false)
    {
      user.SetDate("LaborDayEvent", DateTime.Now);

      var UI = UnityEngine.Object.FindObjectOfType<UILogic>();
      if (UI != null)
      {
        UI.DialogManager.CreateAndQueueDialog<LaborDayDialog>("LaborDayDialog", false);
      }
    }
  }
}
