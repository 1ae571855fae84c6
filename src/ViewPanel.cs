/*
 * Implements a scrollable container and its scrollbar. A ViewPanel moves its own Offset through
 * Scroll calls made between BeginScroll and EndScroll. ScrollMin and ScrollMax form a range
 * relative to the start offset captured on its first Update. While no drag is active, Update
 * clamps the offset back into range and snaps horizontal positions to a grid. A ViewPanelScrollbar
 * registers itself on the panel, reads the scrolled fraction each frame to place its tab, and
 * supplies a ratio that converts tab drags into panel movement. With clipping on, children outside
 * a vertical band are hidden after each layout.
 */
using System;
using UnityEngine;

namespace QualeVel {
public class ViewPanelScrollbar : ViewControl
{
    private ViewPanel MyPanel;
    /// <summary>
    /// Last fraction drawn; -1 lies outside 0..1, so the first Update always places the tab.
    /// </summary>
    private float Position = -1f;

    public ViewPanelScrollbar(ViewPanel _Panel, ViewControlAnchor _Anchor, Vector3 _Offset, float _Height)
    {
        MyPanel = _Panel;
        Anchor = _Anchor;
        Offset = _Offset;
        Width = 30.0f;
        Height = _Height;
        // Links itself into the panel so Scroll can use GetRatio while the tab is dragged.
        MyPanel.Scrollbar = this;
    }

    public float GetRatio()
    {
        // Scales against ScrollMax and a 768-tall reference height; e.g. Height 384 on a 768-pixel
        // screen with ScrollMax 300 gives 2*300/1536 = 0.390625.
        float R = 2.0f * (MyPanel.ScrollMax/((768/Height)* Screen.height));
        return R;
        }

    public override void Create()
    {
        AddChild("ScrollTop", new ButtonControl("BaseAtlas1,cr_button_scroll_arrow", "BaseAtlas1,cr_button_scroll_arrow_highlight", ViewControlAnchor.TopCenter, new Vector3(0, 0, 0), "Command-ScrollUp"));
        AddChild("ScrollBottom", new ButtonControl("BaseAtlas1,cr_button_scroll_arrow", "BaseAtlas1,cr_button_scroll_arrow_highlight", ViewControlAnchor.BotCenter, new Vector3(0, 0, 0), "Command-ScrollDown"));
        // The background sits at z 10, behind the buttons, and is sized to the bar height minus
        // 60.
        AddChild("ScrollBackground", new ViewImage("BaseAtlas1,cr_scroll_bg_tile", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0, 0, 10), false));
        (this["ScrollBackground"] as ViewImage).Sprite.customSize = true;
        (this["ScrollBackground"] as ViewImage).Sprite.height = Height-(60);
        (this["ScrollBottom"] as ButtonControl).Sprite.VFlip();
        // The last argument matches the collider name that ViewPanel.BeginScroll looks for to
        // start a tab drag.
        AddChild("Pip", new ViewImage("BaseAtlas1,cr_scroll_tab", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0, 0, 0), false, 1.0f, "ScrollTab!"));
    }

    public override void Update()
    {
        // The tab moves only when the fraction changes. With a 120-tall tab, its centre starts at
        // (Height-120)/2 and drops by (Height-120)*R. For Height 400 that is 140 at 0, 0 at 0.5
        // and -140 at 1.
        float R = MyPanel.GetPercentageScrolled();
        if(Position != R){
            float PipHeight = 120;
            float PipY = (Height-PipHeight)/2.0f;
            float PipNewY = PipY - ((Height-PipHeight)*R);
            this["Pip"].Offset = new Vector3(0, PipNewY, 5);
            InternalLayout();
            Position = R;
            }
        }
    }

public class ViewPanel : ViewControl
{
    /// <summary>
    /// Axis mode; Neither makes Scroll ignore all movement.
    /// </summary>
    public ViewPanelScrolling Scrolling = ViewPanelScrolling.Neither;

    public float ScrollSnapX = 16;
    public float ScrollSnapY = 32;
    /// <summary>
    /// ScrollMin and ScrollMax are offsets from StartX/StartY, not absolute positions.
    /// </summary>
    public float ScrollMin = -250;
    public float _ScrollMax = 0;
    /// <summary>
    /// A value below ScrollMin stores ScrollMin instead, keeping the range from inverting as long
    /// as ScrollMin is not raised afterwards.
    /// </summary>
    public float ScrollMax { get { return _ScrollMax; } set {
        if(value < ScrollMin){
            _ScrollMax = ScrollMin;
            return;
            }
        _ScrollMax = value;
        } }
    /// <summary>
    /// Set by the ViewPanelScrollbar constructor; while null, tab drags are only inverted, not
    /// rescaled.
    /// </summary>
    public ViewPanelScrollbar Scrollbar = null;
    public bool BeingScrolled = false;
    public bool ScrollbarDrag = false;
    public float XVelocity = 0.0f;
    public float YVelocity = 0.0f;
    /// <summary>
    /// -99999 marks a start offset as not yet captured; Update records the current Offset on its
    /// first run.
    /// </summary>
    public float StartX = -99999;
    public float StartY = -99999;
    /// <summary>
    /// Set by VScrollForce and cleared by BeginScroll; while set, Update does no clamping or
    /// snapping.
    /// </summary>
    bool bSkipSnap = false;
    /// <summary>
    /// ClipYMin and ClipYMax bound the child positions that stay visible when ClipChildren is on.
    /// </summary>
    public bool ClipChildren = false;
    public float ClipYMin = 0;
    public float ClipYMax = 0;

    public ViewPanel()
    {
    }
    
    public ViewPanel(ViewPanelScrolling _Scrolling)
    {
        Scrolling = _Scrolling;
    }
    
    public ViewPanel(ViewPanelScrolling _Scrolling, ViewControlAnchor _Anchor)
    {
        Scrolling = _Scrolling;
        Anchor = _Anchor;
        Offset = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Hiding or showing the panel copies the state to each direct child.
    /// </summary>
    public override void OnHiddenChanged()
    {
        foreach(ViewControl Child in Controls.Values){
            Child.bHidden = bHidden;
            }
    }
    public override void Create()
    {
    }
    
    /// <summary>
    /// Starts a drag and re-enables snapping. The finger position is converted through the UI
    /// camera and cast as a ray along +z from far in front. If any hit collider is the scrollbar
    /// tab, later Scroll calls are treated as tab drags.
    /// </summary>
    public void BeginScroll(Vector2 FingerPos)
    {
        bSkipSnap = false;
        BeingScrolled = true;
        Vector3 Point = GameObject.Find("_UICamera").GetComponent<Camera>().ScreenToWorldPoint(FingerPos);
        RaycastHit[] hits = Physics.RaycastAll(new Vector3(Point.x, Point.y, -10000), new Vector3(0, 0, 1));
        foreach (RaycastHit hit in hits) {
            if(hit.collider.name == "ScrollTab!"){
                ScrollbarDrag = true;
                }
            }
        }
    public void EndScroll()
    {
        BeingScrolled = false;
        ScrollbarDrag = false;
        }
        
    /// <summary>
    /// Runs after each layout via AfterLayout. A child below ClipYMin or above ClipYMax is hidden
    /// and any other is shown, overwriting its hidden flag either way.
    /// </summary>
    public void Clip()
    {
        if(ClipChildren){
            foreach(ViewControl Child in Controls.Values){
                Vector3 Pos = Child.Position;
                if(Pos.y < ClipYMin || Child.Position.y > ClipYMax){
                    Child.bHidden = true;
                    }else{
                    Child.bHidden = false;
                    }
                }
            }
        }

    public override void Layout()
    {
        }
    public override void AfterLayout()
    {
        Clip();
    }

    public override void Update()
    {
        // Start offsets are captured before the skip check, so they get set even while snapping is
        // suspended.
        if(StartX == -99999){
            StartX = Offset.x;
            }
        if(StartY == -99999){
            StartY = Offset.y;
            }
        if(bSkipSnap)
            return;
        // Resting state: velocities reset and the offset is pulled back into range.
        if(!BeingScrolled){
            XVelocity = 0.0f;
            YVelocity = 0.0f;
            if(Scrolling == ViewPanelScrolling.Horizontal || Scrolling == ViewPanelScrolling.Both){
            // Snaps to the nearest multiple of ScrollSnapX from StartX, then clamps. E.g. StartX
            // 0, Offset.x 23 and ScrollSnapX 16 give 1.4375, rounded to 1, so 16.
            float Division = (Offset.x-StartX)/ScrollSnapX;
            float NearestDivision = Mathf.Round(Division);
            float NewOffset = (NearestDivision*ScrollSnapX)+StartX;
            if(ScrollMin+StartX > NewOffset){
                NewOffset = ScrollMin+StartX;
                }
            if(ScrollMax+StartX < NewOffset){
                NewOffset = ScrollMax+StartX;
                }
            // Lays out only when the offset actually moved.
            if(Offset.x != NewOffset){
                Offset.x = NewOffset;
                InternalLayout();
                }
            }
            if(Scrolling == ViewPanelScrolling.Vertical || Scrolling == ViewPanelScrolling.Both){
            // The vertical axis is clamped to the range but not snapped.
            float NewOffset = Offset.y;
            if(Offset.y < ScrollMin+StartY){ 
                NewOffset = ScrollMin+StartY;
                }
            if(Offset.y > ScrollMax+StartY){
                NewOffset = ScrollMax+StartY;
                }
            if(Offset.y != NewOffset){
                Offset.y = NewOffset;
                InternalLayout();
                }
            }
            }
        }
    
    /// <summary>
    /// Eases the offset toward the top bound by at most y per call and suspends Update's clamping
    /// until the next BeginScroll. E.g. from 100 toward 300 with y 50, it moves to 150. Does
    /// nothing during a drag or when already past the bound.
    /// </summary>
    public void VScrollForce(float y)
    {
        if(!BeingScrolled){
                if(Offset.y > ScrollMax+StartY)
                    return;
                Offset.y = Mathf.MoveTowards(Offset.y, ScrollMax+StartY, y);
                bSkipSnap = true;
                InternalLayout();
                }
    }
    
    public float GetPercentageScrolled()
    {
        try{
            // StartY cancels out, so the divisor is ScrollMax minus ScrollMin, and a zero range
            // becomes 1. ScrollMin -250, ScrollMax 250, StartY 0 and Offset.y 0 give 250/500 =
            // 0.5. Any exception yields 0.
            float Divisor = ((ScrollMax+StartY)-(ScrollMin+StartY));
        if(Divisor == 0){
           Divisor = 1;
           }
        return Mathf.Clamp((Offset.y-(ScrollMin+StartY)) / Divisor, 0.0f, 1.0f);
        }catch(Exception){
                return 0.0f;
                }
        }

    public void Scroll(float x, float y, bool bOneTime = false)
    {
        // During a drag, the delta is also recorded, doubled, as a velocity.
        if(BeingScrolled){
            XVelocity = x*2.0f;
            YVelocity = y*2.0f;
            }
        // A drag on the scrollbar tab moves the opposite way, scaled by the bar's ratio when a bar
        // is linked.
        if(ScrollbarDrag){
            y = -y;
            if(Scrollbar != null){
                y = y*Scrollbar.GetRatio();
                }
            }
        if(Scrolling == ViewPanelScrolling.Neither)
            return;
        // Rubber band for single-axis modes: moving further past a bound keeps only 15% of the
        // delta, e.g. 20 units outward adds 3. Both mode gets no damping.
        if(Scrolling == ViewPanelScrolling.Horizontal){
            if(Offset.x < ScrollMin+StartX && x < 0){
                x *= 0.15f;
                }
            if(Offset.x > ScrollMax+StartX && x > 0){
                x *= 0.15f;
                }
            }else if(Scrolling == ViewPanelScrolling.Vertical){
            if(Offset.y < ScrollMin+StartY && y < 0){
                y *= 0.15f;
                }
            if(Offset.y > ScrollMax+StartY && y > 0){
                y *= 0.15f;
                }
            }
        if(Scrolling == ViewPanelScrolling.Horizontal || Scrolling == ViewPanelScrolling.Both){
            Offset.x += x;
            }
        if(Scrolling == ViewPanelScrolling.Vertical || Scrolling == ViewPanelScrolling.Both){
            Offset.y += y;
            }
        // A one-time scroll clamps the vertical offset into range at once instead of waiting for
        // Update; the horizontal offset is left as is.
        if(bOneTime){
            float NewOffset = Offset.y;
            if(Offset.y < ScrollMin+StartY){
                NewOffset = ScrollMin+StartY;
                }
            if(Offset.y > ScrollMax+StartY){
                NewOffset = ScrollMax+StartY;
                }
            Offset.y = NewOffset;
            }
        // Lays out after every scroll in any mode but Neither, even when the delta was zero.
        InternalLayout();
    }
}
}
