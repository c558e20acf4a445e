/*
 * Plays one clip through a FakeSource that Fx.Acquire creates at a given position from a template
 * AudioSource. Each subclass picks the clip, template and position in Start and then calls Play.
 * Play records how long the clip will last. Frame releases the source when that time has passed,
 * or when the source is silent without fading. Stop fades the source out and shortens that
 * lifetime. The three sealed subclasses play a dropped item's sound, the copied teammate's item
 * sound, or a nearby door's open/close sound.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace Isolation
{
    // A single clip played on a source copied from one of the game's own AudioSources.
    abstract class OneShotEffect : Effect
    {
        protected FakeSource Src;
        private float _len;

        /// <summary>
        /// This reads C.MixerFallback, so C must already be set. Each Start below assigns C before
        /// it calls Play.
        /// </summary>
        protected bool Play(Vector3 pos, AudioSource template, AudioClip clip, float volume)
        {
            Src = Fx.Acquire(pos, template, C.MixerFallback);
            if (Src == null) return false;
            Src.Src.PlayOneShot(clip, volume);
            // The lifetime is the clip length divided by the absolute pitch, with the pitch
            // clamped at 0.1, plus 0.25 s of slack. A 2 s clip at pitch 0.8 gives 2.5 + 0.25 =
            // 2.75 s.
            _len = clip.length / Mathf.Max(0.1f, Mathf.Abs(Src.Src.pitch)) + 0.25f;
            return true;
        }

        public override void Frame(float dt)
        {
            T += dt;
            // Besides running out of time, the effect also ends early when its source is at zero
            // volume and is not fading.
            if (Src == null || T >= _len || (!Src.Fading && Src.Src != null && Src.Src.volume <= 0f))
            {
                Cleanup();
                Done = true;
            }
        }

        public override void Stop(float fade)
        {
            if (Src == null) { Done = true; return; }
            Src.FadeOut(fade);
            // Min only ever shortens the lifetime: it ends 0.05 s after the fade, or sooner if the
            // clip would finish first.
            _len = Mathf.Min(_len, T + fade + 0.05f);
        }

        public override void Cleanup()
        {
            Fx.Release(Src);
            // Clearing the field makes a later Frame take its Src == null branch and end the
            // effect.
            Src = null;
        }
    }

    // A random dropped item's sound at an unseen node.
    sealed class ItemDropEffect : OneShotEffect
    {
        public override string Start(Ctx c)
        {
            C = c;
            // The sound is chosen before the location, so a missing clip is reported even when a
            // hidden spot exists.
            if (!PickClip(c, out AudioClip clip, out AudioSource template)) return "no drop sound";
            // This query sets no angle limits, only distance and the hidden requirement.
            var q = new Fx.Query { MinDist = 8f, MaxDist = 18f, Hidden = true, SightHeight = 0.3f };
            if (!Fx.TryNodePoint(c.Local, c.Cam, q, out Vector3 p)) return "no hidden spot";
            return Play(p, template, clip, 1f) ? "" : "no audio source";
        }

        // Prefer the teammate's carried items with a drop sound, then scrap with
        // one, then any item type with one.
        private static bool PickClip(Ctx c, out AudioClip clip, out AudioSource template)
        {
            clip = null; template = null;
            var pool = new System.Collections.Generic.List<GrabbableObject>();
            if (c.Copy != null && c.Copy.ItemSlots != null)
                foreach (var it in c.Copy.ItemSlots)
                    if (it != null && it.itemProperties != null && it.itemProperties.dropSFX != null) pool.Add(it);
            // The level's scrap with drop sounds is used only when the teammate carries no
            // qualifying item.
            if (pool.Count == 0) pool.AddRange(LevelCache.ScrapWithDrop);
            pool.RemoveAll(o => o == null);
            if (pool.Count > 0)
            {
                var it = pool[Fx.Rng.Next(pool.Count)];
                clip = it.itemProperties.dropSFX;
                // The item may have no AudioSource. In that case the typical scrap source below is
                // used as the template.
                template = it.GetComponent<AudioSource>();
            }
            else
            {
                // This is the last fallback: any item type with a drop sound, using the
                // AudioSource on its spawn prefab.
                var items = LevelCache.ItemsWithDrop();
                if (items.Count == 0) return false;
                var it = items[Fx.Rng.Next(items.Count)];
                clip = it.dropSFX;
                template = it.spawnPrefab != null ? it.spawnPrefab.GetComponent<AudioSource>() : null;
            }
            if (template == null) template = LevelCache.TypicalScrapSource();
            return clip != null;
        }
    }

    // A sound of the copied teammate's carried item at a hidden node 10-20 m away.
    sealed class FriendItemEffect : OneShotEffect
    {
        // A random carried item with a pocket or grab sound.
        private static GrabbableObject PickItem(PlayerControllerB p)
        {
            if (p == null || p.ItemSlots == null) return null;
            var pool = new System.Collections.Generic.List<GrabbableObject>();
            foreach (var it in p.ItemSlots)
            {
                if (it == null || it.itemProperties == null) continue;
                // Items with neither a pocket sound nor a grab sound are never picked.
                if (it.itemProperties.pocketSFX != null || it.itemProperties.grabSFX != null) pool.Add(it);
            }
            return pool.Count > 0 ? pool[Fx.Rng.Next(pool.Count)] : null;
        }

        /// <summary>
        /// This random pick only tests that a candidate exists. Start makes its own pick, which may
        /// be a different item.
        /// </summary>
        public override string Precheck(Ctx c) =>
            PickItem(c.Copy) == null ? "teammate carries nothing" : "";

        public override string Start(Ctx c)
        {
            C = c;
            var item = PickItem(c.Copy);
            if (item == null) return "teammate carries nothing";
            // The pocket sound is used when the item has one, otherwise the grab sound.
            var clip = item.itemProperties.pocketSFX != null ? item.itemProperties.pocketSFX : item.itemProperties.grabSFX;

            var q = new Fx.Query { MinDist = 10f, MaxDist = 20f, Hidden = true, SightHeight = 1f };
            if (!Fx.TryNodePoint(c.Local, c.Cam, q, out Vector3 p)) return "no hidden spot";
            // The sound plays 1.1 m above the chosen node point.
            return Play(p + Vector3.up * 1.1f, item.GetComponent<AudioSource>(), clip, 1f) ? "" : "no audio source";
        }
    }

    // A door's open/close sound from an unlocked door 8-20 m away that the
    // player can't see.
    sealed class DoorEffect : OneShotEffect
    {
        public override string Precheck(Ctx c) => LevelCache.Doors.Count > 0 ? "" : "no doors";

        public override string Start(Ctx c)
        {
            C = c;
            var me = c.Local.transform.position;

            var cand = new System.Collections.Generic.List<DoorLock>(); // unlocked, unhaunted doors 8-20 m away
            foreach (var dl in LevelCache.Doors)
            {
                if (dl == null || !dl.isActiveAndEnabled || dl.isLocked || LevelCache.IsHaunted(dl))
                {
                    continue;
                }
                float d = Vector3.Distance(dl.transform.position, me);
                if (d < 8f || d > 20f) continue;
                cand.Add(dl);
            }

            var eye = c.Cam.transform.position;
            // Each try removes its door from the list, so no door is tried twice and the loop
            // stops after 12 tries or when the list is empty.
            for (int tries = 0; tries < 12 && cand.Count > 0; tries++)
            {
                int ix = Fx.Rng.Next(cand.Count);
                var dl = cand[ix];
                cand.RemoveAt(ix);

                var trig = dl.GetComponent<AnimatedObjectTrigger>();
                if (trig == null || trig.thisAudioSource == null) continue;
                // The clip comes from the array opposite the trigger's current boolValue: when
                // boolValue is true the false-state clips are used, and when false the true-state
                // clips.
                var pool = trig.boolValue ? trig.boolFalseAudios : trig.boolTrueAudios;
                if (pool == null || pool.Length == 0) continue;
                var clip = pool[Fx.Rng.Next(pool.Length)];
                if (clip == null) continue;
                var p = dl.transform.position;
                // Doors more than 4 m above or below the player are skipped, as are doors that
                // fail Fx.PassesCommonRules.
                if (Mathf.Abs(p.y - me.y) > 4f || !Fx.PassesCommonRules(p, c.Local, false)) continue;

                // Hidden: something blocks the line of sight at least 1.5 m short
                // of the door.
                var head = p + Vector3.up;
                // The ray runs from the camera to 1 m above the door. A clear line skips the door,
                // and so does a hit within 1.5 m of that point. A hit 3 m short of the door would
                // pass, but one 1 m short would not.
                if (!Physics.Linecast(eye, head, out var hit, Fx.SightMask(), QueryTriggerInteraction.Ignore) ||
                    Vector3.Distance(hit.point, head) < 1.5f) continue;

                // The door's own clip, played from a copy of the door's audio source.
                return Play(trig.thisAudioSource.transform.position, trig.thisAudioSource, clip, 1f) ? "" : "no audio source";
            }
            return "no hidden door";
        }
    }
}
