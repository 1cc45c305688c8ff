using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the entries of the valid multi promo (their preloaded images), one button each; unused
/// buttons hide. A click opens that entry's link, logs it and closes the dialog.
/// </summary>
public class MultiPromoDialog : DialogView
{
	public List<tk2dUIItem> EntryButtons;
	public List<tk2dSprite> EntryImages;
	public tk2dUIItem CloseButton;

	private void Start()
	{
		CloseButton.OnClick += Close;

		List<MultiPromoEntry> entries = MultiPromoConfig.Instance.ValidMultiPromo.Entries;
		for (int i = 0; i < EntryButtons.Count; i++)
		{
			EntryButtons[i].gameObject.SetActive(i < entries.Count);
			EntryImages[i].gameObject.SetActive(i < entries.Count);
			if (i >= entries.Count)
			{
				continue;
			}

			MultiPromoEntry entry = entries[i];
			Texture2D image = MultiPromoConfig.Instance.GetImage(entry.ImageURL);
			if (image != null)
			{
				SpriteTexture.Show(EntryImages[i], image);
			}

			EntryButtons[i].OnClick += () =>
			{
				StatsManager.Instance.LogEvent("MultiPromoClick", new Dictionary<string, object> { { "promoID", entry.ID } });
				Application.OpenURL(entry.LinkURL);
				Close();
			};
		}
	}
}
