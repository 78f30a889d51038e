/*
 * Tests of a single launcher as the player meets it. They cover the hover text in each state, the
 * ammunition box and how its rockets count as shots, and the arrange panel with its carve and
 * close paths. They also cover a lit fuse firing shots on time, snuffing, and every check that
 * refuses lighting. Launches are counted from log lines through World.Launches.
 */
using EvbeZo;using UnityEngine;using Xunit;

public class LauncherTests : World
{
    static string Last => StandIn.Log.Last();
    /// <summary>
    /// Searches direct children only, not deeper descendants.
    /// </summary>
    static Transform Child(Component piece, string name) => piece.transform.Cast<Transform>().First(t => t.name == name);

    [Fact]
    public void HoverShowsThePlanTheLoadAndTheFuse()
    {
        // Eight rockets go into the box, yet both the hover and AvailableShots report 5 shots.
        var rack = Build("Velvevo_Rack", 2); Fill(rack, 3, 5);
        Assert.Equal("Salvo rack · Rune 1\nVanilla - loaded for 5 shots\n6 planned - delay 0s - every 1s\n[<color=yellow>E</color>] Load fireworks\n" +
            "[<color=yellow>Shift + E</color>] Arrange show\nEquip torch + [<color=yellow>E</color>] Light fuse", Hover(rack));
        Torch();
        // With a torch equipped, the hover says the box cannot be opened.
        Assert.Contains("\nPut away your torch to open the ammunition box.\n", Hover(rack));
        Use(rack); StandIn.Step(1.5f);
        // Shortly after lighting, the hover shows the fuse's remaining time and offers only
        // snuffing.
        Assert.Equal("Salvo rack · Rune 1\nFuse burning · 5s\n[<color=yellow>E</color>] Snuff / stop remaining shots", Hover(rack));
        StandIn.Step(5);
        Assert.Contains("\nShow in progress\n", Hover(rack));
        // The fuse board's hover states its 40 m range and 16-launcher limit.
        Assert.Contains("\nLinks matching runes within 40m (up to 16 launchers)\n", Hover(Build("Velvevo_FuseBoard", 0)));
    }

    [Fact]
    public void UseOpensTheBoxWhoseFireworksCountAsShotsAndWhichLocksWhileFiring()
    {
        var rack = Build("Velvevo_Rack", 2); var box = rack.GetComponent<Container>();
        Assert.True(Use(rack));
        // Use without a torch opens the box, not the arrange panel.
        Assert.True(box.IsInUse()); Assert.Null(SettingsPanel.Target);
        Fill(rack, 3, 5); box.SetInUse(false);
        Assert.Equal(5, rack.AvailableShots());
        Torch(); Use(rack); StandIn.Step(6.5f);
        Player.GetInventory().AddItem(ZNetScene.instance.GetPrefab("FireworksRocket_Red"), 2);
        // While shots are firing, the box stays closed after RequestOpen, so StackAll and TakeAll
        // move nothing and both sides keep 2 red rockets.
        rack.View.InvokeRPC("RequestOpen", Player.GetPlayerID()); box.StackAll(); box.TakeAll();
        Assert.False(box.IsInUse());
        Assert.Equal(2, Player.GetInventory().CountItems("$item_fireworksrocket_red"));
        Assert.Equal(2, box.GetInventory().CountItems("$item_fireworksrocket_red"));
        StandIn.Step(6);
        // Once the show has ended the box opens again, and TakeAll empties it.
        box.TakeAll();
        Assert.Equal(0, box.GetInventory().GetAllItems().Count);
    }

    [Fact]
    public void ThePanelCarvesItsDraftOrClosesLeavingThePieceUnchanged()
    {
        var rack = Build("Velvevo_Rack", 2);
        // alt: true is the Shift + E arrange action; the short step lets the panel draw.
        Use(rack, alt: true); StandIn.Step(.1f);
        Assert.Contains("<Straight> | Fan | Random scatter", StandIn.Screen);
        // Edits change only the draft. + raises the rune to 2, and the Finale button sets 12 shots
        // every 0.5 s. The slider sets a 2.5 s delay, then Mjolnir (3) and Fan (1) are picked.
        StandIn.Click("+"); StandIn.Click("Finale  12 / 0.5s"); StandIn.Slide(3, 2.5f); StandIn.Pick("Mjolnir"); StandIn.Pick("Fan");
        StandIn.Click("Carve settings");
        Assert.Null(SettingsPanel.Target);
        var carved = rack.Settings;
        Assert.Equal((2, 12, .5f, 2.5f, 3, 1), (carved.Rune, carved.Shots, carved.Interval, carved.Delay, carved.Pattern, carved.Spread));
        Assert.Contains("Mjolnir - loaded for 0 shots\n12 planned - delay 2.5s - every 0.5s", Hover(rack));
        // Each way of closing discards the draft: Leave unchanged, Escape, or standing 11 m away
        // for a frame. The rune stays 2 despite the minus click.
        foreach (var close in new Action[] { () => StandIn.Click("Leave unchanged"), () => StandIn.Press(KeyCode.Escape),
            () => { Player.transform.position = new Vector3(11, 0, 0); StandIn.Step(.1f); Player.transform.position = Vector3.zero; } })
        {
            Use(rack, alt: true); StandIn.Click("-"); close();
            Assert.Null(SettingsPanel.Target); Assert.Equal(2, rack.Settings.Rune);
        }
        // An out-of-range saved shot count makes the panel open on default values. Carving them
        // stores a valid setting of rune 1 with 6 shots.
        rack.Data.Set("SF_shots", 99);
        Use(rack, alt: true); StandIn.Step(.1f);
        Assert.Contains("Invalid saved arrangement. These are safe draft defaults;", StandIn.Screen);
        StandIn.Click("Carve settings");
        Assert.True(rack.Settings.Valid); Assert.Equal((1, 6), (rack.Settings.Rune, rack.Settings.Shots));
    }

    [Fact]
    public void ALitLauncherBurnsItsFuseThenFiresEachShotOnTimeFromTheBox()
    {
        var stand = Build("Velvevo_Stand", 2); var box = Fill(stand, 2, 4);
        // Slot 0 gets a 3-shot plan with a 1 s delay, a 2 s interval and the Rune cycle pattern.
        stand.Request(0, new ShowSettings { Shots = 3, Delay = 1, Interval = 2, Pattern = 4 });
        Torch(); Use(stand); float lit = Time.time; StandIn.Step(.5f);
        var ember = Child(stand, "Burning fuse ember");
        Assert.True(ember.gameObject.activeSelf && ember.GetComponent<ParticleSystem>().isPlaying);
        Assert.True(Child(stand, "Hemp fuse sizzle").GetComponent<AudioSource>() is { isPlaying: true, clip: not null });
        var times = new List<float>();
        // Steps 450 frames at 30 per second (15 s), recording each launch time measured from the
        // lighting.
        for (int frame = 0; frame < 450; frame++) { int before = Launches; StandIn.Step(1 / 30f); if (Launches > before) times.Add(Time.time - lit); }
        // Shots come 2 s apart after the first at 7 s, which follows the 1 s delay.
        Assert.Equal(new[] { 7f, 9f, 11f }, times.Select(t => MathF.Round(t * 10) / 10));
        Assert.False(ember.gameObject.activeSelf); Assert.False(stand.Running);
        // Rune cycle picks patterns 1, 2 and 3 in turn, as BurstAt does in RuleTests.
        Assert.Equal(new[] { "Bifrost", "World tree", "Mjolnir" }, StandIn.Log.Where(l => l.Contains("Viking rocket burst: ")).Select(l => l.Split(": ")[1].Split(" at ")[0]));
        Assert.Equal(new[] { ("$item_fireworksrocket_blue", 2) }, box.GetInventory().GetAllItems().Select(i => (i.m_shared.m_name, i.m_stack)));
    }

    [Fact]
    public void TheTorchItemLightsARackWhoseFanTiltsEachVanillaShotUntilTheBoxRunsOut()
    {
        // Five rockets against an 8-shot plan, so firing stops when the box is empty.
        var rack = Build("Velvevo_Rack", 2); Fill(rack, 5);
        rack.Request(0, new ShowSettings { Shots = 8, Interval = .5f, Spread = 1 });
        StandIn.Step(.1f);
        // Using the torch item on the rack lights the fuse, just as Use does with the torch
        // equipped.
        Assert.True(rack.GetComponent<Interactable>().UseItem(Player, Torch()));
        StandIn.Step(12);
        var bursts = GameObject.all.Where(g => g && g.name == "vfx_FireworksRocket_Red" && g.transform.parent == null).ToList();
        Assert.Equal(5, Launches); Assert.False(rack.Running);
        // Fan spread tilts each shot 12° further in the x-y plane, giving −24, −12, 0, 12 and 24°
        // from vertical.
        Assert.Equal(new[] { -24, -12, 0, 12, 24 }, bursts.Select(b => (int)MathF.Round(MathF.Atan2(b.transform.up.x, b.transform.up.y) * 180 / MathF.PI)));
    }

    [Fact]
    public void UseOnABurningOrFiringLauncherSnuffsIt()
    {
        var rack = Build("Velvevo_Rack", 2); var box = Fill(rack, 6); Torch();
        // Snuffing during the fuse means no shot ever launches.
        Use(rack); StandIn.Step(1); Use(rack);
        Assert.False(rack.Running);
        StandIn.Step(8); Assert.Equal(0, Launches);
        // Lit again and snuffed just after the first shot, the rack launches once and keeps 5 of
        // its 6 rockets.
        Use(rack); StandIn.Step(6.5f); Use(rack); StandIn.Step(8);
        Assert.Equal(1, Launches); Assert.Equal(5, box.GetInventory().CountItems("$item_fireworksrocket_red"));
    }

    [Fact]
    public void LightingIsRefusedWhenItCannotGo()
    {
        var stand = Build("Velvevo_Stand", 2); var torch = Torch(equip: false);
        Assert.True(stand.GetComponent<Interactable>().UseItem(Player, torch));
        Assert.Equal("[Center] Equip your torch, then use it on the fuse.", Last);
        Player.EquipItem(torch);
        Use(stand); Assert.Equal("[Center] Load fireworks into this launcher first.", Last);
        var box = Fill(stand, 3); box.SetInUse(true);
        Use(stand); Assert.Equal("[Center] Close the ammunition box before lighting its fuse.", Last);
        // A 99 s fuse is outside the 3 to 15 s range, so the saved arrangement is invalid.
        box.SetInUse(false); stand.Data.Set("SF_fuse", 99f);
        Use(stand); Assert.Equal("[Center] This saved arrangement is invalid. Open Arrange and carve valid settings.", Last);
        stand.Data.Set("SF_fuse", 6f);
        // Lighting from 11 m away does nothing.
        Player.transform.position = new Vector3(11, 0, 0); Use(stand); Player.transform.position = Vector3.zero;
        Assert.False(stand.Running);
        // A ward owned by another creator blocks Use until the player is added as permitted.
        var ward = StandIn.Place("guard_stone", new Vector3(4, 0, 0)); ward.GetComponent<Piece>().SetCreator(999);
        Assert.False(Use(stand)); Assert.False(stand.Running);
        ward.GetComponent<PrivateArea>().AddPermitted(Player.GetPlayerID());
        // Builds a raw light request: the player's ZDO id, the issue time in ticks, then the
        // integer 1.
        ZPackage Light(long issued) { var package = new ZPackage(); package.Write(Player.GetZDOID()); package.Write(issued); package.Write(1); return package; }
        // An issue time 4 s in the past is outside Fresh's 3 s window, so the request is ignored.
        stand.View.InvokeRPC("Velvevo_Request_3", Light(FireworkPiece.Now - 40_000_000L)); Assert.False(stand.Running);
        var request = Light(FireworkPiece.Now);
        stand.View.InvokeRPC("Velvevo_Request_3", request); Assert.True(stand.Running);
        // Replaying the same package after snuffing is refused. Fresh rejects an issue time that
        // is not later than the last one accepted, so each package can light the fuse at most
        // once.
        Use(stand); stand.View.InvokeRPC("Velvevo_Request_3", request);
        Assert.False(stand.Running);
    }
}
