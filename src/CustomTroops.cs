/*
 * Campaign behaviour that adds a town menu option to turn ordinary captives, and optionally party
 * members, into randomly chosen Hachiman troops for gold. The menu condition counts the
 * convertible troops, stores the price in the static gold field and shows the option only when the
 * conditions are met. The consequence then removes those troops, scales the count by clan tier,
 * adds that many weighted picks from ListTroop, and pays the stored price. Because gold is set
 * only by the condition, the condition must run before the consequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Actions;

using TaleWorlds.Localization;
using TaleWorlds.Core;
using TaleWorlds.Library;


namespace DemonicTroop
{
    public class CustomTroops : CampaignBehaviorBase
    {
        /// <summary>
        /// Static so the static menu callbacks can read it, and each new instance overwrites it
        /// with the settings SubModule passes in.
        /// </summary>
        static ConfigParam config;

        public CustomTroops(ConfigParam settings)
        {
            config = settings;
        }


        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }


        /// <summary>
        /// RemoveIf deletes every roster element for which FindDemon returns true, so the Hachiman
        /// troops and heroes stay.
        /// </summary>
        static readonly Predicate<TroopRosterElement> predicate = FindDemon;


        private static void OnSessionLaunched(CampaignGameStarter starter)
        {
            // The {gold} token in the option text is filled by MBTextManager in
            // mutateAllPrisonersOnCondition.
            try
            {
                //Add
                starter.AddGameMenuOption("town",
                "town_mutate_prisoners",
                "Transmute all Humans ({gold}{GOLD_ICON}) ",
                mutateAllPrisonersOnCondition,
                mutateAllPrisoners,
                false, 8);

            }
            catch (Exception ex)
            {
                LogHelper.WriteToFile(ex.Message, "RegisterEvents", "*");
            }
        }


        public override void SyncData(IDataStore dataStore)
        {

        }

        class DemonicTroops
        {
            public string TroopName;
            public CharacterObject TroopItem;

            public DemonicTroops(String TroopName, CharacterObject TroopItem)
            {
                this.TroopName = TroopName;
                this.TroopItem = TroopItem;
            }

            public override string ToString()
            {
                return TroopName;
            }
        }

        /// <summary>
        /// Each entry is one draw slot, so a character listed several times is picked more often.
        /// The list is static, so it is built once and then kept for later sessions.
        /// </summary>
        static readonly List<DemonicTroops> ListTroop = new List<DemonicTroops>();
        /// <summary>
        /// Price of the last menu evaluation, which is the number of convertible troops times
        /// config.Cost.
        /// </summary>
        static int gold = 0;


        private static void mutateAllPrisoners(MenuCallbackArgs args)
        {
            //  Update list
            if (ListTroop.Count < 1)
            {
                // Filled lazily on the first transmutation, after CharacterObject.All is
                // populated.
                UpdateDemonTroopList();
            }
            int T = 0;
            // change in troop roster
            int C = MobileParty.MainParty.MemberRoster.TotalManCount;
            // The difference in head count before and after removal is the number of men taken.
            // For example, 50 before and 12 after counts 38.
            if (C > 0 && config.NormalTroops)
            {
                MobileParty.MainParty.MemberRoster.RemoveIf(predicate);

                C = C - MobileParty.MainParty.MemberRoster.TotalManCount;
                T += C;
            }

            // change in troop roster
            int P = MobileParty.MainParty.PrisonRoster.TotalManCount;
            // Prisoners are always converted, and party members only when NormalTroops is set.
            if (P > 0)
            {
                MobileParty.MainParty.PrisonRoster.RemoveIf(predicate);

                P = P - MobileParty.MainParty.PrisonRoster.TotalManCount;
                T += P;
            }

            // CheckMutateLimits
            T = CheckMutateLimits(T);

            // Put instead of
            Random random = new Random();
            // Each pass adds one troop to the main party, so T troops replace the removed men.
            for (int J = 0; J < T; J++)
            {

                // Draws uniformly over the entries, which gives weighted odds per character.
                int I = random.Next(0, ListTroop.Count);
                LogHelper.WriteToFile("Demonic troop adding  " + ListTroop[I].TroopName + "  index : " + I, "mutateAllPrisoners", "*");

                Hero.MainHero.PartyBelongedTo.AddElementToMemberRoster(ListTroop[I].TroopItem, 1);

            }

            // Cash out
            GiveGoldAction.ApplyForCharacterToSettlement(PartyBase.MainParty.LeaderHero, Settlement.CurrentSettlement, gold);

            InformationManager.DisplayMessage(new InformationMessage("transmuted " + T.ToString() + " Humans", Colors.Yellow));
            // Reopens the town menu so that its options, and the price, are evaluated again.
            GameMenu.SwitchToMenu("town");

        }


        // Condition 
        private static bool FindDemon(TroopRosterElement obj)
        {
            // Matches non-hero characters whose display name lacks "Hachiman". The same test
            // serves for removal and for pricing.
            return (
                !obj.Character.Name.ToString().Contains("Hachiman") &&
                !(obj.Character.IsHero)
                );
        }

        private static void UpdateDemonTroopList()
        {
            try
            {
                foreach (CharacterObject character in CharacterObject.All)
                {

                    if (character != null && character.Name != null)
                    {
                        String name = character.Name.ToString();

                        //  Hachiman troops
                        if (name.Contains("Hachiman"))
                        {
                            // Every Hachiman character gets one base entry, and the checks below
                            // add extra entries.
                            LogHelper.WriteToFile("Demonic troop : " + name + " ", "UpdateDemonTroopList", "*");
                            ListTroop.Add(new DemonicTroops(name, character));
                            // Extra weight by name: Bushi adds 3, Samurai adds 2, cavalry adds 1,
                            // and any name without Kensei adds 1. A "Hachiman Bushi" therefore has
                            // 5 entries, while a Kensei with none of the other words has 1.
                            if (name.Contains("Bushi"))
                            {
                                ListTroop.Add(new DemonicTroops(name, character));
                                ListTroop.Add(new DemonicTroops(name, character));
                                ListTroop.Add(new DemonicTroops(name, character));
                            }
                            if (name.Contains("Samurai"))
                            {
                                ListTroop.Add(new DemonicTroops(name, character));
                                ListTroop.Add(new DemonicTroops(name, character));
                            }
                            if (name.Contains("cavalry"))
                            {
                                ListTroop.Add(new DemonicTroops(name, character));
                            }
                            if (!name.Contains("Kensei"))
                            {
                                ListTroop.Add(new DemonicTroops(name, character));
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteToFile(ex.Message, "UpdateDemonTroopList", "*");
            }
        }

        /// <summary>
        /// The fraction is 0.4 + 0.1 per clan tier, capped at 1.0. Tier 3 gives 0.7, so 20 removed
        /// yields 14. The result is truncated but never below 1 when any were removed.
        /// </summary>
        private static int CheckMutateLimits(int M)
        {
            //determine max Humans mutation from clan tier to party size must go from 40 to 100% from tier 0 to tier 6
            float C = (Hero.MainHero.Clan.Tier * 0.1f) + 0.4f;
            float P = Math.Min(1.0f, C);
            // At tier 0 a single troop gives 0.4, and Max raises it to 1.
            return M > 0 ? (int)Math.Max(M * P, 1) : 0;

        }


        // Condition
        private static bool mutateAllPrisonersOnCondition(MenuCallbackArgs args)
        {
            bool MutateUI = false;
            //  cost
            int H = 0;
            // The price counts individual men (It.Number), not roster entries.
            foreach (TroopRosterElement It in MobileParty.MainParty.PrisonRoster)
            {
                if (FindDemon(It))
                {
                    H += It.Number;
                }
            }

            if (config != null && config.NormalTroops)
            {
                foreach (TroopRosterElement It in MobileParty.MainParty.MemberRoster)
                {
                    if (FindDemon(It))
                    {
                        H += It.Number;
                    }
                }
            }


            // With 30 convertible men and a Cost of 50, the price is 1500.
            gold = H * config.Cost;
            MBTextManager.SetTextVariable("gold", gold, false);
            // Shows the option with the recruit icon.
            args.optionLeaveType = GameMenuOption.LeaveType.Recruit;

            // Perm to produce
            if (Settlement.CurrentSettlement.OwnerClan == Hero.MainHero.Clan)
            {
                MutateUI = true;
            };

            //  Money enough
            bool HaveEnoughGold = MobileParty.MainParty.LeaderHero.Gold > gold;

            // The option appears only if at least one man can be converted, the player's clan owns
            // this settlement, and the leader's gold is strictly above the price.
            return (H > 0) && MutateUI && HaveEnoughGold;
        }
    }

}
