/*
 * Builds a clickable text label for menus. The constructor picks a font instance by size, sets the
 * text (optionally clipped), measures it, and registers a collider whose two callbacks call
 * Highlight. Create adds a small "arrow" image left of the text; it stays blank until Highlight
 * shows it. The Text setter and Highlight both reach that child, so they rely on Create having
 * run. Width and Height are the font's bounding rectangle times the text object's local scale,
 * recomputed after each Commit.
 */
using UnityEngine;

namespace QualeVel {
internal class ViewButtonLabel : ViewControl {
    /// <summary>
    /// Font component of the "Text" element, cached in the constructor; several members fetch the
    /// same component again with GetComponent.
    /// </summary>
    public exSpriteFont Font;

    public ViewButtonLabel(string _Text, ViewLabelSize Size, ViewControlAnchor _Anchor, Vector3 _Offset, string Command, float MaxWidth = 0f)
    {
        // Both commands get the same string, so activating and selecting the label issue one
        // command.
        OnActivateCommand = Command;
        SelectedCommand = Command;
        Anchor = _Anchor;
        // Only a matching size adds the "Text" element; every lookup below assumes one was added.
        if(Size == ViewLabelSize.Tiny) {
            AddElement("Text", AssetManager.TinyFontInstance);
            }
        if(Size == ViewLabelSize.Smaller) {
            AddElement("Text", AssetManager.SmallerFontInstance);
            }
        if(Size == ViewLabelSize.Small) {
            AddElement("Text", AssetManager.SmallFontInstance);
            }
        if(Size == ViewLabelSize.Medium) {
            AddElement("Text", AssetManager.MediumFontInstance);
            }
        if(Size == ViewLabelSize.Menu) {
            AddElement("Text", AssetManager.MenuFontInstance);
            }
        
        Font = Elements["Text"].GetComponent<exSpriteFont>();
        // A MaxWidth of 0 means no clipping; any other value sends the text through
        // ViewChat.ClipText with that width.
        if(MaxWidth != 0f){
            Font.text = ViewChat.ClipText(_Text, Elements["Text"].GetComponent<exSpriteFont>(), MaxWidth, true);
            }else{
            Font.text = _Text;
            }
        // The element's object is renamed to the unclipped text.
        Elements["Text"].name = _Text;
        Elements["Text"].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidCenter;
        if(!string.IsNullOrEmpty(_Text)){
            Font.Commit();
            }
        // Measured size in scaled units; e.g. a bounding width of 200 at local scale 0.5 gives
        // Width 100.
        Width = Elements["Text"].GetComponent<exSpriteFont>().boundingRect.width*Font.gameObject.transform.localScale.x;
        Height = Elements["Text"].GetComponent<exSpriteFont>().boundingRect.height*Font.gameObject.transform.localScale.y;
        Offset = _Offset;
        
        // The collider matches the measured text size and carries the command; its callbacks
        // switch the highlight on and off.
        AddCollider(Width, Height, Command, () => { Highlight(true); }, () => { Highlight(false); });
    }
    
    public string Text {
        get {
            return Font.text;
        }
        set {
            // Each change recommits the font, remeasures, resizes the collider and moves the arrow
            // 18 units left of the text's left edge and 3 below centre; for Width 100 the arrow
            // sits at x = -68.
            Font.text = value;
            Elements["Text"].GetComponent<exSpriteFont>().Commit();
            Width = Elements["Text"].GetComponent<exSpriteFont>().boundingRect.width*Font.gameObject.transform.localScale.x;
            Height = Elements["Text"].GetComponent<exSpriteFont>().boundingRect.height*Font.gameObject.transform.localScale.y;
            ResizeCollider(Width, Height);
            this["arrow"].Offset = new UnityEngine.Vector3(-(Width/2.0f)-18, -3, 0);
            // Empty text blanks the arrow image, so no arrow shows beside an empty label.
            if(string.IsNullOrEmpty(value)){
                (this["arrow"] as ViewImage).Image = "BaseAtlas1,Blank";
                }
            InternalLayout();
            }
        }
    /// <summary>
    /// Only remeasures from the current bounding rectangle; it neither commits nor moves the arrow.
    /// </summary>
    public override void Layout()
    {
        Width = Elements["Text"].GetComponent<exSpriteFont>().boundingRect.width*Font.gameObject.transform.localScale.x;
        Height = Elements["Text"].GetComponent<exSpriteFont>().boundingRect.height*Font.gameObject.transform.localScale.y;
    }
    
    /// <summary>
    /// Sets one fixed flat color with outline and shadow turned off and their colors fully
    /// transparent, tags the text object, then commits and remeasures so Width and Height follow
    /// the committed font.
    /// </summary>
    public void SetBrown()
    {
        Font.useOutline = false;
        Font.useShadow = false;
        Font.outlineColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        Font.shadowColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        Font.topColor = new Color(0.5084375f, 0.2428125f, 0.1021875f);
        Font.botColor = new Color(0.5084375f, 0.2428125f, 0.1021875f);
        Font.gameObject.tag = "nouitweenserious";
        Font.Commit();
        Width = Font.boundingRect.width*Font.gameObject.transform.localScale.x;
        Height = Font.boundingRect.height*Font.gameObject.transform.localScale.y;     
    }
    
    /// <summary>
    /// Same steps as SetBrown with a darker fixed color.
    /// </summary>
    public void SetDarkBrown()
    {
        Font.useOutline = false;
        Font.useShadow = false;
        Font.outlineColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        Font.shadowColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        Font.topColor = new Color(0.2084375f, 0.1428125f, 0.0521875f);
        Font.botColor = new Color(0.2084375f, 0.1428125f, 0.0521875f);
        Font.gameObject.tag = "nouitweenserious";
        Font.Commit();
        Width = Font.boundingRect.width*Font.gameObject.transform.localScale.x;
        Height = Font.boundingRect.height*Font.gameObject.transform.localScale.y;
    }
    
    /// <summary>
    /// Turning the highlight on with text present optionally plays a click sound, sets the
    /// highlight color and shows the arrow; with empty text it only blanks the arrow. Turning it
    /// off with text present restores the normal color and blanks the arrow; with empty text it
    /// changes nothing.
    /// </summary>
    public override void Highlight(bool bEnable = true, bool bDoSounds = true)
    {
        if(bEnable){
            if(!string.IsNullOrEmpty(Text)){
                if(bDoSounds){
                    SoundManager.PlaySound("blip_click");
                }
                Elements["Text"].GetComponent<exSpriteFont>().topColor = new Color(0.99609375f, 0.51953125f, 0.24609375f);
                Elements["Text"].GetComponent<exSpriteFont>().botColor = new Color(0.99609375f, 0.51953125f, 0.24609375f);
                (this["arrow"] as ViewImage).Image = "MainMenuAltas1,select_arrow";
                // Lays the control out again after the color and arrow image change.
                InternalLayout();
                }else{
                (this["arrow"] as ViewImage).Image = "BaseAtlas1,Blank";
                }
            }else{
            if(!string.IsNullOrEmpty(Text)){
                Elements["Text"].GetComponent<exSpriteFont>().topColor = new Color(0.99609375f, 0.890625f, 0.19921875f);
                Elements["Text"].GetComponent<exSpriteFont>().botColor = new Color(0.99609375f, 0.890625f, 0.19921875f);
                (this["arrow"] as ViewImage).Image = "BaseAtlas1,Blank";
                InternalLayout();
                }
            }
    }
    
    /// <summary>
    /// The arrow's x offset uses the Width measured in the constructor, placing it 18 units left of
    /// the text. It is shrunk to half scale and then blanked, so it appears only while highlighted.
    /// </summary>
    public override void Create()
    {
        AddChild("arrow", new ViewImage("MainMenuAltas1,select_arrow", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(-(Width/2.0f)-18, -3, 0), false));
        (this["arrow"] as ViewImage).SetScale(0.5f, 0.5f);
        (this["arrow"] as ViewImage).Image = "BaseAtlas1,Blank";
    }
    }
}
