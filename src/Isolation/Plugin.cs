/*
 * Plugin entry point for BepInEx. Awake binds the configuration and patches
 * SoundManager.PlayAmbientSound(bool, bool) with a postfix. The postfix stamps the current time
 * into Runner.AmbientSoundAt. Awake then creates a hidden, persistent GameObject that hosts Runner
 * and VoicePrompt. Any exception during startup is logged, and the plugin stays inactive for the
 * session.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace Isolation {
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("talvotor.mimicplus", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin {
        public const string Guid = "talvotor.isolation";
        public const string Name = "Isolation";
        public const string Version = "1.0.2";

        internal static ManualLogSource Log;
        private static readonly HashSet<string> Warned = new HashSet<string>();

        private static bool _started;

        private void Awake() {
            Log = Logger;
            // The flag is static, so a second Awake from another instance only refreshes Log. It
            // does not patch again or create a second runner.
            if (_started) return;
            _started = true;
            try {
                Cfg.Bind(Config);
                var harmony = new Harmony(Guid);
                Patch(harmony, AccessTools.Method(typeof(SoundManager), "PlayAmbientSound", new System.Type[] { typeof(bool), typeof(bool) }),
                    "AfterAmbientSound", "ambient-sound back-off");

                var go = new UnityEngine.GameObject("IsolationRunner");
                // HideAndDontSave together with DontDestroyOnLoad keeps the runner alive across
                // scene loads and out of the scene hierarchy.
                go.hideFlags = UnityEngine.HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(go);
                go.AddComponent<Runner>();
                go.AddComponent<VoicePrompt>();
                Logger.LogInfo(Name + " " + Version + " loaded. Enabled=" + Cfg.Enabled.Value);
            } catch (System.Exception ex) {
                Logger.LogError(Name + " failed to start and is inactive this session: " + ex);
            }
        }

        private void Patch(Harmony h, System.Reflection.MethodInfo target, string postfix, string feature) {
            // A missing or unpatchable target turns off only the named feature. Startup continues.
            if (target == null) { Logger.LogWarning("Hook target missing; " + feature + " is off."); return; }
            try { h.Patch(target, postfix: new HarmonyMethod(typeof(Hooks), postfix)); }
            catch (System.Exception ex) { Logger.LogWarning("Couldn't hook " + target.Name + "; " + feature + " is off: " + ex.Message); }
        }

        /// <summary>
        /// Each key logs at most once per session, because HashSet.Add returns false for a key
        /// already present. Any exception is swallowed.
        /// </summary>
        internal static void Warn(string key, string msg) { try { if (Warned.Add(key) && Log != null) Log.LogWarning(msg); } catch { } }
        /// <summary>
        /// Writes only when the LogEffects setting exists and is on.
        /// </summary>
        internal static void Debug(string msg) { try { if (Cfg.LogEffects != null && Cfg.LogEffects.Value && Log != null) Log.LogDebug(msg); } catch { } }
    }

    internal static class Hooks {
        /// <summary>
        /// Runs after PlayAmbientSound returns and records the time of that call.
        /// </summary>
        internal static void AfterAmbientSound() { try { Runner.AmbientSoundAt = UnityEngine.Time.time; } catch { } }
    }
}
