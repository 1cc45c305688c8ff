/*
 * Creates a copy of the effect prefab each time the object is enabled and destroys it when
 * disabled, parenting it to this object or, with World set, to this object's parent.
 */
using UnityEngine;

public class SpawnVFXScript : MonoBehaviour
{
  public GameObject VFX;
  public bool World;

  private GameObject effect;

  // Use this for initialization
  void OnEnable()
  {
    if(VFX != null)
    {
      Vector3 loc = VFX.transform.position;

      effect = Instantiate(VFX) as GameObject;

      if(!World)
      {
        effect.transform.parent = transform;
      }
      else
      {
        effect.transform.parent = transform.parent;
      }
      // The prefab's own world position is reused as the local offset under the new parent.
      effect.transform.localPosition = loc;
    }
  }

  void OnDisable()
  {
    if (VFX != null)
    {
      Destroy(effect);
    }
  }
}
