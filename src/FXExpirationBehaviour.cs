/*
 * Destroys its game object once none of the particle systems beneath it is still alive, unless
 * shouldDeleteOnFinish has been cleared.
 */
using UnityEngine;

public class FXExpirationBehaviour : MonoBehaviour
{
  // Attached FX manage this flag to keep themselves around
  protected ParticleSystem[] particleSystems;
  public bool shouldDeleteOnFinish = true;

  void Start()
  {
    particleSystems = GetComponentsInChildren<ParticleSystem>();
  }

  void Update ()
  {
    if (shouldDeleteOnFinish)
    {
      // If no particle systems were found, done stays true and the object is destroyed on its
      // first update.
      bool done = true;
      foreach (var system in particleSystems)
      {
        if (system.IsAlive())
        {
          done = false;
          break;
        }
      }
      if (done)
      {
        Destroy(gameObject);
      }
    }
  }
}
