/*
 * Shows a title, body text and action button on a background resized to fit the text, with an
 * optional X button. Init sets the text and measures rendered bounds to size the background. It
 * then shifts the title, X and action button, and stores the click action. A click goes to
 * Trigger, which may close the dialog, runs the action and clears it.
 */
using UnityEngine;

public class GenericDialog : DialogView
{
    public tk2dSlicedSprite Background;
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dUIItem ActionButton;
    public tk2dUIItem XButton;
    
    private System.Action ClickAction;
    private bool CloseOnAction;
    
    private float DefaultWidth = 583f;
    private float DefaultHeight = 250f;
    /// <summary>
    /// Both values are in background dimension units and are added to the measured text height in
    /// Init.
    /// </summary>
    private float TitleOffset = 20f;
    private float PaddingHeight = 150f;

    void Start ()
    {
        XButton.OnClick += XButton_Click;
        ActionButton.OnClick += ActionButton_Click;
    }

    public void Init(string title, string text, System.Action onAction, bool showXButton=false, bool closeOnAction=true)
    {
        float paddingHeight = PaddingHeight;
        float titleOffset = 0f;
        // Read before the new text is set and committed, so this is the body height of the
        // previous text; the shifts below use the growth from it.
        float offset = BodyText.GetComponent<Renderer>().bounds.size.y;
        
        TitleText.text = title;
        BodyText.text = text;
        
        // if we have a title, add the title offset
        if (title != string.Empty)
        {
            // A non-empty title adds 20 to the height and pushes the body down by the same amount.
            titleOffset += TitleOffset;
        }
        
        // commit text
        TitleText.Commit();
        BodyText.Commit();
        
        // update size
        Background.dimensions = new Vector2(100, 100);
        // With the background forced to 100 by 100, its world bounds give the
        // dimension-units-per-world-unit ratio: if 100 units render 4 world units tall, defaultY
        // is 25.
        float modifierX = Background.GetComponent<Renderer>().bounds.size.x;
        float defaultX = 100f / modifierX;

        float modifierY = Background.GetComponent<Renderer>().bounds.size.y;
        float defaultY = 100f / modifierY;
        
        float titleSize = TitleText.GetComponent<Renderer>().bounds.size.y;
        float bodySize = BodyText.GetComponent<Renderer>().bounds.size.y;
        float textSize = (titleSize + bodySize) * defaultY;
        
        // The height is padding plus title offset plus text height in dimension units, e.g. 150 +
        // 20 + 2 world units × 25 = 220.
        float newSize = paddingHeight + titleOffset + textSize;

        Background.dimensions = new Vector2(DefaultWidth, newSize);
        
        // The shift is half the body's growth plus the title height. The title and X move up by it
        // and the action button moves down, each divided by lossyScale.y to turn world units into
        // local units. The shift is added to the current positions.
        float newPosition = (bodySize - offset) * 0.5f + titleSize;
        
        float newButtonPosition = (bodySize - offset) * 0.5f + titleSize;
      
        TitleText.transform.localPosition = new Vector3(TitleText.transform.localPosition.x, TitleText.transform.localPosition.y + (newPosition) * (1 / TitleText.transform.lossyScale.y), TitleText.transform.localPosition.z);
        BodyText.transform.localPosition = new Vector3(BodyText.transform.localPosition.x, BodyText.transform.localPosition.y - titleOffset, BodyText.transform.localPosition.z);
        XButton.transform.localPosition = new Vector3(XButton.transform.localPosition.x, XButton.transform.localPosition.y + (newPosition) * (1 / XButton.transform.lossyScale.y), XButton.transform.localPosition.z);
        ActionButton.transform.localPosition = new Vector3(ActionButton.transform.localPosition.x, ActionButton.transform.localPosition.y - (newButtonPosition) * (1 / ActionButton.transform.lossyScale.y), ActionButton.transform.localPosition.z);
        
        if(onAction != null)
        {
            // Handlers are appended, so every Init before a click adds one and all of them run on
            // that click; Trigger clears them.
            ClickAction += onAction;
        }
        
        XButton.gameObject.SetActive(showXButton);
        
        CloseOnAction = closeOnAction;
    }
    
    void XButton_Click ()
    {
        Trigger(null, false);
    }
    
    void ActionButton_Click()
    {
        Trigger(ClickAction, true, CloseOnAction);
    }
    
    /// <summary>
    /// Closes first when close is true, then runs the action, then drops the stored action. The X
    /// button always closes and runs nothing; the action button closes only if closeOnAction was
    /// set.
    /// </summary>
    void Trigger(System.Action action, bool actionClick, bool close = true)
    {
        if(close)
        {
            Close();
        }
        
        if (action != null)
            action();
        
        ClickAction = null;
    }
}
