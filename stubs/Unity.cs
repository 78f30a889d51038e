// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): a plain replacement with the members that EvbeZo calls.
// Nothing is drawn or played; objects, components, activation, cloning, transforms and the maths are real.
using System;using System.Collections;using System.Collections.Generic;using System.Linq;using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string ownName;internal bool destroyed;
        public virtual string name{get=>ownName;set=>ownName=value;}
        public static implicit operator bool(Object o)=>o is not null&&!o.destroyed;
        /// <summary>
        /// worldPositionStays is ignored: the clone always keeps the original's local position,
        /// rotation and scale under the new parent, as Unity does only when the flag is false.
        /// </summary>
        public static GameObject Instantiate(GameObject original,Transform parent,bool worldPositionStays=false)=>Clone(original,parent).Wake();
        public static GameObject Instantiate(GameObject original,Vector3 position,Quaternion rotation)
        {var g=Clone(original,null);g.transform.position=position;g.transform.rotation=rotation;return g.Wake();}
        static GameObject Clone(GameObject source,Transform parent)
        {
            // Unity names a clone's root after the original with (Clone) appended; here every copy
            // keeps the original's name.
            var g=new GameObject(source.name){layer=source.layer,active=source.active};g.transform.SetParent(parent,false);
            g.transform.localPosition=source.transform.localPosition;g.transform.localRotation=source.transform.localRotation;g.transform.localScale=source.transform.localScale;
            foreach(var c in source.components)g.components.Add(c.CopyTo(g));
            foreach(Transform child in source.transform)Clone(child.gameObject,g.transform);
            return g;
        }
        /// <summary>
        /// Unity defers destruction to the end of the frame; here the object is destroyed at once
        /// and OnDestroy runs before Destroy returns, so later code in the same frame already sees
        /// it as null.
        /// </summary>
        public static void Destroy(Object o)
        {
            if(!o)return;
            if(o is GameObject g){foreach(Transform child in g.transform)Destroy(child.gameObject);foreach(var c in g.components.ToArray())Destroy(c);g.transform.SetParent(null);}
            if(o is Component k){k.gameObject.components.Remove(k);if(k.awoken)k.Call("OnDestroy");}
            o.destroyed=true;
        }
        public static void DestroyImmediate(Object o)=>Destroy(o);
    }
    public class Component:Object
    {
        public GameObject gameObject;internal bool awoken,started;
        static readonly Dictionary<(Type,string),MethodInfo> methods=new();
        public override string name{get=>gameObject.name;set=>gameObject.name=value;}
        public Transform transform=>gameObject.transform;
        public T GetComponent<T>()=>gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive=false)=>gameObject.GetComponentsInChildren<T>(includeInactive);
        /// <summary>
        /// Components are copied field by field, so a clone shares lists and arrays with the
        /// original and still points at the original's objects, unlike Unity, which copies
        /// serialized fields and remaps references inside the copied hierarchy.
        /// </summary>
        internal Component CopyTo(GameObject g){var c=(Component)MemberwiseClone();c.gameObject=g;c.awoken=c.started=false;return c;}
        internal void Call(string message)
        {
            var type=GetType();
            if(!methods.TryGetValue((type,message),out var method))
                for(var t=type;t!=null&&method==null;t=t.BaseType)methods[(type,message)]=method=t.GetMethod(message,BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.DeclaredOnly);
            try{method?.Invoke(this,null);}catch(TargetInvocationException e){System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException);}
        }
    }
    public class Behaviour:Component{public bool enabled=true;}
    public class MonoBehaviour:Behaviour{}
    public enum PrimitiveType{Sphere,Capsule,Cylinder,Cube}
    public sealed class GameObject:Object
    {
        internal static readonly List<GameObject> all=new();
        internal readonly List<Component> components=new();internal bool active=true;
        public readonly Transform transform;public int layer;
        public GameObject(string name="New Game Object"){this.name=name;transform=new Transform{gameObject=this};all.Add(this);}
        public bool activeSelf=>active;
        public bool activeInHierarchy=>active&&(transform.parent==null||transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Unity also sends OnEnable and OnDisable when activity changes; this stub only sends
        /// Awake, once, the first time a component is active in the hierarchy.
        /// </summary>
        public void SetActive(bool value){active=value;Wake();}
        public T AddComponent<T>()where T:Component,new()
        {
            var c=new T{gameObject=this};components.Add(c);
            if(c is ParticleSystem)AddComponent<ParticleSystemRenderer>();
            Wake();return c;
        }
        public T GetComponent<T>()=>components.OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive=false)=>!includeInactive&&!activeInHierarchy?new T[0]
            :components.OfType<T>().Concat(transform.children.SelectMany(c=>c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        public static GameObject CreatePrimitive(PrimitiveType type){var g=new GameObject(type.ToString());g.AddComponent<MeshRenderer>();return g;}
        internal GameObject Wake()
        {
            if(!activeInHierarchy)return this;
            foreach(var c in components.ToArray())if(!c.awoken){c.awoken=true;if(c is MonoBehaviour)c.Call("Awake");}
            foreach(Transform child in transform)child.gameObject.Wake();
            return this;
        }
    }
    public sealed class Transform:Component,IEnumerable
    {
        Transform up_;internal readonly List<Transform> children=new();
        public Vector3 localPosition,localScale=Vector3.one;public Quaternion localRotation=Quaternion.identity;
        public Transform parent=>up_;
        public void SetParent(Transform parent,bool worldPositionStays=true)
        {
            Vector3 at=position;Quaternion turn=rotation;up_?.children.Remove(this);up_=parent;parent?.children.Add(this);
            if(worldPositionStays){position=at;rotation=turn;}
            gameObject.Wake();
        }
        public Vector3 lossyScale=>up_==null?localScale:Vector3.Scale(up_.lossyScale,localScale);
        public Vector3 position{get=>up_==null?localPosition:up_.position+up_.rotation*Vector3.Scale(up_.lossyScale,localPosition);
            set=>localPosition=up_==null?value:Vector3.Scale(Quaternion.Inverse(up_.rotation)*(value-up_.position),up_.lossyScale.Inverse());}
        public Quaternion rotation{get=>up_==null?localRotation:up_.rotation*localRotation;set=>localRotation=up_==null?value:Quaternion.Inverse(up_.rotation)*value;}
        public Vector3 eulerAngles=>rotation.eulerAngles;
        public Vector3 up=>rotation*Vector3.up;
        public IEnumerator GetEnumerator()=>children.ToArray().GetEnumerator();
    }
    public struct Vector2{public float x,y;public static Vector2 zero=>default;}
    public struct Vector3
    {
        public float x,y,z;
        public Vector3(float x,float y,float z=0){this.x=x;this.y=y;this.z=z;}
        public static Vector3 zero=>default;public static Vector3 one=>new(1,1,1);public static Vector3 up=>new(0,1,0);public static Vector3 right=>new(1,0,0);public static Vector3 forward=>new(0,0,1);
        public static Vector3 operator+(Vector3 a,Vector3 b)=>new(a.x+b.x,a.y+b.y,a.z+b.z);
        public static Vector3 operator-(Vector3 a,Vector3 b)=>new(a.x-b.x,a.y-b.y,a.z-b.z);
        public static Vector3 operator*(Vector3 a,float d)=>new(a.x*d,a.y*d,a.z*d);
        public static Vector3 Scale(Vector3 a,Vector3 b)=>new(a.x*b.x,a.y*b.y,a.z*b.z);
        internal Vector3 Inverse()=>new(1/x,1/y,1/z);
        public static float Dot(Vector3 a,Vector3 b)=>a.x*b.x+a.y*b.y+a.z*b.z;
        public static Vector3 Cross(Vector3 a,Vector3 b)=>new(a.y*b.z-a.z*b.y,a.z*b.x-a.x*b.z,a.x*b.y-a.y*b.x);
        public float magnitude=>MathF.Sqrt(Dot(this,this));
        public Vector3 normalized=>magnitude>1e-5f?this*(1/magnitude):zero;
        public static float Distance(Vector3 a,Vector3 b)=>(a-b).magnitude;
        public override string ToString()=>$"({x:0.0}, {y:0.0}, {z:0.0})";
    }
    public struct Quaternion
    {
        public float x,y,z,w;
        public Quaternion(float x,float y,float z,float w){this.x=x;this.y=y;this.z=z;this.w=w;}
        public static Quaternion identity=>new(0,0,0,1);
        static Quaternion Axis(Vector3 a,float degrees){float h=degrees*MathF.PI/360,s=MathF.Sin(h);return new(a.x*s,a.y*s,a.z*s,MathF.Cos(h));}
        public static Quaternion Euler(float x,float y,float z)=>Axis(Vector3.up,y)*Axis(Vector3.right,x)*Axis(Vector3.forward,z);
        public static Quaternion Inverse(Quaternion q)=>new(-q.x,-q.y,-q.z,q.w);
        public static Quaternion FromToRotation(Vector3 from,Vector3 to)
        {
            from=from.normalized;to=to.normalized;float d=Vector3.Dot(from,to);
            if(d<-.99999f){var side=Vector3.Cross(Vector3.right,from);return Axis((side.magnitude<1e-3f?Vector3.Cross(Vector3.up,from):side).normalized,180);}
            var c=Vector3.Cross(from,to);var q=new Quaternion(c.x,c.y,c.z,1+d);float n=MathF.Sqrt(q.x*q.x+q.y*q.y+q.z*q.z+q.w*q.w);
            return new(q.x/n,q.y/n,q.z/n,q.w/n);
        }
        public static Quaternion operator*(Quaternion a,Quaternion b)=>new(a.w*b.x+a.x*b.w+a.y*b.z-a.z*b.y,a.w*b.y-a.x*b.z+a.y*b.w+a.z*b.x,a.w*b.z+a.x*b.y-a.y*b.x+a.z*b.w,a.w*b.w-a.x*b.x-a.y*b.y-a.z*b.z);
        public static Vector3 operator*(Quaternion q,Vector3 v){var u=new Vector3(q.x,q.y,q.z);var t=Vector3.Cross(u,v)*2;return v+t*q.w+Vector3.Cross(u,t);}
        public Vector3 eulerAngles
        {
            get
            {
                static float Deg(double r)=>(float)((r*180/Math.PI%360+360)%360);
                return new(Deg(Math.Asin(Math.Clamp(-2*(y*z-w*x),-1,1))),Deg(Math.Atan2(2*(x*z+w*y),1-2*(x*x+y*y))),Deg(Math.Atan2(2*(x*y+w*z),1-2*(x*x+z*z))));
            }
        }
    }
    public struct Color{public float r,g,b,a;public Color(float r,float g,float b,float a=1){this.r=r;this.g=g;this.b=b;this.a=a;}}
    public struct Rect{public float x,y,width,height;public Rect(float x,float y,float width,float height){this.x=x;this.y=y;this.width=width;this.height=height;}}
    public static class Mathf
    {
        public static int Min(int a,int b)=>Math.Min(a,b);public static float Max(float a,float b)=>Math.Max(a,b);
        public static float Clamp(float v,float min,float max)=>Math.Clamp(v,min,max);public static float Clamp01(float v)=>Math.Clamp(v,0,1);
        public static float Round(float v)=>MathF.Round(v);public static int RoundToInt(float v)=>(int)MathF.Round(v);public static float Sin(float v)=>MathF.Sin(v);
        public static float MoveTowards(float current,float target,float maxDelta)=>Math.Abs(target-current)<=maxDelta?target:current+Math.Sign(target-current)*maxDelta;
    }
    public static class Time{public static int frameCount;public static float time,unscaledTime,deltaTime,unscaledDeltaTime;}
    public static class Screen{public static int width=1920,height=1080;}
    public enum CursorLockMode{None,Locked,Confined}
    public enum KeyCode{None,Escape}
    public enum EventType{Repaint,KeyDown,Used}
    public sealed class Event{public static Event current=new();public EventType type;public KeyCode keyCode;public void Use()=>type=EventType.Used;}
    public sealed class Shader:Object{}
    public sealed class Material:Object
    {
        readonly Dictionary<string,Color> colors=new();public Shader shader;
        public Material(Shader shader){this.shader=shader;}
        public Material(Material source){name=source.name;shader=source.shader;colors=new(source.colors);}
        /// <summary>
        /// Unity answers from the shader's properties; here only a colour set through SetColor
        /// counts.
        /// </summary>
        public bool HasProperty(string property)=>colors.ContainsKey(property);
        public void SetColor(string property,Color color)=>colors[property]=color;
    }
    public class Texture2D:Object
    {
        readonly Color[] pixels;readonly int width;
        public Texture2D(int width,int height){this.width=width;pixels=new Color[width*height];}
        public void SetPixel(int x,int y,Color color)=>pixels[y*width+x]=color;
        public void Apply(){}
    }
    public class Renderer:Component{public bool enabled=true;public Material[] sharedMaterials=new Material[0];public Material sharedMaterial{get=>sharedMaterials.FirstOrDefault();set=>sharedMaterials=new[]{value};}}
    public sealed class MeshRenderer:Renderer{}
    public sealed class ParticleSystemRenderer:Renderer{}
    public sealed class Light:Behaviour{public Color color;public float range,intensity;}
    public enum ParticleSystemSimulationSpace{Local,World}
    public enum ParticleSystemShapeType{Sphere,Cone}
    public sealed class ParticleSystem:Component
    {
        public sealed class MainModule{public float startLifetime,startSpeed,startSize;public Color startColor;public int maxParticles;public ParticleSystemSimulationSpace simulationSpace;}
        public sealed class EmissionModule{public float rateOverTime;}
        public sealed class ShapeModule{public ParticleSystemShapeType shapeType;public float angle,radius;}
        public struct EmitParams{public Vector3 position,velocity;public Color startColor;public float startSize,startLifetime;}
        public MainModule main=new();public EmissionModule emission=new();public ShapeModule shape=new();
        public bool isPlaying;public int particleCount;
        public void Play()=>isPlaying=true;
        /// <summary>
        /// Emit only adds to particleCount: nothing is simulated, maxParticles is not applied and
        /// the count never falls, unlike Unity, where particles die after their lifetime.
        /// </summary>
        public void Emit(EmitParams emitParams,int count)=>particleCount+=count;
    }
    public enum AudioRolloffMode{Logarithmic,Linear}
    public sealed class AudioClip:Object
    {
        internal float[] samples;
        public static AudioClip Create(string name,int lengthSamples,int channels,int frequency,bool stream)=>new(){name=name,samples=new float[lengthSamples*channels]};
        public bool SetData(float[] data,int offsetSamples){Array.Copy(data,0,samples,offsetSamples,Math.Min(data.Length,samples.Length-offsetSamples));return true;}
    }
    public sealed class AudioSource:Behaviour
    {
        public AudioClip clip;public Audio.AudioMixerGroup outputAudioMixerGroup;public AudioRolloffMode rolloffMode;
        public float volume=1,pitch=1,spatialBlend,minDistance,maxDistance;public bool loop,isPlaying;
        /// <summary>
        /// isPlaying is a plain field that stays true until Stop; in Unity it turns false by itself
        /// when a clip that does not loop ends.
        /// </summary>
        public void Play()=>isPlaying=true;public void Stop()=>isPlaying=false;
    }
}
namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup:Object{}
    public sealed class AudioMixer:Object{public AudioMixerGroup[] groups=new AudioMixerGroup[0];public AudioMixerGroup[] FindMatchingGroups(string path)=>groups.Where(g=>g.name.StartsWith(path)).ToArray();}
}
