/*
 * Holds sprite, button and text references for a downloadable VIP lobby card.
 */
using UnityEngine;

public class VIPLoungeCard : DownloadableLobbyCard
{
	public tk2dSprite CardSprite;
	public tk2dUIItem PlayButton;
	public tk2dSprite TierIcon;
	public tk2dTextMesh Text;
}
