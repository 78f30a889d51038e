/*
 * Turns a launch mode and slot into horizontal drift per unit of height: mode 0 goes straight up,
 * mode 1 fans along x every five slots, and mode 2 tilts 8–25° in a seeded hashed direction.
 */
using System;

namespace EvbeZo;
public static class LaunchSpread
{
 public static void Offset(int mode,int slot,int seed,out float x,out float z)
 {
  if(mode<0||mode>2)throw new ArgumentOutOfRangeException(nameof(mode));if(slot<0)throw new ArgumentOutOfRangeException(nameof(slot));x=z=0;
  if(mode==0)return;if(mode==1)
  {x=(float)Math.Tan((slot%5-2)*12*Math.PI/180);return;}
  uint value=(uint)(seed+slot*unchecked((int)0x9E3779B9));
  double angle=Unit(Mix(value^0xA511E9B3u))*Math.PI*2;
  double degrees=8+Unit(Mix(value^0x63D83595u))*17;
  x=(float)(Math.Cos(angle)*Math.Tan(degrees*Math.PI/180));
  z=(float)(Math.Sin(angle)*Math.Tan(degrees*Math.PI/180));
 }
 static double Unit(uint value)=>value/4294967296.0;
 static uint Mix(uint value){value^=value>>16;value*=0x7feb352du;value^=value>>15;value*=0x846ca68bu;value^=value>>16;return value;}
}
