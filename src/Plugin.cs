/*
 * Registers three buildable firework pieces cloned from the vanilla wood chest and hands chest
 * interaction over to them. On each ZNetScene Awake, Register gathers materials, a mixer group and
 * the campfire's firework ammunition table, builds the templates under a hidden parent and adds
 * them to the scene and the hammer. Container patches send hover, use and interact calls to
 * FireworkPiece and block opening or emptying while it runs. A remembered launcher plan is loaded
 * from config at startup and written only through SaveCarving.
 */
using BepInEx;using BepInEx.Configuration;using System.Collections.Generic;using HarmonyLib;using System.Linq;using UnityEngine;using AudioMixerGroup=UnityEngine.Audio.AudioMixerGroup;

namespace EvbeZo;

[BepInPlugin("TeldaLio.EvbeZo","EvbeZo","0.6.0")]
public sealed class Plugin:BaseUnityPlugin
{
    public const string Id="TeldaLio.EvbeZo";
    /// <summary>
    /// Ammunition maps an item's shared display name to its campfire firework entry; Prefabs holds
    /// the built templates for the hammer. Both are rebuilt on every ZNetScene Awake.
    /// </summary>
    internal static Plugin Instance;internal static readonly Dictionary<string,Fireplace.FireworkItem> Ammunition=new();internal static readonly List<GameObject> Prefabs=new();
    internal static Material TimberMaterial,FuseMaterial,SparkMaterial;internal static AudioMixerGroup EffectsMixer;
    Harmony harmony;ConfigEntry<string> savedCarving;
    internal static void Note(string text)=>Instance.Logger.LogInfo(text);
    void Awake()
    {
        Instance=this;
        try
        {
            // With auto-save off, assigning the carving value does not write the file; SaveCarving
            // calls Config.Save itself.
            Config.SaveOnConfigSet=false;
            savedCarving=Config.Bind("Carving","RememberedLauncher","",
                "Last remembered launcher plan for this local profile. Use Remember carving in game to replace it.");
            SettingsPanel.LoadCarving(savedCarving.Value);
        }catch(System.Exception error){Logger.LogWarning("Could not load remembered carving; fireworks remain available. "+error.Message);}
        harmony=new(Id);harmony.PatchAll();Note("Private prototype 0.6.0. Matching mod required on all peers.");
    }
    internal bool SaveCarving(ShowSettings plan)
    {
        // Stays null when Bind failed in Awake, so saving returns false.
        if(savedCarving==null)return false;
        try{savedCarving.Value=CarvingCodec.Encode(plan);Config.Save();return true;}
        catch(System.Exception error){Logger.LogWarning("Could not save remembered carving; keeping it for this session. "+error.Message);return false;}
    }
    /// <summary>
    /// Undoes the patches and frees the statically shared panel, fuse sound and fuse material.
    /// </summary>
    void OnDestroy(){harmony?.UnpatchSelf();SettingsPanel.Dispose();FuseVisual.Dispose();if(FuseMaterial)Destroy(FuseMaterial);}
    void OnGUI(){SettingsPanel.Draw();}
    /// <summary>
    /// Clones the vanilla wood chest into a piece template: kind 0 is the single-tube stand, 1 the
    /// five-tube rack, and 2 the fuse board, which has no storage.
    /// </summary>
    static void Make(ZNetScene scene,Dictionary<int,GameObject> named,Transform root,string id,string label,int kind)
    {
        var vanilla=scene.GetPrefab("piece_chest_wood");if(!vanilla)throw new System.InvalidOperationException("Missing vanilla construction template "+id);
        var chest=Instantiate(vanilla,root,false);chest.name=id;
        var piece=chest.GetComponent<Piece>();piece.m_name=label;
        piece.m_description=kind==2?"Match rune channels, then light the fuse with a torch. Nearby launchers follow their own timing.":"Load fireworks, set a rune and timing, then light a fuse. Unused ammunition stays in the box.";
        piece.m_category=Piece.PieceCategory.Misc;
        // The rack costs 15 wood and the others 8, plus 2 resin each, all recovered on
        // deconstruction.
        piece.m_resources=new[]{
            new Piece.Requirement{m_resItem=scene.GetPrefab("Wood").GetComponent<ItemDrop>(),m_amount=kind==1?15:8,m_recover=true},
            new Piece.Requirement{m_resItem=scene.GetPrefab("Resin").GetComponent<ItemDrop>(),m_amount=2,m_recover=true}};
        var box=chest.GetComponent<Container>();
        // The stand holds 2×2 items and the rack 4×2.
        if(box){box.m_name=label;box.m_width=kind==0?2:4;box.m_height=2;box.m_privacy=Container.PrivacySetting.Public;}
        if(kind==2)
        {
            // The chest's own models are hidden and WearNTear loses its state-model references, so
            // only the three timber parts form the board.
            Object.DestroyImmediate(box);
            foreach(Transform child in chest.transform)child.gameObject.SetActive(false);
            var wear=chest.GetComponent<WearNTear>();wear.m_new=wear.m_worn=wear.m_broken=wear.m_wet=wear.m_snow=wear.m_snowWorn=wear.m_snowBroken=null;
            BuildPart(chest.transform,PrimitiveType.Cube,"Timber board",new Vector3(0,.75f,0),new Vector3(1.25f,.8f,.16f),TimberMaterial);
            BuildPart(chest.transform,PrimitiveType.Cube,"Left leg",new Vector3(-.45f,.35f,0),new Vector3(.14f,.7f,.14f),TimberMaterial);
            BuildPart(chest.transform,PrimitiveType.Cube,"Right leg",new Vector3(.45f,.35f,0),new Vector3(.14f,.7f,.14f),TimberMaterial);
        }
        else
        {
            int tubes=kind==0?1:5;
            for(int tube=0;tube<tubes;tube++)
                BuildPart(chest.transform,PrimitiveType.Cylinder,"Launch tube",new Vector3((tube-(tubes-1)*.5f)*.22f,.9f,0),new Vector3(.17f,.42f,.17f),TimberMaterial);
        }
        // A Unity cylinder is 2 units tall, so after the 90° turn this fuse lies along x and is
        // 0.56 long, covering the ±0.225 range that FuseVisual moves its ember over.
        BuildPart(chest.transform,PrimitiveType.Cylinder,"Hemp fuse",new Vector3(0,.85f,-.25f),new Vector3(.035f,.28f,.035f),FuseMaterial)
            .transform.localRotation=Quaternion.Euler(0,0,90);
        chest.AddComponent<FireworkPiece>().Kind=kind;
        // Added to both the scene's prefab list and its hash lookup so the scene can find it by
        // hashed name; Add throws if that hash is already present.
        chest.SetActive(true);Prefabs.Add(chest);scene.m_prefabs.Add(chest);
        named.Add(id.GetStableHashCode(),chest);Note("Registered "+id);
    }
    static GameObject BuildPart(Transform parent,PrimitiveType type,string name,Vector3 at,Vector3 scale,Material material)
    {
        var part=GameObject.CreatePrimitive(type);part.name=name;part.transform.SetParent(parent,false);
        part.transform.localPosition=at;part.transform.localScale=scale;part.layer=parent.gameObject.layer;
        if(material)part.GetComponent<Renderer>().sharedMaterial=material;
        return part;
    }
    static void AddToHammer()
    {
        // Can run any number of times, because destroyed entries are dropped and each template is
        // added once. It is called after ObjectDB Awake, after CopyOtherDB and after registration,
        // so the hammer gets the pieces whichever runs last.
        var db=ObjectDB.instance;if(!db)return;
        var hammer=db.GetItemPrefab("Hammer")?.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces;
        if(!hammer)return;
        hammer.m_pieces.RemoveAll(item=>!item);
        foreach(var piece in Prefabs)if(piece&&!hammer.m_pieces.Contains(piece))hammer.m_pieces.Add(piece);
    }
    [HarmonyPatch(typeof(ZNetScene),"Awake")] static class Register
    {
        static void Postfix(ZNetScene __instance,Dictionary<int,GameObject> ___m_namedPrefabs)
        {
            Prefabs.Clear();Ammunition.Clear();
            var fire=__instance.GetPrefab("fire_pit")?.GetComponent<Fireplace>();
            if(fire==null){Note("No campfire effect catalog; registration stopped.");return;}
            // First throws when no non-snow wood material exists, which aborts the whole
            // registration.
            TimberMaterial=((__instance.GetPrefab("wood_pole")??__instance.GetPrefab("piece_chest_wood")).GetComponentsInChildren<MeshRenderer>(true)
                .SelectMany(r=>r.sharedMaterials).First(m=>m&&m.name.IndexOf("wood",System.StringComparison.OrdinalIgnoreCase)>=0
                && m.shader.name.IndexOf("Snow",System.StringComparison.OrdinalIgnoreCase)<0));
            // A fresh tinted copy is made on each scene load, so the previous one is destroyed
            // first.
            if(FuseMaterial)Destroy(FuseMaterial);
            FuseMaterial=new Material(TimberMaterial);
            if(FuseMaterial.HasProperty("_Color"))FuseMaterial.SetColor("_Color",new Color(.72f,.54f,.28f));
            SparkMaterial=fire.GetComponentsInChildren<ParticleSystemRenderer>(true).Where(r=>r.sharedMaterial)
                .Select(r=>r.sharedMaterial).FirstOrDefault();
            EffectsMixer=__instance.GetPrefab("sfx_firework_explode")?.GetComponent<AudioSource>()?.outputAudioMixerGroup;
            if(!EffectsMixer&&AudioMan.instance?.m_masterMixer)EffectsMixer=AudioMan.instance.m_masterMixer.FindMatchingGroups("SFX").FirstOrDefault();
            Note("Materials: wood="+TimberMaterial.name+" shader="+TimberMaterial.shader.name+" sparks="+SparkMaterial?.name);
            // Only entries with an item, a positive count and effects become ammunition; a later
            // entry with the same name replaces an earlier one.
            foreach(var item in fire.m_fireworkItemList)
                if(item.m_fireworkItem!=null&&item.m_fireworkItemCount>0&&item.m_fireworksEffects.HasEffects())
                {
                    Ammunition[item.m_fireworkItem.m_itemData.m_shared.m_name]=item;
                    Note("Ammo "+item.m_fireworkItem.name+" x"+item.m_fireworkItemCount+" -> "+string.Join(",",item.m_fireworksEffects.m_effectPrefabs.Select(e=>e.m_prefab?e.m_prefab.name:"null")));
                }
            // The inactive parent keeps the cloned templates from running, while copies spawned
            // from them start active because each template itself is active.
            var hidden=new GameObject("Velvevo prefab storage");hidden.SetActive(false);hidden.transform.SetParent(__instance.transform,false);
            VikingRocket.Register(__instance,___m_namedPrefabs,hidden.transform);
            Make(__instance,___m_namedPrefabs,hidden.transform,"Velvevo_Stand","Launch stand",0);
            Make(__instance,___m_namedPrefabs,hidden.transform,"Velvevo_Rack","Salvo rack",1);
            Make(__instance,___m_namedPrefabs,hidden.transform,"Velvevo_FuseBoard","Show fuse board",2);
            AddToHammer();
        }
    }
    [HarmonyPatch(typeof(ObjectDB),"Awake")] static class HammerAwake{static void Postfix()=>AddToHammer();}
    [HarmonyPatch(typeof(ObjectDB),"CopyOtherDB")] static class HammerCopy{static void Postfix()=>AddToHammer();}
    /// <summary>
    /// Hover text comes from FireworkPiece only once it is Ready.
    /// </summary>
    [HarmonyPatch(typeof(Container),"GetHoverText")] static class ChestHover
    {
        static void Postfix(Container __instance,ref string __result)
        {var f=__instance.GetComponent<FireworkPiece>();if(f&&f.Ready)__result=f.GetHoverText();}
    }
    [HarmonyPatch(typeof(Container),"Interact")] static class ChestInteract
    {
        static bool Prefix(Container __instance,Humanoid character,bool hold,bool alt,ref bool __result)
        {
            // Non-firework containers and pieces that are not Ready keep vanilla behaviour. While
            // running, with alt, or for a torch-holding player, FireworkPiece handles the
            // interaction; otherwise the chest opens normally.
            var f=__instance.GetComponent<FireworkPiece>();if(!f||!f.Ready)return true;
            if(f.Running||alt||FireworkPiece.HasTorch(character as Player)){__result=f.Interact(character,hold,alt);return false;}
            return true;
        }
    }
    /// <summary>
    /// Every item used on a firework piece goes to FireworkPiece, never to the vanilla container.
    /// </summary>
    [HarmonyPatch(typeof(Container),"UseItem")] static class ChestItem
    {static bool Prefix(Container __instance,Humanoid user,ItemDrop.ItemData item,ref bool __result)
     {var f=__instance.GetComponent<FireworkPiece>();if(!f)return true;__result=f.UseItem(user,item);return false;}}
    /// <summary>
    /// Blocks the open, stack and take-all requests while a firework piece is running; other
    /// containers yield null, which lets the call through.
    /// </summary>
    [HarmonyPatch] static class ChestLock{static IEnumerable<System.Reflection.MethodBase> TargetMethods()=>new[]{"RPC_RequestOpen","RPC_RequestStack","RPC_RequestTakeAll"}.Select(name=>AccessTools.Method(typeof(Container),name));
    static bool Prefix(Container __instance)=>__instance.GetComponent<FireworkPiece>()?.Running!=true;}
}
