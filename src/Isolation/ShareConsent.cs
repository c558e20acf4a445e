using System;
using System.Text;

namespace Isolation
{
    // Isolation's own half of voice sharing: the player's answer, when it was given, and which
    // version of the prompt wording they answered.
    public sealed class ShareRecord
    {
        public ShareAnswer Answer;
        public int TextVersion;
        public DateTime AnsweredUtc;

        public string Serialize()
        {
            // Keep the header: a person opening this file should see at a glance that the game wrote
            // it, what it means, and how to change it.
            var sb = new StringBuilder();
            sb.Append("# Isolation voice sharing: your answer and the prompt text it was given to. Written by the game.\n");
            sb.Append("# Change the answer with the \"Isolation voice\" button in the pause menu or [Voice] ShareMyVoiceAnswer in LethalConfig.\n");
            // This writes the enum name. Parse accepts only Yes or No, so a record holding Ask
            // reads back as null.
            sb.Append("answer=").Append(Answer.ToString()).Append('\n');
            sb.Append("textVersion=").Append(TextVersion.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
            // "Z" is copied literally and nothing is converted, so AnsweredUtc must already be
            // UTC.
            sb.Append("answeredUtc=").Append(AnsweredUtc.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
            return sb.ToString();
        }

        // null if the file is unreadable or wrong, which reads the same as "never answered".
        public static ShareRecord Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            ShareAnswer? a = null;
            int v = -1;
            DateTime at = DateTime.MinValue;
            // Blank lines, # lines, lines without a key before '=' and unknown keys are skipped.
            // For a repeated key the last one wins, except that an unrecognised answer value never
            // overwrites an earlier one.
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == '#')
                {
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                string k = line.Substring(0, eq).Trim();
                string val = line.Substring(eq + 1).Trim();
                if (k == "answer")
                {
                    if (string.Equals(val, "Yes", StringComparison.OrdinalIgnoreCase))
                    {
                        a = ShareAnswer.Yes;
                    }
                    else if (string.Equals(val, "No", StringComparison.OrdinalIgnoreCase))
                    {
                        a = ShareAnswer.No;
                    }
                }
                else if (k == "textVersion")
                {
                    // A failed parse sets v to 0, so a bad textVersion makes the record invalid.
                    int.TryParse(val, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out v);
                }
                else if (k == "answeredUtc")
                {
                    DateTime.TryParse(val, System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out at);
                }
            }

            // A missing or unreadable answeredUtc still yields a record, with DateTime.MinValue.
            if (!a.HasValue || v < 1)
            {
                return null;
            }

            return new ShareRecord { Answer = a.Value, TextVersion = v, AnsweredUtc = at };
        }
    }

    // Prompt text versions, the voice detail levels on the wire, and the shared wording helpers.
    public static class ShareRules
    {
        public const int BaseTextVersion = 1;
        public const int MimicClipTextVersion = 2;

        // voice detail on the wire: none / Mirage recordings only / Mirage recordings or a Mimic+ name clip
        public const byte LevelNone = 0;
        public const byte LevelMirage = 1;
        public const byte LevelMirageAndMimic = 2;

        // The version the current text has. Mimic's clip sentence counts only while a Mimic new
        // enough to reuse it is installed.
        public static int TextVersion(bool mimicNameClipOffered)
        {
            return mimicNameClipOffered ? ShareRules.MimicClipTextVersion : ShareRules.BaseTextVersion;
        }

        // The 0.2.20 config used a toggle. "false" there meant "don't share", so it becomes No.
        // Anything else keeps asking.
        public static ShareAnswer MigrateOldBool(string oldValue)
        {
            if (oldValue == null)
            {
                return ShareAnswer.Ask;
            }

            // Only "false", in any case and with spaces trimmed, becomes No. "true" keeps asking
            // and never becomes Yes.
            return string.Equals(oldValue.Trim(), "false", StringComparison.OrdinalIgnoreCase)
                ? ShareAnswer.No
                : ShareAnswer.Ask;
        }

        // What a row in Mimic's list ("key|...|description") says will be sent, from Mimic's own
        // wording. Both sides must parse it the same way, so it is here once; an unknown
        // description reads as nothing extra.
        public static int MimicLevelFor(string[] rows, string key)
        {
            if (rows == null || string.IsNullOrEmpty(key))
            {
                return LevelNone;
            }

            foreach (var row in rows)
            {
                if (row == null)
                {
                    continue;
                }
                // Example: "k|x|recording only (no cloning)" gives bar 1 and barEnd 3, which
                // yields LevelMirage. A row with a single bar is skipped. The first row whose key
                // matches decides, and the description must match exactly, case included.
                int bar = row.IndexOf('|');
                int barEnd = row.LastIndexOf('|');
                if (bar <= 0 || barEnd <= bar || row.Substring(0, bar) != key)
                {
                    continue;
                }

                string desc = row.Substring(barEnd + 1);
                if (desc == "recording and voice cloning")
                {
                    return LevelMirageAndMimic;
                }
                if (desc == "recording only (no cloning)")
                {
                    return LevelMirage;
                }
                return LevelNone;
            }

            return LevelNone;
        }

        public static string Describe(ShareAnswer a)
        {
            switch (a)
            {
                case ShareAnswer.Yes: return "shared";
                case ShareAnswer.No: return "not shared";
                default: return "no answer yet (not shared)";
            }
        }
    }

    // Every write the answer ever needs, as data, so that there is one place that decides what lives
    // where and the Unity half only has to carry it out.
    public sealed class ShareChange
    {
        public static readonly ShareChange None = new ShareChange();

        public bool WriteConfig;
        public ShareAnswer ConfigValue;

        // null Record with WriteRecord means "delete the record file"
        public bool WriteRecord;
        public ShareRecord Record;

        public string Log;

        public bool Any { get { return WriteConfig || WriteRecord || Log != null; } }
    }

    // Decides the effective answer from the config value, the record file (or nothing) and the
    // current prompt text version, and reports the writes each change needs.
    public sealed class ShareState
    {
        public ShareAnswer Config { get; private set; }
        public ShareRecord Record { get; private set; }   // null once the answer has gone back to Ask
        public bool Resolved { get; private set; }

        // what may actually be sent: a matching No or Yes, stamped with this prompt text
        public ShareAnswer Effective
        {
            get
            {
                // Ask unless config and record agree and the record's version is at least the
                // current one. Example: a record of Yes at 1 with current text 2 gives Ask.
                return !Resolved || Config == ShareAnswer.Ask || Record == null
                    || Record.Answer != Config || Record.TextVersion < TextVersion
                    ? ShareAnswer.Ask
                    : Config;
            }
        }

        public bool Allowed { get { return Effective == ShareAnswer.Yes; } }

        // resolved, but no valid answer for the current text: the player has to be asked
        public bool NeedPrompt { get { return Resolved && Effective == ShareAnswer.Ask; } }

        // What to send: nothing unless allowed; Mimic's level once the answer covered the clip text
        public byte WireLevel
        {
            get
            {
                // Record is non-null whenever Allowed is true. Example: Yes stamped at 2 sends 2,
                // and Yes stamped at 1 sends 1.
                return Allowed
                    ? (Record.TextVersion >= ShareRules.MimicClipTextVersion ? ShareRules.LevelMirageAndMimic : ShareRules.LevelMirage)
                    : ShareRules.LevelNone;
            }
        }

        // Run the rule now, with everything that exists right now.
        public ShareChange Resolve(ShareAnswer cfg, ShareRecord rec, int textVersion, DateTime nowUtc)
        {
            // Versions below BaseTextVersion, such as 0 or negatives, act as BaseTextVersion.
            TextVersion = Math.Max(ShareRules.BaseTextVersion, textVersion);
            Config = cfg;
            Record = rec;
            Resolved = true;
            return Normalise(nowUtc, startup: true);
        }

        // The prompt text version changed after resolving: check the answer against it again.
        public ShareChange SetTextVersion(int textVersion, DateTime nowUtc)
        {
            textVersion = Math.Max(ShareRules.BaseTextVersion, textVersion);
            // Before Resolve the version is only stored, since nothing has been decided yet.
            if (!Resolved || textVersion == TextVersion)
            {
                TextVersion = textVersion;
                return ShareChange.None;
            }

            ShareAnswer before = Effective;
            TextVersion = textVersion;
            var change = Normalise(nowUtc, startup: false);
            // Normalise's own message wins. This line is added only when the effective answer
            // moved and Normalise gave none.
            if (change.Log == null && before != Effective)
            {
                change.Log = LogLine(Effective, "the prompt text changed");
            }

            return change;
        }

        // The player's explicit answer; Ask forgets the current one.
        public ShareChange Choose(ShareAnswer answer, DateTime nowUtc)
        {
            if (answer == ShareAnswer.Ask)
            {
                return Forget();
            }

            ShareAnswer before = Effective;
            Config = answer;
            Record = new ShareRecord { Answer = answer, TextVersion = TextVersion, AnsweredUtc = nowUtc };
            Resolved = true;
            return new ShareChange
            {
                WriteConfig = true,
                ConfigValue = answer,
                WriteRecord = true,
                Record = Record,
                Log = before != Effective ? LogLine(Effective, null) : null,
            };
        }

        // The player edited the ShareMyVoiceAnswer config entry. Only a real change means something;
        // the config already holds the value, so it is never written back.
        public ShareChange ConfigEdited(ShareAnswer value, DateTime nowUtc)
        {
            if (!Resolved)
            {
                // listeners may be wired before the first answer; remember, do not act
                Config = value;
                return ShareChange.None;
            }

            if (value == ShareAnswer.Ask)
            {
                var forgotten = Forget();
                forgotten.WriteConfig = false; // the cfg already says Ask: we are echoing it
                return forgotten;
            }
            // A value equal to Config whose record is missing or stale falls through to Choose,
            // which stamps a fresh record at the current version.
            if (value == Config && Effective == value)
            {
                return ShareChange.None;
            }

            var choice = Choose(value, nowUtc);
            choice.WriteConfig = false; // echo: already what the cfg says
            return choice;
        }

        private ShareChange Forget()
        {
            ShareAnswer before = Effective;
            bool hadRecord = Record != null;
            // The config is written only if it was not already Ask, and the record file is deleted
            // only if one existed.
            bool cfgChanged = Config != ShareAnswer.Ask;
            Config = ShareAnswer.Ask;
            Record = null;
            return new ShareChange
            {
                WriteConfig = cfgChanged,
                ConfigValue = ShareAnswer.Ask,
                WriteRecord = hadRecord,
                Record = null,
                Log = before != ShareAnswer.Ask || hadRecord
                    ? "Isolation: voice sharing reset; you'll be asked again in orbit. Not shared until then."
                    : null,
            };
        }

        private ShareChange Normalise(DateTime nowUtc, bool startup)
        {
            if (Config == ShareAnswer.Ask)
            {
                // With Config at Ask, a leftover record is deleted. The config itself needs no
                // write.
                if (Record == null)
                {
                    return ShareChange.None;
                }

                Record = null;
                return new ShareChange { WriteRecord = true, Record = null };
            }

            if (Record != null && Record.Answer == Config)
            {
                // A record newer than the current text still counts.
                if (Record.TextVersion >= TextVersion)
                {
                    return ShareChange.None;
                }

                // A different prompt text since the answer: not built on what is being asked about
                // now, so ask again.
                ShareAnswer expired = Config;
                Config = ShareAnswer.Ask;
                Record = null;
                return new ShareChange
                {
                    WriteConfig = true,
                    ConfigValue = ShareAnswer.Ask,
                    WriteRecord = true,
                    Record = null,
                    Log = "Isolation: the voice-sharing prompt has changed since you answered ("
                          + ShareRules.Describe(expired) + "); you'll be asked again in orbit. Not shared until then.",
                };
            }

            // Config says Yes or No but the record is missing or says otherwise, so the config is
            // taken as the answer and stamped now. At startup the log says it came from the config
            // file.
            Record = new ShareRecord { Answer = Config, TextVersion = TextVersion, AnsweredUtc = nowUtc };
            return new ShareChange
            {
                WriteRecord = true,
                Record = Record,
                Log = LogLine(Config, startup ? "from the config file" : null),
            };
        }

        private static string LogLine(ShareAnswer a, string why)
        {
            string on = a == ShareAnswer.Yes
                ? "Isolation: voice sharing allowed: teammates' name calls can use short clips of your voice."
                : a == ShareAnswer.No
                    ? "Isolation: voice sharing off: your voice is never sent for name calls."
                    : "Isolation: voice sharing has no answer yet; you'll be asked in orbit. Not shared until then.";
            // Example: "...your voice is never sent for name calls." with a reason becomes
            // "...name calls (the prompt text changed)." The final period is replaced.
            return why == null ? on : on.Substring(0, on.Length - 1) + " (" + why + ").";
        }

        /// <summary>
        /// Starts at BaseTextVersion, so Effective before Resolve is measured against version 1.
        /// </summary>
        public int TextVersion { get; private set; } = ShareRules.BaseTextVersion;
    }
}
