/*
 * Builds a horizontally scrolling lobby carousel from a list of items, making one card per item
 * from the prefab mapped to its type and dropping items that fail an experiment check or whose
 * promo, sale or ad is unavailable. Populate destroys earlier cards, lays the kept ones out
 * Spacing apart in the scroll area's content container, sizes the scroll area, restarts the
 * auto-advance coroutine and hooks up the arrows. The coroutine and both arrows call
 * TryAdvancePage, which tweens the container to a neighbouring card and wraps at both ends.
 * IsScrolling stops tweens from overlapping, and LastAdvanced lets a manual move delay the next
 * automatic one.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

public class LobbyCarousel : MonoBehaviour
{
    /// <summary>
    /// Pairs a carousel type with the prefab used for it; Populate takes the first entry whose type
    /// matches.
    /// </summary>
    [Serializable]
    public class CarouselPrefabMap
    {
        public Engine.CarouselType CarouselType;
        public GameObject Prefab;
    }

    public tk2dUIScrollableArea ScrollArea;
    public tk2dUIItem LeftScrollArrow;
    public tk2dUIItem RightScrollArrow;
    public float Spacing = 18.0f;
    public CarouselPrefabMap[] PrefabMapping;

    /// <summary>
    /// Serves both as the coroutine's wake interval and as the minimum time since the last advance
    /// before it advances again.
    /// </summary>
    private static readonly TimeSpan DisplayDuration = TimeSpan.FromSeconds(6);

	public Action<Engine.CrossPromotion> OnCrossPromoClick { get; set; }

    /// <summary>
    /// Set when a tween starts and cleared in its OnComplete callback, so clicks during the 0.2
    /// second slide are ignored.
    /// </summary>
    private bool IsScrolling { get; set; }
    private List<GameObject> Cards { get; set; }
    private CarouselCrossPromoLogic CrossPromoCard { get; set; }
    /// <summary>
    /// Starts at DateTime.MinValue, so the first coroutine tick always advances.
    /// </summary>
    private DateTime LastAdvanced { get; set; }
    /// <summary>
    /// Kept so a later Populate can stop the running loop before it starts a new one.
    /// </summary>
    private IEnumerator CarouselCoroutine { get; set; }
    
    private void Start()
    {
    }

	/// <summary>
	/// Has an effect only once Populate has kept a promo card; otherwise the texture is dropped.
	/// </summary>
	public void SetCrossPromoImage(Engine.CrossPromotion crossPromo, Texture2D texture)
	{
		if(CrossPromoCard != null)
		{
			CrossPromoCard.Config = crossPromo;
			CrossPromoCard.SetTexture(texture);
		}
	}

    public void Populate(List<Engine.LobbyCarouselItem> carouselItems)
    {
        if(carouselItems == null)
        {
            return;
        }

        if(Cards != null)
        {
            foreach(var card in Cards)
            {
                GameObject.Destroy(card);
            }
        }

        if(ScrollArea == null)
        {
            return;
        }
        
        Cards = new List<GameObject>();
        // Advances only for kept cards, so positions stay contiguous: three kept cards with
        // Spacing 18 sit at 0, 18 and 36, and ContentLength becomes 54.
        float curX = 0.0f;
        foreach(var item in carouselItems)
        {
            if(item == null)
            {
                continue;
            }

            GameObject prefab = null;
            foreach(var prefabMap in PrefabMapping)
            {
                if(prefabMap.CarouselType == item.CarouselType)
                {
                    prefab = prefabMap.Prefab;
                    break;   
                }                       
            }

            if(prefab == null)
            {
                Debug.LogError("Unable to find carousel prefab for " + item.CarouselType);
                continue;
            }

            if(!string.IsNullOrEmpty(item.Experiment))
            {
                int bucket = UserManager.Instance.GetExperiment(item.Experiment);
                // A Variant of -1 accepts any nonzero bucket; otherwise the bucket must match
                // exactly. Bucket 2 passes with Variant -1 or 2, and bucket 0 passes only with
                // Variant 0.
                bool passes = (item.Variant == -1) ? bucket != 0 : (item.Variant == bucket);
                if(passes == false)
                {
                    continue;
                }
            }
            
            // Cards are created before the type-specific checks, so each rejected card below is
            // destroyed right away.
            GameObject card = GameObject.Instantiate(prefab);
            card.transform.parent = ScrollArea.contentContainer.transform;

            card.transform.localPosition = new Vector3(curX, 0.0f, 0.0f);
            if(item.CarouselType == Engine.CarouselType.Promo)
            {
                Engine.CrossPromotion crossPromo;
                // A promo card is kept only when a cross promotion exists and has a carousel image
                // URL.
                if(LobbyBaseBehaviour.TryGetCrossPromo(out crossPromo) == false || string.IsNullOrEmpty(crossPromo.CarouselImageURL))
                {
                    GameObject.Destroy(card);
                    continue;
                }
                
                // The latest kept promo card becomes the target of SetCrossPromoImage.
                CrossPromoCard = card.GetComponent<CarouselCrossPromoLogic>();
                if(CrossPromoCard != null)
                {
                    // Logs the click, then passes the clicked promotion to OnCrossPromoClick if a
                    // listener is set.
                    CrossPromoCard.OnClick += delegate(Engine.CrossPromotion p)
                    {
                        StatsManager.Instance.LogEvent("clickCarousel", new Dictionary<string, object>{ {"item", "CrossPromo"} });
                        if(OnCrossPromoClick != null)
						{
							OnCrossPromoClick(p);
						}
                    };
                }
            }
            else if(item.CarouselType == Engine.CarouselType.Sale)
            {
                if(SaleManager.Instance.ActiveSale == null)
                {
                    GameObject.Destroy(card);
                    continue;
                }
                
                SaleLobbyLogic saleCard = card.GetComponent<SaleLobbyLogic>();
                if(saleCard != null && saleCard.SaleButton != null)
                {
                    saleCard.SaleButton.OnClick += delegate()
                    {
                       StatsManager.Instance.LogEvent("clickCarousel", new Dictionary<string, object>{ {"item", "Sale"} });
                    };
                }
            }
            else if(item.CarouselType == Engine.CarouselType.WatchToEarn)
            {
                // The card needs both eligibility and a loaded ad.
                if(AdManager.Instance.IncentAdManager.EligableForWatchToEarn() == false || AdManager.Instance.IncentAdManager.HasAd == false)
                {
                    GameObject.Destroy(card);
                    continue;
                }

                WatchToEarnLobbyLogic ad = card.GetComponent<WatchToEarnLobbyLogic>();
                if(ad != null && ad.WatchToEarnButton != null)
                {
                    ad.WatchToEarnButton.OnClick += delegate()
                    {
                       StatsManager.Instance.LogEvent("clickCarousel", new Dictionary<string, object>{ {"item", "WatchToEarn"} });
                    };
                }
            }

            Cards.Add(card);
            curX += Spacing;
        }

        if(ScrollArea != null)
        {
            // One page equals one card, which TryAdvancePage relies on to turn the container
            // position into a card index.
            ScrollArea.PageSize = Spacing;
            ScrollArea.ContentLength = curX;

            // Stopping the old loop first keeps a single auto-advance loop per carousel.
            if(CarouselCoroutine != null)
            {
                StopCoroutine(CarouselCoroutine);
                CarouselCoroutine = null;
            }

            // With no kept cards, curX stays 0 and no loop runs.
            if(curX > 0.0f)
            {
                CarouselCoroutine = UpdateCarousel();
                StartCoroutine(CarouselCoroutine);
            }            
        }

        if(LeftScrollArrow != null)
        {
            // Removing before adding keeps repeated Populate calls from stacking handlers.
            LeftScrollArrow.OnClick -= LeftScrollArrow_OnClick;
            LeftScrollArrow.OnClick += LeftScrollArrow_OnClick;
        }

        if(RightScrollArrow != null)
        {
            RightScrollArrow.OnClick -= RightScrollArrow_OnClick;
            RightScrollArrow.OnClick += RightScrollArrow_OnClick;
        }       
    }

    private void LeftScrollArrow_OnClick()
    {
        TryAdvancePage(-1);
    }

    private void RightScrollArrow_OnClick()
    {
        TryAdvancePage(1);
    }

    private IEnumerator UpdateCarousel()
    {
        while(true)
        {
            yield return new WaitForSeconds((float)DisplayDuration.TotalSeconds);

            // After an arrow click, this tick is skipped when fewer than six seconds have passed,
            // so the card stays up a full interval.
            if((DateTime.Now - LastAdvanced) >= DisplayDuration)
            {
                TryAdvancePage(1);    
            }
        }
    }

    private void TryAdvancePage(int direction)
    {
        if(IsScrolling)
        {
            return;
        }

        if(Cards == null || Cards.Count == 0 || ScrollArea == null)
        {
            return;
        }

        var contentContainer = ScrollArea.contentContainer.transform;

        // The container sits at minus index times PageSize, so x = -36 with PageSize 18 gives
        // index 2; rounding absorbs positions left between pages.
        int currIndex = (int)Mathf.Round(-contentContainer.localPosition.x / ScrollArea.PageSize);
        int nextIndex = currIndex + direction;

        // Wraps around: moving right from the last card returns to card 0, and moving left from
        // card 0 goes to the last card.
        if(nextIndex >= Cards.Count)
        {
            nextIndex = 0;            
        }
        
        if(nextIndex < 0)
        {
            nextIndex = Cards.Count - 1;
        }

        // Both are set before the tween starts, so the coroutine and the arrows see the move at
        // once.
        LastAdvanced = DateTime.Now;
        IsScrolling = true;
        var tweenParams = new TweenParms()
            .Prop("localPosition", new Vector3(-nextIndex * ScrollArea.PageSize, contentContainer.localPosition.y, contentContainer.localPosition.z))
            .OnComplete(delegate(TweenEvent e)
            {
                IsScrolling = false;
            });
        // Slides the container over 0.2 seconds, changing only x and keeping y and z.
        HOTween.To(contentContainer, 0.2f, tweenParams);
    }
}
