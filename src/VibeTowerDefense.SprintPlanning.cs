/*
 * Draws the sprint-planning panel with Unity's immediate-mode GUI, so layout and button handling
 * run together on every GUI pass. DrawBacklog first adds up the height of every section, clamps
 * that total to the screen, and then draws each section into a scroll view. A running y offset
 * moves the drawing point down through the retro summary, team utilization bars, the ordered plan,
 * the backlog cards, the foundation bar and the quality-practice buttons. Any click that changes
 * the plan, tasks or contracts closes the scroll view and returns, so the rest of the frame is not
 * drawn from lists the click just changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour
{
    // ---------- wave UI ----------
    void DrawBacklog()
    {
        // Nothing is drawn while the panel is closed or once the game is over, whether lost or
        // won.
        if (!backlogOpen || gameOver || won) return;

        // Endless mode swaps the whole panel for the contracts board.
        if (endless) { DrawContractsBoard(); return; }
        // W is the panel width, RowH is the header strip above the scroll area, and PadB is the
        // footer strip below it that holds the status line and the Done button.
        float W = 662f, RowH = 70f, PadB = 36f;
        float margin = 16f, y0 = TOP + margin;
        // Vertical space left between the panel top and a band 84 units above the bottom margin.
        float availH = viewHeight - BOTTOM - 84f - y0;
        // Copies the plan into a list, so its count and indexes stay fixed for the rest of this
        // frame.
        var plan = new List<object>(SprintPlan());
        // Counts the backlog cards that will be drawn below, since features that already have a
        // build task appear in the plan instead; each card reserves 56 units.
        int unbuilt = 0; foreach (var f in backlog) if (!HasBuildTask(f)) unbuilt++;

        // Utilization is only shown once more than half a unit of sprint time has been recorded.
        bool utilShown = sprintWorked > 0.5f;
        int online = 0;
        if (utilShown) foreach (Tower tv in towers) if (!tv.isAgent) online++;
        // The block is a 22 header, plus one 18-high slot per non-agent dev, plus 24 for the
        // under-utilized footer. It is zero when the block is hidden, so the layout collapses.
        float utilH = utilShown && online > 0 ? 22 + online * 18 + 24 : 0;

        // Sums the heights of the sections in drawing order: a 100 retro, the util block, a 22
        // plan header, 30 per plan row (or 18 for the empty-plan line), headers and gaps, 56 per
        // unbuilt card, and a 108 practice grid. For example, 3 plan items, 2 unbuilt cards and no
        // util block give 516. If a section's height changes below, change this sum too, or the
        // scroll range will be wrong.
        float boardH = 100f + utilH + 22f + (plan.Count == 0 ? 18 : plan.Count * 30) + 10f + 22f + 20f + unbuilt * 56 + 6f + 20f + 108f + 6f;
        // The visible board is at least 120 high and at most whatever leaves room for the header
        // and footer strips within the available height.
        float boardViewH = Mathf.Clamp(boardH, 120f, availH - RowH - PadB);
        float panelH = RowH + boardViewH + PadB;

        Rect panel = new Rect((viewWidth - W) / 2f, y0, W, panelH);
        // Saves this frame's panel rectangle in a field.
        backlogRect = panel;
        // A translucent black copy offset by 5,6 acts as a drop shadow under the panel.
        DrawRect(new Rect(panel.x + 5f, panel.y + 6f, panel.width, panel.height), new Color(0,0,0,0.35f));
        DrawRect(panel, new Color(0.08f, 0.09f, 0.14f, 0.98f));
        DrawRect(new Rect(panel.x, panel.y, panel.width, 4f), new Color(0.5f, 0.8f, 0.95f));
        DrawOutline(panel, new Color(1,1,1,0.08f), 1f);

        DrawLabel(new Rect(panel.x, panel.y + 8f, panel.width, 22f), "SPRINT PLANNING — Sprint " + wave, new Color(0.8f, 0.9f, 1f), 16, FontStyle.Bold, TextAnchor.MiddleCenter);
        // Closing here returns at once, so nothing else is drawn or clicked this frame.
        if (GUI.Button(new Rect(panel.xMax - 34f, panel.y + 6f, 26f, 24f), "✕")) { backlogOpen = false; return; }
        DrawLabel(new Rect(panel.x + 16f, panel.y + 32f, panel.width - 32f, 16f), "Review last sprint below, then plan the next one.", new Color(0.62f, 0.68f, 0.8f), 11, FontStyle.Italic, TextAnchor.MiddleLeft);
        // The warning is shown only after launch, when the peak wave lies ahead. If the current
        // wave is 4 and the peak wave is 5, the text reads "HITS NEXT SPRINT" in the stronger
        // orange; a peak at 7 reads "in sprint 7".
        if (launched && peakWave > wave) {
            bool hitNext = peakWave == wave + 1;
            DrawRect(new Rect(panel.x + 16f, panel.y + 51f, 11f, 11f), new Color(1f, 0.6f, 0.25f));
            DrawLabel(new Rect(panel.x + 32f, panel.y + 50f, panel.width - 48f, 16f),
                (hitNext ? peakName + " HITS NEXT SPRINT — " : peakName + " in sprint " + peakWave + " — ") + peakDesc,
                hitNext ? new Color(1f, 0.62f, 0.32f) : new Color(0.98f, 0.78f, 0.45f), 10, FontStyle.Bold, TextAnchor.MiddleLeft);
        }

        // inner scroll for long backlog
        Rect vis = new Rect(panel.x + 6f, panel.y + RowH, W - 12f, boardViewH);
        // When the content is taller than the view, 16 units of width are left for the vertical
        // scrollbar.
        Rect content = new Rect(0, 0, W - 12f - (boardH > boardViewH ? 16 : 0), boardH);
        // TouchScroll gets a chance to adjust boardScroll for this view and content height before
        // BeginScrollView reads the offset.
        TouchScroll(vis, ref boardScroll, content.height);
        boardScroll = GUI.BeginScrollView(vis, boardScroll, content);
        // Everything inside the scroll view uses content coordinates; cy is the running top of the
        // next section, and each section adds its own height.
        float cw = content.width; float cy = 0f;

        // Both values are set inside the block below and drawn after the scroll view ends, in
        // panel coordinates.
        Rect postRect;
        string postText;
        {
            { // === Retro: what the last sprint cost & what to fix ===
                // The retro box is 100 high, with the box itself 6 shorter so a gap is left before
                // the next section.
                float retroH = 100f;
                Rect retro = new Rect(8f, cy, cw - 16f, retroH - 6f);
                DrawRect(retro, new Color(0.1f, 0.13f, 0.18f, 0.95f));
                DrawOutline(retro, new Color(0.5f, 0.8f, 0.95f, 0.5f), 1f);
                // Net is revenue minus the three costs. For example, 5000 − 3000 − 800 − 400 gives
                // 800, shown green with a "+".
                int net = lastRevenue - lastPayroll - lastElectricity - lastHosting;
                Color netC = net >= 0 ? new Color(0.55f, 0.95f, 0.6f) : new Color(0.97f, 0.55f, 0.5f);
                DrawLabel(new Rect(retro.x + 8f, cy + 3f, 320f, 16f), "LAST SPRINT — RETRO", new Color(0.8f, 0.9f, 1f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
                DrawLabel(new Rect(retro.xMax - 200f, cy + 3f, 192f, 16f), "NET " + (net >= 0 ? "+" : "") + FormatMoney(net) + " / sprint", netC, 13, FontStyle.Bold, TextAnchor.MiddleRight);
                DrawLabel(new Rect(retro.x + 8f, cy + 22f, retro.width - 16f, 15f),
                    "revenue +" + MnyAbs(lastRevenue) + "      salaries -" + MnyAbs(lastPayroll) + "      power/LLM -" + MnyAbs(lastElectricity) + "      hosting -" + MnyAbs(lastHosting),
                    new Color(0.82f, 0.85f, 0.92f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
                // These tallies cover only people who have joined: agents and hires still counting
                // down are skipped in the loop.
                int ready = 0, unmet = 0, needOneOnOne = 0, motivated = 0, strained = 0, absent = 0;
                foreach (Tower t in towers) {
                    if (t.isAgent || t.hireLeft > 0f) continue;
                    // Anyone on leave, sick or on vacation counts only as away and is left out of
                    // the mood, promotion, wants and 1:1 tallies.
                    if (t.leaveSprints > 0 || t.sickSprints > 0 || t.onVacation) { absent++; continue; }
                    // Mood from 35 up to, but not including, 78 counts as neither motivated nor
                    // strained.
                    if (t.mood >= 78f) motivated++; else if (t.mood < 35f) strained++;
                    if (ReadyToPromote(t)) ready++;
                    if (PersonaMoodDelta(t) > 0.12f) unmet++;
                    if (!t.metOneOnOne) needOneOnOne++;
                }
                DrawLabel(new Rect(retro.x + 8f, cy + 40f, retro.width - 16f, 15f), "TEAM:  " + motivated + " motivated · " + strained + " strained · " + absent + " away    |    " + ready + " want promote · " + unmet + " unmet wants · " + needOneOnOne + " need 1:1", new Color(0.78f, 0.86f, 0.95f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
                DrawLabel(new Rect(retro.x + 8f, cy + 58f, retro.width - 16f, 15f), "PROD:  " + leaksThisWave + " leaks · " + defendedThisWave + " " + DefendNoun() + " · stability " + Mathf.RoundToInt(stability) + "% · popularity " + Mathf.RoundToInt(popularity) + "%", new Color(0.78f, 0.86f, 0.95f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
                // Only the first matching problem is shown, in this order: promotions, then low
                // morale, then missing 1:1s, then more than 2 leaks, else steady. For example, 0
                // ready and 1 strained gives the morale hint, even if leaks are high.
                string fix = ready > 0 ? "promote " + ready + " ready dev(s)" : strained > 0 ? "morale low — benefits / vacation" : needOneOnOne > 0 ? "run " + needOneOnOne + " 1:1(s) to learn what they want" : leaksThisWave > 2 ? "leaks high — hire QA/Security or schedule Quality tests" : "steady — keep shipping";
                DrawLabel(new Rect(retro.x + 8f, cy + 76f, retro.width - 16f, 15f), ">> FIX: " + fix, new Color(1f, 0.85f, 0.45f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
                cy += retroH;
            }
            // === Team utilization: what every dev actually did last sprint ===
            if (utilShown && online > 0) {
                // The 4 units trimmed from the box height leave a gap before the plan header.
                Rect util = new Rect(8f, cy, cw - 16f, utilH - 4f);
                DrawRect(util, new Color(0.1f, 0.13f, 0.18f, 0.95f));
                DrawOutline(util, new Color(0.5f, 0.8f, 0.95f, 0.35f), 1f);
                Color devC  = new Color(0.45f, 0.85f, 0.5f);
                Color fightC = new Color(0.96f, 0.62f, 0.3f);
                Color idleC = new Color(0.5f, 0.53f, 0.6f);
                Color awayC = new Color(0.24f, 0.26f, 0.32f);
                int idlers = 0;
                foreach (Tower tv in towers) {
                    if (tv.isAgent) continue;
                    // The floor of 0.01 keeps the division finite even if sprintWorked were zero.
                    float den = Mathf.Max(0.01f, sprintWorked);
                    float fl = Mathf.Clamp01(tv.utilOnline / den);   // logged-on share of the sprint
                    // Busy share is coding plus bug-fighting time, clamped to at most the whole
                    // sprint.
                    float bu = Mathf.Clamp01((tv.utilDev + tv.utilFight) / den);
                    // A dev counts as idle when logged on for over half the sprint but with a busy
                    // share below 0.25.
                    if (fl > 0.5f && bu < 0.25f) idlers++;
                }
                DrawLabel(new Rect(util.x + 8f, cy + 3f, 300f, 15f), "TEAM UTILIZATION — last sprint", new Color(0.8f, 0.9f, 1f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
                float lgx = util.xMax - 250f;
                string[] lgl = { "dev", "bugs", "idle", "away" };
                Color[] lgc = { devC, fightC, idleC, awayC };
                for (int i = 0; i < 4; i++) {
                    DrawRect(new Rect(lgx, cy + 6f, 9f, 9f), lgc[i]);
                    DrawLabel(new Rect(lgx + 12f, cy + 3f, 44f, 15f), lgl[i], new Color(0.72f, 0.78f, 0.88f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);
                    lgx += 60f;
                }
                // Rows start under the 22-high title line, and the bars start 156 units in, after
                // the name column.
                float uy = cy + 22f, barX = util.x + 156f;
                foreach (Tower tv in towers) {
                    if (tv.isAgent) continue;
                    float den = Mathf.Max(0.01f, sprintWorked);
                    float devF = Mathf.Clamp01(tv.utilDev / den);
                    float fightF = Mathf.Clamp01(tv.utilFight / den);
                    float onF = Mathf.Clamp01(tv.utilOnline / den);
                    // Idle is online time not spent busy, and away is the rest of the sprint. For
                    // example, with sprintWorked 10, dev 4, fight 1 and online 8, the shares are
                    // 0.4, 0.1, 0.3 idle and 0.2 away, so the bar widths are 75.2, 18.8, 56.4 and
                    // 37.6, filling all 188.
                    float idleF = Mathf.Max(0f, onF - devF - fightF);
                    float awayF = Mathf.Max(0f, 1f - onF);
                    float busyF = Mathf.Clamp01(devF + fightF);
                    // A dev is shown as away when offline for more than half the sprint.
                    bool away = awayF > 0.5f;
                    DrawLabel(new Rect(util.x + 8f, uy, 146f, 16f), tv.Kind.name + (tv.level >= 3 ? " ·TL" : (tv.level == 2 ? " ·Sr" : "")), away ? new Color(0.6f, 0.63f, 0.7f) : Color.white, 11, FontStyle.Normal, TextAnchor.MiddleLeft);
                    Rect bar = new Rect(barX, uy + 3f, 188f, 10f);
                    DrawRect(bar, new Color(0f, 0f, 0f, 0.35f));
                    float bx = bar.x;
                    float wD = 188f * devF, wF = 188f * fightF, wI = 188f * idleF, wA = 188f * awayF;
                    // Segments are stacked left to right. A segment narrower than half a unit is
                    // not drawn and does not move bx.
                    if (wD > 0.5f) { DrawRect(new Rect(bx, bar.y, wD, 10f), devC);  bx += wD; }
                    if (wF > 0.5f) { DrawRect(new Rect(bx, bar.y, wF, 10f), fightC); bx += wF; }
                    if (wI > 0.5f) { DrawRect(new Rect(bx, bar.y, wI, 10f), idleC); bx += wI; }
                    if (wA > 0.5f) DrawRect(new Rect(bx, bar.y, wA, 10f), awayC);
                    bool joining = tv.hireLeft > 0f;
                    // The tag is chosen in this order: joining, then away, then IDLE when busy is
                    // under 25%, else the busy percentage, for example "50% busy".
                    string utag = joining ? "joining" : (away ? "away" : (busyF < 0.25f ? "IDLE ⚠" : Mathf.RoundToInt(busyF * 100f) + "% busy"));
                    DrawLabel(new Rect(bar.xMax + 6f, uy, 70f, 16f), utag, joining ? new Color(0.7f, 0.82f, 1f) : (away ? new Color(0.55f, 0.58f, 0.66f) : (busyF < 0.25f ? new Color(1f, 0.7f, 0.35f) : new Color(0.75f, 0.82f, 0.92f))), 10, (!away && busyF < 0.25f ? FontStyle.Bold : FontStyle.Normal), TextAnchor.MiddleLeft);
                    uy += 18f;
                }
                // The idle count comes from the earlier loop, which also requires more than half
                // the sprint online. It is drawn in the 24-unit footer reserved in utilH.
                if (idlers > 0) DrawLabel(new Rect(util.x + 8f, util.yMax - 17f, util.width - 16f, 14f), ">> " + idlers + " dev(s) under-utilized — wrong skills for this sprint's work, or no matching tasks. Re-skill or re-prioritize.", new Color(1f, 0.78f, 0.4f), 10, FontStyle.Italic, TextAnchor.MiddleLeft);
                cy += utilH;
            }
            DrawLabel(new Rect(10f, cy, cw - 20f, 18f), "SPRINT PLAN — priority order, devs work top→down  (▲▼ reorder · ✕ remove):", new Color(0.7f, 0.92f, 1f), 12, FontStyle.Bold, TextAnchor.MiddleLeft); cy += 22f;
            if (plan.Count == 0) { DrawLabel(new Rect(16f, cy, cw - 32f, 16f), "— nothing committed → STABILIZATION sprint (+stability). Add work below.", new Color(0.6f, 0.9f, 0.7f), 11, FontStyle.Italic, TextAnchor.MiddleLeft); cy += 18f; }
            // Each plan entry is either a DevTask or a Contract, and the code branches on which
            // cast succeeds.
            for (int i = 0; i < plan.Count; i++) {
                object pi = plan[i];
                DevTask task = pi as DevTask;  Contract ctr = pi as Contract;
                // A contract with a non-empty internal effect is drawn with the QA colours; the
                // practice buttons below create contracts tagged "qual:" plus the practice index.
                bool isT = task != null; bool isQa = !isT && ctr.internalEffect != "";
                string label = isT ? (task.isDataFirst ? "◇ Data-first: " + task.FeatureRef.name : task.FeatureRef.name) : ctr.name;
                // The role shown is "AN/ARC" for data-first tasks, the feature's required role, or
                // "team" when none is set; for contracts it is the first task's role.
                string reqStr = isT ? (task.isDataFirst ? "AN/ARC" : (task.FeatureRef.requires == "" ? "team" : task.FeatureRef.requires))
                                     : ((ctr.tasks.Count > 0 && ctr.tasks[0].requires != "") ? ctr.tasks[0].requires : "team");
                // Progress is measured against DFNeed for data-first tasks and against Target for
                // builds, clamped to 0..1; contracts use ContractFrac.
                float pfrac = isT ? Mathf.Clamp01(task.progress / (task.isDataFirst ? DFNeed(task.FeatureRef) : Target(task))) : ContractFrac(ctr);
                Rect pRow = new Rect(8f, cy, cw - 16f, 28f);
                DrawRect(pRow, isQa ? new Color(0.12f, 0.20f, 0.24f, 0.95f) : new Color(0.16f, 0.22f, 0.18f, 0.95f));
                DrawOutline(pRow, isQa ? new Color(0.4f, 0.8f, 0.95f, 0.7f) : new Color(0.45f, 0.9f, 0.55f, 0.8f), 1f);
                Rect prio = new Rect(pRow.x + 4f, pRow.y, 26f, 28f);
                DrawLabel(prio, "P" + (i + 1), new Color(0.7f, 0.92f, 1f), 12, FontStyle.Bold, TextAnchor.MiddleCenter);
                // Ending the scroll view before returning keeps GUI begin and end calls balanced,
                // which Unity requires within a GUI pass.
                if (GUI.Button(new Rect(pRow.x + 30f, pRow.y + 3f, 22f, 22f), "▲")) { MovePlan(pi, -1); GUI.EndScrollView(); return; }
                if (GUI.Button(new Rect(pRow.x + 54f, pRow.y + 3f, 22f, 22f), "▼")) { MovePlan(pi, +1); GUI.EndScrollView(); return; }
                DrawLabel(new Rect(pRow.x + 82f, pRow.y + 1f, pRow.width - 200f, 14f), (isQa ? "QA· " : "") + label + "  (" + reqStr + ")", isQa ? new Color(0.7f, 0.92f, 1f) : Color.white, 12, FontStyle.Bold, TextAnchor.MiddleLeft);
                // BLOCKED: data-first task but no analyst/architect -> can't define the data -> no build.
                bool blocked = isT && task.isDataFirst && !HasModeler();
                Rect pt = new Rect(pRow.x + 82f, pRow.y + 14f, pRow.width - 200f, 13f);
                // A blocked data-first task shows the hiring hint instead of progress. Otherwise
                // it shows the percent done, plus a sprint estimate when one is above zero.
                string pstat; if (blocked) pstat = "BLOCKED — hire an Analyst/Architect to model it";
                              else { pstat = Mathf.RoundToInt(pfrac * 100f) + "% done" + (isT && EstimateSprints(task.FeatureRef) > 0 ? "  · ~" + EstimateSprints(task.FeatureRef) + " spr left" : ""); }
                DrawLabel(pt, pstat, blocked ? new Color(1f, 0.72f, 0.4f) : new Color(0.72f, 0.8f, 0.9f), 10, blocked ? FontStyle.Bold : FontStyle.Normal, TextAnchor.MiddleLeft);
                Rect pbr = new Rect(pRow.xMax - 118f, pRow.y + 11f, 78f, 6f);
                DrawRect(pbr, new Color(1, 1, 1, 0.1f));
                DrawRect(new Rect(pbr.x, pbr.y, pbr.width * pfrac, pbr.height), isQa ? new Color(0.4f, 0.8f, 0.95f) : (pfrac >= 1f ? new Color(0.4f, 0.95f, 0.5f) : new Color(0.5f, 0.8f, 1f)));
                // When Target exceeds the feature's base effort by more than 0.5, an orange tick
                // marks where the base effort falls. For example, effort 10 with Target 16 puts
                // the tick 62.5% along the 78-unit bar.
                if (isT && !task.isDataFirst && Target(task) > task.FeatureRef.effort + 0.5f) {
                    float otx = pbr.x + pbr.width * Mathf.Clamp01(task.FeatureRef.effort / Target(task));
                    DrawRect(new Rect(otx, pbr.y - 2f, 2f, pbr.height + 4f), new Color(1f, 0.72f, 0.3f, 0.95f));
                }
                // The button tint is set only for the remove button and reset right after, so
                // later buttons keep the default colour.
                GUI.backgroundColor = new Color(0.9f, 0.55f, 0.5f);
                // Removal depends on the kind of entry: data-first tasks leave activeTasks
                // directly, build tasks go through ToggleTask, and contracts leave
                // activeContracts.
                if (GUI.Button(new Rect(pRow.xMax - 28f, pRow.y + 3f, 22f, 22f), "✕")) { if (isT && task.isDataFirst) activeTasks.Remove(task); else if (isT) ToggleTask(task.FeatureRef); else activeContracts.Remove(ctr); GUI.EndScrollView(); return; }
                GUI.backgroundColor = Color.white;
                cy += 30f;
            }
            cy += 10f;
            DrawLabel(new Rect(10f, cy, cw - 20f, 18f), "ADD FEATURES  (★ = required · ◇ Data-first first — or AI ships fast & fragile):", new Color(0.7f, 0.88f, 0.7f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
            cy += 20f;
            // Foundation / data-model coverage — how to go from AI to real product.
            {
                // Coverage counts required features and how many have finished their data-first
                // phase; if there are no required features, the bar is not shown.
                int coreTotal = 0, corePassed = 0;
                if (features != null)
                    foreach (Feature cf in features)
                        if (cf.required) { coreTotal++; if (cf.dataFirstDone) corePassed++; }
                if (coreTotal > 0) {
                    // For example, 3 of 5 modeled gives 0.6, shown yellow. Green starts at 0.99
                    // and orange is used below 0.5.
                    float cfrac = (float)corePassed / coreTotal;
                    DrawLabel(new Rect(10f, cy, 250f, 14f), "Foundation (data model): " + corePassed + "/" + coreTotal + " core modeled", new Color(0.6f, 0.8f, 0.95f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
                    // The bar fills the width left after the 255-unit label, the margins and 44
                    // units for the percent text.
                    Rect br = new Rect(255f, cy + 3f, cw - 20f - 255f - 44f, 8f);
                    DrawRect(br, new Color(1f, 1f, 1f, 0.1f));
                    DrawRect(new Rect(br.x, br.y, br.width * cfrac, br.height), cfrac >= 0.99f ? new Color(0.4f, 0.95f, 0.5f) : (cfrac >= 0.5f ? new Color(0.82f, 0.85f, 0.5f) : new Color(0.95f, 0.62f, 0.4f)));
                    Rect fp = new Rect(br.xMax + 4f, cy, 40f, 14f);
                    DrawLabel(fp, Mathf.RoundToInt(cfrac * 100f) + "%", new Color(0.82f, 0.86f, 0.92f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
                    cy += 18f;
                }
            }
            // This skip matches the unbuilt count used in boardH, so each drawn card has its 56
            // units reserved.
            foreach (Feature f in backlog) {
                if (HasBuildTask(f)) continue;
                { Rect r = new Rect(8f, cy, cw - 16f, 50f); bool core = f.required && !launched; bool locked = !DepMet(f);
                  DrawRect(r, new Color(0.11f, 0.12f, 0.17f, 0.95f));
                  DrawOutline(r, locked ? new Color(0.34f, 0.36f, 0.44f, 0.7f) : (core ? new Color(1f, 0.74f, 0.34f, 0.9f) : new Color(0.35f, 0.45f, 0.6f, 0.5f)), core && !locked ? 2 : 1);
                  // Dependency not shipped yet -> can't build it. Hard gate, no button.
                  if (locked) {
                      DrawLabel(new Rect(r.x + 8f, r.y + 8f, 92f, 34f), "LOCKED", new Color(0.62f, 0.66f, 0.78f), 12, FontStyle.Bold, TextAnchor.MiddleCenter);
                      DrawLabel(new Rect(r.x + 108f, r.y + 2f, r.width - 116f, 16f), f.name + "   (" + (f.tier >= 3 ? "hardening" : (f.tier >= 2 ? "advanced" : "standard")) + " · effort " + Mathf.RoundToInt(f.effort) + ")", new Color(0.72f, 0.76f, 0.86f), 13, FontStyle.Bold, TextAnchor.MiddleLeft);
                      DrawLabel(new Rect(r.x + 108f, r.y + 18f, r.width - 116f, 15f), "ship " + DepLabel(f) + " first to unlock this — no foundation, no feature.", new Color(0.88f, 0.74f, 0.5f), 11, FontStyle.Italic, TextAnchor.MiddleLeft);
                      if (f.attack != null) { DrawRect(new Rect(r.x + 108f, r.y + 35f, 10f, 10f), CatColor(f.attack.cat));
                          DrawLabel(new Rect(r.x + 122f, r.y + 33f, r.width - 130f, 15f), CatName(f.attack.cat) + " · needs " + f.requires, new Color(0.6f, 0.64f, 0.74f), 11, FontStyle.Normal, TextAnchor.MiddleLeft); }
                      cy += 56f;
                  } else {
                  // Redesign a core feature that shipped WITHOUT its data model (deployed,
                  // not yet retrofitted): re-queue a data-first phase.
                  if (deployedFeatures.Contains(f) && f.required && !f.dataFirstDone) {
                      bool redoAlready = HasPendingDataFirst(f);
                      GUI.backgroundColor = new Color(0.94f, 0.66f, 0.36f);
                      // While a retrofit is already pending, the button only shows the status and
                      // queues nothing.
                      if (GUI.Button(new Rect(r.x + 8f, r.y + 10f, 92f, 30f), redoAlready ? "retrofitting…" : "⟳ Redesign")) { if (!redoAlready) ToggleDataFirst(f); GUI.EndScrollView(); return; }
                      GUI.backgroundColor = Color.white;
                      DrawLabel(new Rect(r.x + 108f, r.y + 2f, r.width - 116f, 16f), "⟳ " + f.name + " — shipped vague; retrofit data model", new Color(0.97f, 0.78f, 0.45f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
                      DrawLabel(new Rect(r.x + 108f, r.y + 18f, r.width - 116f, 15f), redoAlready ? "Analyst/Architect modeling the data now…" : "raises Foundation → fewer estimate overruns ahead (costly redesign later)", new Color(0.82f, 0.83f, 0.72f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
                      // Compares the retrofit cost from DFNeed with half the feature's effort, the
                      // figure this label gives for modeling it upfront.
                      DrawLabel(new Rect(r.x + 108f, r.y + 33f, r.width - 116f, 15f), "retrofit effort " + Mathf.RoundToInt(DFNeed(f)) + "  (vs " + Mathf.RoundToInt(f.effort * 0.5f) + " if you'd modeled it upfront)", new Color(0.72f, 0.74f, 0.64f), 10, FontStyle.Italic, TextAnchor.MiddleLeft);
                      cy += 56f;
                  } else {
                  // A required feature that is not yet modeled gets two buttons: build, and a
                  // data-first phase. Once data-first is pending, the second button is replaced by
                  // a note and the first reads "Queue build".
                  if (f.required && !f.dataFirstDone) {
                      bool qd = HasPendingDataFirst(f);
                      if (GUI.Button(new Rect(r.x + 8f, r.y + 3f, 92f, 21f), qd ? "Queue build" : "Build now")) { ToggleTask(f); GUI.EndScrollView(); return; }
                      if (qd)
                          DrawLabel(new Rect(r.x + 8f, r.y + 25f, 92f, 18f), "◇ data-first 1st", new Color(0.6f, 0.8f, 0.95f), 9, FontStyle.Italic, TextAnchor.MiddleCenter);
                      else {
                          GUI.backgroundColor = new Color(0.55f, 0.78f, 0.95f);
                          if (GUI.Button(new Rect(r.x + 8f, r.y + 26f, 92f, 21f), "◇ Data-first")) { ToggleDataFirst(f); GUI.EndScrollView(); return; }
                          GUI.backgroundColor = Color.white;
                      }
                  } else if (GUI.Button(new Rect(r.x + 8f, r.y + 10f, 92f, 30f), f.required ? "Build ◆" : "Commit")) { ToggleTask(f); GUI.EndScrollView(); return; }
                  // An estimate of zero sprints is taken to mean there are no devs, and the title
                  // turns red.
                  int ed = EstimateSprints(f); string sprStr = ed == 0 ? "no devs hired!" : "~" + ed + " spr with team";
                  DrawLabel(new Rect(r.x + 108f, r.y + 2f, r.width - 116f, 16f), (f.required ? (f.dataFirstDone ? "★◆ " : "★◇ ") : "") + f.name + "  (eff " + Mathf.RoundToInt(f.effort) + " · " + sprStr + ")", ed == 0 ? new Color(1f, 0.6f, 0.5f) : (core ? new Color(1f, 0.9f, 0.72f) : Color.white), 13, FontStyle.Bold, TextAnchor.MiddleLeft);
                  DrawLabel(new Rect(r.x + 108f, r.y + 18f, r.width - 116f, 15f), "+ " + f.pro + "    - " + f.con, new Color(0.8f, 0.85f, 0.78f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
                  // The attack line counts the role as present when none is required or HaveRole
                  // finds it; otherwise it warns that the work will be slower.
                  if (f.attack != null) { bool okA = f.requires == "" || HaveRole(f.requires); DrawRect(new Rect(r.x + 108f, r.y + 35f, 10f, 10f), CatColor(f.attack.cat));
                      DrawLabel(new Rect(r.x + 122f, r.y + 33f, r.width - 130f, 15f), CatName(f.attack.cat) + " attacks · needs " + f.requires + (okA ? " (on team)" : " (MISSING — slower)"), okA ? new Color(0.7f, 0.82f, 0.95f) : new Color(0.97f, 0.7f, 0.4f), 11, FontStyle.Bold, TextAnchor.MiddleLeft); }
                  cy += 56f; }}}
            }
            cy += 4f;
            DrawLabel(new Rect(10f, cy, cw - 20f, 18f), "ADD QUALITY / TESTS — raise coverage & stability (committed ones appear in the plan above):", new Color(0.5f, 0.85f, 0.98f), 11, FontStyle.Bold, TextAnchor.MiddleLeft); cy += 20f;
            { float qw = (cw - 16f) / 2f;
              // Practices are laid out in two columns with rows 27 apart. For example, p = 3 lands
              // in column 1, row 1, at cy + 27. The 108 reserved in boardH equals four such rows.
              for (int p = 0; p < PracName.Length; p++) { Rect rq = new Rect(8f + (p % 2) * (qw + 8f), cy + (p / 2) * 27, qw, 24f); bool sched = PracScheduled(p), okQ = HaveRole(PracRole[p]);
                  // A negative category means the practice has no coverage figure to append.
                  int pc = PracCat[p]; string cov = pc < 0 ? "" : (" " + Mathf.RoundToInt(qaCov[pc]) + "%");
                  GUI.backgroundColor = sched ? new Color(0.4f, 0.82f, 0.7f) : (okQ ? new Color(0.8f, 0.82f, 0.88f) : new Color(0.9f, 0.6f, 0.45f));
                  // A scheduled practice is unscheduled by removing every contract tagged with its
                  // index; otherwise StartPractice adds it.
                  if (GUI.Button(rq, (sched ? "✓ " : "+ ") + PracName[p] + " (" + PracRole[p] + ")" + cov + (okQ ? "" : " hire!"))) { if (sched) activeContracts.RemoveAll(cc => cc.internalEffect == "qual:" + p); else StartPractice(p); GUI.EndScrollView(); return; }
                  GUI.backgroundColor = Color.white; } }
            // This is the normal end of the scroll view; every early return above ends it itself.
            GUI.EndScrollView();

            // The status line sits in the footer strip, left of the Done button.
            postRect = new Rect(panel.x + 16f, panel.yMax - 30f, panel.width - 170f, 20f);
            postText = plan.Count > 0 ? plan.Count + " item(s) planned · devs work P1 first · unfinished carries over." : "Empty plan → stabilization sprint.";
        }
        DrawLabel(postRect, postText, plan.Count == 0 ? new Color(0.6f, 0.9f, 0.7f) : new Color(0.85f, 0.85f, 0.6f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
        float btnCY = panel.yMax - 32f;
        {
            // Done planning closes the panel, just like the ✕ in the header.
            if (GUI.Button(new Rect(panel.xMax - 150f, btnCY, 134f, 26f), "Done planning")) backlogOpen = false;
        }
    }
}
