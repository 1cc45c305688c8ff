/*
 * Plays game audio through a singleton that persists across scenes. Short sounds share one
 * one-shot source, while sounds with an offset, a length limit or looping get their own temporary
 * source, which a LoopEnd coroutine stops and destroys after a set time. Each play path first
 * checks the current user's mute setting. Clips are looked up in the latest slot loader's bundle,
 * then in machine-specific resources, then in general resources. The instance is found or created
 * on first access, and duplicates destroy themselves in Awake.
 */
using UnityEngine;
using System.Collections;
using Engine;
using System.Collections.Generic;

public class SlotsAudioManager : MonoBehaviour 
{
  /// <summary>
  /// Set by Awake or lazily by Instance, and points to the one surviving manager.
  /// </summary>
  private static SlotsAudioManager instance;

  private AudioSource oneShotSource;

  /// <summary>
  /// Sources started with an offset, a length or a loop; KillAudioSource removes them again.
  /// </summary>
  private List<AudioSource> playingSources;
  
  public static SlotsAudioManager Instance
  {
    get
    {
      // If the instance doesn't exist, look for it in the scene
      if (instance == null)
      {
        instance = FindObjectOfType(typeof(SlotsAudioManager)) as SlotsAudioManager;
        
        // If we still can't find it, create one
        if (instance == null)
        {
          // AddComponent runs Awake at once, so the new manager has already claimed the instance
          // and run Setup before this assignment.
          instance = new GameObject("SlotsAudioManager").AddComponent<SlotsAudioManager>();
        }
      }
      
      return instance;
    }
  }

  void Awake()
  {
    // If we don't have a static instance, then we are the instance.
    if (instance == null)
    {
      instance = this;
      DontDestroyOnLoad(gameObject);
    }
    // If we already have an instance and it isn't us, then we need to go away.
    else if (instance != this)
    {
      // The duplicate returns before Setup, so its own sources are never prepared.
      Destroy(gameObject);
      return;
    }
    
    // Perform initialization
    Setup();
  }
  
  // Called when the manager is first created
  private void Setup()
  {
    playingSources = new List<AudioSource>();

    // Reuses an AudioSource that is already on the object before adding a new one.
    if (oneShotSource == null)
    {
      oneShotSource = this.gameObject.GetComponent<AudioSource>();
    }

    if (oneShotSource == null)
    {
      oneShotSource = this.gameObject.AddComponent<AudioSource>();
      oneShotSource.playOnAwake = false;
    }

    // Setting a component's tag sets the tag of its game object, and Unity requires the tag to be
    // defined in the project.
    oneShotSource.tag = "SoundSource";
  }

  /// <summary>
  /// Returns length of sound to be played after adjusting offset
  /// </summary>
  /// <param name="clip"></param>
  /// <param name="vol"></param>
  /// <param name="offset"></param>
  /// <returns></returns>
  public float Play(AudioClip clip, float vol = 1, float offset = 0, float length = -1)
  {
    if (clip == null)
    {
      Debug.Log("SOUND NOT FOUND");
      return 0;
    }

    if (UserManager.Instance.User.MuteSound == false)
    {
      // With no offset and the default length of -1, the clip is fired on the shared source, so
      // overlapping sounds need no new object.
      if (offset == 0 && length == -1)
      {
        oneShotSource.PlayOneShot(clip, vol);
        return clip.length;
      }

      AudioSource src = BuildNewAudioSource();
      playingSources.Add(src);
      src.clip = clip;
      src.volume = vol;
      src.time = offset;
      src.Play();
      // LoopEnd stops the source after length seconds; a length of -1 plays the rest of the clip.
      StartCoroutine(LoopEnd(src, length == -1 ? clip.length - offset : length, vol));
      // Example: a 3-second clip started at offset 1 returns 2, even when length cuts playback to
      // 0.5.
      return clip.length - offset;
    }
    else
    {
      return 0;
    }
  }

  public float Play(AudioSource src, float vol = 1, float offset = 0, float length = -1)
  {
    if (src == null)
    {
      Debug.Log("SOUND NOT FOUND");
      return 0;
    }

    if (UserManager.Instance.User.MuteSound == false)
    {
      if (offset == 0 && length == -1)
      {
        // The caller's source plays directly and is not added to playingSources.
        src.Play();
        return src.clip.length;
      }

      playingSources.Add(src);
      src.time = offset;
      src.Play();
      // KillAudioSource destroys only objects named LoopingAudioSource, so the caller's source is
      // stopped but kept.
      StartCoroutine(LoopEnd(src, length == -1 ? src.clip.length - offset : length, vol));
      return src.clip.length - offset;
    }
    else
    {
      return 0;
    }
  }

  public float PlayFromSet(List < AudioClip > soundFiles, float vol = 1, float offset = 0)
  {
    if (soundFiles.Count > 0)
    {
      // The integer Random.Range excludes its maximum, so the index runs from 0 to Count - 1.
      return Instance.Play(soundFiles[Random.Range(0, soundFiles.Count)], vol, offset);
    }
    return 0;
  }

  public float PlayFromSet(List<string> soundNames, float vol = 1, float offset = 0)
  {
    string sound = soundNames[Random.Range(0, soundNames.Count)];
    // Names are looked up under Resources/Audio; a clip that is not found reaches Play as null and
    // returns 0.
    return Instance.Play(Resources.Load("Audio/" + sound) as AudioClip, vol, offset);
  }

  public void Stop()
  {
    oneShotSource.Stop();
  }

  public AudioSource Loop(string sound, string machineName, float vol = 1, float startOffset = 0, float totalLength = 5, AudioClip endingClip = null)
  {
    return Loop(GetSound(sound, machineName), vol, startOffset, totalLength, endingClip);
  }

  public AudioSource Loop(AudioClip clip, float vol = 1, float startOffset = 0, float totalLength = 5, AudioClip endingClip = null)
  {
    if (UserManager.Instance.User.MuteSound == false)
    {
      AudioSource src = BuildNewAudioSource();
      playingSources.Add(src);
      src.clip = clip;
      src.volume = vol;
      // The source loops until LoopEnd kills it or the caller stops the returned source; without
      // an ending clip, no LoopEnd is started.
      src.loop = true;
      src.time = startOffset;
      src.Play();
      if (endingClip != null)
      {
        StartCoroutine(LoopEnd(src, totalLength, vol, endingClip));
      }
      return src;
    }
    return null;
  }

  public IEnumerator LoopEnd(AudioSource src, float totalLength, float vol = 1, AudioClip endingClip = null)
  {
    if (UserManager.Instance.User.MuteSound == false)
    {
      // Waits half a second less than totalLength so that the ending clip starts before the loop
      // is stopped; for example, totalLength 5 plays the ending clip at 4.5 seconds and kills the
      // source at 5.
      yield return new WaitForSeconds(totalLength - .5f);
      if (endingClip != null)
      {
        Play(endingClip, vol);
      }
      yield return new WaitForSeconds(.5f);
      KillAudioSource(src);
    }
  }

  private AudioSource BuildNewAudioSource()
  {
    AudioSource src = new GameObject("LoopingAudioSource").AddComponent<AudioSource>();

    return src.GetComponent<AudioSource>();
  }

  /// <summary>
  /// Stops the source, and destroys the GameObject of one that BuildNewAudioSource made.
  /// </summary>
  private void KillAudioSource(AudioSource src)
  {
    if (src != null)
    {
      // The membership check allows sources that are not tracked, such as a caller's own source,
      // to pass through.
      if(playingSources != null && playingSources.Contains(src))
      {
        playingSources.Remove(src);
      }
      src.Stop();
      if (src.name == "LoopingAudioSource")
      {
        Destroy(src.gameObject);
      }
    }
  }

  public float PlaySound(string sound, string machineName, float vol = 1, float startOffset = 0)
  {
    AudioClip clip = GetSound(sound, machineName);

    if (clip == null)
    {
      return 0;
    }

    return Instance.Play(clip, vol, startOffset);
  }

  public AudioClip GetSound(string sound, string machineName)
  {
    // Bundle assets take priority, so for sound Win and machine Gold the order is the bundle, then
    // Resources GoldAudio/Win, then Audio/Win.
    if (SlotLoader.LatestLoader != null && SlotLoader.LatestLoader.Bundle.Contains(sound))
    {
      return SlotLoader.LatestLoader.Bundle.LoadAsset(sound) as AudioClip;
    }

    AudioClip clip = Resources.Load(machineName + "Audio/" + sound) as AudioClip;

    if (clip == null)
    {
      clip = Resources.Load("Audio/" + sound) as AudioClip;
    }

    if (clip == null)
    {
      return null;
    }

    return clip;
  }
}
