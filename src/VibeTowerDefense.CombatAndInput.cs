using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour {
    void MoveEnemies(float dt)
    {
        foreach (var e in enemies)
        {
            if (!e.alive) continue;
            // The speed reads slowTimer before it is decremented, so the frame in which the slow
            // runs out is still at half speed.
            float spd = e.kind.speed * (e.slowTimer > 0 ? 0.5f : 1f);
            if (e.slowTimer > 0) e.slowTimer -= dt;
            e.dist += spd * cell * dt;
            // The blink runs before the position update and the exit check, so a blink can carry a
            // bug past the route end in the same frame.
            if (e.kind == blinker) { e.blinkCd -= dt; if (e.blinkCd <= 0) { e.dist += cell * 2.2f; e.blinkCd = UnityEngine.Random.Range(2.2f, 3.4f); } }
            e.pos = PointAlongIdx(e.pathIdx, e.dist);
            if (e.dist >= RouteLen(e.pathIdx))
            {
                e.alive = false;
                // An investor reaching the end is not a leak: no counters, penalties or churn.
                if (e.kind.investor)
                    { SetToast("Investor walked away — funding missed"); }
                else if (!e.kind.boss && UnityEngine.Random.value < ReviewCatchChance())
                    { SetToast("Caught in code review — bug never reached PROD"); }
                else
                {
                    leaksThisWave++; gotThrough++; Play(sndLeak, 0.6f);
                    // Before launch a leak only adds tech debt, capped at 100: +1, or +3 for a
                    // boss.
                    if (!launched)
                        techDebt = Mathf.Min(100f, techDebt + (e.kind.boss ? LEAK_DEBT_PRE_BOSS : LEAK_DEBT_PRE));
                    else
                    {
                        // bugs in the product churn users — Bulkhead DR reduces the churn and a per-wave
                        // cap keeps one bad wave from collapsing the whole base.
                        int churnAmt = Mathf.RoundToInt(((e.kind.boss ? 10 : 2) + (techDebt >= 70 ? 2 : 0) + users * (e.kind.boss ? 0.02f : 0.007f)) * curMission.churnMult * (bulkheadOwned ? 0.65f : 1f) * (1f - Mathf.Min(0.45f, RoleWeight("AN") * 0.1f)));
                        // The wave cap is 45% of users at wave start, less what this wave has
                        // already churned. With 1000 users at start and 400 already gone, at most
                        // 50 more can churn. Max keeps the cap from going negative.
                        int cap = Mathf.Max(0, Mathf.RoundToInt(usersAtWaveStart * 0.45f) - churnedThisWave);
                        churnAmt = Mathf.Min(churnAmt, cap);
                        users = Mathf.Max(0, users - churnAmt); churnedThisWave += churnAmt;
                        if (ProtectDomain())
                            popPct = Mathf.Max(0, popPct - (e.kind.boss ? 4.5f : 0.6f));
                        if (e.kind.boss && wave >= maxWaves) finalBossLeaked = true;
                        int hit = Dom(curMission.penaltyPerLeak * (e.kind.boss ? 3 : 1));
                        // Integer division, so an odd penalty rounds down.
                        if (e.kind.boss && cbOwned) hit /= 2;
                        money -= hit; techDebt = Mathf.Min(100f, techDebt + (e.kind.boss ? LEAK_DEBT_BOSS : LEAK_DEBT));
                        if (curMission.regLaw != "")
                        {
                            bool strict = curMission.regLaw == "Safety-critical" || curMission.regLaw == "Top secret" || curMission.regLaw == "Planetary safety";
                            // Security and AI leaks always count for compliance, and bosses always
                            // do. Concurrency and Perf leaks count only under the strict regimes.
                            if (e.kind.cat == PeakCategory.Security || e.kind.cat == PeakCategory.AI || (strict && (e.kind.cat == PeakCategory.Concurrency || e.kind.cat == PeakCategory.Perf)) || e.kind.boss)
                            {
                                // When fully compliant the breach is absorbed, unless it is a boss
                                // and legalTeam is under 3. The continue only moves on to the next
                                // enemy, since nothing follows in this iteration.
                                if (FullyCompliant() && !(e.kind.boss && legalTeam < 3)) { SetToast("Compliance caught it internally — no reportable breach (full Security + Legal + cert)."); continue; }
                                float catchChance = e.kind.boss ? ComplianceCatch() * 0.5f : ComplianceCatch();
                                if (UnityEngine.Random.value < catchChance) SetToast("Compliance caught it internally — no reportable breach.");
                                else { breaches++; if (breaches > curMission.breachLimit) SetGameOver(BreachTitle(), BreachMsg()); }
                            }
                        }
                    }
                }
            }
        }
    }

    void UpdateTowers(float dt)
    {
        shootSndCd -= dt;
        researchPower = 0f; // R&D
        if (phase != Phase.Setup) sprintWorked += dt; // sprint compute% denominator (Mission Stakes)

        // If the human position an agent was seated at is fired, the agent quits.
        for (int i = towers.Count - 1; i >= 0; i--)
        {
            Tower a = towers[i];
            if (!a.isAgent) continue;
            if (a.parent == null || !towers.Contains(a.parent))
            {
                occupied.Remove(a.cell);
                if (selectedTower == a) selectedTower = null;
                towers.RemoveAt(i);
            }
            else a.level = a.parent.level; // AI agent = 1 seat; mirror host's level
        }
        if (outageTimer > 0) outageTimer -= dt;
        int used = ComputeUsed();
        // When compute is overcommitted, AI work scales by capacity/used: capacity 6 with 8 used
        // gives 0.75. The used > 0 test rules out dividing by zero.
        aiThrottle = (used > computeCapacity && used > 0) ? (float)computeCapacity / used : 1f;
        bool posOff = Is247() && isNight && nightShift == 0 && phase != Phase.Setup;
        float morale = TeamMoraleMult();
        // seniorBoost sums (level - 1) over fully hired staff at level 2 or higher. Levels 2 and 3 give 1 +
        // 2 = 3. It raises kill XP only for level-1 staff.
        int seniorBoost = 0; foreach (var t in towers) if (t.hireLeft <= 0 && t.level >= 2) seniorBoost += (t.level - 1);
        foreach (var t in towers)
        {
            // Position and the fighting flag are reset before any early continue, so absent or
            // idle staff never keep a stale fighting state.
            t.pos = CellCenter(t.cell);
            t.fighting = false;
            if (t.isAgent && t.parent != null && (t.parent.sickSprints > 0 || t.parent.onVacation || t.parent.leaveSprints > 0 || t.parent.hireLeft > 0))
                continue;
            if (t.isAgent)
            {
                researchPower += 1.3f * DevSkill(t) * 0.5f; // R&D: AI agents count half an engineer
                if (phase != Phase.Setup) t.utilOnline += dt;
                continue;
            }
            // The hiring countdown runs in every phase, Setup included. Training counts down only
            // outside Setup.
            if (t.hireLeft > 0) { t.hireLeft -= dt; continue; }
            if (t.sickSprints > 0 || t.leaveSprints > 0 || t.onVacation) continue;
            if (t.trainLeft > 0) { if (phase != Phase.Setup) t.trainLeft -= dt; continue; }
            if (outageTimer > 0) continue;
            if (Is247() && phase != Phase.Setup && !Awake(t)) continue;
            if (phase != Phase.Setup) t.utilOnline += dt;
            Enemy target = null; float best = float.MaxValue;
            float rng = TRange(t) * cell;
            foreach (var e in enemies)
            {
                if (!e.alive) continue;
                float d = Vector2.Distance(t.pos, e.pos);
                if (d <= rng && d < best) { best = d; target = e; }
            }
            // R&D: an idle staffed tower publishes research (no combat power); AI agents publish more
            researchPower += (target == null ? 1.3f : 0f) * DevSkill(t) * (1 + t.agentCount);
            t.fighting = target != null;
            if (t.fighting && phase != Phase.Setup) t.utilFight += dt; // overclock wear counts fighting sprints only
            if (t.specialCd > 0) t.specialCd -= dt;
            // Cooldown keeps falling with no target, so a tower fires at once when a bug comes
            // into range.
            t.Cooldown -= dt;
            if (t.Cooldown <= 0f && target != null)
            {
                bool aiTw = t.aiEnabled;
                float rate = TRate(t);
                if (aiTw)
                {
                    rate *= 1f + 0.35f * aiThrottle; // local GPU efficiency when fast, throttled
                    // A local model costs no tokens but is slowed to 60% when there is no compute
                    // or compute is overcommitted. Remote models add token use instead.
                    if (t.localLlm) { if (computeCapacity <= 0 || ComputeUsed() > computeCapacity) rate *= 0.6f; }
                    else llmUse += Mathf.RoundToInt(AiNeed(t) * ReasonTokMul[aiReason]); // on-demand tokens
                }
                if (perkTimer > 0f) rate *= 1.5f;
                if (benefitsTeam > 0) rate *= 1f + 0.12f * benefitsTeam;     // retention
                if (posOff) rate *= 0.62f;
                if (t.agentCount > 0) rate *= 1f + 0.35f * t.agentCount;     // AI swarm: +35% per agent
                rate *= morale;                                           // team morale
                if (!t.isAgent && t.mood >= 78f) rate *= 1.1f;
                if (overtime > 0) rate *= 1.28f;                          // overtime sprint (PgM policy: burnout risk)
                rate *= MgmtFire();                                       // PgM priority feature (e.g. Stock Buybacks)
                // Example: a rate of 2 gives a 0.5 s cooldown. Any negative leftover is dropped.
                t.Cooldown = 1f / rate;
                shots.Add(new Shot { src = t, target = target, to = target.pos, life = 0.12f, maxLife = 0.12f, color = t.Kind.color });
                if (shootSndCd <= 0f) { Play(sndShoot, 0.16f); shootSndCd = 0.05f; }
                float dmg = TDamage(t) * (aiTw ? aiThrottle : 1f);
                float kmul = 1f + (t.level < 2 ? seniorBoost * 0.25f : 0f);
                if (t.Kind.splash)
                {
                    float sr = t.Kind.splashR * cell;
                    // wasAlive is read before Damage so XP is given only for a kill made by this shot.
                    // Level 3 earns no more XP.
                    foreach (var e in enemies) if (e.alive && Vector2.Distance(target.pos, e.pos) <= sr) { bool wasAlive = e.alive; Damage(e, dmg * CatBonus(t, e) * RoleDmgMult(t, e)); if (wasAlive && !e.alive && t.level < MAX_LEVEL) t.xp += KillXp(e) * kmul; }
                }
                else
                {
                    bool wasAlive = target.alive; Damage(target, dmg * CatBonus(t, target) * RoleDmgMult(t, target)); if (wasAlive && !target.alive && t.level < MAX_LEVEL) t.xp += KillXp(target) * kmul;
                }
                // Specials need level 2, an expired cooldown and a 45% roll, and they set a 6 s
                // cooldown. At level 3 a special also chains.
                bool spec = t.level >= 2 && t.specialCd <= 0f && UnityEngine.Random.value < 0.45f;
                if (spec) t.specialCd = 6f;
                bool doSlow = t.abSlow || spec;
                bool doChain = t.abChain || (spec && t.level >= 3);
                if (doSlow && target.alive) target.slowTimer = 1.6f;
                if (doChain)
                {
                    Enemy chained = null; float bd = float.MaxValue;
                    // The chain takes the nearest other live bug within 1.5 cells of the
                    // target and deals half damage.
                    foreach (var e in enemies) if (e.alive && e != target) { float d = Vector2.Distance(target.pos, e.pos); if (d <= 1.5f * cell && d < bd) { bd = d; chained = e; } }
                    if (chained != null) { bool wasAlive = chained.alive; Damage(chained, dmg * 0.5f); if (wasAlive && !chained.alive && t.level < MAX_LEVEL) t.xp += KillXp(chained) * kmul; if (doSlow && chained.alive) chained.slowTimer = 1.6f; shots.Add(new Shot { src = t, target = chained, to = chained.pos, life = 0.1f, maxLife = 0.1f, color = t.Kind.color }); }
                }
                if (t.Kind == vibeCoder && UnityEngine.Random.value < 0.05f)
                {
                    // 30% of the spawns are two bugs, the rest one.
                    int n = UnityEngine.Random.value < 0.3f ? 2 : 1;
                    // New bugs go to splitPending rather than enemies because enemies is being
                    // enumerated, and adding to a List during foreach throws. They start at a
                    // random distance within the first 1.5 cells of PointAlong's route.
                    for (int x = 0; x < n; x++) { EnemyType ib = InstabilityBug(); float dd = UnityEngine.Random.Range(0f, cell * 1.5f); splitPending.Add(new Enemy { kind = ib, maxHp = ib.hp, hp = ib.hp, dist = dd, pos = PointAlong(dd) }); }
                    SetToast(t.Kind.name + " 'fixed' it and spawned " + n + " new bug(s) — classic.");
                }
            }
        }
    }

    void Damage(Enemy e, float amt)
    {
        if (!e.alive) return;
        if (BugHardened(e)) amt *= SHIELD_PENALTY; // bug taxonomy power scaling
        e.hp -= amt;
        if (e.hp <= 0f)
        {
            e.alive = false; Play(sndKill, 0.5f);
            // Investors do not count as defended. Killing one pays Dom(90 + 12 × wave), which is
            // 150 before Dom at wave 5.
            if (!e.kind.investor) { defended++; defendedThisWave++; }
            bursts.Add(new Burst { Position = e.pos, life = 0.4f, max = 0.4f, Radius = e.kind.size * cell * 1.3f, Tint = e.kind.color });
            if (e.kind.investor) { int inv = Dom(90 + wave * 12); money += inv; SetToast("Closed the investor! +" + FormatMoney(inv) + " funding"); }
            // A non-boss, non-investor bug with maxHp of 60 or more has a 30% chance on death to
            // strike every other live bug of the same category within 1.9 cells for 70% of its
            // maxHp. Hardened bugs are left out. Bugs killed here skip Damage, so they add no
            // defended count, no sound, no burst and no splits.
            if (!e.kind.boss && !e.kind.investor && e.maxHp >= 60f && UnityEngine.Random.value < 0.3f)
            {
                float rad = cell * 1.9f;
                foreach (var o in enemies) if (o.alive && o != e && o.kind.cat == e.kind.cat && !BugHardened(o) && Vector2.Distance(e.pos, o.pos) <= rad) { o.hp -= o.maxHp * 0.7f; if (o.hp <= 0f) o.alive = false; }
            }
            if (e.kind.splitInto != null && e.kind.splitN > 0)
            {
                for (int k = 0; k < e.kind.splitN; k++)
                {
                    // Children are spread evenly around the parent, half a cell apart. With splitN
                    // 3 the offsets are -0.5, 0 and +0.5 cells. Clamping at 0 keeps a child from
                    // starting before the route's start.
                    float off = (k - (e.kind.splitN - 1) / 2f) * cell * 0.5f;
                    float nd = Mathf.Max(0f, e.dist - off);
                    splitPending.Add(new Enemy { kind = e.kind.splitInto, maxHp = e.kind.splitInto.hp, hp = e.kind.splitInto.hp, dist = nd, pathIdx = e.pathIdx, pos = PointAlongIdx(e.pathIdx, nd) });
                }
            }
        }
    }

    void UpdateShots(float dt)
    {
        for (int i = shots.Count - 1; i >= 0; i--) { shots[i].life -= dt; if (shots[i].life <= 0f) shots.RemoveAt(i); }
        for (int i = bursts.Count - 1; i >= 0; i--) { bursts[i].life -= dt; if (bursts[i].life <= 0f) bursts.RemoveAt(i); }
    }

    // ---------------- GUI ----------------
    void OnGUI()
    {
        // Runs Awake lazily if OnGUI comes before initialization.
        if (towerTypes == null || white == null) Awake();
        if (labelStyle == null) labelStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter };
        ComputeCanvas();
        // Everything below is laid out in the logical canvas; the render
        // matrix scales it to the device.
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(uiScale, uiScale, 1f));
        // Runs before the menu and briefing early returns, so every screen sees current values.
        Recalc(); // resolve dept synergies before any panel draws the economy strip
        if (app == AppState.Menu) { DrawMenu(); MaybeDoubleClickFullscreen(); return; }
        if (app == AppState.Briefing) { DrawBriefing(); MaybeDoubleClickFullscreen(); return; } // brief, then drop straight into the mission
        DrawBackground();
        DrawPath();
        float gb = gridOrigin.y + ROWS * cell + 1f;
        float gBot = viewHeight - BOTTOM;
        if (gBot > gb + 1f) { float v0 = 1f - gBot / viewHeight, v1 = 1f - gb / viewHeight; GUI.DrawTextureWithTexCoords(new Rect(0, gb, viewWidth, gBot - gb), grad, new Rect(0, v0, 1f, v1 - v0)); } // gentle green gradient
        HandleInput();
        DrawHoverPreview();
        DrawSpawnAndExit();
        DrawTowers();
        DrawEnemies();
        DrawShots();
        DrawTowerLabels(); // names/paths above entities — nothing covers them
        DrawAgentPlacing(); // tint cells an AI agent can seat in
        DrawTowerMoving();  // tint valid move cells
        DrawSelectionRing(); // tinted ring around the founded/hired person in play
        DrawVignette();
        DrawHUD();
        DrawTeamPanel();
        DrawBugLegend();
        DrawStatusPanel();
        DrawStatusBanner();
        DrawFeatureProgress();
        DrawDepartments();
        DrawToast();
        DrawIntro();           // in-world scene + first-mission guide (arrows, no covering panels)
        DrawStartCountdown();  // first launch only: centered 3-2-1 start button
        DrawMissionStakes();   // in-world stakes + sprint compute bar above Hire Board
        DrawOpenTasksButton();
        DrawBacklog();
        DrawChangeRequest();
        DrawPalette();
        DrawPrepActions();
        DrawSelection();
        DrawTokenPanel();
        DrawAppPanel();
        DrawSkillTree();
        DrawHwPanel();
        DrawSwPanel();
        DrawManagementPanel();
        DrawInfraPanel();
        DrawPipelinePanel();
        DrawDependenciesPanel();
        DrawLegalPanel();
        DrawRolloutPanel();
        DrawBenefitsPanel();
        DrawMarketingPanel();
        DrawSalesPanel();
        DrawQualityPanel();
        // While the cutscene plays, the game-over and win overlays are held back.
        if ((gameOver || won) && cutsceneT < CUTSCENE_LEN && !cutsceneSkip) { DrawCutscene(); return; }
        if (outroPlaying != 0) StopOutroVideo();
        if (gameOver) DrawOverlay(overTitle == "" ? "GAME OVER" : overTitle, overMsg == "" ? "All " + PopShort() + " churned — the product is dead." : overMsg, new Color(0.92f, 0.28f, 0.28f));
        if (won) DrawOverlay("MISSION COMPLETE", curMission.name + " shipped and stable — next mission unlocked!", new Color(0.32f, 0.88f, 0.46f));
    }

    void CloseOverlays() { infraPanelOpen = pipelinePanelOpen = depPanelOpen = rolloutPanelOpen = legalPanelOpen = tokenPanelOpen = benefitsPanelOpen = marketingPanelOpen = salesPanelOpen = qualityPanelOpen = appPanelOpen = false; skillTreeOpen = hwPanelOpen = swPanelOpen = mgmtPanelOpen = false; backlogOpen = false; selectedTower = null; placingAgentFor = null; movingTower = null; }
    /// <summary>
    /// was is read before CloseOverlays clears the flags. Opening a panel closes the others, and
    /// clicking an open one closes it.
    /// </summary>
    void OpenOnly(ref bool panel) { bool was = panel; CloseOverlays(); panel = !was; }

    void HandleInput()
    {
        // Anchor the selected person's panel to their grid CELL so it moves with it
        // (clamped fully on-screen) instead of sitting in a fixed spot.
        bool isPE = selectedTower != null && selectedTower.Kind.badge == "PE" && !selectedTower.isAgent; // has tiered skill paths
        if (selectedTower != null)
        {
            float pw = 262f;
            float ph = selectedTower.isAgent ? 178 : (isPE ? (Is247() ? 386 : 356) : (Is247() ? 350 : 320)); // +36 for the L2/L3 PE branch pick
            if (!selectedTower.isAgent && (selectedTower.Kind.badge == "PE" || selectedTower.Kind.badge == "VIBE")) ph += 50; // + the role-note row
            Vector2 c = CellCenter(selectedTower.cell);
            float px = c.x + cell * 0.7f;
            // The panel sits to the right of the person and flips left if it would overflow. On
            // narrow screens it falls back to 6 px margins.
            float maxPx = viewWidth - 162f - pw;  float minPx = 200f;  // right of the quick-hire panel, left of playfield phones
            if (maxPx < minPx) { minPx = 6f; maxPx = viewWidth - pw - 6f; }
            if (px > maxPx) px = c.x - cell * 0.7f - pw;
            px = Mathf.Clamp(px, minPx, maxPx);
            float py = Mathf.Clamp(c.y - ph * 0.35f, TOP + 6f, viewHeight - BOTTOM - ph - 4f);
            panelRect = new Rect(px, py, pw, ph);
        }
        else panelRect = new Rect(-1f, -1f, 0f, 0f);
        prepBw = 142f; // desktop: comfortable width
        if (touchUI)
        {
            // Touch: widen the buttons to fit the clear space left and right of the bottom panel.
            float availW = viewWidth - 380f;
            float needed = 248f;
            // Example: a viewWidth of 1400 gives (1020 - 248) / 6 ≈ 128.7 per button, within 96 to
            // 142.
            prepBw = Mathf.Clamp((availW - needed) / 6f, 96f, 142f);
        }

        // Six buttons plus fixed padding: at 142 that comes to 1100.
        float pw2 = 208f + (6f * prepBw + 40f);
        prepActionsRect = (!gameOver && !won && !backlogOpen) ? new Rect((viewWidth - pw2) / 2f, viewHeight - BOTTOM - 80f - 24f, pw2, 96f) : new Rect(-1, -1, 0, 0);
        if (gameOver || won) return;
        Event e = Event.current;
        if (e.type == EventType.KeyDown)
        {
            if (e.keyCode == KeyCode.Space) BeginWave();
            if (e.keyCode == KeyCode.P) paused = !paused;
            if (e.keyCode == KeyCode.B) { bool was = backlogOpen; CloseOverlays(); backlogOpen = !was; boardScroll = Vector2.zero; } // B — Board / Eng squad
            if (e.keyCode == KeyCode.Tab) gameSpeed = gameSpeed >= 3f ? 1f : gameSpeed + 1f; // cycle 1x/2x/3x
            if (e.keyCode == KeyCode.Escape)
            {
                if (backlogOpen) backlogOpen = false;
                else if (mgmtPanelOpen) mgmtPanelOpen = false;    // Esc closes any open tree/panel (back to mission), else back to menu
                else if (skillTreeOpen) skillTreeOpen = false;
                else if (hwPanelOpen) hwPanelOpen = false;
                else if (swPanelOpen) swPanelOpen = false;
                else if (infraPanelOpen) infraPanelOpen = false;
                else if (benefitsPanelOpen) benefitsPanelOpen = false;
                else if (marketingPanelOpen) marketingPanelOpen = false;
                else if (salesPanelOpen) salesPanelOpen = false;
                else if (qualityPanelOpen) qualityPanelOpen = false;
                else if (tokenPanelOpen) tokenPanelOpen = false;
                else if (appPanelOpen) appPanelOpen = false;
                else if (pipelinePanelOpen || depPanelOpen || legalPanelOpen || rolloutPanelOpen || selectedTower != null) CloseOverlays();
                else app = AppState.Menu;
            }

            if (e.keyCode == KeyCode.F5) SaveGame();
            // [ / ] change the Quick hire tier for specializations
            if (e.keyCode == KeyCode.LeftBracket) buyLevel = Mathf.Max(0, buyLevel - 1);
            if (e.keyCode == KeyCode.RightBracket) buyLevel = Mathf.Min(MAX_LEVEL, buyLevel + 1);
            if (e.keyCode >= KeyCode.Alpha1 && e.keyCode <= KeyCode.Alpha9)
            {
                // Keys 1 to 9 map to indices 0 to 8. Keys past the last type are ignored.
                int idx = (int)e.keyCode - (int)KeyCode.Alpha1;
                if (idx < towerTypes.Length) selectedIndex = idx;
            }
        }
        if (e.type != EventType.MouseDown) return;
        // An open skill-tree tab (Evolve / Hardware / Software or PgM) captures the
        // click: a click outside the tab window closes the tab, clicks inside the
        // tab fall through to it.
        if (skillTreeOpen || tokenPanelOpen || hwPanelOpen || swPanelOpen || mgmtPanelOpen || infraPanelOpen || benefitsPanelOpen || qualityPanelOpen || marketingPanelOpen || salesPanelOpen)
        {
            Rect trect = new Rect(viewWidth / 2f - 360f, TOP + 8f, 720f, viewHeight - TOP - BOTTOM - 16f);
            // Clicks inside the tab are not consumed, so the tab's own controls still receive
            // them.
            if (!trect.Contains(e.mousePosition)) { skillTreeOpen = tokenPanelOpen = hwPanelOpen = swPanelOpen = mgmtPanelOpen = infraPanelOpen = benefitsPanelOpen = qualityPanelOpen = marketingPanelOpen = salesPanelOpen = false; e.Use(); }
            return;
        }
        if (backlogOpen)
        {
            if (!backlogRect.Contains(e.mousePosition)) { backlogOpen = false; e.Use(); }
            return; // the open board captures clicks (scroll/tabs inside; off-card closes)
        }
        if (introOpen) { if (e.button == 1) { selectedTower = null; placingAgentFor = null; } return; } // full-screen intro: left-click passes through to the scene
        if (selectedTower != null && panelRect.Contains(e.mousePosition)) return;
        if (prepActionsRect.Contains(e.mousePosition)) return;
        // The stacked team cards near the top can overlap the playfield: let their
        // buttons get clicks before a playfield cell does.
        if (marketingTeam > 0 || salesTeam > 0 || nightShift > 0 || outsourceTeam > 0 || benefitsTeam > 0 || perkTimer > 0f)
        {
            Rect panelDef = new Rect(0, TOP + 88, 196f, 140f); // where the stacked cards sit
            if (panelDef.Contains(e.mousePosition)) return;
        }
        if (appPanelOpen && appPanelRect.Contains(e.mousePosition)) return; // the open app panel owns these clicks
        if (pipelinePanelOpen && pipelinePanelRect.Contains(e.mousePosition)) return;
        if (depPanelOpen && depPanelRect.Contains(e.mousePosition)) return;
        if (legalPanelOpen && legalPanelRect.Contains(e.mousePosition)) return;
        if (rolloutPanelOpen && rolloutPanelRect.Contains(e.mousePosition)) return;
        if (backlogOpen && backlogRect.Contains(e.mousePosition)) return;
        if (crContract != null && crRect.Contains(e.mousePosition)) return; // the CR banner owns its buttons; clicks that miss shouldn't drop selections
        if (appPanelOpen || pipelinePanelOpen || depPanelOpen || legalPanelOpen || rolloutPanelOpen)
        {
            CloseOverlays(); e.Use(); return; // click outside a corner card closes it
        }
        // An open change request consumes every playfield click until it is resolved.
        if (crContract != null) { e.Use(); return; } // a bug-directed assignment is unresolved: it owns clicks until Dev Rooms or Remote work takes it
        if (appRect.Contains(e.mousePosition)) { if (e.button == 0) { OpenOnly(ref appPanelOpen); e.Use(); } return; }
        if (!playRect.Contains(e.mousePosition)) { selectedTower = null; return; }
        Vector2Int hc = ScreenToCell(e.mousePosition);
        if (!InGrid(hc)) { if (e.button == 1) { placingAgentFor = null; movingTower = null; } return; }
        if (placingAgentFor != null) // clicking a cell seats the AI agent
        {
            if (e.button == 1) { placingAgentFor = null; e.Use(); return; }
            if (e.button == 0 && towers.Contains(placingAgentFor))
            {
                int agCost = Dom(100);
                // An AI agent occupies a GPU, so it can only be hosted up to the compute you own
                if (GpuFree() < AGENT_GPU) { SetToast("No free GPU (" + ComputeUsed() + "/" + computeCapacity + ") — an AI agent runs on GPU. Buy GPU in Server/Infra first."); placingAgentFor = null; e.Use(); return; }
                if (AgentsOf(placingAgentFor) < AgentCap(placingAgentFor) && money >= agCost && !pathSet.Contains(hc) && !occupied.Contains(hc))
                { money -= agCost; SpawnAgentAt(placingAgentFor, hc); placingAgentFor = null; e.Use(); return; } // seat it here (half its work)
                SetToast("Pick an empty cell (need $" + agCost + " & free agent slot)."); placingAgentFor = null; e.Use(); return;
            }
            placingAgentFor = null; e.Use(); return;
        }
        if (movingTower != null)
        {
            if (e.button == 1) { movingTower = null; e.Use(); return; }
            if (e.button == 0 && towers.Contains(movingTower) && !movingTower.isAgent)
            {
                if (!pathSet.Contains(hc) && !occupied.Contains(hc))
                { occupied.Remove(movingTower.cell); movingTower.cell = hc; movingTower.pos = CellCenter(hc); occupied.Add(hc); selectedTower = movingTower; SetToast(movingTower.Kind.name + " repositioned — near the path = defends & levels, away = develops."); movingTower = null; e.Use(); return; }
                SetToast("Pick an empty cell — not on the bug path or another tower."); e.Use(); return;
            }
            movingTower = null; e.Use(); return;
        }

        if (e.button == 1)
        {
            Tower t = TowerAt(hc);
            // Staff on leave or serving notice cannot be fired.
            if (t != null && t.leaveSprints == 0 && t.leaveNotice == 0)
            {
                money += SellValue(t);
                if (selectedTower == t) selectedTower = null;
                towers.Remove(t); occupied.Remove(hc);
                // Firing lowers every remaining human's mood by 6 (3 if the fired person was under
                // level 2), never below 1.
                foreach (var o in towers) if (!o.isAgent) o.mood = Mathf.Max(1f, o.mood - (t.level >= 2 ? 6f : 3f)); // team remembers (RIFs/firings sting hardest)
                e.Use(); return;
            }
            if (t != null) { SetToast(t.Kind.name + " is on parental leave — by law you can't let them go."); e.Use(); }
            return;
        }
        if (e.button == 0)
        {
            Tower t = TowerAt(hc);
            if (t != null) { selectedTower = t; e.Use(); return; }
            if (pathSet.Contains(hc) || occupied.Contains(hc)) { selectedTower = null; return; }
            TowerType type = towerTypes[selectedIndex];
            bool freebie = freeRoster.Contains(type.badge);
            int hireLevel = freebie ? freeHireLevel : buyLevel;
            int cost = freebie ? 0 : BuyCost(type, buyLevel);
            if (money >= cost)
            {
                money -= cost;
                // The free hire costs 0, uses freeHireLevel and can be used only once.
                if (freebie) freeRoster.Remove(type.badge); // one-time premium giveaway: consume it
                // hireLeft starts at the full hire time, so a new hire does nothing until the
                // countdown ends. Vibe coders start with AI on.
                Tower nt = new Tower { Kind = type, cell = hc, pos = CellCenter(hc), Cooldown = 0f, level = hireLevel, invested = cost, hireTime = HireTimeFor(type, hireLevel), hireLeft = HireTimeFor(type, hireLevel), mood = 100f, aiEnabled = (type == vibeCoder) };
                InitPersona(nt);
                towers.Add(nt); occupied.Add(hc);
                selectedTower = nt; e.Use();
            }
            // Out of funds: stay silent. The QUICK HIRE panel already shows every
            // tier's price, so an empty-budget click can say nothing useful.
        }
    }

    Tower TowerAt(Vector2Int c) { foreach (var t in towers) if (t.cell == c) return t; return null; }
    int TypeIndexByBadge(string b) { if (towerTypes != null) for (int i = 0; i < towerTypes.Length; i++) if (towerTypes[i].badge == b) return i; return 0; }

    void DrawHoverPreview()
    {
        // Draws only on Repaint, so layout and input passes are skipped.
        if (Event.current.type != EventType.Repaint) return;
        Vector2 mp = Event.current.mousePosition;
        if (!playRect.Contains(mp)) return;
        Vector2Int c = ScreenToCell(mp);
        if (!InGrid(c)) return;
        TowerType t = towerTypes[selectedIndex];
        bool canPlace = !pathSet.Contains(c) && !occupied.Contains(c)
                        && (freeRoster.Contains(t.badge) || money >= BuyCost(t, buyLevel)); // a free-hire is always placeable
        Vector2 p = CellCenter(c);
        DrawDisc(p, t.range * cell, new Color(t.color.r, t.color.g, t.color.b, 0.04f));
        DrawRing(p, t.range * cell, new Color(t.color.r, t.color.g, t.color.b, canPlace ? 0.5f : 0.3f));
        DrawDisc(p, cell * 0.4f, new Color(canPlace ? 0.35f : 0.95f, canPlace ? 0.95f : 0.3f, 0.45f, 0.2f));
    }
}
