/*
 * Asks the player to log in with Facebook: the OK button runs OnLoginFacebook and closes, while
 * the close button only closes. Init raises the Facebook button's sorting order to 2 while the
 * prompt is up. Close restores the value cached in Start and drops the callback.
 */
using UnityEngine;

public class FBLoginPrompt : DialogView
{
    public tk2dUIItem OkButton;
    public tk2dUIItem CloseButton;
    public tk2dTextMesh DescriptionText;
    public tk2dSprite FacebookButton;

    public System.Action OnLoginFacebook { get; set; }

    private int SortingOrder;

	// Use this for initialization
	void Start () 
    {
        if (OkButton != null)
        {
            OkButton.OnClick += OkButton_OnClick;
        }

        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        if ( FacebookButton != null )
        {
            // This is the value Close restores, and it is read only once, here in Start.
            SortingOrder = FacebookButton.SortingOrder;
        }
	}

    public void Init()
    {
        if (FacebookButton != null)
        {
            FacebookButton.SortingOrder = 2;
        }
    }
	
    void CloseButton_OnClick()
    {
        Close();
    }

    void OkButton_OnClick()
    {
        if (OnLoginFacebook != null)
        {
            OnLoginFacebook();
        }

        Close();
    }

    public override void Close()
    {
        if (FacebookButton != null)
        {
            FacebookButton.SortingOrder = SortingOrder;
        }

        // Cleared so that a callback set for one showing is not run by a later OK press.
        OnLoginFacebook = null;

        base.Close();
    }
}
