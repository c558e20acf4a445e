using System;
using System.IO;

namespace Isolation
{
    // The player's answer to "can Isolation play a short name-call clip of
    // you?", kept in the mod config and in an answer file.
    internal static class VoiceShare
    {
        // Stored next to the other talvotor.* files.
        private static string RecordPath
        {
            get { return Path.Combine(BepInEx.Paths.ConfigPath, "talvotor.isolation.voiceshare.txt"); }
        }

        // The single source of truth for the current answer.
        internal static readonly ShareState State = new ShareState();

        private static bool _writingCfg;
        private static bool _hooked;

        internal static bool Allowed { get { return State.Allowed; } }

        /// <summary>
        /// With the mod disabled the level sent is always 0, which the host treats as a refusal.
        /// </summary>
        internal static byte WireLevel
        {
            get { return Cfg.Enabled.Value ? State.WireLevel : (byte)0; }
        }

        // True while the player still has to be asked.
        internal static bool NeedPrompt { get { return State.NeedPrompt; } }

        internal static ShareAnswer Effective { get { return State.Effective; } }

        internal static int CurrentTextVersion
        {
            get { return ShareRules.TextVersion(MimicBridge.HasGatedNameClip); }
        }

        // Resolves the stored answer once, then follows config edits and
        // changes of the question text.
        internal static void Tick()
        {
            // On the first call it reports a migrated old setting, resolves the answer from the
            // config and the answer file, and subscribes to config edits once.
            if (!_hooked)
            {
                _hooked = true;
                if (Cfg.MigratedOldShare != null)
                    Plugin.Log.LogInfo(ShareRules.MigrateOldBool(Cfg.MigratedOldShare) == ShareAnswer.No
                        ? "Isolation: the old ShareMyVoice = false was moved to ShareMyVoiceAnswer = No."
                        : "Isolation: the old ShareMyVoice = " + Cfg.MigratedOldShare.Trim() +
                          " is not taken as a yes (it was the default); you'll be asked about voice sharing in orbit. Not shared until then.");
                Apply(State.Resolve(Cfg.ShareMyVoiceAnswer.Value, ReadRecord(), CurrentTextVersion, DateTime.UtcNow));
                Cfg.ShareMyVoiceAnswer.SettingChanged += delegate(object s, EventArgs e)
                {
                    // Skips the change event raised by Apply's own write, so that write isn't
                    // taken as a player edit.
                    if (_writingCfg) return;
                    try { Apply(State.ConfigEdited(Cfg.ShareMyVoiceAnswer.Value, DateTime.UtcNow)); }
                    catch (Exception ex) { Plugin.Warn("share-cfg", "Voice sharing setting change failed: " + ex.Message); }
                };
                return;
            }
            // A change of the question text brings asking back once.
            int text = CurrentTextVersion;
            if (text != State.TextVersion)
                Apply(State.SetTextVersion(text, DateTime.UtcNow));
        }

        // The player chose in the asking panel.
        internal static void Choose(ShareAnswer a)
        {
            Apply(State.Choose(a, DateTime.UtcNow));
        }

        // Makes the mod config and the answer file follow the sharing state.
        private static void Apply(ShareChange c)
        {
            if (c == null || !c.Any) return;
            // Writing only on a real difference avoids raising SettingChanged for nothing.
            if (c.WriteConfig && Cfg.ShareMyVoiceAnswer.Value != c.ConfigValue)
            {
                _writingCfg = true;
                try { Cfg.ShareMyVoiceAnswer.Value = c.ConfigValue; }
                finally { _writingCfg = false; }
            }
            if (c.WriteRecord)
            {
                try
                {
                    // A null record means the answer file is removed.
                    if (c.Record == null)
                    { if (File.Exists(RecordPath)) File.Delete(RecordPath); }
                    else File.WriteAllText(RecordPath, c.Record.Serialize());
                }
                catch (Exception e) { Plugin.Warn("share-file", "Couldn't save the voice-sharing answer (" + e.Message + "); it applies for this session only."); }
            }
            if (c.Log != null) Plugin.Log.LogInfo(c.Log);
        }

        private static ShareRecord ReadRecord()
        {
            try
            {
                // A missing or unreadable file reads as null, meaning no stored answer.
                return File.Exists(RecordPath) ? ShareRecord.Parse(File.ReadAllText(RecordPath)) : null;
            }
            catch { return null; }
        }

    }
}
