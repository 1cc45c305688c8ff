/*
 * Builds the paytable help dialog from a slot config. Each layout shelf whose experiment filter
 * matches becomes a separator bar, a text row, or a symbol row listing its payouts. These are
 * stacked downward in Content, and the scroll length is set to their total. The play button, like
 * any other call to Close, closes the dialog and then raises OnPlayClicked.
 */
using System;
using System.Linq;
using Engine;
using UnityEngine;

public class HelpDialog : DialogView 
{
    public LoadingPanelEntry LoadingPanelEntryPrefab;
    public GameObject LoadingPanelSeperatorPrefab;
    
    public GameObject Content;
    public tk2dUIScrollableArea Scroll;
    public tk2dUIItem PlayButton;
    
    public event Action OnPlayClicked;
    
	private void Start () 
    {
        // Close is the override below, so this closes the dialog and then raises OnPlayClicked.
        PlayButton.OnClick += this.Close;
	}
    
    /// <summary>
    /// Overrides the base close so OnPlayClicked fires after the dialog has closed, whoever calls
    /// Close.
    /// </summary>
    public override void Close ()
    {
        base.Close();
        
        if (OnPlayClicked != null)
            OnPlayClicked();
    }
    
    public void BuildDialog(SlotConfig config, tk2dSpriteCollectionData spriteSource)
    {
        if(config.PaytableLayout != null)
        {
            // y is the running vertical position: rows take 70 units, separators 20 with the bar
            // in the middle.
            float y = 70f;
            int itemEntries = 0;
            // A shelf is built when it names no experiment, or when the user's value for that
            // experiment equals its Variant.
            foreach(var shelf in config.PaytableLayout)
            {
                //Check experiments for
                if(string.IsNullOrEmpty(shelf.Experiment) || UserManager.Instance.GetExperiment(shelf.Experiment) == shelf.Variant)
                {
                    float size = 1f;
                    float offset = 0;
                    //To support split images parse their name, column, rows.
                    int column = 1;
                    int row = 1;
                    string spriteName;
                    switch (shelf.Type)
                    {
                        case "Seperator":
                            // Starting from y 70, a separator draws its bar at 60 and leaves y at
                            // 50, where the next row sits.
                            y = y - 10;
                            GameObject bar = Instantiate(LoadingPanelSeperatorPrefab) as GameObject;
                            bar.transform.parent = Content.transform;
                            bar.transform.localPosition = new Vector3(127, y, -5);
                            y = y - 10;
                        break;
                        
                        case "Text":
                            LoadingPanelEntry newEntryText = Instantiate(LoadingPanelEntryPrefab) as LoadingPanelEntry;
                            newEntryText.Text.text = shelf.Text ?? string.Empty;
                            newEntryText.Text.Commit();
                            // Image must be set for Text and Symbol rows. A name containing ':'
                            // must have the form name:a:b with integer parts, or the split and
                            // conversion throw.
                            spriteName = shelf.Image;
                            //Split image, potentially more expensive handling of inputs
                            if(shelf.Image.Contains(":"))
                            {
                                // For "img:2:3", column 2 and row 3 give size 1/3 and offset 1 -
                                // 2/3 = 1/3, so ClipRect keeps a third of the height starting at
                                // 1/3. The sprite then moves by -h/2 + h/3 × 1.5 = 0; with column
                                // 1 the offset is 2/3 and the move is -h/3.
                                string[] names = shelf.Image.Split(':');
                                spriteName = names[0];
                                column = System.Convert.ToInt32(names[1]);
                                row = System.Convert.ToInt32(names[2]);
                                size = 1f/row;
                                offset = 1f-(size * column);
                                newEntryText.Sprite.SetSprite(spriteSource, spriteName);
                                newEntryText.Sprite.transform.localPosition = new Vector3(newEntryText.Sprite.transform.localPosition.x, newEntryText.Sprite.transform.localPosition.y - (newEntryText.Sprite.GetBounds().size.y)/2 + (newEntryText.Sprite.GetBounds().size.y)/row *  (column - 0.5f), newEntryText.Sprite.transform.localPosition.z);
                            }
                            else
                            {
                                newEntryText.Sprite.SetSprite(spriteSource, spriteName);
                            }
                            // Without a ':' the size stays 1 and the offset 0, so the rect keeps
                            // the whole sprite.
                            newEntryText.Sprite.ClipRect = new Rect(0, offset, 1f, size);
                            // The scale divides the constant by the sprite's width, or by its
                            // clipped height when that is larger. For example, width 2 and clipped
                            // height 3 give 7.5000005 / 3 ≈ 2.5.
                            float textSize = 7.5000005f/newEntryText.Sprite.GetBounds().size.x;
                            //Tried to normalize for different textures
                            if(newEntryText.Sprite.GetBounds().size.y * size > newEntryText.Sprite.GetBounds().size.x)
                            {
                                textSize = 7.5000005f/(newEntryText.Sprite.GetBounds().size.y * size);
                            }
                            newEntryText.Sprite.scale = new Vector3(textSize, textSize, textSize);
                            
                            newEntryText.transform.parent = Content.transform;
                            newEntryText.transform.localPosition = new Vector3(133, y, -5);
                            // Each text or symbol row takes the 70 units below its own y.
                            y = y-70;
                            itemEntries++;
                        break;
                        case "Symbol":
                            LoadingPanelEntry newEntrySymbol = Instantiate(LoadingPanelEntryPrefab) as LoadingPanelEntry;
                            // The row text is the symbol's payout list; a null Symbol gives an
                            // empty label. Clipping and scaling below match text rows.
                            newEntrySymbol.Text.text = GenerateSymbolText(shelf.Symbol, config);
                            newEntrySymbol.Text.Commit();
                            spriteName = shelf.Image;
                            if(shelf.Image.Contains(":"))
                            {
                                string[] names = shelf.Image.Split(':');
                                spriteName = names[0];
                                column = System.Convert.ToInt32(names[1]);
                                row = System.Convert.ToInt32(names[2]);
                                size = 1f/row;
                                offset = 1f-(size * column);
                                newEntrySymbol.Sprite.SetSprite(spriteSource, spriteName);
                                newEntrySymbol.Sprite.transform.localPosition = new Vector3(newEntrySymbol.Sprite.transform.localPosition.x, newEntrySymbol.Sprite.transform.localPosition.y - (newEntrySymbol.Sprite.GetBounds().size.y)/2 + (newEntrySymbol.Sprite.GetBounds().size.y)/row *  (column - 0.5f), newEntrySymbol.Sprite.transform.localPosition.z);
                            }
                            else
                            {
                                newEntrySymbol.Sprite.SetSprite(spriteSource, spriteName);
                            }
                            newEntrySymbol.Sprite.ClipRect = new Rect(0, offset, 1f, size);
                            float symbolSize = 7.5000005f/newEntrySymbol.Sprite.GetBounds().size.x;
                            //Tried to normalize for different textures
                            if(newEntrySymbol.Sprite.GetBounds().size.y * size > newEntrySymbol.Sprite.GetBounds().size.x)
                            {
                                symbolSize = 7.5000005f/(newEntrySymbol.Sprite.GetBounds().size.y * size);
                            }
                            newEntrySymbol.Sprite.scale = new Vector3(symbolSize, symbolSize, symbolSize);
                            
                            newEntrySymbol.transform.parent = Content.transform;
                            newEntrySymbol.transform.localPosition = new Vector3(133, y, -5);
                            y = y-70;
                            itemEntries++;
                        break;
                        
                    }
                }
            }
             
            // Content length is the span the rows (70 each) and separators (20 each) took from the start.
            Scroll.ContentLength = 70f - y;
        }
    }
    
    /// <summary>
    /// Lists each payout of the config whose Symbol equals this one, in config order, one per line
    /// as "count x = amount", with the amount scaled by HelpDialogMultiplier.
    /// </summary>
    public string GenerateSymbolText(Symbol symbol, SlotConfig slot)
    {
        if(symbol == null)
        {
            return string.Empty;
        }
        
        string text = string.Empty;
        int linecount = 0;
        var payout = slot.Payouts;
        
        //Payouts are hard cast to 10 for live
        double payoutTransform = slot.HelpDialogMultiplier;
        // A multiplier of 0 or less falls back to 10, so Count 3 and Amount 5 give the line "3x =
        // " followed by 50 in credit format.
        if(payoutTransform <= 0)
        {
            payoutTransform = 10;
        }
        foreach(Payout entry in payout) 
        {
            if(entry.Symbol == symbol)
            {
                // A newline goes only between lines, so one payout leaves no trailing newline and
                // no payouts give an empty string.
                if(linecount > 0)
                {
                    text += "\n";
                }
                text += entry.Count + "x = " + Util.CreditFormat(entry.Amount*payoutTransform, false, false, Util.DecimalFormat.OptionalDecimals);
                linecount++;
            }
        }
        return text;
    }
}
