namespace Isolation
{
    // The wording of the asking panel and of the mod-config description.
    internal static class ShareText
    {
        public const string Title = "Isolation: share your voice for name calls?";
        public const string BtnAllow = "Allow";
        public const string BtnNo = "Don't share my voice";

        // textVersion 2 and up adds the Mimic+ name-call part.
        public static string Body(int textVersion)
        {
            string body = "When a teammate has been alone for a while, Isolation can play a short clip of your voice, from your own Mirage recordings, calling their name. " +
                "The clip (max 2.5 s) is sent from your PC to theirs (passed on by the host's PC if neither of you is hosting; it isn't kept there), kept in memory only and deleted " +
                "at the end of the day. ";
            if (textVersion >= 2)
                body += "Isolation itself stores and clones nothing.\n\n" +
                    "If the host runs Mimic+ and you allowed Mimic+ to record your voice in that lobby, the name call may use a Mimic+ clip of you instead: one of " +
                    "your real recorded lines, or a cloned line only if you allowed voice cloning there. Saying no here stops both.";
            else
                body += "Nothing is stored or cloned.";
            body += "\n\nUntil you allow it, your voice is never sent. Change it any time: the \"Isolation voice\" button in the " +
                "pause menu, or Voice > ShareMyVoiceAnswer in LethalConfig (Ask / Yes / No).";
            return body;
        }

        // A note that this question is separate from Mimic+'s; it also repeats
        // a "don't record" answer given to Mimic+.
        public static string MimicNote(string mimicAnswer)
        {
            string note = "This is separate from Mimic+'s voice recording question.";
            // An exact string comparison: only this literal answer adds the extra sentence.
            if (mimicAnswer == "don't record")
                note += " You told Mimic+ \"don't record\"; this asks about Isolation's name calls only.";
            return note;
        }
    }
}
