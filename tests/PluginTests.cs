/*
 * Tests of plugin loading and unloading. Each builds its own config or fire-pit option before
 * calling Start. They check that a valid remembered carving is kept and an invalid one is logged
 * and dropped. They check that a world start registers three pieces, the rocket prefabs and two
 * ammunition types, and that registration stops without campfire effects. They check that
 * destroying the plugin object removes its patches and frees its assets.
 */
using EvbeZo;using HarmonyLib;using UnityEngine;using Xunit;

public class PluginTests : World
{
    /// <summary>
    /// Skips World's automatic Start.
    /// </summary>
    public PluginTests() : base(false) { }

    [Fact]
    public void LoadingBindsTheConfigLoadsARememberedCarvingAndPatches()
    {
        Directory.CreateDirectory(Config);
        var file = Path.Combine(Config, "TeldaLio.EvbeZo.cfg");
        // A valid carving: rune 3, 7 shots, pattern 1, delay 0.5, interval 1.5, fuse 4, with no
        // spread and no preset.
        File.WriteAllText(file, "[Carving]\nRememberedLauncher = 2|3|7|1|0.5|1.5|4|0|0\n");
        Start();
        Assert.Contains("RememberedLauncher = 2|3|7|1|0.5|1.5|4|0|0", File.ReadAllText(file));
        Assert.True(SettingsPanel.CarvingSaved);
        Assert.Contains(StandIn.Log, l => l == "[Info   :EvbeZo] Private prototype 0.6.0. Matching mod required on all peers.");
        Assert.True(Harmony.HasAnyPatches(Plugin.Id));
        StandIn.EndWorld();
        // Rune 99 and too few fields both make this line invalid.
        File.WriteAllText(file, "[Carving]\nRememberedLauncher = 2|99|7\n");
        Start();
        Assert.False(SettingsPanel.CarvingSaved);
        Assert.Contains(StandIn.Log, l => l.Contains("Ignored invalid remembered carving"));
    }

    [Fact]
    public void AWorldStartRegistersThePiecesRocketsAndAmmunition()
    {
        Start();
        var scene = ZNetScene.instance;
        // Each row gives a piece id, display name, wood cost, box size and tube count; the board
        // has neither box nor tubes.
        foreach (var (id, name, wood, width, tubes) in new[] { ("Velvevo_Stand", "Launch stand", 8, "2x2", 1), ("Velvevo_Rack", "Salvo rack", 15, "4x2", 5), ("Velvevo_FuseBoard", "Show fuse board", 8, "none", 0) })
        {
            var prefab = scene.GetPrefab(id); var piece = prefab.GetComponent<Piece>();
            Assert.Equal((name, Piece.PieceCategory.Misc), (piece.m_name, piece.m_category));
            Assert.Equal(new[] { ("$item_wood", wood), ("$item_resin", 2) }, piece.m_resources.Select(r => (r.m_resItem.m_itemData.m_shared.m_name, r.m_amount)));
            var box = prefab.GetComponent<Container>();
            Assert.Equal(width, box ? box.m_width + "x" + box.m_height : "none");
            var parts = prefab.GetComponentsInChildren<MeshRenderer>(true).Select(r => r.name).ToList();
            Assert.Equal(tubes, parts.Count(p => p == "Launch tube"));
            // Only the piece without tubes, the board, is built from a timber board and two legs.
            Assert.Equal(tubes == 0, parts.Contains("Timber board") && parts.Contains("Left leg") && parts.Contains("Right leg"));
            Assert.Contains("Hemp fuse", parts);
            Assert.Contains(prefab, ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces);
        }
        Assert.All(new[] { 1, 2, 3 }, p => Assert.Equal(p, VikingRocket.Prefabs[p].GetComponent<VikingRocket>().Pattern));
        Assert.Equal(new[] { "$item_fireworksrocket_red", "$item_fireworksrocket_blue" }, Plugin.Ammunition.Keys);
        StandIn.EndWorld();
        // Without the campfire effect catalog, registration stops before any piece reaches the
        // scene.
        Start(firePit: false);
        Assert.Contains(StandIn.Log, l => l.EndsWith("No campfire effect catalog; registration stopped."));
        Assert.Null(ZNetScene.instance.GetPrefab("Velvevo_Stand"));
    }

    [Fact]
    public void UnloadingRemovesThePatchesClosesThePanelAndFreesItsResources()
    {
        Start();
        var stand = Build("Velvevo_Stand", 2); Fill(stand, 2); var torch = Torch();
        // Lighting, snuffing and opening the panel create the fuse sound, the fuse material and
        // the panel texture checked below.
        Use(stand); StandIn.Step(1); Use(stand);
        Use(stand, alt: true); StandIn.Step(.1f);
        var texture = (Texture2D)AccessTools.Field(typeof(SettingsPanel), "panelTexture").GetValue(null);
        var clip = (AudioClip)AccessTools.Field(typeof(FuseVisual), "clip").GetValue(null);
        var fuse = Plugin.FuseMaterial;
        Assert.True(texture && clip && fuse && SettingsPanel.Target);
        UnityEngine.Object.Destroy(Plugin.Instance.gameObject);
        Assert.False(Harmony.HasAnyPatches(Plugin.Id));
        Assert.False(SettingsPanel.Target || texture || clip || fuse);
        // With the patches removed, Use only opens the box.
        Use(stand);
        Assert.True(stand.GetComponent<Container>().IsInUse());
    }
}
