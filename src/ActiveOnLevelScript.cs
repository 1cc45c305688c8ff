/*
 * Shows this object at start only when the user's level is at least Level; Invert flips the
 * result.
 */
using Engine;
using UnityEngine;

public class ActiveOnLevelScript : MonoBehaviour
{
  public int Level;
  public bool Invert;

  private void Start()
  {
    bool active = UserManager.Instance.User.Level.LevelNum >= Level;
    if (Invert)
    {
      active = !active;
    }

    gameObject.SetActive(active);
  }

}
