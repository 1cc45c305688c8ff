/*
 * Shifts Holder sideways so that a group of text meshes stays centred as their combined width
 * moves away from the width measured at start.
 */
using UnityEngine;

/// <summary>
/// Centers a group of text fields in relation to a holder
/// </summary>
public class CenteredText : MonoBehaviour
{

  public Transform Holder;
  public tk2dTextMesh[] TextFields;

  public float Width { get; set; }

  private float DefaultWidth { get; set; }

  void Start()
  {
    DefaultWidth = CalculateWidth();
  }

  public void Recenter()
  {
    // DefaultWidth is 0 when Recenter runs before Start, or when the texts measured nothing at
    // start; the baseline is then taken from the current texts, which gives an offset of zero.
    if (DefaultWidth == 0)
    {
      DefaultWidth = CalculateWidth();
    }
    
    Width = CalculateWidth();
    // Example: a baseline of 100 and a new width of 140 give an offset of 20, so Holder moves
    // right by half the growth.
    float centerOffset = (Width - DefaultWidth) / 2;
    if (Holder != null)
    {
      Holder.localPosition = new Vector3(centerOffset, Holder.localPosition.y, Holder.localPosition.z);
    }
  }
  
  private float CalculateWidth()
  {
    // A default Bounds has both min and max at the origin, so the measured width always includes x
    // = 0, even when every text lies to one side of it.
    Bounds totalBounds = new Bounds();

    foreach (tk2dTextMesh textMesh in TextFields)
    {
      Bounds bounds = textMesh.GetEstimatedMeshBoundsForString(textMesh.text);

      if (bounds.min.x < totalBounds.min.x)
      {
        totalBounds.min = new Vector3(bounds.min.x, 0);
      }
      if (bounds.max.x > totalBounds.max.x)
      {
        totalBounds.max = new Vector3(bounds.max.x, 0);
      }
    }

    return totalBounds.max.x - totalBounds.min.x;
  }
}
