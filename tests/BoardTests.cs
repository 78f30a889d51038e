/*
 * Tests of the fuse board, which gathers nearby launchers into one show. They cover preset timing
 * in the preview and during the run, and stopping a show by snuffing or removing the board. They
 * also cover the cases that refuse a show or leave a launcher out, and the order, statuses and
 * delays of the preview rows. Each test places pieces at x, z positions through World and moves
 * time only with StandIn.Step.
 */
using EvbeZo;using UnityEngine;using Xunit;

public class BoardTests : World
{
    [Fact]
    public void ABoardLightsItsRunesLaunchersOnAPremadeShowAndEndsAfterTheLongestPlan()
    {
        var board = Build("Velvevo_FuseBoard", 0, 1);
        var stand = Build("Velvevo_Stand", 3, 1); Fill(stand, 12);
        var rack = Build("Velvevo_Rack", -5, 1); Fill(rack, 12);
        Use(board); StandIn.Pick("Northern Rain");
        // Both launchers hold 12 rockets but plan 10 shots. The rack, 5 m from the board, starts
        // 0.2 s after the stand, which is 3 m away.
        Assert.Contains("Launch stand / Vanilla (3m) - 10 / 10 shots: +6.0s to +15.0s\nSalvo rack / Vanilla (5m) - 10 / 10 shots: +6.2s to +15.2s", StandIn.Screen);
        StandIn.Click("Carve settings"); Torch(); Use(board);
        // At 17 s all 20 shots have launched but the board still runs; half a second later it has
        // stopped.
        StandIn.Step(17);
        Assert.Equal(20, Launches); Assert.True(board.Running);
        StandIn.Step(.5f);
        Assert.False(board.Running);
        Assert.Equal((1, 0, 3), (stand.Settings.Shots, rack.Settings.Spread, board.Settings.Preset));
        // Ten of the stand's 12 rockets were fired, leaving 2.
        Assert.Equal(2, stand.AvailableShots());
    }

    [Fact]
    public void SnuffingOrRemovingARunningBoardStopsItsLaunchersOnTheirOwnTiming()
    {
        var board = Build("Velvevo_FuseBoard", 0, 1);
        var rack = Build("Velvevo_Rack", 3, 1); Fill(rack, 12);
        rack.Request(0, new ShowSettings { Shots = 6, Delay = 2, Interval = 3 });
        Torch(); Use(board); StandIn.Step(8.5f);
        // By 8.5 s the first shot has gone and the rack is still running. Using the board again
        // then stops the rack, and no further shot comes.
        Assert.Equal(1, Launches); Assert.True(rack.Running);
        Use(board); StandIn.Step(6);
        Assert.Equal(1, Launches); Assert.False(rack.Running);
        Use(board); StandIn.Step(8.5f);
        // Destroying the board during a second show also stops the rack, after one more launch.
        ZNetScene.instance.Destroy(board.gameObject); StandIn.Step(6);
        Assert.Equal(2, Launches); Assert.False(rack.Running);
    }

    [Fact]
    public void ABoardRefusesWithoutReadyLaunchersOrWhileTheRuneIsBusyAndSkipsTheUnreachable()
    {
        var board = Build("Velvevo_FuseBoard", 0); Torch();
        Use(board);
        Assert.Equal("[Center] Load fireworks into a nearby launcher on this rune first.", StandIn.Log.Last());
        var ready = Build("Velvevo_Stand", 2); Fill(ready, 2);
        // otherRune is switched to rune 2 while the board uses rune 1. far sits 41 m out, past the
        // 40 m link range. warded lies near a guard stone owned by creator 999.
        var otherRune = Build("Velvevo_Stand", -2); Fill(otherRune, 2); otherRune.Request(0, new ShowSettings { Rune = 2, Shots = 1 });
        var far = Build("Velvevo_Stand", 0, 41); Fill(far, 2);
        var warded = Build("Velvevo_Stand", 30); Fill(warded, 2);
        StandIn.Place("guard_stone", new Vector3(36, 0, 0)).GetComponent<Piece>().SetCreator(999);
        Use(board);
        Assert.True(ready.Running); Assert.False(otherRune.Running || far.Running || warded.Running);
        // The second board, on the same rune, is refused while the first show is running.
        var second = Build("Velvevo_FuseBoard", 0, 70); Player.transform.position = new Vector3(0, 0, 70);
        Use(second);
        Assert.Equal("[Center] Another show is already using this rune nearby.", StandIn.Log.Last());
    }

    [Fact]
    public void ThePreviewListsLaunchersNearestFirstWithTheirStatusAndIncludesAtMost16()
    {
        var board = Build("Velvevo_FuseBoard", 0);
        // Stands at z = 1 to 21 are built farthest first, so the preview itself must sort them by
        // distance. stands[2] is left empty.
        var stands = Enumerable.Range(1, 21).Reverse().Select(z => Build("Velvevo_Stand", 0, z)).Reverse().ToList();
        foreach (var stand in stands.Where((s, i) => i != 2)) Fill(stand, 1);
        // stands[0] gets an out-of-range shot count and stands[1] an open box. stands[3] is lit by
        // hand, so it reports Already firing.
        stands[0].Data.Set("SF_shots", 99); stands[1].GetComponent<Container>().SetInUse(true);
        Torch(); Use(stands[3]);
        var rows = board.Preview(Player, 1, 4);
        Assert.Equal(Enumerable.Range(1, 21), rows.Select(r => (int)MathF.Round(r.Distance)));
        Assert.Equal(new[] { "Invalid arrangement", "Box open", "No fireworks", "Already firing" }.Concat(Enumerable.Repeat("Ready", 16)).Append("Beyond 16-launcher limit"),
            rows.Select(r => r.Status));
        // Each included launcher's delay is 0.35 s per step from the middle of the 16. For
        // example, k = 0 gives 7.5 × 0.35 = 2.625 s, and k = 7 or 8 gives 0.175 s.
        Assert.Equal(Enumerable.Range(0, 16).Select(k => MathF.Abs(k - 7.5f) * .35f), rows.Where(r => r.Included).Select(r => r.Delay));
    }
}
