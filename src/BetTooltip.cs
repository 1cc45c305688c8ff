/*
 * Shows a small pop-up that announces either a diamond gain or a level-up, scaling RootTooltip in
 * and out with HOTween. ShowType is the shared state. The Show methods open the pop-up from
 * Nothing, or swap content by closing first and re-entering from the close tween's callback.
 * Update closes the pop-up once HideAtTime passes. A level-up chains into its diamond reward
 * through DelayedDiamondCall, which Update fires instead of closing.
 */
using System;
using UnityEngine;
using Holoville.HOTween;

public class BetTooltip : MonoBehaviour
{
	private const int ShowDurationSeconds = 3;

	public CenteredText DiamondCenteredText;
	public CenteredText LevelCenteredText;
	public Transform ScaleFrom;
	public GameObject RootTooltip;
	public tk2dTextMesh DiamondText;
	public tk2dTextMesh LevelText;
	/// <summary>
	/// Nothing means either no tooltip is open or the close tween has already begun. CloseAnimation
	/// sets it at once, so a Show call made during the 0.16 s close opens the pop-up again.
	/// </summary>
	private Showing ShowType { get; set; }
	private DateTime HideAtTime { get; set; }
	private Action DelayedDiamondCall;

	private void Awake()
	{
		ShowType = Showing.Nothing;
	}

	private enum Showing
	{
		Nothing,
		Diamonds,
		Level,
	}

	public void Hide()
	{
		if (ShowType == Showing.Nothing)
		{
			return;
		}

		DelayedDiamondCall = null;
		CloseAnimation(null);
	}

	public void ShowDiamonds(double diamondAmount)
	{
		if (ShowType == Showing.Level)
		{
			DelayedDiamondCall = null;
			// For example, ShowDiamonds(250) while a level is shown shrinks the level over 0.16 s.
			// The callback then re-enters with ShowType at Nothing and opens the diamond text.
			CloseAnimation(() => ShowDiamonds(diamondAmount));
			return;
		}

		if (ShowType == Showing.Nothing)
		{
			ShowType = Showing.Diamonds;

			OpenAnimation();
		}

		gameObject.SetActive(true);
		DiamondCenteredText.gameObject.SetActive(true);
		LevelCenteredText.gameObject.SetActive(false);
		
		DiamondText.text = "+" + diamondAmount.CreditFormat();
		DiamondCenteredText.Recenter();
		
		HideAtTime = DateTime.Now + TimeSpan.FromSeconds(ShowDurationSeconds);
	}

	public void ShowLevel(int level, double diamonds)
	{
		if (ShowType == Showing.Diamonds)
		{
			CloseAnimation(() => ShowLevel(level, diamonds));
			return;
		}

		if (ShowType == Showing.Nothing)
		{
			ShowType = Showing.Level;

			OpenAnimation();
		}

		gameObject.SetActive(true);
		DiamondCenteredText.gameObject.SetActive(false);
		LevelCenteredText.gameObject.SetActive(true);
		
		LevelText.text = "Level " + level;
		LevelCenteredText.Recenter();
		
		HideAtTime = DateTime.Now + TimeSpan.FromSeconds(2);
		// The level stays up for 2 s, then Update calls this closure. ShowDiamonds sees Level,
		// closes the pop-up and reopens it with the reward for 3 s.
		DelayedDiamondCall = () => ShowDiamonds(diamonds);
	}

	private void Update()
	{
		if (ShowType == Showing.Nothing)
		{
			return;
		}

		// Scene switching, etc., can cause the calls to Awake() etc. to not function as expected.
		if (RootTooltip == null)
		{
			return;
		}

		if (DateTime.Now >= HideAtTime)
		{
			if (DelayedDiamondCall != null)
			{
				DelayedDiamondCall();
				DelayedDiamondCall = null;
			}
			else
			{
				CloseAnimation(null);
			}
		}
	}

	private void OpenAnimation()
	{
		RootTooltip.transform.localScale = new Vector3(0,0,1);
		HOTween.To(RootTooltip.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(1,1,1)));
	}
	
	private void CloseAnimation(Action onComplete)
	{
		var parms = new TweenParms().Prop("localScale", new Vector3(0, 0, 1));
		if (onComplete != null)
		{
			parms = parms.OnComplete(() => onComplete());
		}
		HOTween.To(RootTooltip.transform, 0.16f, parms);
		ShowType = Showing.Nothing;
	}
}
