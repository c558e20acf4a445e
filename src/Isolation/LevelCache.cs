using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Isolation;

/// <summary>
/// Once per level load: the doors, the scrap, the breaker — the things flickers and stutters have to check in on.
/// </summary>
internal static class LevelCache
{
    public static readonly List<DoorLock> Doors = new List<DoorLock>();
    public static readonly List<GrabbableObject> ScrapWithDrop = new List<GrabbableObject>();
    public static BreakerBox Breaker;
    private static readonly Dictionary<Animator, int> Params = new Dictionary<Animator, int>(); // bit0 Flicker, bit1 on — checked once, not every time
    public static bool Built { get; private set; }

    public static void Clear()
    {
        Doors.Clear();
        ScrapWithDrop.Clear();
        Breaker = null;
        Params.Clear();
        Built = false;
    }

    public static void TryBuild()
    {
        if (Built) return;
        var rm = RoundManager.Instance;
        // Does nothing until the dungeon has generated. It can be called every tick until then.
        if (rm == null || !rm.dungeonCompletedGenerating) return;
        // Set before the scan, so it runs at most once per level until Clear.
        Built = true;
        try
        {
            foreach (var d in Object.FindObjectsOfType<DoorLock>())
                if (d != null) Doors.Add(d);
            foreach (var g in Object.FindObjectsOfType<GrabbableObject>())
                if (g != null && g.itemProperties != null && g.itemProperties.isScrap
                    && g.itemProperties.dropSFX != null && !g.isInShipRoom) ScrapWithDrop.Add(g);
            Breaker = Object.FindObjectOfType<BreakerBox>();
            Plugin.Debug("Level cached: " + Doors.Count + " doors, " + ScrapWithDrop.Count + " scrap with drop sounds, breaker " + (Breaker != null));
        }
        catch (System.Exception e)
        {
            // Built stays set, so this level goes without a cache
            Plugin.Warn("levelcache", "Couldn't cache level objects: " + e.Message);
        }
    }

    // Per-object checks, amortised the same way

    private static AccessTools.FieldRef<DoorLock, bool> _haunted;
    private static bool _hauntedLooked;

    /// <summary>Reads the door's haunted flag, if the game has one.</summary>
    public static bool IsHaunted(DoorLock d)
    {
        // The field is looked up once. If it is missing, every door reads as not haunted.
        if (!_hauntedLooked)
        {
            _hauntedLooked = true;
            try { _haunted = AccessTools.FieldRefAccess<DoorLock, bool>("hauntedDoor"); } catch { _haunted = null; }
        }
        if (_haunted == null) return false;
        try { return _haunted.Invoke(d); } catch { return false; }
    }

    /// <summary>Is there a flicker job for this one at all.</summary>
    public static bool CanFlicker(Animator a)
    {
        // Parameters are read once per animator and kept until Clear.
        if (!Params.TryGetValue(a, out int bits))
        {
            bits = 0;
            try
            {
                foreach (var p in a.parameters)
                {
                    if (p.type == AnimatorControllerParameterType.Trigger && p.name == "Flicker") bits |= 1;
                    if (p.type == AnimatorControllerParameterType.Bool && p.name == "on") bits |= 2;
                }
            }
            catch { }
            Params[a] = bits;
        }
        // No Flicker trigger: never. Flicker but no "on" bool: always. Both: only while "on" is
        // true.
        if ((bits & 1) == 0) return false;
        if ((bits & 2) == 0) return true;
        try { return a.GetBool("on"); } catch { return false; }
    }

    private static List<Item> _itemsWithDrop;
    /// <summary>Everything in the game with a drop sound. Gathered again only while the list is empty.</summary>
    public static List<Item> ItemsWithDrop()
    {
        // An empty result isn't kept, so the search repeats until items exist.
        if (_itemsWithDrop != null && _itemsWithDrop.Count > 0) return _itemsWithDrop;
        _itemsWithDrop = new List<Item>();
        var som = StartOfRound.Instance;
        if (som != null && som.allItemsList != null && som.allItemsList.itemsList != null)
            foreach (var it in som.allItemsList.itemsList)
                if (it != null && it.dropSFX != null) _itemsWithDrop.Add(it);
        return _itemsWithDrop;
    }

    /// <summary>A reasonably typical piece of scrap the level has actually spawned — for copying its 3D sound bank.</summary>
    private static AudioSource _typicalScrap;
    private static bool _typicalLooked;
    public static AudioSource TypicalScrapSource()
    {
        // A null result is searched for again on the next call.
        if (_typicalLooked && _typicalScrap != null) return _typicalScrap;
        _typicalLooked = true;
        foreach (var it in ItemsWithDrop())
        {
            if (!it.isScrap || it.spawnPrefab == null) continue;
            var src = it.spawnPrefab.GetComponent<AudioSource>();
            if (src != null) { _typicalScrap = src; break; }
        }
        return _typicalScrap;
    }
}
