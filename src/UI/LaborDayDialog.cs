using UnityEngine;

/// <summary>
/// Announces the Labor Day event (double bonus and experience, all machines open); its button
/// closes it.
/// </summary>
public class LaborDayDialog : DialogView
{
	public tk2dUIItem CloseButton;

	private void Start()
	{
		CloseButton.OnClick += Close;
	}
}
