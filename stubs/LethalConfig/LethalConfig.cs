/*
 * Stand-in for the optional settings-menu mod: it draws no menu and only keeps the entries it is
 * given, so they can be listed.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using LethalConfig.ConfigItems;

namespace LethalConfig
{
    public static class LethalConfigManager
    {
        public static List<BoolCheckBoxConfigItem> Items { get; } = new List<BoolCheckBoxConfigItem>();

        public static void AddConfigItem(BoolCheckBoxConfigItem item)
        {
            Items.Add(item);
        }
    }
}

namespace LethalConfig.ConfigItems
{
    public class BoolCheckBoxConfigItem
    {
        public BoolCheckBoxConfigItem(ConfigEntry<bool> entry, bool requiresRestart)
        {
            Entry = entry;
        }

        public ConfigEntry<bool> Entry { get; }
    }
}
