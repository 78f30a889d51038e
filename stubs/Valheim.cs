// Stand-in for Valheim's game types (global namespace): a plain replacement with the members that EvbeZo calls, as one peer
// that is its own server, like a single-player world. ZDOs, RPCs, the network time, boxes and inventories do their real work.
using System;using System.Collections.Generic;using System.Linq;using System.Runtime.CompilerServices;using System.Text.RegularExpressions;using UnityEngine;using UnityEngine.Audio;

/// <summary>
/// Valheim's GetStableHashCode mixes two running hashes over alternate characters, so the numbers
/// here differ from the game's.
/// </summary>
public static class StringExtensionMethods{public static int GetStableHashCode(this string text){unchecked{int hash=5381;foreach(char c in text)hash=hash*33^c;return hash;}}}
public interface Hoverable{string GetHoverText();string GetHoverName();}
public interface Interactable{bool Interact(Humanoid user,bool hold,bool alt);bool UseItem(Humanoid user,ItemDrop.ItemData item);}
public readonly record struct ZDOID(long UserID,uint ID){public static ZDOID None=>default;public override string ToString()=>UserID+":"+ID;}
public struct Vector2i{public int x,y;public Vector2i(int x,int y){this.x=x;this.y=y;}}
public static class ZDOVars{public static readonly int s_leftItem="LeftItem".GetStableHashCode(),s_rightItem="RightItem".GetStableHashCode();}
public sealed class ZNet:MonoBehaviour
{
    public static ZNet instance;internal long ticks=new DateTime(2026,1,1).Ticks;
    void Awake()=>instance=this;
    /// <summary>
    /// Always 1 here, whereas Valheim gives each session its own generated ID.
    /// </summary>
    public static long GetUID()=>1;
    public DateTime GetTime()=>new(ticks);
}
public sealed class ZDO
{
    static uint next;
    public readonly ZDOID m_uid=new(ZNet.GetUID(),++next);
    readonly Dictionary<(int,Type),object> values=new();
    public long GetOwner()=>ZNet.GetUID();
    T Get<T>(int hash,T fallback)=>values.TryGetValue((hash,typeof(T)),out var value)?(T)value:fallback;
    public int GetInt(string name,int fallback=0)=>Get(name.GetStableHashCode(),fallback);
    public int GetInt(int hash,int fallback=0)=>Get(hash,fallback);
    public long GetLong(string name,long fallback=0)=>Get(name.GetStableHashCode(),fallback);
    public float GetFloat(string name,float fallback=0)=>Get(name.GetStableHashCode(),fallback);
    public bool GetBool(string name,bool fallback=false)=>Get(name.GetStableHashCode(),fallback);
    public ZDOID GetZDOID(string name)=>Get(name.GetStableHashCode(),ZDOID.None);
    public void Set<T>(string name,T value)=>Set(name.GetStableHashCode(),value);
    public void Set<T>(int hash,T value)=>values[(hash,typeof(T))]=value;
}
public sealed class ZPackage
{
    readonly List<object> items;int read;
    public ZPackage(){items=new();}
    public ZPackage(ZPackage source){items=new(source.items);}
    public void Write<T>(T value)=>items.Add(value);
    public int ReadInt()=>(int)items[read++];
    public long ReadLong()=>(long)items[read++];
    public float ReadSingle()=>(float)items[read++];
    public ZDOID ReadZDOID()=>(ZDOID)items[read++];
}
public sealed class ZNetView:MonoBehaviour
{
    ZDO zdo;Dictionary<string,Action<long,object>> rpcs;
    void Awake(){rpcs=new();zdo=new();ZNetScene.instance.m_instances[zdo.m_uid]=gameObject;}
    public bool IsValid()=>zdo!=null&&this;
    public ZDO GetZDO()=>zdo;
    public bool IsOwner()=>IsValid()&&zdo.GetOwner()==ZNet.GetUID();
    public void Register<T>(string name,Action<long,T> handler)=>rpcs[name]=(sender,argument)=>handler(sender,(T)argument);
    public void InvokeRPC(string method,params object[] parameters)=>InvokeRPC(zdo.GetOwner(),method,parameters);
    /// <summary>
    /// Only a call aimed at this peer's UID runs, and only its first parameter reaches the handler;
    /// a call to everybody (target 0), which Valheim also runs locally, is dropped here.
    /// </summary>
    public void InvokeRPC(long target,string method,params object[] parameters)
    {if(target==ZNet.GetUID()&&rpcs.TryGetValue(method,out var rpc))rpc(ZNet.GetUID(),parameters[0] is ZPackage package?new ZPackage(package):parameters[0]);}
}
public sealed class ZNetScene:MonoBehaviour
{
    public static ZNetScene instance;public List<GameObject> m_prefabs=new();
    Dictionary<int,GameObject> m_namedPrefabs=new();internal readonly Dictionary<ZDOID,GameObject> m_instances=new();
    [MethodImpl(MethodImplOptions.NoInlining)] void Awake(){instance=this;foreach(var prefab in m_prefabs)m_namedPrefabs[prefab.name.GetStableHashCode()]=prefab;}
    public GameObject GetPrefab(string name)=>m_namedPrefabs.TryGetValue(name.GetStableHashCode(),out var prefab)?prefab:null;
    public GameObject FindInstance(ZDOID id)=>m_instances.TryGetValue(id,out var found)&&found?found:null;
    public void Destroy(GameObject go){m_instances.Remove(go.GetComponent<ZNetView>().GetZDO().m_uid);UnityEngine.Object.Destroy(go);}
}
public sealed class ObjectDB:MonoBehaviour
{
    public static ObjectDB instance;public List<GameObject> m_items=new();
    [MethodImpl(MethodImplOptions.NoInlining)] void Awake()=>instance=this;
    [MethodImpl(MethodImplOptions.NoInlining)] public void CopyOtherDB(ObjectDB other)=>m_items=new(other.m_items);
    public GameObject GetItemPrefab(string name)=>m_items.FirstOrDefault(item=>item.name==name);
}
public sealed class ItemDrop:MonoBehaviour
{
    public ItemData m_itemData=new();
    public sealed class ItemData
    {
        public SharedData m_shared=new();public int m_stack=1;public Vector2i m_gridPos;public GameObject m_dropPrefab;
        public ItemData Clone()=>(ItemData)MemberwiseClone();
        public sealed class SharedData{public string m_name;public PieceTable m_buildPieces;}
    }
}
public sealed class PieceTable:MonoBehaviour{public List<GameObject> m_pieces=new();}
public sealed class Inventory
{
    readonly List<ItemDrop.ItemData> m_inventory=new();readonly int m_width,m_height;
    public Inventory(int width,int height){m_width=width;m_height=height;}
    public List<ItemDrop.ItemData> GetAllItems()=>m_inventory;
    public int CountItems(string name)=>m_inventory.Where(item=>item.m_shared.m_name==name).Sum(item=>item.m_stack);
    public bool AddItem(GameObject prefab,int amount){var item=prefab.GetComponent<ItemDrop>().m_itemData.Clone();item.m_stack=amount;item.m_dropPrefab=prefab;return AddItem(item);}
    /// <summary>
    /// Every call takes a new free slot, scanning rows top to bottom and left to right, with no
    /// merging into existing stacks and no stack limit, unlike Valheim.
    /// </summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        for(int y=0;y<m_height;y++)for(int x=0;x<m_width;x++)
            if(!m_inventory.Any(i=>i.m_gridPos.x==x&&i.m_gridPos.y==y)){item.m_gridPos=new(x,y);m_inventory.Add(item);return true;}
        return false;
    }
    public void RemoveItem(ItemDrop.ItemData item)=>m_inventory.Remove(item);
    public void RemoveItem(string name,int amount)
    {
        foreach(var item in m_inventory.Where(i=>i.m_shared.m_name==name).OrderBy(i=>i.m_gridPos.y).ThenBy(i=>i.m_gridPos.x).ToArray())
        {
            int taken=Math.Min(item.m_stack,amount);item.m_stack-=taken;amount-=taken;
            if(item.m_stack==0)m_inventory.Remove(item);if(amount==0)return;
        }
    }
}
public sealed class Piece:MonoBehaviour
{
    public enum PieceCategory{Misc,Crafting,BuildingWorkbench,Furniture}
    public sealed class Requirement{public ItemDrop m_resItem;public int m_amount=1;public bool m_recover=true;}
    public string m_name,m_description;public PieceCategory m_category;public Requirement[] m_resources=new Requirement[0];
    public long GetCreator()=>GetComponent<ZNetView>().GetZDO().GetLong("creator");
    public void SetCreator(long uid)=>GetComponent<ZNetView>().GetZDO().Set("creator",uid);
}
public sealed class WearNTear:MonoBehaviour{public GameObject m_new,m_worn,m_broken,m_wet,m_snow,m_snowWorn,m_snowBroken;}
public sealed class EffectList
{
    public sealed class EffectData{public GameObject m_prefab;public bool m_enabled=true;}
    public EffectData[] m_effectPrefabs=new EffectData[0];
    public bool HasEffects()=>m_effectPrefabs.Any(effect=>effect.m_enabled&&effect.m_prefab);
    public GameObject[] Create(Vector3 basePos,Quaternion baseRot)=>m_effectPrefabs.Where(effect=>effect.m_enabled&&effect.m_prefab).Select(effect=>UnityEngine.Object.Instantiate(effect.m_prefab,basePos,baseRot)).ToArray();
}
public sealed class Fireplace:MonoBehaviour
{
    public sealed class FireworkItem{public ItemDrop m_fireworkItem;public int m_fireworkItemCount=1;public EffectList m_fireworksEffects=new();}
    public FireworkItem[] m_fireworkItemList=new FireworkItem[0];
}
public sealed class Container:MonoBehaviour,Hoverable,Interactable
{
    public enum PrivacySetting{Private,Group,Public}
    public string m_name="Chest";public int m_width=3,m_height=2;public PrivacySetting m_privacy;
    ZNetView m_nview;Inventory m_inventory;bool m_inUse;
    void Awake()
    {
        m_nview=GetComponent<ZNetView>();m_inventory=new(m_width,m_height);
        m_nview.Register<long>("RequestOpen",RPC_RequestOpen);m_nview.Register<long>("RequestStack",RPC_RequestStack);m_nview.Register<long>("RequestTakeAll",RPC_RequestTakeAll);
    }
    public string GetHoverName()=>m_name;
    [MethodImpl(MethodImplOptions.NoInlining)] public string GetHoverText()=>Localization.instance.Localize(m_name+"\n[<color=yellow><b>$KEY_Use</b></color>] Open");
    /// <summary>
    /// Valheim checks ward access, privacy and whether the box is in use before asking to open it;
    /// this stub always asks.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public bool Interact(Humanoid character,bool hold,bool alt){if(hold)return false;m_nview.InvokeRPC("RequestOpen",Player.m_localPlayer.GetPlayerID());return true;}
    [MethodImpl(MethodImplOptions.NoInlining)] public bool UseItem(Humanoid user,ItemDrop.ItemData item)=>false;
    public bool IsInUse()=>m_inUse;
    public void SetInUse(bool inUse)=>m_inUse=inUse;
    public Inventory GetInventory()=>m_inventory;
    public void StackAll()=>m_nview.InvokeRPC("RequestStack",Player.m_localPlayer.GetPlayerID());
    public void TakeAll()=>m_nview.InvokeRPC("RequestTakeAll",Player.m_localPlayer.GetPlayerID());
    /// <summary>
    /// Load is empty and nothing writes the items to the ZDO, so a box's contents live only in this
    /// Inventory, unlike Valheim, which keeps them in the ZDO.
    /// </summary>
    void Load(){}
    [MethodImpl(MethodImplOptions.NoInlining)] void RPC_RequestOpen(long uid,long playerID)=>m_inUse=true;
    [MethodImpl(MethodImplOptions.NoInlining)] void RPC_RequestStack(long uid,long playerID)=>Move(Player.m_localPlayer.GetInventory(),m_inventory,item=>m_inventory.CountItems(item.m_shared.m_name)>0);
    [MethodImpl(MethodImplOptions.NoInlining)] void RPC_RequestTakeAll(long uid,long playerID)=>Move(m_inventory,Player.m_localPlayer.GetInventory(),item=>true);
    static void Move(Inventory from,Inventory to,Func<ItemDrop.ItemData,bool> which){foreach(var item in from.GetAllItems().Where(which).ToArray())if(to.AddItem(item))from.RemoveItem(item);}
}
public class Character:MonoBehaviour
{
    protected ZNetView m_nview;
    protected virtual void Awake()=>m_nview=GetComponent<ZNetView>();
    public bool IsDead()=>false;
    public void Message(MessageHud.MessageType type,string msg)=>StandIn.Print("["+type+"] "+msg);
}
public class Humanoid:Character
{
    readonly Inventory m_inventory=new(8,4);
    public Inventory GetInventory()=>m_inventory;
    public void EquipItem(ItemDrop.ItemData item)=>m_nview.GetZDO().Set(ZDOVars.s_rightItem,item.m_dropPrefab.name.GetStableHashCode());
}
public sealed class Player:Humanoid
{
    public static Player m_localPlayer;public long m_playerID=4242;
    protected override void Awake(){base.Awake();m_localPlayer=this;}
    public long GetPlayerID()=>m_playerID;
    public ZDOID GetZDOID()=>m_nview.GetZDO().m_uid;
    [MethodImpl(MethodImplOptions.NoInlining)] bool TakeInput()=>true;
}
public sealed class PlayerController:MonoBehaviour{[MethodImpl(MethodImplOptions.NoInlining)] bool TakeInput()=>true;}
public sealed class GameCamera:MonoBehaviour
{
    void LateUpdate()=>UpdateMouseCapture();
    /// <summary>
    /// The cursor is locked on every LateUpdate, whereas Valheim releases it while menus or other
    /// panels are shown.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] void UpdateMouseCapture(){ZCursor.LockState=CursorLockMode.Locked;ZCursor.Visible=false;}
}
public static class ZCursor{public static CursorLockMode LockState;public static bool Visible;public static void Show()=>Visible=true;}
public sealed class AudioMan:MonoBehaviour{public static AudioMan instance;public AudioMixer m_masterMixer;void Awake()=>instance=this;}
public sealed class MessageHud:MonoBehaviour{public enum MessageType{TopLeft=1,Center=2}}
public sealed class Localization
{
    public static Localization instance{get;}=new();
    readonly Dictionary<string,string> words=new(){["KEY_Use"]="E"};
    /// <summary>
    /// Only KEY_Use is translated; any other $word is left as it is, whereas Valheim looks each
    /// word up in its language tables.
    /// </summary>
    public string Localize(string text)=>Regex.Replace(text,@"\$(\w+)",m=>words.TryGetValue(m.Groups[1].Value,out var word)?word:m.Value);
}
public sealed class PrivateArea:MonoBehaviour
{
    static readonly List<PrivateArea> m_allAreas=new();public float m_radius=32;List<long> m_permitted;
    void Awake(){m_permitted=new();m_allAreas.Add(this);}
    void OnDestroy()=>m_allAreas.Remove(this);
    /// <summary>
    /// Always enabled here, whereas in Valheim a ward counts only while it is switched on.
    /// </summary>
    bool IsEnabled()=>true;
    public bool IsInside(Vector3 point,float radius)=>Vector3.Distance(transform.position,point)<m_radius+radius;
    public bool IsPermitted(long playerID)=>m_permitted.Contains(playerID);
    public void AddPermitted(long playerID)=>m_permitted.Add(playerID);
    public static bool CheckAccess(Vector3 point)
    {long id=Player.m_localPlayer.GetPlayerID();return m_allAreas.Where(a=>a.IsEnabled()&&a.IsInside(point,0)).All(a=>a.GetComponent<Piece>().GetCreator()==id||a.IsPermitted(id));}
}
