/*
 * Declares two boolean settings in the General section, both defaulting to true, and offers each
 * to an optional settings-menu assembly as a checkbox when that assembly is present. Init must run
 * before anything reads Enabled or OverrideCustomMoons, because both stay null until it binds
 * them.
 */
using System.Reflection;
using BepInEx.Configuration;

namespace ForceMansion
{
    internal static class MansionConfig
    {
        internal static ConfigEntry<bool> Enabled { get; private set; }
        internal static ConfigEntry<bool> OverrideCustomMoons { get; private set; }

        internal static void Init(ConfigFile config)
        {
            Enabled = config.Bind(
                "General",
                "ForceMansionInterior",
                true,
                "Force Mansion interior selection whenever hosting a round.");

            OverrideCustomMoons = config.Bind(
                "General",
                "OverrideCustomMoons",
                true,
                "Allow forcing Mansion even on moons that do not list the Mansion dungeon ID by default.");

            TryRegisterWithLethalConfig(Enabled);
            TryRegisterWithLethalConfig(OverrideCustomMoons);
        }

        private static void TryRegisterWithLethalConfig(ConfigEntry<bool> entry)
        {
            if (entry == null) return;

            try
            {
                // Both types are resolved by assembly-qualified name at run time, so no
                // compile-time reference is needed, and nothing is registered if either type is
                // absent. Any exception from construction or invocation is swallowed, so the
                // settings still work without a menu entry.
                var managerType = System.Type.GetType("LethalConfig.LethalConfigManager, LethalConfig");
                var checkboxType = System.Type.GetType("LethalConfig.ConfigItems.BoolCheckBoxConfigItem, LethalConfig");
                if (managerType == null || checkboxType == null)
                    return;

                object item = System.Activator.CreateInstance(checkboxType, entry, false);
                managerType
                    .GetMethod("AddConfigItem", BindingFlags.Public | BindingFlags.Static)
                    ?.Invoke(null, new[] { item });
            }
            catch
            {
                // Optional dependency.
            }
        }
    }
}
