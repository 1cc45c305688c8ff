using UnityEngine;

/// <summary>
/// Notice shown after a user mod ran: Text holds its message and OK closes it. Unless CloseOnReload
/// is set, an opened notice is kept across a scene load, so it still shows after a reload.
/// </summary>
public class UserModNotif : DialogView
{
	public tk2dTextMesh Text;
	public tk2dUIItem OkButton;

	public bool CloseOnReload { get; set; }

	private void Start()
	{
		OkButton.OnClick += Close;
	}

	public override void Open()
	{
		base.Open();
		if (!CloseOnReload)
		{
			transform.parent = null;
			DontDestroyOnLoad(gameObject);
		}
	}
}
