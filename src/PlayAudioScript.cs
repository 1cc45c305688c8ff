/*
 * Plays one clip through the shared audio manager on start, and stops the manager's one-shot
 * source when destroyed.
 */
using UnityEngine;

public class PlayAudioScript : MonoBehaviour
{
  public AudioClip Audio;
  public float Volume = 1;

  // Use this for initialization
  void Start ()
  {
    if (Audio == null)
    {
      return;
    }
    SlotsAudioManager.Instance.Play(Audio, Volume);
  }

  void OnDestroy()
  {
    SlotsAudioManager.Instance.Stop();
  }
}
