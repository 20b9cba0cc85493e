/*
 * Each test runs a fresh Host through a text script of commands such as load, wait, exit, give and
 * screen, then checks the printed output. Where a test changes Config, it does so before calling
 * Run.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace StageDebrief.Tests
{
    /// <summary>The rules of tracking and of the card that need the host, each through the example.</summary>
    public class TrackingRuleTests
    {
        [Fact]
        public void Exit_IsCaughtByEachDetection_AndAnnouncedOncePerStage()
        {
            using var host = new Host();
            string output = host.Run(@"
run
load plains
teleporter Finished
wait 0.1
exit
advance
wait 2
load forest
advance
wait 0.1
load plains
exit
wait 0.1
");
            // Stage 1 is left three ways: teleporter, exit and advance. Only one leaving line may
            // appear, so detections after the first must stay silent for that stage.
            Assert.Single(Regex.Matches(output, "Leaving stage 1 "));
            Assert.Contains("Leaving stage 1 (teleporter finished).", output);
            Assert.Contains("Leaving stage 2 (stage advancing).", output);
            // Loading plains again counts as stage 3. Each reason is the first detection seen on
            // its stage.
            Assert.Contains("Leaving stage 3 (onBeginExit).", output);
        }

        [Fact]
        public void Gains_OnTheFirstStageCountAllHeld_ALateJoinerStartsFromWhatHeArrivedWith()
        {
            using var host = new Host();
            string output = host.Run(@"
run
load plains
wait 2.5
player Cy Engineer
give Cy Syringe 2
wait 2.5
load forest
player Di Mage
give Di Syringe 4
wait 2.5
give Di Ukulele
wait 2.5
cmd debrief_dump
");
            // Cutting from the dump header keeps earlier output out of the matches below.
            string dump = output.Substring(output.IndexOf("StageDebrief dump"));
            // On stage 1 Cy's gain is everything he holds, so 2 items shows +2.
            Assert.Matches(@"== #1 [^=]*   Cy: items 2 \(\+2\)", dump);
            // Di arrives on stage 2 with 4 syringes, which become his baseline. Only the Ukulele
            // counts, giving 5 items (+1). [^=]* keeps the match inside one stage block.
            Assert.Matches(@"== #2 [^=]*   Di: items 5 \(\+1\)[^=]*gained: Ukulele x1\n", dump);
        }

        [Fact]
        public void Card_StaysFiveSecondsWhenTheNextStageLoadsSooner()
        {
            using var host = new Host();
            string output = host.Run(@"
run
load plains
teleporter Finished
wait 1
load forest
wait 1
screen
wait 3.5
screen
");
            string[] screens = Host.Screens(output);
            Assert.Contains("Hint (400, 319) 360x16 \"Closing...\"", screens[0]);
            Assert.StartsWith("(nothing on screen)", screens[1]);
        }

        [Fact]
        public void Card_HidesAfterTheAutoHideSeconds_AndDoesNotShowWithAutoShowOff()
        {
            using var host = new Host();
            host.Config = "[General]\nAuto-hide after seconds = 5\n";
            // With a five-second auto-hide, the card is still up at 4.5 seconds and gone at 5.5.
            string[] screens = Host.Screens(host.Run("run\nload plains\nexit\nwait 4.5\nscreen\nwait 1\nscreen\n"));
            Assert.Contains("\"Closes when the next stage loads\"", screens[0]);
            Assert.StartsWith("(nothing on screen)", screens[1]);

            host.Config = "[General]\nShow when leaving a stage = false\n";
            string output = host.Run("run\nload plains\nexit\nwait 1\nscreen\n");
            Assert.Contains("Leaving stage 1 (onBeginExit).", output);
            Assert.DoesNotContain("Debrief shown", output);
            Assert.StartsWith("(nothing on screen)", Host.Screens(output)[0]);
        }

        [Fact]
        public void Peek_OutsideARun_DoesNothingButADebugLine()
        {
            using var host = new Host();
            host.Config = "[Debug]\nVerbose logging = true\n";
            // F6 is pressed before the run and after quit, so both presses log the ignore line.
            string output = host.Run("key F6\nrun\nload plains\nquit\nwait 0.1\nkey F6\nscreen\n");
            Assert.Equal(2, Regex.Matches(output, @"\[debug\] Peek key ignored: not in a run\.").Count);
            Assert.StartsWith("(nothing on screen)", Host.Screens(output)[0]);
        }
    }
}
