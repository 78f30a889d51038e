/*
 * Networked firework launchers and a show fuse board that drives them, built on a Valheim ZNetView
 * piece with a Container holding the ammunition. Local players act through Interact or UseItem,
 * which call Request to send an RPC to the ZDO owner. OnRequest checks the actor, distance, ward
 * access and request freshness, then stores settings, stops, or lights a fuse by writing a start
 * time into the ZDO. A lit board picks up to 16 nearby launchers on its rune and sends each an arm
 * RPC, which OnArm checks before copying the start time and a per-launcher run plan. From then on
 * each owner's Update reads the shared ZDO keys, fires due shots through Launch, and stops when
 * the plan ends, the box opens, or the board's heartbeat goes stale.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EvbeZo
{
    /// <summary>
    /// A Kind value selects the role: 0 is a launch stand, 1 a salvo rack whose shots can spread,
    /// and 2 a fuse board that fires nothing itself and only arms launchers. All show state that
    /// other peers need lives in ZDO keys prefixed SF_, so only the owner writes them and every
    /// client reads them.
    /// </summary>
    public sealed class FireworkPiece : MonoBehaviour, Hoverable, Interactable
    {
        /// <summary>
        /// Registry of every started piece in this scene, filled in Start and emptied in OnDestroy;
        /// board searches and previews scan it instead of searching the world.
        /// </summary>
        internal static readonly HashSet<FireworkPiece> All = new HashSet<FireworkPiece>();
        internal int LastNotice { get; private set; }
        /// <summary>
        /// Network time in ticks, which is 0 when no ZNet exists, so all start, beat and request
        /// stamps share one clock across peers.
        /// </summary>
        internal static long Now
        {
            get { return ZNet.instance ? ZNet.instance.GetTime().Ticks : 0L; }
        }
        public int Kind;
        private const string RequestRpc = "Velvevo_Request_3";
        private const string ArmRpc = "Velvevo_Arm_2";
        private const string NoticeRpc = "Velvevo_Notice_1";
        internal ZNetView View;
        private Container box;
        private bool wasOwner;
        private float nextTick;
        private List<FireworkPiece> targets;
        private double showDuration;
        private ZDOID actorId;
        private long actorPeer;
        private FuseVisual fuse;
        internal bool Ready { get { return View && View.IsValid(); } }
        internal ZDO Data { get { return View.GetZDO(); } }
        /// <summary>
        /// Returns 0 when the view is invalid, so Running reads false on a piece that has not
        /// spawned or has been destroyed.
        /// </summary>
        internal long StartTime { get { return !Ready ? 0 : Data.GetLong("SF_start"); } }
        internal bool Running { get { return StartTime > 0; } }
        internal ShowSettings Settings
        {
            get
            {
                // Carved settings with their defaults: rune 1, interval 1s, fuse 6s, and 1 shot
                // for a launch stand but 6 for the rack and the board.
                return new ShowSettings
                {
                    Pattern = Data.GetInt("SF_pattern"),
                    Spread = Data.GetInt("SF_spread"),
                    Preset = Data.GetInt("SF_preset"),
                    Rune = Data.GetInt("SF_rune", 1),
                    Delay = Data.GetFloat("SF_delay"),
                    Interval = Data.GetFloat("SF_interval", 1f),
                    Shots = Data.GetInt("SF_shots", Kind == 0 ? 1 : 6),
                    Fuse = Data.GetFloat("SF_fuse", 6f)
                };
            }
        }
        /// <summary>
        /// Settings as they apply to the current run. While SF_runPlan is set, pattern, spread,
        /// shots, delay and interval come from the SF_run keys, which a board may have planned;
        /// rune, preset and fuse always stay the carved values.
        /// </summary>
        internal ShowSettings RunSettings
        {
            get
            {
                ShowSettings result = Settings;
                if (Data.GetBool("SF_runPlan"))
                {
                    result.Pattern = Data.GetInt("SF_runPattern", result.Pattern);
                    result.Spread = Data.GetInt("SF_runSpread", result.Spread);
                    result.Shots = Data.GetInt("SF_runShots", result.Shots);
                    result.Delay = Data.GetFloat("SF_runDelay", result.Delay);
                    result.Interval = Data.GetFloat("SF_runInterval", result.Interval);
                }
                return result;
            }
        }
        /// <summary>
        /// Spread is stored as 0 on anything but a salvo rack, so Launch never offsets a stand's
        /// shots even if a plan carries a spread.
        /// </summary>
        private void SetRunSettings(ShowSettings plan)
        {
            Data.Set("SF_runPattern", plan.Pattern); Data.Set("SF_runSpread", Kind == 1 ? plan.Spread : 0);
            Data.Set("SF_runShots", plan.Shots); Data.Set("SF_runDelay", plan.Delay);
            Data.Set("SF_runInterval", plan.Interval); Data.Set("SF_runPlan", true);
        }
        /// <summary>
        /// With preset 0 each launcher keeps its own carved settings; otherwise ShowPresets builds
        /// the plan from the launcher's slot index among count armed launchers.
        /// </summary>
        internal ShowSettings PlannedFor(FireworkPiece launcher, int index, int count, int preset)
        {
            return preset != 0 ? ShowPresets.Plan(preset, index, count, launcher.Settings) : launcher.Settings;
        }
        internal string Label { get { return Kind == 2 ? "Show fuse board" : (Kind == 1 ? "Salvo rack" : "Launch stand"); } }
        private void Start()
        {
            View = GetComponent<ZNetView>(); box = GetComponent<Container>();
            // An invalid view disables the component, so Update and the RPC handlers never run on
            // a piece with no ZDO.
            if (!Ready) { enabled = false; return; }
            View.Register<ZPackage>(RequestRpc, OnRequest); View.Register<ZPackage>(ArmRpc, OnArm);
            View.Register<int>(NoticeRpc, OnNotice);
            // A fresh owner clears any start time left in the ZDO, so a show in progress when the
            // piece unloaded or changed hands is not resumed.
            wasOwner = View.IsOwner(); if (wasOwner) Stop(); All.Add(this);
            fuse = gameObject.AddComponent<FuseVisual>();
        }
        private void OnDestroy()
        {
            All.Remove(this); if (SettingsPanel.Target == this) SettingsPanel.Close();
        }
        internal static bool HasTorch(Player actor)
        {
            // Reads the equipped items from the player's ZDO rather than the local inventory, so
            // the owner can check a remote player's torch when handling a request.
            ZDO zdo = actor ? actor.GetComponent<ZNetView>()?.GetZDO() : null;
            int torch = "Torch".GetStableHashCode();
            return zdo != null && (zdo.GetInt(ZDOVars.s_leftItem) == torch || zdo.GetInt(ZDOVars.s_rightItem) == torch) && !actor.IsDead();
        }
        public string GetHoverName() { return Label; }
        public float GetHoverOffset() { return 0.8f; }
        public string GetHoverText()
        {
            if (!Ready) return Label;
            string text = Label + " · Rune " + Settings.Rune;
            if (Running)
            {
                double seconds = (StartTime - Now) / (double)TimeSpan.TicksPerSecond;
                text += seconds > 0 ? "\nFuse burning · " + Math.Ceiling(seconds) + "s" : "\nShow in progress";
                return Localization.instance.Localize(text + "\n[<color=yellow>$KEY_Use</color>] Snuff / stop remaining shots");
            }
            if (Kind < 2)
            {
                text += "\n" + VikingRocket.PatternName(Settings.Pattern) + " - loaded for " + AvailableShots() + " shots";
                text += "\n" + Settings.Shots + " planned - delay " + Settings.Delay + "s - every " + Settings.Interval + "s";
                text += HasTorch(Player.m_localPlayer) ? "\nPut away your torch to open the ammunition box." : "\n[<color=yellow>$KEY_Use</color>] Load fireworks";
            }
            else text += "\nLinks matching runes within 40m (up to 16 launchers)";
            text += "\n[<color=yellow>Shift + $KEY_Use</color>] Arrange show\nEquip torch + [<color=yellow>$KEY_Use</color>] Light fuse";
            return Localization.instance.Localize(text);
        }
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Hold presses are refused, and only the local player inside ward access may act.
            if (hold || !Ready || !ReferenceEquals(user, Player.m_localPlayer) || !PrivateArea.CheckAccess(transform.position)) return false;
            // A running piece treats any use as a stop request; with no torch, or with the alt
            // key, the arrange panel opens instead of lighting.
            if (Running) { Request(2); return true; }
            if (alt || !HasTorch(user as Player)) { SettingsPanel.Open(this); return true; }
            Request(1); return true;
        }
        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            if (item == null || item.m_dropPrefab?.name != "Torch" || !ReferenceEquals(user, Player.m_localPlayer) || !Ready) return false;
            // A torch that is only carried is not enough: lighting needs the torch equipped,
            // matching HasTorch on the owner side.
            if (!HasTorch(user as Player)) { user.Message(MessageHud.MessageType.Center, "Equip your torch, then use it on the fuse."); return true; }
            if (!Running && PrivateArea.CheckAccess(transform.position)) Request(1);
            return true;
        }
        internal void Request(int action, ShowSettings settings = null)
        {
            Player actor = Player.m_localPlayer;
            if (!Ready || !actor) return;
            // Every request starts with the actor's ZDOID, the issue time and the action code: 0
            // carves settings, 1 lights the fuse, 2 stops. Only action 0 appends the settings, in
            // the order OnRequest reads them back.
            ZPackage package = new ZPackage(); package.Write(actor.GetZDOID()); package.Write(Now); package.Write(action);
            if (action == 0)
            {
                package.Write(settings.Rune); package.Write(settings.Delay); package.Write(settings.Interval);
                package.Write(settings.Shots); package.Write(settings.Fuse); package.Write(settings.Pattern); package.Write(settings.Spread); package.Write(settings.Preset);
            }
            Plugin.Note("Request action=" + action + " target=" + Data.m_uid + " owner=" + Data.GetOwner() + " local=" + ZNet.GetUID() + " registered=" + (ZNetScene.instance.FindInstance(Data.m_uid) == gameObject));
            View.InvokeRPC(RequestRpc, package);
        }
        /// <summary>
        /// Resolves the actor only if that player's ZDO is owned by the RPC sender, so a peer
        /// cannot claim to act as another player.
        /// </summary>
        private static Player Actor(ZDOID id, long sender)
        {
            GameObject source = ZNetScene.instance?.FindInstance(id); ZNetView view = source ? source.GetComponent<ZNetView>() : null;
            return view && view.IsValid() && view.GetZDO().GetOwner() == sender ? source.GetComponent<Player>() : null;
        }
        /// <summary>
        /// Reads private ward fields and methods by reflection. The first enabled ward covering pos
        /// that the player created or is permitted on grants access; a covering ward that does
        /// neither blocks it. With no covering ward access is granted, and player ID 0 is always
        /// refused.
        /// </summary>
        private static bool Access(Player player, Vector3 pos)
        {
            if (!player || player.GetPlayerID() == 0) return false;
            bool blocked = false;
            foreach (PrivateArea area in (List<PrivateArea>)AccessTools.Field(typeof(PrivateArea), "m_allAreas").GetValue(null))
                if (area && (bool)AccessTools.Method(typeof(PrivateArea), "IsEnabled").Invoke(area, null) && (bool)AccessTools.Method(typeof(PrivateArea), "IsInside").Invoke(area, new object[] { pos, 0f }))
                {
                    if (area.GetComponent<Piece>().GetCreator() == player.GetPlayerID() || (bool)AccessTools.Method(typeof(PrivateArea), "IsPermitted").Invoke(area, new object[] { player.GetPlayerID() })) return true;
                    blocked = true;
                }
            return !blocked;
        }
        private void Notice(long peer, int code) { View.InvokeRPC(peer, NoticeRpc, code); }
        /// <summary>
        /// Notices are only accepted from the piece's current owner. Codes 1 to 5 map to messages,
        /// and any other code is dropped without updating LastNotice.
        /// </summary>
        private void OnNotice(long sender, int code)
        {
            if (!Ready || sender != Data.GetOwner() || !Player.m_localPlayer) return;
            string message = code == 5 ? "This saved arrangement is invalid. Open Arrange and carve valid settings." : code == 4 ? "Load fireworks into this launcher first." : code == 3 ? "Close the ammunition box before lighting its fuse." : code == 2 ? "Another show is already using this rune nearby." : code == 1 ? "Load fireworks into a nearby launcher on this rune first." : null;
            if (message == null) return; LastNotice = code; Player.m_localPlayer.Message(MessageHud.MessageType.Center, message);
        }
        /// <summary>
        /// Reloads the inventory from the ZDO unless someone has the box open, then counts whole
        /// shots per ammunition type. For example, 7 items of a type that needs 3 per firework give
        /// 7 / 3 = 2 shots; items not in Plugin.Ammunition count for nothing.
        /// </summary>
        internal int AvailableShots()
        {
            if (!Ready || !box) return 0;
            if (!box.IsInUse()) AccessTools.Method(typeof(Container), "Load").Invoke(box, null);
            return box.GetInventory().GetAllItems().GroupBy(i => i.m_shared.m_name)
                .Sum(group => Plugin.Ammunition.TryGetValue(group.Key, out Fireplace.FireworkItem item) ? group.Sum(i => i.m_stack) / item.m_fireworkItemCount : 0);
        }
        /// <summary>
        /// One line of the arrange preview; Shots is the smaller of planned and loaded shots, so 6
        /// planned with 4 loaded shows 4.
        /// </summary>
        internal sealed class PreviewRow
        {
            internal string Name, Status;
            internal float Distance, Delay, Interval;
            internal int Planned, Available;
            internal bool Included;
            internal int Shots { get { return Math.Min(Planned, Available); } }
        }
        /// <summary>
        /// Builds the preview by the same filter and order OnRequest uses to pick targets, so a
        /// row's included position matches the index the board will send.
        /// </summary>
        internal List<PreviewRow> Preview(Player player, int rune, int preset = 0)
        {
            List<PreviewRow> rows = new List<PreviewRow>();
            int included = 0;
            FireworkPiece[] nearby = All.Where(f =>
                f && f.Ready && f.Kind < 2 && f.Settings.Rune == rune && Vector3.Distance(f.transform.position, transform.position) <= 40 && Access(player, f.transform.position))
                .OrderBy(f => Vector3.Distance(f.transform.position, transform.position)).ThenBy(f => f.Data.m_uid.ToString(), StringComparer.Ordinal).ToArray();
            // ready is the count PlannedFor receives, capped at 16 like the real target list, so
            // preset plans in the preview divide the show as they would at lighting.
            int ready = Math.Min(16, nearby.Count(f => f.Settings.Valid && !f.Running && !f.box.IsInUse() && f.AvailableShots() > 0));
            foreach (FireworkPiece f in nearby)
            {
                ShowSettings settings = f.Settings;
                PreviewRow row = new PreviewRow { Name = f.Label + " / " + VikingRocket.PatternName(settings.Pattern), Distance = Vector3.Distance(f.transform.position, transform.position),
                    Planned = settings.Shots, Delay = settings.Delay, Interval = settings.Interval, Available = f.AvailableShots() };
                // The first failing check sets the status, and only Ready rows advance the
                // included counter, so a skipped launcher does not consume a slot index.
                row.Status = !settings.Valid ? "Invalid arrangement" : f.Running ? "Already firing" : f.box.IsInUse() ? "Box open" : row.Available == 0 ? "No fireworks" :
                    included >= 16 ? "Beyond 16-launcher limit" : "Ready";
                row.Included = row.Status == "Ready";
                if (row.Included)
                {
                    ShowSettings planned = PlannedFor(f, included, ready, preset);
                    row.Planned = planned.Shots; row.Delay = planned.Delay; row.Interval = planned.Interval;
                    if (preset != 0) row.Name = f.Label + " / Vanilla";
                    included++;
                }
                rows.Add(row);
            }
            return rows;
        }
        private void OnRequest(long sender, ZPackage package)
        {
            // Only the owner acts, since it alone may write the ZDO; other peers that receive the
            // RPC return at once.
            if (!Ready || !View.IsOwner()) { Plugin.Note("Request ignored: not authoritative owner"); return; }
            try
            {
            ZDOID actorZdo = package.ReadZDOID(); Player actor = Actor(actorZdo, sender); long issued = package.ReadLong(); int action = package.ReadInt();
            // The actor must resolve, stand within 8m, have ward access here, and the issue time
            // must pass ShowRules.Fresh against the last accepted request.
            if (!actor || Vector3.Distance(actor.transform.position, transform.position) > 8 || !Access(actor, transform.position) || !ShowRules.Fresh(Now, issued, Data.GetLong("SF_request")))
            { Plugin.Note("Request rejected: actor=" + (bool)actor + " sender=" + sender + " action=" + action + " now=" + Now + " issued=" + issued + " prior=" + Data.GetLong("SF_request")); return; }
            // The accepted issue time is stored before any action, so a repeat of the same request
            // fails the freshness check.
            Data.Set("SF_request", issued);
            // Stop is handled before the Running check so it works during a show; every other
            // action is ignored while running.
            if (action == 2) { Stop(); return; }
            if (Running) return;
            if (action == 0)
            {
                ShowSettings planned = new ShowSettings { Rune = package.ReadInt(), Delay = package.ReadSingle(), Interval = package.ReadSingle(), Shots = package.ReadInt(),
                    Fuse = package.ReadSingle(), Pattern = package.ReadInt(), Spread = package.ReadInt(), Preset = package.ReadInt() };
                // Invalid settings are dropped with no notice, leaving the old carving in place.
                if (!planned.Valid) return;
                Data.Set("SF_spread", Kind == 1 ? planned.Spread : 0);
                Data.Set("SF_preset", Kind == 2 ? planned.Preset : 0);
                Data.Set("SF_pattern", planned.Pattern); Data.Set("SF_rune", planned.Rune); Data.Set("SF_delay", planned.Delay);
                Data.Set("SF_interval", planned.Interval); Data.Set("SF_shots", planned.Shots); Data.Set("SF_fuse", planned.Fuse);
                Plugin.Note("Settings carved on " + Data.m_uid);
                return;
            }
            if (action != 1 || !HasTorch(actor)) { Plugin.Note("Ignition requires equipped torch"); return; }
            // Lighting checks the torch on the actor's ZDO again, because the client's check could
            // be stale.
            if (!Settings.Valid) { Notice(sender, 5); return; }
            actorId = actorZdo; actorPeer = sender;
            if (Kind == 2)
            {
                // A second board on the same rune within 80m refuses to start while another is
                // running, so two boards do not arm the same launchers.
                if (All.Any(f => f && f != this && f.Ready && f.Kind == 2 && f.Running && f.Settings.Rune == Settings.Rune && Vector3.Distance(f.transform.position, transform.position) <= 80))
                { Notice(sender, 2); return; }
                // Targets are launchers within 40m on the same rune with valid settings, ward
                // access, a closed box and loadable ammunition. They are sorted by distance, then
                // by ZDO id for a stable tie break, and capped at 16.
                targets = All.Where(f => f && f.Ready && f.Kind < 2 && f.Settings.Valid && f.Settings.Rune == Settings.Rune
                    && Vector3.Distance(f.transform.position, transform.position) <= 40 && !f.Running && Access(actor, f.transform.position) && f.box && !f.box.IsInUse() && f.NextAmmo() != null)
                    .OrderBy(f => Vector3.Distance(f.transform.position, transform.position)).ThenBy(f => f.Data.m_uid.ToString(), StringComparer.Ordinal).Take(16).ToList();
                if (targets.Count == 0) { Notice(sender, 1); return; }
                // Show length is the latest last shot among planned targets plus 2s. For example,
                // delay 1, 6 shots every 0.5s gives 1 + 5 × 0.5 = 3.5, then 5.5s after start.
                showDuration = targets.Select((t, i) => PlannedFor(t, i, targets.Count, Settings.Preset)).Select(s => s.Delay + (s.Shots - 1) * s.Interval).Max() + 2;
            }
            else
            {
                if (box.IsInUse()) { Notice(sender, 3); return; }
                if (NextAmmo() == null) { Notice(sender, 4); return; }
            }
            // The start moves ahead by the fuse; a 6s fuse adds 6 × 10,000,000 ticks.
            long startTicks = Now + (long)(Settings.Fuse * TimeSpan.TicksPerSecond);
            SetRunSettings(Settings);
            // Resets the shot cursor and heartbeat. SF_controller None marks a standalone run, and
            // SF_lastRun records this start so OnArm rejects arming the same start again.
            Data.Set("SF_beat", Now); Data.Set("SF_cursor", 0); Data.Set("SF_start", startTicks); Data.Set("SF_controller", ZDOID.None); Data.Set("SF_lastRun", startTicks);
            Plugin.Note("Fuse lit: " + Label + " " + Data.m_uid + " start=" + startTicks);
            if (Kind == 2) ArmTargets();
            }
            catch (Exception exception) { Plugin.Note("Rejected malformed show request: " + exception.GetType().Name); }
        }
        /// <summary>
        /// Each target gets the board id, actor, actor peer, shared start time, its index and the
        /// total, so OnArm can check the actor and ask the board for its plan.
        /// </summary>
        private void ArmTargets()
        {
            if (targets == null) return;
            for (int i = 0; i < targets.Count; i++)
            {
                FireworkPiece target = targets[i]; if (!target || !target.Ready) continue;
                ZPackage package = new ZPackage(); package.Write(Data.m_uid); package.Write(actorId); package.Write(actorPeer); package.Write(StartTime); package.Write(i); package.Write(targets.Count); target.View.InvokeRPC(ArmRpc, package);
            }
        }
        private static FireworkPiece Find(ZDOID id) { return ZNetScene.instance?.FindInstance(id)?.GetComponent<FireworkPiece>(); }
        private void OnArm(long sender, ZPackage p)
        {
            // A piece that is not the owner, is a board, or is already running ignores arming;
            // Update re-sends arms, so this also absorbs repeats.
            if (!Ready || !View.IsOwner() || Kind == 2 || Running) return;
            try
            {
            FireworkPiece controller = Find(p.ReadZDOID()); Player actor = Actor(p.ReadZDOID(), p.ReadLong()); long start = p.ReadLong(), last = Data.GetLong("SF_lastRun"); int index = p.ReadInt(); int count = p.ReadInt();
            // The sender must own the named board and the start must match it. The start must also
            // be more than 1s and at most 16s away and later than this launcher's last run. Rune,
            // 40m range, ward access at both pieces, a closed box and loaded ammunition are
            // checked again.
            if (index < 0 || count < 1 || count > 16 || index >= count || !controller || !controller.Ready || controller.Kind != 2 || controller.Data.GetOwner() != sender || controller.StartTime != start || start <= Now + TimeSpan.TicksPerSecond || start > Now + 16 * TimeSpan.TicksPerSecond || last >= start || controller.Settings.Rune != Settings.Rune ||
                Vector3.Distance(transform.position, controller.transform.position) > 40 || !Access(actor, transform.position) || !Access(actor, controller.transform.position) || box.IsInUse() || NextAmmo() == null) return;
            // The plan is computed on this launcher with the board's preset, so a launcher builds
            // the same plan the board used for its index.
            ShowSettings planned = controller.PlannedFor(this, index, count, controller.Settings.Preset);
            if (!planned.Valid) return;
            SetRunSettings(planned); Data.Set("SF_controller", controller.Data.m_uid); Data.Set("SF_cursor", 0); Data.Set("SF_lastRun", start); Data.Set("SF_start", start);
            }
            catch (Exception exception) { Plugin.Note("Rejected malformed arm request: " + exception.GetType().Name); }
        }
        private void Stop()
        {
            // Only the owner clears the ZDO keys; on any peer the cached target list is dropped.
            if (Ready && View.IsOwner()) { Data.Set("SF_start", 0L); Data.Set("SF_cursor", 0); Data.Set("SF_runPlan", false); }
            targets = null;
        }
        private void Update()
        {
            if (!Ready) return;
            // The fuse effect burns from lighting until the start time, showing the remaining
            // seconds.
            if (fuse) fuse.SetBurning(Running && Now < StartTime, (float)Math.Max(0, (StartTime - Now) / (double)TimeSpan.TicksPerSecond));
            // Gaining ownership mid-show stops it, since the new owner has no target list or run
            // bookkeeping.
            bool owner = View.IsOwner(); if (owner != wasOwner) { wasOwner = owner; if (owner) Stop(); }
            if (!owner || !Running || Time.unscaledTime < nextTick) return;
            // Owner logic runs at most every 0.05s of unscaled time, so game time scale does not
            // slow firing.
            nextTick = Time.unscaledTime + .05f;
            long now = Now, start = StartTime;
            if (Kind == 2)
            {
                // A board without targets, as after a reload, cannot drive its launchers and
                // stops.
                if (targets == null) { Stop(); return; }
                // The heartbeat is rewritten every half second; launchers stop once it is over 3s
                // old. Arms are re-sent until 1s before start, which covers targets that missed or
                // refused an earlier arm, such as while the start was still more than 16s away.
                if (now - Data.GetLong("SF_beat") > TimeSpan.TicksPerSecond / 2) { Data.Set("SF_beat", now); if (now < start - TimeSpan.TicksPerSecond) ArmTargets(); }
                // Launchers that armed may carry plans longer than the estimate, so the show
                // length stretches to cover each one linked to this board and start.
                foreach (FireworkPiece target in targets.Where(t => t && t.Ready && t.StartTime == start && t.Data.GetZDOID("SF_controller") == Data.m_uid))
                {
                    ShowSettings s = target.RunSettings;
                    if (s.Valid) showDuration = Math.Max(showDuration, s.Delay + (s.Shots - 1) * s.Interval + 2);
                }
                if (now > start + showDuration * TimeSpan.TicksPerSecond) Stop();
                return;
            }
            ZDOID controllerId = Data.GetZDOID("SF_controller");
            if (controllerId != ZDOID.None)
            {
                FireworkPiece controller = Find(controllerId);
                // A linked launcher stops when its board is gone, has a different start, or has
                // not beaten for 3s.
                if (!controller || !controller.Ready || controller.StartTime != start || now - controller.Data.GetLong("SF_beat") > 3 * TimeSpan.TicksPerSecond) { Stop(); return; }
            }
            // Opening the ammunition box mid-show stops the run, as does running out of planned
            // shots.
            ShowSettings run = RunSettings; int shot = Data.GetInt("SF_cursor"); if (!run.Valid || shot >= run.Shots || box.IsInUse()) { Stop(); return; }
            long due = run.Due(start, shot); if (now < due) return;
            // The cursor advances before the expiry check, so a shot that came too late is skipped
            // rather than retried on the next tick.
            Data.Set("SF_cursor", shot + 1); if (ShowRules.Expired(now, due)) return;
            Launch();
        }
        /// <summary>
        /// Picks the first ammunition in grid order, top row first then left to right, whose type
        /// has enough items in the whole box for one firework.
        /// </summary>
        private ItemDrop.ItemData NextAmmo()
        {
            if (!box || box.GetInventory() == null) return null;
            if (!box.IsInUse()) AccessTools.Method(typeof(Container), "Load").Invoke(box, null);
            Inventory inv = box.GetInventory();
            return inv.GetAllItems().OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x)
                .FirstOrDefault(i => Plugin.Ammunition.TryGetValue(i.m_shared.m_name, out Fireplace.FireworkItem item)
                && inv.CountItems(i.m_shared.m_name) >= item.m_fireworkItemCount);
        }
        private void Launch()
        {
            // Ammunition is removed before the effect is created, so the shot is spent even if
            // creating it throws.
            ItemDrop.ItemData ammo = NextAmmo(); if (ammo == null) { Stop(); return; }
            Fireplace.FireworkItem recipe = Plugin.Ammunition[ammo.m_shared.m_name];
            box.GetInventory().RemoveItem(ammo.m_shared.m_name, recipe.m_fireworkItemCount);
            try
            {
            // Update advanced the cursor before calling Launch, so the shot being fired is the
            // cursor minus one.
            int shot = Data.GetInt("SF_cursor", 1) - 1;
            ShowSettings run = RunSettings;
            int pattern = run.BurstAt(shot);
            // The spread seed mixes the start time with the piece id, so each rack and each show
            // scatter differently.
            LaunchSpread.Offset(Kind == 1 ? run.Spread : 0, shot, (int)StartTime ^ Data.m_uid.ToString().GetStableHashCode(),
                out float sideways, out float forward);
            Quaternion yaw = Quaternion.Euler(0, transform.eulerAngles.y, 0);
            // A spread salvo tilts each shot off vertical under the piece's yaw; otherwise pattern
            // 0 fires straight up, and rocket patterns follow the piece's rotation.
            Quaternion rotation = Kind == 1 && run.Spread != 0 ? yaw * Quaternion.FromToRotation(Vector3.up, new Vector3(sideways, 1f, forward).normalized)
                : pattern == 0 ? Quaternion.identity : transform.rotation;
            // Spread salvo shots step sideways in a cycle of five: shot % 5 of 0 to 4 gives -0.44,
            // -0.22, 0, 0.22 and 0.44 m.
            Vector3 position = transform.position + Vector3.up * 1.4f + (Kind == 1 && run.Spread != 0 ? yaw * new Vector3((shot % 5 - 2) * .22f, 0f, 0f) : Vector3.zero);
            // A nonzero pattern spawns that rocket prefab; pattern 0 plays the ammunition's own
            // firework effects.
            GameObject[] created = pattern != 0 ? new[] { UnityEngine.Object.Instantiate(VikingRocket.Prefabs[pattern], position, rotation) }
                : recipe.m_fireworksEffects.Create(position, rotation);
            Plugin.Note("LAUNCH " + Data.m_uid + " shot=" + Data.GetInt("SF_cursor") + " item=" + recipe.m_fireworkItem.name + " effects=" + created.Length + " networkTicks=" + Now);
            }
            catch (Exception exception) { Stop(); Plugin.Note("Launch stopped after effect error: " + exception); }
        }
    }
}
