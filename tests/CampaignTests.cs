/*
 * Tests the town menu option that trades the main party's ordinary members and prisoners for
 * Hachiman troops, along with how the loaded config shapes it. Each test calls Host.Load first and
 * then builds a fresh campaign through VisitTown. VisitTown sets the static Hero.MainHero,
 * MobileParty.MainParty and Settlement.CurrentSettlement before it asks the starter for the town
 * menu options. Results are read back from those statics after the option's Consequence runs.
 * Prices and the number of troops added are checked against clan tier, hero gold and which roster
 * entries count as Humans.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace DemonicTroop.Tests
{
    public class CampaignTests
    {
        /// <summary>
        /// The two characters created with true are left out of counting and transmuting: the
        /// Player stays among the members and the Lord stays a prisoner.
        /// </summary>
        private static readonly CharacterObject Player = new CharacterObject("Player", true);
        private static readonly CharacterObject Lord = new CharacterObject("Lord", true);
        private static readonly CharacterObject Recruit = new CharacterObject("Recruit");
        private static readonly CharacterObject Looter = new CharacterObject("Looter");

        /// <summary>
        /// Starts a campaign with the main party (the player and the given recruits and Bushi, Looters
        /// and a lord as prisoners) in a town of its clan, and returns the town menu's options.
        /// </summary>
        private static List<GameMenuOption> VisitTown(int tier, int gold, int recruits, int bushi, int looters, bool ownTown = true)
        {
            CampaignGameStarter starter = new CampaignGameStarter();
            ModuleLoader.StartGame(new Campaign(), starter);
            Clan clan = new Clan { Tier = tier };
            Hero.MainHero = new Hero(clan, gold);
            MobileParty.MainParty = new MobileParty(Hero.MainHero);
            Add(MobileParty.MainParty.MemberRoster, Player, 1);
            Add(MobileParty.MainParty.MemberRoster, Recruit, recruits);
            Add(MobileParty.MainParty.MemberRoster, Host.Troop("Hachiman Bushi"), bushi);
            Add(MobileParty.MainParty.PrisonRoster, Looter, looters);
            Add(MobileParty.MainParty.PrisonRoster, Lord, 1);
            // When ownTown is set, the settlement belongs to the party's own Clan instance;
            // otherwise it belongs to a new one. The option is offered only in the party's own
            // town.
            Settlement.CurrentSettlement = new Settlement(ownTown ? clan : new Clan());
            return starter.ShowMenu("town");
        }

        private static void Add(TroopRoster roster, CharacterObject troop, int count)
        {
            // Counts of zero or less add nothing to the roster.
            if (count > 0)
            {
                roster.AddToCounts(troop, count);
            }
        }

        /// <summary>
        /// Totals Number over every roster entry for that character, giving 0 when there is none.
        /// </summary>
        private static int Count(TroopRoster roster, CharacterObject troop) => roster.Where(e => e.Character == troop).Sum(e => e.Number);

        /// <summary>
        /// With DebugOutput false the start line is not logged. With NormalTroops false only the 4
        /// Looters count, so the price is 4 x 7 = 28. The 10 Recruits stay, and the hero's gold
        /// falls from 1000 to 972.
        /// </summary>
        [Fact]
        public void ConfigValuesTakeEffect()
        {
            Host.Load("<ConfigParam><DebugOutput>false</DebugOutput><NormalTroops>false</NormalTroops><Effect>true</Effect><Cost>7</Cost></ConfigParam>");
            Assert.DoesNotContain("Demonic Troop start", Host.Log());

            // Members are neither counted nor transmuted without NormalTroops.
            GameMenuOption option = VisitTown(3, 1000, 10, 0, 4).Single();
            Assert.Equal("Transmute all Humans (28{GOLD_ICON}) ", option.Text.ToString());
            option.Consequence(new MenuCallbackArgs());
            Assert.Equal(10, Count(MobileParty.MainParty.MemberRoster, Recruit));
            Assert.Equal(972, Hero.MainHero.Gold);
        }

        /// <summary>
        /// With no config file, the open error is logged and the defaults apply: a cost of 0 per
        /// head and debug output on, shown by the Enjoy line when the mission opens.
        /// </summary>
        [Fact]
        public void MissingConfigGivesDefaultsWithDebugOutput()
        {
            Host.Load(null);
            Assert.Contains("General opening error] : Could not find file", Host.Log());
            Assert.Equal("Transmute all Humans (0{GOLD_ICON}) ", VisitTown(3, 1000, 10, 0, 4).Single().Text.ToString());
            ModuleLoader.OpenMission(Mission.MissionTeamAITypeEnum.FieldBattle, 12f);
            Assert.Contains("Enjoy !!", Host.Log());
        }

        /// <summary>
        /// Only the starter of a Campaign game gets the CustomTroops behaviour and the
        /// town_mutate_prisoners option; the starter of a plain GameType gets no behaviours.
        /// </summary>
        [Fact]
        public void OnlyACampaignGetsTheBehaviour()
        {
            Host.Load();
            CampaignGameStarter campaign = new CampaignGameStarter();
            ModuleLoader.StartGame(new Campaign(), campaign);
            CampaignGameStarter other = new CampaignGameStarter();
            ModuleLoader.StartGame(new GameType(), other);
            Assert.IsType<CustomTroops>(campaign.Behaviors.Single());
            Assert.Equal("town_mutate_prisoners", campaign.MenuOptions.Single().Id);
            Assert.Empty(other.Behaviors);
        }

        [Fact]
        public void TransmuteReplacesHumansWithHachimanTroopsForTheCost()
        {
            Host.Load();
            // 8 Looters and 10 Recruits by head, heroes and Hachiman troops left out: 18 x 100.
            GameMenuOption option = VisitTown(3, 5000, 10, 2, 8).Single();
            Assert.Equal("Transmute all Humans (1800{GOLD_ICON}) ", option.Text.ToString());
            Settlement town = Settlement.CurrentSettlement;
            TextWriter console = Console.Out;
            StringWriter shown = new StringWriter();
            Console.SetOut(shown);
            // Console output is captured only around the consequence and restored in finally, so a
            // failing call cannot leave Console redirected for later tests.
            try
            {
                option.Consequence(new MenuCallbackArgs());
            }
            finally
            {
                Console.SetOut(console);
            }

            // 18 removed at tier 3: 18 x 0.7 = 12.6, truncated.
            Assert.Contains("transmuted 12 Humans", shown.ToString());
            // The 1800 leaves the hero (5000 - 1800 = 3200) and shows up as the town's gold.
            Assert.Equal(3200, Hero.MainHero.Gold);
            Assert.Equal(1800, town.Gold);
            Assert.Equal("town", GameMenu.CurrentMenuId);
            // All 8 Looters are gone and only the Lord is left a prisoner.
            Assert.Equal(new[] { "Lord" }, MobileParty.MainParty.PrisonRoster.Select(e => e.Character.Name.ToString()));
            TroopRoster members = MobileParty.MainParty.MemberRoster;
            // The Player, the 2 Bushi kept and the 12 new troops make 15.
            Assert.Equal(1 + 2 + 12, members.TotalManCount);
            Assert.All(members.Where(e => e.Character != Player), e => Assert.Contains("Hachiman", e.Character.Name.ToString()));
        }

        /// <summary>
        /// There is no option in another clan's town, and none when the only non-hero members are
        /// Bushi. Two Looters at 100 each cost 200: hero gold of 200 withholds the option and 201
        /// shows it, so the gold must exceed the cost.
        /// </summary>
        [Fact]
        public void OptionIsWithheldWhenTheTownGoldOrHumansLack()
        {
            Host.Load();
            Assert.Empty(VisitTown(3, 5000, 0, 0, 2, ownTown: false));
            Assert.Empty(VisitTown(3, 200, 0, 0, 2));
            Assert.Single(VisitTown(3, 201, 0, 0, 2));
            Assert.Empty(VisitTown(3, 5000, 0, 4, 0));
        }

        /// <summary>
        /// At tier 0 one Looter still yields one troop (player + 1 = 2). At tier 8 five Looters
        /// yield at most five (player + 5 = 6).
        /// </summary>
        [Fact]
        public void AddedTroopsAreAtLeastOneAndAtMostTheRemoved()
        {
            Host.Load();
            VisitTown(0, 5000, 0, 0, 1).Single().Consequence(new MenuCallbackArgs());
            Assert.Equal(2, MobileParty.MainParty.MemberRoster.TotalManCount);
            VisitTown(8, 5000, 0, 0, 5).Single().Consequence(new MenuCallbackArgs());
            Assert.Equal(6, MobileParty.MainParty.MemberRoster.TotalManCount);
        }
    }
}
