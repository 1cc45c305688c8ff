/*
 * Runs a prize-wheel bonus round: the wheel slides in with its payout labels, spins on a button
 * press, slows to land on a slice chosen before the spin, then shows a win dialog and raises
 * OnComplete. Start parses the wheel config and builds the bonus machine and state machine. Init
 * must then be called with the stop index, reward and slice payouts; it resets the wheel, hooks
 * the button and calls Populate. The click handler plans the spin once by setting
 * WhenToStopSpinning, and FixedUpdate then accelerates, holds and decelerates Speed each fixed
 * step and calls GameOver when the wheel stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using Holoville.HOTween;
using UnityEngine;

public class MegaWheelBonusView : BonusView, IBonusView
{
    #region Constants
    private const float TwoPI = 2 * Mathf.PI;
    private const float SymbolDistance = 2.6f;
    /// <summary>
    /// Speed added per fixed step while spinning up, so the wheel reaches MaxSpeed (0.1 radians per
    /// step) in about 33 steps.
    /// </summary>
    private const float Acceleration = 0.003f;
    /// <summary>
    /// Speed removed per fixed step once slowing starts: 0.1 / 0.0004 = 250 steps to stop, covering
    /// 12.5 radians.
    /// </summary>
    private const float Deceleration = 0.0004f;
    public const float MaxSpeed = 0.1f;
	/// <summary>
	/// Target length of a whole spin in seconds; the click handler pads the spin with full-speed
	/// turns to approach it.
	/// </summary>
	private const float MaxDuration = 8f;
    #endregion

    #region Unity Attributes
    public GameObject View;
    public GameObject SpinVFX;
    public GameObject StartSpinVFX;
    public tk2dSprite WheelSprite;
    public tk2dSprite WheelTicker;
    public tk2dSprite Dimmer;
    public tk2dUIItem SpinButton;
    public tk2dTextMesh ButtonText;
    public tk2dSprite ButtonColor;

    public AudioSource SpinSound;

    public GameObject WinAnimation;

    public AudioSource DialogSound;
    public tk2dSprite GrandJackpotSlice;

    public GameObject WinDialog;
    public GameObject RegularWinLayer;
    public GameObject JackpotWinLayer;
    public tk2dTextMesh WheelMultiplierText;
    public tk2dTextMesh BetMultiplierText;
    public tk2dTextMesh WinText;
    public tk2dTextMesh WedgeText;
    public tk2dBaseSprite WedgeArt;
    public tk2dTextMesh[] PayoutText;
    #endregion

    #region Member Fields
    private MegaWheelConfig Config;
    private MegaWheelBonusMachine Machine;
    private List<double> SlicePayouts;
    private List<MegaWheelPayout> SlicePayoutsData;

    private double Bet;
    private double[] Payouts;

    private float WheelSliceRads;
    private bool IsSpinning = false;
    private bool IsSlowing = false;
    /// <summary>
    /// Current wheel angle, kept in [0, 2π) by NormalizeRadians and decreased as the wheel turns.
    /// </summary>
    private float RotationInRadians = 0;

    private float Speed;
	private float ElapsedTime;
    private int StopIndex;

    private Resource Reward;

    /// <summary>
    /// Position 500 units below the view's starting spot; ResetWheel parks the view here and
    /// Populate tweens it back up.
    /// </summary>
    private Vector3 WheelLocation;

    /// <summary>
    /// Guards against calling GameOver more than once per spin.
    /// </summary>
    private bool HasFinished;

    /// <summary>
    /// Elapsed spin seconds at which FixedUpdate switches from accelerating or holding to
    /// decelerating.
    /// </summary>
    private float WhenToStopSpinning;
    #endregion

    #region Unity Messages
    private void Start()
    {
        TextAsset config = null;
        // Prefers the latest slot loader's asset bundle and falls back to Resources when no loader
        // exists.
        if (SlotLoader.LatestLoader != null)
        {
            config = (SlotLoader.LatestLoader.Bundle.LoadAsset(this.ConfigName) as TextAsset);
        }
        else
        {
            config = (Resources.Load(this.ConfigName) as TextAsset);
        }
        Stream ConfigStream = new MemoryStream(config.bytes);
        this.Config = MegaWheelConfig.FromFile(ConfigStream);
        this.Machine = new MegaWheelBonusMachine(Config);
        this.StateMachine = new BonusStateMachine(Machine, UserManager.Instance.User, this, this.GameLogic);

        var y = base.gameObject.transform.localPosition.y;
        var x = base.gameObject.transform.localPosition.x;
        var z = base.gameObject.transform.localPosition.z;
        this.WheelLocation = new Vector3(x, y - 500, z);
    }

	void OnEnable()
	{
		// Each time the object is enabled the wheel starts hidden with the start-of-spin effect
		// showing; Populate turns the view back on.
		View.SetActive(false);
		StartSpinVFX.SetActive(true);
	}

    private void SpinButton_OnClick()
    {
        // The handler removes itself so each round allows one spin; Init subscribes it again for
        // the next round.
        SpinButton.OnClick -= SpinButton_OnClick;

        // distance to stop index(coaster arrow) on the wheel
        var distanceToStopTheWheel = TwoPI - ((StopIndex) * WheelSliceRads);

        // distance to travel while wheel is spinning at full speed
        var distanceToTravel = Mathf.Abs(distanceToStopTheWheel - RotationInRadians);

		// With these constants, acceleration takes about 33.3 steps and 1.67 radians and
		// deceleration 250 steps and 12.5 radians, so the loop below grows the distance past
		// 14.17. For StopIndex 0 from rotation 0, 2π grows to 6π ≈ 18.85, leaving 4.68 radians,
		// about 47 steps at full speed.
		var accelerationSteps = MaxSpeed / Acceleration; // frames to accelerate to full speed
		var decelerationSteps = MaxSpeed / Deceleration;  // frames to decelerate to a stop;

		// distance it takes to accelerate
		var accelerationRange = (accelerationSteps * MaxSpeed) / 2f;

		// distance it takes to decelerate
		var decelerationRange = (decelerationSteps * MaxSpeed) / 2f;

		// distance between accleration and decleration
		while (distanceToTravel - accelerationRange - decelerationRange <= 0)
		{
			// keep adding around 2pi to distanceToTravel until the wheel can travel the full distance at max speed
			distanceToTravel += TwoPI;
		}

		// distance that occurs during steady state (full) speed
		var distanceMaxSpeed = distanceToTravel - accelerationRange - decelerationRange;

		// time it takes to travel that distance
		var maxSpeedDuration = distanceMaxSpeed / MaxSpeed;

		// estimated duration for the spin
		var estimatedDuration = maxSpeedDuration + accelerationSteps + decelerationSteps;

		// estimated duration in seconds (for fixed update)
		var estimatedDurationInSeconds = estimatedDuration * Time.fixedDeltaTime;

		// time left over after taking the estimated duration (for holding)
		var timeLeftOver = MaxDuration - estimatedDurationInSeconds;

		// seconds one full rotation takes at full speed using the fixed update rate
		var secondsPerRotation = (TwoPI / MaxSpeed) * Time.fixedDeltaTime;

		// calculate the number of MaxSpeed rotations possible with the leftover time
		var numMaxes = Mathf.Floor(timeLeftOver / secondsPerRotation);

		// Example at a 0.02 s fixed step: the 330 planned steps take 6.60 s, leaving 1.40 s of the
		// 8 s budget; a turn at top speed takes 1.26 s, so one whole turn is added, which leaves
		// the landing angle unchanged.
		var holdTime = 0f;
		if (numMaxes > 0)
		{
			holdTime = secondsPerRotation * numMaxes;
		}
		var whenToStopSpinning = estimatedDurationInSeconds + holdTime;
		// FixedUpdate only needs the moment to start slowing, so the deceleration time is taken
		// off: in the example 6.60 + 1.26 − 5.00 = 2.86 s.
		whenToStopSpinning -= decelerationSteps * Time.fixedDeltaTime;

		// Warns when the planned spin, in seconds, runs past MaxDuration.
		if (estimatedDurationInSeconds + holdTime > MaxDuration)
		{
			Debug.Log("MT - We have a problem: " + (estimatedDurationInSeconds + holdTime));
		}

		WhenToStopSpinning = whenToStopSpinning;

		Debug.Log("Distance to Travel" + distanceToStopTheWheel);

        IsSpinning = true;
        this.SpinVFX.SetActive(true);
        this.StartSpinVFX.SetActive(false);

        ButtonText.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
        this.SpinSound.gameObject.SetActive(true);
        SlotsAudioManager.Instance.Play(SpinSound);
        this.HasFinished = false;
    }

    private void FixedUpdate()
    {
        if (IsSpinning)
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so ElapsedTime advances
            // in the units the click handler planned with.
            var deltaTime = Time.deltaTime;
			ElapsedTime += deltaTime;
            if (!IsSlowing)
            {
                // The match window is one fixed step either side of the target; once set,
                // IsSlowing stays true until ResetWheel.
                if (Mathf.Abs(WhenToStopSpinning - ElapsedTime) <= Time.fixedDeltaTime)
                {
                    IsSlowing = true;
                    Debug.Log("Slowing");
                }
                else
                {
                    Debug.Log(ElapsedTime + " looking for " + WhenToStopSpinning);
                }
            }
            if (IsSlowing)
            {
                Speed -= Deceleration;
            }
            else
            {
                Speed += Acceleration;
            }

            // Clamping keeps Speed in [0, MaxSpeed], so it holds at 0.1 and, after slowing, stops
            // at exactly 0 instead of turning the wheel back.
            if (Speed < 0)
            {
                Speed = 0;
            }
            else if (Speed > MaxSpeed)
            {
                Speed = MaxSpeed;
            }

            RotationInRadians = NormalizeRadians(RotationInRadians - Speed);
            WheelSprite.transform.localRotation = Quaternion.AngleAxis((RotationInRadians * Mathf.Rad2Deg), Vector3.forward);

            // The stop test reads the speed after this step's change; reaching zero ends the spin
            // and passes the reward count to GameOver.
            if (Speed == 0f && !HasFinished)
            {
                HasFinished = true;
                Debug.Log("MT - Stopped at speed: " + Speed + " with fixed update time of " + Time.deltaTime);
                IsSpinning = false;
				GameOver(this.Reward.Count);
            }
        }
    }

    /// <summary>
    /// Wraps an angle into [0, 2π) by whole turns: −0.1 becomes about 6.183 and 7.0 about 0.717;
    /// zero is returned unchanged.
    /// </summary>
    private float NormalizeRadians(float rads)
    {
        if (rads < 0)
        {
            while (rads < 0)
            {
                rads += TwoPI;
            }
        }
        else if (rads > 0)
        {
            while (rads >= TwoPI)
            {
                rads -= TwoPI;
            }
        }
        return rads;
    }
    #endregion

    #region Member Methods
    private void ResetWheel()
    {

        // Clears spin state and parks the view below the screen with dimmer and button fully
        // transparent, ready for Populate to tween them in.
        IsSpinning = IsSlowing = false;
		ElapsedTime = 0f;
        this.Speed = 0;
        this.RotationInRadians = 0;
        WheelSprite.transform.localRotation = Quaternion.AngleAxis((RotationInRadians * Mathf.Rad2Deg), Vector3.forward);
        this.gameObject.transform.localPosition = WheelLocation;
        this.Dimmer.color = new Color(0, 0, 0, 0);
        this.ButtonText.color = new Color(1.0f, 1.0f, 1.0f, 0);
        this.ButtonColor.color = new Color(1.0f, 1.0f, 1.0f, 0);
        this.SpinVFX.SetActive(false);
        this.WinDialog.SetActive(false);
        // The dialog is pushed 7 units back in z and GameOver's tween brings it forward by the
        // same 7, so the offset balances each round.
        this.WinDialog.transform.localPosition += new Vector3(0, 0, -7);
    }

    public void Populate(List<double> slicePayouts, double bet)
    {
        this.Payouts = slicePayouts.ToArray();
        // With 8 payouts each slice spans π/4 ≈ 0.785 radians.
        this.WheelSliceRads = TwoPI / slicePayouts.Count;

        // A mismatch is only logged; the loop covers the smaller of the two counts.
        if (slicePayouts.Count != this.PayoutText.Length)
        {
            Debug.LogError("MegaWheel Config defines " + slicePayouts.Count + " items on the wheel but the wheel prefab has " + PayoutText.Length + " Payout Textfields");
        }

        var offset = this.WheelSliceRads / 2;
        float radians = 0.0f;

        if (this.GrandJackpotSlice != null) { this.GrandJackpotSlice.gameObject.SetActive(false); }

        //set payouts
        for (int i = 0; i < this.PayoutText.Length && i < slicePayouts.Count; ++i)
        {
            // Labels sit mid-slice, measured clockwise from the top (sin gives x, cos gives y);
            // with 8 slices label 0 at 0.393 radians lands near (0.99, 2.40), turned −22.5°.
            radians = (i * this.WheelSliceRads) + offset;
            this.PayoutText[i].transform.localPosition = new Vector3(SymbolDistance * Mathf.Sin(radians), SymbolDistance * Mathf.Cos(radians), -0.0001f);
            this.PayoutText[i].transform.localRotation = Quaternion.AngleAxis(-1f * (radians * Mathf.Rad2Deg), Vector3.forward);

            // Fix the localeulerAngles which are super gimbaled out.
            var tempEA = this.PayoutText[i].transform.localEulerAngles;
            this.PayoutText[i].transform.localEulerAngles = new Vector3(tempEA.x, tempEA.y, tempEA.z);
            // The multiplier is payout divided by bet, one character per line: 250 on a bet of 10
            // becomes "2\n5".
            var preNum = (slicePayouts[i] / bet).ToString();
            var multiplier = string.Empty;

            multiplier += preNum[0];
            for(int j =1; j < preNum.Length; j++)
            {
                multiplier += "\n";
                multiplier += preNum[j];
            }

            ProgressiveJackpotConfig grandJackpotConfig = GameConfig.Instance.GetProgressiveConfigForMachine(this.Config.Name);
            MegaWheelPayout megaWheelPayout = Config.Payouts[i];

            // Config.Payouts shares the index i; the grand jackpot art shows if any such slice is
            // GrandJackpot and Bet, set by Init beforehand, meets the machine's progressive
            // minimum.
            if (this.GrandJackpotSlice != null && megaWheelPayout.JackpotType == "GrandJackpot" && this.Bet >= grandJackpotConfig.MinBet)
            {
                this.GrandJackpotSlice.gameObject.SetActive(true);
            }

            this.PayoutText[i].text = multiplier;
        }

        this.View.SetActive(true);
        // The view rises 500 units back to the spot recorded in Start while the dimmer fades to
        // 80% black; the button fades in after that first second.
        HOTween.To(this.gameObject.transform, 1.0f, new TweenParms().Prop("localPosition", this.gameObject.transform.localPosition + new Vector3(0, 500, 0 )));
        HOTween.To(this.Dimmer, 1.0f, new TweenParms().Prop("color", new Color(0,0,0, 0.8f)));
        HOTween.To(this.ButtonText, 1.0f, new TweenParms().Prop("color", new Color(1.0f, 1.0f, 1.0f, 1.0f)).Delay(1.0f));
        HOTween.To(this.ButtonColor, 1.0f, new TweenParms().Prop("color", new Color(1.0f, 1.0f, 1.0f, 1.0f)).Delay(1.0f));
        
        
    }
    #endregion

    #region IView Interface
    public void Init(int index, Resource winnings, List<double> slicePayouts, double bet)
    {
        // Bet and StopIndex must be set before Populate and the spin read them, and ResetWheel
        // must park the view before Populate tweens it up.
        this.StopIndex = index;
        this.Reward = winnings;
        this.SlicePayouts = slicePayouts;
        this.Bet = bet;
        this.ResetWheel();

        if (this.SpinButton != null)
        {
            this.SpinButton.OnClick += this.SpinButton_OnClick;
        }

        this.Populate(slicePayouts, bet);
    }

    public void Reset()
    {
    }

	public void GameOver(double amount)
	{
		// Background audio fades over 2 seconds; the dialog appears 1.5 seconds later and
		// OnComplete follows 4 seconds after that.
		this.SpinSound.Stop();
		var gameLogic = FindObjectOfType(typeof(GameLogic)) as GameLogic; 
		gameLogic.FadeBGAudioToZero(2);

		if (WinAnimation != null)
		{
			GameObject.Instantiate(WinAnimation);
		}

		Sequence seq = new Sequence();
		seq.AppendInterval(1.5f);
		seq.AppendCallback(() =>
		                   {
			                   // The landed slice's config entry picks the jackpot or regular
			                   // layer with the same GrandJackpot and minimum-bet test as
			                   // Populate.
			                   var megaWheelPayout = Config.Payouts[StopIndex];      
			                   this.WinDialog.SetActive(true);
			HOTween.To(this.WinDialog.transform, 1.0f, new TweenParms().Prop("localPosition", this.WinDialog.transform.localPosition + new Vector3(0, 0, 7)));
			this.WinText.text = amount.ToString();
			ProgressiveJackpotConfig grandJackpotConfig = GameConfig.Instance.GetProgressiveConfigForMachine(this.Config.Name);
			if (megaWheelPayout.JackpotType == "GrandJackpot" && this.Bet >= grandJackpotConfig.MinBet)
			{
				this.RegularWinLayer.SetActive (false);
				this.JackpotWinLayer.SetActive (true);
			}
			else
			{
				this.RegularWinLayer.SetActive (true);
				this.JackpotWinLayer.SetActive (false);
				this.WheelMultiplierText.text = (amount / this.Bet).ToString();
				this.BetMultiplierText.text = this.Bet.ToString();

				var newNumberString = (amount / this.Bet).ToString();
				var transformedMultiplier = string.Empty;

				transformedMultiplier += newNumberString[0];
				for(int j = 1; j < newNumberString.Length; j++)
				{
					transformedMultiplier += "\n";
					transformedMultiplier += newNumberString[j];
				}

				this.WedgeText.text = transformedMultiplier;
				
				// Colours are four colon-separated 0–255 values parsed with the invariant culture;
				// "255:128:0:255" gives (1, 0.502, 0, 1).
				String[] textColorComponents = megaWheelPayout.TextColor.Split(':');
				float textColorR = float.Parse(textColorComponents[0], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
				float textColorG = float.Parse(textColorComponents[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
				float textColorB = float.Parse(textColorComponents[2], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
				float textColorA = float.Parse(textColorComponents[3], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
				this.WedgeText.color = new Color(textColorR / 255f, textColorG / 255f, textColorB / 255f, textColorA / 255f);

				String[] wedgeColorComponents = megaWheelPayout.WedgeColor.Split(':');
				float wedgeColorR = float.Parse(wedgeColorComponents[0], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
				float wedgeColorG = float.Parse(wedgeColorComponents[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
				float wedgeColorB = float.Parse(wedgeColorComponents[2], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
				float wedgeColorA = float.Parse(wedgeColorComponents[3], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
				this.WedgeArt.color = new Color(wedgeColorR / 255f, wedgeColorG / 255f, wedgeColorB / 255f, wedgeColorA / 255f);
			}
			if (this.DialogSound != null)
			{
				this.DialogSound.gameObject.SetActive(true);
				SlotsAudioManager.Instance.Play(this.DialogSound);
			}
		});
		seq.AppendInterval(4f);
		seq.AppendCallback(() =>
			                   {
			if (this.OnComplete != null)
			{
				this.OnComplete();
			}
		});

		seq.Play();
	}
    #endregion

    #region Events
    public event Action OnComplete;
    #endregion

    #region Helpers
    /// <summary>
    /// Raises the complete event in a safe way and prevents NullReferenceExceptions occurring
    /// </summary>
    protected void RaiseComplete()
    {
        // make copy of event to make sure threads don't change it's value.
        Action handler = this.OnComplete;

        if (handler != null)
        {
            handler();
        }
    }
    #endregion
}
