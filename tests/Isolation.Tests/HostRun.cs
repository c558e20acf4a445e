using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Isolation.Tests
{
    /// <summary>
    /// Runs the example host on a scenario in its own process (the plug-in and its host keep static
    /// state, as in the game, so each run starts fresh) and returns the lines it printed.
    /// </summary>
    internal static class HostRun
    {
        public static string NewConfigDir() => Path.Combine(Path.GetTempPath(), "isolation-test-" + Guid.NewGuid().ToString("N").Substring(0, 10));

        public static List<string> Run(string scenario, string configDir = null)
        {
            configDir ??= NewConfigDir();
            Directory.CreateDirectory(configDir);
            string file = Path.Combine(configDir, "scenario-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".txt");
            File.WriteAllText(file, scenario);
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.ArgumentList.Add(typeof(IsolationHost.Scenario).Assembly.Location);
            psi.ArgumentList.Add("--config");
            psi.ArgumentList.Add(configDir);
            psi.ArgumentList.Add(file);
            using var p = Process.Start(psi);
            var err = p.StandardError.ReadToEndAsync();
            var lines = new List<string>();
            string line;
            while ((line = p.StandardOutput.ReadLine()) != null) lines.Add(line);
            p.WaitForExit();
            if (p.ExitCode != 0) throw new Exception("host exited with " + p.ExitCode + ": " + err.Result + "\n" + string.Join("\n", lines));
            return lines;
        }

        /// <summary>The text after the time stamp, e.g. "Debug Isolation: Day started".</summary>
        public static string Text(string line) => line.Length > 10 && line[0] == '[' ? line.Substring(line.IndexOf(']') + 2) : line;

        /// <summary>The time stamp of a line.</summary>
        public static float At(string line) => float.Parse(line.Substring(1, line.IndexOf(']') - 1), System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>Api figures from an "api ..." line: name to value.</summary>
        public static Dictionary<string, string> Api(string line)
        {
            var d = new Dictionary<string, string>();
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(Text(line), "(\\w+)=(\"[^\"]*\"|\\S+)"))
                d[m.Groups[1].Value] = m.Groups[2].Value.Trim('"');
            return d;
        }

        public static List<Dictionary<string, string>> ApiLines(IEnumerable<string> lines)
            => lines.Where(l => Text(l).StartsWith("api ApiVersion=")).Select(Api).ToList();

        public static float Level(Dictionary<string, string> api) => float.Parse(api["Level"], System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The result of the n-th "api Trigger" line.</summary>
        public static List<string> Triggers(IEnumerable<string> lines)
            => lines.Select(Text).Where(t => t.StartsWith("api Trigger ")).Select(t => t.Substring(t.IndexOf("-> \"") + 4).TrimEnd('"')).ToList();
    }
}
