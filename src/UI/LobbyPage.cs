using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One lobby page: a grid of cards for the bundles its layout places, each locked below the
/// bundle's level unless ForceUnlock. Clicks on unlocked cards are passed on through OnCardClick.
/// </summary>
public class LobbyPage : MonoBehaviour
{
	public int Columns = 3;
	public float CardWidth = 5f;
	public float CardHeight = 4f;

	public bool ForceUnlock { get; set; }

	public event Action<LobbyCard> OnCardClick;

	private readonly List<LobbyCard> Cards = new List<LobbyCard>();

	public void Populate(LobbyLayoutConfig layout)
	{
		User user = UserManager.Instance.User;
		for (int i = 0; i < layout.Cards.Count; i++)
		{
			string name = layout.Cards[i];
			BundleDescription bundle = user.LastBundleConfig.Bundles.Find(b => b.Name == name);
			if (bundle == null)
			{
				continue;
			}

			GameObject cardObject = new GameObject(bundle.Name);
			cardObject.transform.parent = transform;
			cardObject.transform.localPosition = new Vector3((i % Columns) * CardWidth, -(i / Columns) * CardHeight, 0f);
			cardObject.AddComponent<tk2dUIItem>();

			LobbyCard card = cardObject.AddComponent<DownloadableLobbyCard>();
			card.Populate(bundle, !ForceUnlock && user.Level.LevelNum < bundle.Level);
			card.OnClick += Card_OnClick;
			Cards.Add(card);
		}
	}

	private void Card_OnClick(LobbyCard card)
	{
		if (!card.Locked && OnCardClick != null)
		{
			OnCardClick(card);
		}
	}

	public void ShineRandom()
	{
		if (Cards.Count > 0)
		{
			Cards[UnityEngine.Random.Range(0, Cards.Count)].Shine();
		}
	}
}
