/*
 * Maps resource keys to English display text, using a fixed three-entry table built when the class
 * is loaded. Lookups only read the table.
 */
using System.Collections.Generic;

namespace WelnoVex.Localization
{
    public static class LocalizationResourceManager
    {
        private static readonly Dictionary<string, string> Resources = new Dictionary<string, string>
        {
            { "Text_LoadingShapes", "Loading shapes..." },
            { "Text_ConnectingNodes", "Connecting nodes..." },
            { "Text_SetupCalculations", "Setting up calculations..." },
        };

        /// <summary>
        /// An unknown key is shown as it is.
        /// </summary>
        public static string getLocalizedResource(string key)
        {
            string text;
            // A null key makes TryGetValue throw ArgumentNullException.
            return Resources.TryGetValue(key, out text) ? text : key;
        }
    }
}
