/*
 * Each test runs the example in its own process through Host. It feeds a session script that
 * follows the shared content, then checks the plug-in's log lines and the text that each `screen`
 * verb printed. The config tests write the file before a run and read it back after. Each Host's
 * temporary folder is deleted when the test disposes it, so runs share no files.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace StageDebrief.Tests
{
    /// <summary>One test a job of the design, each through the example run in its own process.</summary>
    public class JobTests
    {
        [Fact]
        public void Load_LogsTheLoadLine_WritesTheConfig_AndUsesEditedValuesClamped()
        {
            // An empty session only starts the example, which is enough for the plug-in to log its
            // load line and write a config file with defaults.
            using var host = new Host();
            string first = host.Run("");
            Assert.Contains("[Info   :StageDebrief] StageDebrief 1.1.0 loaded. Shows automatically when you leave a stage; F6 to peek.", first);
            string config = host.Config;
            // Counts lines that start with a word character and hold " = ", so the "##" comment
            // lines are not counted and only settings are.
            Assert.Equal(9, Regex.Matches(config, @"^\w[^=\n]* = ", RegexOptions.Multiline).Count);
            Assert.Contains("## Overall size of the debrief.", config);

            // The "\n" in the search text keeps the replace from touching longer values such as
            // "1.5". The value 9 is out of range on purpose.
            host.Config = config.Replace("Peek key = F6", "Peek key = F7").Replace("UI scale = 1\n", "UI scale = 9\n");
            string second = host.Run("");
            Assert.Contains("F7 to peek.", second);
            // The out-of-range 9 is expected to be clamped to 1.5 and written back to the file on
            // the second run.
            Assert.Contains("UI scale = 1.5\n", host.Config);
        }

        [Fact]
        public void RecordTheRun_StagesPlayersItemsEquipmentMoneyAndStats()
        {
            using var host = new Host();
            string output = host.Run(@"
run
load plains
give Ana Syringe 3
give Ana Ukulele 2 temp
equip Ana Missile
money Ana 120
stat Ana totalKills 7
leave Bo
wait 2.5
load bazaar
load forest
cmd debrief_dump
");
            // Ana gets 3 Syringes and 2 temporary Ukuleles. "items 5 (+5)" shows that the
            // temporary ones count too: 3 + 2 = 5.
            Assert.Contains("Run started (Monsoon, host or solo).", output);
            Assert.Contains("Stage 1 opened: Distant Roost (plains).", output);
            // Three stages are recorded (plains, bazaar, forest). Bo still counts as one of the
            // two players after leaving and is tagged [left].
            Assert.Contains("StageDebrief dump - Monsoon, host/solo, in progress, 3 stage(s), 2 player(s)", output);
            Assert.Contains("Player: Ana (Commando) [local]", output);
            Assert.Contains("Player: Bo (Huntress) [left]", output);
            Assert.Contains("Ana: items 5 (+5), money $120, stats yes", output);
            Assert.Contains("gained: Soldier's Syringe x3, Ukulele x2", output);
            Assert.Contains("equipment: Missile Launcher", output);
            Assert.Contains("Kills 7", output);
            // The bazaar is an intermission, so it takes record #2 but no stage number. The forest
            // after it is record #3 and "Stage 2".
            Assert.Contains("== #2 Intermission: Bazaar (bazaar)", output);
            Assert.Contains("== #3 Stage 2: Siphoned Forest (forest)", output);
        }

        [Fact]
        public void CountLoot_ByCategory_WithShopsClusteredAndVanishedLootUsed()
        {
            using var host = new Host();
            string output = host.Run(@"
run
load plains
spawn CHEST1_NAME 0 0
spawn LOCKBOX_NAME 5 0
spawn MULTISHOP_TERMINAL_NAME 100 0
spawn MULTISHOP_TERMINAL_NAME 104 0
spawn MULTISHOP_TERMINAL_NAME 108 0
spawn DRONE_GUNNER_NAME 0 50 drone
spawn SHRINE_CHANCE_NAME 0 60 shrine
spawn SCRAPPER_NAME 0 70
spawn STATUE_NAME 0 80
barrel 9 9
barrel 8 8
wait 6
use 1
remove 2
wait 0.1
use 3
use 6
use 10
teleporter Finished
wait 0.1
");
            // The three multishop terminals, 4 units apart, are expected to count as one shop. The
            // statue and scrapper appear in none of the categories. Missed is total minus used:
            // 2+1+1+1+2 = 7 and 2+0+1+0+1 = 4, so 3.
            Assert.Contains("Loot on plains: Chests 2/2, Shops 0/1, Drones 1/1, Shrines 0/1, Barrels 1/2 (missed 3)", output);
            Assert.Contains("Uncategorised interactables on plains (not counted): STATUE_NAME\n", output);
        }

        [Fact]
        public void Debrief_OnLeavingAStage_ShowsThisStagesCard_AndHidesOnTheNextStage()
        {
            using var host = new Host();
            string output = host.Run(@"
run
load plains
give Ana Syringe 2
give Ana Marker
give Ana Ukulele
stat Ana totalKills 42
stat Ana totalDamageDealt 15250
spawn CHEST1_NAME 0 0
spawn CHEST1_NAME 50 0
use 1
teleporter Finished
wait 1
screen
wait 5
load forest
wait 1
screen
");
            // 15250 damage is expected to read as the compact "15.3K" in both the log and the
            // card.
            Assert.Contains("Debrief shown for stage 1 (Distant Roost), player Ana: kills 42 | damage 15.3K", output);
            string card = Host.Screens(output)[0];
            // Positions are measured from the parent's top-left, as the screen printer gives them.
            Assert.Contains("Header (304, 22) 456x16 \"STAGE 1 COMPLETE\"", card);
            Assert.Contains("Title (304, 40) 456x38 \"Distant Roost\"", card);
            Assert.Matches("Subtitle .* \"Ground Zero   ·   00:0\\d on stage   ·   00:0\\d total\"", card);
            Assert.Contains("Picture (0, 0) 264x160 texture preview_plains 320x180", card);
            Assert.Contains("\"42\"", card);
            Assert.Contains("\"15.3K\"", card);
            Assert.Contains("Value (10, 12) 64.8x30 \"—\"", card);
            Assert.True(card.IndexOf("Item_Syringe") < card.IndexOf("Item_Ukulele"));
            // The hidden Stage Marker item is given but must not be shown among the gained items.
            Assert.DoesNotContain("Item_Marker", card);
            Assert.Contains("\"CHESTS  1/2\"", card);
            Assert.Contains("\"1 missed\"", card);
            Assert.Contains("Stage_1 (0, 0) 64x40", card);
            // After five more seconds and loading the forest, the card is gone, so the second
            // screen is empty.
            Assert.StartsWith("(nothing on screen)", Host.Screens(output)[1]);
        }

        [Fact]
        public void Peek_ShowsTheStageInProgress_SwitchesStages_AndHidesWhileConsoleOrPause()
        {
            using var host = new Host();
            string output = host.Run(@"
run
load plains
wait 1
key F6
key F6
load forest
wait 1
key F6
screen
click Stage_1
wait 0.1
screen
click Stage_2
screen
key LeftArrow
screen
console open
wait 0.1
screen
click Stage_1
console closed
pause on
wait 0.1
screen
pause off
key F6
wait 1
screen
");
            string[] screens = Host.Screens(output);
            // The first F6 opens the peek and the second closes it. After the forest loads, F6
            // shows stage 2, which is still running.
            Assert.Contains("\"STAGE 2  ·  IN PROGRESS\"", screens[0]);
            // Stage 1 was chosen before stage 2's preview had loaded; the map keeps stage 1's.
            Assert.Contains("\"STAGE 1 COMPLETE\"", screens[1]);
            Assert.Matches(@"Picture \(0, 0\) 264x160 .*preview_plains", screens[1]);
            Assert.Contains("\"STAGE 2  ·  IN PROGRESS\"", screens[2]);
            // The click on Stage_2 is expected to work and be logged, and the card then shows
            // stage 2 again.
            Assert.Contains("[Session] clicked Stage_2", output);
            // The left arrow goes back to stage 1.
            Assert.Contains("\"STAGE 1 COMPLETE\"", screens[3]);
            // With the console open, the card is hidden, and the click on Stage_1 reaches nothing.
            Assert.StartsWith("(nothing on screen)", screens[4]);
            Assert.Contains("[Session] click on Stage_1 did nothing", output);
            // With the game paused, the card is hidden too.
            Assert.StartsWith("(nothing on screen)", screens[5]);
            Assert.StartsWith("(nothing on screen)", screens[6]);
        }

        [Theory]
        [InlineData("Full", "1", true, true, true)]
        [InlineData("Reduced", "1", true, false, false)]
        [InlineData("Off", "1", false, false, false)]
        [InlineData("Full", "2", false, false, true)]
        public void LookAndMotionSettings_ChangeTheCard(string animations, string speed, bool fading, bool sliding, bool counting)
        {
            using var host = new Host();
            // Config written before the first run: scale 1.5, vertical position 0 and opacity 0.6.
            // The animation mode and speed change per case.
            host.Config = $"[Layout]\nUI scale = 1.5\nVertical position = 0\nPanel opacity = 0.6\n[Animation]\nAnimations = {animations}\nSpeed multiplier = {speed}\n";
            string output = host.Run(@"
run
load plains
stat Ana totalKills 42
wait 0.1
key F6
wait 0.1
screen
");
            string card = Host.Screens(output)[0];
            // At rest the 780x400 card is centred on the 1920x1080 root: (1920 − 780) / 2 = 570
            // and (1080 − 400) / 2 = 340. While sliding, only the start of the y value is checked.
            Assert.Contains(sliding ? "Card (570, 34" : "Card (570, 340) 780x400 scale 1.5", card);
            // After 0.1s a fading card still shows an alpha below one. At double speed with Full,
            // the fade and slide have finished but the count-up has not.
            Assert.Equal(fading, Regex.IsMatch(card, @"Card .* scale 1.5 alpha 0\.\d+\n"));
            Assert.Contains("Surface (0, 0) 780x400 alpha 0.", card);
            // While the count-up runs, the final "42" is not yet shown. Reduced and Off show it at
            // once.
            Assert.Equal(!counting, card.Contains("\"42\""));
        }

        [Fact]
        public void DebriefDump_PrintsTheCurrentRun_ElseTheLastOne_ElseNone()
        {
            using var host = new Host();
            string output = host.Run(@"
cmd debrief_dump
run
load plains
stat Ana totalKills 5
gameover
cmd debrief_dump
quit
wait 0.1
cmd debrief_dump
");
            // A dump before any run reports that nothing is recorded.
            Assert.Contains("[Info   :StageDebrief] StageDebrief: no run recorded.", output);
            // After gameover the run is still reported as in progress, and stage 1's line is
            // followed by Kills 5 before any other "==" line.
            Assert.Matches(@"in progress, 1 stage\(s\)[\s\S]*== #1 Stage 1: Distant Roost \(plains\) 00:00 open\n[^=]*Kills 5 ", output);
            Assert.Contains("Run ended (run object destroyed). 1 stage(s) recorded.", output);
            // Once quitting destroys the run object, the dump still prints the last run, now
            // marked ended.
            Assert.Contains("StageDebrief dump - Monsoon, host/solo, ended, 1 stage(s), 2 player(s)", output);
        }

        [Fact]
        public void DebriefStatNames_ListsEveryStatTheGameDefines()
        {
            using var host = new Host();
            string output = host.Run("cmd debrief_statnames\n");
            // The list follows the stats line of the shared content in order and ends with a blank
            // line.
            Assert.Contains("Stat names defined by the game:\n  totalKills\n  totalDamageDealt\n  totalGoldCollected\n  totalDamageTaken\n\n", output);
        }

        [Fact]
        public void DebriefSelfTest_ReportsTimerConsoleRunAndEachStat_AndWarnsOnceOfMissingOnes()
        {
            using var host = new Host();
            string output = host.Run(@"
run
console open
cmd debrief_selftest
cmd no_such_command
");
            // No wait comes before the self-test, so the run timer still reads 0.0s.
            Assert.Contains("Run timer: 0.0s\nConsole open: True\nRun active: yes\n", output);
            Assert.Contains("  stat totalKills: found\n", output);
            Assert.Contains("  stat totalDeaths: MISSING\n", output);
            // The shared content leaves out several stats the plug-in tracks. The warning naming
            // them must appear exactly once.
            Assert.Single(Regex.Matches(output, "These stats were not found"));
            Assert.Contains("[Warning:StageDebrief] These stats were not found and will be hidden: totalEliteKills, totalMinionKills, highestDamageDealt, totalHealthHealed, totalDeaths,", output);
            Assert.Contains("[Unity] Unknown command: no_such_command", output);
        }
    }
}
