/*
 * A town menu button made of an image button and a small label just below it, with the image
 * scaled 1.5 times on small form factors. The control takes the image's size and forwards
 * highlighting to it, and its SelectedCommand is the same command the image fires.
 */
using UnityEngine;

namespace QualeVel
{
	class TownButtonControl : ViewControl
	{
		string Image;
		string HighlightImage;
		string Command;
		string Label;

		public TownButtonControl(string _Image, string _HighlightImage, ViewControlAnchor _Anchor, Vector3 _Offset, string _Command, string _Label)
		{
			Image = _Image;
			HighlightImage = _HighlightImage;
			Anchor = _Anchor;
			Offset = _Offset;
			Command = _Command;
			Label = _Label;

			SelectedCommand = _Command;
		}

		public override void Create()
		{
			float Scale = 1;
			if (Rules.IsSmallFormFactor())
			{
				Scale = 1.5f;
			}

			AddChild("Image", new ButtonControl(Image, HighlightImage, ViewControlAnchor.MidCenter, new Vector3(0, 0, 0), Command, Scale));
			Width = this["Image"].Width;
			Height = this["Image"].Height;

			// The label sits 4 below the image's lower edge and one step nearer the camera.
			AddChild("Label", new ViewLabel(Label, ViewLabelSize.Small, ViewControlAnchor.MidCenter, new Vector3(0, -Height / 2 - 4, -1)));
		}

		public override void Highlight(bool bEnable, bool bDoSounds = true)
		{
			this["Image"].Highlight(bEnable, bDoSounds);
		}
	}
}
