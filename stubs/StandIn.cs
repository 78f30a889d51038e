// Stand-in only (no Valheim name): the host's part that the example and the tests share. It starts a world with the vanilla
// prefabs that EvbeZo looks up, loads a plugin as BepInEx does, places pieces as the player, steps frames (1/30 s each),
// queues the player's clicks and keys for the next OnGUI pass, and ends the world.
using System;using System.Collections.Generic;using System.Linq;using UnityEngine;using UnityEngine.Audio;

public static class StandIn
{
    public static readonly List<string> Log=new();
    public static string Screen=>string.Join("\n",GUI.screen);
    static Transform vanilla;static readonly List<GameObject> items=new();
    public static void Print(string line){Log.Add(line);Console.WriteLine(line);}
    public static T Load<T>()where T:MonoBehaviour,new()=>new GameObject("BepInEx_Manager").AddComponent<T>();
    public static Player StartWorld(bool firePit=true)
    {
        new GameObject("_ZNet").AddComponent<ZNet>();
        var root=new GameObject("vanilla prefabs");root.SetActive(false);vanilla=root.transform;items.Clear();
        var shader=new Shader{name="Custom/Piece"};var wood=new Material(shader){name="woodwall"};wood.SetColor("_Color",new Color(1,1,1));
        Item("Wood","$item_wood");Item("Resin","$item_resin");Item("Torch","$item_torch");
        Item("Hammer","$item_hammer").m_itemData.m_shared.m_buildPieces=Prefab("_HammerPieceTable").AddComponent<PieceTable>();
        var chest=Prefab("piece_chest_wood");chest.AddComponent<ZNetView>();chest.AddComponent<Piece>().m_name="$piece_chestwood";
        chest.AddComponent<WearNTear>();chest.AddComponent<Container>();Prefab("New",chest.transform).AddComponent<MeshRenderer>().sharedMaterial=wood;
        Prefab("wood_pole").AddComponent<MeshRenderer>().sharedMaterial=wood;
        var ward=Prefab("guard_stone");ward.AddComponent<ZNetView>();ward.AddComponent<Piece>();ward.AddComponent<PrivateArea>();
        var fire=Prefab("fire_pit");Prefab("sparks",fire.transform).AddComponent<ParticleSystem>().GetComponent<ParticleSystemRenderer>().sharedMaterial=new(shader){name="flame_spark"};
        fire.AddComponent<Fireplace>().m_fireworkItemList=new[]{Firework("FireworksRocket_Red",1),Firework("FireworksRocket_Blue",2)};
        var sfx=new AudioMixerGroup{name="SFX"};Prefab("sfx_firework_explode").AddComponent<AudioSource>().outputAudioMixerGroup=sfx;
        var scene=new GameObject("_ZNetScene");scene.SetActive(false);
        scene.AddComponent<ZNetScene>().m_prefabs.AddRange(vanilla.Cast<Transform>().Select(t=>t.gameObject).Where(g=>firePit||g!=fire));scene.SetActive(true);
        var db=new GameObject("_ObjectDB");db.SetActive(false);db.AddComponent<ObjectDB>().m_items.AddRange(items);db.SetActive(true);
        new GameObject("_GameCamera").AddComponent<GameCamera>();
        new GameObject("_AudioMan").AddComponent<AudioMan>().m_masterMixer=new AudioMixer{groups=new[]{sfx}};
        var player=new GameObject("Player");player.AddComponent<ZNetView>();player.AddComponent<PlayerController>();
        return player.AddComponent<Player>();
    }
    static GameObject Prefab(string name,Transform parent=null){var g=new GameObject(name);g.transform.SetParent(parent??vanilla,false);return g;}
    static ItemDrop Item(string name,string label){var drop=Prefab(name).AddComponent<ItemDrop>();drop.m_itemData.m_shared.m_name=label;items.Add(drop.gameObject);return drop;}
    static Fireplace.FireworkItem Firework(string name,int count)
    {
        var effect=Prefab("vfx_"+name);effect.AddComponent<ParticleSystem>();
        return new(){m_fireworkItem=Item(name,"$item_"+name.ToLowerInvariant()),m_fireworkItemCount=count,m_fireworksEffects=new(){m_effectPrefabs=new[]{new EffectList.EffectData{m_prefab=effect}}}};
    }
    public static GameObject Place(string prefab,Vector3 at)
    {
        var piece=UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab),at,Quaternion.identity);
        piece.GetComponent<Piece>().SetCreator(Player.m_localPlayer.GetPlayerID());Frame();return piece;
    }
    public static void Step(float seconds){for(int i=(int)Math.Round(seconds*30);i>0;i--)Frame();}
    public static void Click(string caption,int nth=1){GUI.click=(caption,nth);Frame();}
    public static void Pick(string entry){GUI.pick=entry;Frame();}
    public static void Slide(int nth,float value){GUI.slide=(nth,value);Frame();}
    public static void Press(KeyCode key){Event.current=new(){type=EventType.KeyDown,keyCode=key};Frame();}
    /// <summary>
    /// Unity calls OnGUI several times a frame, once per GUI event such as layout and repaint; this
    /// frame calls it once, so that one pass both records the screen and takes the queued input.
    /// </summary>
    static void Frame()
    {
        Time.frameCount++;Time.deltaTime=Time.unscaledDeltaTime=1/30f;Time.time+=1/30f;Time.unscaledTime=Time.time;
        if(ZNet.instance)ZNet.instance.ticks+=TimeSpan.TicksPerSecond/30;
        Send("Update");Send("LateUpdate");GUI.Begin();Send("OnGUI");GUI.End();
    }
    static void Send(string message)
    {
        GameObject.all.RemoveAll(g=>!g);
        foreach(var behaviour in GameObject.all.ToArray().SelectMany(g=>g.components.ToArray()).OfType<MonoBehaviour>())
        {
            if(!behaviour||!behaviour.awoken||!behaviour.enabled||!behaviour.gameObject.activeInHierarchy)continue;
            if(!behaviour.started){behaviour.started=true;behaviour.Call("Start");}
            if(behaviour&&behaviour.enabled)behaviour.Call(message);
        }
    }
    public static void EndWorld()
    {
        foreach(var g in GameObject.all.ToArray())if(g&&g.transform.parent==null)UnityEngine.Object.Destroy(g);
        GameObject.all.Clear();ZNet.instance=null;ZNetScene.instance=null;ObjectDB.instance=null;Player.m_localPlayer=null;AudioMan.instance=null;Log.Clear();
    }
}
