/*
 * Shows the user's level as text and sizes a fill bar by the level's Percent. It refreshes on
 * every experience change and again whenever a sibling ExpandToArea resizes the container, because
 * the bar's full width can change.
 */
using Engine;
using UnityEngine;

public class LevelView : MonoBehaviour
{
  public tk2dTextMesh LevelText;
  public tk2dSlicedSprite FillSlice;
  public tk2dSlicedSprite BackgroundSlice;
  public bool LevelNumberOnly;

  private float BarWidth { get; set; }
  private User User { get; set; }

  // Use this for initialization
  private void Start()
  {
    ExpandToArea expandArea = GetComponent<ExpandToArea>();
    if (expandArea != null)
    {
      expandArea.OnExpanded += () =>
      {
        // Level bar resizes on expand, need to reset it any time the container expands
        if (User != null)
        {
          OnExpChanged(User.Exp);
        }
      };
    }
  }

  public void ListenForChanges(User user)
  {
    User = user;
    User.OnExpChanged += OnExpChanged;
    // Draws the current values at once instead of waiting for the first change.
    OnExpChanged(user.Exp);
  }

  private void OnDestroy()
  {
    if (User != null)
    {
      User.OnExpChanged -= OnExpChanged;
    }
  }

  private void OnExpChanged(double exp)
  {
    LevelWithPercentage level = GameConfig.Instance.CalculateLevelForExp(exp);
    if (LevelText != null)
    {
      if (LevelNumberOnly)
      {
        LevelText.text = level.Level.LevelNum.ToString();
      }
      else
      {
        LevelText.text = string.Format("Level {0}", level.Level.LevelNum);
      }
    }
    if (FillSlice != null)
    {
      // The fill width is the background width times Percent, and the height is kept; for example,
      // a 200-pixel background at 0.25 gives a 50-pixel fill.
      FillSlice.dimensions = new Vector2(GetBarWidth() * level.Percent, FillSlice.dimensions.y);
    }
  }

  private float GetBarWidth()
  {
    if (BackgroundSlice != null)
    {
      // Read again on every call because the background may have been resized; with no background,
      // the last cached width is used, which starts at 0.
      BarWidth = BackgroundSlice.dimensions.x;
    }

    return BarWidth;
  }
}
