using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The daily bonus wheel: one wedge label per payout around the Wheel, a spin button raising
/// OnSpinClick, and a spin that speeds up (IsStarting), turns until StopAtReward names the wedge,
/// then eases onto that wedge under the pointer at the top and is idle again.
/// </summary>
public class LobbyWheel : MonoBehaviour
{
	private enum SpinState
	{
		Idle,
		Starting,
		Spinning,
		Stopping
	}

	public CreditView CreditView;
	public tk2dUIItem BackToLobbyButton;
	public tk2dUIItem SpinButton;
	public Transform Wheel;
	public float WedgeRadius = 3f;
	public float Speed = 720f;
	public float StartTime = 1f;
	public float StopTime = 3f;

	public event Action<LobbyWheel> OnSpinClick;

	private readonly List<string> Rewards = new List<string>();
	private readonly List<GameObject> Wedges = new List<GameObject>();
	private SpinState State;
	private float StateTime;
	private float Angle;
	private float StopFrom;
	private float StopTo;

	public bool IsStarting
	{
		get { return State == SpinState.Starting; }
	}

	public bool IsIdle
	{
		get { return State == SpinState.Idle; }
	}

	private void Start()
	{
		SpinButton.OnClick += () =>
		{
			if (OnSpinClick != null)
			{
				OnSpinClick(this);
			}
		};
	}

	public void UpdatePayouts(Dictionary<string, double> payouts)
	{
		foreach (GameObject wedge in Wedges)
		{
			Destroy(wedge);
		}
		Wedges.Clear();
		Rewards.Clear();

		foreach (KeyValuePair<string, double> payout in payouts)
		{
			float wedgeAngle = Rewards.Count * 360f / payouts.Count;
			GameObject wedge = new GameObject("Wedge" + Rewards.Count);
			wedge.transform.parent = Wheel;
			wedge.transform.localPosition = new Vector3(Mathf.Sin(wedgeAngle * Mathf.PI / 180f), Mathf.Cos(wedgeAngle * Mathf.PI / 180f), 0f) * WedgeRadius;
			wedge.transform.localEulerAngles = new Vector3(0f, 0f, -wedgeAngle);
			tk2dTextMesh label = wedge.AddComponent<tk2dTextMesh>();
			label.text = Util.CreditFormat(payout.Value);
			label.Commit();

			Rewards.Add(payout.Key);
			Wedges.Add(wedge);
		}
	}

	public void StartSpin()
	{
		State = SpinState.Starting;
		StateTime = 0f;
	}

	/// <summary>
	/// Eases out over StopTime onto the wedge, at least half a StopTime's turn at full speed away,
	/// so the slowdown starts at the spinning speed.
	/// </summary>
	public void StopAtReward(string rewardType)
	{
		float wedgeAngle = Rewards.IndexOf(rewardType) * 360f / Rewards.Count;
		float minimum = Angle + Speed * StopTime / 2f;
		StopFrom = Angle;
		StopTo = wedgeAngle + Mathf.Ceil((minimum - wedgeAngle) / 360f) * 360f;
		State = SpinState.Stopping;
		StateTime = 0f;
	}

	private void Update()
	{
		StateTime += Time.deltaTime;
		switch (State)
		{
			case SpinState.Starting:
				Angle += Speed * Mathf.Min(StateTime / StartTime, 1f) * Time.deltaTime;
				if (StateTime >= StartTime)
				{
					State = SpinState.Spinning;
				}
				break;
			case SpinState.Spinning:
				Angle += Speed * Time.deltaTime;
				break;
			case SpinState.Stopping:
				float t = Mathf.Min(StateTime / StopTime, 1f);
				Angle = StopFrom + (StopTo - StopFrom) * (1f - (1f - t) * (1f - t));
				if (t >= 1f)
				{
					State = SpinState.Idle;
				}
				break;
			default:
				return;
		}

		Wheel.localEulerAngles = new Vector3(0f, 0f, Angle);
	}
}
