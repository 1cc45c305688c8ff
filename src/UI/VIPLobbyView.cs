using UnityEngine;

/// <summary>
/// The lobby's VIP card: the tier's card art and name. LastVIPTier is the tier the member card last
/// showed (kept on the user); ShowVIPMemberCard opens the member dialog and records the tier.
/// </summary>
public class VIPLobbyView : MonoBehaviour
{
	public tk2dSprite CardSprite;
	public tk2dTextMesh TierText;

	public int LastVIPTier
	{
		get { return UserManager.Instance.User.LastSeenVIPTier(); }
	}

	public void Initialize()
	{
		int tier = UserManager.Instance.User.CalculateVIPTier();
		if (LastVIPTier < 0)
		{
			UserManager.Instance.User.SetLastSeenVIPTier(tier);
		}
		UpdateVIPCard(tier);
	}

	public void UpdateVIPCard(int tier)
	{
		VIPTier vipTier = PlatformConstants.GetConfig<VIPConfig>().Tiers[tier];
		CardSprite.SetSprite(vipTier.Name + "CardBg");
		TierText.text = vipTier.Name.ToUpper() + " VIP";
	}

	public void ShowVIPMemberCard()
	{
		int tier = UserManager.Instance.User.CalculateVIPTier();
		UserManager.Instance.User.SetLastSeenVIPTier(tier);
		UserManager.Instance.Save(true);
		UpdateVIPCard(tier);
		FindObjectOfType<UILogic>().DialogManager.CreateAndQueueDialog<VIPMemberDialog>("VIPMemberDialog", true);
	}
}
