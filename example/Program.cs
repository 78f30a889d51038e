// Plays the host's part: BepInEx loads EvbeZo into the stand-in Valheim, then a player builds, loads, arranges and lights a show.
using BepInEx;using UnityEngine;

// Load creates the plugin, whose constructor reads Paths.ConfigPath, so the path must be set
// first; the .cfg then lands in BepInEx/config under the working directory.
Paths.ConfigPath=Path.Combine(Directory.GetCurrentDirectory(),"BepInEx","config");
StandIn.Load<EvbeZo.Plugin>();
var player=StandIn.StartWorld();
var stand=StandIn.Place("Velvevo_Stand",new Vector3(2,0,3));var rack=StandIn.Place("Velvevo_Rack",new Vector3(-2,0,3));
var board=StandIn.Place("Velvevo_FuseBoard",new Vector3(0,0,1));
foreach(var (launcher,fireworks) in new[]{(stand,8),(rack,10)})
{
    // The line below prints whether this use left the launcher's box marked in use, and
    // SetInUse(false) afterwards clears that mark before the next launcher.
    var box=launcher.GetComponent<Container>();launcher.GetComponent<Interactable>().Interact(player,false,false);
    Console.WriteLine($"Box of {launcher.name} open: {box.IsInUse()}");
    // AddItem puts the rockets into the box's first free slot as one stack of the given count.
    box.GetInventory().AddItem(ZNetScene.instance.GetPrefab("FireworksRocket_Red"),fireworks);box.SetInUse(false);
}
foreach(var piece in new[]{stand,rack,board})Console.WriteLine("\n"+piece.GetComponent<Hoverable>().GetHoverText());
board.GetComponent<Interactable>().Interact(player,false,true);
StandIn.Pick("Hearthlight Welcome");
Console.WriteLine("\n--- panel ---\n"+StandIn.Screen+"\n-------------");
StandIn.Click("Carve settings");
player.GetInventory().AddItem(ZNetScene.instance.GetPrefab("Torch"),1);player.EquipItem(player.GetInventory().GetAllItems()[0]);
StandIn.Step(.5f);board.GetComponent<Interactable>().Interact(player,false,false);
float lit=Time.time;int seen=StandIn.Log.Count;
// Steps one frame (1/30 s) at a time while the hover text shows a burning fuse or a running show;
// each new log line with LAUNCH prints its time since lighting, so a launch 90 frames in prints
// +3.0s.
while(board.GetComponent<Hoverable>().GetHoverText() is var hover&&(hover.Contains("\nFuse burning")||hover.Contains("\nShow in progress")))
{
    StandIn.Step(1/30f);
    for(;seen<StandIn.Log.Count;seen++)if(StandIn.Log[seen].Contains("LAUNCH"))Console.WriteLine($"    at +{Time.time-lit:0.0}s after lighting");
}
foreach(var launcher in new[]{stand,rack})Console.WriteLine($"{launcher.name} box keeps {launcher.GetComponent<Container>().GetInventory().CountItems("$item_fireworksrocket_red")} fireworks");
StandIn.EndWorld();
Console.WriteLine("World ended, plugin unloaded.");
