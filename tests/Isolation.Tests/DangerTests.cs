/*
 * Checks the danger gate on effects. Each reason in the table is switched on and must block a
 * LightFlicker trigger with exactly that reason; once switched off it must let one fire; switched
 * on again while the effect runs, it must stop the effect with the same reason. A second test
 * covers the calm window after danger and the ignoredanger flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace Isolation.Tests
{
    public class DangerTests
    {
        // A round with lights by the player (LightFlicker can run), no automatic effects and no calm
        // window, so each reason is seen alone.
        private const string Setup = @"
config Debug LogEffects true
config Pacing MaxPerDay 0
config Safety QuietAfterDangerSeconds 0
dnc install
round
load
player me 0 0 0 inside local
player bob 80 0 0 inside
light l1 3 2 0
enemy far EnemyAI 500 0 0
enemy ghost DressGirlAI 500 0 0
enemy mask MaskedPlayerEnemy 500 0 0
land
run 5
";

        // reason, the scenario lines that bring it, the lines that take it away
        private static readonly (string reason, string on, string off)[] Reasons =
        {
            ("caught by an enemy", "set me inAnimationWithEnemy far", "set me inAnimationWithEnemy none"),
            ("badly hurt", "set me health 20", "set me health 100"),
            ("badly hurt", "set me criticallyInjured true", "set me criticallyInjured false"),
            ("afraid", "set round fearLevel 0.25", "set round fearLevel 0"),
            ("ghost girl haunting", "set ghost hauntingPlayer me", "set ghost hauntingPlayer none"),
            ("masked nearby", "move mask 39 0 0", "move mask 500 0 0"),
            ("enemy nearby", "move far 19 0 0", "move far 500 0 0"),
            ("being chased", "move far 44 0 0\nset far targetPlayer me", "move far 500 0 0"),
            ("being chased", "set far targetPlayer me\nset far movingTowardsTargetPlayer true", "set far targetPlayer none"),
            ("in an interaction", "set me inSpecialInteractAnimation true", "set me inSpecialInteractAnimation false"),
            ("on a ladder", "set me isClimbingLadder true", "set me isClimbingLadder false"),
            ("ship leaving soon", "set time shipLeavingAlertCalled true", "set time shipLeavingAlertCalled false"),
            ("vanilla ambient sound", "ambient", "run 8"),
            ("DNC effect running", "dnc on", "dnc off"),
        };

        [Fact]
        public void EachReasonBlocksATriggerAndStopsARunningEffect()
        {
            var s = new StringBuilder(Setup);
            // Each reason is undone and followed by run 2 before the next one starts, so no reason
            // carries into the next step; the ambient sound is undone by letting 8 s pass instead.
            foreach (var r in Reasons)
            {
                // blocked while the reason holds, then a running effect is stopped when it comes
                s.Append(r.on).Append("\nrun 0.3\napi trigger LightFlicker\n").Append(r.off).Append("\nrun 2\n");
                // The successful trigger leaves LightFlicker running, so the reason coming back
                // 0.3 s later must stop it and log why.
                s.Append("api trigger LightFlicker\n").Append(r.on).Append("\nrun 0.3\n").Append(r.off).Append("\nrun 2\n");
            }
            var lines = HostRun.Run(s.ToString());
            List<string> results = HostRun.Triggers(lines);
            List<string> stops = lines.Select(HostRun.Text).Where(t => t.StartsWith("Debug Isolation: Stopping LightFlicker: ")).ToList();
            // The expected results alternate between the reason while it holds and an empty string
            // once it is gone.
            Assert.Equal(Reasons.SelectMany(r => new[] { r.reason, "" }), results);
            Assert.Equal(Reasons.Select(r => "Debug Isolation: Stopping LightFlicker: " + r.reason), stops);
        }

        [Fact]
        public void CalmIsNeededAfterDangerAndIgnoreDangerSkipsTheChecks()
        {
            // Times are counted from the moment fear drops to 0. The triggers at 0.3 s and 19.8 s
            // fall inside the 20 s quiet window, and the one at 20.3 s is past it.
            var lines = HostRun.Run(Setup + @"
config Safety QuietAfterDangerSeconds 20
set round fearLevel 0.9
api trigger LightFlicker ignoredanger
run 0.3
set round fearLevel 0
run 0.3
api trigger LightFlicker
run 19.5
api trigger LightFlicker
run 0.5
api trigger LightFlicker
");
            Assert.Equal(new[] { "", "recent danger", "recent danger", "" }, HostRun.Triggers(lines));
            // ignoredanger also keeps the fear that was present from stopping the effect it
            // started.
            Assert.DoesNotContain(lines, l => l.Contains("Stopping LightFlicker"));
        }
    }
}
