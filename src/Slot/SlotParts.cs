using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The kinds of big win banner; each logs its own heartbeat stat.
/// </summary>
public enum BigWinType
{
	BigWin,
	MegaWin,
	EpicWin,
	FiveOfAKind
}

/// <summary>
/// Marks an object of the big win screen that flashes with it (listed in BigWin.Flashers).
/// </summary>
public class Flasher : MonoBehaviour
{
}

/// <summary>
/// A help dialog row: its text and its (clippable) sprite.
/// </summary>
public class LoadingPanelEntry : MonoBehaviour
{
	public tk2dTextMesh Text;
	public tk2dClippedSprite Sprite;
}

/// <summary>
/// Plays one of its clips when something hits its object; hits closer together than MinInterval
/// stay silent unless forced.
/// </summary>
public class PachinkoHitSound : MonoBehaviour
{
	public List<AudioClip> Clips = new List<AudioClip>();
	public float MinInterval = 0.05f;
	private float lastHit = float.NegativeInfinity;

	public void Hit(bool force)
	{
		if (!force && Time.time - this.lastHit < this.MinInterval)
		{
			return;
		}
		this.lastHit = Time.time;
		SlotsAudioManager.Instance.PlayFromSet(this.Clips);
	}
}

/// <summary>
/// A pachinko peg: counts its hits; a peg with a Multiplier above 1 raises the ball's multiplier.
/// </summary>
public class PachinkoPeg : MonoBehaviour
{
	public int Multiplier = 1;
	public int Hits;
}

/// <summary>
/// A pachinko bucket: pays its Payout times the ball's multiplier times the bet.
/// </summary>
public class PachinkoBucketArea : MonoBehaviour
{
	public double Payout;
}

/// <summary>
/// The pachinko bonus board: pegs ring and may raise a ball's multiplier, buckets score the ball,
/// show its win above it and remove it.
/// </summary>
public class PachinkoBonusView : BonusView
{
	public double Bet = 1;
	public double TotalWin { get; private set; }

	public void PegHit(PachinkoBall ball, PachinkoPeg peg)
	{
		peg.Hits++;
		PachinkoHitSound sound = peg.GetComponent<PachinkoHitSound>();
		if (sound != null)
		{
			sound.Hit(false);
		}
		if (peg.Multiplier > ball.Multiplier)
		{
			ball.setMultiplier(peg.Multiplier);
		}
	}

	public void BucketHit(PachinkoBall ball, PachinkoBucketArea bucket)
	{
		double win = bucket.Payout * ball.Multiplier * this.Bet;
		this.TotalWin += win;
		PachinkoHitSound sound = bucket.GetComponent<PachinkoHitSound>();
		if (sound != null)
		{
			sound.Hit(true);
		}
		ball.FireText("+" + Util.CreditFormat(win));
		ball.Expire();
		Destroy(ball.gameObject);
	}
}
