// Plain stand-in for the game engine that loads the add-on (TaleWorlds.MountAndBlade): not the engine itself.
// ModuleLoader plays the game's part: it loads a module, starts games and opens missions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }

        public virtual void OnMissionBehaviourInitialize(Mission mission)
        {
        }
    }

    public static class ModuleLoader
    {
        private static readonly List<MBSubModuleBase> SubModules = new List<MBSubModuleBase>();

        /// <summary>
        /// Reads Modules/(moduleId)/SubModule.xml, creates and loads each submodule class from its DLL,
        /// then loads the items and troops of the data files it lists.
        /// </summary>
        public static void Load(string moduleId)
        {
            string folder = BasePath.Name + "Modules/" + moduleId + "/";
            XDocument module = XDocument.Load(folder + "SubModule.xml");
            SubModules.Clear();
            ItemObject.All.Clear();
            CharacterObject.All.Clear();
            foreach (XElement subModule in module.Descendants("SubModule"))
            {
                Assembly dll = Assembly.Load(new AssemblyName(Path.GetFileNameWithoutExtension(Value(subModule, "DLLName"))));
                MBSubModuleBase instance = (MBSubModuleBase)Activator.CreateInstance(dll.GetType(Value(subModule, "SubModuleClassType"), true));
                SubModules.Add(instance);
                instance.OnSubModuleLoad();
            }
            List<XDocument> data = module.Descendants("XmlName").Select(x => XDocument.Load(folder + "ModuleData/" + (string)x.Attribute("path") + ".xml")).ToList();
            foreach (XElement item in data.SelectMany(d => d.Descendants("Item")))
            {
                XElement weapon = item.Descendants("Weapon").First();
                ItemObject.All.Add(new ItemObject((string)item.Attribute("id"), (string)item.Attribute("name"), new WeaponComponentData
                {
                    WeaponClass = ParseClass((string)weapon.Attribute("weapon_class")),
                    AmmoClass = weapon.Attribute("ammo_class") == null ? (WeaponClass?)null : ParseClass((string)weapon.Attribute("ammo_class")),
                    WeaponLength = (int?)weapon.Attribute("weapon_length") ?? 0,
                    MissileSpeed = (int?)weapon.Attribute("missile_speed") ?? 0,
                    StackAmount = (short?)(int?)weapon.Attribute("stack_amount") ?? 1
                }));
            }
            foreach (XElement troop in data.SelectMany(d => d.Descendants("NPCCharacter")))
            {
                CharacterObject character = new CharacterObject((string)troop.Attribute("name"));
                foreach (XElement equipment in troop.Descendants("equipment"))
                {
                    int slot = int.Parse(((string)equipment.Attribute("slot")).Substring("Item".Length));
                    character.Equipment[slot] = ItemObject.All.First(i => "Item." + i.StringId == (string)equipment.Attribute("id"));
                }
                CharacterObject.All.Add(character);
            }
        }

        private static string Value(XElement parent, string name) => (string)parent.Element(name).Attribute("value");

        private static WeaponClass ParseClass(string name) => (WeaponClass)Enum.Parse(typeof(WeaponClass), name);

        /// <summary>
        /// Starts a game: each submodule's OnGameStart, then for a campaign its behaviours' events and the
        /// session launch.
        /// </summary>
        public static Game StartGame(GameType gameType, IGameStarter gameStarter)
        {
            Game.Current = new Game(gameType);
            foreach (MBSubModuleBase subModule in SubModules)
            {
                subModule.OnGameStart(Game.Current, gameStarter);
            }
            (gameType as Campaign)?.LaunchSession((CampaignGameStarter)gameStarter);
            return Game.Current;
        }

        public static Mission OpenMission(Mission.MissionTeamAITypeEnum missionType, float timeOfDay)
        {
            Mission.Current = new Mission(missionType, new Scene { TimeOfDay = timeOfDay });
            foreach (MBSubModuleBase subModule in SubModules)
            {
                subModule.OnMissionBehaviourInitialize(Mission.Current);
            }
            return Mission.Current;
        }
    }

    /// <summary>
    /// A mission passes the engine's events to its behaviours; its clock moves only when the host ticks it.
    /// </summary>
    public class Mission
    {
        public enum MissionTeamAITypeEnum
        {
            NoTeamAI,
            FieldBattle,
            Siege
        }

        public enum MissileCollisionReaction
        {
            Stick
        }

        public class Missile
        {
            internal Vec3 Position;

            internal Missile(Agent shooterAgent, MissionWeapon weapon, Vec3 position)
            {
                ShooterAgent = shooterAgent;
                Weapon = weapon;
                Position = position;
            }

            public Agent ShooterAgent { get; }
            public MissionWeapon Weapon { get; }

            public Vec3 GetPosition() => Position;
        }

        internal readonly List<MissionBehaviour> Behaviours = new List<MissionBehaviour>();
        private readonly List<Missile> _missiles = new List<Missile>();

        public Mission(MissionTeamAITypeEnum missionTeamAIType, Scene scene)
        {
            MissionTeamAIType = missionTeamAIType;
            Scene = scene;
        }

        public static Mission Current { get; internal set; }
        public Scene Scene { get; }
        public MissionTeamAITypeEnum MissionTeamAIType { get; }
        public float CurrentTime { get; private set; }
        public List<Agent> Agents { get; } = new List<Agent>();
        public IEnumerable<Missile> Missiles => _missiles;

        public void AddMissionBehaviour(MissionBehaviour missionBehaviour)
        {
            Behaviours.Add(missionBehaviour);
        }

        public Agent SpawnAgent(CharacterObject troop, int team, Vec3 position)
        {
            Agent agent = new Agent(Agents.Count, troop, team, position);
            Agents.Add(agent);
            foreach (MissionBehaviour behaviour in Behaviours)
            {
                behaviour.OnAgentBuild(agent, null);
            }
            return agent;
        }

        public void Tick(float dt)
        {
            CurrentTime += dt;
            foreach (MissionBehaviour behaviour in Behaviours)
            {
                behaviour.OnMissionTick(dt);
            }
        }

        /// <summary>
        /// The agent shoots or throws the weapon in the slot: one round leaves its ammunition (or the
        /// weapon itself) and flies as a missile until LandMissile.
        /// </summary>
        public Missile ShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 velocity)
        {
            MissionWeapon weapon = shooterAgent.Equipment[weaponIndex];
            MissionWeapon round = weapon.AmmoWeapon.IsEmpty ? weapon : weapon.AmmoWeapon;
            round.Amount--;
            if (weapon.AmmoWeapon.IsEmpty)
            {
                weapon = round;
            }
            else
            {
                weapon.AmmoWeapon = round;
            }
            shooterAgent.Equipment[weaponIndex] = weapon;
            Missile missile = new Missile(shooterAgent, new MissionWeapon(round.CurrentUsageItem.Item, 1), shooterAgent.Position);
            _missiles.Add(missile);
            foreach (MissionBehaviour behaviour in Behaviours)
            {
                behaviour.OnAgentShootMissile(shooterAgent, weaponIndex, shooterAgent.Position, velocity, Mat3.Identity, false, -1);
            }
            return missile;
        }

        public void AddCustomMissile(Agent shooterAgent, MissionWeapon missileWeapon, Vec3 position, Vec3 direction, Mat3 orientation, float baseSpeed, float speed, bool addRigidBody, object missionObjectToIgnore, int forcedMissileIndex = -1)
        {
            // This stub only records the missile at its start position. Direction, orientation,
            // speeds and rigid body are ignored, unlike the game, which launches the missile into
            // flight.
            _missiles.Add(new Missile(shooterAgent, missileWeapon, position));
        }

        public void LandMissile(Missile missile, Vec3 position)
        {
            missile.Position = position;
            _missiles.Remove(missile);
            foreach (MissionBehaviour behaviour in Behaviours)
            {
                behaviour.OnMissileCollisionReaction(MissileCollisionReaction.Stick, missile.ShooterAgent, null, -1);
            }
        }

        /// <summary>
        /// The behaviours hear of the removal while the agent is still active; then it leaves.
        /// </summary>
        public void RemoveAgent(Agent agent, AgentState agentState, Agent affectorAgent = null)
        {
            foreach (MissionBehaviour behaviour in Behaviours)
            {
                behaviour.OnEarlyAgentRemoved(agent, affectorAgent, agentState, new KillingBlow());
            }
            agent.State = agentState;
        }
    }

    public abstract class MissionBehaviour
    {
        public virtual void OnAgentBuild(Agent agent, Banner banner)
        {
        }

        public virtual void OnMissionTick(float dt)
        {
        }

        public virtual void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity, Mat3 orientation, bool hasRigidBody, int forcedMissileIndex)
        {
        }

        public virtual void OnMissileCollisionReaction(Mission.MissileCollisionReaction collisionReaction, Agent attackerAgent, Agent attachedAgent, sbyte attachedBoneIndex)
        {
        }

        public virtual void OnAgentHit(Agent affectedAgent, Agent affectorAgent, int damage, int weaponKind, int currentWeaponUsageIndex)
        {
        }

        public virtual void OnEarlyAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
        }
    }

    public abstract class MissionLogic : MissionBehaviour
    {
    }

    /// <summary>
    /// Driven properties are numbered by the engine; each starts at 1.
    /// </summary>
    public enum DrivenProperty
    {
    }

    public enum AgentState
    {
        Active,
        Routed,
        Killed
    }

    public class MissionEquipment
    {
        private readonly MissionWeapon[] _weapons = new MissionWeapon[4];

        public MissionWeapon this[EquipmentIndex index]
        {
            get => _weapons[(int)index];
            set => _weapons[(int)index] = value;
        }
    }

    public class MBAgentVisuals
    {
        private readonly Skeleton _skeleton = new Skeleton();
        private readonly GameEntity _entity = new GameEntity();

        public Skeleton GetSkeleton() => _skeleton;

        public GameEntity GetEntity() => _entity;
    }

    public class Agent
    {
        private const float EyeHeight = 1.6f;
        private readonly Dictionary<DrivenProperty, float> _drivenProperties = new Dictionary<DrivenProperty, float>();
        private readonly GameEntity[] _weaponEntities = new GameEntity[4];
        private int _wieldedSlot = -1;
        private float _maximumSpeedLimit = 1f;
        private float _morale = 100f;
        private bool _invulnerable;

        internal Agent(int index, CharacterObject character, int team, Vec3 position)
        {
            Index = index;
            Name = character.Name.ToString();
            Team = team;
            Position = position;
            Monster = Game.Current.HumanMonster;
            for (int slot = 0; slot < 4; slot++)
            {
                if (character.Equipment[slot] != null)
                {
                    MissionWeapon weapon = new MissionWeapon(character.Equipment[slot], character.Equipment[slot].WeaponComponent.StackAmount);
                    EquipWeaponWithNewEntity((EquipmentIndex)slot, ref weapon);
                }
            }
            // A launcher is loaded from the slot holding its class of ammunition.
            for (int slot = 0; slot < 4; slot++)
            {
                MissionWeapon launcher = Equipment[(EquipmentIndex)slot];
                if (launcher.CurrentUsageItem?.AmmoClass != null)
                {
                    launcher.AmmoWeapon = Enumerable.Range(0, 4).Select(i => Equipment[(EquipmentIndex)i]).FirstOrDefault(w => w.CurrentUsageItem?.WeaponClass == launcher.CurrentUsageItem.AmmoClass);
                    Equipment[(EquipmentIndex)slot] = launcher;
                }
            }
        }

        public int Index { get; }
        public string Name { get; }
        public int Team { get; }
        public Vec3 Position { get; private set; }
        public MatrixFrame Frame => new MatrixFrame(Mat3.Identity, Position);
        public Monster Monster { get; }
        public bool IsHuman => Monster == Game.Current.HumanMonster;
        public float Health { get; private set; } = 100f;
        public AgentState State { get; internal set; } = AgentState.Active;
        public MissionEquipment Equipment { get; } = new MissionEquipment();
        public MBAgentVisuals AgentVisuals { get; } = new MBAgentVisuals();
        public MissionWeapon WieldedWeapon => _wieldedSlot < 0 ? default(MissionWeapon) : Equipment[(EquipmentIndex)_wieldedSlot];

        public bool IsActive() => State == AgentState.Active;

        public bool IsEnemyOf(Agent otherAgent) => Team != otherAgent.Team;

        /// <summary>
        /// A property never set reads 1 in this stub. In the game, each property holds a value
        /// computed for the agent.
        /// </summary>
        public float GetAgentDrivenPropertyValue(DrivenProperty type) => _drivenProperties.TryGetValue(type, out float value) ? value : 1f;

        public void SetAgentDrivenPropertyValueFromConsole(DrivenProperty type, float val)
        {
            _drivenProperties[type] = val;
        }

        /// <summary>
        /// Wields the first weapon the agent carries.
        /// </summary>
        public void WieldInitialWeapons()
        {
            _wieldedSlot = Enumerable.Range(0, 4).FirstOrDefault(i => !Equipment[(EquipmentIndex)i].IsEmpty);
        }

        public GameEntity GetWeaponEntityFromEquipmentSlot(EquipmentIndex slotIndex) => _weaponEntities[(int)slotIndex];

        public void EquipWeaponWithNewEntity(EquipmentIndex slotIndex, ref MissionWeapon weapon)
        {
            Equipment[slotIndex] = weapon;
            _weaponEntities[(int)slotIndex] = new GameEntity();
        }

        public void TeleportToPosition(Vec3 position)
        {
            Position = position;
        }

        public float GetMaximumSpeedLimit() => _maximumSpeedLimit;

        public void SetMaximumSpeedLimit(float maximumSpeedLimit, bool isMultiplier)
        {
            // isMultiplier is ignored in this stub, and the value is always stored as given. In
            // the game, true makes it a multiplier of the agent's own limit.
            _maximumSpeedLimit = maximumSpeedLimit;
        }

        public float GetMorale() => _morale;

        public void SetMorale(float morale)
        {
            _morale = morale;
        }

        public void SetInvulnerable(bool invulnerable)
        {
            _invulnerable = invulnerable;
        }

        public float GetEyeGlobalHeight() => Position.z + EyeHeight;

        /// <summary>
        /// Takes the blow's damage, tells the mission's behaviours of the hit, and leaves the mission
        /// when no health is left.
        /// </summary>
        public void RegisterBlow(Blow blow)
        {
            if (!_invulnerable)
            {
                Health -= blow.InflictedDamage;
            }
            Mission mission = Mission.Current;
            Agent affector = blow.OwnerId < 0 ? null : mission.Agents[blow.OwnerId];
            foreach (MissionBehaviour behaviour in mission.Behaviours)
            {
                behaviour.OnAgentHit(this, affector, blow.InflictedDamage, blow.WeaponRecord.WeaponKind, blow.WeaponRecord.CurrentUsageIndex);
            }
            if (Health <= 0f)
            {
                mission.RemoveAgent(this, AgentState.Killed, affector);
            }
        }
    }

    /// <summary>
    /// Measures time on the current mission's clock.
    /// </summary>
    public class MissionTimer
    {
        private readonly float _duration;
        private float _start;

        public MissionTimer(float duration)
        {
            _duration = duration;
            _start = Mission.Current.CurrentTime;
        }

        public bool Check(bool reset = false)
        {
            bool elapsed = Mission.Current.CurrentTime - _start >= _duration;
            if (elapsed && reset)
            {
                _start = Mission.Current.CurrentTime;
            }
            return elapsed;
        }
    }

    public struct BlowWeaponRecord
    {
        public ItemObject Item;
        public int WeaponKind;
        public int CurrentUsageIndex;

        public void FillWith(ItemObject item, int weaponKind, int currentUsageIndex)
        {
            Item = item;
            WeaponKind = weaponKind;
            CurrentUsageIndex = currentUsageIndex;
        }
    }

    public struct Blow
    {
        public int OwnerId;
        public DamageTypes DamageType;
        public StrikeType StrikeType;
        public int BoneIndex;
        public Vec3 Position;
        public float BaseMagnitude;
        public BlowWeaponRecord WeaponRecord;
        public int InflictedDamage;
        public Vec3 SwingDirection;
        public Vec3 Direction;
        public bool DamageCalculated;

        public Blow(int ownerId)
            : this()
        {
            OwnerId = ownerId;
        }
    }

    public struct KillingBlow
    {
    }
}
