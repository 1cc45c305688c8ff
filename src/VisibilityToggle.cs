using UnityEngine;

/// <summary>
/// VisibilityToggle allows you to turn on and off a group of game objects
/// by just toggling one object on/off instead of each individual object
/// </summary>
public class VisibilityToggle : MonoBehaviour
{
  public GameObject[] Toggles;
  public int InitialState;

  private bool StateChanged = false;
  private int CurrentState = 0;

  /// <summary>
  /// Shows only the object at State and hides the rest. An out-of-range state logs a warning and
  /// leaves the objects as they are.
  /// </summary>
  public int State
  {
    set
    {
      CurrentState = value;
      StateChanged = true;
      if (CurrentState < Toggles.Length)
      {
        for (int i = 0; i < Toggles.Length; i++)
        {
          Toggles[i].SetActive(i == CurrentState);
        }
      }
      else
      {
        Debug.LogWarning("Visibility Toggle on " + gameObject.name + " exceeded definitions");
      }
    }
  }

  // Use this for initialization
  private void Start()
  {
    // Only set initial state if something else hasn't told it to display
    if (!StateChanged)
    {
      State = InitialState;
    }
  }
}
