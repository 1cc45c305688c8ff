/*
 * Spawns one copy of the flash effect prefab at a fixed world position when the scene starts.
 */
using UnityEngine;

public class LobbyVFXScript : MonoBehaviour
{
  public GameObject flashVFX;

  // Use this for initialization
  void Start ()
  {
    Vector3 VFXloc = new Vector3(61, 50, 586);
    
    if(flashVFX != null)
    {
      GameObject flash = (GameObject)Instantiate(flashVFX);
      flash.transform.position = VFXloc;
    }
  }
}
