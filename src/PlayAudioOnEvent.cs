/*
 * Plays the clip mapped to an event name through the shared audio manager, at this component's
 * volume.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PlayAudioOnEvent : MonoBehaviour
{
  [SerializeField]
  public List<AudioEvent> Events;

  public float Volume = 1;

  private void Start()
  {
  }

  public void OnEvent(string EventName)
  {
    // The first entry with a matching name wins; a name with no entry plays nothing.
    AudioEvent audioEvent = Events.FirstOrDefault(e => e.Name == EventName);
    if (audioEvent != null)
    {
      SlotsAudioManager.Instance.Play(audioEvent.Audio, Volume);
    }
  }
}

[System.Serializable]
public class AudioEvent
{
  public string Name;
  public AudioClip Audio;
}
