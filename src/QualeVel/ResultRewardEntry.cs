/*
 * Builds one reward row: a left text label, then grid images and a right-aligned amount with an
 * icon at the right edge, in a fixed 700 by 50 box. The constructor only stores the values, and
 * Create turns them into child controls.
 */
namespace QualeVel
{
	using UnityEngine;

	class ResultRewardEntry : ViewControl
	{
		string Text,Icon;
		int Amount;

		public override void Create()
		{
			ViewLabelSize Size = ViewLabelSize.Small;
			// Small form factor screens use the larger Medium label size.
			if(Rules.IsSmallFormFactor())
			{
				Size = ViewLabelSize.Medium;
			}
			
			float extraOffset = 0;
			// This check is case-sensitive, while the extra grid check below compares ToUpper. So
			// "Total" gets a third grid but no -7 shift, and only "TOTAL" gets both.
			if(Text == "TOTAL")
			{
				extraOffset = -7;
			}

			AddChild("Label", new ViewLabel(Text, Size, ViewControlAnchor.MidLeft, new Vector3(extraOffset, 0, -1), 0));
			(this["Label"] as ViewLabel).Font.anchor = exPlane.Anchor.MidCenter;
			AddChild("Grid", new ViewImage("AdventureUIAtlas1,grid", ViewControlAnchor.MidRight, new Vector3(-150, -2, -1), 1, false));
			AddChild("Grid2", new ViewImage("AdventureUIAtlas1,grid", ViewControlAnchor.MidRight, new Vector3(-150, -25, -1), 1, false));

			if(Text.ToUpper() == "TOTAL") AddChild("Grid3", new ViewImage("AdventureUIAtlas1,grid", ViewControlAnchor.MidRight, new Vector3(-150, 21, -1), 1, false));
			
			AddChild("Amount", new ViewLabel(Amount.ToString(), Size, ViewControlAnchor.MidRight, new Vector3(-60, 0, -1), 0));
			(this["Amount"] as ViewLabel).Font.textAlign = exSpriteFont.TextAlign.Right;
			AddChild("Icon", new ViewImage(Icon, ViewControlAnchor.MidRight, new Vector3(-20, 0, -1), 1, false));

			Width = 700;
			Height = 50;
		}

		public ResultRewardEntry(ViewControlAnchor _Anchor, string _Text, int _Amount, string _Icon, Vector3 _Offset)
		{
			Text = _Text;
			Amount = _Amount;
			Icon = _Icon;
			this.Offset = _Offset;
			this.Anchor = _Anchor;
		}
	}
}
