/*
 * Tracks quest progress in static state shared by every caller. Active quest IDs are stored in the
 * game state as a bracketed string such as "[A1][FF1]", and completed IDs as a comma list. Update
 * turns both into cached lists on its first call. On later calls it runs each active quest's
 * public static UpdateQuest_<ID> method, found by reflection, and queues the ID in
 * CompletedQuestsMessages when that method returns true. CompleteQuest moves an ID from active to
 * completed, grants its rewards, and shows a dialog whose acknowledgement runs CompleteQuest_<ID>.
 * Update must run before AddQuest or CompleteQuest so that CompletedQuests exists.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace QualeVel {
    class QuestManager {

        /// <summary>
        /// Stage per quest ID, read lazily from the "QS_&lt;ID&gt;" game-state int. A missing
        /// stored value counts as stage 0.
        /// </summary>
        public static Dictionary<string, int> QuestStages = new Dictionary<string, int>();

        /// <summary>
        /// AddQuest puts each newly added ID here. UpdateQuest_Yule1 waits until this queue is
        /// empty.
        /// </summary>
        public static Queue<string> NewQuests = new Queue<string>();
        /// <summary>
        /// IDs whose UpdateQuest_ method reported done. Update adds an ID only while that ID is not
        /// already queued.
        /// </summary>
        public static Queue<string> CompletedQuestsMessages = new Queue<string>();
        /// <summary>
        /// Null means not loaded yet. Update fills this list on its first call.
        /// </summary>
        public static List<string> CompletedQuests = null;
        public static List<string> ActiveQuests = null;

        /// <summary>
        /// Caches the reflected UpdateQuest_ method for each ID. A null entry records that no
        /// method exists, so the reflection lookup is not repeated.
        /// </summary>
        static Dictionary<string, Func<bool>> QuestHandlers = new Dictionary<string, Func<bool>>();

        const string A3_Message = "You don't have enough gold to buy the farm!";


        /// <summary>
        /// Tutorial hint text set and cleared by the quest methods below. Both null and "" are used
        /// to clear it.
        /// </summary>
        public static string TutorialText = null;

        public QuestManager() {

        }

        public List<QuestBlueprint> OpenQuests {
            get {
                List<QuestBlueprint> Result = new List<QuestBlueprint>();
                return Result;
            }
        }


        public static QuestBlueprint GetQuest(string ID) {
            return QuestFactory.Factory.Quests[ID];
        }


        /// <summary>
        /// Before the list is loaded, this searches the raw stored string. Brackets keep IDs from
        /// matching inside each other, e.g. "[A3]" is not found in "[A3_3]".
        /// </summary>
        public static bool QuestActive(string ID) {
            if (ActiveQuests!=null)
                return ActiveQuests.Contains(ID);

            if (Rules.currentState == null)
                return false;

            string Quests = Rules.GetGamestateString("ActiveQuests", "");
            return Quests.Contains("[" + ID + "]");
        }

        public static bool CompletedQuest(string ID) {
            if (CompletedQuests != null)
                if (CompletedQuests.Contains(ID))
                    return true;
            return false;
        }

        /// <summary>
        /// Counts completed and active IDs. It uses the cached lists when loaded and otherwise
        /// falls back to the bracketed stored string.
        /// </summary>
        public static bool HasQuest(string ID) {
            if (CompletedQuests != null)
                if (CompletedQuests.Contains(ID))
                    return true;

            if (ActiveQuests != null)
                return ActiveQuests.Contains(ID);

            string Quests = Rules.GetGamestateString("ActiveQuests", "");
            return Quests.Contains("[" + ID + "]");
        }

        public static int ActiveQuestCount() {
            return ActiveQuests==null?0:ActiveQuests.Count;
        }


        /// <summary>
        /// Loads the stored stage before comparing, so repeating the current stage skips the write
        /// and the metrics event. For example, setting FF1 to 1 twice logs "Quest:FF1:1" once.
        /// </summary>
        public static void SetQuestStage(string ID, int Stage) {
            if (!QuestStages.ContainsKey(ID))
                QuestStages.Add(ID, Rules.GetGamestateInt("QS_" + ID, 0));
            if (QuestStages[ID] == Stage)
                return;
            QuestStages[ID] = Stage;
            Rules.SetGamestateInt("QS_" + ID, Stage);
            MetricsManager.LogEvent("Quest:"+ID+":"+Stage.ToString());
        }


        /// <summary>
        /// The first read of an ID caches its stored stage, with a default of 0.
        /// </summary>
        public static int GetQuestStage(string ID) {
            if(!QuestStages.ContainsKey(ID))
                QuestStages.Add(ID, Rules.GetGamestateInt("QS_" + ID, 0));
            return QuestStages[ID];
        }

        /// <summary>
        /// Checks the cached lists, the raw string and the completed list, so an ID is never added
        /// twice or re-added after completion. It then appends "[ID]" to the stored string, queues
        /// the ID and sets its stage to 0.
        /// </summary>
        public static void AddQuest(string ID) {
            if (HasQuest(ID))
                return;
            string Quests = Rules.GetGamestateString("ActiveQuests", "");
            if (Quests.Contains("[" + ID + "]"))
                return;

            if( CompletedQuests.Contains(ID))
                return;

            MetricsManager.LogEvent("Quest:" + ID + ":Add");
            Rules.SetGamestateString("ActiveQuests", Rules.GetGamestateString("ActiveQuests", "")+"["+ID+"]");
            if(ActiveQuests != null) {
                ActiveQuests.Add(ID);
            }

            NewQuests.Enqueue(ID);
            SetQuestStage(ID, 0);
        }

        /// <summary>
        /// Expects comma-separated "name:amount" entries. For example, "Gold:100,Wood:5" adds 100
        /// Gold and 5 Wood, and empty entries such as a trailing comma are skipped. An entry
        /// without ':' or with a non-integer amount throws.
        /// </summary>
        public static void GrantReward(string Reward) {
            if (string.IsNullOrEmpty(Reward))
                return;
            string[] list = Reward.Split(',');
            foreach (string item in list) {
                if (!string.IsNullOrEmpty(item)) {
                    string[] Data = item.Split(':');
                    Rules.AddResource(Data[0], Convert.ToInt32(Data[1]));
                }
            }
        }

        public static void CompleteQuest(string ID, Action After = null) {
            // Acts only while the stored active string holds "[ID]", so a second call for the same
            // ID does nothing.
            if (Rules.GetGamestateString("ActiveQuests", "").Contains("[" + ID + "]")) {
                MetricsManager.LogEvent("Quest:" + ID + ":Complete");

                CompletedQuests.Add(ID);
                // Builds the stored list with a leading comma, e.g. ",A1,A2". Update skips the
                // empty pieces when it parses this.
                Rules.SetGamestateString("CompletedQuests", Rules.GetGamestateString("CompletedQuests", "") + "," + ID);
                Rules.SetGamestateString("ActiveQuests", Rules.GetGamestateString("ActiveQuests").Replace("[" + ID + "]", ""));
                if (ActiveQuests!=null) {
                    ActiveQuests.Remove(ID);
                }

                GrantReward(GetQuest(ID).Rewards);
                QuestCompleteView.Quest = ID;
                // Stays null when there is no CompleteQuest_ method, and the dialog then gets only
                // After, or null.
                Action OnAck = null;
                try {
                    // The method must be public, static, parameterless and return bool. Otherwise
                    // CreateDelegate throws, and the empty catch below leaves OnAck null.
                    var method = typeof(QuestManager).GetMethod("CompleteQuest_" + ID, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    if (method != null) {
                        var Handler = (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), method);
                        // The handler runs only when the dialog is acknowledged. Its exceptions
                        // are logged rather than thrown into the dialog code.
                        OnAck = () => {
                            try {
                                Handler();
                            }catch (Exception Err) {
                                UnityEngine.Debug.LogError("Exception execution quest method: " + Err.ToString());
                            }
                        };
                        
                    } else {
                        UnityEngine.Debug.Log("No handler for CompleteQuest_" + ID);
                    }
                } catch {

                }
                // Adding to a null delegate gives After by itself.
                if(After!=null)
                    OnAck += After;
                SoundManager.PlaySound("Complete");
                ViewManager.Manager.ShowDialog(GetQuest(ID).Name, "Quest Complete", OnAck);
            }
        }

        public static void Init() {
            Update();
        }

        public static void Update() {

            if(CompletedQuests==null) {
                string Completion = Rules.GetGamestateString("CompletedQuests", "");

                CompletedQuests = new List<string>();
                foreach (string s in Completion.Split(',')) {
                    if (!string.IsNullOrEmpty(s))
                        CompletedQuests.Add(s);
                }
            }

            if(ActiveQuests == null) {
                
                ActiveQuests = new List<string>();

                string Quests = Rules.GetGamestateString("ActiveQuests", "");
                // Example: "[A1][FF1]" becomes "A1]FF1]". Splitting on ']' gives "A1", "FF1" and a
                // trailing empty piece, which is skipped.
                Quests = Quests.Replace("[", "");
                string[] QLs = Quests.Split(']');
                if (QLs == null || QLs.Length == 0)
                    return;
                foreach (string Q in QLs) {
                    if (Q == string.Empty || Q==null)
                        continue;
                    ActiveQuests.Add(Q);
                }
            } else {

                // Runs only once ActiveQuests already exists, so the loading call performs no
                // polling. Handlers must not add or remove active quests during this loop.
                foreach (string Q in ActiveQuests) {

                    if (!QuestHandlers.ContainsKey(Q)) {
                        var method = typeof(QuestManager).GetMethod("UpdateQuest_" + Q, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                        if (method != null) {
                            var handler = (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), method);
                            QuestHandlers.Add(Q, handler);
                        } else {
                            QuestHandlers.Add(Q, null);
                        }
                    }

                    // Each handler is called on every Update while its quest is active. Returning
                    // true only queues the message; the quest stays active until CompleteQuest is
                    // called.
                    if (QuestHandlers.ContainsKey(Q) && QuestHandlers[Q] != null && QuestHandlers[Q]() && !CompletedQuestsMessages.Contains(Q)) {
                        CompletedQuestsMessages.Enqueue(Q);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the "Yuletide2" chat once, in Town after NewQuests is empty. The "YuleChat2" flag
        /// prevents a repeat, and the method never reports done.
        /// </summary>
        public static bool UpdateQuest_Yule1() {
            if (ViewManager.Manager.CurrentView != null && ViewManager.Manager.CurrentView.ViewID == "Town" && Rules.GetGamestateInt("YuleChat2", 0) == 0 && NewQuests.Count == 0) {
                Rules.SetGamestateInt("YuleChat2", 1);
                ViewManager.Manager.QuickChat("Yuletide2");
            }
            return false;
        }

        public static bool CompleteQuest_A1() {
            return true;
        }
        static bool A1_wasinbuild = false;
        public static bool UpdateQuest_A1() {
            if (Rules.GetGamestateInt("Count_Farm", 0) > 0) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The dungeon quests report done once the named dungeon has been won on any level. Their
        /// CompleteQuest_ methods do nothing beyond returning true.
        /// </summary>
        public static bool UpdateQuest_Goat1() {
            return Rules.WonDungeonOnAnyLevel("Woods2");
        }
        public static bool CompleteQuest_Goat1() {
            return true;
        }

        public static bool CompleteQuest_Tree1() {
            return true;
        }
        public static bool UpdateQuest_Tree1() {
            return Rules.WonDungeonOnAnyLevel("Woods3");
        }

        public static bool UpdateQuest_Swamp1() {
            return Rules.WonDungeonOnAnyLevel("Swamp1");
        }
        public static bool CompleteQuest_Swamp1() {
            return true;
        }

        public static bool UpdateQuest_Swamp2() {
            return Rules.WonDungeonOnAnyLevel("Swamp2");
        }
        public static bool CompleteQuest_Swamp2() {
            return true;
        }
        public static bool UpdateQuest_Swamp3() {
            return Rules.WonDungeonOnAnyLevel("Swamp3");
        }
        public static bool CompleteQuest_Swamp3() {
            return true;
        }

        public static bool UpdateQuest_Hills1() {
            return Rules.WonDungeonOnAnyLevel("Hills1");
        }
        public static bool CompleteQuest_Hills1() {
            return true;
        }

        public static bool UpdateQuest_Hills2() {
            return Rules.WonDungeonOnAnyLevel("Hills2");
        }

        public static bool CompleteQuest_Hills2() {
            return true;
        }

        public static bool UpdateQuest_Hills3() {
            return Rules.WonDungeonOnAnyLevel("Hills3");
        }
        public static bool CompleteQuest_Hills3() {
            return true;
        }
        /// <summary>
        /// The Glacier quests have no CompleteQuest_ method, so completing them runs only the After
        /// action.
        /// </summary>
        public static bool UpdateQuest_Glacier1() {
            return Rules.WonDungeonOnAnyLevel("Ice1");
        }

        public static bool UpdateQuest_Glacier2() {
            return Rules.WonDungeonOnAnyLevel("Ice2");
        }


        public static bool UpdateQuest_A2() {
            // Requires a win on the specific "Woods1_Easy" dungeon, unlike the any-level checks
            // above.
            if (Rules.WonDungeon("Woods1_Easy")) {
                return true;
            }
            return false;
        }

        public static bool CompleteQuest_A2() {
            return true;
        }

        /// <summary>
        /// Same forge-count preference check as UpdateQuest_A5.
        /// </summary>
        public static bool UpdateQuest_A3() {
            if (Rules.GetPrefInt("Count_Forge") > 0) {
                return true;
            }

            return false;
        }

        public static bool CompleteQuest_A3() {
            return true;
        }

        /// <summary>
        /// Shows the gold hint only while the PickBuilding view is open with less than 200 Gold. It
        /// clears the hint only if it is still this message, so another quest's text is left alone.
        /// For example, 199 Gold shows the hint and 200 reports done.
        /// </summary>
        public static bool UpdateQuest_A3_3() {
            if (TownController.Instance != null && TownController.Instance.Views.CurrentView.ViewID == "PickBuilding" && Rules.GetResource("Gold") < 200) {
                TutorialText = A3_Message;
            } else if(TutorialText == A3_Message) {
                TutorialText = "";
            }

            if (Rules.GetResource("Gold") >= 200) {
                if (TutorialText == A3_Message)
                    TutorialText = "";

                return true;
            }
            return false;
        }

        public static bool CompleteQuest_A3_3() {
            ViewManager.Manager.ShowChat("A3_3_Complete");
            return true;
        }

        public static bool UpdateQuest_A3_2() {
            if (Rules.GetGamestateInt("Count_Cottage", 0) > 0) {
                return true;
            }
            return false;
        }

        public static bool CompleteQuest_A3_2() {
            ((ViewManager.Manager["Chat"] as ViewChat).ChatID) = "A3.2_Complete";
            ViewManager.Manager.SetView("Chat");
            return true;
        }


        public static bool UpdateQuest_A4() {
            // True from Farmer class level 2 upwards.
            if(ClassManager.GetClassLevel("Farmer")>1) {
                return true;
            }
            return false;
        }

        public static bool CompleteQuest_A4() {
            ViewManager.Manager.ShowChat("A4_Complete");
            return true;
        }

        public static bool UpdateQuest_A5() {
            if (Rules.GetPrefInt("Count_Forge") > 0) {
                return true;
            }

            return false;
        }

        public static bool CompleteQuest_A5() {
            ViewManager.Manager.ShowChat("A5_Complete");
            return true;
        }

        /// <summary>
        /// Never reports done, so A6 completes only through a direct CompleteQuest call.
        /// </summary>
        public static bool UpdateQuest_A6() {
            return false;
        }

        public static bool CompleteQuest_A6() {
            return true;
        }

        /// <summary>
        /// Undoes UpdateQuest_FF1's setup: removes the farm's tutorial marker and clears the hint.
        /// </summary>
        public static bool CompleteQuest_FF1() {
            var farm = TownController.Instance.FindBuilding("Farm");
            if (farm != null)
                farm.RemovePart(farm.GetPart("TutorialTarget"));
            TutorialText = null;
            return true;
        }

        /// <summary>
        /// Stages: 0 is before the hurry prompt, 1 is after the "FF1_2" chat has shown, and 2 is
        /// once the job status is complete. Below stage 2 the hint depends on the open view. With 6
        /// hours left the quest enters stage 1 with "Tap Hurry". With 3 hours left it shows "Tap
        /// Hurry again."
        /// </summary>
        public static bool UpdateQuest_FF1() {
            if (GetQuestStage("FF1") < 2) {
                var farm = TownController.Instance.FindBuilding("Farm");
                if (farm != null)
                    if (!farm.HasPart("TutorialTarget")) {
                        farm.AddPart(new Parts.TutorialTarget());
                    }
                if (PieMenuManager.Instance.bActive) {
                    TutorialText = "You can assign villagers to jobs.\nYou have 1 villager to assign.\nTap on the harvest job.";
                } else if(TownController.Instance.Views.CurrentView.ViewID == "JobDialog") {
                    if (!(TownController.Instance.Views.CurrentView as JobDialogView).IsJobStarted) {
                        TutorialText = "Hit start to begin the job.";
                    } else if ((TownController.Instance.Views.CurrentView as JobDialogView).Status.Complete){ 
                        SetQuestStage("FF1", 2);
                    } else if ((TownController.Instance.Views.CurrentView as JobDialogView).IsJobStarted && (TownController.Instance.Views.CurrentView as JobDialogView).Status.HoursLeft>=4.0) {
                        if (GetQuestStage("FF1") < 1) {
                            ViewManager.Manager.ShowChat("FF1_2");
                            SetQuestStage("FF1", 1);
                        }
                        TutorialText = "You can speed up a job by spending jewels.\nTap Hurry";
                    }else if((TownController.Instance.Views.CurrentView as JobDialogView).IsJobStarted && (TownController.Instance.Views.CurrentView as JobDialogView).Status.HoursLeft <4.0) {
                        TutorialText = "Tap Hurry again.";
                    }
                }else if (ViewManager.Manager.CurrentView.ViewID == "Town") {
                    TutorialText = "Tap on a building\nto see which jobs\nare available.";
                } else {
                    TutorialText = "";
                }
            } else {
                var farm = TownController.Instance.FindBuilding("Farm");
                if (farm != null)
                    farm.RemovePart(farm.GetPart("TutorialTarget"));
                TutorialText = "";
            }
            // At stage 2 in Town, when no "Farm1" job is running, it shows the closing hint and
            // the "FF1_3" chat.
            if(GetQuestStage("FF1")==2) {
                if(ViewManager.Manager.CurrentView.ViewID=="Town") {
                    if (!JobController.IsAnyJobRunning("Farm1")) {
                        TutorialText = "As you build more cottages,\nyou earn more villagers\nto assign to jobs.";
                        ViewManager.Manager.ShowChat("FF1_3");
                    }
                }
            }
            // Returns false in every case, so Update never queues FF1.
            return false;
        }
    }
}
