using System;
using UnityEngine;

/// <summary>
/// Base of every dialog. Open shows it. Close on a dialog nested inside another dialog closes the
/// outer one; the outermost dialog is hidden, destroyed and raises Closed (the DialogManager then
/// opens the next queued dialog).
/// </summary>
public class DialogView : MonoBehaviour
{
	public event Action<DialogView> Closed;

	public virtual void Open()
	{
		gameObject.SetActive(true);
	}

	public virtual void Close()
	{
		for (Transform parent = transform.parent; parent != null; parent = parent.parent)
		{
			DialogView outer = parent.GetComponent<DialogView>();
			if (outer != null)
			{
				outer.Close();
				return;
			}
		}

		gameObject.SetActive(false);
		Destroy(gameObject);
		if (Closed != null)
		{
			Closed(this);
		}
	}
}

/// <summary>
/// Shows a whole downloaded texture on a sprite, as a one-sprite collection named "Image".
/// </summary>
internal static class SpriteTexture
{
	public static void Show(tk2dBaseSprite sprite, Texture2D texture)
	{
		tk2dSpriteCollectionData data = tk2dSpriteCollectionData.CreateFromTexture(texture, tk2dSpriteCollectionSize.Default(),
			new string[] { "Image" }, new Rect[] { new Rect(0, 0, texture.width, texture.height) },
			new Vector2[] { new Vector2(texture.width / 2f, texture.height / 2f) });
		sprite.SetSprite(data, "Image");
	}
}
