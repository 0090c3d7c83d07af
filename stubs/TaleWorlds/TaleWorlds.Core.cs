// Plain stand-in for the game engine that loads the add-on (TaleWorlds.Core): not the engine itself.
using System;
using System.Collections.Generic;
using TaleWorlds.Localization;

namespace TaleWorlds.Core
{
    /// <summary>
    /// A plain game; Campaign is the campaign kind.
    /// </summary>
    public class GameType
    {
    }

    public interface IGameStarter
    {
    }

    /// <summary>
    /// The bones of a body that the engine attaches to.
    /// </summary>
    public class Monster
    {
        public int MainHandItemBoneIndex { get; set; }
        public int OffHandItemBoneIndex { get; set; }
        public int HeadLookDirectionBoneIndex { get; set; }
    }

    public class Game
    {
        public Game(GameType gameType)
        {
            GameType = gameType;
        }

        public static Game Current { get; internal set; }
        public GameType GameType { get; }
        public Monster HumanMonster { get; } = new Monster { MainHandItemBoneIndex = 27, OffHandItemBoneIndex = 20, HeadLookDirectionBoneIndex = 13 };
    }

    public class ItemObject
    {
        public static readonly List<ItemObject> All = new List<ItemObject>();

        public ItemObject(string stringId, string name, WeaponComponentData weaponComponent)
        {
            StringId = stringId;
            Name = new TextObject(name);
            WeaponComponent = weaponComponent;
            weaponComponent.Item = this;
        }

        public string StringId { get; }
        public TextObject Name { get; }
        public WeaponComponentData WeaponComponent { get; }
    }

    public enum EquipmentIndex
    {
        WeaponItemBeginSlot = 0,
        Weapon1 = 1
    }

    public enum WeaponClass
    {
        OneHandedSword,
        ThrowingKnife,
        Crossbow,
        Bolt
    }

    public class WeaponComponentData
    {
        public ItemObject Item { get; internal set; }
        public WeaponClass WeaponClass { get; set; }
        /// <summary>
        /// The class of the ammunition a launcher is loaded with, if any.
        /// </summary>
        public WeaponClass? AmmoClass { get; set; }
        public int WeaponLength { get; set; }
        public int MissileSpeed { get; set; }
        public short StackAmount { get; set; }
    }

    public struct WeaponStatsData
    {
        public int WeaponLength;
    }

    /// <summary>
    /// A weapon or stack as an agent holds it; a value, so a copy keeps its own amount and mark.
    /// </summary>
    public struct MissionWeapon
    {
        // A launcher's load; an array, as a value cannot hold one of its own kind.
        private MissionWeapon[] _ammoWeapon;

        public MissionWeapon(ItemObject item, short amount) : this()
        {
            CurrentUsageItem = item.WeaponComponent;
            Amount = amount;
            GlossMultiplier = 1f;
        }

        internal bool IsEmpty => CurrentUsageItem == null;
        public WeaponComponentData CurrentUsageItem { get; }
        public MissionWeapon AmmoWeapon
        {
            get => _ammoWeapon == null ? default(MissionWeapon) : _ammoWeapon[0];
            set => _ammoWeapon = new[] { value };
        }
        public short Amount { get; internal set; }
        public float GlossMultiplier { get; private set; }

        public void SetRandomGlossMultiplier(int seed)
        {
            GlossMultiplier = 1f + (float)new Random(seed).NextDouble();
        }

        public WeaponStatsData[] GetWeaponStatsData()
        {
            return new[] { new WeaponStatsData { WeaponLength = CurrentUsageItem.WeaponLength } };
        }
    }

    public static class MBRandom
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// A standard normal draw (Box-Muller).
        /// </summary>
        public static float RandomFloatNormal => (float)(Math.Sqrt(-2.0 * Math.Log(1.0 - Random.NextDouble())) * Math.Cos(2.0 * Math.PI * Random.NextDouble()));
    }

    public class Banner
    {
    }

    public enum DamageTypes
    {
        Cut
    }

    public enum StrikeType
    {
        Thrust
    }
}
