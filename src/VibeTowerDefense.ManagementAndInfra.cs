/*
 * Draws three modal panels (team management, per-dev tooling upgrades, and infrastructure) and
 * schedules QA practices as internal contracts, then applies their effects. Each Draw method runs
 * on every GUI pass and returns at once unless its open flag is set and the app is Playing. The
 * management list hands off to the hardware, tooling or course panel by setting selectedTower and
 * swapping the open flags, and closing the tooling panel reopens the list. Purchases take from the
 * shared money balance and change tower or capacity fields directly. StartPractice queues a
 * one-task contract keyed "qual:" plus the practice index, and ApplyPractice applies its coverage,
 * stability and debt effects once that contract is delivered.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public partial class VibeTowerDefense : MonoBehaviour {
    /// <summary>
    /// Builds the team roster on every GUI pass: one row per non-agent tower with stats, wage and
    /// shortcut buttons, inside a scroll view when the rows overflow.
    /// </summary>
    private void DrawManagementPanel() {
        if (!mgmtPanelOpen || app != AppState.Playing) return;
        // Agent towers are left out, so they get no row and are not counted in the footer's dev
        // total.
        var devs = towers.FindAll(o => !o.isAgent);
        // Centres the panel horizontally; vertically it is centred but never placed above TOP +
        // 16, so on short screens it sits under the top bar rather than overlapping it.
        float pw = 600f, ph = 410f; float px = (viewWidth - pw) / 2f, py = Mathf.Max(TOP + 16f, (viewHeight - ph) / 2f);
        Rect r = new Rect(px, py, pw, ph);
        // Draw order sets layering: full-screen dim, offset drop shadow, opaque body, a thin top
        // highlight, then the outline, each painted over the one before.
        DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0f, 0f, 0f, 0.50f));
        DrawRect(new Rect(px + 6f, py + 8f, pw, ph), new Color(0, 0, 0, 0.45f));
        DrawRect(r, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(px, py, pw, 2f), new Color(1f, 1f, 1f, 0.1f));
        DrawOutline(r, new Color(1, 1, 1, 0.08f), 1f);
        DrawLabel(new Rect(px + 16, py + 9, pw - 60, 24), "TEAM · MANAGEMENT — equip & cost per dev", Color.white, 17, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(px + 16, py + 33, pw - 32, 16), "Buy hardware, tooling & courses. Payroll (each dev's $/sprint) is your biggest money sink.", new Color(0.68f, 0.73f, 0.85f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
        // Closing only clears the flag; the panel simply stops drawing on the next pass.
        if (GUI.Button(new Rect(r.xMax - 30f, py + 8f, 22f, 22f), "x")) mgmtPanelOpen = false;
        float hy = py + 56f; DrawLabel(new Rect(px + 26, hy, 150, 14), "DEV", new Color(0.6f, 0.64f, 0.74f), 10, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(px + 178, hy, 52, 14), "RANK", new Color(0.6f, 0.64f, 0.74f), 10, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(px + 236, hy, 140, 14), "DMG · RNG · RATE", new Color(0.6f, 0.64f, 0.74f), 10, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(px + 374, hy, 80, 14), "$/SPRINT", new Color(0.6f, 0.64f, 0.74f), 10, FontStyle.Bold, TextAnchor.MiddleRight);
        DrawLabel(new Rect(px + 458, hy, 110, 14), "HW/SW/CRS", new Color(0.6f, 0.64f, 0.74f), 10, FontStyle.Bold, TextAnchor.MiddleLeft);
        // The list area is the panel height minus the 72 px header and 42 px footer, i.e. 296 px;
        // with 34 px rows, 8 devs (272 px) fit and a 9th (306 px) turns on scrolling.
        float listTop = py + 72f, listH = ph - 72f - 42f; float rowH = 34f;
        if (devs.Count == 0) DrawLabel(new Rect(px, listTop + 40f, pw, 20), "No devs yet — place your team from the palette below.", new Color(0.7f, 0.74f, 0.84f), 14, FontStyle.Italic, TextAnchor.MiddleCenter);
        bool mgmtNeedsScroll = devs.Count * rowH > listH;
        Rect mgmtView = new Rect(px + 10f, listTop, pw - 20f, listH);
        // When a scrollbar is needed the content is narrowed by 16 px so the rows don't sit under
        // the vertical bar.
        Rect mgmtContent = new Rect(0, 0, pw - 20f - (mgmtNeedsScroll ? 16 : 0), devs.Count * rowH);
        // TouchScroll receives the offset by ref together with the content height before
        // BeginScrollView reads it, so any change it makes applies in this same pass.
        TouchScroll(mgmtView, ref mgmtScroll, mgmtContent.height);
        mgmtScroll = GUI.BeginScrollView(mgmtView, mgmtScroll, mgmtContent);
        // GUI.skin is shared by every later GUI call, so the button font size is saved here and
        // put back after the loop; otherwise all buttons drawn afterwards would stay at 11.
        int prevFS = GUI.skin.button.fontSize; GUI.skin.button.fontSize = 11;
        for (int i = 0; i < devs.Count; i++) {
            // Inside the scroll view coordinates are relative to the content rect, so each row
            // starts at i * rowH rather than at a screen position.
            var o = devs[i]; float by = i * rowH;
            // Each row uses the dev kind's colour at 10% alpha as its background plus a solid 3 px
            // stripe at the left edge.
            DrawRect(new Rect(0, by, mgmtContent.width, rowH - 3f), new Color(o.Kind.color.r, o.Kind.color.g, o.Kind.color.b, 0.1f));
            DrawRect(new Rect(0, by, 3f, rowH - 3f), o.Kind.color);
            DrawLabel(new Rect(16, by + 2, 156, rowH - 6), o.Kind.name, Color.white, 12, FontStyle.Bold, TextAnchor.MiddleLeft);
            DrawLabel(new Rect(170, by + 2, 64, rowH - 6), LvlName[o.level], new Color(1f, 0.9f, 0.45f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
            // n is the number of courses set in the dev's bit mask and is shown on the course
            // button.
            int n = CourseCount(o.coursesMask), poolL = CourseCatalog(o.Kind.badge).Length;
            DrawLabel(new Rect(236, by + 2, 140, rowH - 6), "DMG " + TDamage(o).ToString("0") + "  RNG " + TRange(o).ToString("0.0") + "  " + TRate(o).ToString("0.0") + "/s", new Color(0.78f, 0.86f, 0.95f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
            DrawLabel(new Rect(354, by + 2, 90, rowH - 6), FormatMoney(TowerWage(o)), new Color(0.98f, 0.72f, 0.5f), 11, FontStyle.Bold, TextAnchor.MiddleRight);
            float x0 = 446f, bw = 33f, gap = 4f;
            // Each of the three buttons picks this dev, closes the roster and opens one detail
            // panel while clearing the other two, so only one detail panel is open at a time.
            if (GUI.Button(new Rect(x0, by + 4, bw, rowH - 11f), "HW" + o.hwLevel)) { selectedTower = o; mgmtPanelOpen = false; hwPanelOpen = true; swPanelOpen = skillTreeOpen = false; }
            if (GUI.Button(new Rect(x0 + bw + gap, by + 4, bw, rowH - 11f), "SW" + o.swLevel)) { selectedTower = o; mgmtPanelOpen = false; swPanelOpen = true; hwPanelOpen = skillTreeOpen = false; }
            if (GUI.Button(new Rect(x0 + 2 * (bw + gap), by + 4, bw + 6, rowH - 11f), "C" + n)) { selectedTower = o; mgmtPanelOpen = false; skillTreeOpen = true; hwPanelOpen = swPanelOpen = false; }
        }
        // The font size is restored before the scroll view is closed, so the footer and any later
        // buttons use the original size.
        GUI.skin.button.fontSize = prevFS; GUI.EndScrollView();
        // The payroll total comes from TotalPayroll rather than from summing the shown rows.
        DrawLabel(new Rect(px + 16, r.yMax - 30f, pw - 32f, 18), "Total payroll: " + FormatMoney(TotalPayroll()) + "/sprint  ·  " + devs.Count + " devs  ·  HW/SW/Crs opens the catalog", new Color(0.8f, 0.84f, 0.92f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
    }
    /// <summary>
    /// Lists every tooling tier for the selected dev and sells the next tier only, so tiers are
    /// bought one at a time in order.
    /// </summary>
    private void DrawSwPanel() {
        if (!swPanelOpen || app != AppState.Playing) return;
        // With no selection or an agent selected the panel shuts itself instead of drawing with
        // invalid data.
        Tower sw = selectedTower; if (sw == null || sw.isAgent) { swPanelOpen = false; return; }
        Color ac = new Color(0.55f, 0.92f, 0.7f); int n = SwName.Length;
        // Panel height grows with the tier count, 92 px of chrome plus 46 px per tier; with 5
        // tiers it is 322 px.
        float pw = 560f, ph = 92 + n * 46; float px = (viewWidth - pw) / 2f, py = Mathf.Max(TOP + 16f, (viewHeight - ph) / 2f);
        Rect r = new Rect(px, py, pw, ph);
        DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0f, 0f, 0f, 0.50f));
        // The highlight is drawn after the dim layer and before the panel body, so the edited
        // tower is marked above the dim but stays under the panel.
        HighlightEditedTower();
        DrawRect(new Rect(px + 6f, py + 8f, pw, ph), new Color(0, 0, 0, 0.45f));
        DrawRect(r, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(px, py, pw, 2f), new Color(1f, 1f, 1f, 0.1f));
        DrawOutline(r, new Color(1, 1, 1, 0.08f), 1f);
        DrawLabel(new Rect(px + 16, py + 9, pw - 60, 24), sw.Kind.name + "  —  TOOLING / IDE", Color.white, 17, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(px + 16, py + 33, pw - 32, 16), "Better tools = more HASTE (faster fire) & faster dev. Notepad vs a real IDE matters.", new Color(0.68f, 0.73f, 0.85f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
        // Closing returns to the management roster, since that is where this panel is opened from.
        if (GUI.Button(new Rect(r.xMax - 30f, py + 8f, 22f, 22f), "x")) { swPanelOpen = false; mgmtPanelOpen = true; }
        for (int i = 0; i < n; i++) {
            // Tiers up to swLevel are owned and only swLevel + 1 is "next". Price is Dom(50 + (i -
            // 1) * 45): tier 1 is Dom(50), tier 2 Dom(95), tier 3 Dom(140).
            bool owned = i <= sw.swLevel, next = i == sw.swLevel + 1; int pr = Dom(50 + (i - 1) * 45); float by = py + 58f + i * 46f;
            Rect row = new Rect(px + 12f, by, pw - 24f, 40f);
            DrawRect(row, owned ? new Color(0.2f, 0.45f, 0.35f, 0.40f) : (next ? new Color(ac.r, ac.g, ac.b, 0.14f) : new Color(1f, 1f, 1f, 0.04f)));
            DrawOutline(row, owned ? new Color(0.5f, 0.9f, 0.7f, 0.7f) : (next ? ac : new Color(1, 1, 1, 0.16f)), next ? 2 : 1);
            DrawDisc(new Vector2(row.x + 18, by + 20), 9f, owned ? new Color(0.5f, 0.9f, 0.7f) : (next ? ac : new Color(0.35f, 0.38f, 0.46f)));
            // The haste shown is 13% per tier index, so tier 2 reads "+26% haste" and tier 0 shows
            // none.
            DrawLabel(new Rect(row.x + 36, by + 4, 380, 18), SwName[i] + (i > 0 ? "   (+" + Mathf.RoundToInt(i * 13f) + "% haste)" : ""), owned ? new Color(0.82f, 1f, 0.9f) : (next ? Color.white : new Color(0.72f, 0.76f, 0.84f)), 13, FontStyle.Bold, TextAnchor.MiddleLeft);
            DrawLabel(new Rect(row.x + 36, by + 22, 380, 15), SwPerk[i], new Color(0.7f, 0.78f, 0.9f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
            Rect btn = new Rect(row.xMax - 100, by + 7, 90, 26);
            // The current tier reads IN USE and lower ones "owned"; neither has a button.
            if (i <= sw.swLevel) DrawLabel(btn, i == sw.swLevel ? "IN USE" : "owned", new Color(0.55f, 0.95f, 0.72f), 12, FontStyle.Bold, TextAnchor.MiddleCenter);
            else if (next) {
                // The buy button is still drawn when the dev can't afford it, only tinted, so a
                // click explains the price instead of doing nothing; GUI.color is restored
                // afterwards so the tint doesn't spread.
                bool can = money >= pr; Color prev = GUI.color; if (!can) GUI.color = new Color(1f, 0.72f, 0.6f, 1f);
                if (GUI.Button(btn, can ? "Buy " + FormatMoney(pr) : "Need " + FormatMoney(pr))) {
                    // A purchase takes the money, adds the price to the dev's invested total and
                    // raises swLevel by one, which makes the next tier buyable on the next pass.
                    if (can) { money -= pr; sw.invested += pr; sw.swLevel++; SetToast(sw.Kind.name + " upgraded to " + SwName[i] + " — +haste."); }
                    else SetToast(SwName[i] + " costs " + FormatMoney(pr) + " — you have " + FormatMoney(Mathf.RoundToInt(money)) + ". Not blocked, just not enough budget yet (earn revenue or sell an idle dev).");
                }
                GUI.color = prev;
            }
            else DrawLabel(btn, "LOCKED", new Color(0.6f, 0.62f, 0.7f), 11, FontStyle.Bold, TextAnchor.MiddleCenter);
        }
        string tip = "Tip: installing & learning new tools takes this sprint (dev in setup).";
        DrawLabel(new Rect(px + 16f, r.yMax - 22f, pw - 32f, 16), tip, new Color(0.66f, 0.7f, 0.8f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
    }
    // ---- INFRASTRUCTURE: deployment-model picker (cloud vs on-prem) + capacity for scale ----
    private void DrawInfraPanel() {
        // Lets the player switch the deployment model and buy CPU, RAM, GPU, disk or an edge
        // network, with prices scaled by the hardware market and model multipliers.
        if (!infraPanelOpen || app != AppState.Playing) return;
        Color ac = new Color(0.4f, 0.8f, 0.85f);
        float pw = 600f, ph = 404f; float px = (viewWidth - pw) / 2f, py = Mathf.Max(TOP + 16f, (viewHeight - ph) / 2f);
        Rect r = new Rect(px, py, pw, ph);
        DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0f, 0f, 0f, 0.50f));
        DrawRect(new Rect(px + 6f, py + 8f, pw, ph), new Color(0, 0, 0, 0.45f));
        DrawRect(r, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(px, py, pw, 2f), new Color(1f, 1f, 1f, 0.1f));
        DrawOutline(r, new Color(1, 1, 1, 0.08f), 1f);
        DrawLabel(new Rect(px + 16, py + 9, pw - 220, 24), "SERVER & CLOUD — DEPLOYMENT MODEL", Color.white, 16, FontStyle.Bold, TextAnchor.MiddleLeft);
        if (GUI.Button(new Rect(r.xMax - 30f, py + 8f, 22f, 22f), "x")) infraPanelOpen = false;
        // Market tag: below 0.92 shows a discount (0.85 gives "-15%"), above 1.08 a markup (1.2
        // gives "+20%"); in between it reads stable.
        string mkt = hwMarket < 0.92f ? "HW mkt LOW -" + Mathf.RoundToInt((1f - hwMarket) * 100) + "%" : (hwMarket > 1.08f ? "HW mkt HIGH +" + Mathf.RoundToInt((hwMarket - 1f) * 100) + "%" : "HW mkt stable");
        DrawLabel(new Rect(px + pw - 200f, py + 12f, 162f, 14), mkt, hwMarket < 0.92f ? new Color(0.55f, 0.95f, 0.6f) : (hwMarket > 1.08f ? new Color(0.97f, 0.62f, 0.45f) : new Color(0.62f, 0.7f, 0.82f)), 11, FontStyle.Bold, TextAnchor.MiddleRight);
        DrawLabel(new Rect(px + 16f, py + 32f, pw - 32f, 15f), "Pick how PROD runs for THIS domain — cloud = cheap/elastic/public · on-prem = private/compliant/fixed/ops-heavy.", new Color(0.66f, 0.72f, 0.84f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);
        // Five model cards share the inner width equally, (600 - 32) / 5 = 113.6 px each, with 5
        // px trimmed for a gap.
        float cw = (pw - 32f) / 5f; float cy = py + 52f;
        for (int m = 0; m < 5; m++) {
            Rect cb = new Rect(px + 16f + m * cw, cy, cw - 5f, 44f);
            // A model is locked while the selected mission index is below its unlock mission; sw
            // is the one-time cost to switch to it.
            bool act = infraModel == m; bool locked = selMission < InfraUnlock(m); int sw = InfraSwitchCost(m);
            DrawRect(cb, act ? new Color(ac.r, ac.g, ac.b, 0.30f) : new Color(1, 1, 1, locked ? 0.02f : 0.05f));
            DrawOutline(cb, act ? ac : new Color(1, 1, 1, 0.12f), act ? 2 : 1);
            // The whole card is an invisible button, enabled only when money covers the switch
            // cost. Switching to model 4 turns on onPremLLM and drops the edge network; models 3
            // and 4 also clear cloudFailover. GUI.enabled is reset so later controls aren't
            // greyed.
            if (!act && !locked) { GUI.enabled = money >= sw; if (GUI.Button(cb, GUIContent.none)) { money -= sw; infraModel = m; if (m == 4) { onPremLLM = true; edgeOwned = false; } if (m >= 3) cloudFailover = false; SetToast("Deployment model → " + InfraName(m) + ".  " + InfraModelTip(m)); } GUI.enabled = true; }
            DrawLabel(new Rect(cb.x + 1f, cb.y + 5f, cb.width - 2f, 16f), InfraShort(m), locked ? new Color(0.5f, 0.52f, 0.6f) : (act ? Color.white : new Color(0.85f, 0.89f, 0.96f)), 12, FontStyle.Bold, TextAnchor.MiddleCenter);
            // Sub-label priority: ACTIVE, then the unlocking mission's name, then "free" or the
            // switch price.
            string sub = act ? "ACTIVE" : (locked ? "unlock @ " + missions[InfraUnlock(m)].name : (sw == 0 ? "free" : FormatMoney(sw)));
            DrawLabel(new Rect(cb.x + 1f, cb.y + 25f, cb.width - 2f, 15f), sub, act ? ac : (locked ? new Color(0.62f, 0.56f, 0.46f) : new Color(0.66f, 0.78f, 0.92f)), 9, FontStyle.Normal, TextAnchor.MiddleCenter);
        }
        // guidance: recommended model for the current domain
        int rec = RecommendedModel(); float reg = DomainSensitivity();
        // Guidance is chosen in order: matches the recommended model; a regulated domain on models
        // 0–2; model 1 on a low-latency mission; otherwise a plain suggestion.
        string guide; Color gc;
        if (infraModel == rec) { guide = InfraName(infraModel) + " — the right deployment for this " + (curMission != null && curMission.regLaw != "" ? curMission.regLaw + " " : "") + "domain."; gc = new Color(0.55f, 0.92f, 0.6f); }
        else if (reg > 0f && infraModel <= 2) { guide = "⚠ Public compute on a " + curMission.regLaw + " system — leaks become attacks. Go on-prem (" + InfraName(rec) + ")."; gc = new Color(1f, 0.7f, 0.35f); }
        else if (infraModel == 1 && curMission != null && curMission.lowLatency) { guide = "⚠ Serverless cold-starts hurt low-latency — Managed Containers + edge fit better."; gc = new Color(1f, 0.7f, 0.35f); }
        else { guide = "Suggested for this domain: " + InfraName(rec) + "."; gc = new Color(0.72f, 0.8f, 0.92f); }
        DrawLabel(new Rect(px + 16f, py + 100f, pw - 32f, 15f), guide, gc, 11, FontStyle.Bold, TextAnchor.MiddleLeft);
        // capacity readout
        DrawLabel(new Rect(px + 16f, py + 118f, pw - 32f, 14f), "Model " + InfraName(infraModel) + " · CPU " + serverCapacity + " · RAM " + RamUsed() + "/" + (infraModel == 1 ? "uncapped" : ramCapacity.ToString()) + " · GPU " + ComputeUsed() + "/" + computeCapacity + " · Disk " + LiveAppsHosted() + "/" + diskCapacity + (OnPrem() ? " · ops -" + OpsBurden().ToString("0.0") + "/spr" : (edgeOwned ? " · Edge" : "")), new Color(0.7f, 0.84f, 0.92f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
        // GPU price rises 22 for each GPU above 5: with 7 GPUs it is 110 + 2 * 22 = 154 before the
        // market and buy multipliers.
        int aiCost = 110 + Mathf.Max(0, computeCapacity - 5) * 22;
        float scale = InfraScale(); float buy = InfraBuyMult();
        // Capacity steps grow with InfraScale; at scale 2 they are +90 CPU, +32 GB RAM and +6 disk
        // slots. Disk never adds fewer than 3 slots.
        int cpuStep = Mathf.RoundToInt(45 * scale), ramStep = Mathf.RoundToInt(16 * scale), diskStep = Mathf.Max(3, Mathf.RoundToInt(3 * scale));
        string[] up = { "+ CPU capacity", "+ RAM", "+ GPU", "+ Disk", edgeOwned ? "Edge network — LIVE" : "Edge / CDN network" };
        string[] desc = { "+" + cpuStep + " users handled (+hosting)", "+" + ramStep + " GB memory — apps reserve RAM", "+1 GPU — AI compute (draws power)", "+" + diskStep + " app slots (+storage)", "global edge PoPs — steady growth, lighter CPU" };
        // CPU, RAM and disk costs use market, scale and buy multipliers; the GPU cost skips scale
        // because aiCost already grows with GPU count, and the edge network is a fixed Dom(260).
        int[] cost = { Dom(Mathf.RoundToInt(70 * hwMarket * scale * buy)), Dom(Mathf.RoundToInt(90 * hwMarket * scale * buy)), Dom(Mathf.RoundToInt(aiCost * hwMarket * buy)), Dom(Mathf.RoundToInt(80 * hwMarket * scale * buy)), Dom(260) };
        float top = py + 138f;
        for (int k = 0; k < 5; k++) {
            // Model 3 shows no edge row at all; because each row's y uses k, the rows above it
            // keep their places.
            if (k == 4 && infraModel == 3) continue;
            bool edgeNA = k == 4 && infraModel == 4; // air-gapped: a public edge CDN breaks the air-gap
            float by = top + k * 42f;
            Rect rb = new Rect(px + 12f, by, pw - 24f, 38f);
            // Once the edge network is owned its row shows LIVE instead of a price, so it can be
            // bought only once.
            bool edgeHave = k == 4 && edgeOwned;
            DrawRect(rb, edgeHave ? new Color(0.2f, 0.4f, 0.5f, 0.4f) : new Color(1f, 1f, 1f, edgeNA ? 0.02f : 0.04f));
            DrawOutline(rb, edgeHave ? new Color(0.45f, 0.8f, 0.95f, 0.7f) : new Color(ac.r, ac.g, ac.b, 0.3f), 1);
            DrawRect(new Rect(rb.x, by, 4f, 38f), edgeNA ? new Color(0.5f, 0.5f, 0.55f) : ac);
            // The RAM and GPU rows add the current amount; RAM reads "uncapped" on model 1, as in
            // the readout above.
            string curr = k == 1 ? "  (RAM " + (infraModel == 1 ? "uncapped" : ramCapacity + " GB") + ")" : (k == 2 ? "  (GPU " + computeCapacity + ")" : "");
            DrawLabel(new Rect(rb.x + 14, by + 3f, 430f, 18f), up[k] + curr, edgeNA ? new Color(0.6f, 0.62f, 0.7f) : Color.white, 13, FontStyle.Bold, TextAnchor.MiddleLeft);
            DrawLabel(new Rect(rb.x + 14, by + 21f, 430f, 15f), edgeNA ? "unavailable on air-gapped infra (a public edge breaks the air-gap)" : desc[k], new Color(0.7f, 0.78f, 0.9f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
            Rect bb = new Rect(rb.xMax - 96f, by + 6f, 86f, 26f);
            // The price button is enabled only when money covers cost[k], and k picks which
            // capacity grows; GUI.enabled is reset afterwards.
            if (edgeNA) DrawLabel(bb, "N/A", new Color(0.6f, 0.62f, 0.7f), 12, FontStyle.Bold, TextAnchor.MiddleCenter);
            else if (edgeHave) DrawLabel(bb, "LIVE", new Color(0.55f, 0.9f, 0.95f), 13, FontStyle.Bold, TextAnchor.MiddleCenter);
            else { GUI.enabled = money >= cost[k]; if (GUI.Button(bb, FormatMoney(cost[k]))) { money -= cost[k]; if (k == 0) { serverCapacity += cpuStep; SetToast("CPU scaled — handles " + serverCapacity + " " + PopShort() + " (hosting up)."); } else if (k == 1) { ramCapacity += ramStep; SetToast("RAM added — " + ramCapacity + " GB total."); } else if (k == 2) { computeCapacity++; SetToast("GPU added — compute " + computeCapacity + " (+$" + (computeCapacity * 2) + "/sprint power)."); } else if (k == 3) { diskCapacity += diskStep; SetToast("Disk added — " + diskCapacity + " app slots."); } else { edgeOwned = true; SetToast("Edge network live — global reach (+$10/sprint)."); } } GUI.enabled = true; }
        }
        DrawLabel(new Rect(px + 16f, r.yMax - 20f, pw - 32f, 16), "Switching model = one-time capex. On-prem capacity costs more & needs DevOps/Architect to hold stability.", new Color(0.66f, 0.7f, 0.8f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);
    }

    // Gain scales down as that category is already well covered.
    private float PracGain(int p) {
        // Uncategorised practices get a flat 6. Otherwise gain is 45% of the gap to the 90 cap,
        // floored at 8: coverage 30 gives 27, coverage 80 gives 4.5, raised to 8.
        int cat = PracCat[p];
        if (cat < 0) return 6f;
        return Mathf.Max(8f, (90f - qaCov[cat]) * 0.45f);
    }
    private float PracEffort(int p) {
        // Rank goes up one per 3 shipped features (or contracts in endless mode), using integer
        // division: 7 shipped gives rank 3, and with 50% coverage effort is 22 + 18 + 20 = 60.
        int rank = 1 + (endless ? contractsDone : featuresShipped) / 3;
        // Practices without a category are costed as if their coverage were 30.
        float cov = PracCat[p] >= 0 ? qaCov[PracCat[p]] : 30f;
        return 22f + rank * 6f + cov * 0.4f;                              // grows with rank and with existing coverage
    }
    // Display name for whoever trains `badge` — the mission's actual role/tool title (Accountant, UX Designer, QA Engineer…).
    private string RoleName(string badge) {
        // Returns the name of the first tower type whose badge matches; if none matches or the
        // list is null, the badge itself is returned.
        if (towerTypes != null) foreach (var t in towerTypes) if (t.badge == badge) return t.name;
        return badge; // fallback
    }
    /// <summary>
    /// A practice counts as scheduled while an internal contract with the matching "qual:" key
    /// exists, which is how StartPractice keeps one per practice.
    /// </summary>
    private bool PracScheduled(int p) { return HasInternal("qual:" + p); }
    // Small, predictable: a practice scheduled as an INTERNAL contract — shows on the task board; the right-role dev (or a generalist)
    // works it when the sprint runs. Effect fires via internalEffect when it completes. One per practice at a time.
    private void StartPractice(int p) {
        // Scheduling again is refused with a toast, so the same practice is never queued twice.
        if (PracScheduled(p)) { SetToast(PracName[p] + " is already on the board this sprint."); return; }
        string role = PracRole[p]; float eff = PracEffort(p);
        // The contract is marked internal: the long deadline, zero server need and no attack keep
        // it out of normal client pressure, and internalEffect tells delivery which practice to
        // apply.
        var ic = new Contract { name = PracName[p].ToUpper(), client = "internal", internalEffect = "qual:" + p, deadline = 999, serverNeed = 0, attack = null, attackN = 0 };
        // One task needing the practice's role carries all the effort, and the contract's effort
        // is set to match.
        ic.tasks.Add(new CTask { name = PracName[p], requires = role, effort = eff }); ic.effort = eff;
        // NextPrio gives it the next priority slot, so it sits with the other queued contracts.
        ic.prio = NextPrio();
        activeContracts.Add(ic);
        SetToast("Scheduled " + PracName[p] + " — your " + RoleName(role) + " will work it this sprint.");
    }
    // Run when the practice's internal contract completes (via internalEffect in DeliverContract).
    private void ApplyPractice(int p) {
        // cat is read once up front; the documentation branch ignores it and loops over every
        // category instead.
        int cat = PracCat[p];
        if (p == 6) {                                                     // refactor — sheds tech-debt, adds stability and maintainability
            // Refactor cuts tech debt by 35 (never below 0) and adds 8 stability (capped at 100).
            techDebt = Mathf.Max(0f, techDebt - 35f); stability = Mathf.Min(100f, stability + 8f);
            // Code quality is clamped to at most 0.6 after the 0.12 boost.
            codeQuality = Mathf.Min(0.6f, codeQuality + 0.12f);           // maintainability up
            qaCov[cat] = Mathf.Min(90f, qaCov[cat] + PracGain(p));
            SetToast("Refactor merged — tech-debt paid down. The clever code is gone, and nobody misses it.");
        } else if (p == 7) {                                              // documentation — lifts every category
            docsOwned = true;
            // Each category gains PracGain(7), which depends on practice 7's own category rather
            // than on c, and is capped at 90.
            for (int c = 0; c < qaCov.Length; c++) qaCov[c] = Mathf.Min(90f, qaCov[c] + PracGain(p));
            SetToast("Docs written — bus factor up. Someone even read them. Once.");
        } else {                                                           // design/consulting/analysis/testing — category gain + stability
            qaCov[cat] = Mathf.Min(90f, qaCov[cat] + PracGain(p));
            // Practice 3 gives +10 stability and the others in this branch +5, capped at 100.
            stability = Mathf.Min(100f, stability + (p == 3 ? 10f : 5f));
            // The category index is cast to PeakCategory to get its display name, and the toast
            // reports the new coverage after the cap.
            SetToast(PracName[p] + " shipped — " + CatName((PeakCategory)cat) + " coverage " + qaCov[cat].ToString("0") + "% · +stability.");
        }
    }
}
