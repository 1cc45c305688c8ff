/*
 * Shows a message with a close button, plus an optional action button, X button, header and sound.
 * Init stores the per-call handlers. Each click goes to Trigger, which closes the dialog, runs
 * that button's handler and then the matching public OnClose or OnAction listener.
 */
using UnityEngine;

/// <summary>
/// Dialog used for very generic stat messages.
/// </summary>
public class GenericTextDialog : DialogView
{
    public GameObject HeaderImage;
    public tk2dTextMesh BodyText;
    public tk2dUIItem CloseButton;
    public tk2dUIItem ActionButton;
    public tk2dUIItem XButton;
    public AudioSource AchievementSound;
    
    private System.Action ClickClose;
    private System.Action ClickAction;
    
    public System.Action OnClose;
    public System.Action OnAction;
    
	// Use this for initialization
	void Start () 
    {
        if(XButton != null)
        {
            XButton.OnClick += XButton_Click;
        }
        
        CloseButton.OnClick += CloseButton_Click;
        ActionButton.OnClick += ActionButton_Click;
	}
    
    public void Init(string text, System.Action onAction, System.Action onClose = null, bool showHeader = true, bool playSound = true, bool showXButton = false)
    {
        if(HeaderImage != null)
        {
            HeaderImage.SetActive(showHeader);
        }
        
        if(XButton != null)
        {
            XButton.gameObject.SetActive(showXButton);
        }
        
        // This only stops the sound; with playSound true nothing here starts it.
        if(!playSound && AchievementSound != null)
        {
            AchievementSound.Stop();
        }
        
        BodyText.text = text;
        
        // The action button appears only when onAction is given. The close button then moves to x
        // -87 beside it; otherwise it is centred at 0.
        bool showActionButton = onAction != null;
        ActionButton.gameObject.SetActive(showActionButton); 
        Vector3 pos = CloseButton.transform.localPosition;
        if (showActionButton)
        {
            // Handlers are appended, so repeated Init calls before a click add up; Trigger clears
            // them.
            ClickAction += onAction;
            pos.x = -87;
        }
        else
        {
            pos.x = 0;
        }
        
        if(onClose != null)
        {
            ClickClose += onClose;
        }
        
        CloseButton.transform.localPosition = pos;
        
        // commit text
        BodyText.Commit();
    }

	void XButton_Click ()
	{
        Trigger(null, false);
	}

    void CloseButton_Click()
    {
        Trigger(ClickClose, false);
    }
    
    void ActionButton_Click()
    {
        Trigger(ClickAction, true);
    }
    
    /// <summary>
    /// Order: close, run the per-call handler, then the listener. The X button passes no handler
    /// and counts as a close.
    /// </summary>
    void Trigger(System.Action action, bool actionClick)
    {
        Close();
        
        if (action != null)
            action();
        
        if(!actionClick)
        {
            if(OnClose != null)
            {
                OnClose();
            }
        }
        else
        {
            if(OnAction != null)
            {
                OnAction();
            }
        }
        
        // OnAction is not reset, so it is still set on the next use of this instance.
        OnClose = null;
        ClickClose = null;
        ClickAction = null;
    }
}
