/*
 * Fills one row of the VIP tier table from a VIPTier, writing icon, name, point threshold and
 * bonuses into whichever display fields are assigned.
 */
using UnityEngine;

public class VIPInfoLine : MonoBehaviour
{
	public tk2dSprite Icon;
	public tk2dTextMesh LevelName;
	public tk2dTextMesh PointsRequiredText;
	public tk2dTextMesh CreditBonusText;
	public tk2dTextMesh DailyBonusText;
	public GameObject BackingHighlight;

	public void Populate (VIPTier tier)
	{
		if (Icon != null)
			Icon.SetSprite(tier.Name);
		if (LevelName != null)
			LevelName.text = string.Format("{0}", tier.Name);
		if (PointsRequiredText != null)
			PointsRequiredText.text = string.Format("{0:n0}", tier.PointRequirement);
		// p0 multiplies by 100 with no decimals, so a bonus of 0.25 reads as +25%.
		if (CreditBonusText != null)
			CreditBonusText.text = string.Format("+{0:p0}", tier.CreditBonusPercent);
		if (DailyBonusText != null)
			DailyBonusText.text = string.Format("+{0:p0}", tier.DailyBonusPercent);
	}
}
