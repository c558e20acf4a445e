/*
 * Find first checks the hit cache. Next it skips names that missed at the current assembly-load
 * generation. Otherwise it scans every loaded assembly outside the lock and records the result. A
 * found type stays cached permanently. A miss is retried only after some assembly loads.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Isolation {
    // Resolves types by full name with no compile reference, caching hits by name and
    // misses by assembly generation so late-loading assemblies are noticed. No logging on any path.
    internal static class QuietTypes {
        private static readonly Dictionary<string, Type> _hits = new Dictionary<string, Type>(StringComparer.Ordinal);
        private static readonly Dictionary<string, int> _misses = new Dictionary<string, int>(StringComparer.Ordinal);
        private static readonly object _lock = new object();
        private static int _generation;

        static QuietTypes() {
            // Each assembly load bumps the generation, which makes every recorded miss stale at
            // once.
            try { AppDomain.CurrentDomain.AssemblyLoad += delegate { lock (_lock) { _generation++; } }; } catch { }
        }

        internal static Type Find(string fullName) {
            if (string.IsNullOrEmpty(fullName)) return null;
            int gen;
            lock (_lock) {
                Type found; if (_hits.TryGetValue(fullName, out found)) return found;
                int missedAt; if (_misses.TryGetValue(fullName, out missedAt) && missedAt == _generation) return null;
                // The generation is captured before scanning. An assembly that loads during the
                // scan therefore leaves this miss stale, and the next Find rescans.
                gen = _generation;
            }
            Type result = Scan(fullName);
            // A hit also drops any older miss entry for the same name.
            lock (_lock) { if (result != null) { _hits[fullName] = result; _misses.Remove(fullName); } else _misses[fullName] = gen; }
            return result;
        }

        private static Type Scan(string fullName) {
            Assembly[] list; try { list = AppDomain.CurrentDomain.GetAssemblies(); } catch { return null; }
            // Returns the first match in GetAssemblies order and skips assemblies that throw.
            foreach (Assembly a in list) { Type t = null; try { t = a.GetType(fullName, false); } catch { } if (t != null) return t; }
            return null;
        }
    }
}
