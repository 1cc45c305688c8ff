/*
 * Lets the user pick Facebook friends and send them the configured gift, one at a time or as a
 * batch. Populate rebuilds the scroll list from a friend list, drops ids already in SentRequests,
 * keeps at most 50, and wires each row's checkbox. FriendCells, PopulatedFriends and
 * SelectedFriends hold the current rows and selection. Sending records the ids in SentRequests,
 * logs and sends the gift, then removes the row or rebuilds the list. With no search text, the
 * list defaults to friends who play if any of them is unsent, and otherwise to suggested friends.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class MFSDialog : DialogView
{
    public tk2dUIScrollableArea ScrollArea;
    public GameObject NoFriendsDisplay;

    public tk2dUIToggleButton SelectAllToggle;
    public tk2dUIToggleButton PlayingToggle;
    public tk2dUIToggleButton SuggestedToggle;
    public tk2dUITextInput SearchBox;
    public tk2dUIItem SendAllButton;

    public FBFriendCell FriendCellPrefab;

    /// <summary>
    /// Rows in display order; row i sits at y = -60i - 30, and ClearCell keeps the list and the
    /// positions in step.
    /// </summary>
    private List<FBFriendCell> FriendCells;
    /// <summary>
    /// Users ticked for the batch send; ClearContent replaces it with an empty list.
    /// </summary>
    private List<FBUser> SelectedFriends;
    /// <summary>
    /// The filtered, capped list now shown; select-all turns on when the selection reaches its
    /// size.
    /// </summary>
    private List<FBUser> PopulatedFriends;
    /// <summary>
    /// The first gift of the FacebookGiftConfig; null when there is no config, in which case
    /// nothing is sent.
    /// </summary>
    private OpenGraphGift GiftConfig; 

    // keep track of friends that we know already
    // approved invitations. 
    // for simplicity, this will only store facebook user ids.
    public static HashSet<string> SentRequests = new HashSet<string>();

    void Start()
    {
        if(SendAllButton != null)
        {
            SendAllButton.OnClick += SendButton_OnClick;
        }
        
        FacebookGiftConfig config = PlatformConstants.GetConfig<FacebookGiftConfig>();
        if( config != null)
        {
            GiftConfig = config.Gifts[0];
        }

        SelectedFriends = new List<FBUser>();
    }
    
    public void SelectAllOnToggle(tk2dUIToggleButton obj) 
    {
        // On: each shown user joins the selection without duplicates and each checkbox is ticked.
        // Off: the selection is emptied and each checkbox unticked.
        if(SelectAllToggle.IsOn)
        {
            foreach(FBFriendCell cell in FriendCells)
            {
                if(!SelectedFriends.Contains(cell.User))
                {
                    SelectedFriends.Add(cell.User);
                }
                cell.Checkbox.IsOn = true;
            }
            SelectAllToggle.IsOn = true;
        }
        else
        {
            foreach(FBFriendCell cell in FriendCells)
            {
                if(SelectedFriends.Contains(cell.User))
                {
                    SelectedFriends.Remove(cell.User);
                }
                SelectedFriends.Clear();
                cell.Checkbox.IsOn = false;
            }
            SelectAllToggle.IsOn = false;
        }
        
        EnableSendButton(SelectedFriends.Count > 0);
    }

    private void SendButton_OnClick()
    {
        if(SelectedFriends.Count == 0)
        {
            return;
        }
        
        // Ids go into SentRequests before the GiftConfig check, so they drop out of later lists
        // even when no gift is sent.
        string[] to = (from f in SelectedFriends select f.Id).ToArray();
        foreach(string user in to)
        {
            SentRequests.Add(user);
        }

        if(GiftConfig != null)
        {
            // One event covers the whole batch, with amount set to the number of recipients.
            StatsManager.Instance.LogEvent("FacebookGiftReciprocated", new Dictionary<string, object>()
            {
                {"id", GiftConfig.ObjectId},
                {"amount", to.Length},
            });
            FacebookManager.Instance.SendGift(
                GiftConfig.ObjectId, 
                GiftConfig.Message, 
                to, 
                GiftConfig.Title, 
                GiftConfig.Data);
        }
        
        // The rebuild leaves out the ids just sent, because Populate filters by SentRequests.
        SelectAllToggle.IsOn = false;       
        ConditionallySetDefaultList();
    }

    private void CloseButton_OnClick()
    {
        Close();
    }

    /// <summary>
    /// Clear the dynamic content of the dialog so 
    /// the dialog can be re-used for the other tab.
    /// </summary>
    private void ClearContent()
    {
        // Without a scroll area or content container nothing is cleared, including the selection.
        if(ScrollArea == null)
        {
            return;
        }
        
        if(ScrollArea.contentContainer == null)
        {
            return;
        }
        
        SelectedFriends = new List<FBUser>();
        // Every child of the container is destroyed and the old checkbox handlers are unhooked;
        // FriendCells itself is replaced by the next Populate.
        for(int i = 0; i < ScrollArea.contentContainer.transform.childCount; i++)
        {
            Destroy(ScrollArea.contentContainer.transform.GetChild(i).gameObject);
        }
        
        if(FriendCells != null)
        {
            foreach(FBFriendCell cell in FriendCells)
            {
                if(cell.Checkbox != null)
                {
                    cell.Checkbox.OnToggle -= Checkbox_OnToggle;
                }
            }
        }
    }

    public void Init()
    {
        // Re-enables search, picks the default list and starts with Send disabled.
        this.SearchBox.enabled = true;
        ConditionallySetDefaultList();
        EnableSendButton(false);
    }

    /// <summary>
    /// Populate the dialog from a list of friend ids.
    /// Create one giftCell cell for every entry in the list.
    /// Clear the selection and reset scroll.
    /// </summary>
    /// <param name='tabUsers'>
    /// Tab users.
    /// </param>
    public void Populate(List<FBUser> tabUsers)
    {
        // The list is cleared, select-all unticked, the scroll reset to the top and Send disabled
        // before the checks below, so a failed check still leaves an empty, reset list.
        ClearContent();
       
        // clear the selection
        SelectAllToggle.IsOn = false;
        ScrollArea.SetScrollPercentWithoutEvent(0);                
        EnableSendButton(false);
                
        if (FriendCellPrefab == null)
        {
            Debug.LogError("No FriendCellPrefab assigned in MFSDialog");
            return;
        }
        
        if (ScrollArea == null || ScrollArea.contentContainer == null)
        {
            Debug.LogError("No content container in scroll area in MFSDialog");
            return;
        }

        // SentRequests is static, so ids sent from any instance are filtered here. Example: 80
        // friends with 10 already sent leave 70 candidates, of which the first 50 are shown.
        PopulatedFriends = tabUsers.Where(u => !SentRequests.Contains(u.Id)).Take(50).ToList();
        FriendCells = new List<FBFriendCell>();
        if (NoFriendsDisplay != null)
        {
            // Shown exactly while the list is empty.
            NoFriendsDisplay.SetActive(PopulatedFriends.Count == 0);
        }
        if (PopulatedFriends.Count == 0) 
        {
            return;
        }
        
        for (int i = 0; i < PopulatedFriends.Count; i++) 
        {
            var fbUser = PopulatedFriends[i];
            
            var row = Instantiate(FriendCellPrefab, Vector3.zero, Quaternion.identity) as FBFriendCell;
            
            // row is declared inside the loop, so each callback captures its own cell.
            row.Populate(fbUser, () => SendGiftCallback(row));
            
            row.transform.parent = ScrollArea.contentContainer.transform;
            // Each row sits 60 units below the one before: i = 0 at -30, i = 2 at -150.
            row.transform.localPosition = new Vector3(0, i * -60 - 30);
            
            if (row.Checkbox != null)
            {
                row.Checkbox.OnToggle += Checkbox_OnToggle;
            }

            FriendCells.Add(row);
        }
        
        // measureContentLength measures the whole ScrollArea inluding the children with tk2dUIScrollableArea component.
        // we represents and measures only the children of ScrollArea, excluding ScrollArea as it has no renderer.
        // so we have to adjust for that.
        ScrollArea.ContentLength = ScrollArea.MeasureContentLength() - 60f;
    }
    
    public void ClearButtonPressed()
    {
        SearchBox.Text = string.Empty;
        ConditionallySetDefaultList();
    }

    /// <summary>
    /// A non-empty query unticks both tabs and shows the search results; an empty one returns to
    /// the default list.
    /// </summary>
    public void OnSearch()
    {
        Debug.LogError("SEARCH_KEY: " + SearchBox.Text);
        if(!string.IsNullOrEmpty(SearchBox.Text))
        {
            SuggestedToggle.IsOn = false;
            PlayingToggle.IsOn = false;
            
            Populate(FacebookManager.Instance.LocalUser.SearchFriends(SearchBox.Text));
        }
        else
        {
            ConditionallySetDefaultList();
        }
    }
    
    /// <summary>
    /// Search text takes priority. Otherwise the app-friends list is fetched, and the Playing tab
    /// is used only if at least one of those friends has no recorded request; else Suggested is
    /// used. PlayingOnToggle then fetches the app friends again.
    /// </summary>
    private void ConditionallySetDefaultList()
    {
        if(!string.IsNullOrEmpty(SearchBox.Text))
        {
            Populate(FacebookManager.Instance.LocalUser.SearchFriends(SearchBox.Text));
        }
        else
        {
            FacebookManager.Instance.GetAppFriends(list => 
            {
                if(list.Count > 0)
                {
                    bool needsToSend = list.Exists(u => !SentRequests.Contains(u.Id));
                    if(needsToSend)
                    {
                        PlayingOnToggle();
                        return;
                    }
                }
                
                SuggestedOnToggle();
            });
        }
    }
    
    /// <summary>
    /// Clears the search text and makes the tabs exclusive, so a later ConditionallySetDefaultList
    /// does not treat the view as a search.
    /// </summary>
    public void PlayingOnToggle(tk2dUIToggleButton obj = null)
    {
        SearchBox.Text = string.Empty;
        SuggestedToggle.IsOn = false;
        PlayingToggle.IsOn = true;
        
        FacebookManager.Instance.GetAppFriends(Populate);
    }
    
    public void SuggestedOnToggle(tk2dUIToggleButton obj = null)
    {
        SearchBox.Text = string.Empty;
        SuggestedToggle.IsOn = true;
        PlayingToggle.IsOn = false;
        
        FacebookManager.Instance.GetNonAppFriends(Populate);
    }
    
    private void SendGiftCallback(FBFriendCell cell)
    {
        // With no gift config nothing is sent, so the row stays and is not recorded as sent.
        if(GiftConfig == null)
        {
            return;
        }
        // Logged with amount 1 and sent to this one user only.
        SentRequests.Add(cell.User.Id);
        StatsManager.Instance.LogEvent("FacebookGiftReciprocated", new Dictionary<string, object>()
        {
            {"id", GiftConfig.ObjectId},
            {"amount", 1},
        });
        FacebookManager.Instance.SendGift(
            GiftConfig.ObjectId, 
            GiftConfig.Message, 
            new [] {cell.User.Id}, 
            GiftConfig.Title, 
            GiftConfig.Data);
        
        // The user leaves both the shown and selected lists before the row is removed.
        if(PopulatedFriends.Contains(cell.User))
        {
            PopulatedFriends.Remove(cell.User);
        }
        
        if(SelectedFriends.Contains(cell.User))
        {
            SelectedFriends.Remove(cell.User);
        }
        
        ClearCell(cell);
    }
    
    /// <summary>
    /// Example: removing index 1 of three rows moves the old third row from -150 to -90. With
    /// animate false the remaining rows keep their positions, and a cell not in FriendCells is left
    /// alone.
    /// </summary>
    private void ClearCell(FBFriendCell cell, bool animate = true)
    {
        int index = FriendCells.IndexOf(cell);
        if(index < 0)
        {
            return;
        }
        
        FriendCells.Remove(cell);
        Destroy(cell.gameObject);
        
        if(FriendCells.Count == 0)
        {
            return;
        }
        
        if(!animate)
        {
            return;
        }

        for(int i = index; i < FriendCells.Count; i++)
        {
            FBFriendCell row = FriendCells[i];
            row.transform.localPosition = new Vector3(0, i * -60 - 30);
        }
    }
    
    void Checkbox_OnToggle (tk2dUIToggleButton obj)
    {
        // Finds the row by its checkbox; a toggle from a checkbox not in FriendCells is ignored.
        FBFriendCell cell = FriendCells.FirstOrDefault(c => c.Checkbox == obj);
        if(cell == null)
        {
            return;
        }
        
        // Example: with 5 rows shown, ticking the fifth makes the selection 5 and turns select-all
        // on; unticking any row turns it off.
        if(obj.IsOn)
        {
            SelectedFriends.Add(cell.User);
            //If the set has the same amount of people as want a gift select all should be toggle.
            SelectAllToggle.IsOn = (SelectedFriends.Count == PopulatedFriends.Count);
        }
        else
        {
            SelectedFriends.Remove(cell.User);
            SelectAllToggle.IsOn = false;
        }
        
        EnableSendButton(SelectedFriends.Count > 0);
    }
    
    private void EnableSendButton(bool enable)
    {
        string spriteName = enable
            ? "ui_button_chrome_green"
            : "ui_button_chrome_gray";
        
        // Disabling the collider blocks clicks on Send; the child sprite turns green or gray to
        // match.
        SendAllButton.GetComponent<Collider>().enabled = enable;
        tk2dSlicedSprite button = SendAllButton.GetComponentInChildren<tk2dSlicedSprite>();
        // A missing or destroyed sprite is skipped through Unity's object-to-bool check.
        if(button)
        {
            button.SetSprite(spriteName);
        }
    }
}
