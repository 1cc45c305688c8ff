/*
 * Plays the daily bonus reveal and pays out on collect. Init stores the streak, base credit,
 * multiplier, VIP credit and total, and Open reads them to fill the texts. Open then runs one of
 * two opening animations, a single highlighted day for streaks up to five or a fling-away of the
 * whole day row for longer streaks. After either one, a shared timeline scales in the texts,
 * counts up the total through the Credits property and plays sound cues on a separate sequence.
 * The collect button appears only when the count-up completes, and clicking it stops that tween,
 * raises OnClose and closes the dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class DailyBonusDialog : DialogView
{
    public tk2dTextMesh BonusText;
    public tk2dTextMesh MultiplierText;
    public tk2dTextMesh VIPText;
    public tk2dTextMesh TotalText;

    public tk2dSprite TitleSprite;

    public Transform StreakUnit;
    public tk2dTextMesh StreakText;
    public tk2dTextMesh StreakTextShadow;

    public List<tk2dSprite> DaySprites;
    public List<tk2dTextMesh> DayText;

    public tk2dUIItem CollectButton;

    public event System.Action OnClose;

    public AudioClip DailyAudio;
    public AudioClip MultiplierAudio;
    public AudioClip VIPAudio;
    public AudioClip TotalAudio;

    public GameObject Lights;

    public float Volume = 1f;

    /// <summary>
    /// Set by Init, which must run before Open because Open reads all five values. Streak picks the
    /// animation branch, and the rest fill the texts.
    /// </summary>
    private int Streak;
    private int Multiplier;
    private double CreditBase;
    private double VIPCredit;
    private double TotalCredits;

    /// <summary>
    /// Shrinks the streak unit, multiplier text and VIP text to zero so that Open's tweens to scale
    /// 1 make them pop in. Lights stay off until the last audio callback in Open, and the click
    /// handler is attached once per instance.
    /// </summary>
    private void Awake()
    {
        StreakUnit.gameObject.transform.localScale = new Vector3(0, 0, 0);
        MultiplierText.gameObject.transform.localScale = new Vector3(0,0,0);
        VIPText.gameObject.transform.localScale = new Vector3(0, 0, 0);

        Lights.gameObject.SetActive(false);

        StreakUnit.gameObject.SetActive(false);

        CollectButton.OnClick += CollectButton_OnClick;
    }

    void Start()
    {
    }

    public void Init(int streakval, double creditBase, int multiplier, double vipCredit, double totalCredits)
    {
        Streak = streakval;
        CreditBase = creditBase;
        Multiplier = multiplier;
        VIPCredit = vipCredit;
        TotalCredits = totalCredits;
    }

    public override void Open()
    {
        MultiplierText.text = "x" + Multiplier;
        BonusText.text = Util.CreditFormat(CreditBase);
        VIPText.text = Util.CreditFormat(VIPCredit);
        TotalText.text = " ";

        // Streaks of 1 to 5 highlight one day at index Streak - 1. For example, Streak 3 animates
        // DaySprites[2], labels DayText[2] "Today" and DayText[3] "Tomorrow". Streak must be at
        // least 1 here, and the last day in the list gets no tomorrow label.
        if (Streak <= 5)
        {
            tk2dSprite daySprite = DaySprites[Streak - 1];
            tk2dTextMesh todayText = DayText[Streak - 1];
            tk2dTextMesh tomorrowText = null;
            if (DayText.Count > Streak)
            {
                tomorrowText = DayText[Streak];
            }
            todayText.text = "Today";
            if (tomorrowText != null)
            {
                tomorrowText.text = "Tomorrow";
            }

            // Scales the day sprite to 2 and tilts it 10 degrees between 0.25 s and 1.25 s. From
            // 1.5 s it settles at scale 1.25 with no tilt, so the second pair starts only after
            // the first has ended on the same properties.
            HOTween.To(daySprite.transform, 1f, new TweenParms().
                Prop("localScale", new Vector3(2f, 2f, 2f)).
                Delay(.25f).
                Ease(EaseType.EaseInOutElastic));

            HOTween.To(daySprite.transform, 1f, new TweenParms().
                Prop("localRotation", new Vector3(0, 0, 10)).
                Delay(.25f).
                Ease(EaseType.EaseInOutElastic));

            HOTween.To(daySprite.transform, 1f, new TweenParms().
                Prop("localScale", new Vector3(1.25f, 1.25f, 1.25f)).
                Delay(1.5f).
                Ease(EaseType.EaseOutElastic));

            HOTween.To(daySprite.transform, 1f, new TweenParms().
                Prop("localRotation", new Vector3(0, 0, 0)).
                Delay(1.5f).
                Ease(EaseType.EaseOutElastic));
        }
        else
        {
            // Past five days the day row is flung away and the streak counter takes its place. The
            // delays stagger the fling from the middle outward: the title and DaySprites[2] at 0.1
            // s, DaySprites[1] and [3] at 0.175 s, and [0] and [4] at 0.25 s. This branch needs at
            // least five DaySprites.
            float flingDuration = 2f;
            float centerDelay = 0.1f;
            float innerDelay = 0.175f;
            float outerDelay = 0.25f;

            StreakText.text = Streak.ToString();
            StreakTextShadow.text = Streak.ToString();

            // Commit pushes the new digits into the tk2d mesh now, before the unit is shown and
            // scaled in.
            StreakText.Commit();
            StreakTextShadow.Commit();

            StreakUnit.gameObject.SetActive(true);

            // The true argument makes each end value relative to the current one, so these tweens
            // add offsets, scale and spin rather than set absolute values. For example, the title
            // rises 1000 units from wherever it sits.
            HOTween.To(TitleSprite.transform, flingDuration, new TweenParms().
                Prop("position", new Vector3(0, 1000, 0), true).
                Delay(centerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[0].transform, flingDuration, new TweenParms().
                Prop("position", new Vector3(-1000, 250, 0), true).
                Delay(outerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[1].transform, flingDuration, new TweenParms().
                Prop("position", new Vector3(-500, 500, 0), true).
                Delay(innerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[2].transform, flingDuration, new TweenParms().
                Prop("position", new Vector3(0, 1000, 0), true).
                Delay(centerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[3].transform, flingDuration, new TweenParms().
                Prop("position", new Vector3(500, 500, 0), true).
                Delay(innerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[4].transform, flingDuration, new TweenParms().
                Prop("position", new Vector3(1000, 250, 0), true).
                Delay(outerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[0].transform, flingDuration, new TweenParms().
                Prop("localScale", new Vector3(10, 9, 0), true).
                Delay(outerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[1].transform, flingDuration, new TweenParms().
                Prop("localScale", new Vector3(5, 4, 0), true).
                Delay(innerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[2].transform, flingDuration, new TweenParms().
                Prop("localScale", new Vector3(7, 10, 0), true).
                Delay(centerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[3].transform, flingDuration, new TweenParms().
                Prop("localScale", new Vector3(1, 5, 0), true).
                Delay(innerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[4].transform, flingDuration, new TweenParms().
                Prop("localScale", new Vector3(10, 3, 0), true).
                Delay(outerDelay).
                Ease(EaseType.Linear));

            HOTween.To(TitleSprite.transform, flingDuration, new TweenParms().
                Prop("rotation", new Vector3(360, 0, 0), true).
                Delay(centerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[0].transform, flingDuration, new TweenParms().
                Prop("rotation", new Vector3(360, 0, 0), true).
                Delay(outerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[1].transform, flingDuration, new TweenParms().
                Prop("rotation", new Vector3(0, 360, 0), true).
                Delay(innerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[2].transform, flingDuration, new TweenParms().
                Prop("rotation", new Vector3(0, 0, 360), true).
                Delay(centerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[3].transform, flingDuration, new TweenParms().
                Prop("rotation", new Vector3(90, 360, 90), true).
                Delay(innerDelay).
                Ease(EaseType.Linear));

            HOTween.To(DaySprites[4].transform, flingDuration, new TweenParms().
                Prop("rotation", new Vector3(90, 360, 90), true).
                Delay(outerDelay).
                Ease(EaseType.Linear));

            // StreakUnit starts at scale 0 from Awake and springs to full size alongside the
            // centre group.
            HOTween.To(StreakUnit.transform, flingDuration, new TweenParms().
                Prop("localScale", new Vector3(1, 1, 1)).
                Delay(centerDelay).
                Ease(EaseType.EaseOutElastic));
        }

        // Shared timeline after either branch: the multiplier text grows in at 1.9 s and turns
        // yellow at 3 s, the VIP text grows in at 2.9 s, and the total counts up from 3.9 s to 5.5
        // s.
        HOTween.To(MultiplierText.transform, 1f, new TweenParms().
            Prop("localScale", new Vector3(1, 1, 1)).
            Delay(1.9f)
            .Ease(EaseType.EaseOutElastic));

        HOTween.To(MultiplierText, .75f, new TweenParms().
            Prop("color", new Color(1f, 0.97f, 0.43f)).
            Delay(3f).
            Ease(EaseType.Linear));

        HOTween.To(VIPText.transform, 1f, new TweenParms().
            Prop("localScale", new Vector3(1, 1, 1)).
            Delay(2.9f)
            .Ease(EaseType.EaseOutElastic));

        // HOTween finds Credits by its name, so renaming the property breaks this tween. Each step
        // goes through the setter, which rewrites TotalText, producing a count-up from the current
        // credits value to TotalCredits. The collect button comes back only in OnComplete.
        HOTween.To(this, 1.6f, new TweenParms().
            Prop("Credits", new PlugDouble(TotalCredits)).
            Delay(3.9f)
            .Ease(EaseType.Linear)
            .OnComplete(()=> { CollectButton.gameObject.SetActive(true); }));

        // The tweens are queued before the dialog is activated. The collect button is hidden right
        // after, so the player cannot collect during the count-up.
        gameObject.SetActive(true);

        CollectButton.gameObject.SetActive(false);

        // The sound cues run on their own sequence: daily at 0.5 s, multiplier at 1.5 s, VIP at
        // 2.5 s, and total at 3.5 s, when the lights also turn on.
        Sequence mySequence = new Sequence();
        mySequence.AppendInterval(0.5f);
        mySequence.AppendCallback(() => { SlotsAudioManager.Instance.Play(DailyAudio, Volume, 0, -1); });
        mySequence.AppendInterval(1f);
        mySequence.AppendCallback(() => { SlotsAudioManager.Instance.Play(MultiplierAudio, Volume, 0, -1); });
        mySequence.AppendInterval(1f);
        mySequence.AppendCallback(() => { SlotsAudioManager.Instance.Play(VIPAudio, Volume, 0, -1); });
        mySequence.AppendInterval(1f);
        mySequence.AppendCallback(() => { SlotsAudioManager.Instance.Play(TotalAudio, Volume, 0, -1); Lights.gameObject.SetActive(true); });
        mySequence.Play();
    }

    void CollectButton_OnClick()
    {
        // Kills tweens whose target is this dialog, which is the Credits count-up; tweens on the
        // child transforms are not targeted by this call. Listeners get OnClose before the dialog
        // closes.
        HOTween.Kill(this);
        if (OnClose != null)
            OnClose();
        Close();
    }

    /// <summary>
    /// Each assignment formats and commits the value into TotalText, which is what makes the
    /// tweened count visible.
    /// </summary>
    public double Credits
    {
        get { return credits; }
        set
        {
            credits = value;
            TotalText.text = Util.CreditFormat(credits);
            TotalText.Commit();
        }
    }
    private double credits;
}
