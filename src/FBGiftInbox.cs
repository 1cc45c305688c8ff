/*
 * Lists received gift requests as scrollable cells and lets the player accept them all at once.
 * Populate rebuilds the cells, matching each sender against the friend list, and shows the total
 * reward. The accept-all handler grants and deletes each request, and can send a gift back to the
 * distinct senders using the first gift in the FacebookGiftConfig loaded in Start. It then raises
 * the send-gifts callback. Populate must run before accepting, since it sets the cells and
 * callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class FBGiftInbox : DialogView
{
    // Attributes

    /// <summary>
    /// This is the spacing between Y starting position
    /// of each cell object.
    /// </summary>
    private static int CellSpaceY = 60;

    // Visual Elements

    public tk2dUIItem AcceptAllButton;
    public tk2dUIToggleButton SendGiftsToggle;
    public tk2dTextMesh TotalReward;

    public tk2dUIScrollableArea ScrollArea;
    public FBGiftCell GiftCellPrefab;

    // Data Object

    private List<FBGiftCell> GiftCells;
    private System.Action OnSendGifts;
    private System.Action<FBRequest, int> OnOpenGift;

    /// <summary>
    /// Loaded in Start. GiftConfig stays null when the config or its gift list is missing, which
    /// turns off sending gifts back.
    /// </summary>
    FacebookGiftConfig Config;
    OpenGraphGift GiftConfig;
    
    // Methods
    
    void Start()
    {
        TotalReward.text = "0";

        if (AcceptAllButton != null)
        {
            AcceptAllButton.OnClick += AcceptAllButton_OnClick;
        }

        Config = PlatformConstants.GetConfig<FacebookGiftConfig>();
        if (Config == null)
        {
            Debug.LogWarning("FacebookGiftConfig not defined. Unable to send gifts");
        }
        else if ((Config.Gifts != null) && (Config.Gifts.Count > 0))
        {
            GiftConfig = Config.Gifts[0];
        }
    }

    /// <summary>
    /// Clear the current cell objects.
    /// </summary>
    private void ClearDisplay()
    {
        // Destroys only the cell objects; Populate replaces the list itself right afterwards.
        if ((GiftCells == null) || (GiftCells.Count == 0))
        {
            return;
        }

        foreach (FBGiftCell cell in GiftCells)
        {
            Destroy(cell.gameObject);
        }
    }
    
    public void Populate(
        List<FBRequest> requests,
        List<FBUser> friends,
        System.Action onSendGifts,
        System.Action<FBRequest, int> onOpenGift)
    {
        if (GiftCellPrefab == null)
        {
            Debug.LogError("GiftCellPrefab not defined in FBGiftInbox");
            return;
        }

        if ((ScrollArea == null) || (ScrollArea.contentContainer == null))
        {
            Debug.LogError("ContentContainer for the scroll area is invalid");
            return;
        }

        // Without a friend list nothing is rebuilt, and any earlier cells stay as they were.
        if (friends == null)
        {
            return;
        }

        ClearDisplay();

        OnSendGifts = onSendGifts;
        OnOpenGift = onOpenGift;

        GiftCells = new List<FBGiftCell>();

        // Handle the request list
        bool noRequests = (requests == null) || (requests.Count == 0);
        if (!noRequests)
        {
            for (int i = 0; i < requests.Count; i++)
            {
                FBGiftCell cell = Instantiate(GiftCellPrefab, Vector3.zero, Quaternion.identity) as FBGiftCell;
                cell.transform.parent = ScrollArea.contentContainer.transform;
                // For example, the third cell (i = 2) lands at y = -120.
                cell.transform.localPosition = new Vector3(0, i * -CellSpaceY);

                // Find the friend who sent me the gift; a request without a sender matches none
                FBUser friend = requests[i].From == null ? null :
                    friends.FirstOrDefault((f) => (f.Id == requests[i].From.Id));

                // Populate the cell with the data
                cell.Populate(requests[i], friend);
                GiftCells.Add(cell);
            }
        }

        // Update the gift total amount
        if (TotalReward != null)
        {
            // The total is the request count times the BasicGift count cast to int. For example, 3
            // requests at 100 each show 300, and no requests show 0.
            TotalReward.text =
                Util.CreditFormat((requests == null ? 0 : requests.Count) * (int)UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift").Count);
        }

        // Re-measured after the cells are added, so the scroll range matches the new list.
        ScrollArea.ContentLength = ScrollArea.MeasureContentLength();
    }

    private void Close()
    {
            base.Close();
    }
    
    void AcceptAllButton_OnClick()
    {
        if ((GiftCells == null) || (GiftCells.Count == 0))
        {
            return;
        }

        List<string> ids = new List<string>();
        // Loops over a copy, so the grant callbacks cannot disturb the iteration even if they
        // touch GiftCells.
        List<FBGiftCell> cloneCells = new List<FBGiftCell>(GiftCells);
        foreach (FBGiftCell cell in cloneCells)
        {
            FBRequest request = cell.Request;
            if (request == null)
            {
                continue;
            }

            if ((request.From != null) && (!string.IsNullOrEmpty(request.From.Id)))
            {
                ids.Add(request.From.Id);
            }

            // Each request is granted and deleted in turn, and GrantGift saves the user every
            // time.
            GrantGift(request);
            FacebookManager.Instance.DeleteRequest(request.Id);
        }

        // Gifts go back only when the toggle is on, a sender id was found and a gift config
        // exists. Duplicates are removed, so a friend who sent several gifts gets one back.
        if ((SendGiftsToggle.IsOn) &&
            (ids.Count > 0) &&
            (GiftConfig != null))
        {
            string[] toIds = ids.Distinct().ToArray();
            foreach (string id in toIds)
            {
                MFSDialog.SentRequests.Add(id);
            }

            FacebookManager.Instance.SendGift(
                GiftConfig.ObjectId,
                GiftConfig.Message,
                toIds,
                GiftConfig.Title,
                GiftConfig.Data);
        }

        // In FBGiftDialog this switches the view to Mfs.
        if (OnSendGifts != null)
        {
            OnSendGifts();
        }
    }

    void GrantGift(FBRequest request)
    {
        UserManager.Instance.User.UpdateResource(UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift"));

        UserManager.Instance.Save(true);

        // With three cells, the first request passes 3 - 1 - 0 = 2.
        if (null != OnOpenGift)
        {
            // Passes how many requests remain after this one, so the last one passes 0.
            OnOpenGift(request, GiftCells.Count - 1 - GiftCells.FindIndex(c => c.Request == request));
        }
    }
}
