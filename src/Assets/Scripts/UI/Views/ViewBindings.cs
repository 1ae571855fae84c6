using UnityEngine;

namespace QualeVel
{
	// Lists every cInput action with its primary and secondary key (one InputRemapControl row each) in a
	// scrolling panel. Choosing a key button waits for the next key pressed (cInput.ChangeKey) and shows it on the
	// button once taken. Back returns to the settings menu.
	class ViewBindings : View
	{
		const float RowHeight = 60;

		// The button waiting for a key, while cInput scans for it.
		ViewBindingButton Remapping;
		int RemapItem;
		string RemapSlot;

		public ViewBindings()
		{
		}

		public override void CreateControls()
		{
			AddControl("Background", new ViewBackground("Images/UI/bg_tile", 10, 1));
			AddControl("Title", new ViewLabel("Controls", ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0, -40, -1)));
			AddControl("BackButton", new ViewGenericButton("back", 200, 50, ViewControlAnchor.TopLeft, new Vector3(20, -20, -5), "Command-Back"));

			AddControl("BindingsPanel", new ViewPanel(ViewPanelScrolling.Vertical, ViewControlAnchor.TopLeft));
			ViewPanel Rows = this["BindingsPanel"] as ViewPanel;
			Rows.Position = new Vector3(0, 0, 0);
			Rows.Offset = new Vector3(100, -100, 0);
			Rows.ScrollSnapY = 1.0f;

			int Count = 0;
			while (!string.IsNullOrEmpty(cInput.GetText(Count, 0)))
			{
				Rows.AddChild("Binding" + Count, new InputRemapControl(Count, new Vector3(0, -Count * RowHeight, 0)));
				Count++;
			}
			Rows.Width = 900;
			Rows.Height = Mathf.Max(RowHeight, Count * RowHeight);
			Rows.ScrollMin = 0;
			Rows.ScrollMax = Mathf.Max(0, Count * RowHeight - 500);
		}

		public override void OnWheel(float Amount)
		{
			(this["BindingsPanel"] as ViewPanel).Scroll(0, -Amount * 6, true);
		}

		public override void Update()
		{
			if (Remapping != null && !cInput.scanning)
			{
				ShowRemapped();
			}
			if (InputManager.GetKeyDown(KeyCode.PageDown))
			{
				OnWheel(-32.0f);
			}
			if (InputManager.GetKeyDown(KeyCode.PageUp))
			{
				OnWheel(32.0f);
			}
		}

		void ShowRemapped()
		{
			Remapping.Text = ViewBindingButton.MapReadable(cInput.GetText(RemapItem, RemapSlot == "1" ? 1 : 2));
			Remapping = null;
		}

		public override bool OnCommand(string Command)
		{
			if (Command == "Back")
			{
				Manager.SetView("System");
				return true;
			}
			if (Command.StartsWith("Remap:") && Command.Split(':').Length == 3)
			{
				// "Remap:<slot>:<action index>"
				if (Remapping != null)
				{
					ShowRemapped();
				}
				RemapSlot = Command.Split(':')[1];
				RemapItem = int.Parse(Command.Split(':')[2]);
				Remapping = this["BindingsPanel"]["Binding" + RemapItem]["C" + RemapSlot] as ViewBindingButton;
				Remapping.Text = "press a key";
				cInput.ChangeKey(RemapItem, RemapSlot == "1" ? 1 : 2);
				return true;
			}
			return false;
		}
	}
}
