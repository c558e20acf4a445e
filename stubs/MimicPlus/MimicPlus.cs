// Stands in for the Mimic+ plug-in, with the members Isolation's bridge looks up: its radio (playing
// recorded lines of crewmates), its own voice-consent card, each player's consent as it knows it in
// this lobby, and its consent-gated name clip (a recorded, or cloned, line of a player saying a
// teammate's name). The host plays the players' side: it answers the card, records lines, starts
// and stops the radio.
using System.Collections.Generic;
using GameNetcodeStuff;

namespace MimicPlus
{
    public static class RadioState
    {
        public static bool Playing { get; set; }
    }

    public static class Session
    {
        /// <summary>A player's key: the Steam id, or "lan_" and the lower-cased name on a LAN game.</summary>
        public static string KeyOf(PlayerControllerB pc)
        {
            if (pc.playerSteamId != 0UL) return pc.playerSteamId.ToString();
            return "lan_" + (pc.playerUsername ?? "").ToLowerInvariant().Trim().Replace(' ', '_');
        }
    }

    public static class Debug
    {
        public const int ApiVersion = 2;
        public const int ConsentApiVersion = 1;
        public const bool NameClipConsentGated = true;

        public const string DontRecord = "don't record";
        public const string RecordOnly = "recording only (no cloning)";
        public const string RecordAndClone = "recording and voice cloning";

        private sealed class Line
        {
            public string Speaker, Target;
            public byte[] OggOpus;
            public bool Cloned;
        }

        // key -> "name|answer", in the order players answered
        private static readonly List<KeyValuePair<string, string>> Consents = new List<KeyValuePair<string, string>>();
        private static readonly List<Line> Lines = new List<Line>();
        private static string _mine = "";

        /// <summary>Whether Mimic+'s own consent card is on screen.</summary>
        public static bool ConsentPromptOpen { get; private set; }

        public static void ShowCard()
        {
            ConsentPromptOpen = true;
        }

        /// <summary>A player's answer to Mimic+'s card; the local player's also closes the card.</summary>
        public static void SetConsent(string key, string name, string answer, bool mine)
        {
            Consents.RemoveAll(c => c.Key == key);
            Consents.Add(new KeyValuePair<string, string>(key, name + "|" + answer));
            if (!mine) return;
            _mine = answer;
            ConsentPromptOpen = false;
        }

        public static string MyConsent()
        {
            return _mine;
        }

        /// <summary>One "key|name|answer" row per player who answered.</summary>
        public static string[] ConsentStates()
        {
            string[] rows = new string[Consents.Count];
            for (int i = 0; i < rows.Length; i++) rows[i] = Consents[i].Key + "|" + Consents[i].Value;
            return rows;
        }

        /// <summary>Keeps a line of the speaker saying the target's name (Ogg Opus bytes).</summary>
        public static void Record(string speakerKey, string targetKey, byte[] oggOpus, bool cloned)
        {
            Lines.Add(new Line { Speaker = speakerKey, Target = targetKey, OggOpus = oggOpus, Cloned = cloned });
        }

        /// <summary>
        /// The speaker's line for the target, only with the speaker's consent to recording; a cloned one
        /// only when the caller allows it and the speaker allowed cloning. Null when there is none.
        /// </summary>
        public static byte[] NameClip(string speakerKey, string targetKey, bool allowCloned)
        {
            string answer = null;
            foreach (KeyValuePair<string, string> c in Consents)
                if (c.Key == speakerKey) answer = c.Value.Substring(c.Value.LastIndexOf('|') + 1);
            if (answer != RecordOnly && answer != RecordAndClone) return null;
            bool clones = allowCloned && answer == RecordAndClone;
            foreach (Line l in Lines)
                if (l.Speaker == speakerKey && l.Target == targetKey && (!l.Cloned || clones)) return l.OggOpus;
            return null;
        }
    }
}
