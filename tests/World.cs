// Each test runs in its own stand-in world: the plugin loaded as BepInEx does, a world started, the player at the origin.
using EvbeZo;using UnityEngine;
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public abstract class World : IDisposable
{
    /// <summary>
    /// A fresh temporary folder for each test, set as BepInEx's config path and deleted in Dispose.
    /// </summary>
    protected readonly string Config = Path.Combine(Path.GetTempPath(), "evbezo-" + Guid.NewGuid());
    protected Player Player;
    /// <summary>
    /// Passing false lets a test prepare config files before it calls Start itself.
    /// </summary>
    protected World(bool start = true) { BepInEx.Paths.ConfigPath = Config; if (start) Start(); }
    /// <summary>
    /// firePit false starts the world without the fire pit, which stops piece registration.
    /// </summary>
    protected void Start(bool firePit = true) { StandIn.Load<Plugin>(); Player = StandIn.StartWorld(firePit); }
    public void Dispose() { StandIn.EndWorld(); if (Directory.Exists(Config)) Directory.Delete(Config, true); }
    /// <summary>
    /// The player stands at the origin, so x and z are distances from the player in metres.
    /// </summary>
    protected static FireworkPiece Build(string prefab, float x, float z = 0) => StandIn.Place(prefab, new Vector3(x, 0, z)).GetComponent<FireworkPiece>();
    /// <summary>
    /// Adds red then blue rockets straight into the piece's box and returns that box.
    /// </summary>
    protected static Container Fill(FireworkPiece launcher, int red, int blue = 0)
    {
        var box = launcher.GetComponent<Container>();
        if (red > 0) box.GetInventory().AddItem(ZNetScene.instance.GetPrefab("FireworksRocket_Red"), red);
        if (blue > 0) box.GetInventory().AddItem(ZNetScene.instance.GetPrefab("FireworksRocket_Blue"), blue);
        return box;
    }
    protected ItemDrop.ItemData Torch(bool equip = true)
    {
        Player.GetInventory().AddItem(ZNetScene.instance.GetPrefab("Torch"), 1);
        // Takes the last inventory item as the new torch.
        var torch = Player.GetInventory().GetAllItems().Last();
        if (equip) Player.EquipItem(torch);
        return torch;
    }
    /// <summary>
    /// Steps 0.1 s before each interaction; alt true is the Shift + E arrange action.
    /// </summary>
    protected bool Use(Component piece, bool alt = false) { StandIn.Step(.1f); return piece.GetComponent<Interactable>().Interact(Player, false, alt); }
    protected static string Hover(Component piece) => piece.GetComponent<Hoverable>().GetHoverText();
    /// <summary>
    /// Counts every log line containing LAUNCH since the test began.
    /// </summary>
    protected static int Launches => StandIn.Log.Count(l => l.Contains("LAUNCH"));
}
