/*
 * Builds and flies the firework shells for burst patterns 1 to 3. Register makes one prefab per
 * pattern under root and records it in Prefabs, the scene's prefab list and a name-hash lookup.
 * Each spawned copy climbs along its own up axis for Climb seconds. It then emits its picture once
 * through Burst, which takes points and colors from Figure. After a further Fade seconds it
 * removes itself through ZNetScene. Pattern is the only per-copy setting, and it must be set
 * before the climb ends.
 */
using System;using System.Collections.Generic;using UnityEngine;

namespace EvbeZo;

public sealed class VikingRocket:MonoBehaviour
{
    /// <summary>
    /// Indexed by pattern number; 0 and 4 have names here but Register makes no prefab for them.
    /// </summary>
    static readonly string[] Names={"Vanilla","Bifrost","World tree","Mjolnir","Rune cycle"};
    static readonly Color[] Rainbow={new(1,0,0),new(1,.5f,0),new(1,1,0),new(0,1,0),new(0,.4f,1),new(.6f,0,1)};
    static readonly Color Bark=new(.55f,.35f,.15f),Leaf=new(.3f,1,.35f),Steel=new(.8f,.85f,.95f);
    /// <summary>
    /// Climb and Fade are in seconds and Speed is in units per second. A rocket rises 18 × 1.6 =
    /// 28.8 units, bursts, and is removed 1.6 + 2.5 = 4.1 s after it starts.
    /// </summary>
    const float Climb=1.6f,Speed=18,Fade=2.5f;
    /// <summary>
    /// Four slots indexed by pattern number; Register fills only slots 1 to 3, so slot 0 stays
    /// null.
    /// </summary>
    internal static readonly GameObject[] Prefabs=new GameObject[4];
    public int Pattern;float age;bool burst;
    /// <summary>
    /// Out-of-range values such as -1 or 5 return the fallback text instead of throwing.
    /// </summary>
    public static string PatternName(int pattern)=>pattern>=0&&pattern<Names.Length?Names[pattern]:"Unknown burst";
    internal static void Register(ZNetScene scene,Dictionary<int,GameObject> named,Transform root)
    {
        for(int pattern=1;pattern<=3;pattern++)
        {
            // Spaces are dropped from the name, so pattern 2 becomes Velvevo_Rocket_Worldtree. The
            // stable hash of that name is the lookup key below.
            var rocket=new GameObject("Velvevo_Rocket_"+Names[pattern].Replace(" ",""));rocket.transform.SetParent(root,false);
            rocket.AddComponent<ZNetView>();
            // A zero rate turns off automatic emission, so sparks appear only when Burst calls
            // Emit.
            var sparks=rocket.AddComponent<ParticleSystem>();var emission=sparks.emission;emission.rateOverTime=0;
            sparks.GetComponent<ParticleSystemRenderer>().sharedMaterial=Plugin.SparkMaterial;
            rocket.AddComponent<VikingRocket>().Pattern=pattern;
            // Dictionary.Add throws if the name hash is already present, so running Register twice
            // into the same dictionary fails on pattern 1.
            Prefabs[pattern]=rocket;scene.m_prefabs.Add(rocket);named.Add(rocket.name.GetStableHashCode(),rocket);
        }
    }
    void Update()
    {
        // During the climb the rocket only moves. The first frame after Climb sets burst and
        // emits, and only frames after that one check whether to remove the rocket.
        age+=Time.deltaTime;
        if(age<Climb){transform.position+=transform.up*(Speed*Time.deltaTime);return;}
        if(!burst){burst=true;Burst();}
        else if(age>Climb+Fade)ZNetScene.instance.Destroy(gameObject);
    }
    void Burst()
    {
        var sparks=GetComponent<ParticleSystem>();
        // Offsets are in world axes and are not rotated with the rocket. A velocity of 0.15 ×
        // offset makes each spark drift outward from the burst center. A lifetime of Fade keeps
        // the sparks alive until the rocket is removed.
        foreach(var (point,color) in Figure(Pattern))
            sparks.Emit(new ParticleSystem.EmitParams{position=transform.position+point,velocity=point*.15f,startColor=color,startSize=.35f,startLifetime=Fade},1);
        Plugin.Note("Viking rocket burst: "+PatternName(Pattern)+" at "+transform.position);
    }
    /// <summary>
    /// Pattern 1 gives six rainbow half-rings of 25 points, with radius falling from 7 to 7 − 5 ×
    /// 0.6 = 4, lowered 3 units. Pattern 2 gives a 12-point trunk from y −6 to −0.5 plus nine
    /// branches of eight leaf points. Every other value gives a 13 × 5 steel head above a 12-point
    /// handle.
    /// </summary>
    static IEnumerable<(Vector3,Color)> Figure(int pattern)
    {
        if(pattern==1)
            for(int band=0;band<Rainbow.Length;band++)for(int i=0;i<=24;i++)
            {float angle=MathF.PI*i/24,radius=7-band*.6f;yield return (new Vector3(MathF.Cos(angle)*radius,MathF.Sin(angle)*radius-3,0),Rainbow[band]);}
        else if(pattern==2)
        {
            for(int i=0;i<12;i++)yield return (new Vector3(0,i*.5f-6,0),Bark);
            for(int branch=1;branch<=9;branch++)for(int i=1;i<=8;i++)
            {float angle=MathF.PI*branch/10;yield return (new Vector3(MathF.Cos(angle)*i*.7f,MathF.Sin(angle)*i*.5f,0),Leaf);}
        }
        else
        {
            for(int x=-6;x<=6;x++)for(int y=2;y<=6;y++)yield return (new Vector3(x*.5f,y*.5f,0),Steel);
            for(int y=-10;y<2;y++)yield return (new Vector3(0,y*.5f,0),Bark);
        }
    }
}
