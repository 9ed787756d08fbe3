// Plays the loader's and the game's part: loads the plugin, builds a grenade, pulls ring 0 frame by frame.
// Usage: dotnet run --project example -- RINGS BUTTONS Z...   (BUTTONS: both, trigger, grip or none)
using System;
using System.Globalization;
using System.Linq;
using FistVR;
using TwoPinPull;
using UnityEngine;

public static class Example
{
    /// <summary>
    /// Reads args[0] as the ring count, args[1] as the button word and each later argument as one
    /// frame's hand z, printing every ring after each frame; invariant parsing keeps 0.05 the same
    /// in any locale.
    /// </summary>
    public static void Main(string[] args)
    {
        Load();
        PinnedGrenadeRing[] rings = Grenade(int.Parse(args[0]));
        Hold(rings[0], args[1]);
        foreach (string z in args.Skip(2))
        {
            Pull(rings[0], float.Parse(z, CultureInfo.InvariantCulture));
            Console.WriteLine(z + ": " + string.Join(" | ", rings.Select(Show)));
        }
    }

    /// <summary>
    /// The UnityEngine stub's AddComponent runs Awake by reflection, so adding the component is the
    /// whole load.
    /// </summary>
    public static void Load() => new GameObject("BepInEx").AddComponent<Plugin>();

    public static PinnedGrenadeRing[] Grenade(int count)
    {
        PinnedGrenade g = new GameObject("Grenade").AddComponent<PinnedGrenade>();
        for (int i = 0; i < count; i++)
        {
            PinnedGrenadeRing r = new GameObject("Ring " + i).AddComponent<PinnedGrenadeRing>();
            r.gameObject.AddComponent<Collider>();
            r.G = g;
            r.Pin = new GameObject("Pin " + i).AddComponent<PinnedGrenadePin>();
            // The pin starts with a mesh named pin and the ring holds one named swapped, so Show
            // tells from the name whether the swap happened.
            r.Pin.gameObject.AddComponent<MeshFilter>().mesh = new Mesh { name = "pin" };
            r.UsesSwapPin = true;
            r.SwapPin = new Mesh { name = "swapped" };
            g.m_rings.Add(r);
        }
        return g.m_rings.ToArray();
    }

    public static void Hold(PinnedGrenadeRing ring, string buttons)
    {
        ring.m_hand = new GameObject("Hand").AddComponent<FVRViveHand>();
        // Any word other than both, trigger or grip leaves both buttons up, as none does.
        ring.m_hand.Input.TriggerPressed = buttons == "both" || buttons == "trigger";
        ring.m_hand.Input.GripPressed = buttons == "both" || buttons == "grip";
        ring.m_hand.Input.VelLinearWorld = new Vector3(0f, 0f, 1.5f);
    }

    public static void Pull(PinnedGrenadeRing ring, float z)
    {
        // Only the hand moves; FVRUpdate clamps the ring to 0 to 0.1, so z 0.2 leaves the ring at
        // 0.1 with its pin out.
        ring.m_hand.transform.localPosition = new Vector3(0f, 0f, z);
        ring.FVRUpdate();
    }

    static string Show(PinnedGrenadeRing r)
    {
        Rigidbody rb = r.Pin.GetComponent<Rigidbody>();
        return F(r.transform.localPosition.z) + (r.HasPinDetached() ? " out" : " in")
            + (rb != null ? " (" + F(rb.velocity.x) + ", " + F(rb.velocity.y) + ", " + F(rb.velocity.z) + ")" : "")
            + " " + r.Pin.GetComponent<MeshFilter>().mesh.name;
    }

    /// <summary>
    /// Up to five decimals with trailing zeros dropped, so 0.1f prints 0.1.
    /// </summary>
    static string F(float v) => v.ToString("0.#####", CultureInfo.InvariantCulture);
}
