/*
 * Makes sure the host's config.xml has the joinDuplicateRowsInOrder setting switched off, throwing
 * a user-facing exception whenever it had to rewrite the file to do so.
 */
using System;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.PrideNix.Resources;

namespace Brarovo.Front.Api.PrideNix.Services.Helpers
{
    public static class BrarovoConfigHelper
    {
        public static void CheckBrarovoConfigSetting()
        {
            if (TurnOffDishesCombiningInRow())
                throw new UserDefinedException(Language.EConfigReboot);
        }

        private static bool TurnOffDishesCombiningInRow()
        {
            var configDir = PluginContext.Integration.GetConfigsDirectoryPath();
            // config.xml is looked for two directory levels above the configs directory path.
            var configPath = Path.GetDirectoryName(Path.GetDirectoryName(configDir)) + @"\config.xml";
            var lines = File.ReadAllLines(configPath);
            var index = Array.FindIndex(lines, x => x.Contains("joinDuplicateRowsInOrder"));
            if (index < 0)
                return false;
            if (lines[index].Contains("true"))
            {
                // Only the first line naming the setting is edited, and every "true" on it becomes
                // "false"; a matching line without "true" leaves the file untouched.
                lines[index] = lines[index].Replace("true", "false");
                File.WriteAllLines(configPath, lines);
                return true;
            }
            return false;
        }
    }
}
