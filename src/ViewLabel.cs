/*
 * Builds a static text label. The constructor picks a font instance by size, sets the text
 * (optionally clipped to MaxWidth), anchors it at its centre and measures it. The Text setter,
 * Layout and the two color methods all recommit or reread the font. Each resets Width and Height
 * to the bounding rectangle times the text object's local scale. Unlike the button label, it has
 * no command, collider or arrow.
 */
using UnityEngine;

namespace QualeVel {
internal class ViewLabel : ViewControl {
    /// <summary>
    /// Cached font component of the "Text" element.
    /// </summary>
    public exSpriteFont Font;

    public ViewLabel(string _Text, ViewLabelSize Size, ViewControlAnchor _Anchor, Vector3 _Offset, float MaxWidth = 0f)
    {
        Anchor = _Anchor;
        // At most one branch can match; an unlisted size adds no "Text" element, and the lookups
        // below need one.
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
        // Zero MaxWidth leaves the text unclipped; otherwise ViewChat.ClipText trims it to that
        // width.
        if(MaxWidth != 0f){
            Font.text = ViewChat.ClipText(_Text, Elements["Text"].GetComponent<exSpriteFont>(), MaxWidth, true);
            }else{
            Font.text = _Text;
            }
        Elements["Text"].name = _Text;
        Elements["Text"].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidCenter;
        // Commit runs only for non-empty text.
        if(!string.IsNullOrEmpty(_Text)){
            Font.Commit();
            }
        // For example, a bounding rectangle of 120 by 30 at local scale 0.5 yields Width 60 and
        // Height 15.
        Width = Elements["Text"].GetComponent<exSpriteFont>().boundingRect.width*Font.gameObject.transform.localScale.x;
        Height = Elements["Text"].GetComponent<exSpriteFont>().boundingRect.height*Font.gameObject.transform.localScale.y;
        Offset = _Offset;
    }
    
    public string Text {
        get {
            return Font.text;
        }
        set {
            // Setting text always commits and remeasures, but unlike the button label this setter
            // does not call InternalLayout.
            Font.text = value;
            Elements["Text"].GetComponent<exSpriteFont>().Commit();
            Width = Elements["Text"].GetComponent<exSpriteFont>().boundingRect.width*Font.gameObject.transform.localScale.x;
            Height = Elements["Text"].GetComponent<exSpriteFont>().boundingRect.height*Font.gameObject.transform.localScale.y;
            }
        }
    /// <summary>
    /// Remeasures without committing, so the size reflects the last Commit.
    /// </summary>
    public override void Layout()
    {
        Width = Elements["Text"].GetComponent<exSpriteFont>().boundingRect.width*Font.gameObject.transform.localScale.x;
        Height = Elements["Text"].GetComponent<exSpriteFont>().boundingRect.height*Font.gameObject.transform.localScale.y;
    }
    
    /// <summary>
    /// Fixed flat color: outline and shadow are turned off with transparent colors. Then the
    /// object's tag is set, the font committed and the size remeasured.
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
    }
}
