using UnityEngine;

/// <summary>
/// Cross-promotion dialog: shows the promotion's dialog image; its button closes it and opens the
/// promotion (tracked) for the placement given to Init.
/// </summary>
public class CrossPromoDialog : DialogView
{
	public static CrossPromotion CrossPromo { get; set; }
	public static Texture2D CrossPromoImage { get; set; }

	public tk2dSprite Image;
	public tk2dUIItem ActionButton;
	public tk2dUIItem CloseButton;

	private string Placement;

	public void Init(string placement)
	{
		Placement = placement;
		if (CrossPromoImage != null)
		{
			SpriteTexture.Show(Image, CrossPromoImage);
		}
	}

	private void Start()
	{
		ActionButton.OnClick += () =>
		{
			Close();
			LobbyBaseBehaviour.TriggerCrossPromo(CrossPromo, Placement);
		};
		CloseButton.OnClick += Close;
	}
}

/// <summary>
/// The out-of-credits dialog's cross promotion: the promotion and its image, loaded by the lobby
/// for the slot screens.
/// </summary>
public class OutOfCreditsDialogXPromo : DialogView
{
	public static CrossPromotion CrossPromo { get; set; }
	public static Texture2D CrossPromoImage { get; set; }
}
