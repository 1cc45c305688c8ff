using UnityEngine;

/// <summary>
/// Offers credits for watching a video ad. Watch plays the ad through AdManager's IncentAdManager,
/// which grants the watch-to-earn credits when the view finishes; the dialog closes then.
/// </summary>
public class WatchToEarnDialog : DialogView
{
	public tk2dUIItem WatchButton;
	public tk2dUIItem CloseButton;

	private string Source;

	public void Init(string source, bool logView)
	{
		Source = source;
		if (logView)
		{
			AdManager.Instance.IncentAdManager.LogEvent("watchToEarnDialogView", source);
		}
	}

	private void Start()
	{
		WatchButton.OnClick += WatchButton_OnClick;
		CloseButton.OnClick += Close;
	}

	private void WatchButton_OnClick()
	{
		WatchButton.gameObject.SetActive(false);
		AdManager.Instance.IncentAdManager.WatchAd(Source, (finished, credits) => Close());
	}
}
