using System;
using UnityEngine;

/// <summary>
/// The carousel's cross-promotion card: shows the promotion's carousel image and hands the promotion
/// (Config) on through OnClick when the card is clicked.
/// </summary>
public class CarouselCrossPromoLogic : MonoBehaviour
{
	public tk2dSprite Image;
	public tk2dUIItem Button;

	public CrossPromotion Config { get; set; }

	public event Action<CrossPromotion> OnClick;

	private void Start()
	{
		Button.OnClick += () =>
		{
			if (OnClick != null)
			{
				OnClick(Config);
			}
		};
	}

	public void SetTexture(Texture2D texture)
	{
		SpriteTexture.Show(Image, texture);
	}
}
