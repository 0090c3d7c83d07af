/*
 * Runs mission scenarios against the loaded troop add-on and checks the results through agent
 * properties, skeleton components, missiles in flight and the host log. Every test starts with
 * Open, which loads the host, starts a campaign game and only then opens a mission of the chosen
 * team-AI type and time of day. Agents are spawned into that mission by troop name. Hit and the
 * shoot and land calls feed combat events in directly. Time moves only through Run or direct Tick
 * calls in 0.01 s steps, so every timing assertion rests on that step size.
 */
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace DemonicTroop.Tests
{
    public class BattleTests
    {
        /// <summary>
        /// A plain troop that is not looked up through Host. Because it is static, every test that
        /// needs an ordinary friend or enemy reuses the same instance.
        /// </summary>
        private static readonly CharacterObject Looter = new CharacterObject("Looter");

        /// <summary>
        /// The calls must run in this order: load the host, start a campaign game, then open the
        /// mission. By default the mission is a field battle at time of day 12.
        /// </summary>
        private static Mission Open(Mission.MissionTeamAITypeEnum missionType = Mission.MissionTeamAITypeEnum.FieldBattle, float timeOfDay = 12f)
        {
            Host.Load();
            ModuleLoader.StartGame(new Campaign(), new CampaignGameStarter());
            return ModuleLoader.OpenMission(missionType, timeOfDay);
        }

        /// <summary>
        /// Defaults to team 0 and spawns at the origin. The teleport tests use that origin as the
        /// position an agent holds when it has not moved.
        /// </summary>
        private static Agent Spawn(Mission mission, string troop, int team = 0) => mission.SpawnAgent(Host.Troop(troop), team, new Vec3(0f, 0f, 0f));

        /// <summary>
        /// Ticks in 0.01 s steps until CurrentTime reaches the start time plus seconds. The last
        /// step can overshoot by up to one step, and a zero or negative duration ticks nothing.
        /// </summary>
        private static void Run(Mission mission, float seconds)
        {
            for (float end = mission.CurrentTime + seconds; mission.CurrentTime < end;)
            {
                mission.Tick(0.01f);
            }
        }

        /// <summary>
        /// Counts skeleton components of type T. A bone of -1 counts across all bones; any other
        /// value counts only components attached to that bone index.
        /// </summary>
        private static int Attached<T>(Agent agent, int bone = -1) => agent.AgentVisuals.GetSkeleton().Components.Count(c => c.Component is T && (bone < 0 || c.Bone == bone));

        /// <summary>
        /// The blow carries only the attacker's index and the damage, with no weapon or collision
        /// behind it.
        /// </summary>
        private static void Hit(Agent target, Agent attacker, int damage) => target.RegisterBlow(new Blow(attacker.Index) { InflictedDamage = damage });

        /// <summary>
        /// Opening a mission must log the lookup lines for the dagger, the bolt and the two named
        /// troops, matched exactly, including spacing and colons.
        /// </summary>
        [Fact]
        public void MissionStartFindsTheAddOnsNames()
        {
            Open();
            string log = Host.Log();
            Assert.Contains("Dagger Hashcode :Demonic_TP_Dagger", log);
            Assert.Contains("Ammo CB Hashcode :Yabusame crossbow bolt", log);
            Assert.Contains("Demonic troop : Hachiman Kensei Hashcode Hachiman Kensei", log);
            Assert.Contains("Demonic troop : Hachiman Yabusame cavalry Hashcode Hachiman Yabusame cavalry", log);
        }

        /// <summary>
        /// Only the team-AI type decides this. Field battles and sieges give the four driven
        /// properties factors of 0.9, 1.1, 1.2 and 1.2 and attach emitters to both hands. NoTeamAI
        /// leaves all four at 1 and attaches none.
        /// </summary>
        [Theory]
        [InlineData(Mission.MissionTeamAITypeEnum.FieldBattle, true)]
        [InlineData(Mission.MissionTeamAITypeEnum.Siege, true)]
        [InlineData(Mission.MissionTeamAITypeEnum.NoTeamAI, false)]
        public void FlamingTroopsAreBoostedAndAflameOnlyInFieldBattlesAndSieges(Mission.MissionTeamAITypeEnum missionType, bool flaming)
        {
            Agent samurai = Spawn(Open(missionType), "Hachiman flaming Samurai");
            Assert.Equal(flaming ? new[] { 0.9f, 1.1f, 1.2f, 1.2f } : new[] { 1f, 1f, 1f, 1f },
                new[] { 19, 5, 77, 59 }.Select(p => samurai.GetAgentDrivenPropertyValue((DrivenProperty)p)));
            // A katana of length 100 rounds to 7 emitters, placed from index 1: 6 on each hand.
            Assert.Equal(flaming ? 6 : 0, Attached<ParticleSystem>(samurai, Game.Current.HumanMonster.MainHandItemBoneIndex));
            Assert.Equal(flaming ? 6 : 0, Attached<ParticleSystem>(samurai, Game.Current.HumanMonster.OffHandItemBoneIndex));
        }

        /// <summary>
        /// Only blows of more than 5 damage on an enemy count toward ignition. The third counting
        /// blow sets the enemy alight, breaks its morale and then damages it over time until it is
        /// killed.
        /// </summary>
        [Fact]
        public void ThirdHitOverFiveOnAnEnemySetsItAlightUntilDown()
        {
            Mission mission = Open();
            Agent samurai = Spawn(mission, "Hachiman flaming Samurai");
            Agent friend = mission.SpawnAgent(Looter, 0, new Vec3(0f, 0f, 0f));
            Agent enemy = mission.SpawnAgent(Looter, 1, new Vec3(0f, 0f, 0f));
            // Blows on a teammate must not count. The friend ends at 100 - 3 x 10 = 70 health and
            // keeps 100 morale.
            for (int hit = 0; hit < 3; hit++)
            {
                Hit(friend, samurai, 10);
            }
            // A 5-damage blow is not over five, so it does not count. The two 10-damage blows
            // after it count as the first and second, and morale is still 100.
            Hit(enemy, samurai, 5);
            Hit(enemy, samurai, 10);
            Hit(enemy, samurai, 10);
            Assert.Equal(100f, enemy.GetMorale());
            // This third counting blow ignites the enemy: 14 particle systems are attached to it
            // and its morale falls to 0.
            Hit(enemy, samurai, 10);
            Assert.Equal(14, Attached<ParticleSystem>(enemy));
            Assert.Equal(0f, enemy.GetMorale());
            Assert.Equal(100f, friend.GetMorale());

            // Direct damage so far is 5 + 10 + 10 + 10 = 35, so health is still 65 at 1.9 s.
            // Between 1.9 and 1.95 s, 27 points land, giving 38.
            Run(mission, 1.9f);
            Assert.Equal(65f, enemy.Health);
            Run(mission, 0.05f);
            Assert.Equal(38f, enemy.Health);
            // Two more 27-point drops take 38 to -16, and the agent is Killed. The exact -16 shows
            // that nothing lands after it is down.
            Run(mission, 6f);
            Assert.Equal(AgentState.Killed, enemy.State);
            Assert.Equal(-16f, enemy.Health);
            Assert.Equal(70f, friend.Health);
        }

        /// <summary>
        /// A zero-damage blow leaves the enemy's speed limit at 1, and an 8-damage blow lowers it
        /// to 0.9.
        /// </summary>
        [Fact]
        public void BushiSlowsATargetOnlyWithDamage()
        {
            Mission mission = Open();
            Agent bushi = Spawn(mission, "Hachiman Bushi");
            Agent target = mission.SpawnAgent(Looter, 1, new Vec3(0f, 0f, 0f));
            Hit(target, bushi, 0);
            Assert.Equal(1f, target.GetMaximumSpeedLimit());
            Hit(target, bushi, 8);
            Assert.Equal(0.9f, target.GetMaximumSpeedLimit());
        }

        /// <summary>
        /// Landing the thrown dagger moves the Kensei to the landing point, raises its speed limit
        /// to 2 and puts a light on its head-look bone. At time of day 12 the light has radius 10
        /// and intensity 7; at 22 it has radius 5 and intensity 4. The limit is still 2 at 3.4 s.
        /// At 3.6 s it is 0.5, the dagger slot holds one Demonic_TP_Dagger again and no light
        /// remains.
        /// </summary>
        [Theory]
        [InlineData(12f, 10f, 7f)]
        [InlineData(22f, 5f, 4f)]
        public void KenseiTeleportsToItsDaggerWithPowersFor3_5Seconds(float timeOfDay, float radius, float intensity)
        {
            Mission mission = Open(Mission.MissionTeamAITypeEnum.FieldBattle, timeOfDay);
            mission.Tick(0.01f);
            Agent kensei = Spawn(mission, "Hachiman Kensei");
            // Shooting alone moves nothing. The teleport goes to where the dagger lands, not
            // toward the shoot vector.
            Mission.Missile dagger = mission.ShootMissile(kensei, EquipmentIndex.Weapon1, new Vec3(0f, 20f, 3f));
            mission.LandMissile(dagger, new Vec3(3f, 25f, 0f));
            Assert.Equal(new Vec3(3f, 25f, 0f), kensei.Position);
            Assert.Equal(2f, kensei.GetMaximumSpeedLimit());
            Light light = (Light)kensei.AgentVisuals.GetSkeleton().Components.Single(c => c.Bone == Game.Current.HumanMonster.HeadLookDirectionBoneIndex).Component;
            Assert.Equal((radius, intensity, new Vec3(0f, 127f, 14f)), (light.Radius, light.Intensity, light.LightColor));

            Run(mission, 3.4f);
            Assert.Equal(2f, kensei.GetMaximumSpeedLimit());
            Run(mission, 0.2f);
            Assert.Equal(0.5f, kensei.GetMaximumSpeedLimit());
            Assert.Equal(("Demonic_TP_Dagger", (short)1), (kensei.Equipment[EquipmentIndex.Weapon1].CurrentUsageItem.Item.Name.ToString(), kensei.Equipment[EquipmentIndex.Weapon1].Amount));
            Assert.Equal(0, Attached<Light>(kensei));
        }

        /// <summary>
        /// With three daggers, a second throw while the first is still in flight logs an
        /// OnAgentShootMissile error, and landing it does not move the Kensei. A third throw landed
        /// while the first landing's powers last also leaves the Kensei at the first landing point.
        /// The final Run carries the mission past the 3.5 s power window.
        /// </summary>
        [Fact]
        public void DaggerThrowsWhilePowersLastOrBeforeLandingChangeNothing()
        {
            Mission mission = Open();
            Agent kensei = Spawn(mission, "Hachiman Kensei");
            // Replaces the slot with a stack of three daggers, found by item name, so that three
            // throws can be made.
            MissionWeapon daggers = new MissionWeapon(ItemObject.All.Single(i => i.Name.ToString() == "Demonic_TP_Dagger"), 3);
            kensei.EquipWeaponWithNewEntity(EquipmentIndex.Weapon1, ref daggers);
            Mission.Missile first = mission.ShootMissile(kensei, EquipmentIndex.Weapon1, new Vec3(0f, 20f, 3f));
            Mission.Missile second = mission.ShootMissile(kensei, EquipmentIndex.Weapon1, new Vec3(0f, 20f, 3f));
            Assert.Contains("OnAgentShootMissile error", Host.Log());
            mission.LandMissile(first, new Vec3(1f, 1f, 0f));
            mission.LandMissile(second, new Vec3(2f, 2f, 0f));
            Assert.Equal(new Vec3(1f, 1f, 0f), kensei.Position);

            Mission.Missile third = mission.ShootMissile(kensei, EquipmentIndex.Weapon1, new Vec3(0f, 20f, 3f));
            mission.LandMissile(third, new Vec3(3f, 3f, 0f));
            Assert.Equal(new Vec3(1f, 1f, 0f), kensei.Position);
            Run(mission, 3.6f);
        }

        /// <summary>
        /// Routing a Kensei with active powers resets its speed limit to 0.5 and removes its light
        /// at once, without waiting out 3.5 s. A Kensei routed while its dagger is still in flight
        /// stays at the origin when that dagger lands.
        /// </summary>
        [Fact]
        public void KenseiLeavingTheBattleLosesItsPowersAndPendingDagger()
        {
            Mission mission = Open();
            Agent kensei = Spawn(mission, "Hachiman Kensei");
            mission.LandMissile(mission.ShootMissile(kensei, EquipmentIndex.Weapon1, new Vec3(0f, 20f, 3f)), new Vec3(1f, 1f, 0f));
            Agent other = Spawn(mission, "Hachiman Kensei");
            Mission.Missile pending = mission.ShootMissile(other, EquipmentIndex.Weapon1, new Vec3(0f, 20f, 3f));
            mission.RemoveAgent(kensei, AgentState.Routed);
            mission.RemoveAgent(other, AgentState.Routed);
            Assert.Equal(0.5f, kensei.GetMaximumSpeedLimit());
            Assert.Equal(0, Attached<Light>(kensei));
            mission.LandMissile(pending, new Vec3(2f, 2f, 0f));
            Assert.Equal(new Vec3(0f, 0f, 0f), other.Position);
        }

        /// <summary>
        /// A shot of the named bolt releases follow-up missiles 0.27 s apart, one for each bolt
        /// left in the stack. A later shot from the same stack, or a shot of a differently named
        /// bolt, adds only its own missile.
        /// </summary>
        [Fact]
        public void YabusameFiresOneVolleyPerStackOfTheNamedBolt()
        {
            Mission mission = Open();
            Agent yabusame = Spawn(mission, "Hachiman Yabusame cavalry");
            mission.ShootMissile(yabusame, EquipmentIndex.WeaponItemBeginSlot, new Vec3(0f, 60f, 2f));
            // Five bolts left: missiles at 0, 0.27, 0.54, 0.81 and 1.08 s after the shot.
            mission.Tick(0.01f);
            // After 0.01 s there are two missiles: the shot itself and the follow-up at 0 s.
            Assert.Equal(2, mission.Missiles.Count());
            // At about 1.07 s the 0.27, 0.54 and 0.81 s missiles are out, but the one at 1.08 s is
            // not.
            Run(mission, 1.06f);
            Assert.Equal(5, mission.Missiles.Count());
            // At about 1.09 s the 1.08 s missile appears, the fifth and last follow-up.
            Run(mission, 0.02f);
            Assert.Equal(6, mission.Missiles.Count());
            // This second shot adds only itself, 7 in all, so the stack gives a single volley.
            mission.ShootMissile(yabusame, EquipmentIndex.WeaponItemBeginSlot, new Vec3(0f, 60f, 2f));
            Run(mission, 2f);
            Assert.Equal(7, mission.Missiles.Count());

            // The same troop loaded with other bolts fires no volley.
            CharacterObject plain = new CharacterObject("Hachiman Yabusame cavalry");
            // Slot 0 gets the same weapon item the Yabusame used, and slot 1 gets a stack of six
            // bolts under another name. The shot adds only itself, 8 in all.
            plain.Equipment[0] = yabusame.Equipment[EquipmentIndex.WeaponItemBeginSlot].CurrentUsageItem.Item;
            plain.Equipment[1] = new ItemObject("bolt", "Plain bolt", new WeaponComponentData { WeaponClass = WeaponClass.Bolt, StackAmount = 6 });
            mission.ShootMissile(mission.SpawnAgent(plain, 0, new Vec3(0f, 0f, 0f)), EquipmentIndex.WeaponItemBeginSlot, new Vec3(0f, 60f, 2f));
            Run(mission, 2f);
            Assert.Equal(8, mission.Missiles.Count());
        }
    }
}
