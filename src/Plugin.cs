using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FistVR;
using HarmonyLib;
using UnityEngine;

namespace TwoPinPull
{
    // For grenades with several pins: while the player holds one pin ring and pulls the trigger,
    // every other ring of the same grenade is opened as far as the held one, and once the held
    // ring's pin comes out, all remaining pins are taken out at once.
    [BepInPlugin("synelio.h3vr.twopinpull", "Two Pin Pull", "0.1.0")]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> NeedGrip;
        internal static ConfigEntry<bool> DebugLog;

        private void Awake()
        {
            Log = Logger;
            Enabled = Config.Bind("General", "Enabled", true,
                "Holding a grenade's pin ring and pulling the trigger too pulls all of its pins at once. "
                + "false = one pin at a time, as in the game.\n"
                + "Example: Enabled = false");
            NeedGrip = Config.Bind("General", "Grip and trigger", true,
                "true = both pins come out only while the grip AND the trigger are held (grip alone = one pin). "
                + "false = the trigger alone is enough\n"
                + "(for players who grab with the trigger: then every pull takes all pins).\n" +
                "Example: Grip and trigger = false");
            DebugLog = Config.Bind("Debug", "Log", false,
                "Writes a line each time pins are pulled together (which grenade, how many pins).\n"
                + "Example: Log = true");

            // If any field is missing, nothing is patched, since the reflection calls in Rings
            // would fail on a null FieldInfo.
            if (!Rings.Ready())
            {
                Log.LogWarning("Two Pin Pull: the game's grenade ring fields were not found (game update?); the mod does nothing.");
                return;
            }
            new Harmony("synelio.h3vr.twopinpull").PatchAll(typeof(RingPatch));
            if (DebugLog.Value) Log.LogInfo("Two Pin Pull ready.");
        }
    }

    internal static class Rings
    {
        // PinnedGrenadeRing's opening position lies between m_posMin and m_posMax, the current one is
        // m_posCurrent; it is written onto the ring and the pin. The m_rings list of PinnedGrenade
        // holds all rings of a grenade.
        const BindingFlags Inst = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        static readonly FieldInfo s_rings = typeof(PinnedGrenade).GetField("m_rings", Inst);
        static readonly FieldInfo s_posMin = typeof(PinnedGrenadeRing).GetField("m_posMin", Inst);
        static readonly FieldInfo s_posMax = typeof(PinnedGrenadeRing).GetField("m_posMax", Inst);
        static readonly FieldInfo s_posCurrent = typeof(PinnedGrenadeRing).GetField("m_posCurrent", Inst);
        static readonly FieldInfo s_detached = typeof(PinnedGrenadeRing).GetField("m_hasPinDetached", Inst);
        static readonly FieldInfo s_swapped = typeof(PinnedGrenadeRing).GetField("m_hasSwapped", Inst);

        public static bool Ready() => s_rings != null && s_posMin != null && s_posMax != null
            && s_posCurrent != null && s_detached != null && s_swapped != null;

        public static List<PinnedGrenadeRing> Of(PinnedGrenade g)
        {
            return g != null ? s_rings.GetValue(g) as List<PinnedGrenadeRing> : null;
        }

        public static float Out(PinnedGrenadeRing r)
        {
            // Returns the opening as a 0..1 fraction. Example: min 0, max 0.1, current 0.05 gives
            // 0.5.
            return Mathf.InverseLerp((float)s_posMin.GetValue(r), (float)s_posMax.GetValue(r), (float)s_posCurrent.GetValue(r));
        }

        public static void SetOut(PinnedGrenadeRing r, float f)
        {
            // Rings are only ever moved outward. A target at or below the ring's current opening
            // changes nothing, so a ring the player already opened further is never pushed back.
            if (f <= Out(r)) return;
            // The 0.999 factor keeps a ring just short of m_posMax even at f = 1, so other rings
            // only open here and their pins come out through Free alone. Example: min 0, max 0.1,
            // f 1 gives 0.0999.
            float p = Mathf.Lerp((float)s_posMin.GetValue(r), (float)s_posMax.GetValue(r), Mathf.Clamp01(f) * 0.999f);
            s_posCurrent.SetValue(r, p);
            Vector3 lp = r.transform.localPosition;
            r.transform.localPosition = new Vector3(lp.x, lp.y, p);
            if (r.Pin != null)
            {
                Vector3 pp = r.Pin.transform.localPosition;
                r.Pin.transform.localPosition = new Vector3(pp.x, pp.y, p);
            }
            // The pin mesh is swapped only once per ring, guarded by m_hasSwapped.
            if (r.UsesSwapPin && !(bool)s_swapped.GetValue(r) && r.Pin != null)
            {
                s_swapped.SetValue(r, true);
                MeshFilter mf = r.Pin.GetComponent<MeshFilter>();
                if (mf != null) mf.mesh = r.SwapPin;
            }
        }

        // Releases the pin: hand it a rigidbody, move the ring under it and switch the ring off for good.
        public static void Free(PinnedGrenadeRing r, FVRViveHand hand)
        {
            // Rings already detached or without a pin are left alone, so a second call adds no
            // second rigidbody.
            if (r.HasPinDetached() || r.Pin == null) return;
            s_detached.SetValue(r, true);
            if (r.IsHeld) r.ForceBreakInteraction();
            Rigidbody rb = r.Pin.gameObject.GetComponent<Rigidbody>();
            if (rb == null) rb = r.Pin.gameObject.AddComponent<Rigidbody>();
            rb.mass = 0.02f;
            r.Pin.RootRigidbody = rb;
            r.transform.SetParent(r.Pin.transform);
            r.Pin.enabled = true;
            // The freed pin takes the pulling hand's linear velocity.
            if (hand != null) rb.velocity = hand.Input.VelLinearWorld;
            Collider c = r.GetComponent<Collider>();
            if (c != null) c.enabled = false;
            r.enabled = false;
        }
    }

    [HarmonyPatch(typeof(PinnedGrenadeRing), "FVRUpdate")]
    static class RingPatch
    {
        static bool Pulling(PinnedGrenadeRing r)
        {
            if (!Plugin.Enabled.Value || !r.IsHeld || r.m_hand == null || r.HasPinDetached()) return false;
            HandInput i = r.m_hand.Input;
            return i.TriggerPressed && (!Plugin.NeedGrip.Value || i.GripPressed);
        }

        static void Prefix(PinnedGrenadeRing __instance, out FVRViveHand __state)
        {
            // This is decided before the game's own step because Pulling is false once the pin has
            // detached. Checking afterwards would miss exactly the pull that takes the pin out.
            __state = Pulling(__instance) ? __instance.m_hand : null;
        }

        // After the game has run its own step: every other ring of the same grenade gets the same opening
        // (or every pin goes out at once once this pull takes its pin).
        static void Postfix(PinnedGrenadeRing __instance, FVRViveHand __state)
        {
            if (__state == null) return;
            List<PinnedGrenadeRing> rings = Rings.Of(__instance.G);
            // A grenade with one ring, or no readable ring list, has nothing to copy the pull to.
            if (rings == null || rings.Count < 2) return;
            bool pinOut = __instance.HasPinDetached();
            // Once the held pin is out, the others are treated as fully open and freed rather than
            // moved.
            float f = pinOut ? 1f : Rings.Out(__instance);
            int n = 0;
            foreach (PinnedGrenadeRing o in rings)
            {
                // This is a plain reference comparison. Rings held by a hand are skipped, so a
                // ring the player holds is never moved or freed from under it.
                if (o == null || (object)o == (object)__instance || o.HasPinDetached() || o.IsHeld) continue;
                if (pinOut) Rings.Free(o, __state);
                else Rings.SetOut(o, f);
                n++;
            }
            if (pinOut && n > 0 && Plugin.DebugLog.Value)
                Plugin.Log.LogInfo("Two Pin Pull: " + __instance.G.name + ": " + (n + 1) + " pins pulled together");
        }
    }
}
