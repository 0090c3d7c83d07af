// Plain stand-in for the game engine that loads the add-on (TaleWorlds.Localization): not the engine itself.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TaleWorlds.Localization
{
    /// <summary>
    /// A text whose {NAME} marks are filled from MBTextManager when it is shown; unknown marks stay.
    /// </summary>
    public class TextObject
    {
        private readonly string _value;

        public TextObject(string value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return Regex.Replace(_value, @"\{(\w+)\}", m => MBTextManager.Variables.TryGetValue(m.Groups[1].Value, out string text) ? text : m.Value);
        }
    }

    public static class MBTextManager
    {
        internal static readonly Dictionary<string, string> Variables = new Dictionary<string, string>();

        public static void SetTextVariable(string variableName, int content, bool sendClients)
        {
            Variables[variableName] = content.ToString();
        }
    }
}
