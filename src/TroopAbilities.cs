/*
 * Gives named troop types special combat behaviour on top of the engine's mission callbacks, and
 * works only in field battles and sieges. Three state machines run between the event handlers and
 * the per-tick update. A dagger thrower's missile is recorded on launch; on impact he is
 * teleported and buffed for a while. A crossbow troop's bolt stack is queued as a burst of delayed
 * missiles. Hits from flaming troops add up until the victim burns. Most state is static, so it is
 * shared by every instance and outlives any single mission unless cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TaleWorlds.Core;
using TaleWorlds.DotNet;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace DemonicTroop
{
    internal class TroopAbilities : MissionLogic
	{
		/// <summary>
		/// The settings and names are written into static fields, so building a second instance
		/// replaces the values the first one uses.
		/// </summary>
		public TroopAbilities(ConfigParam settings, string daggerName, string troopName, string ammoName, string troopName_CB)
        {
			config = settings;
			_troopName = troopName;
			_daggerName = daggerName;
			_ammoName = ammoName;
			_troopName_CB = troopName_CB;
		}
        /// <summary>
        /// Runs lazily from the first valid tick rather than from the constructor, because it reads
        /// the scene's time of day. For example, a time of 12 gives intensity 7 and radius 10. A
        /// time of 22, or exactly 6 or 20, gives 4 and 5.
        /// </summary>
        private void Initialize()
        {
            float timeOfDay = Mission.Current.Scene.TimeOfDay;
            if (timeOfDay > 6f && timeOfDay < 20f)
            {
                _Intensity = 7f;
                _Radius = 10f;
            }
            else
            {
                _Intensity = 4f;
                _Radius = 5f;
            }
            _Initialize = true;
        }
        public override void OnAgentBuild(Agent agent, Banner banner)
        {
            base.OnAgentBuild(agent, banner);
            // Agents built in any other kind of mission keep their normal stats and get no flames.
            if (Mission.Current.MissionTeamAIType != Mission.MissionTeamAITypeEnum.FieldBattle && Mission.Current.MissionTeamAIType != Mission.MissionTeamAITypeEnum.Siege)
            {
                return;
            }
            // Any agent whose name contains the substring counts, so several troop types can share
            // this treatment.
            if (agent.Name.ToString().Contains("flaming"))
            {
                // The values read without being stored do not affect what follows. Only the three
                // stored values are scaled: two by 1.2 and one by 1.1, while PinnedProperty is set
                // to a fixed 0.9.
                agent.GetAgentDrivenPropertyValue(PinnedProperty);
                float impactArmor = agent.GetAgentDrivenPropertyValue(MinorBoostProperty);
                agent.GetAgentDrivenPropertyValue(FirstQueriedProperty);
                float reload = agent.GetAgentDrivenPropertyValue(FirstMajorBoostProperty);
                agent.GetAgentDrivenPropertyValue(SecondQueriedProperty);
                float shootAccuracy = agent.GetAgentDrivenPropertyValue(SecondMajorBoostProperty);
                agent.SetAgentDrivenPropertyValueFromConsole(PinnedProperty, 0.9f);
                agent.SetAgentDrivenPropertyValueFromConsole(FirstMajorBoostProperty, reload * 1.2f);
                agent.SetAgentDrivenPropertyValueFromConsole(MinorBoostProperty, impactArmor * 1.1f);
                agent.SetAgentDrivenPropertyValueFromConsole(SecondMajorBoostProperty, shootAccuracy * 1.2f);
                // Weapons are wielded first so that WieldedWeapon and the weapon entities exist
                // before the flame count is taken from the wielded weapon's length.
                agent.WieldInitialWeapons();
                MissionWeapon wielded = agent.WieldedWeapon;
                Skeleton skl = agent.AgentVisuals.GetSkeleton();
                // The count is the first usage's length divided by 15, rounded. For example, a
                // length of 100 gives 6.67, rounded to 7, so each hand gets six particle systems.
                int flameCount = (int)Math.Round(wielded.GetWeaponStatsData()[0].WeaponLength / 15f);
                WeaponOnFire(agent, EquipmentIndex.WeaponItemBeginSlot, skl, flameCount);
                WeaponOnFire(agent, EquipmentIndex.Weapon1, skl, flameCount);
            }
        }
        /// <summary>
        /// Attaches a column of burning particles along the weapon in the given slot and pins each
        /// one to the matching hand bone. The main slot uses the main-hand bone and any other slot
        /// uses the off-hand bone. Flame i sits 0.1·i above the weapon origin, so seven flames span
        /// 0.1 to 0.6.
        /// </summary>
        private void WeaponOnFire(Agent agent, EquipmentIndex wpnIndex, Skeleton skl, int flameCount)
        {
            GameEntity weaponEntityFromEquipmentSlot = agent.GetWeaponEntityFromEquipmentSlot(wpnIndex);
            if (skl != null)
            {
                Light light = Light.CreatePointLight(0.5f);
                light.Intensity = _Intensity;
                light.LightColor = new Vec3(255f, 239f, 99f);
                // When flameCount is 0 or 1 the loop body never runs and the weapon gets no flames.
                for (int i = 1; i < flameCount; i++)
                {
                    MatrixFrame frame = new MatrixFrame(Mat3.Identity, new Vec3(0f, 0f, 0f)).Elevate(i * 0.1f);
                    ParticleSystem particleSystem = ParticleSystem.CreateParticleSystemAttachedToEntity("psys_game_burning_agent", weaponEntityFromEquipmentSlot, ref frame);
                    if (wpnIndex == EquipmentIndex.WeaponItemBeginSlot)
                    {
                        skl.AddComponentToBone(Game.Current.HumanMonster.MainHandItemBoneIndex, particleSystem);
                        continue;
                    }
                    skl.AddComponentToBone(Game.Current.HumanMonster.OffHandItemBoneIndex, particleSystem);
                }
            }
        }
        public override void OnMissionTick(float dt)
        {
            // This is re-evaluated every tick, and nothing below runs outside field battles and
            // sieges.
            _MissionOk = (Mission.Current.MissionTeamAIType == Mission.MissionTeamAITypeEnum.FieldBattle || Mission.Current.MissionTeamAIType == Mission.MissionTeamAITypeEnum.Siege);
            if (_MissionOk)
            {
                if (!_Initialize)
                {
                    Initialize();
                }
                if (listOnOF.Count > 0)
                {
                    // A copy is iterated because setAbilities removes entries from listOnOF while
                    // the loop runs.
                    foreach (KeyValuePair<int, Kensei> keyValuePair in new List<KeyValuePair<int, Kensei>>(listOnOF))
                    {
                        Kensei value = keyValuePair.Value;
                        // Once an active buff's 3.5 s timer has elapsed, the buff is turned off
                        // and the agent is restored.
                        if (value.invulTimer.Check(false))
                        {
                            setAbilities(false, value);
                        }
                    }
                }
                if (BurningEffets.Count > 0)
                {
                    // Only values are changed inside this loop, never the dictionary's keys, so
                    // iterating it directly is allowed.
                    foreach (KeyValuePair<Agent, BurningEffet> keyValuePair in BurningEffets)
                    {
                        // Only agents past the third hit are burning. Each elapsed period deals
                        // one blow, and burning stops as soon as BurnAgent reports the agent is no
                        // longer active.
                        if (keyValuePair.Value.isBurning && keyValuePair.Value.burningTimer.Check(true))
                        {
                            keyValuePair.Value.isBurning = BurnAgent(keyValuePair.Key);
                        }
                    }
                }
                try
                {
                    if (Shoot.Count > 0)
                    {
                        // A snapshot is iterated so that fired entries can be removed from Shoot
                        // inside the loop.
                        foreach (MachinGun machinGun in Shoot.ToList())
                        {
                            if (machinGun.ShootTimer.Check(false))
                            {
                                Shoot.Remove(machinGun);
                                // Each queued bolt is launched with the values captured when the
                                // shot was made, so it starts from the original muzzle position
                                // even if the shooter has moved since.
                                Mission.Current.AddCustomMissile(machinGun.agt, machinGun.ammo, machinGun.pos, machinGun.dir, machinGun.ori, machinGun.bspeed, machinGun.speed, machinGun.Rigd, null, machinGun.idx);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteToFile(ex.Message, "OnMissionTick", "*");
                }
            }
        }
        /// <summary>
        /// Builds an orientation that faces from Eye toward At. Side is forward crossed with world
        /// up and up is side crossed with forward, so the three axes are mutually perpendicular.
        /// Each axis's w holds the negative dot product with Eye, the translation term of a view
        /// transform.
        /// </summary>
        public static Mat3 LookAtWorld(in Vec3 At, in Vec3 Eye)
        {
            Vec3 forward = (At - Eye).NormalizedCopy();
            Vec3 side = Vec3.CrossProduct(forward, Vec3.Up).NormalizedCopy();
            Vec3 up = Vec3.CrossProduct(side, forward);
            side.w = -Vec3.DotProduct(side, Eye);
            forward.w = -Vec3.DotProduct(forward, Eye);
            up.w = -Vec3.DotProduct(up, Eye);
            return new Mat3(side, forward, up);
        }
        /// <summary>
        /// Turns one crossbow shot into a burst that empties the equipped bolt stack. The bolts are
        /// queued in Shoot and fired later by OnMissionTick.
        /// </summary>
        private void ShotArbalete(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity, Mat3 orientation, bool hasRigidBody, int forcedMissileIndex)
        {
            MissionWeapon ammoWeapon = shooterAgent.Equipment[weaponIndex].AmmoWeapon;
            if (ammoWeapon.CurrentUsageItem.Item.Name.ToString() != _ammoName)
            {
                return;
            }
            // A multiplier other than 1 means the stack has already been marked by an earlier
            // burst, so no further burst is queued from it.
            if (ammoWeapon.GlossMultiplier != 1f)
            {
                return;
            }
            ammoWeapon.SetRandomGlossMultiplier(2);
            // The mark is set on a copy, so the marked stack goes back into the weapon's slot.
            MissionWeapon weapon = shooterAgent.Equipment[weaponIndex];
            weapon.AmmoWeapon = ammoWeapon;
            shooterAgent.Equipment[weaponIndex] = weapon;
            // The count is taken after the write-back, so the burst size equals the bolts in the
            // stack at this shot.
            short amount = ammoWeapon.Amount;
            if (ammoWeapon.CurrentUsageItem.WeaponClass == WeaponClass.Bolt)
            {
                for (int i = 0; i < amount; i++)
                {
                    // Each axis of the velocity gets normal noise scaled by 5 for spread.
                    // Normalize returns the old length, which is kept as the launch speed while
                    // direction becomes a unit vector.
                    Vec3 direction = velocity;
                    float bsp = ammoWeapon.CurrentUsageItem.MissileSpeed;
                    direction.x += MBRandom.RandomFloatNormal * 5f;
                    direction.y += MBRandom.RandomFloatNormal * 5f;
                    direction.z += MBRandom.RandomFloatNormal * 5f;
                    float speed = direction.Normalize();
                    Vec3 At = position + direction;
                    Mat3 orient3 = LookAtWorld(in At, in position);
                    MachinGun machinGun = new MachinGun
                    {
                        agt = shooterAgent,
                        ammo = ammoWeapon,
                        pos = position,
                        dir = direction,
                        ori = orient3,
                        bspeed = bsp,
                        speed = speed,
                        Rigd = hasRigidBody,
                        obj = null,
                        idx = forcedMissileIndex,
                        ShootTimer = new MissionTimer(i * 0.27f)
                    };
                    Shoot.Add(machinGun);
                }
            }
        }
        /// <summary>
        /// Routes a launch by shooter name: the crossbow troop goes to ShotArbalete, and the dagger
        /// troop only when throwing the configured dagger item.
        /// </summary>
        public override void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity, Mat3 orientation, bool hasRigidBody, int forcedMissileIndex)
        {
            try
            {
                if (shooterAgent == null)
                {
                    return;
                }
                if (Mission.Current.Missiles == null)
                {
                    return;
                }
                if (shooterAgent.Name.ToString() == _troopName_CB)
                {
                    ShotArbalete(shooterAgent, weaponIndex, position, velocity, orientation, hasRigidBody, forcedMissileIndex);
                    return;
                }
                if (shooterAgent.Name.ToString() != _troopName)
                {
                    return;
                }
                if (shooterAgent.Equipment[weaponIndex].CurrentUsageItem.Item.Name.ToString() != _daggerName)
                {
                    return;
                }
                // Finds the shooter's first in-flight missile. The search is skipped while a buff
                // is active, so a thrower already buffed starts no second teleport.
                foreach (Mission.Missile missile in Mission.Current.Missiles)
                {
                    if (missile.ShooterAgent == shooterAgent)
                    {
                        if (listOnOF.ContainsKey(shooterAgent.Index))
                        {
                            break;
                        }
                        this._Missile = missile;
                        // Dictionary.Add throws if this agent already has a recorded missile, and
                        // the catch below then logs the error instead of replacing the entry.
                        this.missile.Add(shooterAgent.Index, this._Missile);
                        LogHelper.WriteToFile(string.Format("Dagger Weapon index {0}", weaponIndex), "OnAgentShootMissile", "*");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteToFile(ex.Message, "OnAgentShootMissile error", "*");
            }
        }
        /// <summary>
        /// Completes the dagger sequence: the recorded missile's weapon is kept in a Kensei, the
        /// buff is switched on, and the thrower is moved to where the missile is now. The record is
        /// then dropped so the next throw can register.
        /// </summary>
        public override void OnMissileCollisionReaction(Mission.MissileCollisionReaction collisionReaction, Agent attackerAgent, Agent attachedAgent, sbyte attachedBoneIndex)
        {
            try
            {
                if (attackerAgent == null)
                {
                    return;
                }
                Mission.Missile missile;
                if (attackerAgent.Name.ToString() == _troopName && this.missile.TryGetValue(attackerAgent.Index, out missile))
                {
                    if (config.DebugOutput)
                    {
                        LogHelper.WriteToFile(string.Format("Missile position : {0} ", missile.GetPosition()), "OnAgentShootMissile", "*");
                    }
                    Kensei kensei = new Kensei
                    {
                        k = attackerAgent,
                        w = missile.Weapon
                    };
                    setAbilities(true, kensei);
                    // The teleport follows setAbilities. If that call throws, for example on a
                    // duplicate buff entry, the catch skips both the teleport and the removal.
                    attackerAgent.TeleportToPosition(missile.GetPosition());
                    this.missile.Remove(attackerAgent.Index);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteToFile(ex.Message, "OnMissileCollisionReaction error", "*");
            }
        }
        /// <summary>
        /// Handles two hit effects. A fixed troop name applies a 0.9 speed limit on any damaging
        /// hit. Flaming attackers build a burn counter on enemy humans for hits above 5 damage.
        /// </summary>
        public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, int damage, int weaponKind, int currentWeaponUsageIndex)
        {
            base.OnAgentHit(affectedAgent, affectorAgent, damage, weaponKind, currentWeaponUsageIndex);
            if (affectedAgent == null || affectorAgent == null)
            {
                return;
            }
            if (!affectedAgent.IsActive())
            {
                return;
            }
            string affectorName = affectorAgent.Name.ToString();
            if (affectorName == "Hachiman Bushi" && damage != 0)
            {
                affectedAgent.SetMaximumSpeedLimit(0.9f, true);
            }
            if (affectorName.Contains("flaming") && affectedAgent.IsHuman && affectedAgent.IsEnemyOf(affectorAgent) && damage > 5)
            {
                // The first qualifying hit creates the record with hitbar 1. The second raises it
                // to 2, and the third reaches 3 and ignites the victim. Later hits push the
                // counter past 3 without igniting again, though the attacker is still updated.
                if (BurningEffets.ContainsKey(affectedAgent))
                {
                    var burningEffet = BurningEffets[affectedAgent];
                    burningEffet.hitbar++;
                    burningEffet.attacker = affectorAgent;
                    if (burningEffet.hitbar == 3)
                    {
                        Skeleton skeleton = affectedAgent.AgentVisuals.GetSkeleton();
                        // A campfire particle system is added to every bone listed in
                        // _BoneIndexes. The particles field keeps only the last one created.
                        for (int i = 0; i < _BoneIndexes.Length; i++)
                        {
                            MatrixFrame frame = new MatrixFrame(Mat3.Identity, new Vec3(0f, 0f, 0f)).Elevate(0.6f);
                            burningEffet.particles = ParticleSystem.CreateParticleSystemAttachedToEntity("psys_campfire", affectedAgent.AgentVisuals.GetEntity(), ref frame);
                            skeleton.AddComponentToBone(_BoneIndexes[i], burningEffet.particles);
                        }
                        affectedAgent.SetMorale(0f);
                        // Morale is set to zero, and the 1.93 s timer sets the interval between
                        // burn blows in OnMissionTick.
                        burningEffet.burningTimer = new MissionTimer(1.93f);
                        burningEffet.isBurning = true;                  
                        return;
                    }
                }
                else
                {
                    var burningEffet = new BurningEffet();
                    burningEffet.hitbar++;
                    burningEffet.attacker = affectorAgent;
                    burningEffet.isBurning = false;
                    BurningEffets.Add(affectedAgent, burningEffet);
                }
            }
        }
        /// <summary>
        /// Clears both the active buff and any pending missile record for a removed agent, so a
        /// later agent reusing the index does not inherit them.
        /// </summary>
        private void ProcessKeyValue(int agtIndex)
        {
            Kensei kensei;
            if (listOnOF.TryGetValue(agtIndex, out kensei))
            {
                setAbilities(false, kensei);
            }
            if (missile.ContainsKey(agtIndex))
            {
                missile.Remove(agtIndex);
            }
        }
        public override void OnEarlyAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            if (affectedAgent.Name.ToString() == _troopName)
            {
                ProcessKeyValue(affectedAgent.Index);
            }
        }
        /// <summary>
        /// Turns the dagger buff on or off. Turning it on raises the speed limit to 2, attaches a
        /// flickering light to the head bone when config.Effect is set, starts the 3.5 s timer and
        /// registers the Kensei by agent index. Turning it off runs only for an active agent: it
        /// lowers the speed limit to 0.5, clears invulnerability, re-equips the thrown weapon in
        /// the Weapon1 slot and removes the light.
        /// </summary>
        private static void setAbilities(bool OnOf, Kensei kensei)
        {
            Agent agent = kensei.k;
            if (agent == null)
            {
                return;
            }
            if (OnOf)
            {
                agent.SetMaximumSpeedLimit(2f, true);
                if (config.Effect)
                {
                    Light light = Light.CreatePointLight(_Radius);
                    light.Intensity = _Intensity;
                    light.LightColor = new Vec3(0f, 127f, 14f);
                    light.SetLightFlicker(255f, 3.5f);
                    agent.AgentVisuals.GetSkeleton().AddComponentToBone(Game.Current.HumanMonster.HeadLookDirectionBoneIndex, light);
                    kensei.l = light;
                }
                kensei.invulTimer = new MissionTimer(3.5f);
                // Add throws if the agent index already holds a buff.
                listOnOF.Add(agent.Index, kensei);
                return;
            }
            if (agent.IsActive())
            {
                listOnOF.Remove(agent.Index);
                agent.SetInvulnerable(false);
                agent.SetMaximumSpeedLimit(0.5f, true);
                agent.EquipWeaponWithNewEntity(EquipmentIndex.Weapon1, ref kensei.w);
            }
            if (kensei.l != null && agent.IsActive())
            {
                try
                {
                    agent.AgentVisuals.GetSkeleton().RemoveComponent(kensei.l);
                }
                catch (Exception ex)
                {
                    //non fatal catching exception at end on mission. it work fine
                    LogHelper.WriteToFile(string.Format("non fatal : {0}", ex), "setAbaliies", "*");
                }
            }
        }
        /// <summary>
        /// Deals one burn tick as a 27-damage cut blow at the head bone and eye height, aimed along
        /// the agent's local forward axis turned into world space. It returns true only when the
        /// blow was registered, and any exception is logged and reported as false.
        /// </summary>
        private bool BurnAgent(Agent agent)
        {
            bool result = false;
            try
            {
                if (agent != null)
                {
                    if (agent.IsActive())
                    {
                        Blow _Blow = new Blow(agent.Index);
                        _Blow.DamageType = DamageTypes.Cut;
                        _Blow.StrikeType = StrikeType.Thrust;
                        _Blow.BoneIndex = agent.Monster.HeadLookDirectionBoneIndex;
                        _Blow.Position = agent.Position;
                        _Blow.Position.z = _Blow.Position.z + agent.GetEyeGlobalHeight();
                        _Blow.BaseMagnitude = 10f;
                        // The weapon record is filled with no item and -1 indexes, so the blow is
                        // tied to no weapon.
                        _Blow.WeaponRecord.FillWith(null, -1, -1);
                        _Blow.InflictedDamage = 27;
                        Vec3 localSwingDir = new Vec3(0f, 1f, 0f, -1f);//local forward vector
                        MatrixFrame frame = agent.Frame;
                        _Blow.SwingDirection = frame.rotation.TransformToParent(localSwingDir);
                        _Blow.SwingDirection.Normalize();
                        _Blow.Direction = _Blow.SwingDirection;
                        _Blow.DamageCalculated = true;
                        agent.RegisterBlow(_Blow);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteToFile(ex.Message, "BurnAgent", "*");
            }
            return result;
        }
        /// <summary>
        /// Keyed by the victim agent, and holds both counting and burning victims.
        /// </summary>
        public static Dictionary<Agent, BurningEffet> BurningEffets = new Dictionary<Agent, BurningEffet>();
        /// <summary>
        /// Bone indexes that get flames when a victim ignites.
        /// </summary>
        private static int[] _BoneIndexes = { 0, 1, 2, 3, 5, 6, 7, 9, 12, 13, 15, 17, 22, 24 };
        public static bool _MissionOk = false;
        /// <summary>
        /// Active dagger buffs keyed by agent index, read by the tick, removal and shoot handlers.
        /// </summary>
        private static IDictionary<int, Kensei> listOnOF = new Dictionary<int, Kensei>();
        /// <summary>
        /// Queued crossbow bolts waiting for their delay to elapse.
        /// </summary>
        private static List<MachinGun> Shoot = new List<MachinGun>();
        private const DrivenProperty PinnedProperty = (DrivenProperty)19;
        private const DrivenProperty MinorBoostProperty = (DrivenProperty)5;
        private const DrivenProperty FirstMajorBoostProperty = (DrivenProperty)77;
        private const DrivenProperty SecondMajorBoostProperty = (DrivenProperty)59;
        private const DrivenProperty FirstQueriedProperty = (DrivenProperty)11;
        private const DrivenProperty SecondQueriedProperty = (DrivenProperty)12;
        private static ConfigParam config;
        private bool _Initialize;
        private static float _Intensity;
        private static float _Radius;
        private Mission.Missile _Missile;
        private static string _daggerName;
        private static string _troopName;
        private static string _ammoName;
        private static string _troopName_CB;
        /// <summary>
        /// Per-instance map from a thrower's agent index to his dagger missile in flight, filled on
        /// launch and emptied on impact or removal.
        /// </summary>
        private IDictionary<int, Mission.Missile> missile = new Dictionary<int, Mission.Missile>();
        /// <summary>
        /// One active dagger buff: the agent, its optional light, the buff timer and the weapon to
        /// re-equip when the buff ends.
        /// </summary>
        public class Kensei
        {
            public Agent k;
            public Light l;
            public MissionTimer invulTimer;
            public MissionWeapon w;
        }
        /// <summary>
        /// The launch arguments for one delayed bolt, plus the timer that decides when it fires.
        /// </summary>
        public class MachinGun
        {
            public Agent agt;
            public MissionWeapon ammo;
            public Vec3 pos;
            public Vec3 dir;
            public Mat3 ori;
            public float bspeed;
            public float speed;
            public bool Rigd;
            public object obj;
            public int idx;
            public MissionTimer ShootTimer;
        }
        /// <summary>
        /// The burn state of one victim: hits counted so far, whether burning is active, the
        /// interval timer, the last attacker and the last particle system attached.
        /// </summary>
        public class BurningEffet
        {
            public int hitbar;
            public bool isBurning;
            public MissionTimer burningTimer;
            public Agent attacker;
            public ParticleSystem particles;
        }
    }
}
