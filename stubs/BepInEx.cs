// Stand-in for BepInEx 5 (BepInEx, BepInEx.Configuration, BepInEx.Logging): the plugin base, its .cfg file and its log.
// It also stands in for the one member of HarmonyX (the Harmony that BepInEx ships) that EvbeZo calls and Lib.Harmony lacks.
using System;using System.Collections.Generic;using System.Globalization;using System.IO;using System.Linq;using System.Reflection;using BepInEx.Configuration;using BepInEx.Logging;using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)] public sealed class BepInPlugin(string GUID,string Name,string Version):Attribute{public string GUID=GUID,Name=Name,Version=Version;}
    public static class Paths{public static string ConfigPath="BepInEx/config";}
    public abstract class BaseUnityPlugin:MonoBehaviour
    {
        public ConfigFile Config{get;}public ManualLogSource Logger{get;}
        protected BaseUnityPlugin(){var info=GetType().GetCustomAttribute<BepInPlugin>();Logger=new(info.Name);Config=new(Path.Combine(Paths.ConfigPath,info.GUID+".cfg"),true);}
    }
}
namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly string path;readonly Dictionary<string,string> read=new();readonly List<(string section,string key,string description,Func<string> value)> entries=new();
        public bool SaveOnConfigSet{get;set;}=true;
        /// <summary>
        /// saveOnInit is ignored: BepInEx writes a new file at once when it is true, while this
        /// stub writes only when Bind or Save runs.
        /// </summary>
        public ConfigFile(string configPath,bool saveOnInit)
        {
            path=configPath;string section="";if(!File.Exists(path))return;
            foreach(var line in File.ReadAllLines(path).Select(l=>l.Trim()).Where(l=>l.Length>0&&l[0]!='#'))
                if(line[0]=='[')section=line.Trim('[',']');else if(line.IndexOf('=') is int at and >0)read[section+"."+line[..at].Trim()]=line[(at+1)..].Trim();
        }
        /// <summary>
        /// Binding the same key twice adds a second entry here, whereas BepInEx returns the entry
        /// already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,string description)
        {
            var entry=new ConfigEntry<T>(this,read.TryGetValue(section+"."+key,out var text)?(T)Convert.ChangeType(text,typeof(T),CultureInfo.InvariantCulture):defaultValue);
            entries.Add((section,key,description,()=>Convert.ToString(entry.Value,CultureInfo.InvariantCulture)));Save();return entry;
        }
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path,entries.GroupBy(e=>e.section).SelectMany(s=>s.SelectMany(e=>new[]{"","## "+e.description,e.key+" = "+e.value()}).Prepend("["+s.Key+"]")));
        }
    }
    public sealed class ConfigEntry<T>(ConfigFile file,T initial)
    {
        T current=initial;
        public T Value{get=>current;set{current=value;if(file.SaveOnConfigSet)file.Save();}}
    }
}
namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data)=>StandIn.Print("[Info   :"+sourceName+"] "+data);
        public void LogWarning(object data)=>StandIn.Print("[Warning:"+sourceName+"] "+data);
    }
}
namespace HarmonyLib
{
    public static class HarmonyXMembers{public static void UnpatchSelf(this Harmony harmony)=>harmony.UnpatchAll(harmony.Id);}
}
