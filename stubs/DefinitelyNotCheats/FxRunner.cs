// Stand-in for the DefinitelyNotCheats plug-in, as far as Isolation's bridge looks it up: the
// static FxRunner.Running collection of its effects running on this PC.
using System.Collections.Generic;

namespace DefinitelyNotCheats
{
    public static class FxRunner
    {
        public static readonly List<string> Running = new List<string>();
        public static void Begin(string id) { if (!Running.Contains(id)) Running.Add(id); }
        public static void End(string id) { Running.Remove(id); }
    }
}
