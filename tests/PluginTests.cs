/*
 * Tests the plugin through the example's helpers, with one load shared by the whole class. The
 * static constructor writes the config file with logging on, sends the console into Output and
 * only then loads the plugin, so the load's log line is captured and every test reads the same
 * Plugin settings and log. Each test builds fresh grenades, holds a ring with a button state,
 * moves the hand to a z and asserts on the other rings, their pins and the log. The settings test
 * changes static config values and puts them back in finally.
 */
using System;
using System.IO;
using System.Linq;
using FistVR;
using TwoPinPull;
using UnityEngine;
using Xunit;

// The plugin is loaded once, as the example loads it, with `Log = true` in its config file.
public class PluginTests
{
    static readonly StringWriter Output = new StringWriter();

    static PluginTests()
    {
        Directory.CreateDirectory("BepInEx/config");
        // The stub loader reads BepInEx/config/<GUID>.cfg, so this name must match the plugin's
        // GUID or the defaults are used.
        File.WriteAllText("BepInEx/config/synelio.h3vr.twopinpull.cfg", "[Debug]\nLog = true\n");
        Console.SetOut(Output);
        Example.Load();
    }

    static PinnedGrenadeRing[] Held(int count, string buttons)
    {
        PinnedGrenadeRing[] rings = Example.Grenade(count);
        Example.Hold(rings[0], buttons);
        return rings;
    }

    static float OtherRingAfterPull(string buttons)
    {
        PinnedGrenadeRing[] rings = Held(2, buttons);
        Example.Pull(rings[0], 0.05f);
        return rings[1].transform.localPosition.z;
    }

    [Fact]
    public void LoadReadsTheConfigFileAndLogsReady()
    {
        Assert.Contains("[Info   :Two Pin Pull] Two Pin Pull ready.", Output.ToString());
    }

    [Fact]
    public void PullOpensTheOtherRingsButNeverPushesBackOrMovesAHeldRing()
    {
        PinnedGrenadeRing[] rings = Example.Grenade(4);
        Example.Hold(rings[2], "none");
        Example.Pull(rings[2], 0.08f);
        // Releasing ring 2 leaves it at 0.08, past the 0.05 pull below, and not held, while ring 3
        // is next held unmoved at 0.
        rings[2].m_hand = null;
        Example.Hold(rings[3], "none");
        Example.Hold(rings[0], "both");
        Example.Pull(rings[0], 0.05f);
        Assert.Equal(0.04995f, rings[1].transform.localPosition.z, 5);
        Assert.Equal(0.04995f, rings[1].Pin.transform.localPosition.z, 5);
        Assert.Equal("swapped", rings[1].Pin.GetComponent<MeshFilter>().mesh.name);
        Assert.Equal(0.08f, rings[2].transform.localPosition.z, 5);
        Assert.Equal(0f, rings[3].transform.localPosition.z);
    }

    [Fact]
    public void HeldPinOutFreesEveryOtherPinInThatFrame()
    {
        PinnedGrenadeRing[] rings = Held(3, "both");
        // 0.1 is the FistVR stub's m_posMax, so ring 0's own pin detaches in this frame.
        Example.Pull(rings[0], 0.1f);
        foreach (PinnedGrenadeRing r in rings.Skip(1))
        {
            Rigidbody rb = r.Pin.GetComponent<Rigidbody>();
            Assert.True(r.HasPinDetached());
            Assert.Same(rb, r.Pin.RootRigidbody);
            // 1.5 is the hand's z velocity set by Example.Hold.
            Assert.Equal(0.02f, rb.mass);
            Assert.Equal(1.5f, rb.velocity.z);
            Assert.Same(r.Pin.transform, r.transform.parent);
            Assert.False(r.GetComponent<Collider>().enabled);
            Assert.False(r.enabled);
        }
        Assert.Contains("Two Pin Pull: Grenade: 3 pins pulled together", Output.ToString());
    }

    [Fact]
    public void SettingsDecideWhichPullMovesTheOtherRings()
    {
        try
        {
            Plugin.Enabled.Value = false;
            Assert.Equal(0f, OtherRingAfterPull("both"));
            Plugin.Enabled.Value = true;
            Assert.Equal(0f, OtherRingAfterPull("trigger"));
            Assert.Equal(0f, OtherRingAfterPull("grip"));
            Plugin.NeedGrip.Value = false;
            Assert.Equal(0.04995f, OtherRingAfterPull("trigger"), 5);
            // A one-ring grenade has no other rings; this pull only checks that the call does not
            // throw.
            Example.Pull(Held(1, "both")[0], 0.1f);
        }
        finally
        {
            Plugin.Enabled.Value = true;
            Plugin.NeedGrip.Value = true;
        }
    }
}
