/*
 * Chooses between the gift inbox and the Mfs dialog. Init fetches pending requests and shows Mfs
 * when there are none. Otherwise it shows the inbox, which is filled once the local user's friend
 * list has loaded. After the inbox accepts all gifts, OnSendGift switches the view to Mfs.
 */
using UnityEngine;

public class FBGiftDialog : DialogView
{
    public MFSDialog Mfs;
    public FBGiftInbox Inbox;

    private System.Action<FBRequest, int> OnGiftOpened;

    public void Init(System.Action<FBRequest, int> onGiftOpened)
    {
        OnGiftOpened = onGiftOpened;

        FacebookManager.Instance.GetRequests((requests) =>
        {
            if (requests == null || requests.Count == 0)
            {
                Inbox.gameObject.SetActive(false);

                Mfs.gameObject.SetActive(true);
                Mfs.Init();
            }
            else
            {
                Inbox.gameObject.SetActive(true);

                UnityRunner.Instance.StartCoroutine(FacebookManager.Instance.LoadLocalUser((FBUser user) =>
                {
                    // The inbox is already active but stays empty until the local user loads; the
                    // opened-gift callback given to Init is passed through unchanged.
                    Inbox.Populate(requests, user.Friends, OnSendGift, OnGiftOpened);
                }));

                Mfs.gameObject.SetActive(false);
            }
        },
        true);
    }

    private void OnSendGift()
    {
        Inbox.gameObject.SetActive(false);

        Mfs.gameObject.SetActive(true);
        Mfs.Init();
    }

}
