using DunGen;
using DunGen.Graph;
using HarmonyLib;
using LethalConfig;
using Xunit;

namespace ForceMansion.Tests
{
    public class PluginTests
    {
        private const string Table = "Level1Flow,Level2Flow,Level3Flow";

        [Fact]
        public void LoadingBindsSettingsPatchesFiveMethodsAndLogs()
        {
            // Touching Host runs its static constructor first, which writes the settings file
            // before it is read here.
            Host.Reset();
            string cfg = File.ReadAllText(Host.CfgPath);
            Assert.Contains("[General]", cfg);
            Assert.Contains("ForceMansionInterior = true", cfg);
            Assert.Contains("OverrideCustomMoons = true", cfg);
            // Only methods whose patch owners include the plug-in's GUID are counted, so patches
            // from other Harmony instances do not change the list.
            var patched = Harmony.GetAllPatchedMethods()
                .Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.PluginGuid))
                .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n);
            Assert.Equal(new[]
            {
                "DungeonGenerator.Generate", "RoundManager.GenerateNewFloor", "RoundManager.GenerateNewLevelClientRpc",
                "RoundManager.LoadNewLevel", "RoundManager.LoadNewLevelWait"
            }, patched);
            Assert.Contains("ForceMansion v2.2.1 loaded.", Host.LoadLog);
        }

        [Fact]
        public void RoundOnMoonListingMansionGeneratesMansion()
        {
            Host.Reset();
            RoundManager round = Host.Play(Table, "0:50", "1:10", "2:30");
            // Per Host, the plain pick on seed 7 lands on 0 here. Type 1 therefore shows the
            // forcing, and the list is rewritten to the single entry 1:1000.
            Assert.Equal(1, round.currentDungeonType);
            Assert.Equal("1:1000", Host.Interiors(round));
            Assert.Equal("Level2Flow", round.dungeonGenerator.Generator.DungeonFlow.name);
            Assert.Equal("Level2Flow", Host.Generated(round));
        }

        [Fact]
        public void DisabledLeavesRoundAsPicked()
        {
            Host.Reset(enabled: false);
            RoundManager round = Host.Play(Table, "0:50", "1:10", "2:30");
            Assert.Equal(0, round.currentDungeonType);
            Assert.Equal("0:50 1:10 2:30", Host.Interiors(round));
            Assert.Equal("Level1Flow", Host.Generated(round));
        }

        [Fact]
        public void OverrideOffSkipsMoonsLackingMansionAndForcesMoonsListingIt()
        {
            Host.Reset(overrideCustomMoons: false);
            // With the override off, a list without id 1 is left as is, while a list that has id 1
            // is still forced.
            RoundManager lacking = Host.Play(Table, "0:50", "2:30");
            Assert.Equal("0:50 2:30", Host.Interiors(lacking));
            Assert.NotEqual("Level2Flow", Host.Generated(lacking));

            RoundManager listing = Host.Play(Table, "0:50", "1:10");
            Assert.Equal("1:1000", Host.Interiors(listing));
            Assert.Equal("Level2Flow", Host.Generated(listing));
        }

        [Fact]
        public void TableWithoutMansionWarnsLogsTableOnceThenMatchesAnyCase()
        {
            Host.Reset();
            RoundManager first = Host.Play("Level1Flow,Level3Flow", "0:50", "1:10");
            Host.Play("Level1Flow,Level3Flow", "0:50", "1:10");
            Assert.Contains("Could not find Level2Flow/Mansion", Host.Log.ToString());
            Assert.Equal("0:50 1:10", Host.Interiors(first));
            Assert.Equal("Level1Flow", Host.Generated(first));
            // Splitting on the marker and skipping the first piece leaves one piece per
            // occurrence, so this checks that the table was logged once across both rounds.
            Assert.Single(Host.Log.ToString().Split("dungeonFlowTypes table ->").Skip(1));

            // Reset is not called, so the warned table's state carries into this round. Here the
            // mansion is found by name at index 2.
            RoundManager matched = Host.Play("Level1Flow,Level3Flow,OldMANSIONFlow", "0:50", "2:30");
            Assert.Equal(2, matched.currentDungeonType);
            Assert.Equal("OldMANSIONFlow", Host.Generated(matched));
        }

        [Fact]
        public void SettingsMenuHoldsCheckboxForEachSetting()
        {
            Host.Reset();
            // Items are added only at load and Reset does not clear them, so the sequence must be
            // exactly these two entries in this order.
            Assert.Equal(new[] { MansionConfig.Enabled, MansionConfig.OverrideCustomMoons },
                LethalConfigManager.Items.Select(i => i.Entry));
        }

        [Fact]
        public void MoonWithoutInteriorListGetsOnlyTypeAndFlow()
        {
            Host.Reset();
            RoundManager round = Host.Play(Table);
            Assert.Equal(1, round.currentDungeonType);
            // A moon without an interior list keeps it null, yet the type and the flow are still
            // forced.
            Assert.Null(round.currentLevel.dungeonFlowTypes);
            Assert.Equal("Level2Flow", Host.Generated(round));
        }

        [Fact]
        public void OverrideOnReplacesListLackingMansionWithSingleEntry()
        {
            Host.Reset();
            RoundManager round = Host.Play(Table, "0:50", "2:30");
            Assert.Equal("1:1000", Host.Interiors(round));
            Assert.Equal("Level2Flow", Host.Generated(round));
        }

        [Fact]
        public void GeneratePrefixSetsFlowOnTheRunningGenerator()
        {
            Host.Reset();
            Host.Setup(Table, "0:50", "1:10");
            // This generator is not the round's, and its own flow is Level3Flow. It still
            // generates Level2Flow, so the Generate patch sets the flow on whichever instance
            // runs. Setup leaves the round unplayed.
            var other = new DungeonGenerator { DungeonFlow = new DungeonFlow { name = "Level3Flow" } };
            other.Generate();
            Assert.Equal("Level2Flow", other.GeneratedFlow.name);
        }
    }
}
