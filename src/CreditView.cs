/*
 * Shows a user's credit balance in a text mesh and animates it toward each new balance that the
 * tracked user reports. ListenForChanges moves the subscription to a new user and sets the shown
 * value at once. Each later change tweens CreditValue over three seconds, and its setter reformats
 * the text on every step. Updates can be paused, and resuming catches up if the balance moved in
 * the meantime.
 */
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

/// <summary>
/// Updates a text field to show the user's credit balance
/// Updates automatically when credits change
/// </summary>
public class CreditView : MonoBehaviour
{
  public tk2dTextMesh CreditText;

  private double credits;

  private User TrackedUser { get; set; }
  private bool PauseUpdate { get; set; }

  public double CreditValue
  {
    get
    {
      return credits;
    }
    set
    {
      credits = value;
      CreditText.text = FormatCurrency(value);
    }
  }

  private string FormatCurrency(double amount)
  {
    // Groups thousands and shows no decimals, so 1234567.8 is shown as 1,234,568.
    return string.Format("{0:#,###0}", amount);
  }

  public void ListenForChanges(User user)
  {
    if (TrackedUser != null)
    {
      TrackedUser.OnCreditsChanged -= OnCreditsChanged;
      TrackedUser = null;
    }

    if (user == null)
    {
      return;
    }

    if (CreditText == null)
    {
      Debug.LogError("Credit TextMesh not setup in CreditView");
      return;
    }

    CreditValue = user.Credits;
    TrackedUser = user;
    TrackedUser.OnCreditsChanged += OnCreditsChanged;
  }

  public void PauseUpdates()
  {
    PauseUpdate = true;
  }

  public void ResumeUpdates()
  {
    PauseUpdate = false;
    if (TrackedUser.Credits != CreditValue)
    {
      OnCreditsChanged(CreditValue, TrackedUser.Credits);
    }
  }

  private void OnCreditsChanged(double oldValue, double newValue)
  {
    if (PauseUpdate)
    {
      return;
    }

    // HOTween drives the property by its name, so renaming CreditValue breaks the animation;
    // oldValue is ignored because the tween starts from whatever value is currently shown.
    HOTween.To(this, 3, new TweenParms().Prop("CreditValue", new PlugDouble(newValue)).Ease(EaseType.Linear));
  }

  void OnDestroy()
  {
    if (TrackedUser != null)
    {
      TrackedUser.OnCreditsChanged -= OnCreditsChanged;
    }
  }
}
