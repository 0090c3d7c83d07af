/*
 * Holds the mod settings that SubModule deserializes from config.xml with XmlSerializer. Each
 * property maps to the XML element of the same name, and a missing element leaves false or 0.
 */
using System.Xml.Serialization;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;

namespace DemonicTroop
{
    public class ConfigParam
    {
        [XmlElement(ElementName = "DebugOutput")]
        public bool DebugOutput { get; set; }

        [XmlElement(ElementName = "NormalTroops")]
        public bool NormalTroops { get; set; }

        [XmlElement(ElementName = "Effect")]
        public bool Effect { get; set; }

        [XmlElement(ElementName = "Cost")]
        public int Cost { get; set; }
    }
}
