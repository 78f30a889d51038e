/*
 * Shows a burning fuse on a firework piece as a glowing, sparking ember plus a looping 3D sizzle,
 * all built lazily on first use. Volume only ramps during SetBurning calls, so it has to be called
 * every frame while burning and while fading out. Each call also moves the ember along the fuse by
 * the fraction of time left. The sizzle clip is synthesized once, shared by every instance and
 * freed by Dispose.
 */
using UnityEngine;

namespace EvbeZo;

public sealed class FuseVisual:MonoBehaviour
{
    GameObject ember;Light glow;ParticleSystem sparks;AudioSource sound;
    static AudioClip clip;bool burning;float burnDuration;
    void Ensure()
    {
        if(ember)return;
        ember=new GameObject("Burning fuse ember");
        ember.transform.SetParent(transform,false);
        ember.transform.localPosition=new Vector3(0,.85f,-.27f);
        glow=ember.AddComponent<Light>();
        glow.color=new Color(1,.46f,.08f);glow.range=2;glow.intensity=.5f;
        sparks=ember.AddComponent<ParticleSystem>();
        var main=sparks.main;main.startLifetime=.28f;main.startSpeed=.65f;
        main.startSize=.035f;main.startColor=new Color(1,.65f,.12f);
        main.maxParticles=40;main.simulationSpace=ParticleSystemSimulationSpace.World;
        if(Plugin.SparkMaterial)sparks.GetComponent<ParticleSystemRenderer>().sharedMaterial=Plugin.SparkMaterial;
        else sparks.GetComponent<ParticleSystemRenderer>().enabled=false;
        var emission=sparks.emission;emission.rateOverTime=25;
        var shape=sparks.shape;shape.shapeType=ParticleSystemShapeType.Cone;
        shape.angle=35;shape.radius=.015f;
        sparks.transform.localRotation=Quaternion.Euler(-90,0,0);
        var sizzle=new GameObject("Hemp fuse sizzle");
        sizzle.transform.SetParent(transform,false);
        sizzle.transform.localPosition=ember.transform.localPosition;
        sound=sizzle.AddComponent<AudioSource>();
        sound.spatialBlend=1;sound.minDistance=1;sound.maxDistance=12;
        sound.rolloffMode=AudioRolloffMode.Linear;sound.loop=true;sound.volume=0;
        sound.outputAudioMixerGroup=Plugin.EffectsMixer;
        if(!clip){var samples=FuseAudio.Create();clip=AudioClip.Create("Hemp fuse sizzle",samples.Length,1,22050,false);
        clip.SetData(samples,0);}
        sound.clip=clip;
    }
    public void SetBurning(bool value,float remaining)
    {
        // Turning off before anything was built creates nothing.
        if(!value&&!ember)return;Ensure();
        if(value!=burning)
        {
            burning=value;ember.SetActive(value);
            // The first remaining value becomes the full-length reference, kept at 0.1 s or more
            // so progress never divides by zero.
            if(value){burnDuration=Mathf.Max(.1f,remaining);sparks.Play();sound.Play();}
        }
        // Ramps at 0.7 per unscaled second, so reaching 0.14 takes about 0.2 s; when off it keeps
        // fading and stops playback at zero.
        sound.volume=Mathf.MoveTowards(sound.volume,value?.14f:0,Time.unscaledDeltaTime*.7f);
        if(!value&&sound.volume<=0&&sound.isPlaying)sound.Stop();
        if(!value)return;
        var progress=Mathf.Clamp01(remaining/burnDuration);
        // The ember travels from x=0.225 at full time to -0.225 at zero, and half the time left
        // puts it at 0; pitch meanwhile rises from 0.92 to 1.02.
        ember.transform.localPosition=new Vector3(progress*.45f-.225f,.85f,-.27f);
        glow.intensity=.4f+Mathf.Sin(Time.time*37)*.12f;
        sound.pitch=1.02f-progress*.1f;
    }
    internal static void Dispose(){if(clip)Object.Destroy(clip);clip=null;}
}
