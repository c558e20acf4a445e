/*
 * Shows Isolation's voice-sharing question as a full-screen IMGUI dialog, plus a pause-menu button
 * that reopens it. Each frame Update ticks VoiceShare, then either polices an open dialog through
 * KeepOpen or feeds the player's situation into a PromptGate, which alone decides when an
 * automatic prompt opens. Open takes the local player's movement and cursor, and Close hands them
 * back. Every way out, whether a button, Esc, another menu taking over or a handled error, goes
 * through Close, and Answer then passes the reply to VoiceShare.Choose. OnGUI draws either the
 * dialog or the pause button on a screen scaled to 1080 units high.
 */
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Isolation
{
    // Isolation's voice-sharing prompt. This class only draws the question and hands the player's
    // reply to VoiceShare, which records it.
    internal sealed class VoicePrompt : MonoBehaviour
    {
        /// <summary>
        /// True exactly while the dialog is up: set in Open, cleared in Close.
        /// </summary>
        internal static bool Showing;

        /// <summary>
        /// The gate must be told Closed() after each opening, or it stays in its Open phase and
        /// never fires again.
        /// </summary>
        private readonly PromptGate _gate = new PromptGate();
        private bool _open;
        /// <summary>
        /// Set when the player opened the dialog from the pause menu; such a dialog is not closed
        /// for leaving orbit.
        /// </summary>
        private bool _manual;
        /// <summary>
        /// The player's disableMoveInput before Open, restored in Close rather than forced back to
        /// false.
        /// </summary>
        private bool _prevMoveDisabled;
        private PlayerControllerB _pc;

        private GUIStyle _title, _body, _btn, _small, _box;
        private Vector2 _scroll;
        private string _mimicNote;
        /// <summary>
        /// Counts handled exceptions from both Update and OnGUI; at 20 both stop doing anything,
        /// and nothing here resets it.
        /// </summary>
        private int _errors;

        private void Update()
        {
            if (_errors >= 20)
            {
                return;
            }

            try
            {
                // Ticks before the open check, so VoiceShare keeps running while the dialog is up.
                VoiceShare.Tick();
                if (_open)
                {
                    KeepOpen();
                    return;
                }

                var sor = StartOfRound.Instance;
                var pc = sor != null ? sor.localPlayerController : null;

                bool want = Cfg.Enabled.Value && VoiceShare.NeedPrompt;
                // Order matters: InOrbit rejects a null StartOfRound before OthersPresent reads
                // its player list.
                bool eligible = want && InGame() && InOrbit(sor) && Free(pc) && OthersPresent(sor, pc);

                // Without Mimic its card is known to be closed (false); with Mimic the bridge may
                // return null, which makes the gate use its longer fallback wait.
                bool? mimicOpen = MimicBridge.Present ? MimicBridge.ConsentPromptOpen() : false;

                // Real time since startup keeps the settle waits in real seconds even if the
                // game's time scale changes.
                if (_gate.Update(Time.realtimeSinceStartup, want, eligible, MimicBridge.Present, mimicOpen))
                {
                    Open(manual: false);
                }
            }
            catch (System.Exception ex)
            {
                _errors++;
                Plugin.Warn("prompt-update", "Isolation voice prompt error (handled): " + ex.Message);
                // Closing hands back the player's input and cursor so a failing frame cannot leave
                // them locked.
                if (_open)
                {
                    try { Close(); } catch { }
                }
            }
        }

        // ---- eligibility ----

        private static bool InGame()
        {
            var nm = NetworkManager.Singleton;
            // True while a network session runs, as host or client.
            return nm != null && nm.IsListening;
        }

        private static bool InOrbit(StartOfRound sor)
        {
            return sor != null && sor.inShipPhase && !sor.shipIsLeaving && !sor.newGameIsLoading;
        }

        // Only put up a dialog when nothing else is open: never over the terminal, the pause menu,
        // a special menu, chat, or death.
        internal static bool Free(PlayerControllerB pc)
        {
            // A missing quickMenuManager counts as busy, not free.
            return pc != null && pc.isPlayerControlled && !pc.isPlayerDead
                   && !pc.isTypingChat && !pc.inTerminalMenu && !pc.inSpecialMenu
                   && pc.quickMenuManager != null && !pc.quickMenuManager.isMenuOpen;
        }

        private static bool OthersPresent(StartOfRound sor, PlayerControllerB local)
        {
            // sor is non-null here only because the caller checks InOrbit first.
            var all = sor.allPlayerScripts;
            if (all == null)
            {
                return false;
            }
            foreach (var other in all)
            {
                if (other != null && other != local && other.isPlayerControlled)
                {
                    return true;
                }
            }

            return false;
        }

        // ---- open / close ----

        private void Open(bool manual)
        {
            var sor = StartOfRound.Instance;
            _pc = sor != null ? sor.localPlayerController : null;
            // No local player: tell the gate it closed so it returns to Idle and can fire again
            // later.
            if (_pc == null)
            {
                _gate.Closed();
                return;
            }

            _open = true;
            _manual = manual;
            _scroll = Vector2.zero;
            // Mimic's note is read once per opening, not every frame.
            _mimicNote = MimicBridge.Present ? ShareText.MimicNote(MimicBridge.MyConsent()) : null;

            _prevMoveDisabled = _pc.disableMoveInput;
            // KeepOpen watches this flag: once other code clears it, the dialog answers No.
            _pc.inSpecialMenu = true;       // marks the player as occupied
            _pc.disableMoveInput = true;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Showing = true;
        }

        // Re-assert our locks every frame so the game's own code cannot turn the dialog into a dead screen.
        private void KeepOpen()
        {
            var sor = StartOfRound.Instance;
            // The dialog closes without an answer when the session ends, the player dies, or, for
            // an automatic dialog only, orbit is left.
            if (!InGame() || sor == null || (!_manual && !InOrbit(sor)) || _pc == null || _pc.isPlayerDead)
            {
                Close();
                return;
            }

            // An open pause menu counts as a takeover too.
            if (!_pc.inSpecialMenu || (_pc.quickMenuManager != null && _pc.quickMenuManager.isMenuOpen))
            {
                // Some other dialog took over: step back with a No.
                Answer(ShareAnswer.No);
                return;
            }

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        private void Close()
        {
            if (_pc != null)
            {
                _pc.inSpecialMenu = false;
                _pc.disableMoveInput = _prevMoveDisabled;
                // The cursor stays free while the pause menu is open.
                if (_pc.quickMenuManager == null || !_pc.quickMenuManager.isMenuOpen)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
            }

            _open = false;
            _pc = null;
            Showing = false;
            // Resets the gate to Idle; whether it prompts again depends on NeedPrompt.
            _gate.Closed();
        }

        private void Answer(ShareAnswer a)
        {
            // Closing first means input is handed back even if recording the answer throws.
            Close();
            VoiceShare.Choose(a);
        }

        // ---- drawing ----

        private void Styles()
        {
            // Built lazily inside OnGUI, since GUI.skin can only be used during GUI calls.
            if (_title != null)
            {
                return;
            }

            _title = new GUIStyle(GUI.skin.label) { fontSize = 24, wordWrap = true, richText = true };
            _body = new GUIStyle(GUI.skin.label) { fontSize = 17, wordWrap = true, richText = false };
            _small = new GUIStyle(GUI.skin.label) { fontSize = 14, wordWrap = true, richText = false };
            _btn = new GUIStyle(GUI.skin.button) { fontSize = 18, wordWrap = true, padding = new RectOffset(12, 12, 10, 10) };

            // A 1x1 near-black, almost opaque texture, the backdrop for both the full-screen dim
            // and the dialog box.
            var tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, new Color(0.05f, 0.05f, 0.06f, 0.96f));
            tex.Apply();
            _box = new GUIStyle(GUI.skin.box);
            _box.normal.background = tex;
        }

        private void OnGUI()
        {
            if (_errors >= 20)
            {
                return;
            }

            // Nothing to draw unless the dialog is open or the pause menu could show its button.
            if (!_open && !PauseMenuOpen())
            {
                return;
            }

            try
            {
                Styles();

                // draw on a virtual screen 1080 units high
                float s = Mathf.Max(0.6f, Screen.height / 1080f);
                var prev = GUI.matrix;
                // Example: at 2560x1440, s is 1.333 and the virtual screen is 1920x1080; below 648
                // pixels high, s stays 0.6, so the virtual screen is taller than 1080.
                GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(s, s, 1f));
                float w = Screen.width / s;
                float h = Screen.height / s;

                if (_open)
                {
                    DrawPrompt(w, h);
                }
                else
                {
                    DrawPauseButton(w);
                }

                GUI.matrix = prev;
            }
            catch (System.Exception ex)
            {
                _errors++;
                Plugin.Warn("prompt-gui", "Isolation voice prompt drawing error (handled): " + ex.Message);
            }
        }

        private static bool PauseMenuOpen()
        {
            var sor = StartOfRound.Instance;
            var pc = sor != null ? sor.localPlayerController : null;
            return pc != null && pc.quickMenuManager != null && pc.quickMenuManager.isMenuOpen;
        }

        private void DrawPrompt(float w, float h)
        {
            Event e = Event.current;
            // Esc is read before anything is drawn and consumed with Use so nothing else acts on
            // it; it means No.
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                e.Use();
                Answer(ShareAnswer.No);
                return;
            }

            // A full-screen box dims everything behind the dialog.
            GUI.Box(new Rect(0, 0, w, h), GUIContent.none, _box);

            // At most 860x560, with at least 40 units of margin on each side; on a 1920-wide
            // virtual screen the box starts at x 530.
            float boxW = Mathf.Min(860f, w - 80f);
            float boxH = Mathf.Min(560f, h - 80f);
            GUILayout.BeginArea(new Rect((w - boxW) / 2f, (h - boxH) / 2f, boxW, boxH), _box);
            GUILayout.Space(10f);
            GUILayout.Label("<b>" + ShareText.Title + "</b>", _title);
            GUILayout.Space(8f);

            _scroll = GUILayout.BeginScrollView(_scroll, GUILayout.ExpandHeight(true));
            // The wording follows the current text version, the same version Choose stamps on the
            // answer.
            GUILayout.Label(ShareText.Body(VoiceShare.State.TextVersion), _body);
            if (_mimicNote != null)
            {
                GUILayout.Space(6f);
                GUILayout.Label(_mimicNote, _small);
            }
            GUILayout.EndScrollView();

            GUILayout.Space(10f);
            // IMGUI buttons return true only on the click event, so a click gives at most one
            // answer.
            if (GUILayout.Button(ShareText.BtnAllow, _btn))
            {
                Answer(ShareAnswer.Yes);
            }
            else if (GUILayout.Button(ShareText.BtnNo, _btn))
            {
                Answer(ShareAnswer.No);
            }
            else
            {
                // Record is null once the answer is back to Ask, so then only the Esc hint shows.
                var rec = VoiceShare.State.Record;
                GUILayout.Label((rec != null ? "Current answer: " + ShareRules.Describe(rec.Answer) + ". " : "") +
                                "Esc = don't share.", _small);
            }

            GUILayout.EndArea();
        }

        /// <summary>
        /// Like ShareRules.Describe, but Ask reads just "not answered".
        /// </summary>
        private static string Short(ShareAnswer a)
        {
            switch (a)
            {
                case ShareAnswer.Yes: return "shared";
                case ShareAnswer.No: return "not shared";
                default: return "not answered";
            }
        }

        private void DrawPauseButton(float w)
        {
            if (!InGame() || !Cfg.Enabled.Value)
            {
                return;
            }

            var sor = StartOfRound.Instance;
            var pc = sor != null ? sor.localPlayerController : null;
            if (pc == null || pc.quickMenuManager == null || !pc.quickMenuManager.isMenuOpen)
            {
                return;
            }

            // Top-right: 310 wide with a 20-unit right margin, 72 below the top. It shows
            // Effective, so an answer given to older text reads as not answered.
            if (GUI.Button(new Rect(w - 330f, 72f, 310f, 44f), "Isolation voice: " + Short(VoiceShare.Effective), _btn))
            {
                // The pause menu is closed first because KeepOpen answers No whenever it finds
                // that menu open.
                try { pc.quickMenuManager.CloseQuickMenu(); } catch { }
                Open(manual: true);
            }
        }
    }
}
