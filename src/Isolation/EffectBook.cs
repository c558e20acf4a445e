/*
 * Tracks fired effects by string id: the time each last fired, how often it fired today, which ids
 * are marked broken, and how many firings today were automatic. ResetDay clears all of it.
 */
using System.Collections.Generic;

namespace Isolation {
    internal sealed class EffectBook {
        private readonly Dictionary<string, float> _last = new Dictionary<string, float>();
        private readonly Dictionary<string, int> _today = new Dictionary<string, int>();
        private readonly HashSet<string> _broken = new HashSet<string>();
        public int AutoToday;

        public void ResetDay() { _last.Clear(); _today.Clear(); _broken.Clear(); AutoToday = 0; }
        /// <summary>
        /// An id that has never fired passes at once.
        /// </summary>
        public bool CooldownPassed(string id, float now, float cooldown) { float t; return !_last.TryGetValue(id, out t) || now - t >= cooldown; }
        public int CountToday(string id) { int n; return _today.TryGetValue(id, out n) ? n : 0; }
        /// <summary>
        /// Updates the time and daily count even when the cooldown had not passed, so any gating
        /// must happen before this call.
        /// </summary>
        public void Fired(string id, float now, bool automatic) { _last[id] = now; _today[id] = CountToday(id) + 1; if (automatic) AutoToday++; }
        public void MarkBroken(string id) { _broken.Add(id); }
        public bool IsBroken(string id) { return _broken.Contains(id); }
    }
}
