using System;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// A lobby card for one bundle: its image (the downloaded card image when there is one, else the
/// sprite named after the bundle), a lock showing the level that opens it, a shine sweep, and a
/// click (the tk2dUIItem on the card object).
/// </summary>
public class LobbyCard : MonoBehaviour
{
	public tk2dSprite CardImage;
	public GameObject LockOverlay;
	public tk2dTextMesh LockText;
	public tk2dSprite ShineSprite;

	public BundleDescription Bundle { get; private set; }
	public bool Locked { get; private set; }

	public event Action<LobbyCard> OnClick;

	public void Populate(BundleDescription bundle, bool locked)
	{
		Bundle = bundle;
		Locked = locked;

		Texture2D texture;
		if (Util.RemoteLobbyCardMap.TryGetValue(bundle.Name, out texture))
		{
			SpriteTexture.Show(CardImage, texture);
		}
		else
		{
			CardImage.SetSprite(bundle.Name);
		}

		LockOverlay.SetActive(locked);
		LockText.text = "Level " + bundle.Level;
		ShineSprite.gameObject.SetActive(false);

		GetComponent<tk2dUIItem>().OnClick += () =>
		{
			if (OnClick != null)
			{
				OnClick(this);
			}
		};
	}

	public void Shine()
	{
		ShineSprite.gameObject.SetActive(true);
		ShineSprite.transform.localPosition = new Vector3(-2.5f, 0f, -0.1f);
		HOTween.To(ShineSprite.transform, 0.6f, new TweenParms().Prop("localPosition", new Vector3(2.5f, 0f, -0.1f))
			.OnComplete(() => ShineSprite.gameObject.SetActive(false)));
	}
}

/// <summary>
/// A card whose remote bundle is downloaded on demand: while a loader is shown, its progress bar and
/// percentage follow the download, until EndDownloadProgress.
/// </summary>
public class DownloadableLobbyCard : LobbyCard
{
	public tk2dClippedSprite ProgressBar;
	public tk2dTextMesh ProgressText;

	private AssetBundleLoader Loader { get; set; }

	private void Start()
	{
		ShowProgress(Loader != null);
	}

	public bool IsRemoteDownloading()
	{
		return Loader != null;
	}

	public void ShowDownloadProgress(AssetBundleLoader loader)
	{
		Loader = loader;
		ShowProgress(true);
	}

	public void EndDownloadProgress()
	{
		Loader = null;
		ShowProgress(false);
	}

	private void Update()
	{
		if (Loader == null)
		{
			return;
		}

		Rect clip = ProgressBar.ClipRect;
		clip.width = Loader.Progress;
		ProgressBar.ClipRect = clip;
		ProgressText.text = Mathf.Round(Loader.Progress * 100f) + "%";
	}

	private void ShowProgress(bool visible)
	{
		ProgressBar.gameObject.SetActive(visible);
		ProgressText.gameObject.SetActive(visible);
	}
}
