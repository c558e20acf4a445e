using System;
using System.IO;
using System.Linq;

namespace IsolationHost
{
    /// <summary>
    /// Runs the plug-in inside the host's stand-ins from a scenario:
    ///   IsolationHost [--config DIR] FILE          (a scenario file)
    ///   IsolationHost [--config DIR] -e "cmd; cmd" (commands on the command line)
    /// The plug-in's config lives in DIR (a fresh temporary folder when none is given).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dir = null, file = null, inline = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--config" && i + 1 < args.Length) dir = args[++i];
                else if (args[i] == "-e" && i + 1 < args.Length) inline = args[++i];
                else file = args[i];
            }
            if (file == null && inline == null)
            {
                Console.Error.WriteLine("usage: IsolationHost [--config DIR] (SCENARIO_FILE | -e \"cmd; cmd\")");
                return 2;
            }
            dir ??= Path.Combine(Path.GetTempPath(), "isolation-host-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var s = new Scenario(dir);
            string[] lines = inline != null ? inline.Split(';') : File.ReadAllLines(file);
            try { s.Run(lines); }
            catch (ScenarioException e) { Console.Error.WriteLine(e.Message); return 1; }
            return 0;
        }
    }
}
