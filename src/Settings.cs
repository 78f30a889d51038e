/*
 * Stores one launcher's show arrangement and provides an in-game panel for editing it.
 * ShowSettings holds the arrangement, checks its ranges, computes shot times and burst patterns,
 * and can copy itself. SettingsPanel edits a working draft for one FireworkPiece at a time. Open
 * loads the draft, Draw runs on each OnGUI pass, and Carve settings passes the draft to
 * Target.Request before Close, while Leave unchanged only closes. A remembered carving can be
 * loaded from text, saved and recalled into the draft. While a target is set, and for two frames
 * after closing, Harmony patches block player input and keep the cursor free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace EvbeZo;

public sealed class ShowSettings
{
	public int Rune = 1, Shots = 6, Pattern, Spread;
	public float Interval = 1, Delay, Fuse = 6;
	public int Preset;
	/// <summary>
	/// The ranges match the panel controls: sliders for Rune, Shots, Delay, Interval and Fuse, five
	/// burst and three direction buttons for Pattern and Spread, and six preset names for Preset.
	/// </summary>
	public bool Valid => Spread is >= 0 and <= 2 && Preset is >= 0 and <= 5 && Pattern is >= 0 and <= 4 && Rune is >= 1 and <= 8 && Shots is >= 1 and <= 24
		&& Finite(Delay) && Delay is >= 0 and <= 30 && Finite(Interval) && Interval is >= 0.5f and <= 10f && Finite(Fuse) && Fuse is >= 3 and <= 15;
	static bool Finite(float n) => !float.IsNaN(n) && !float.IsInfinity(n);
	/// <summary>
	/// Adds Delay plus index times Interval seconds to the start tick, with the sum in double; Fuse
	/// is not included. For example, Delay 2, Interval 0.5 and index 3 give 3.5 s, which is start
	/// plus 35,000,000 ticks.
	/// </summary>
	public long Due(long start, int index) => start + (long)((Delay + index * (double)Interval) * TimeSpan.TicksPerSecond);
	/// <summary>
	/// Pattern 4 cycles bursts 1, 2, 3 by slot, so slot 0 gives 1, slot 2 gives 3 and slot 3 gives
	/// 1 again; negative slots act as slot 0. Any other Pattern is used for every slot.
	/// </summary>
	public int BurstAt(int slot) => Pattern == 4 ? 1 + (Math.Max(0, slot) % 3) : Pattern;
	/// <summary>
	/// Copies all eight fields, so callers can edit the result without changing the source.
	/// </summary>
	public ShowSettings Copy() => new()
	{
		Rune = Rune, Shots = Shots, Pattern = Pattern, Spread = Spread, Preset = Preset,
		Delay = Delay, Interval = Interval, Fuse = Fuse
	};
	public void ApplyRhythm(int rhythm)
	{
		if (rhythm is < 0 or > 2) throw new ArgumentOutOfRangeException(nameof(rhythm));
		// Rhythm 0 gives 4 shots 2 s apart, 1 gives 8 shots 1 s apart and 2 gives 12 shots 0.5 s
		// apart, matching the panel's button labels; the other fields are kept.
		Shots = rhythm == 1 ? 8 : rhythm == 0 ? 4 : 12;
		Interval = rhythm == 1 ? 1 : rhythm == 0 ? 2 : 0.5f;
	}
}

static class SettingsPanel
{
	/// <summary>
	/// The piece being edited; the panel counts as open while this tests true, so a destroyed piece
	/// also reads as closed.
	/// </summary>
	internal static FireworkPiece Target;
	/// <summary>
	/// The settings field is the draft shown and edited, carving is the remembered plan, and
	/// recoveredInvalid marks a draft that replaced an out-of-range save.
	/// </summary>
	static ShowSettings settings, carving; static bool recoveredInvalid;
	internal static bool CarvingSaved { get; private set; }
	static GUIStyle panelStyle, textStyle, titleStyle, buttonStyle; static Texture2D panelTexture;
	static List<FireworkPiece.PreviewRow> preview;
	static Vector2 scroll, contentScroll;
	/// <summary>
	/// Unscaled time at which the stock count or the preview is queried again, so each is re-read
	/// at most every half second.
	/// </summary>
	static float refreshAt;
	/// <summary>
	/// These fields record the rune and preset the current preview was built for, so a change
	/// rebuilds it; -1 matches no real value.
	/// </summary>
	static int previewRune = -1, previewPreset = -1, stock;
	/// <summary>
	/// The last frame on which input is still blocked after closing, so the click or key that
	/// closed the panel does not reach the player.
	/// </summary>
	internal static int SuppressThrough;

	internal static void Open(FireworkPiece piece)
	{
		Target = piece; settings = piece.Settings;
		recoveredInvalid = !settings.Valid;
		if (recoveredInvalid)
			settings = new ShowSettings(); // don't display/publish out-of-range saves as valid
		// Clearing the preview and refresh time makes the first Draw query the new piece
		// immediately.
		preview = null; refreshAt = 0; scroll = contentScroll = Vector2.zero;
	}
	internal static void LoadCarving(string text)
	{
		// A malformed export cannot silently become the recall preset.
		CarvingSaved = CarvingCodec.TryDecode(text, out carving);
		// Empty text means nothing was remembered, so the note is shown only for non-empty text
		// that fails to decode.
		if (!CarvingSaved && !string.IsNullOrEmpty(text)) Plugin.Note("Ignored invalid remembered carving; use Remember carving to replace it.");
	}
	/// <summary>
	/// The copy keeps later draft edits out of the carving; CarvingSaved records whether
	/// SaveCarving reported success, and the carving stays in memory for the session either way.
	/// </summary>
	internal static void Remember() { carving = settings.Copy(); CarvingSaved = Plugin.Instance.SaveCarving(carving); }
	/// <summary>
	/// Replaces only the draft with a copy; nothing reaches the piece until Carve settings is
	/// pressed.
	/// </summary>
	internal static void Recall() { if (carving != null) settings = carving.Copy(); }

	internal static void Close()
	{
		Target = null;
		// Input stays blocked for this frame and the next two.
		SuppressThrough = Time.frameCount + 2;
	}

	internal static void Dispose()
	{
		Close(); carving = null; CarvingSaved = false;
		if (panelTexture) UnityEngine.Object.Destroy(panelTexture);
		// A null panelStyle makes Styles rebuild the texture and every style on the next draw.
		panelStyle = null;
	}

	// GUI.skin is only available inside OnGUI; build styles lazily there.
	static void Styles()
	{
		// panelStyle serves as the built-once marker for all four styles.
		if (panelStyle != null) return;
		panelTexture = new Texture2D(1, 1);
		panelTexture.SetPixel(0, 0, new Color(0.1f, 0.065f, 0.035f, 1)); panelTexture.Apply();
		panelStyle = new GUIStyle(GUI.skin.box) { padding = new RectOffset(20, 20, 12, 12) };
		panelStyle.normal.background = panelTexture;
		textStyle = new GUIStyle(GUI.skin.label) { fontSize = 18, wordWrap = true };
		textStyle.normal.textColor = new Color(.92f, .87f, .76f);
		titleStyle = new GUIStyle(textStyle) { fontSize = 21, fontStyle = FontStyle.Bold };
		titleStyle.normal.textColor = new Color(1, .73f, .29f);
		buttonStyle = new GUIStyle(GUI.skin.button) { fontSize = 18 };
	}

	internal static void Draw()
	{
		if (!Target) return;
		var player = Player.m_localPlayer;
		// Closes on its own when there is no local player, the piece is not Ready or is Running,
		// or the player is more than 8 m away.
		if (!player || !Target.Ready || Target.Running || Vector3.Distance(player.transform.position, Target.transform.position) > 8f) { Close(); return; }
		// Using the event keeps the same Escape press from reaching other handlers.
		if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape) { Event.current.Use(); Close(); return; }

		Styles();
		// The panel is at most 700 by 660 and shrinks to leave 15 px on each side of small
		// screens; the next line centers it.
		float width = Mathf.Min(700, Screen.width - 30), height = Mathf.Min(660, Screen.height - 30);
		GUILayout.BeginArea(new Rect((Screen.width - width) / 2, (Screen.height - height) / 2, width, height), panelStyle);
		GUILayout.Space(8);
		GUILayout.Label("VELVEVO  /  " + Target.Label.ToUpperInvariant(), titleStyle);
		GUILayout.Label("Arrange the show. Light its fuse with your torch.\nFine-tune time by 0.1s with - / +.", textStyle);
		GUILayout.Space(16);
		contentScroll = GUILayout.BeginScrollView(contentScroll);
		if (recoveredInvalid) GUILayout.Label("Invalid saved arrangement. These are safe draft defaults; Carve settings repairs this piece, Leave unchanged preserves it.", textStyle);
		settings.Rune = Mathf.RoundToInt(Slider("Rune channel", settings.Rune, 1, 8, "0"));
		settings.Fuse = Slider(Target.Kind == 2 ? "Show fuse (seconds)" : "Standalone fuse (seconds)", settings.Fuse, 3, 15, "0.0");
		// Kinds below 2 get the launcher editor, and Kind 1 adds launch direction; other kinds get
		// the preset show view.
		if (Target.Kind < 2)
		{
			GUILayout.Label("Rhythm carving - shots / interval", textStyle);
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Opening  4 / 2s", buttonStyle, GUILayout.Height(32))) settings.ApplyRhythm(0);
			if (GUILayout.Button("Volley  8 / 1s", buttonStyle, GUILayout.Height(32))) settings.ApplyRhythm(1);
			if (GUILayout.Button("Finale  12 / 0.5s", buttonStyle, GUILayout.Height(32))) settings.ApplyRhythm(2);
			GUILayout.EndHorizontal();
			settings.Delay = Slider("Delay after fuse (seconds)", settings.Delay, 0, 30, "0.0");
			settings.Interval = Slider("Between shots (seconds)", settings.Interval, 0.5f, 10, "0.0");
			settings.Shots = Mathf.RoundToInt(Slider("Shots", settings.Shots, 1, 24, "0"));
			GUILayout.Label("Burst rune: " + VikingRocket.PatternName(settings.Pattern), textStyle);
			settings.Pattern = GUILayout.Toolbar(settings.Pattern,
				new[] { "Vanilla", "Bifrost", "World tree", "Mjolnir", "Rune cycle" }, buttonStyle, GUILayout.Height(34));
			if (Target.Kind == 1)
			{
				GUILayout.Label("Launch direction", textStyle);
				settings.Spread = GUILayout.Toolbar(settings.Spread, new[] { "Straight", "Fan", "Random scatter" }, buttonStyle, GUILayout.Height(34));
				GUILayout.Label(settings.Spread == 1 ? "Five tube positions sweep left to right across a 48-degree fan."
					: settings.Spread == 2 ? "Each shot scatters within 25 degrees of upright; no repeated single burst point." : "Classic upright launch. Fan and scatter spread the bursts across the sky.", textStyle);
			}
			if (settings.Pattern == 4) GUILayout.Label("Bifrost > World tree > Mjolnir, repeating from the first shot.", textStyle);
			if (Time.unscaledTime >= refreshAt) { stock = Target.AvailableShots(); refreshAt = Time.unscaledTime + .5f; }
			// For example, 5 loaded, 8 planned, Fuse 6, Delay 2 and Interval 1 fire 5 shots,
			// launching from +8.0 s to +12.0 s.
			int fired = Mathf.Min(stock, settings.Shots);
			GUILayout.Label("Loaded for " + stock + " shots. This plan fires " + fired + " / " + settings.Shots + ".\n" +
				(fired == 0 ? "Load fireworks before lighting the fuse."
					: "Launches +" + (settings.Fuse + settings.Delay).ToString("0.0") + "s to +" +
						(settings.Fuse + settings.Delay + (fired - 1) * settings.Interval).ToString("0.0") + "s after lighting."), textStyle);
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Remember carving", buttonStyle, GUILayout.Height(34))) Remember();
			// Recall stays disabled until a carving exists, and enabled is restored before the
			// next controls.
			GUI.enabled = carving != null;
			if (GUILayout.Button("Recall carving", buttonStyle, GUILayout.Height(34))) Recall();
			GUI.enabled = true;
			GUILayout.EndHorizontal();
			GUILayout.Label(carving == null ? "Remember a launcher plan to reuse across game sessions."
				: (CarvingSaved ? "Carving saved in this profile. Recall previews it; Carve settings applies it."
				: "Carving remembered for this session only; could not save it. Recall previews it; Carve settings applies it."), textStyle);
		}
		else
		{
			GUILayout.Label("Premade vanilla show", titleStyle);
			settings.Preset = GUILayout.SelectionGrid(settings.Preset, Enumerable.Range(0, 6).Select(ShowPresets.Name).ToArray(), 2, buttonStyle);
			GUILayout.Label(ShowPresets.Description(settings.Preset), textStyle);
			if (settings.Preset != 0) GUILayout.Label("Uses only loaded vanilla fireworks. This run overrides shot timing/burst/direction, not your saved launcher arrangements. Carve settings selects the show; a torch starts it.", textStyle);
			// The preview is rebuilt when it is missing, when the rune or preset changed, or after
			// half a second, so ammunition changes show up.
			if (preview == null || previewRune != settings.Rune || previewPreset != settings.Preset || Time.unscaledTime >= refreshAt) { preview = Target.Preview(player, settings.Rune, settings.Preset); previewRune = settings.Rune; previewPreset = settings.Preset; refreshAt = Time.unscaledTime + .5f; }
			GUILayout.Label(preview.Count(p => p.Included) + " ready launchers / " + preview.Where(p => p.Included).Sum(p => p.Shots) + " loaded shots", titleStyle);
			GUILayout.Label("Within 40m, up to 16. Times below are after lighting.\nPreview updates as ammunition changes.", textStyle);
			scroll = GUILayout.BeginScrollView(scroll, GUILayout.Height(190));
			if (preview.Count == 0) GUILayout.Label("No accessible launchers on this rune nearby.", textStyle);
			foreach (var row in preview)
			{
				// Included rows show loaded over planned shots and their launch window after
				// lighting; excluded rows show their status text.
				string lighting = row.Included
					? row.Shots + " / " + row.Planned + " shots: +" + (settings.Fuse + row.Delay).ToString("0.0") + "s to +" +
						(settings.Fuse + row.Delay + (row.Shots - 1) * row.Interval).ToString("0.0") + "s"
					: row.Status;
				GUILayout.Label(row.Name + " (" + row.Distance.ToString("0") + "m) - " + lighting, textStyle);
			}
			GUILayout.EndScrollView();
		}
		GUILayout.EndScrollView();
		GUILayout.Space(8);
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Carve settings", buttonStyle, GUILayout.Height(42))) { Target.Request(0, settings); Close(); }
		if (GUILayout.Button("Leave unchanged", buttonStyle, GUILayout.Height(42))) Close();
		GUILayout.EndHorizontal();
		GUILayout.Space(8);
		GUILayout.EndArea();
	}

	/// <summary>
	/// Integer format "0" steps by 1 and other formats by 0.1. The minus and plus buttons are
	/// disabled at the bounds, and the caller's GUI.enabled is restored afterwards. The slider
	/// result is rounded to one decimal, so 2.46 becomes 2.5.
	/// </summary>
	static float Slider(string label, float value, float min, float max, string format)
	{
		float step = format == "0" ? 1 : .1f;
		GUILayout.BeginHorizontal();
		GUILayout.Label(label, textStyle, GUILayout.ExpandWidth(true));
		GUILayout.Label(value.ToString(format), textStyle, GUILayout.Width(64));
		bool enabled = GUI.enabled;
		GUI.enabled = enabled && value > min;
		if (GUILayout.Button("-", buttonStyle, GUILayout.Width(32), GUILayout.Height(28))) value = Mathf.Clamp(value - step, min, max);
		GUI.enabled = enabled && value < max;
		if (GUILayout.Button("+", buttonStyle, GUILayout.Width(32), GUILayout.Height(28))) value = Mathf.Clamp(value + step, min, max);
		GUI.enabled = enabled;
		GUILayout.EndHorizontal();
		return Mathf.Round(GUILayout.HorizontalSlider(value, min, max, GUILayout.Height(22)) * 10) / 10f;
	}

	[HarmonyPatch(typeof(Player), "TakeInput")]
	static class PlayerInput
	{
		/// <summary>
		/// Reports no input while the panel is open or within the suppression window.
		/// </summary>
		static void Postfix(ref bool __result) { if (Target || Time.frameCount <= SuppressThrough) __result = false; }
	}
	[HarmonyPatch(typeof(PlayerController), "TakeInput")]
	static class ControllerInput
	{
		static void Postfix(ref bool __result) { if (Target || Time.frameCount <= SuppressThrough) __result = false; }
	}

	[HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
	static class Cursor
	{
		/// <summary>
		/// While a target is set, the cursor is unlocked and shown and the camera's own capture is
		/// skipped; otherwise the original method runs.
		/// </summary>
		static bool Prefix()
		{
			if (!Target) return true;
			ZCursor.LockState = CursorLockMode.None; ZCursor.Show(); return false;
		}
	}
}
