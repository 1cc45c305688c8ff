/*
 * Animates a number in a text mesh. Tween sets a start value and has HOTween drive the Value
 * property to the end value, and each set rewrites the text through the chosen format. Init binds
 * the text mesh on this object and disables the component if there is none.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class NumberTweenScript : MonoBehaviour
{
  private double internalValue;

  private string TextFormat { get; set; }

  public tk2dTextMesh TextMesh { get; set; }

  public double Value
  {
    get
    {
      return internalValue;
    }
    set
    {
      internalValue = value;
      // No text is written until Tween has supplied a format.
      if (TextMesh != null && TextFormat != null)
      {
        TextMesh.text = string.Format(TextFormat, Util.CreditFormat(internalValue));
      }
    }
  }

  private void Start()
  {
    Init();
  }

  private void Init()
  {
    // Keeps a text mesh that another script has already assigned.
    if (TextMesh != null)
      return;

    TextMesh = GetComponent<tk2dTextMesh>();
    if (TextMesh == null)
    {
      enabled = false;
    }
    else if (!enabled)
    {
      enabled = true;
    }
  }

  public Tweener Tween(double from, double to, float duration, string format = null, float delay = 0,
    TweenDelegate.TweenCallback callback = null)
  {
    Init();
    if (format == null)
    {
      format = "{0}";
    }

    TextFormat = format;
    // HOTween sets Value by its name, so the property has to keep this name.
    TweenParms parms = new TweenParms().Prop("Value", new PlugDouble(to)).Ease(EaseType.Linear);
    if (delay != 0)
    {
      parms.Delay(delay);
    }
    if (callback != null)
    {
      parms.OnComplete(callback);
    }
    // Setting Value first shows the start number at once, including during any delay.
    Value = from;
    return HOTween.To(this, duration, parms);
  }
}
