/*
 * Drives two VIP panels: an intro whose banner text goes to both labels, and a main view that
 * finds the player's tier from the tier list and point total. It then shows name, points and
 * icons, sizes a progress bar toward the next tier and fills one info line per tier.
 */
using System;
using UnityEngine;

[System.Serializable]
public class VIPIntroView
{
	public GameObject View;
	public tk2dTextMesh BannerText1;
	public tk2dTextMesh BannerText2;
	public tk2dUIItem ContinueButton;

	public void Show(bool visible)
	{
		if (View != null)
			View.SetActive(visible);
	}

	public string BannerText 
	{
		set 
		{
			if (BannerText1 != null)
				BannerText1.text = value;
			if (BannerText2 != null)
				BannerText2.text = value;
		}
	}
}

[System.Serializable]
public class VIPMainView
{
	public GameObject View;
	public tk2dTextMesh LevelName;
	public tk2dTextMesh PointsText;
	public tk2dSprite CurrentLevelIcon; 
	public tk2dSprite NextLevelIcon;
	public tk2dClippedSprite ProgressBarSprite;
	public VIPInfoLine[] Lines;

	public GameObject ExclusiveContentColumn;

	public void Show(bool visible)
	{
		if (View != null)
			View.SetActive(visible);
	}

	

	public void Populate (VIPTier[] tiers, double vipPoints)
	{
		// Tiers are taken as sorted by rising requirement. The current tier is the one before the
		// first tier whose requirement exceeds the points, or else the last. With requirements 0,
		// 1000, 5000 and 2500 points, index 1 is chosen.
		var currentIndex = tiers.Length - 1;
		for (int i = 1; i < tiers.Length; i++){
			if (vipPoints < tiers[i].PointRequirement) {
				currentIndex = i - 1;
				break;
			}
		}

		var nextIndex = currentIndex + 1;
		// At the top tier the next tier is the current one, so delta is 0 and the bar stays full.
		if (nextIndex >= tiers.Length)
			nextIndex = tiers.Length - 1;

		var level = tiers[currentIndex];
		var nextLevel = tiers[nextIndex];

		if (LevelName != null) LevelName.text = string.Format("{0} Member", level.Name);
		if (PointsText != null) PointsText.text = string.Format("{0:n0} VIP Points", vipPoints);
		if (CurrentLevelIcon != null) CurrentLevelIcon.SetSprite(level.Name);
		if (NextLevelIcon != null) NextLevelIcon.SetSprite(nextLevel.Name);
		if (ProgressBarSprite != null)
		{
			var delta = nextLevel.PointRequirement - level.PointRequirement;
			var progress = 1.0f;

			if (delta != 0) {
				// This is the fraction of the way through the current tier, used as the clip
				// width: (2500 - 1000) / 4000 = 0.375.
				progress = (float)((int)vipPoints - level.PointRequirement) / delta;
			}

			var rect = ProgressBarSprite.ClipRect;
			rect.width = progress;
			ProgressBarSprite.ClipRect = rect;
		}

		for (int i = 0; i < Lines.Length; i++) 
		{
			// Rows past the tier count are hidden, and only the current tier's row is highlighted.
			if (i < tiers.Length) {
				Lines[i].Populate(tiers[i]);
				if (Lines[i].BackingHighlight != null)
				{
					Lines[i].BackingHighlight.SetActive(i == currentIndex);
				}
			}
			else {
				Lines[i].gameObject.SetActive(false);
			}
		}

		if (ExclusiveContentColumn != null)
		{
			var experiment = UserManager.Instance.GetExperiment("VIP");
			// The column shows only when the VIP experiment value is 2.
			ExclusiveContentColumn.SetActive(experiment == 2);
		}
	}
}
