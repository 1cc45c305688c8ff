/*
 * Plays the celebration for a large win. FireBigWin logs a heartbeat stat for the type, stores the
 * type, duration and hit callback, and starts BigWinAnimation by name. The coroutine hides all
 * four banners and drops in Big or FiveOfAKind. For Mega and Epic it swaps in the next banner
 * after timed waits while a roll-up music loop plays. Each drop punches WinningText's scale and
 * shader flash through WinningTextFlash. Near the end of AnimTime the text flashes again and
 * ClearSprites removes the final banner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class BigWin : MonoBehaviour
{
	public tk2dSprite Big;
	public tk2dSprite Epic;
	public tk2dSprite Mega;
	public tk2dSprite FiveOfAKind;
    public tk2dTextMesh WinningText;
	public List<AudioClip> BigAudio;
	public List<AudioClip> MegaAudio;
	public List<AudioClip> EpicAudio;
	public List<AudioClip> FiveOfAKindAudio;
	public event Action OnShakeScreen;
	public event Action<float> OnMusicPlayed;
	public event Action OnAnimationHit;

	public BigWinType WinType;
    public float AnimTime;
    public GameObject BigWinExplosion;

    private float winningTextFlash = 0;

	private Action ActionOnHit;

	/// <summary>
	/// Resets the sprite to transparent, full size and y 450, so a banner already shrunk and moved
	/// by ClearSprite can drop again. Over 0.25 s it falls to y 330 and fades in. At that landing
	/// moment actionOnHit fires, the text swells to scale 25 and then eases back to 20 by 0.625 s,
	/// and the flash rises to 0.5 and returns to 0.
	/// </summary>
	public void DropSpriteAndFlashNumbers(tk2dSprite toDrop, Action actionOnHit)
	{
		toDrop.gameObject.SetActive(true);
		toDrop.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		toDrop.transform.localScale = new Vector3(1, 1, 1);
		toDrop.transform.localPosition = new Vector3(0, 450, 0);

        Sequence seq = new Sequence();
        
        seq.Insert(0.25f, HOTween.To(WinningText, 0.125f, new TweenParms().Prop("scale", new Vector3(25f, 25f, 25f)).Ease(EaseType.EaseOutCirc)));
		seq.Insert(0.375f, HOTween.To(WinningText, 0.25f, new TweenParms().Prop("scale", new Vector3(20f, 20f, 20f)).Ease(EaseType.EaseInCirc)));        
        
		seq.Insert(0.00f, HOTween.To(toDrop.transform, 0.25f, new TweenParms().Prop("localPosition", new Vector3(0, 330, 0)).Ease(EaseType.EaseInBack)));
        seq.Insert(0.00f, HOTween.To(toDrop, 0.25f, new TweenParms().Prop("color", Color.white).Ease(EaseType.EaseInBack)));
        
        seq.Insert(0.25f, HOTween.To(this, 0.125f, new TweenParms().Prop("WinningTextFlash", 0.50f).Ease(EaseType.EaseOutCirc)));
        seq.Insert(0.375f, HOTween.To(this, 0.25f, new TweenParms().Prop("WinningTextFlash", 0).Ease(EaseType.EaseInCirc)));
        
        if (actionOnHit != null)
        {
            seq.InsertCallback(0.25f, () => actionOnHit());
        }
        seq.Play();
	}
	
	public void ClearSprite(tk2dSprite toClear)
	{
		// The three 0.5 s tweens run in parallel: fade to clear alpha, shrink to 0.1, and slide to
		// (120, 50). Only the fade's completion deactivates the object.
		HOTween.To(toClear, 0.5f, new TweenParms().Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)).OnComplete(() => { toClear.gameObject.SetActive(false); }));
		HOTween.To(toClear.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(0.1f, 0.1f, 0.1f)));
		HOTween.To(toClear.transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(120f, 50f, 0)));
	}

	public List<Flasher> Flashers;

    // Getter/Setter that syncs up to renderer 
    public float WinningTextFlash
    {
        get
        {
            return this.winningTextFlash;
        }

        // HOTween finds this property by the string "WinningTextFlash", so renaming it breaks the
        // flash tweens. Each tween step writes the value to the material's _Amount parameter.
        set
        {
            this.winningTextFlash = value;

            this.WinningText.GetComponent<Renderer>().material.SetFloat("_Amount", value);
        }
    }

	public void FireBigWin(float time, BigWinType type, Action actionOnHit)
	{
		switch (type)
		{
			case BigWinType.BigWin:
				StatsManager.Instance.AppendHeartbeatStatsData("BigWin", string.Empty, 1);
				break;
			case BigWinType.MegaWin:
				StatsManager.Instance.AppendHeartbeatStatsData("MegaWin", string.Empty, 1);
				break;
			case BigWinType.EpicWin:
				StatsManager.Instance.AppendHeartbeatStatsData("EpicWin", string.Empty, 1);
				break;
			case BigWinType.FiveOfAKind:
                StatsManager.Instance.AppendHeartbeatStatsData("5OfAKind", string.Empty, 1);
				break;
		}

		WinType = type;
		AnimTime = time;
		ActionOnHit = actionOnHit;
		// Started by string so that CancelBigWin's StopCoroutine("BigWinAnimation") can reach it,
		// since stopping by name only affects coroutines started by name.
		StartCoroutine("BigWinAnimation");
	}
	
	public IEnumerator BigWinAnimation()
	{        
        float timePassed = 0;
        float travelTime = 0.25f;
		
		List<tk2dSprite> sprites = new List<tk2dSprite>() {Big, Epic, Mega, FiveOfAKind };
		foreach (tk2dSprite sprite in sprites)
		{
			sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			sprite.gameObject.SetActive(false);
		}

		if(WinType == BigWinType.FiveOfAKind)
		{
			SlotsAudioManager.Instance.PlayFromSet(FiveOfAKindAudio);
            
			DropSpriteAndFlashNumbers(FiveOfAKind, ActionOnHit);
		}
		else
		{
			DropSpriteAndFlashNumbers(Big, ActionOnHit);
			SlotsAudioManager.Instance.PlayFromSet(BigAudio);

		    if(WinType == BigWinType.MegaWin || WinType == BigWinType.EpicWin)
			{
			    AudioClip rollup = Resources.Load("Audio/CreditRoll_MusicLoop") as AudioClip;
			    float length = SlotsAudioManager.Instance.Play(rollup, 1.0f, 0, AnimTime - 1.0f);
			    if (OnMusicPlayed != null)
			    {
			        OnMusicPlayed(length);
			    }

			    // Stage timing example with AnimTime 9: Mega waits 9/2 - 0.5 = 4 s before swapping
			    // in its banner. Epic waits 9/3 - 0.5 = 2.5 s here and another 2.5 s below, so
			    // Mega lands at 2.5 s and Epic at 5 s.
			    float baseTime = 0;
				if (WinType == BigWinType.MegaWin)
				{
					baseTime = (AnimTime / 2) - travelTime * 2;
				}
				else
				{
					baseTime = (AnimTime / 3) - travelTime * 2;
				}
				
				yield return new WaitForSeconds(baseTime);
				timePassed += baseTime;
                
				ClearSprite(Big);
				DropSpriteAndFlashNumbers(Mega, ActionOnHit);	
				SlotsAudioManager.Instance.PlayFromSet(MegaAudio);
			}
			
			if(WinType == BigWinType.EpicWin)
			{
				float baseTime = (AnimTime / 3) - travelTime * 2;
				
				yield return new WaitForSeconds(baseTime);
				timePassed += baseTime;
                
				ClearSprite(Mega);
				DropSpriteAndFlashNumbers(Epic, ActionOnHit);
				SlotsAudioManager.Instance.PlayFromSet(EpicAudio);
			}
		}
        
		// Waits out AnimTime minus one second, less the time already spent in timePassed. For Epic
		// with AnimTime 9 that is 8 - 5 = 3 s, so the final flash starts at 8 s and ClearSprites
		// runs at 8.5 s.
		yield return new WaitForSeconds((AnimTime - 0.5f - 0.5f) - timePassed);

        Sequence seq = new Sequence();
        seq.Insert(0.00f, HOTween.To(this, 0.125f, new TweenParms().Prop("WinningTextFlash", 0.50f).Ease(EaseType.EaseOutCirc)));
        seq.Insert(0.125f, HOTween.To(this, 0.25f, new TweenParms().Prop("WinningTextFlash", 0).Ease(EaseType.EaseInCirc)));
        seq.Play();
        
        yield return new WaitForSeconds(0.5f);
        ClearSprites();
	}

	public void ClearSprites()
	{
		// Only the final stage's banner is cleared here; earlier Big and Mega banners were cleared
		// as the animation advanced.
		switch (WinType)
		{
			case BigWinType.FiveOfAKind:
				ClearSprite(FiveOfAKind);
				break;
			case BigWinType.BigWin:
				ClearSprite(Big);
				break;
			case BigWinType.MegaWin:
				ClearSprite(Mega);
				break;
			case BigWinType.EpicWin:
				ClearSprite(Epic);
				break;
		}
	}
	
	public void RaiseShake()
	{
		// Copying the event to a local first means a handler removed between the check and the
		// call cannot cause a null invocation.
		var toReceive = OnShakeScreen;
		if (toReceive != null)
		{
			toReceive();
		}
	}
	
	public void CancelBigWin()
	{
		StopCoroutine("BigWinAnimation");
		
		// Restores full alpha and hides every banner at once, the same reset BigWinAnimation
		// begins with.
		List<tk2dSprite> sprites = new List<tk2dSprite>() {Big, Epic, Mega, FiveOfAKind };
		foreach (tk2dSprite sprite in sprites)
		{
			sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			sprite.gameObject.SetActive(false);
		}
	}
}
