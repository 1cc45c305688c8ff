using System;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// What a bonus round view offers its BonusStateMachine.
/// </summary>
public interface IBonusView
{
	void Init(int index, Resource winnings, List<double> slicePayouts, double bet);
	void Reset();
	void GameOver(double amount);
	event Action OnComplete;
}

/// <summary>
/// Base of the bonus round views: the name of its data file, its state machine and the slot's logic.
/// </summary>
public abstract class BonusView : MonoBehaviour
{
	public string ConfigName;
	public GameLogic GameLogic;
	public BonusStateMachine StateMachine { get; set; }
}

/// <summary>
/// The slot game's logic as the shared screens see it: it owns the background music and fades it.
/// </summary>
public class GameLogic : MonoBehaviour
{
	public AudioSource BGAudio;
	public float BGVolume = 1f;

	public void FadeBGAudioToZero(float time)
	{
		HOTween.To(this.BGAudio, time, "volume", 0f);
	}

	public void RestoreBGAudio(float time)
	{
		HOTween.To(this.BGAudio, time, "volume", this.BGVolume);
	}
}
