/*
 * Builds one achievement row: a brown name label next to a checkbox whose check mark stays visible
 * only when the achievement is already earned. For an unearned achievement, the Awards string is
 * split on ';'. Each entry adds a reward line below the name, and the control grows 35 units
 * taller per entry. The entry's prefix picks the text: "J" rolls the win-jewel amount of a dungeon
 * named in Test, and "G:" shows a gold amount, both with an icon. "S:", "I:", "M:" and "B:" show
 * unlock text, and any other entry is shown as written. Every label and image created here is
 * tagged "nouitween".
 */
using UnityEngine;
using QualeVel;
	
namespace QualeVel {
	class AchivementControl : ViewControl {
		
		public AchivementInfo Info;
		/// <summary>
		/// Only stores the data and placement; no children exist until Create runs.
		/// </summary>
		public AchivementControl(AchivementInfo _Info, ViewControlAnchor _Anchor, Vector3 _Offset) {
			Info = _Info;
			Offset = _Offset;
			Anchor = _Anchor;
		}
		public override void Create () {
			// Small form factors get the medium label 5 units higher; other devices get the small
			// label at y 0. The reward rows repeat this choice.
			if (Rules.IsSmallFormFactor()) {
				AddChild("Label", new ViewLabel(Info.DisplayName, ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(40, 5, -2)));
			} else {
				AddChild("Label", new ViewLabel(Info.DisplayName, ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(40, 0, -2)));
			}
			this["Label"].Elements["Text"].tag = "nouitween";
			(this["Label"] as ViewLabel).SetBrown();
			AddChild("CheckBox", new ViewImage("BaseAtlas1,checkbox", ViewControlAnchor.TopLeft, new Vector3(0,0,-3)));
			AddChild("Check", new ViewImage("BaseAtlas1,check", ViewControlAnchor.TopLeft, new Vector3(0,0,-4)));
			this["CheckBox"].Elements["ButtonFace"].tag = "nouitween";
			this["Check"].Elements["ButtonFace"].tag = "nouitween";
			// Base size before reward rows; each row adds 35, so three awards give a height of 50
			// + 105 = 155.
			Width = 200;
			Height = 50;
			// Rewards are listed only while the achievement is unearned, and the check mark is
			// hidden by swapping in the blank image.
			if (AchivementManager.TestAchivement(Info.ID) == false) {
				(this["Check"] as ViewImage).Image  =  "BaseAtlas1,Blank";
				int i = 0;
				// The first row sits 40 below the top, and each later row 35 lower: -40, -75,
				// -110.
				float yMargin = 40;
				// An empty Awards string still yields one empty entry, which falls through to the
				// final branch, adds an empty label and adds 35 to the height.
				foreach (string award in Info.Awards.Split (';')) {
					if (award == "J") {
						if (Rules.IsSmallFormFactor()) {
							// The dungeon key is the part of Test between the first ':' and the
							// next ','. For example, "X:Cave,2" gives "Cave". The amount comes
							// from a fresh Roll each time Create runs. This branch sits outside
							// the try, so a missing dungeon is not caught.
							AddChild("Award" + i, new ViewLabel(DungeonFactory.Factory.Dungeons[Info.Test.Split(':')[1].Split(',')[0]].WinJewel.Roll().ToString(), ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(100, -yMargin, -2)));
						} else {
							AddChild("Award" + i, new ViewLabel(DungeonFactory.Factory.Dungeons[Info.Test.Split(':')[1].Split(',')[0]].WinJewel.Roll().ToString(), ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(100, -yMargin, -2)));
						}
						// Rows with an icon put it at x 60 and the amount at x 100; text-only rows
						// start at x 60.
						AddChild("Award" + i + "Icon", new ViewImage("AdventureUIAtlas1,gem", ViewControlAnchor.TopLeft, new Vector3(60, -yMargin, -2)));
						this["Award" + i].Elements["Text"].tag = "nouitween";
						this["Award" + i + "Icon"].Elements["ButtonFace"].tag = "nouitween";
						(this["Award" + i] as ViewLabel).SetBrown();
					} else if (award.StartsWith("G:")) {
						if (Rules.IsSmallFormFactor()) {
							// Shows only the text between the first and second ':'; for example,
							// "G:250" shows "250".
							AddChild("Award" + i, new ViewLabel(award.Split(':')[1], ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(100, -yMargin, -2)));
						} else {
							AddChild("Award" + i, new ViewLabel(award.Split(':')[1], ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(100, -yMargin, -2)));
						}
						AddChild("Award" + i + "Icon", new ViewImage("AdventureUIAtlas1,coin", ViewControlAnchor.TopLeft, new Vector3(60, -yMargin, -2)));
						this["Award" + i].Elements["Text"].tag = "nouitween";
						this["Award" + i + "Icon"].Elements["ButtonFace"].tag = "nouitween";
						(this["Award" + i] as ViewLabel).SetBrown();
					} else {
						// If a lookup fails here, the raw award is logged and the row gets no
						// label. Height and yMargin still advance below, so the row remains as a
						// gap.
						try {
							if (award.StartsWith ("S:")) {
								AbilityInfo NewAbility = ClassManager.AbilityByID[award.Split(':')[1]];
								string Type = string.Empty;
								// A skill with a parent reads "Unlock skill upgrade: <parent
								// name>: <name>"; otherwise it reads "Unlock skill: <name>".
								if (!string.IsNullOrEmpty(NewAbility.Parent)) {
									Type = "skill upgrade: " + ClassManager.AbilityByID[NewAbility.Parent].Name + ": ";
								} else {
									Type = "skill: ";
								}
								Type += NewAbility.Name;
								AddChild("Award" + i, new ViewLabel("Unlock " + Type, ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(60, -yMargin, -2)));
								this["Award" + i].Elements["Text"].tag = "nouitween";
								(this["Award" + i] as ViewLabel).SetBrown();
							} else if (award.StartsWith ("I:")) {
								// Uses the blueprint's DisplayName tag, or empty text if the tag
								// is absent.
								AddChild("Award" + i, new ViewLabel("Unlock item: " + ActorFactory.Factory.Blueprints[award.Split(':')[1]].GetTag("DisplayName", string.Empty), ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(60, -yMargin, -2)));
								this["Award" + i].Elements["Text"].tag = "nouitween";
								(this["Award" + i] as ViewLabel).SetBrown();
							} else if (award.StartsWith ("M:")) {
								if (Rules.IsSmallFormFactor()) {
									// Falls back to the blueprint id when the villager has no
									// DisplayName tag.
									AddChild("Award" + i, new ViewLabel("New villager: " + ActorFactory.Factory.Blueprints[award.Split(':')[1]].GetTag("DisplayName", award.Split(':')[1]), ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(60, -yMargin, -2)));
								} else {
									AddChild("Award" + i, new ViewLabel("New villager: " + ActorFactory.Factory.Blueprints[award.Split(':')[1]].GetTag("DisplayName", award.Split(':')[1]), ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(60, -yMargin, -2)));
								}
								this["Award" + i].Elements["Text"].tag = "nouitween";
								(this["Award" + i] as ViewLabel).SetBrown();
							} else if (award.StartsWith ("B:")) {
								// Building rewards show the raw id after "B:", with no blueprint
								// lookup.
								AddChild("Award" + i, new ViewLabel("New building: " + award.Split(':')[1], ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(60, -yMargin, -2)));
								this["Award" + i].Elements["Text"].tag = "nouitween";
								(this["Award" + i] as ViewLabel).SetBrown();
							} else {
								AddChild("Award" + i, new ViewLabel(award, ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(60, -yMargin, -2)));
								this["Award" + i].Elements["Text"].tag = "nouitween";
								(this["Award" + i] as ViewLabel).SetBrown();
							}
						} catch (System.Exception) {
							Debug.Log(award);
						}
					}
					// Runs for every entry, including entries whose lookup failed, so the layout
					// stays in step with i.
					Height += 35;
					yMargin += 35;
					i++;
				}
			}
		}
	}
}
