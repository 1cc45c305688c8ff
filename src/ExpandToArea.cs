/*
 * In each late update where the target has moved, resizes the listed sliced sprites to span the
 * gap between the anchor and the target, and on X centres the chosen objects between the two. This
 * also runs in the editor. After resizing it calls OnExpanded so that dependents can react. It
 * then records the target position, so the work repeats only when the target moves again.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class ExpandToArea : MonoBehaviour
{
  [Serializable]
  public class Entry
  {
    public tk2dSlicedSprite Slice;
    /// <summary>
    /// The inset is subtracted from both sides of each expanded axis.
    /// </summary>
    public Vector2 InsetPixels;
  }

  public Entry[] SlicesToExpand;
  public Transform AnchorPosition;
  public Transform TargetPosition;
  public Transform[] ObjectsToCenter;
  public bool ExpandX;
  public bool ExpandY;

  public Action OnExpanded { get; set; }

  private Vector3 CurrentPosition { get; set; }

  private float PixelsPerUnit
  {
    get
    {
      var tkCamera = Camera.main.GetComponent<tk2dCamera>();
      return tkCamera.TargetResolution.y / tkCamera.CameraSettings.orthographicSize;
    }
  }

  private void Start()
  {
    
  }

  private void LateUpdate()
  {
    if (TargetPosition == null)
      return;

    if (CurrentPosition == TargetPosition.position)
    {
      return;
    }

    Vector3 worldDistance = TargetPosition.position - AnchorPosition.position;
    Vector2 distance = new Vector2(Mathf.Abs(worldDistance.x), Mathf.Abs(worldDistance.y));
    float pixelsPerUnit = 36;
    for (int i = 0; i < SlicesToExpand.Length; i++)
    {
      var slice = SlicesToExpand[i].Slice;

      if (slice == null)
        continue;

      Vector2 newDimensions = slice.dimensions;

      if (ExpandX)
      {
        // Example: a 4-unit gap at 36 pixels per unit with a slice scale of 2 gives 72 pixels; an
        // inset of 5 then leaves 62.
        newDimensions.x = distance.x * pixelsPerUnit * (1 / slice.scale.x);
        newDimensions.x -= SlicesToExpand[i].InsetPixels.x * 2;
      }

      if (ExpandY)
      {
        newDimensions.y = distance.y * pixelsPerUnit * (1 / slice.scale.y);
        newDimensions.y -= SlicesToExpand[i].InsetPixels.y * 2;
      }

      slice.dimensions = newDimensions;
    }

    for (int i = 0; i < ObjectsToCenter.Length; i++)
    {
      Vector3 position = ObjectsToCenter[i].transform.position;

      if (ExpandX)
      {
        // Only X is centred; using the signed offset puts the midpoint correctly whichever side of
        // the anchor the target is on.
        position.x = AnchorPosition.position.x + worldDistance.x / 2;
      }

      ObjectsToCenter[i].transform.position = position;
    }

    if (OnExpanded != null)
    {
      OnExpanded();
    }

    CurrentPosition = TargetPosition.position;
  }
}
