using System;
using System.IO;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using Xunit;

// The add-on keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DemonicTroop.Tests
{
    /// <summary>
    /// The game's part for the tests: loads the module's real files and reads what the add-on logged.
    /// </summary>
    internal static class Host
    {
        public static readonly string ConfigFile = BasePath.Name + "Modules/DemonicTroop/config.xml";
        private static readonly string LogFile = string.Format("{0}Modules/DemonicTroop/Log/MW_{1:yyyy-MM-dd}.log", BasePath.Name, DateTime.Now);
        private static long logMark;

        /// <summary>
        /// Loads the module with config.xml holding the given text (none when null), then puts the real file back.
        /// </summary>
        public static void Load(string config = "")
        {
            string real = File.ReadAllText(ConfigFile);
            logMark = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            try
            {
                if (config == null)
                {
                    File.Delete(ConfigFile);
                }
                else if (config != "")
                {
                    File.WriteAllText(ConfigFile, config);
                }
                ModuleLoader.Load("DemonicTroop");
            }
            finally
            {
                File.WriteAllText(ConfigFile, real);
            }
        }

        /// <summary>
        /// What the add-on logged since the last Load.
        /// </summary>
        public static string Log()
        {
            using (FileStream log = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Seek(logMark, SeekOrigin.Begin);
                return new StreamReader(log).ReadToEnd();
            }
        }

        public static CharacterObject Troop(string name) => CharacterObject.All.Last(c => c.Name.ToString() == name);
    }
}
