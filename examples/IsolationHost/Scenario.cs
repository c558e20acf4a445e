/*
 * Runs the plug-in outside the game: the constructor routes BepInEx and Unity log lines into
 * Print, points the data path under the config folder and fills Commands. Run parses scenario text
 * line by line and dispatches each line to its handler. Failures come back as ScenarioException
 * tagged with the line. Order matters: config lines given before load are written into the .cfg
 * file and those after go to the live entry, and round must come before player, enemy and most
 * effect commands. Frame and RunFor advance time and can print Api figures on a watch interval.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IsolationHost
{
    /// <summary>
    /// Errors meant for the scenario author. Run passes them on unchanged and wraps any other
    /// exception in one that carries the line.
    /// </summary>
    public sealed class ScenarioException : Exception { public ScenarioException(string m) : base(m) { } }

    /// <summary>
    /// The host's part: loads the plug-in as the chainloader would, sets a round up from scenario
    /// commands, drives frames with advancing time and prints the plug-in's log lines and the Api
    /// figures. One command a line, words split on blanks, '#' starts a comment.
    /// Core commands (this file): config, load, cfg, round, player, enemy, set, move, face, land,
    /// orbit, leave, end, ambient, dnc, objects, run, frames, watch, api, gui, key, say.
    /// Other files add theirs to Commands in AddEffectCommands / AddVoiceCommands, and may use
    /// Named (objects by name for set/move), Player(name), Vec(args, i), Num(s) and Print(line).
    /// </summary>
    public partial class Scenario
    {
        /// <summary>
        /// Keys ignore case. Registering a name again replaces its handler.
        /// </summary>
        public readonly Dictionary<string, Action<string[]>> Commands = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Every line printed, for callers that read the run back.</summary>
        public readonly List<string> Output = new List<string>();
        /// <summary>Scene objects by scenario name: players, enemies, "round", "time", "rm", "sound".</summary>
        public readonly Dictionary<string, Component> Named = new Dictionary<string, Component>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Made absolute in the constructor, so later file paths do not depend on the working
        /// directory.
        /// </summary>
        public readonly string ConfigDir;
        /// <summary>
        /// Null until load. Config checks it to choose between writing the file and setting the
        /// live entry.
        /// </summary>
        public BaseUnityPlugin Plugin;
        /// <summary>
        /// Set by the round command. Most commands that touch the round fail before then.
        /// </summary>
        public StartOfRound Round;
        /// <summary>
        /// Seconds each Frame advances. RunFor divides by it.
        /// </summary>
        public float FrameTime = 0.05f;

        /// <summary>
        /// List order gives each player's client id.
        /// </summary>
        private readonly List<PlayerControllerB> _players = new List<PlayerControllerB>();
        /// <summary>
        /// Each entry holds "section", "key" and "value" joined by newlines, and WritePendingConfig
        /// splits them back apart.
        /// </summary>
        private readonly List<string> _pendingConfig = new List<string>();
        /// <summary>
        /// _watch is the print interval (0 means off) and _nextWatch the game time of the next
        /// print.
        /// </summary>
        private float _watch, _nextWatch;
        /// <summary>
        /// 1-based number of the line being run, used in error messages.
        /// </summary>
        private int _line;

        public Scenario(string configDir)
        {
            ConfigDir = Path.GetFullPath(configDir);
            // From here on, every BepInEx log line is printed with a time stamp.
            BepInEx.Logging.Logger.Listeners.Add(new Printer(this));
            UnityEngine.Debug.Logged += (level, msg) => Print(Stamp() + level + " Unity: " + msg);
            // The game data path sits under the config folder, inside Game/Game_Data.
            Application.dataPath = Path.Combine(ConfigDir, "Game", "Game_Data");
            // Core commands go in first, so the effect and voice parts can add to them or replace
            // them.
            AddCoreCommands();
            AddEffectCommands();
            AddVoiceCommands();
        }

        /// <summary>
        /// A partial method with no implementation is dropped by the compiler together with its
        /// call, so a build without that part still compiles.
        /// </summary>
        partial void AddEffectCommands();
        partial void AddVoiceCommands();

        private sealed class Printer : ILogListener
        {
            private readonly Scenario _s;
            public Printer(Scenario s) { _s = s; }
            /// <summary>
            /// Prints the level, the log source's name and the message.
            /// </summary>
            public void LogEvent(object sender, LogEventArgs e) => _s.Print(_s.Stamp() + e.Level + " " + e.Source.SourceName + ": " + e.Data);
        }

        /// <summary>
        /// The game time has two decimals and is padded to 7 characters: 3.5 becomes "[   3.50] ".
        /// </summary>
        public string Stamp() => "[" + Time.time.ToString("0.00", CultureInfo.InvariantCulture).PadLeft(7) + "] ";

        /// <summary>
        /// Output keeps the line as well as writing it to the console, so callers can check a run
        /// afterwards.
        /// </summary>
        public void Print(string line)
        {
            Output.Add(line);
            Console.WriteLine(line);
        }

        public void Run(IEnumerable<string> lines)
        {
            // Counting restarts on each Run.
            _line = 0;
            foreach (string raw in lines)
            {
                _line++;
                string text = raw;
                int hash = text.IndexOf('#');
                // '#' anywhere cuts the rest of the line.
                if (hash >= 0) text = text.Substring(0, hash);
                string[] words = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Blank and comment-only lines are skipped but still counted, so reported numbers
                // match the script.
                if (words.Length == 0) continue;
                // An unknown first word stops the run.
                if (!Commands.TryGetValue(words[0], out Action<string[]> cmd)) throw new ScenarioException("line " + _line + ": unknown command '" + words[0] + "'");
                // Handlers get only the arguments after the command word. A handler's own
                // ScenarioException already names the line. Any other exception, such as an index
                // past the arguments from a short "move X 1 2", becomes "line N (text): message".
                try { cmd(words.Skip(1).ToArray()); }
                catch (ScenarioException) { throw; }
                catch (Exception e) { throw new ScenarioException("line " + _line + " (" + text.Trim() + "): " + e.Message); }
            }
        }

        // ------------------------------------------------------------ helpers

        public static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        /// <summary>
        /// Reads three numbers starting at a[i], so "move A 1 2 3" uses Vec(a, 1) for the x, y and
        /// z at a[1..3].
        /// </summary>
        public static Vector3 Vec(string[] a, int i) => new Vector3(Num(a[i]), Num(a[i + 1]), Num(a[i + 2]));

        public PlayerControllerB Player(string name)
        {
            // The name must belong to a player. Another kind of object under that name counts as
            // missing.
            if (Named.TryGetValue(name, out Component c) && c is PlayerControllerB p) return p;
            throw new ScenarioException("line " + _line + ": no player '" + name + "'");
        }

        public T Get<T>(string name) where T : Component
        {
            // Fails both when the name is unknown and when the stored object is not a T.
            if (Named.TryGetValue(name, out Component c) && c is T t) return t;
            throw new ScenarioException("line " + _line + ": no " + typeof(T).Name + " '" + name + "'");
        }

        /// <summary>Sets a public field or property by name, converting the text (names of scene objects for object fields).</summary>
        public void SetMember(object target, string member, string value)
        {
            // Covers public instance and static members. Case is ignored below.
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            Type t = target.GetType();
            FieldInfo f = t.GetField(member, all | BindingFlags.IgnoreCase);
            // A property is looked up only when no field has that name.
            PropertyInfo p = f == null ? t.GetProperty(member, all | BindingFlags.IgnoreCase) : null;
            // Throws when the target has neither a field nor a property by that name.
            Type type = f?.FieldType ?? p?.PropertyType ?? throw new ScenarioException("line " + _line + ": " + t.Name + " has no member '" + member + "'");
            object v;
            // "none" gives null for reference types. A Component-typed member takes an object from
            // Named, an enum is parsed ignoring case, and anything else goes through Convert with
            // invariant culture, so "0.5" works for a float and "true" for a bool.
            if (value == "none" && !type.IsValueType) v = null;
            else if (typeof(Component).IsAssignableFrom(type)) v = Named.TryGetValue(value, out Component c) ? c : throw new ScenarioException("line " + _line + ": no object '" + value + "'");
            else if (type.IsEnum) v = Enum.Parse(type, value, true);
            else v = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            // Whichever of the field or the property was found receives the converted value.
            if (f != null) f.SetValue(target, v); else p.SetValue(target, v);
        }

        // ------------------------------------------------------------ core commands

        private void AddCoreCommands()
        {
            // config SECTION KEY VALUE...: before load the line goes into the .cfg file (as a user edits it), after load into the entry.
            Commands["config"] = a => Config(a[0], a[1], string.Join(" ", a.Skip(2)));
            // Pending config lines are written just before each plug-in component is added.
            Commands["load"] = a => Load();
            // Prints the plug-in's .cfg file as it is now on disk. It needs load first.
            Commands["cfg"] = a => { foreach (string l in File.ReadAllLines(Plugin.Config.ConfigFilePath)) Print(l); };
            // Each round command builds a new set of managers on a fresh "Systems" object.
            Commands["round"] = a => MakeRound();
            // player NAME x y z [inside] [local] [dead] [steam=ID]
            Commands["player"] = a => AddPlayer(a);
            // enemy ID TYPE x y z [outside]
            Commands["enemy"] = a => AddEnemy(a);
            // set NAME MEMBER VALUE: any public field or property of a named object
            Commands["set"] = a => SetMember(Named.TryGetValue(a[0], out Component c) ? c : throw new ScenarioException("line " + _line + ": no object '" + a[0] + "'"), a[1], string.Join(" ", a.Skip(2)));
            // Moves the whole game object of any named component.
            Commands["move"] = a => Get<Component>(a[0]).transform.position = Vec(a, 1);
            // Sets yaw only. Pitch and roll become zero.
            Commands["face"] = a => Get<Component>(a[0]).transform.rotation = Quaternion.Euler(0f, Num(a[1]), 0f);
            Commands["land"] = a => { Round.inShipPhase = false; TimeOfDay.Instance.currentDayTimeStarted = true; };
            // Returns to orbit and clears the leaving state and the leave alert, so a later land
            // starts fresh.
            Commands["orbit"] = a => { Round.inShipPhase = true; Round.shipIsLeaving = false; TimeOfDay.Instance.currentDayTimeStarted = false; TimeOfDay.Instance.shipLeavingAlertCalled = false; };
            Commands["leave"] = a => Round.shipIsLeaving = true;
            Commands["end"] = a => TimeOfDay.Instance.currentDayTimeStarted = false;
            Commands["ambient"] = a => SoundManager.Instance.PlayAmbientSound();
            // dnc install (before load, as the chainloader loads every plug-in at start) | dnc on | dnc off
            Commands["dnc"] = a => Dnc(a[0]);
            // Seconds are turned into whole frames by RunFor.
            Commands["run"] = a => RunFor(Num(a[0]));
            // Takes a frame count, parsed as an integer.
            Commands["frames"] = a => { for (int i = int.Parse(a[0]); i > 0; i--) Frame(); };
            // watch SECONDS: print the Api figures every so often while running (0 stops)
            Commands["watch"] = a => { _watch = Num(a[0]); _nextWatch = Time.time; };
            Commands["api"] = a => Api(a);
            Commands["gui"] = a => { foreach (string d in GUI.Drawn) Print(Stamp() + "gui " + d); };
            // The key name is parsed ignoring case.
            Commands["key"] = a => Event.Key((KeyCode)Enum.Parse(typeof(KeyCode), a[0], true));
            Commands["say"] = a => Print(Stamp() + string.Join(" ", a));
            // Lists every live behaviour with its type, object name and enabled state.
            Commands["objects"] = a =>
            {
                foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
                    Print(Stamp() + "object " + b.GetType().FullName + " on '" + b.gameObject.name + "' enabled=" + b.enabled);
            };
        }

        private void Config(string section, string key, string value)
        {
            // Before load the line is queued for the file, just as a hand edit would reach the
            // plug-in.
            if (Plugin == null) { _pendingConfig.Add(section + "\n" + key + "\n" + value); return; }
            // After load the value goes in as its text form, so it is parsed the same way as a
            // value read from the file.
            Plugin.Config[new ConfigDefinition(section, key)].SetSerializedValue(value);
        }

        /// <summary>Writes the pending lines into the .cfg file, in their sections, replacing lines of the same key.</summary>
        private void WritePendingConfig(string path)
        {
            // With nothing queued the file is left untouched, even if it does not exist.
            if (_pendingConfig.Count == 0) return;
            var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            foreach (string p in _pendingConfig)
            {
                string[] sk = p.Split('\n');
                // Sections are matched on the trimmed header line.
                int sec = lines.FindIndex(l => l.Trim() == "[" + sk[0] + "]");
                // A missing section gets its header added at the end of the file.
                if (sec < 0) { lines.Add("[" + sk[0] + "]"); sec = lines.Count - 1; }
                // The section ends at the next header, or at the end of the file.
                int end = lines.FindIndex(sec + 1, l => l.TrimStart().StartsWith("["));
                if (end < 0) end = lines.Count;
                // Only lines inside the section are searched, and comment lines are skipped. For
                // "[General]", "# Volume = 1", "Volume = 1", the third line is the one that
                // becomes "Volume = 0.5".
                int at = lines.FindIndex(sec + 1, end - sec - 1, l => l.Split('=')[0].Trim() == sk[1] && !l.TrimStart().StartsWith("#"));
                // A key not yet present is inserted right under the header.
                if (at >= 0) lines[at] = sk[1] + " = " + sk[2]; else lines.Insert(sec + 1, sk[1] + " = " + sk[2]);
            }
            // The queue is emptied after the first file, so when several plug-in types are found
            // only the first one's .cfg receives the lines.
            _pendingConfig.Clear();
            File.WriteAllLines(path, lines);
        }

        /// <summary>As the chainloader: config path set, every BaseUnityPlugin type with BepInPlugin added to one kept game object.</summary>
        private void Load()
        {
            // BepInEx resolves config files against this folder from here on.
            Paths.ConfigPath = ConfigDir;
            Directory.CreateDirectory(ConfigDir);
            Assembly asm = typeof(Isolation.Api).Assembly;
            var manager = new GameObject("BepInEx_Manager");
            // The manager object is kept when scenes change, as the real loader's object is.
            Object.DontDestroyOnLoad(manager);
            // Only concrete plug-in types from the assembly that holds Isolation.Api are
            // considered.
            foreach (Type t in asm.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var meta = t.GetCustomAttribute<BepInPlugin>();
                // Types without BepInPlugin are skipped.
                if (meta == null) continue;
                // Written before the component is added, so when the plug-in binds its config it
                // reads the edited file.
                WritePendingConfig(Path.Combine(ConfigDir, meta.GUID + ".cfg"));
                Print(Stamp() + "Loading [" + meta.Name + " " + meta.Version + "]");
                // With several plug-ins, Plugin ends up as the last one added.
                Plugin = (BaseUnityPlugin)manager.AddComponent(t);
            }
        }

        private void MakeRound()
        {
            var go = new GameObject("Systems");
            Round = go.AddComponent<StartOfRound>();
            // These four names are how set and move reach the managers.
            Named["round"] = Round;
            Named["time"] = go.AddComponent<TimeOfDay>();
            Named["rm"] = go.AddComponent<RoundManager>();
            Named["sound"] = go.AddComponent<SoundManager>();
            // Marks the level as already generated.
            RoundManager.Instance.dungeonCompletedGenerating = true;
        }

        private void AddPlayer(string[] a)
        {
            var go = new GameObject("Player " + a[0]);
            // Kept inactive while it is built, so Unity runs the controller's Awake and OnEnable
            // only at SetActive(true), after the fields are filled.
            go.SetActive(false);
            var pc = go.AddComponent<PlayerControllerB>();
            pc.playerUsername = a[0];
            pc.isPlayerControlled = true;
            // Ids follow the order players are added: the first is 0.
            pc.playerClientId = pc.actualClientId = (ulong)_players.Count;
            go.transform.position = Vec(a, 1);
            var cam = new GameObject("Camera");
            cam.transform.SetParent(go.transform, false);
            cam.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            pc.gameplayCamera = cam.AddComponent<Camera>();
            var tag = new GameObject("UsernameBillboard");
            tag.transform.SetParent(go.transform, false);
            tag.transform.localPosition = new Vector3(0f, 2.2f, 0f);
            pc.usernameBillboard = tag.transform;
            pc.movementAudio = go.AddComponent<AudioSource>();
            // Flags follow the name and three coordinates. Unknown flags are ignored.
            foreach (string flag in a.Skip(4))
            {
                if (flag == "inside") pc.isInsideFactory = true;
                else if (flag == "dead") { pc.isPlayerDead = true; pc.isPlayerControlled = false; }
                else if (flag.StartsWith("steam=")) pc.playerSteamId = ulong.Parse(flag.Substring(6));
                else if (flag == "local")
                {
                    // Needs the round command first.
                    Round.localPlayerController = pc;
                    pc.quickMenuManager = go.AddComponent<QuickMenuManager>();
                    Camera.main = pc.gameplayCamera;
                }
            }
            // The controller's Awake and OnEnable run here, with the camera, billboard, audio and
            // flags already in place.
            go.SetActive(true);
            _players.Add(pc);
            Named[a[0]] = pc;
            Round.allPlayerScripts = _players.ToArray();
            // Other players are counted without the first: two players give 1.
            Round.connectedPlayersAmount = _players.Count - 1;
        }

        private void AddEnemy(string[] a)
        {
            // The name is looked up in the assembly that defines EnemyAI and must be the full type
            // name.
            Type t = typeof(EnemyAI).Assembly.GetType(a[1]);
            if (t == null || !typeof(EnemyAI).IsAssignableFrom(t)) throw new ScenarioException("line " + _line + ": no enemy type '" + a[1] + "'");
            var go = new GameObject(a[1] + " " + a[0]);
            var e = (EnemyAI)go.AddComponent(t);
            // The coordinates follow the ID and type, at a[2..4].
            go.transform.position = Vec(a, 2);
            e.isOutside = a.Contains("outside");
            // Stored under the ID, not the type, so set and move use the ID.
            Named[a[0]] = e;
            // Adding to SpawnedEnemies is what registers the enemy with the round.
            RoundManager.Instance.SpawnedEnemies.Add(e);
        }

        /// <summary>
        /// "on" and "off" call Begin and End with the key "scenario". "install" only touches the
        /// type so its assembly is loaded and named.
        /// </summary>
        private void Dnc(string what)
        {
            // Touching the stand-in loads its assembly, as an installed DefinitelyNotCheats would be.
            if (what == "on") DefinitelyNotCheats.FxRunner.Begin("scenario");
            else if (what == "off") DefinitelyNotCheats.FxRunner.End("scenario");
            else if (what == "install") Print(Stamp() + "installed " + typeof(DefinitelyNotCheats.FxRunner).Assembly.GetName().Name);
            else throw new ScenarioException("line " + _line + ": dnc install|on|off");
        }

        // ------------------------------------------------------------ frames

        /// <summary>One frame: Update and LateUpdate on every behaviour, then a repaint OnGUI pass.</summary>
        public void Frame()
        {
            // Advances game time by FrameTime and runs Update and LateUpdate.
            EngineLoop.Frame(FrameTime);
            // Only the last frame's GUI drawing stays in GUI.Drawn for the gui command.
            GUI.Drawn.Clear();
            Event.current = null;
            EngineLoop.Gui();
            // The 1e-4 margin absorbs float drift: after 20 frames of 0.05, Time.time can land
            // just under 1.0. Adding the interval to the planned time, not to the current time,
            // keeps prints on a fixed schedule.
            if (_watch > 0f && Time.time + 1e-4f >= _nextWatch) { _nextWatch += _watch; Api(new[] { "show" }); }
        }

        public void RunFor(float seconds)
        {
            // Rounded to whole frames: 1 second at 0.05 is 20 frames and 0.07 seconds is 1.
            int n = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < n; i++) Frame();
        }

        // ------------------------------------------------------------ Api

        /// <summary>api [show | effects | trigger ID [unforced] [ignoredanger] | add N | suppress S]</summary>
        private void Api(string[] a)
        {
            // With no argument, "api" shows the figures.
            string what = a.Length > 0 ? a[0] : "show";
            switch (what)
            {
                case "show":
                    Print(Stamp() + "api ApiVersion=" + Isolation.Api.ApiVersion + " Available=" + Isolation.Api.Available
                        + " Level=" + Isolation.Api.Level.ToString("0.0", CultureInfo.InvariantCulture) + " Tier=" + Isolation.Api.Tier
                        + " VoicePromptOpen=" + Isolation.Api.VoicePromptOpen + " VoiceSharing=\"" + Isolation.Api.VoiceSharing + "\"");
                    break;
                case "effects":
                    Print(Stamp() + "api Effects=" + string.Join(",", Isolation.Api.Effects()));
                    break;
                case "trigger":
                    // The trigger is forced unless "unforced" is given. Its result text is printed
                    // in quotes.
                    string r = Isolation.Api.Trigger(a[1], !a.Contains("unforced"), a.Contains("ignoredanger"));
                    Print(Stamp() + "api Trigger " + a[1] + " -> \"" + r + "\"");
                    break;
                case "add": Isolation.Api.AddLevel(Num(a[1])); break;
                case "suppress": Isolation.Api.Suppress(Num(a[1])); break;
                // Any other word stops the run with this error.
                default: throw new ScenarioException("line " + _line + ": unknown api call '" + what + "'");
            }
        }
    }
}
