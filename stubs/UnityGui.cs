// Stand-in for Unity's immediate-mode GUI (IMGUI): nothing is drawn; each OnGUI pass records its labels, buttons, toolbars,
// grids and sliders in order as text (the screen), and applies the one click, pick or slider drag that the host queued for it.
using System;using System.Collections.Generic;using System.Linq;

namespace UnityEngine
{
    public enum FontStyle{Normal,Bold}
    public sealed class RectOffset{public int left,right,top,bottom;public RectOffset(int left,int right,int top,int bottom){this.left=left;this.right=right;this.top=top;this.bottom=bottom;}}
    public sealed class GUIStyleState{public Texture2D background;public Color textColor;}
    public sealed class GUIStyle
    {
        public GUIStyleState normal=new();public RectOffset padding;public int fontSize;public bool wordWrap;public FontStyle fontStyle;
        public GUIStyle(){}
        public GUIStyle(GUIStyle other){normal=new(){background=other.normal.background,textColor=other.normal.textColor};padding=other.padding;fontSize=other.fontSize;wordWrap=other.wordWrap;fontStyle=other.fontStyle;}
    }
    public sealed class GUISkin{public GUIStyle box=new(),label=new(),button=new();}
    public sealed class GUILayoutOption{}
    public static class GUI
    {
        public static GUISkin skin=new();public static bool enabled=true;
        internal static readonly List<string> screen=new();
        internal static (string caption,int nth)? click;internal static string pick;internal static (int nth,float value)? slide;
        static int seen,sliders;
        internal static void Begin(){screen.Clear();seen=sliders=0;enabled=true;}
        internal static void End(){click=null;pick=null;slide=null;Event.current=new();}
        internal static bool Press(string caption)
        {
            screen.Add("["+caption+"]"+(enabled?"":" (disabled)"));
            if(click?.caption!=caption||++seen!=click.Value.nth)return false;
            click=null;return enabled;
        }
        internal static int Choose(int selected,string[] texts)
        {
            int picked=Array.IndexOf(texts,pick);if(picked>=0){selected=picked;pick=null;}
            screen.Add(string.Join(" | ",texts.Select((t,i)=>i==selected?"<"+t+">":t)));return selected;
        }
        internal static float Drag(float value,float min,float max)
        {
            if(slide?.nth==++sliders){value=slide.Value.value;slide=null;}
            screen.Add("slider "+sliders+": "+value+" ("+min+" to "+max+")");return value;
        }
    }
    public static class GUILayout
    {
        public static void BeginArea(Rect area,GUIStyle style){}
        public static void EndArea(){}
        public static void Space(float pixels){}
        public static void BeginHorizontal(params GUILayoutOption[] options){}
        public static void EndHorizontal(){}
        public static Vector2 BeginScrollView(Vector2 position,params GUILayoutOption[] options)=>position;
        public static void EndScrollView(){}
        public static void Label(string text,GUIStyle style,params GUILayoutOption[] options)=>GUI.screen.Add(text);
        public static bool Button(string text,GUIStyle style,params GUILayoutOption[] options)=>GUI.Press(text);
        public static int Toolbar(int selected,string[] texts,GUIStyle style,params GUILayoutOption[] options)=>GUI.Choose(selected,texts);
        /// <summary>
        /// xCount is ignored, so the grid is recorded as a single line, like a toolbar.
        /// </summary>
        public static int SelectionGrid(int selected,string[] texts,int xCount,GUIStyle style,params GUILayoutOption[] options)=>GUI.Choose(selected,texts);
        /// <summary>
        /// Unity clamps a slider's value into its range; this stub returns the queued value or the
        /// given one unchanged.
        /// </summary>
        public static float HorizontalSlider(float value,float leftValue,float rightValue,params GUILayoutOption[] options)=>GUI.Drag(value,leftValue,rightValue);
        public static GUILayoutOption Height(float height)=>new();
        public static GUILayoutOption Width(float width)=>new();
        public static GUILayoutOption ExpandWidth(bool expand)=>new();
    }
}
