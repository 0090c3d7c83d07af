/*
 * Mod entry point. At load it reads config.xml into a ConfigParam. At campaign start it registers
 * the CustomTroops behaviour with that config. At each mission start it looks up the display names
 * of certain items and troops and hands them, with the config, to TroopAbilities. The first log
 * call fixes LogHelper's output directory, because LogHelper keeps the first path it receives
 * other than "*".
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;


namespace DemonicTroop
{
    public class SubModule : MBSubModuleBase
    {
        private ConfigParam config;

        protected override void OnSubModuleLoad()
        {
            try
            {
                // This first call sets the log folder, and later calls pass "*" to keep using it.
                LogHelper.WriteToFile("Reading Xml params dir:" + BasePath.Name
                    + "Modules/DemonicTroop/Log/", "DemonicTroop set start", BasePath.Name
                    + "Modules/DemonicTroop/Log/");
                XmlSerializer deserializer = new XmlSerializer(typeof(ConfigParam));


                using (TextReader textReader = new StreamReader(BasePath.Name + "Modules/DemonicTroop/config.xml"))
                {
                    // DTD processing is prohibited and no resolver is set, so the document cannot
                    // pull in external entities.
                    config = (ConfigParam)deserializer.Deserialize(XmlReader.Create(textReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                    textReader.Close();
                }
                if (config.DebugOutput)
                {
                    LogHelper.WriteToFile("Demonic Troop start", "Fin lecture ", "*");
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteToFile(ex.Message, "General opening error", "*");
                // Falls back to defaults (false flags, Cost 0) when reading failed before
                // deserialization. Debug output is forced on either way, so later steps are
                // logged.
                if (config == null)
                {
                    config = new ConfigParam();
                }
                config.DebugOutput = true;
            }

        }

        protected override void OnGameStart(Game game, IGameStarter gameStarter)
        {
            // Menu options only exist in campaign games, so the behaviour is added there alone.
            if (game.GameType is Campaign)
            {
                ((CampaignGameStarter)gameStarter).AddBehavior(new CustomTroops(config));
            }
        }

        /// <summary>
        /// Item and troop display names; "*" stays if nothing matches.
        /// </summary>
        private string daggerName = "*";
        private string kenseiName = "*";
        private string YabusameName = "*";
        private string AmmoCBName = "*";

        public override void OnMissionBehaviourInitialize(Mission mission)
        {
            // Runs on every mission, so the names are recomputed each time.
            getNames();

            mission.AddMissionBehaviour(new TroopAbilities(config, daggerName, kenseiName, AmmoCBName, YabusameName));

            if (config.DebugOutput)
            {
                LogHelper.WriteToFile("Enjoy !!", "<< Mission start >>", "*");
            }

        }

        private void getNames()
        {
            foreach (ItemObject item in ItemObject.All)
            {
                // Exact match only, so a field either keeps "*" or holds exactly that string.
                if (item.Name.ToString() == "Demonic_TP_Dagger")
                {

                    daggerName = item.Name.ToString();
                    if (config.DebugOutput)
                    {
                        LogHelper.WriteToFile("Dagger Hashcode :" + daggerName, "getHashCodes", "*");
                    }
                }
                else
                {

                if (item.Name.ToString() == "Yabusame crossbow bolt")
                {

                    AmmoCBName = item.Name.ToString();
                    if (config.DebugOutput)
                    {
                        LogHelper.WriteToFile("Ammo CB Hashcode :" + AmmoCBName, "getHashCodes", "*");
                    }
                }
                }
            }

            // Each later match overwrites the field, so the last matching character wins. These
            // troop lines are logged even when DebugOutput is off.
            foreach (CharacterObject character in CharacterObject.All)
            {

                if (character != null && character.Name != null)
                {
                    String name = character.Name.ToString();

                    if (name.Contains("Kensei"))
                    {
                        kenseiName = character.Name.ToString();
                        LogHelper.WriteToFile("Demonic troop : " + name + " Hashcode " + kenseiName, "getHashCodes", "*");
                    }
                    else
                    {
                        // Checked only when the name lacks "Kensei", so a name with both words
                        // counts as Kensei.
                        if (name.Contains("Yabusame"))
                        {
                            YabusameName = character.Name.ToString();
                            LogHelper.WriteToFile("Demonic troop : " + name + " Hashcode " + YabusameName, "getHashCodes", "*");
                        }
                    }
                }
            }
        }
    }
}
