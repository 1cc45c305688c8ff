using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Options menu: the music and sound toggles set User.MuteMusic / MuteSound, save, and raise
/// OnSoundSettingsChanged so the scene can apply them; a close button.
/// </summary>
public class MenuDialog : DialogView
{
	public tk2dUIToggleButton MusicToggle;
	public tk2dUIToggleButton SoundToggle;
	public tk2dUIItem CloseButton;

	public event Action OnSoundSettingsChanged;

	public void Init(string source)
	{
		StatsManager.Instance.LogEvent("optionsView", new Dictionary<string, object> { { "source", source } });
		MusicToggle.IsOn = !UserManager.Instance.User.MuteMusic;
		SoundToggle.IsOn = !UserManager.Instance.User.MuteSound;
	}

	private void Start()
	{
		MusicToggle.OnToggle += Toggle_OnToggle;
		SoundToggle.OnToggle += Toggle_OnToggle;
		CloseButton.OnClick += Close;
	}

	private void Toggle_OnToggle(tk2dUIToggleButton toggle)
	{
		UserManager.Instance.User.MuteMusic = !MusicToggle.IsOn;
		UserManager.Instance.User.MuteSound = !SoundToggle.IsOn;
		UserManager.Instance.Save(true);
		if (OnSoundSettingsChanged != null)
		{
			OnSoundSettingsChanged();
		}
	}
}
