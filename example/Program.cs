/*
 * Runs the DemonicTroop module against the stub engine as a script and prints what the module did.
 * Main loads the module. VisitTowns starts a plain game and a campaign and plays the town menu.
 * FieldBattle spawns troops and drives hits, throws, volleys and removals by hand. A last NoTeamAI
 * mission shows the samurai outside a field battle. After each stage PrintLog echoes only the
 * lines added to the dated log since the last read, through the shared offset logRead. Order
 * matters: Load fills the submodules and troop lists that StartGame, OpenMission and Troop read,
 * and agents need the Game.Current that StartGame sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace DemonicTroop.Example
{
    /// <summary>
    /// Plays the game's part and no more: loads the module, visits two towns in a campaign, then
    /// fights a field battle and opens a mission of another kind, printing what the add-on did.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The log is named after the date and sits under the game folder. BasePath.Name already
        /// ends in "/", so the two parts join directly. The date is fixed once, when the class is
        /// first used.
        /// </summary>
        private static readonly string LogFile = string.Format("{0}Modules/DemonicTroop/Log/MW_{1:yyyy-MM-dd}.log", BasePath.Name, DateTime.Now);
        private static long logRead;

        private static void Main()
        {
            // Skips whatever the log held before this run, so the first PrintLog shows only new
            // lines. With no file yet, the offset starts at 0.
            logRead = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            Console.WriteLine("== Load the module from " + BasePath.Name);
            // Load clears and refills the submodules, items and troops, so it must come before any
            // game, mission or Troop lookup.
            ModuleLoader.Load("DemonicTroop");
            PrintLog();
            VisitTowns();
            FieldBattle();
            Console.WriteLine("== A mission of another kind");
            // The Agent constructor reads Game.Current, which here is still the campaign started
            // in VisitTowns. The samurai is passed as both sides of PrintBoosts, so each line
            // shows its own value twice. Unset properties read 1, so any other value shows a
            // change made in this kind of mission.
            Agent samurai = ModuleLoader.OpenMission(Mission.MissionTeamAITypeEnum.NoTeamAI, 12f).SpawnAgent(Troop("Hachiman flaming Samurai"), 0, new Vec3(0f, 0f, 0f));
            PrintBoosts(samurai, samurai);
            PrintAttached(samurai);
            PrintLog();
        }

        private static void VisitTowns()
        {
            // A plain GameType gets no session launch, so the count shows only what the
            // submodules' OnGameStart added to a non-campaign starter.
            CampaignGameStarter customStarter = new CampaignGameStarter();
            ModuleLoader.StartGame(new GameType(), customStarter);
            Console.WriteLine("== Custom game: behaviours " + customStarter.Behaviors.Count);
            CampaignGameStarter starter = new CampaignGameStarter();
            // For a Campaign, StartGame also registers each behaviour's events and fires the
            // session launch. This starter later supplies the town menu options.
            ModuleLoader.StartGame(new Campaign(), starter);
            Console.WriteLine("== Campaign: behaviours " + string.Join(", ", starter.Behaviors.Select(b => b.GetType().Name)));

            // The game's own troops.
            CharacterObject player = GameTroop("Player", true);
            // Game troops are appended after the module's troops. Troop takes the last match by
            // name, so it would find one of these over a module troop of the same name.
            CharacterObject recruit = GameTroop("Recruit", false);
            CharacterObject looter = GameTroop("Looter", false);
            CharacterObject lord = GameTroop("Lord Brand", true);
            Clan clan = new Clan { Tier = 3 };
            // The hero must exist before the party, because the MobileParty constructor links back
            // to it through PartyBelongedTo.
            Hero.MainHero = new Hero(clan, 5000);
            MobileParty.MainParty = new MobileParty(Hero.MainHero);
            // AddToCounts merges counts for the same CharacterObject and keeps the order of first
            // addition. PrintRosters prints in that order.
            MobileParty.MainParty.MemberRoster.AddToCounts(player, 1);
            MobileParty.MainParty.MemberRoster.AddToCounts(recruit, 10);
            MobileParty.MainParty.MemberRoster.AddToCounts(Troop("Hachiman Bushi"), 3);
            MobileParty.MainParty.PrisonRoster.AddToCounts(looter, 8);
            MobileParty.MainParty.PrisonRoster.AddToCounts(lord, 1);
            PrintRosters();

            // The town's owner is the very Clan object of the main hero (tier 3), unlike the
            // separate tier 2 clan of the second town.
            Settlement town = new Settlement(clan);
            Settlement.CurrentSettlement = town;
            int gold = Hero.MainHero.Gold;
            Console.WriteLine("== Town of the player's clan (tier 3), gold " + gold);
            // Single throws unless exactly one option is shown, so the run depends on exactly one
            // option's condition holding here.
            GameMenuOption option = ShowTownMenu(starter).Single();
            Console.WriteLine("choose: " + option.Text);
            // The consequence runs as a click would, with fresh arguments. Its effects show in the
            // hero's gold, the town's gold, the menu id and the rosters printed next.
            option.Consequence(new MenuCallbackArgs());
            PrintLog();
            Console.WriteLine("gold {0} -> {1}, town got {2}, menu now '{3}'", gold, Hero.MainHero.Gold, town.Gold, GameMenu.CurrentMenuId);
            PrintRosters();

            // AddToCounts adds these to the Looter entry if the consequence left one; otherwise it
            // starts a new entry of 5.
            MobileParty.MainParty.PrisonRoster.AddToCounts(looter, 5);
            Settlement.CurrentSettlement = new Settlement(new Clan { Tier = 2 });
            Console.WriteLine("== Town of another clan, with 5 Looters taken on the road");
            // The options are only printed; nothing is chosen in this town.
            ShowTownMenu(starter);
        }

        private static void FieldBattle()
        {
            Console.WriteLine("== Field battle at noon");
            Mission field = ModuleLoader.OpenMission(Mission.MissionTeamAITypeEnum.FieldBattle, 12f);
            // Shows what the submodules logged while the noon mission was opened.
            PrintLog();
            Agent bushi = field.SpawnAgent(Troop("Hachiman Bushi"), 0, new Vec3(0f, 0f, 0f));
            Agent samurai = field.SpawnAgent(Troop("Hachiman flaming Samurai"), 0, new Vec3(1f, 0f, 0f));
            // The Bushi's values stand as the unboosted side against the samurai's.
            PrintBoosts(bushi, samurai);
            PrintAttached(samurai);
            // One 0.1 s tick lets behaviours that act in OnMissionTick run once before the next
            // step.
            field.Tick(0.1f);

            Console.WriteLine("-- Kensei");
            Agent kensei = field.SpawnAgent(Troop("Hachiman Kensei"), 0, new Vec3(0f, -2f, 0f));
            Throw(field, kensei, new Vec3(3f, 25f, 0f));
            PrintAttached(kensei);
            float powersOn = field.CurrentTime;
            // Ticks while the Kensei's speed limit is exactly 2, for up to 30 s, then prints the
            // elapsed time. If the limit is not 2 right after landing, no tick runs and 0.0 s
            // prints.
            TickWhile(field, () => kensei.GetMaximumSpeedLimit() == 2f);
            Console.WriteLine("after {0:0.0} s: speed limit {1}, Weapon1 {2} x{3}", field.CurrentTime - powersOn, kensei.GetMaximumSpeedLimit(),
                kensei.Equipment[EquipmentIndex.Weapon1].CurrentUsageItem.Item.Name, kensei.Equipment[EquipmentIndex.Weapon1].Amount);
            PrintAttached(kensei);

            Console.WriteLine("-- Yabusame");
            Agent yabusame = field.SpawnAgent(Troop("Hachiman Yabusame cavalry"), 0, new Vec3(5f, 0f, 0f));
            // Two shots from the slot 0 launcher. Missiles from the first shot are never landed,
            // so they are still in flight during the second.
            Shoot(field, yabusame);
            Shoot(field, yabusame);

            Console.WriteLine("-- Flaming Samurai hits a Looter three times for 10");
            Agent looter = field.SpawnAgent(Troop("Looter"), 1, new Vec3(1f, 2f, 0f));
            for (int hit = 1; hit <= 3; hit++)
            {
                // Blow(samurai.Index) sets OwnerId, which RegisterBlow uses to index
                // Mission.Current.Agents. Index is the spawn order within this mission, so it
                // names the samurai only here.
                looter.RegisterBlow(new Blow(samurai.Index) { InflictedDamage = 10 });
                Console.WriteLine("hit {0}: health {1}, morale {2}", hit, looter.Health, looter.GetMorale());
            }
            PrintAttached(looter);
            float alight = field.CurrentTime;
            float health = looter.Health;
            // Prints each change of health with its time since the hits. Ticking stops once the
            // looter is no longer active or after 30 s.
            TickWhile(field, () =>
            {
                if (looter.Health != health)
                {
                    Console.WriteLine("burn at {0:0.00} s: health {1} -> {2}", field.CurrentTime - alight, health, looter.Health);
                    health = looter.Health;
                }
                return looter.IsActive();
            });
            // The state becomes Killed once health reaches 0, through RemoveAgent; otherwise it is
            // still Active.
            Console.WriteLine("looter is " + looter.State);

            Console.WriteLine("-- Bushi hits a Looter for 8");
            Agent target = field.SpawnAgent(Troop("Looter"), 1, new Vec3(0f, 2f, 0f));
            // Read before the blow, so any change the Bushi's hit makes shows against the default
            // of 1.
            float speed = target.GetMaximumSpeedLimit();
            target.RegisterBlow(new Blow(bushi.Index) { InflictedDamage = 8 });
            Console.WriteLine("speed limit {0} -> {1}", speed, target.GetMaximumSpeedLimit());

            Console.WriteLine("-- Kensei leaves the battle under its powers; a second Kensei leaves before its dagger lands");
            // The dagger lands first, so any effect it starts is running when the Kensei is
            // removed as Routed. The speed limit and bone components are printed after the
            // removal.
            Throw(field, kensei, new Vec3(-4f, 10f, 0f));
            field.RemoveAgent(kensei, AgentState.Routed);
            Console.WriteLine("removed: speed limit {0}", kensei.GetMaximumSpeedLimit());
            PrintAttached(kensei);
            Agent second = field.SpawnAgent(Troop("Hachiman Kensei"), 0, new Vec3(0f, -4f, 0f));
            // This is the same throw as in Throw, but the thrower is Routed while the dagger is
            // still in flight, and only then does the dagger land.
            Mission.Missile dagger = field.ShootMissile(second, EquipmentIndex.Weapon1, new Vec3(0f, 20f, 3f));
            field.RemoveAgent(second, AgentState.Routed);
            field.LandMissile(dagger, new Vec3(0f, 18f, 0f));
            Console.WriteLine("dagger landed at {0}; second Kensei stays at {1}, speed limit {2}", dagger.GetPosition(), second.Position, second.GetMaximumSpeedLimit());
            PrintLog();
        }

        private static void Throw(Mission mission, Agent kensei, Vec3 landing)
        {
            // The knife has no ammunition of its own, so ShootMissile takes one from the knife
            // stack in Weapon1. The amount printed next is therefore already reduced. Behaviours
            // hear of the throw before ShootMissile returns.
            Mission.Missile dagger = mission.ShootMissile(kensei, EquipmentIndex.Weapon1, new Vec3(0f, 20f, 3f));
            Console.WriteLine("Kensei at {0} throws its dagger; Weapon1 holds {1}", kensei.Position, kensei.Equipment[EquipmentIndex.Weapon1].Amount);
            // Landing sets the missile's position, drops it from Missiles and reports it to the
            // behaviours with the thrower as attacker.
            mission.LandMissile(dagger, landing);
            Console.WriteLine("dagger lands at {0}: Kensei at {1}, speed limit {2}", dagger.GetPosition(), kensei.Position, kensei.GetMaximumSpeedLimit());
        }

        private static void Shoot(Mission mission, Agent shooter)
        {
            // Counted before the shot, so the difference printed includes the shot itself and any
            // missile the behaviours added while hearing of it.
            int missiles = mission.Missiles.Count();
            mission.ShootMissile(shooter, EquipmentIndex.WeaponItemBeginSlot, new Vec3(0f, 60f, 2f));
            // Read after the shot: the launcher's loaded ammunition, now one round fewer.
            MissionWeapon bolts = shooter.Equipment[EquipmentIndex.WeaponItemBeginSlot].AmmoWeapon;
            Console.WriteLine("shot: {0} missile(s) in flight, {1} {2} left", mission.Missiles.Count() - missiles, bolts.Amount, bolts.CurrentUsageItem.Item.Name);
            // From here the baseline includes everything in flight, so each missile added over the
            // next 2 s counts as a volley missile.
            missiles = mission.Missiles.Count();
            int volley = 0;
            float shot = mission.CurrentTime;
            while (mission.CurrentTime - shot < 2f)
            {
                mission.Tick(0.01f);
                // Prints every missile the last tick added, in order. For example, with a baseline
                // of 3 and a count of 5 after a tick, volley 1 and volley 2 print at that time.
                // The counts hold because nothing lands a missile during this loop.
                for (; missiles + volley < mission.Missiles.Count(); volley++)
                {
                    Console.WriteLine("  volley missile {0} at {1:0.00} s", volley + 1, mission.CurrentTime - shot);
                }
            }
            Console.WriteLine("  {0} volley missiles in 2 s", volley);
        }

        /// <summary>
        /// Ticks the mission in steps of 0.01 s while the condition holds, 30 s at the most.
        /// </summary>
        private static void TickWhile(Mission mission, Func<bool> condition)
        {
            // The condition is checked before each 0.01 s tick, so a condition that is false at
            // the start means no tick at all. The 30 s cap bounds the loop at about 3000 ticks.
            for (float start = mission.CurrentTime; condition() && mission.CurrentTime - start < 30f;)
            {
                mission.Tick(0.01f);
            }
        }

        private static void PrintBoosts(Agent unboosted, Agent agent)
        {
            // Properties are cast from these numbers as they stand. A property never set reads 1.
            foreach (int property in new[] { 19, 5, 77, 59 })
            {
                Console.WriteLine("{0}: driven property {1}: {2} -> {3}", agent.Name, property,
                    unboosted.GetAgentDrivenPropertyValue((DrivenProperty)property), agent.GetAgentDrivenPropertyValue((DrivenProperty)property));
            }
        }

        private static void PrintAttached(Agent agent)
        {
            // Components are grouped by bone index, in order of first attachment.
            var bones = agent.AgentVisuals.GetSkeleton().Components.GroupBy(c => c.Bone).ToList();
            Console.WriteLine("{0} has {1} component(s) on its bones", agent.Name, bones.Sum(b => b.Count()));
            foreach (var bone in bones)
            {
                // Each bone is described by its first component only. A Light shows colour, radius
                // and intensity; anything else is cast to ParticleSystem and shows its name, and
                // that cast throws for any other type.
                Light light = bone.First().Component as Light;
                Console.WriteLine("  bone {0}: {1} x {2}", bone.Key, bone.Count(), light == null
                    ? ((ParticleSystem)bone.First().Component).Name
                    : string.Format("light colour {0} radius {1} intensity {2}", light.LightColor, light.Radius, light.Intensity));
            }
        }

        private static List<GameMenuOption> ShowTownMenu(CampaignGameStarter starter)
        {
            // ShowMenu also sets GameMenu.CurrentMenuId to "town" and tests each town option's
            // condition with fresh arguments.
            List<GameMenuOption> options = starter.ShowMenu("town");
            Console.WriteLine("town menu: " + (options.Count == 0 ? "no option offered" : string.Join(" | ", options.Select(o => o.Text))));
            return options;
        }

        private static void PrintRosters()
        {
            // Names are TextObjects, so any {NAME} mark is filled from MBTextManager when printed.
            Console.WriteLine("members: " + string.Join(", ", MobileParty.MainParty.MemberRoster.Select(e => e.Number + " " + e.Character.Name)));
            Console.WriteLine("prisoners: " + string.Join(", ", MobileParty.MainParty.PrisonRoster.Select(e => e.Number + " " + e.Character.Name)));
        }

        private static CharacterObject GameTroop(string name, bool isHero)
        {
            // Game troops carry no equipment: all four slots stay null, so their agents get empty
            // slots.
            CharacterObject troop = new CharacterObject(name, isHero);
            CharacterObject.All.Add(troop);
            return troop;
        }

        /// <summary>
        /// Last throws when no troop has the name; with duplicates, the most recently added one
        /// wins.
        /// </summary>
        private static CharacterObject Troop(string name) => CharacterObject.All.Last(c => c.Name.ToString() == name);

        private static void PrintLog()
        {
            // FileShare.ReadWrite allows reading while the log stays open for writing elsewhere.
            // FileMode.Open needs the file to exist by the first call.
            using (FileStream log = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Seek(logRead, SeekOrigin.Begin);
                // Splits on "\n" and drops empty entries. TrimEnd then removes a trailing "\r" or
                // spaces.
                foreach (string line in new StreamReader(log).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    Console.WriteLine("  log| " + line.TrimEnd());
                }
                // The next call starts where this one stopped.
                logRead = log.Length;
            }
        }
    }
}
