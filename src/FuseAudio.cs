/*
 * Synthesizes a four-second mono sizzle from seeded noise: a one-pole low-pass splits the hiss,
 * rare decaying crackles are added, and the signal fades in at the start, fades out at the end and
 * is clamped to ±0.6.
 */
using System;

namespace EvbeZo;
public static class FuseAudio
{
 public static float[] Create(int rate=22050,int seconds=4)
 { var data=new float[rate*seconds]; var random=new Random(1731);
  double low=0,spark=0; int attackTail=Math.Max(1,rate/100);
  for(int i=0;i<data.Length;i++)
  {
   var hiss=random.NextDouble()*2-1;
   low=low*.84+hiss*.16;
   if(random.NextDouble()<13.0/rate) spark=(.15+random.NextDouble()*.30)*(random.Next(2)==0?-1:1);
   spark*=.985;
   double edge=Math.Min(1,Math.Min((double)i/attackTail,(double)(data.Length-1-i)/attackTail));
   data[i]=(float)Math.Max(-.6,Math.Min(.6,((hiss-low)*.14+low*.13+spark)*edge));
  }
  return data;
 }
}
