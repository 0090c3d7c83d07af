// Plain stand-in for the game engine that loads the add-on (TaleWorlds.CampaignSystem, .GameMenus and
// .Actions): not the engine itself. The host sets the main hero, party and current settlement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    public class Campaign : GameType
    {
        internal void LaunchSession(CampaignGameStarter starter)
        {
            CampaignEvents.OnSessionLaunchedEvent.ClearListeners();
            foreach (CampaignBehaviorBase behavior in starter.Behaviors)
            {
                behavior.RegisterEvents();
            }
            CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);
        }
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();
        public List<GameMenuOption> MenuOptions { get; } = new List<GameMenuOption>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior)
        {
            Behaviors.Add(campaignBehavior);
        }

        public void AddGameMenuOption(string menuId, string optionId, string optionText, GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, bool isLeave = false, int index = -1)
        {
            // isLeave and index are ignored in this stub, so options keep the order they were
            // added. The game uses them for leave options and for the option's place in the menu.
            MenuOptions.Add(new GameMenuOption(menuId, optionId, optionText, condition, consequence));
        }

        /// <summary>
        /// Switches to the menu and returns the options it shows: those whose condition holds.
        /// </summary>
        public List<GameMenuOption> ShowMenu(string menuId)
        {
            GameMenu.SwitchToMenu(menuId);
            return MenuOptions.Where(o => o.MenuId == menuId && o.Condition(new MenuCallbackArgs())).ToList();
        }
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public interface IDataStore
    {
    }

    public static class CampaignEvents
    {
        public static readonly MbEvent<CampaignGameStarter> OnSessionLaunchedEvent = new MbEvent<CampaignGameStarter>();
    }

    public class MbEvent<T>
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        public void AddNonSerializedListener(object owner, Action<T> action)
        {
            // The owner is dropped in this stub. The game keeps it with the listener so listeners
            // can be removed by owner.
            _listeners.Add(action);
        }

        internal void ClearListeners()
        {
            _listeners.Clear();
        }

        internal void Invoke(T argument)
        {
            foreach (Action<T> listener in _listeners)
            {
                listener(argument);
            }
        }
    }

    public class CharacterObject
    {
        public static readonly List<CharacterObject> All = new List<CharacterObject>();

        public CharacterObject(string name, bool isHero = false)
        {
            Name = new TextObject(name);
            IsHero = isHero;
        }

        public TextObject Name { get; }
        public bool IsHero { get; }
        /// <summary>
        /// The items in the four weapon slots.
        /// </summary>
        public ItemObject[] Equipment { get; } = new ItemObject[4];
    }

    public class Clan
    {
        public int Tier { get; set; }
    }

    public class Hero
    {
        public Hero(Clan clan, int gold)
        {
            Clan = clan;
            Gold = gold;
        }

        public static Hero MainHero { get; set; }
        public Clan Clan { get; }
        public int Gold { get; set; }
        public MobileParty PartyBelongedTo { get; internal set; }
    }

    public class MobileParty
    {
        public MobileParty(Hero leaderHero)
        {
            LeaderHero = leaderHero;
            leaderHero.PartyBelongedTo = this;
            Party = new PartyBase(this);
        }

        public static MobileParty MainParty { get; set; }
        public Hero LeaderHero { get; }
        public PartyBase Party { get; }
        public TroopRoster MemberRoster { get; } = new TroopRoster();
        public TroopRoster PrisonRoster { get; } = new TroopRoster();

        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd)
        {
            MemberRoster.AddToCounts(element, numberToAdd);
        }
    }

    public class PartyBase
    {
        private readonly MobileParty _mobileParty;

        internal PartyBase(MobileParty mobileParty)
        {
            _mobileParty = mobileParty;
        }

        public static PartyBase MainParty => MobileParty.MainParty.Party;
        public Hero LeaderHero => _mobileParty.LeaderHero;
    }

    public struct TroopRosterElement
    {
        public TroopRosterElement(CharacterObject character, int number)
        {
            Character = character;
            Number = number;
        }

        public CharacterObject Character { get; }
        public int Number { get; }
    }

    public class TroopRoster : IEnumerable<TroopRosterElement>
    {
        private readonly List<TroopRosterElement> _elements = new List<TroopRosterElement>();

        public int TotalManCount => _elements.Sum(e => e.Number);

        public void AddToCounts(CharacterObject character, int count)
        {
            int index = _elements.FindIndex(e => e.Character == character);
            if (index < 0)
            {
                _elements.Add(new TroopRosterElement(character, count));
            }
            else
            {
                _elements[index] = new TroopRosterElement(character, _elements[index].Number + count);
            }
        }

        public void RemoveIf(Predicate<TroopRosterElement> match)
        {
            _elements.RemoveAll(match);
        }

        public IEnumerator<TroopRosterElement> GetEnumerator() => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Settlement
    {
        public Settlement(Clan ownerClan)
        {
            OwnerClan = ownerClan;
        }

        public static Settlement CurrentSettlement { get; set; }
        public Clan OwnerClan { get; }
        public int Gold { get; set; }
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public class GameMenuOption
    {
        public enum LeaveType
        {
            Default,
            Recruit
        }

        public delegate bool OnConditionDelegate(MenuCallbackArgs args);

        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

        public GameMenuOption(string menuId, string optionId, string optionText, OnConditionDelegate condition, OnConsequenceDelegate consequence)
        {
            MenuId = menuId;
            Id = optionId;
            Text = new TextObject(optionText);
            Condition = condition;
            Consequence = consequence;
        }

        public string MenuId { get; }
        public string Id { get; }
        public TextObject Text { get; }
        public OnConditionDelegate Condition { get; }
        public OnConsequenceDelegate Consequence { get; }
    }

    public class MenuCallbackArgs
    {
        public GameMenuOption.LeaveType optionLeaveType;
    }

    public static class GameMenu
    {
        public static string CurrentMenuId { get; private set; }

        public static void SwitchToMenu(string menuId)
        {
            CurrentMenuId = menuId;
        }
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class GiveGoldAction
    {
        public static void ApplyForCharacterToSettlement(Hero giverHero, Settlement settlement, int amount)
        {
            giverHero.Gold -= amount;
            settlement.Gold += amount;
        }
    }
}
