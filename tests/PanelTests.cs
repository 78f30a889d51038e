/*
 * Tests of the arrange panel beyond editing: a carving remembered in the plugin's config file and
 * recalled after a restart, and the panel's hold on player input and the cursor. That hold is
 * released a few frames after closing and ends when the panel's piece fires.
 */
using EvbeZo;using HarmonyLib;using UnityEngine;using Xunit;

public class PanelTests : World
{
    /// <summary>
    /// Calls the non-public TakeInput through reflection to see whether the object currently
    /// accepts input.
    /// </summary>
    static bool TakesInput<T>(T taker) => (bool)AccessTools.Method(typeof(T), "TakeInput").Invoke(taker, null);

    [Fact]
    public void ARememberedCarvingOutlivesARestartAndIsRecalled()
    {
        Use(Build("Velvevo_Stand", 2), alt: true);
        StandIn.Click("Finale  12 / 0.5s"); StandIn.Pick("World tree"); StandIn.Click("Remember carving"); StandIn.Click("Leave unchanged");
        // Remembered as nine |-separated fields, beginning with format version 2.
        Assert.Contains("RememberedLauncher = 2|1|12|2|0|0.5|6|0|0", File.ReadAllText(Path.Combine(Config, "TeldaLio.EvbeZo.cfg")));
        StandIn.EndWorld(); Start();
        var stand = Build("Velvevo_Stand", 2);
        Use(stand, alt: true); StandIn.Click("Recall carving"); StandIn.Click("Carve settings");
        Assert.Equal((12, .5f, 2), (stand.Settings.Shots, stand.Settings.Interval, stand.Settings.Pattern));
        StandIn.EndWorld();
        // A version-2 line with only seven fields is invalid, so nothing is loaded and Recall is
        // disabled.
        File.WriteAllText(Path.Combine(Config, "TeldaLio.EvbeZo.cfg"), "[Carving]\nRememberedLauncher = 2|1|12|2|0|0.5|6\n");
        Start(); Use(Build("Velvevo_Stand", 2), alt: true); StandIn.Step(.1f);
        Assert.Contains("[Recall carving] (disabled)", StandIn.Screen);
    }

    [Fact]
    public void TheOpenPanelOwnsTheInputAndClosesWhenItsPieceFires()
    {
        var controller = Player.GetComponent<PlayerController>();
        var rack = Build("Velvevo_Rack", 2); Fill(rack, 2);
        Use(rack, alt: true); StandIn.Step(.1f);
        Assert.False(TakesInput(Player) || TakesInput(controller));
        Assert.Equal((CursorLockMode.None, true), (ZCursor.LockState, ZCursor.Visible));
        StandIn.Click("Leave unchanged"); StandIn.Step(1 / 30f);
        Assert.False(TakesInput(Player) || TakesInput(controller));
        // Input stays blocked one frame after closing and returns two frames later, with the
        // cursor locked and hidden again.
        StandIn.Step(2 / 30f);
        Assert.True(TakesInput(Player) && TakesInput(controller));
        Assert.Equal((CursorLockMode.Locked, false), (ZCursor.LockState, ZCursor.Visible));
        Use(rack, alt: true); Torch(); rack.Request(1); StandIn.Step(.1f);
        Assert.True(rack.Running); Assert.Null(SettingsPanel.Target);
    }
}
