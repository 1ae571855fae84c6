/*
 * Shows the items of one type (and class) as cards on a vertical wheel that turns one card per
 * scroll, and keeps the chosen item in saved gamestate and in PickEquipmentView. SetFilters
 * rebuilds the cards and scroll buttons and restores the last saved choice. OnCommand and OnSwipe
 * move TargetRotation and SelectedItem together. Update eases Rotation toward the target and
 * repositions the cards every frame through PositionCards. The SelectedItem setter saves each
 * in-range choice through SaveSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QualeVel.Particles;

namespace QualeVel
{
	internal class ItemWheelControl : ViewControl
	{
		String TypeFilter;
		String ClassFilter;
		/// <summary>
		/// Current wheel angle in degrees. Card i sits at Rotation + i * Increment, so a Rotation
		/// of -i * Increment brings card i to the front angle 0.
		/// </summary>
		public float Rotation = 0;
		public float TargetRotation = 0;
        public float Radius = 300;
        /// <summary>
        /// Degrees between cards, 360 / card count; for example, 4 cards give 90.
        /// </summary>
        public float Increment = 0;
        /// <summary>
        /// Vertical shift for a scaled wheel, (1 - Scale) * -144: Scale 0.75 gives -36, and Scale 1
        /// gives 0.
        /// </summary>
        public float yOffset = 0;
		/// <summary>
		/// Extra seconds added to the next rotation step. SetFilters sets 10000 so the first Update
		/// jumps straight to the target, and Update then resets it to 0.
		/// </summary>
		public float TimeUpdate;
		public int _SelectedItem = 0;
		/// <summary>
		/// Row of View.NavGrid that UpdateGrid writes.
		/// </summary>
		int GY = 0;
        public List<ItemCardControl> Cards;
		/// <summary>
		/// GUIDs of this wheel's cards, which OnSwipe uses to ignore swipes on other cards.
		/// </summary>
		public Dictionary<String, bool> CardsInWheel;
        float Scale = 1.0f;

		public ItemWheelControl(ViewControlAnchor _Anchor, Vector3 _Offset, int GridY, float _Scale = 1.0f)
		{
			Width = 1;
			Height = 1;
			GY = GridY;
			Anchor = _Anchor;
			Offset = _Offset;

            Scale = _Scale;
		}

		/// <summary>
		/// Clears and disables each card and drops the list; SetFilters then builds a new list.
		/// </summary>
		public void ClearCards()
		{
			foreach (ItemCardControl Card in Cards)
			{
				Card.Clear();
				Card.Disable();
			}
			Cards = null;
		}

		public void SetFilters(String _TypeFilter, String _ClassFilter)
		{
			TypeFilter = _TypeFilter;
			ClassFilter = _ClassFilter;
			if (Cards != null)
				ClearCards();

			// Duplicate item names in the list get a single card.
			List<String> List = Rules.GetItemsOfType(_TypeFilter, _ClassFilter);
			Cards = new List<ItemCardControl>();
			CardsInWheel = new Dictionary<string, bool>();

			// Gives each new card a starting offset stepped by 10 up and 50 in depth, before
			// PositionCards moves it.
			int Index = 1;
			List<String> OwnedList = new List<string>();
            yOffset = (1-Scale) * -144;
			foreach (String Card in List)
			{
				if (!OwnedList.Contains(Card))
				{
					OwnedList.Add(Card);
                    ItemCardControl NewCard = (ItemCardControl)AddChild("ItemCard:" + Card, new ItemCardControl(Card, new Vector3(0, (Index * 10) + yOffset, Index * 50), Scale));
					Cards.Add(NewCard);
					CardsInWheel.Add(NewCard.CardGUID, true);
					Index++;
				}
			}

			// An empty Consumable list still gets one NothingItem card, so the wheel has something
			// to select.
			if (_TypeFilter == "Consumable" && OwnedList.Count == 0)
			{
				ItemCardControl NewCard = (ItemCardControl)AddChild("ItemCard:NothingItem", new ItemCardControl("NothingItem", new Vector3(0, (Index * 10) + yOffset, Index * 50), Scale));
				Cards.Add(NewCard);
				CardsInWheel.Add(NewCard.CardGUID, true);
				Index++;
			}

			// With no cards, no label, buttons or selection are made, and Update then does
			// nothing.
			if (Cards.Count > 0)
			{
                AddChild("TextLabel", new ViewGenericLabelPanel(_TypeFilter, 200, 80, ViewControlAnchor.MidCenter, new Vector3(0, 190+yOffset*2, -600)));
		
				AddChild("ScrollUp", new ButtonControl("TownUIAtlas1,arrow_button", ViewControlAnchor.MidCenter, new Vector3(-55, -180, -601), "Command-ScrollWheelUp" + TypeFilter));
				this["ScrollUp"].AddChild("Arrow", new ViewImage("TownUIAtlas1,arrow_up", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0, 10, -1)));
				this["ScrollUp"]["Arrow"].Elements["ButtonFace"].name = "Command-ScrollWheelUp" + TypeFilter;
				AddChild("ScrollDown", new ButtonControl("TownUIAtlas1,arrow_button", ViewControlAnchor.MidCenter, new Vector3(55, -180, -601), "Command-ScrollWheelDown" + TypeFilter));
				this["ScrollDown"].AddChild("Arrow", new ViewImage("TownUIAtlas1,arrow_down", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0, 10, -1)));
				this["ScrollDown"]["Arrow"].Elements["ButtonFace"].name = "Command-ScrollWheelDown" + TypeFilter;

				Increment = 360f / Cards.Count();
				PositionCards();

				// The Accessory choice is saved per type only; other types are saved per type and
				// class, using the same keys that SaveSelected writes.
				String InitialSelection;
				if (TypeFilter == "Accessory")
				{
					InitialSelection = Rules.GetGamestateString("Sel" + TypeFilter, String.Empty);
				}
				else
				{
					InitialSelection = Rules.GetGamestateString("Sel" + TypeFilter + ClassFilter, String.Empty);
				}

				_SelectedItem = 0;
				TargetRotation = 0;
				// If several cards match the saved ID, the last one wins; with no match, item 0
				// stays selected at rotation 0.
				for (int i=0; i<Cards.Count; i++)
				{
					if (Cards[i].ItemID == InitialSelection)
					{
						SelectedItem = i;
						TargetRotation = -i * Increment;
					}
				}

				TimeUpdate = 10000;
				// Saves the choice even when nothing matched, so item 0 becomes the stored
				// default.
				SaveSelected();
			}
		}


		/// <summary>
		/// Places each card on a circle: y = sin(angle) * Radius, depth = -cos(angle) * Radius -
		/// Radius, and scale = max(0, cos(angle)). With Radius 300, the card at 0 degrees gets y 0,
		/// depth -600 and full scale; at 90 degrees it gets y 300, depth -300 and scale 0, so cards
		/// a quarter turn or more away vanish.
		/// </summary>
		public void PositionCards()
		{
			float Angle = Rotation;
			for (int i=0; i<Cards.Count; i++)
			{
				float Rads = Angle * Mathf.Deg2Rad;
				float zOff = -Mathf.Cos(Rads) * Radius;
                float yOff = Mathf.Sin(Rads) * Radius;

                Cards[i].Offset = new Vector3(0, yOff + yOffset, zOff - Radius);
				Cards[i].Elements["ButtonFace"].transform.localScale = new Vector3(Mathf.Max(0, Mathf.Cos(Rads)), Mathf.Max(0, Mathf.Cos(Rads)), 1);

				Angle += Increment;
			}
			InternalLayout();
		}

		public int SelectedItem
		{
			get {return _SelectedItem;}
			// Stores any value but saves only one in range; a temporary -1 or Count during
			// scrolling is saved once OnCommand wraps it.
			set
			{
				_SelectedItem = value;
				if (_SelectedItem >= 0 && SelectedItem <= Cards.Count - 1)
				{
					SaveSelected();
				}
			}
		}

		/// <summary>
		/// Points the navigation grid cell at the selected card, but only when the index is below
		/// the card count.
		/// </summary>
		public void UpdateGrid()
		{
			if (Cards.Count > _SelectedItem)
				View.NavGrid[1, GY] = "ClassPanel," + ID + "," + Cards[_SelectedItem].ID;
		}

		public override bool OnCommand(String ID)
		{
			// Scrolling up turns the wheel forward one step and selects the previous card,
			// wrapping from 0 to the last. MoveTowardsAngle takes the shorter way round, so with 4
			// cards, going from card 0 to card 3 sets the target to 90, which puts card 3 at 360,
			// the front.
			if (ID == "ScrollWheelUp" + TypeFilter)
			{
				TargetRotation += Increment;
				
                SelectedItem--;
                if (SelectedItem < 0) { SelectedItem = Cards.Count - 1; }

                // The first scroll clears the T20Arrow flag and destroys the GameObject of that
                // name.
                if (FlagManager.GetFlag("T20Arrow", false)) 
                 { 
                    FlagManager.SetFlag("T20Arrow", false);
                    GameObject.Destroy(GameObject.Find("T20Arrow"));
                 }
                UpdateGrid();
				return true;
			}
			if (ID == "ScrollWheelDown" + TypeFilter)
			{
				// Mirror of the up case: turns back one step and selects the next card, wrapping
				// to 0.
				TargetRotation -= Increment;
				SelectedItem++;
                if (SelectedItem >= Cards.Count) { SelectedItem = 0; }

                if (FlagManager.GetFlag("T20Arrow", false)) 
                { 
                    FlagManager.SetFlag("T20Arrow", false);
                    GameObject.Destroy(GameObject.Find("T20Arrow"));
                }
                UpdateGrid();
				return true;
			}

			return false;
		}

		public override void Update()
		{
			// With a single card, both scroll buttons and their arrows are dimmed to alpha 0.2.
			if (Cards.Count > 0)
			{
				if (Cards.Count <= 1) {
					this["ScrollUp"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0.2f);
					this["ScrollUp"]["Arrow"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0.2f);
				} else {
					this["ScrollUp"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 1f);
					this["ScrollUp"]["Arrow"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 1f);
				}

				if (Cards.Count <= 1) {
					this["ScrollDown"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0.2f);
					this["ScrollDown"]["Arrow"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0.2f);
				} else {
					this["ScrollDown"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 1f);
					this["ScrollDown"]["Arrow"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 1f);
				}

				if (Rotation != TargetRotation)
				{
					// Turns at up to 4 card steps per second; for example, 4 cards (90 degrees
					// apart) at 60 frames per second move 6 degrees per frame.
					Rotation = Mathf.MoveTowardsAngle(Rotation, TargetRotation, Increment * 4 * (Time.deltaTime + TimeUpdate));
				}
				TimeUpdate = 0;
				PositionCards();

			}
		}

		/// <summary>
		/// Passes the second colon-separated part of the card's control ID to the PickEquipmentView
		/// slot for this type, and saves the item ID under the key that SetFilters reads back.
		/// </summary>
		public void SaveSelected()
		{
			if (TypeFilter == "Weapon")
				PickEquipmentView.Weapon = Cards[_SelectedItem].ID.Split(':')[1];
			if (TypeFilter == "Armor")
				PickEquipmentView.Armor = Cards[_SelectedItem].ID.Split(':')[1];
			if (TypeFilter == "Accessory")
				PickEquipmentView.Accessory = Cards[_SelectedItem].ID.Split(':')[1];
			if (TypeFilter == "Consumable")
				PickEquipmentView.Consumable = Cards[_SelectedItem].ID.Split(':')[1];

			if (TypeFilter == "Accessory")
			{
				Rules.SetGamestateString("Sel" + TypeFilter, Cards[SelectedItem].ItemID);
			}
			else
			{
				Rules.SetGamestateString("Sel" + TypeFilter + ClassFilter, Cards[SelectedItem].ItemID);
			}
			
		}

		public void OnSwipe(String Command, FingerGestures.SwipeDirection direction, float velocity)
		{
			// Removes FlipCard from the command to get a card GUID. Only swipes on this wheel's
			// cards turn it: up maps to ScrollWheelUp and down to ScrollWheelDown.
			if (CardsInWheel.ContainsKey(Command.Replace("FlipCard", String.Empty)))
			{
				if (direction == FingerGestures.SwipeDirection.Up) { OnCommand("ScrollWheelUp" + TypeFilter); }
				if (direction == FingerGestures.SwipeDirection.Down) { OnCommand("ScrollWheelDown" + TypeFilter); }
			}
		}
	}
}
