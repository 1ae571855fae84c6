/*
 * Shows an item as a two-sided card. The front face holds the item's image and name, and a back
 * face, rotated half a turn and parented to the front, holds the description. Every flip command
 * embeds a per-card GUID, so OnCommand reacts only to its own card. Flip then turns the face half
 * a revolution, which brings the back into view. Armor cards replace the item image with a
 * dressing-doll animation built from the item's doll images. Cards built with a label get a buy
 * button whose selection command matches the card's.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace QualeVel
{
    class ItemCardControl : ViewControl
    {
        /// <summary>
        /// Flipped is toggled by Flip and tracks which side is meant to face the viewer; the
        /// rotation tween itself does not read it.
        /// </summary>
        public bool Flipped=false;
		public string CardGUID;
        public string ItemID = String.Empty;
        public string Label;
        public string BuyCommand;
        public string Hotkey= "Accept";
        public float Scale = 1;
        private string Command;

        private Dictionary<string, exSpriteFont> ResourceTexts = new Dictionary<string, exSpriteFont>();
        private Dictionary<string, int> ResourceCosts = new Dictionary<string, int>();

        public ItemCardControl(string Item, UnityEngine.Vector3 _Offset, float _Scale=1)
		{
			// The GUID is written as 32 hex characters with the hyphens removed, which keeps
			// command strings and object names unique to this card.
			CardGUID=Guid.NewGuid().ToString().Replace("-", String.Empty);
            // OnCommand compares against "FlipCard"+CardGUID, which is this string without the
            // "TapCommand{nopunch}-" prefix.
            Command = "TapCommand{nopunch}-FlipCard"+CardGUID;
            InfoCommand = Command;
            SelectedCommand = Command;
            Anchor = ViewControlAnchor.MidCenter;
            Offset = _Offset;
            ItemID = Item;
            Height = 0;
            Width = 0;
            Scale = _Scale;
        }

        /// <summary>
        /// An _Hotkey of "_flip" works as a sentinel. Selecting the card then flips it and no
        /// hotkey is bound. Any other value makes selection run _BuyCommand and uses the value as
        /// the hotkey.
        /// </summary>
        public ItemCardControl(string Item, ViewControlAnchor _Anchor, UnityEngine.Vector3 _Offset, string _Label, string _BuyCommand, string _Hotkey = "", float _Scale=1)
		{
			CardGUID=Guid.NewGuid().ToString().Replace("-", String.Empty);
            BuyCommand = _BuyCommand;
            Command = "TapCommand{nopunch}-FlipCard"+CardGUID;
            if (_Hotkey == "_flip")
            {
                SelectedCommand = "TapCommand-FlipCard"+CardGUID;
                Hotkey = String.Empty;
            }
            else
            {
                SelectedCommand = _BuyCommand;
                Hotkey = _Hotkey;
            }
            Scale = _Scale;
            Anchor = _Anchor;
            Offset = _Offset;
            ItemID = Item;
            Label = _Label;
            Height = 0;
            Width = 0;
            InfoCommand = "TapCommand{nopunch}-FlipCard"+CardGUID;
        }

        public void Flip()
        {
            Flipped = !Flipped;
            // Finish completes any running tween first, so repeated flips never stack partial
            // rotations. RotateBy takes its amount in full revolutions, so 0.5 is a 180° turn over
            // half a second.
            iTween.Finish(Elements["ButtonFace"]);
            iTween.RotateBy(Elements["ButtonFace"], new UnityEngine.Vector3(0, 0.5f, 0), 0.5f);
        }

        public override bool OnCommand(string ID)
        {
            // Only this card's own flip ID is claimed with true; any other ID returns false.
            if (ID == "FlipCard"+CardGUID)
            {
                Flip();
                return true;
            }
            return false;
        }

        public override void Disable()
        {
            base.Disable();
        }

        /// <summary>
        /// The ContainsKey checks let Highlight run safely before Create has added the sprites. The
        /// click sound plays only when highlighting on and only if bDoSounds is set.
        /// </summary>
        public override void Highlight(bool bEnable, bool bDoSounds=true)
        {
            if (bEnable)
            {
                if (Elements.ContainsKey("ButtonFace"))
                    SpriteManager.Instance.SetSprite(Elements["ButtonFace"], "BaseAtlas1,card_highlight");

                if (Elements.ContainsKey("CardBack"))
                    SpriteManager.Instance.SetSprite(Elements["CardBack"], "BaseAtlas1,ItemCardBack_highlight");
                if (bDoSounds) SoundManager.PlaySound("blip_click");
            }
            else
            {
                if (Elements.ContainsKey("ButtonFace"))
                    SpriteManager.Instance.SetSprite(Elements["ButtonFace"], "TownUIAtlas1,card");

                if (Elements.ContainsKey("CardBack"))
                    SpriteManager.Instance.SetSprite(Elements["CardBack"], "BaseAtlas1,ItemCardBack");
            }
        }

        public override void Create()
        {
            // What kind of item are we dealing with?
            ActorBlueprint bp=null;
            // An ItemID missing from the blueprints leaves bp null and the type as "Accessory".
            // Later steps still index Blueprints[ItemID] directly, though, so any non-empty ItemID
            // must exist there.
            if (ActorFactory.Factory.Blueprints.ContainsKey(ItemID))
                bp=ActorFactory.Factory.Blueprints[ItemID];

            AddElement("ButtonFace", SpriteManager.Instance.CreateSprite("TownUIAtlas1,card", exPlane.Anchor.MidCenter));

            string CardType = "Accessory";

            if (bp!=null)
            {
                // The tag checks run in sequence and the last match wins. An item tagged both
                // IsWeapon and IsArmor becomes Armor, and IsAccessory overrides every other tag.
                if (bp.HasTag("IsWeapon"))
                    CardType = "Weapon";

                if (bp.HasTag("IsArmor"))
                    CardType = "Armor";

                if (bp.HasTag("IsConsumable"))
                    CardType = "Consumable";

                if (bp.HasTag("IsAccessory"))
                    CardType = "Accessory";
            }

            // The face object is named with the same flip command string held in Command, as is
            // the collider below.
            Elements["ButtonFace"].name = "TapCommand{nopunch}-FlipCard"+CardGUID;
            Elements["ButtonFace"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;;
            Elements["ButtonFace"].GetComponent<exSprite>().ppfScale = new UnityEngine.Vector2(Scale, Scale);

            // These values are overwritten from the back sprite a few lines down, so the final
            // size is the back's size times Scale.
            Width = Elements["ButtonFace"].GetComponent<exSprite>().width * Scale;
            Height = Elements["ButtonFace"].GetComponent<exSprite>().height * Scale;

            AddElement("CardBack", SpriteManager.Instance.CreateSprite("BaseAtlas1,ItemCardBack", exPlane.Anchor.MidCenter));
            Elements["CardBack"].name = "Card"+CardGUID;
            Elements["CardBack"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;;
            Elements["CardBack"].GetComponent<exSprite>().ppfScale = new UnityEngine.Vector2(Scale, Scale);

            Width = Elements["CardBack"].GetComponent<exSprite>().width * Scale;
            Height = Elements["CardBack"].GetComponent<exSprite>().height * Scale;

            // The back sits 10 units behind the face, turned 180° about Y, so it faces away.
            // Rotating the face half a turn then shows the back.
            Elements["CardBack"].transform.parent = Elements["ButtonFace"].transform;
            Elements["CardBack"].transform.localPosition = new UnityEngine.Vector3(0, 0, 10);
            Elements["CardBack"].transform.localRotation = UnityEngine.Quaternion.Euler(0, 180, 0);

            // A transparent "panel" control to track the mouse
            AddElement("CardCollider", SpriteManager.Instance.CreateCollidableSprite("BaseAtlas1,Blank", exPlane.Anchor.MidCenter));
            Elements["CardCollider"].name = "TapCommand{nopunch}-FlipCard"+CardGUID;
            // customSize lets the blank sprite take the back's scaled dimensions. UpdateCollider
            // then rebuilds the collision shape to that size.
            Elements["CardCollider"].GetComponent<exSprite>().customSize = true;
            Elements["CardCollider"].GetComponent<exSprite>().width = Elements["CardBack"].GetComponent<exSprite>().width * Scale;
            Elements["CardCollider"].GetComponent<exSprite>().height = Elements["CardBack"].GetComponent<exSprite>().height * Scale;
            Elements["CardCollider"].GetComponent<exCollisionHelper>().UpdateCollider();

            // An empty ItemID leaves only the face, the back and the collider.
            if (ItemID != String.Empty)
            {
                AddElement("ItemImage", SpriteManager.Instance.CreateSprite(ActorFactory.Factory.Blueprints[ItemID].GetTag("Image", String.Empty)));
                Elements["ItemImage"].transform.parent = Elements["ButtonFace"].transform;
                Elements["ItemImage"].GetComponent<exSprite>().ppfScale = new UnityEngine.Vector2(Scale, Scale);
                Elements["ItemImage"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;;
                UnityEngine.Vector3 offset=new UnityEngine.Vector3(0,0,0);

                if (ActorFactory.Factory.Blueprints[ItemID].HasTag("CardOffset"))
                {
                    try
                    {
                        // CardOffset is read as "x,y" integers, so "10,-20" shifts the image by
                        // (10,-20,0). If any part fails to parse or is missing, the exception is
                        // swallowed before assignment and the offset stays zero.
                        string[] pieces = ActorFactory.Factory.Blueprints[ItemID].GetTag("CardOffset", String.Empty).Split(',');

                        offset = new UnityEngine.Vector3(Convert.ToInt32(pieces[0]), Convert.ToInt32(pieces[1]), 0);
                    }
                    catch {}
                }

                // A z of -10 in the face's local space draws the image in front of the face.
                Elements["ItemImage"].transform.localPosition = new UnityEngine.Vector3(0, 0, -10)+offset;
                Elements["ItemImage"].name = "Card"+CardGUID;
                // Consumables and the alchemist's vial are shrunk to 70% of their sprite size.
                if (CardType == "Consumable")
                    Elements["ItemImage"].transform.localScale = new UnityEngine.Vector3(.7f,.7f,1);

                if (ItemID == "Accessory_AlchemistsVial")
                    Elements["ItemImage"].transform.localScale = new UnityEngine.Vector3(.7f,.7f,1);

                // Larger fonts are used only on small form factors when Scale is above 1. At Scale
                // 1.5 the name sits at y=165 and is clipped to a width of 270. Otherwise the name
                // sits at y=110 and is clipped to 130.
                if (Rules.IsSmallFormFactor() && Scale > 1.0f)
                {
                    AddElement("ItemName", AssetManager.SMediumFontInstance);
                    Elements["ItemName"].transform.parent = Elements["ButtonFace"].transform;
                    Elements["ItemName"].transform.localPosition = new UnityEngine.Vector3(0, 110*Scale, -10);
                    Elements["ItemName"].GetComponent<exSpriteFont>().text = ViewChat.ClipText(ActorFactory.Factory.Blueprints[ItemID].GetTag("DisplayName", String.Empty), Elements["ItemName"].GetComponent<exSpriteFont>(), 180*Scale);
                    Elements["ItemName"].name = "Card"+CardGUID;

                    if (Rules.IsSmallFormFactor() && ActorFactory.Factory.Blueprints[ItemID].HasTag("PhoneCardTitleScale"))
                    {
                        // Parsing uses the invariant culture, so "0.8" reads the same on any
                        // device locale. This parse is not wrapped in try, so an unparseable value
                        // throws out of Create.
                        float titleScale=Convert.ToSingle(ActorFactory.Factory.Blueprints[ItemID].GetTag("PhoneCardTitleScale", String.Empty), CultureInfo.InvariantCulture);

                        Elements["ItemName"].transform.localScale=new UnityEngine.Vector3(titleScale, titleScale, 1);
                    }

                    AddElement("ItemText", AssetManager.SMediumFontInstance);
                    // The description text is parented to the back, so it turns with the back when
                    // the face flips.
                    Elements["ItemText"].transform.parent = Elements["CardBack"].transform;
                    Elements["ItemText"].transform.localPosition = new UnityEngine.Vector3(0, 0, -1);
                    Elements["ItemText"].transform.localRotation = UnityEngine.Quaternion.Euler(0, 0.5f, 0);
                    Elements["ItemText"].GetComponent<exSpriteFont>().text = ViewChat.ClipText(Rules.GetItemDescription(ItemID), Elements["ItemText"].GetComponent<exSpriteFont>(), 170*Scale, true);
                    Elements["ItemText"].name = "Card"+CardGUID;
                }
                else
                {
                    AddElement("ItemName", AssetManager.SuperTinyFontInstance);
                    Elements["ItemName"].transform.parent = Elements["ButtonFace"].transform;
                    Elements["ItemName"].transform.localPosition = new UnityEngine.Vector3(0, 110, -10);
                    Elements["ItemName"].GetComponent<exSpriteFont>().text = ViewChat.ClipText(ActorFactory.Factory.Blueprints[ItemID].GetTag("DisplayName", String.Empty), Elements["ItemName"].GetComponent<exSpriteFont>(), 130);
                    Elements["ItemName"].name = "Card"+CardGUID;

                    AddElement("ItemText", AssetManager.SuperTinyFontInstance);
                    Elements["ItemText"].transform.parent = Elements["CardBack"].transform;
                    Elements["ItemText"].transform.localPosition = new UnityEngine.Vector3(0, 0, -1);
                    Elements["ItemText"].transform.localRotation = UnityEngine.Quaternion.Euler(0, 0.5f, 0);
                    Elements["ItemText"].GetComponent<exSpriteFont>().text = ViewChat.ClipText(Rules.GetItemDescription(ItemID), Elements["ItemText"].GetComponent<exSpriteFont>(), 170, true);
                    Elements["ItemText"].name = "Card"+CardGUID;
                }

                // Label is set only by the second constructor, so cards built with the first
                // constructor never get a buy button.
                if (Label!=null)
                {
                    int lblWidth=155;
                    int lblHeight=55;
                    float lblOffset = -5;
                    // On small form factors the button size follows Scale. At Scale 1.5 it is
                    // 300x150, placed 150 units below the card's bottom centre, instead of the
                    // default 155x55 placed 5 below.
                    if (Rules.IsSmallFormFactor())
                    {
                        lblWidth = (int)(200 * Scale);
                        lblHeight = (int)(100 * Scale);
                        lblOffset = -100 * Scale;
                    }
                    AddChild("BuyButton", new ViewGenericButton(Label, AssetManager.BrownButtonPrefab, lblWidth, lblHeight, ViewControlAnchor.BotCenter, new UnityEngine.Vector3(0, lblOffset, -100), BuyCommand, Hotkey, true));
                    // The buy button's selection command copies the card's own, so it flips the
                    // card for "_flip" cards and otherwise runs the buy command.
                    this["BuyButton"].SelectedCommand = SelectedCommand;

                    (this["BuyButton"] as ViewGenericButton).Elements["Text"].tag = "nouitweenserious";

                    (this["BuyButton"] as ViewGenericButton).Elements["Text"].GetComponent<exSpriteFont>().shadowColor = new UnityEngine.Color(0, 0, 0, 0);
                    (this["BuyButton"] as ViewGenericButton).Elements["Text"].GetComponent<exSpriteFont>().outlineColor =  new UnityEngine.Color(0, 0, 0, 0);
                    (this["BuyButton"] as ViewGenericButton).Elements["Text"].GetComponent<exSpriteFont>().topColor = new UnityEngine.Color(1, 1, 1, 1);
                    (this["BuyButton"] as ViewGenericButton).Elements["Text"].GetComponent<exSpriteFont>().botColor =  new UnityEngine.Color(1, 1, 1, 1);
                }
                
                if (CardType == "Armor")
                {
                    // This is an armor! Get rid of the item image and replace it with a dollie
                    Dictionary<string, SpriterAnimationBone.ImageRemapEntry> Images = new Dictionary<string, SpriterAnimationBone.ImageRemapEntry>();

                    // The doll's chest image is remapped to the item's DollImage if it has one,
                    // and to its card image otherwise. The hat is remapped only when DollHat is
                    // present.
                    if (ActorFactory.Factory.Blueprints[ItemID].HasTag("DollImage"))
                    {
                        Images.Add("DollAtlas,dressing doll_chest_chest_farmer_6", new SpriterAnimationBone.ImageRemapEntry(ActorFactory.Factory.Blueprints[ItemID].GetTag("DollImage", String.Empty)));
                    }
                    else
                    {
                        Images.Add("DollAtlas,dressing doll_chest_chest_farmer_6", new SpriterAnimationBone.ImageRemapEntry(ActorFactory.Factory.Blueprints[ItemID].GetTag("Image", String.Empty)));
                    }

                    if (ActorFactory.Factory.Blueprints[ItemID].HasTag("DollHat"))
                        Images.Add("DollAtlas,dressing doll_head_hat_empty", new SpriterAnimationBone.ImageRemapEntry(ActorFactory.Factory.Blueprints[ItemID].GetTag("DollHat", String.Empty)));

                    // Now create the shell
                    SpriterAnimationBone bone=SpriterAnimationManager.GetAnimation("dressing doll/doll_idle").CreateBone(Images, new UnityEngine.Color(1,1,1,1));

                    UnityEngine.GameObject shell=bone.GetShell();
                    // The image is removed from Elements before Destroy, so the dictionary never
                    // holds a destroyed object. The new shell can then take the element slot under
                    // its own key.
                    UnityEngine.GameObject oldImage=Elements["ItemImage"];
                    Elements.Remove("ItemImage");

                    UnityEngine.MonoBehaviour.Destroy(oldImage);
                    AddElement("ItemDoll", shell);

                    Elements["ItemDoll"].transform.parent = Elements["ButtonFace"].transform;
                    // The doll sits 56 units below the face centre, or 56*Scale in the large
                    // small-form-factor layout. Its bone is scaled to 0.8*Scale, so at Scale 1 it
                    // renders at 80%.
                    if (Rules.IsSmallFormFactor() && Scale > 1.0f)
                        Elements["ItemDoll"].transform.localPosition = new UnityEngine.Vector3(0, -56*Scale, -10);
                    else
                        Elements["ItemDoll"].transform.localPosition = new UnityEngine.Vector3(0, -56, -10);
                    bone.BoneObject.transform.localScale = new UnityEngine.Vector3(0.8f*Scale,0.8f*Scale,1);
                }

                if (CardType == "Weapon")
                {
                }
            }
        }

        public override void OnEnabled()
        {
            foreach (string Resource in ResourceTexts.Keys)
            {
                // Each key in ResourceTexts must also be in ResourceCosts, or the indexer throws.
                // A label turns red only when the held amount is below the cost.
                if (Rules.GetResource(Resource) < ResourceCosts[Resource])
                {
                    ResourceTexts[Resource].topColor = new UnityEngine.Color(0.8f, 0.2f, 0.2f);
                    ResourceTexts[Resource].botColor = new UnityEngine.Color(0.8f, 0.2f, 0.2f);
                }
                else
                {
                    ResourceTexts[Resource].topColor = new UnityEngine.Color(1f, 1f, 1f);
                    ResourceTexts[Resource].botColor = new UnityEngine.Color(1f, 1f, 1f);
                }
            }
        }
    }
}
