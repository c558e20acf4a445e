using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace IsolationHost
{
    /// <summary>
    /// Voice commands: who hosts (each player's PC joins the network), other plug-ins installed,
    /// Mimic+ and Mirage recordings, the pause menu, button presses.
    ///   host NAME [nomod NAME...]   NAME's PC hosts, every player's PC joins; a "nomod" PC runs no Isolation
    ///   mod MimicPlus|Mirage|Concentus.Oggfile   installs that plug-in (before load, as the chainloader loads all at start)
    ///   wait               lets the plug-in's worker threads (clip decoding) finish, as real time would between frames
    ///   mirage NAME say WORDS... | mirage NAME tone SECONDS   records an Ogg Opus line into NAME's Mirage folder
    ///   mimic card | mimic consent NAME no|record|clone | mimic line SPEAKER TARGET [cloned] WORDS... | mimic radio on|off
    ///   pause open|close   the local player's pause menu
    ///   press TEXT...      clicks the on-screen button whose text starts with TEXT
    ///   answer             prints the voice-sharing answer file
    /// The plug-in is loaded once, as the local player's; while another PC handles a message it sees
    /// that PC's player and folders, but the answer to the prompt is the one of this process, and the
    /// plug-in's frames (where a host expires its relays) run as the local PC only.
    /// </summary>
    public partial class Scenario
    {
        private readonly HashSet<string> _mods = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private int _recordings;
        /// <summary>The player this process plays, while the world follows other PCs.</summary>
        private PlayerControllerB _me;

        partial void AddVoiceCommands()
        {
            Commands["host"] = Host;
            Commands["mod"] = a => Install(a[0]);
            Commands["mirage"] = MirageLine;
            Commands["mimic"] = a => Mimic(a);
            Commands["pause"] = a =>
            {
                QuickMenuManager menu = Round.localPlayerController.quickMenuManager;
                if (a[0] == "open") menu.OpenQuickMenu(); else menu.CloseQuickMenu();
            };
            Commands["press"] = a =>
            {
                string text = string.Join(" ", a);
                Print(Stamp() + (Event.Press(text) ? "pressed \"" : "no button \"") + text + "\"");
            };
            Commands["answer"] = a =>
            {
                string path = Path.Combine(BepInEx.Paths.ConfigPath, "talvotor.isolation.voiceshare.txt");
                if (!File.Exists(path)) Print(Stamp() + "no answer file");
                else foreach (string l in File.ReadAllLines(path)) Print(Stamp() + "answer file: " + l);
            };
            Commands["wait"] = a => WaitForWorkers();
            NetworkManager.Switched += FollowPc;
        }

        private static void WaitForWorkers()
        {
            var clock = Stopwatch.StartNew();
            // Idle three checks in a row, so a work item between queue and worker is not missed.
            for (int idle = 0; clock.ElapsedMilliseconds < 20000; Thread.Sleep(10))
            {
                ThreadPool.GetMaxThreads(out int max, out _);
                ThreadPool.GetAvailableThreads(out int free, out _);
                idle = ThreadPool.PendingWorkItemCount == 0 && free == max ? idle + 1 : 0;
                if (idle == 3) return;
            }
            throw new ScenarioException("worker threads still busy after 20 s");
        }

        // ------------------------------------------------------------ network

        /// <summary>
        /// The host's client id is 0, the others follow in player order; every connected player's PC
        /// (alive or dead) joins, and the local PC is the local player's.
        /// </summary>
        private void Host(string[] a)
        {
            PlayerControllerB host = Player(a[0]);
            var without = new HashSet<PlayerControllerB>(a.Skip(1).Where(w => w != "nomod").Select(Player));
            ulong next = 1;
            foreach (PlayerControllerB pc in Round.allPlayerScripts)
                pc.actualClientId = pc.playerClientId = pc == host ? NetworkManager.ServerClientId : next++;
            PlayerControllerB me = Round.localPlayerController;
            NetworkManager local = NetworkManager.Start(me.actualClientId, null);
            foreach (PlayerControllerB pc in Round.allPlayerScripts)
                if (pc != me && (pc.isPlayerControlled || pc.isPlayerDead)) NetworkManager.Start(pc.actualClientId, without.Contains(pc) ? null : local);
            NetworkManager.SetLocal(local);
            Print(Stamp() + "network: " + host.playerUsername + " hosts; " + string.Join(", ",
                Round.allPlayerScripts.Select(p => p.playerUsername + "=" + p.actualClientId + (without.Contains(p) ? " (no Isolation)" : ""))));
        }

        /// <summary>While a PC handles a message, the world is seen from that PC: its player and its game folder.</summary>
        private void FollowPc()
        {
            if (Round == null) return;
            NetworkManager nm = NetworkManager.Singleton;
            _me ??= Round.localPlayerController;
            PlayerControllerB pc = nm == null ? _me : Round.allPlayerScripts.FirstOrDefault(p => p.actualClientId == nm.LocalClientId) ?? _me;
            Round.localPlayerController = pc;
            Application.dataPath = Path.Combine(GameDir(pc), "Game_Data");
            if (_mods.Contains("Mirage")) SetMirageFolder(RecordingDir(pc));
        }

        private string GameDir(PlayerControllerB pc)
        {
            return Path.Combine(ConfigDir, pc == (_me ?? Round.localPlayerController) ? "Game" : "Game-" + pc.playerUsername);
        }

        /// <summary>
        /// Where a PC keeps its Mirage recordings: an installed Mirage says (its configured folder here);
        /// without it the plug-in looks in the default place beside the game's data folder.
        /// </summary>
        private string RecordingDir(PlayerControllerB pc)
        {
            return _mods.Contains("Mirage") ? Path.Combine(GameDir(pc), "MirageData") : Path.Combine(GameDir(pc), "Mirage", "Recording");
        }

        // ------------------------------------------------------------ other plug-ins

        private void Install(string name)
        {
            switch (name)
            {
                case "MimicPlus": LoadMimic(); break;
                case "Mirage": LoadMirage(); break;
                case "Concentus.Oggfile":
                    // Not referenced by this program: loaded from its build folder with the Concentus it carries.
                    string dir = Path.Combine(RepoDir(), "stubs", "Concentus.Oggfile", "bin", "Debug", "net10.0");
                    Assembly.LoadFrom(Path.Combine(dir, "Concentus.dll"));
                    Assembly.LoadFrom(Path.Combine(dir, "Concentus.Oggfile.dll"));
                    break;
                default: throw new ScenarioException("no plug-in '" + name + "' to install");
            }
            _mods.Add(name);
            Print(Stamp() + "installed " + name);
        }

        private static string RepoDir()
        {
            for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "stubs", "Concentus.Oggfile"))) return d.FullName;
            throw new ScenarioException("the repository's stubs folder is not above " + AppContext.BaseDirectory);
        }

        // Each touches one plug-in's types, so its assembly loads only when a scenario installs it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadMimic() => RuntimeHelpers.RunClassConstructor(typeof(MimicPlus.Debug).TypeHandle);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadMirage() => RuntimeHelpers.RunClassConstructor(typeof(global::Mirage.Domain.Directory).TypeHandle);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetMirageFolder(string dir) => global::Mirage.Domain.Directory.recordingDirectory = dir;

        // ------------------------------------------------------------ recordings

        private void MirageLine(string[] a)
        {
            PlayerControllerB pc = Player(a[0]);
            string dir = RecordingDir(pc);
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "line" + (++_recordings) + ".opus");
            File.WriteAllBytes(file, Record(a[1], a.Skip(2).ToArray()));
            Print(Stamp() + "mirage: " + pc.playerUsername + " recorded " + Path.GetFileName(file) + " (" + new FileInfo(file).Length + " bytes)");
        }

        /// <summary>An Ogg Opus recording: spoken words (espeak-ng) or a tone of SECONDS (sox), encoded by opusenc.</summary>
        public static byte[] Record(string kind, string[] words)
        {
            string tmp = Path.Combine(Path.GetTempPath(), "isolation-rec-" + Guid.NewGuid().ToString("N"));
            try
            {
                if (kind == "say") Tool("espeak-ng", "-w", tmp + ".wav", string.Join(" ", words));
                else if (kind == "tone") Tool("sox", "-n", "-r", "48000", "-b", "16", "-c", "1", tmp + ".wav", "synth", words[0], "sine", "300", "vol", "0.5");
                else throw new ScenarioException("a recording is 'say WORDS...' or 'tone SECONDS'");
                Tool("opusenc", "--quiet", "--bitrate", "24", tmp + ".wav", tmp + ".opus");
                return File.ReadAllBytes(tmp + ".opus");
            }
            finally
            {
                File.Delete(tmp + ".wav");
                File.Delete(tmp + ".opus");
            }
        }

        private static void Tool(string exe, params string[] args)
        {
            var psi = new ProcessStartInfo(exe) { RedirectStandardError = true, RedirectStandardOutput = true };
            foreach (string arg in args) psi.ArgumentList.Add(arg);
            using (Process p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEnd();
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new ScenarioException(exe + " failed: " + err.Trim());
            }
        }

        // ------------------------------------------------------------ Mimic+

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Mimic(string[] a)
        {
            switch (a[0])
            {
                case "card": MimicPlus.Debug.ShowCard(); break;
                case "radio": MimicPlus.RadioState.Playing = a[1] == "on"; break;
                case "consent":
                    PlayerControllerB pc = Player(a[1]);
                    string answer = a[2] == "clone" ? MimicPlus.Debug.RecordAndClone : a[2] == "record" ? MimicPlus.Debug.RecordOnly : MimicPlus.Debug.DontRecord;
                    MimicPlus.Debug.SetConsent(MimicPlus.Session.KeyOf(pc), pc.playerUsername, answer, pc == Round.localPlayerController);
                    break;
                case "line":
                    bool cloned = a[3] == "cloned";
                    MimicPlus.Debug.Record(MimicPlus.Session.KeyOf(Player(a[1])), MimicPlus.Session.KeyOf(Player(a[2])),
                        Record("say", a.Skip(cloned ? 4 : 3).ToArray()), cloned);
                    break;
                default: throw new ScenarioException("unknown mimic step '" + a[0] + "'");
            }
        }
    }
}
