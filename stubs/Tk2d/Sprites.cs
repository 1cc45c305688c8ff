// Stand-in for 2D Toolkit (tk2d) sprites and sprite collections: they keep the state the game sets
// (sprite name, colour, scale, size); nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Common sprite state; bounds are one unit times scale, centred on the transform position.</summary>
[RequireComponent(typeof(Renderer)), RequireComponent(typeof(MeshFilter))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public int SortingOrder;

	public tk2dSpriteCollectionData Collection { get; private set; }

	public string CurrentSpriteName { get; private set; }

	public bool SetSprite(string spriteName)
	{
		return SetSprite(Collection, spriteName);
	}

	/// <summary>Shows the named sprite; a name the collection lacks is reported and changes nothing.</summary>
	public bool SetSprite(tk2dSpriteCollectionData collection, string spriteName)
	{
		if (collection != null && collection.GetSpriteIdByName(spriteName) < 0)
		{
			Debug.LogError("SetSprite - sprite " + spriteName + " not found in collection " + collection.name);
			return false;
		}
		Collection = collection;
		CurrentSpriteName = spriteName;
		return true;
	}

	void Awake()
	{
		GetComponent<Renderer>().BoundsSource = GetBounds;
	}

	public Bounds GetBounds()
	{
		return new Bounds(transform.position, new Vector3(scale.x, scale.y, 0f));
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

/// <summary>A nine-sliced sprite with its size in pixels.</summary>
public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(50f, 50f);
}

/// <summary>A sprite showing only the ClipRect part (0..1 of its width and height).</summary>
public class tk2dClippedSprite : tk2dBaseSprite
{
	public Rect ClipRect = new Rect(0f, 0f, 1f, 1f);
}

/// <summary>A sprite collection: the names of its sprites, index = sprite id.</summary>
public class tk2dSpriteCollectionData : MonoBehaviour
{
	public List<string> SpriteNames = new List<string>();

	public int GetSpriteIdByName(string spriteName)
	{
		return SpriteNames.IndexOf(spriteName);
	}

	/// <summary>Makes a collection (on a new object) with one sprite per name, cut from the texture.</summary>
	public static tk2dSpriteCollectionData CreateFromTexture(Texture2D texture, tk2dSpriteCollectionSize size, string[] names, Rect[] regions, Vector2[] anchors)
	{
		var data = new GameObject("SpriteCollection").AddComponent<tk2dSpriteCollectionData>();
		data.SpriteNames.AddRange(names);
		return data;
	}
}

public class tk2dSpriteCollectionSize
{
	public static tk2dSpriteCollectionSize Default()
	{
		return new tk2dSpriteCollectionSize();
	}
}
