/*
 * Draws the battlefield's enemies, shot and burst effects, spawn and exit markers, the top HUD bar
 * and the status banner with immediate-mode GUI calls. Each method reads shared game state
 * (enemies, shots, bursts, routes, money, wave, phase, timers) and scales most sizes by `cell`.
 * DrawHUD also handles its buttons' clicks, which change pause, speed, volume and app state.
 * DrawDiamond and DrawSpawnAndExit temporarily change GUI.matrix or GUI.color and restore them, so
 * later drawing is unaffected.
 */
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour {
    /// <summary>
    /// Layers each living enemy from back to front: shadow, tinted halo, slow ring, pulsing
    /// hardened rings, sprite, health bar and label. Because later draws cover earlier ones, this
    /// order decides what is visible. Radius example: size 0.5 with cell 40 gives r = 0.5*40*1.35 =
    /// 27.
    /// </summary>
    void DrawEnemies() {
        foreach (var e in enemies) {
            if (!e.alive) continue;
            float r = e.kind.size * cell * 1.35f;
            // GUI y grows downward, so adding 0.72r puts the shadow below the enemy's centre.
            DrawDisc(new Vector2(e.pos.x, e.pos.y + r * 0.72f), r * 0.7f, new Color(0, 0, 0, 0.28f));
            DrawDisc(e.pos, r * 1.08f, new Color(e.kind.color.r, e.kind.color.g, e.kind.color.b, 0.16f));
            if (e.slowTimer > 0) DrawRing(e.pos, r * 1.18f, new Color(0.4f, 0.72f, 1f, 0.8f));
            bool hardened = BugHardened(e);
            if (hardened) {
                // Pulse factor swings between 0.35 and 0.85 and scales both rings' alpha, with one
                // cycle about every 1.8 s (2π/3.5).
                float hp2 = 0.6f + 0.25f * Mathf.Sin(Time.time * 3.5f);
                DrawRing(e.pos, r * 1.28f, new Color(0.98f, 0.72f, 0.32f, 0.85f * hp2));
                DrawRing(e.pos, r * 1.2f, new Color(0.85f, 0.5f, 0.2f, 0.55f * hp2));
            }
            DrawSprite(new Rect(e.pos.x - r, e.pos.y - r, r * 2, r * 2), e.kind.tex);
            // The bar is 1.7r wide and never thinner than 3 px, even when 7% of a small cell would
            // be less.
            float bw = r * 1.7f, bh = Mathf.Max(3f, cell * 0.07f);
            // Places the bar above the sprite's top edge (pos.y - r), with a 3 px gap.
            Rect br = new Rect(e.pos.x - bw / 2, e.pos.y - r - bh - 3, bw, bh);
            DrawRect(br, new Color(0, 0, 0, 0.55f));
            // Clamp01 keeps the fill width between 0 and the full bar even if hp goes negative or
            // above maxHp.
            float h = Mathf.Clamp01(e.hp / e.maxHp);
            // Above half is green, above a quarter yellow, otherwise red; hp 30 of 100 gives 0.3,
            // which is yellow.
            Color hc = h > 0.5f ? new Color(0.3f, 0.9f, 0.4f) : h > 0.25f ? new Color(0.95f, 0.8f, 0.2f) : new Color(0.95f, 0.35f, 0.3f);
            DrawRect(new Rect(br.x, br.y, bw * h, bh), hc);
            // A boss always shows its name, and the TOUGH label with the role from RoleForCat
            // appears only on hardened non-bosses.
            if (e.kind.boss) DrawLabel(new Rect(e.pos.x - cell * 1.4f, br.y - cell * 0.3f, cell * 2.8f, cell * 0.26f), e.kind.name, new Color(1f, 0.86f, 0.45f), Mathf.RoundToInt(cell * 0.18f), FontStyle.Bold, TextAnchor.MiddleCenter);
            else if (hardened) DrawLabel(new Rect(e.pos.x - cell * 1.3f, br.y - cell * 0.3f, cell * 2.6f, cell * 0.26f), "TOUGH · slow w/o " + RoleForCat(e.kind.cat), new Color(1f, 0.78f, 0.4f), Mathf.RoundToInt(cell * 0.16f), FontStyle.Bold, TextAnchor.MiddleCenter);
        }
    }

    /// <summary>
    /// Bursts are drawn before shots, so shots appear on top of shockwaves.
    /// </summary>
    void DrawShots() {
        // shockwaves
        foreach (var br in bursts) {
            // f runs from 1 at spawn to 0 at expiry, and prog is its complement. The ring grows
            // from 0.4 to 1.4 of Radius while fading, and the white core shrinks to nothing.
            float f = br.life / br.max, prog = 1f - f;
            DrawRing(br.Position, br.Radius * (0.4f + prog * 1.0f), new Color(br.Tint.r, br.Tint.g, br.Tint.b, 0.7f * f));
            DrawDisc(br.Position, br.Radius * 0.55f * f, new Color(1f, 1f, 1f, 0.5f * f));
            // pixel sparkles
            for (int k = 0; k < 6; k++) {
                // 1.0472 rad is 60°, so k = 0..5 spaces six sparkles evenly, and they travel
                // outward from 0.3 to 1.4 of Radius.
                float a = k * 1.0472f;
                Vector2 dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                DrawDisc(br.Position + dir * (br.Radius * (0.3f + prog * 1.1f)), br.Radius * 0.13f * f, new Color(br.Tint.r, br.Tint.g, br.Tint.b, f));
            }
        }

        foreach (var s in shots) {
            // A shot with no source tower starts at its destination, so it has no visible travel
            // and no muzzle flash.
            Vector2 start = (s.src != null) ? CellCenter(s.src.cell) : s.to;
            // The end follows a living target and falls back to the fixed point `to` once the
            // target is gone or dead.
            Vector2 endp = (s.target != null && s.target.alive) ? s.target.pos : s.to;
            // prog goes from 0 to 1 as life counts down; with life 0.15 of maxLife 0.2, prog is
            // 0.25 and the head sits a quarter of the way along.
            float prog = 1f - (s.life / s.maxLife), fade = s.life / s.maxLife;
            Vector2 head = Vector2.Lerp(start, endp, prog);
            Color c = s.color;

            // A muzzle flash shows for the first 28% of flight, fading by ff; at prog 0.14, ff is
            // 0.5.
            if (s.src != null && prog < 0.28f) {
                float ff = 1f - prog / 0.28f;
                DrawDisc(start, cell * (0.09f + 0.14f * ff), new Color(c.r, c.g, c.b, 0.45f * ff));
                DrawDisc(start, cell * 0.06f * ff, new Color(1, 1, 1, 0.85f * ff));
            }

            // Style comes from the source tower's kind, and source-less shots use the default
            // case.
            int st = (s.src != null) ? s.src.Kind.shotStyle : 0;
            switch (st) {
                case 1: // thin tracer with a small round
                    DrawLine(start, head, Mathf.Max(1f, cell * 0.03f), new Color(c.r, c.g, c.b, 0.3f * fade));
                    DrawDisc(head, cell * 0.08f, Lite(c, 0.35f));
                    break;
                case 2: // full beam with a glow at the target
                    // The beam always spans the full distance to the end and ignores prog; only
                    // its alpha fades.
                    DrawLine(start, endp, Mathf.Max(2f, cell * 0.1f), new Color(c.r, c.g, c.b, 0.45f * fade));
                    DrawLine(start, endp, Mathf.Max(1f, cell * 0.04f), new Color(1, 1, 1, 0.6f * fade));
                    DrawDisc(endp, cell * 0.18f * fade, new Color(c.r, c.g, c.b, 0.5f * fade));
                    break;
                case 3: // spark with a ring at impact
                    DrawLine(start, head, Mathf.Max(1.5f, cell * 0.05f), new Color(c.r, c.g, c.b, 0.3f * fade));
                    DrawDisc(head, cell * 0.13f, Lite(c, 0.2f));
                    // The impact ring appears only in the last 35% of flight and grows from about
                    // 0.41 toward 0.55 cells as fade drops.
                    if (prog > 0.65f) DrawRing(endp, cell * (0.55f - 0.4f * fade), new Color(c.r, c.g, c.b, fade));
                    break;
                case 4: // white cross
                    // The cross uses fixed alpha and does not fade with life.
                    DrawDisc(head, cell * 0.17f, new Color(c.r, c.g, c.b, 0.22f));
                    DrawRect(new Rect(head.x - cell * 0.02f, head.y - cell * 0.14f, cell * 0.04f, cell * 0.28f), new Color(1, 1, 1, 0.9f));
                    DrawRect(new Rect(head.x - cell * 0.14f, head.y - cell * 0.02f, cell * 0.28f, cell * 0.04f), new Color(1, 1, 1, 0.9f));
                    DrawDiamond(head, cell * 0.07f, Lite(c, 0.4f));
                    break;
                default: // standard
                    DrawLine(start, head, Mathf.Max(1.5f, cell * 0.05f), new Color(c.r, c.g, c.b, 0.35f * fade));
                    DrawDisc(head, cell * 0.17f, new Color(c.r, c.g, c.b, 0.28f));
                    DrawDiamond(head, cell * 0.1f, Lite(c, 0.25f));
                    DrawDiamond(head, cell * 0.055f, Color.white);
                    break;
            }
        }
    }

    /// <summary>
    /// Rotates a square of half-side s by 45° about c, composing translate, rotate and translate
    /// back onto the current GUI.matrix. Its corners end up s·√2 from c. Restoring the old matrix
    /// keeps later draws unrotated.
    /// </summary>
    void DrawDiamond(Vector2 c, float s, Color col) {
        Matrix4x4 old = GUI.matrix;
        GUI.matrix = old * Matrix4x4.Translate(c) * Matrix4x4.Rotate(Quaternion.Euler(0, 0, 45)) * Matrix4x4.Translate(-c);
        DrawRect(new Rect(c.x - s, c.y - s, s * 2, s * 2), col);
        GUI.matrix = old;
    }

    void DrawSpawnAndExit() {
        // With no routes or an empty pathPts, nothing is drawn here, not even the app at the
        // path's end.
        if (routes == null || routes.Count == 0 || pathPts == null || pathPts.Length == 0) return;
        // Routes whose index is below ActivePaths() are open; the rest are drawn dimmed with an
        // "opens later" label.
        int active = ActivePaths();
        for (int i = 0; i < routes.Count; i++) {
            Vector2[] rp = routes[i].pts;
            if (rp == null || rp.Length == 0) continue;
            bool open = i < active;
            Vector2 start = rp[0];
            Rect wr = new Rect(start.x - cell * 0.7f, start.y - cell * 0.7f, cell * 1.4f, cell * 1.4f);
            DrawDisc(start, cell * 0.85f, new Color(0.85f, 0.3f, 0.9f, open ? 0.14f : 0.04f));
            // GUI.color tints DrawSprite, so it is saved and restored to keep the dimming off
            // later draws.
            Color old = GUI.color;
            GUI.color = new Color(1, 1, 1, open ? 1f : 0.32f);
            DrawSprite(wr, wizTex);
            GUI.color = old;
            float a = open ? 1f : 0.45f;
            DrawLabel(new Rect(wr.x - cell, wr.y - cell * 0.55f, wr.width + cell * 2f, cell * 0.5f), open ? "" : "opens later", new Color(0.85f, 0.7f, 1f, a), Mathf.RoundToInt(cell * 0.22f), FontStyle.Bold, TextAnchor.MiddleCenter);
            if (open) DrawLabel(new Rect(wr.x - cell, wr.yMax - cell * 0.05f, wr.width + cell * 2f, cell * 0.4f), endless ? "client bugs" : "bug source · x" + vibeCodersOnProject, new Color(0.98f, 0.62f, 0.48f), Mathf.RoundToInt(cell * 0.17f), FontStyle.Bold, TextAnchor.MiddleCenter);
        }
        // The app marker sits at the last point of pathPts, not of any individual route.
        DrawApp(pathPts[pathPts.Length - 1]);
    }

    /// <summary>
    /// Left sections sit at fixed x offsets, and the buttons are right-aligned. The GPU readout
    /// fills the space between them.
    /// </summary>
    void DrawHUD() {
        DrawRect(new Rect(0, 0, viewWidth, TOP), new Color(0.06f, 0.05f, 0.11f, 0.97f));
        DrawRect(new Rect(0, TOP - 2, viewWidth, 2), new Color(0.3f, 0.9f, 0.95f, 0.42f));
        float mid = TOP / 2f;

        string mtxt = endless ? curMission.name : curMission.name + " · " + curMission.tag;
        // Font size shrinks with title length; a 30-character title gives 236/16.2 ≈ 14.6, which
        // floors to 14, within the 13–19 clamp.
        int titleSize = Mathf.Clamp(Mathf.FloorToInt(236f / Mathf.Max(1, mtxt.Length * 0.54f)), 13, 19);
        DrawLabel(new Rect(18, 0, 250, TOP), mtxt, new Color(0.86f, 0.78f, 1f), titleSize, FontStyle.Bold, TextAnchor.MiddleLeft);

        DrawDisc(new Vector2(286, mid), 8, new Color(1f, 0.82f, 0.3f));
        Rect moneyR = new Rect(300, 0, 150, TOP);
        DrawLabel(moneyR, FormatMoney(money), new Color(1f, 0.9f, 0.55f), 22, FontStyle.Bold, TextAnchor.MiddleLeft);
        // The income tooltip opens only when there was revenue and the mouse is over the coin and
        // money area.
        if (lastRevenue > 0 && new Rect(286, 0, 164, TOP).Contains(Event.current.mousePosition)) DrawIncomeTooltip();

        if (endless) {
            DrawDisc(new Vector2(470, mid), 8, new Color(0.55f, 0.85f, 0.7f));
            DrawLabel(new Rect(484, 0, 150, TOP), activeContracts.Count + " act · " + contractsDone + " done", new Color(0.72f, 0.92f, 0.8f), 15, FontStyle.Bold, TextAnchor.MiddleLeft);
        } else if (launched) {
            DrawDisc(new Vector2(470, mid), 8, new Color(0.45f, 0.75f, 0.95f));
            DrawLabel(new Rect(484, 0, 150, TOP), users.ToString() + " " + PopShort(), new Color(0.72f, 0.89f, 1f), 19, FontStyle.Bold, TextAnchor.MiddleLeft);
        } else {
            DrawDisc(new Vector2(470, mid), 8, new Color(0.95f, 0.62f, 0.25f));
            DrawLabel(new Rect(484, 0, 150, TOP), "PRE-LAUNCH", new Color(0.98f, 0.78f, 0.42f), 16, FontStyle.Bold, TextAnchor.MiddleLeft);
        }

        // During Prep the upcoming sprint is shown (wave 3 shows 4), capped at maxWaves.
        int current = wave + (phase == Phase.Prep ? 1 : 0);
        int shown = Mathf.Min(current, maxWaves);
        DrawLabel(new Rect(648, 0, 112, TOP), endless ? "Sprint " + shown : "Sprint " + shown + "/" + maxWaves, Color.white, 18, FontStyle.Bold, TextAnchor.MiddleLeft);

        DrawDayNight(new Vector2(772, mid), isNight);

        // Touch UI gets wider buttons and gaps.
        float bh = TOP - 16f; float gap = touchUI ? 6 : 4; float bm = touchUI ? 64 : 50, bp = touchUI ? 78 : 58, bs = touchUI ? 50 : 32, bv = touchUI ? 96 : 80, bme = touchUI ? 92 : 78;
        float total = bm + bp + bs + bv + bme + gap * 4;
        // firstX, the leftmost button edge with an 8 px right margin, also bounds the GPU section.
        float bx = viewWidth - 8f - total;
        float firstX = bx;
        if (GUI.Button(new Rect(bx, 8, bm, bh), "Save")) SaveGame();
        bx += bm + gap;
        if (GUI.Button(new Rect(bx, 8, bp, bh), paused ? "Resume" : "Pause")) paused = !paused;
        bx += bp + gap;
        // Speed cycles 1, 2, 3, then back to 1; any value of 3 or more resets to 1.
        if (GUI.Button(new Rect(bx, 8, bs, bh), Mathf.RoundToInt(gameSpeed) + "x")) gameSpeed = gameSpeed >= 3 ? 1 : gameSpeed + 1;
        bx += bs + gap;
        if (GUI.Button(new Rect(bx, 8, bv, bh), volStep == 0 ? "Snd: off" : volStep == 1 ? "Snd: half" : "Snd: full")) CycleVolume();
        bx += bv + gap;
        if (GUI.Button(new Rect(bx, 8, bme, bh), "Menu")) app = AppState.Menu;
        int compUsed = ComputeUsed();
        bool compOver = compUsed > computeCapacity;
        Color compC = compOver ? new Color(0.97f, 0.4f, 0.35f) : new Color(0.5f, 0.9f, 0.95f);
        // The GPU section width is the free space between x 814 and the buttons, capped at 180. It
        // is hidden below 34 px, and the cost estimate appears only from 100 px.
        float secW = Mathf.Min(firstX - 814f, 180f);
        if (secW >= 34f) {
            DrawDisc(new Vector2(792, mid), 8, compC);
            string gpuTxt = "GPU " + compUsed + "/" + computeCapacity + (compOver ? "!" : "");
            if (secW >= 100f) gpuTxt += "  ~$" + Mathf.RoundToInt(llmUse * ModelRate[aiModel]);
            DrawLabel(new Rect(806, 0, secW, TOP), gpuTxt, compC, 16, FontStyle.Bold, TextAnchor.MiddleLeft);
        }

        if (phase != Phase.Prep) {
            bool win = sprintTimer <= 0;
            // At night in 24/7 mode the sprint is NIGHT_FACTOR longer, so the bar divides by that
            // longer length to stay proportional.
            float full = (Is247() && isNight) ? (SPRINT_LEN * NIGHT_FACTOR) : SPRINT_LEN;
            // Once the timer reaches zero the bar is full and turns orange.
            float frac = win ? 1f : Mathf.Clamp01(1f - sprintTimer / full);
            DrawRect(new Rect(0, TOP - 3, viewWidth, 3), new Color(1, 1, 1, 0.08f));
            Color sc = win ? new Color(0.96f, 0.6f, 0.3f) : (Is247() && isNight) ? new Color(0.42f, 0.5f, 0.88f) : new Color(0.35f, 0.85f, 0.95f);
            DrawRect(new Rect(0, TOP - 3, viewWidth * frac, 3), sc);
        }
    }

    void DrawStatusBanner() {
        // The banner is hidden while the backlog or a contract panel is open.
        if (backlogOpen || crContract != null) return;
        bool needSecurity = false;
        // Security is needed only when the mission requires it, some tower has AI enabled, and no
        // tower's kind is named "Security Eng".
        if (curMission.aiActNeedsSecurity) {
            bool hasAI = false, hasSec = false;
            foreach (var t in towers) {
                if (t.aiEnabled) hasAI = true;
                if (t.Kind.name == "Security Eng") hasSec = true;
            }
            needSecurity = hasAI && !hasSec;
        }
        bool over = users > serverCapacity;
        // nightAlone means it is night now with no coverage. nightWarn fires when wave + 1 is even
        // (wave 3 gives 4) and there is no coverage.
        bool nightAlone = Is247() && isNight && NightCov() == 0 && nightShift == 0;
        bool nightWarn = Is247() && !nightAlone && (wave + 1) % 2 == 0 && NightCov() == 0 && nightShift == 0;
        // Warnings are joined with four-space gaps, and the security warning replaces the
        // regulation breach counter. That counter shows only when regLaw is set and breachLimit is
        // below 999.
        string dispWarn = (
            (nightAlone ? "NIGHT SHIFT — " + NightCov() + " on watch, day crew defends only; assign Night devs or hire coverage!    " : "") +
            (nightWarn ? "NIGHT SHIFT APPROACHING — assign Night/24h devs or hire follow-the-sun!    " : "") +
            (over ? "INFRA OVERLOAD " + users + "/" + serverCapacity + " — SCALE or eat latency!    " : "") +
            (needSecurity ? "AI ACT RISK: hire Security!    " : (curMission.regLaw != "" && curMission.breachLimit < 999 ? "[" + curMission.regLaw + " breaches " + breaches + "/" + curMission.breachLimit + "]    " : "")));

        string b;
        Color bc;
        if (phase == Phase.Prep) {
            string startup = launched ? "" : "PRE-LAUNCH — burning runway, no revenue yet.    ";
            // The peak warning fires when the peak falls on the sprint about to start.
            bool peakNow = launched && peakWave == wave + 1;
            string peakTxt = peakNow ? "[!] " + peakName + " HITS THIS SPRINT!    " : (launched && peakWave > wave ? peakName + " in sprint " + peakWave + ".    " : "");
            // Net is the last sprint's revenue minus payroll, electricity and hosting; 500 - 700
            // gives "net -" plus MnyAbs(200).
            int net = lastRevenue - lastPayroll - lastElectricity - lastHosting;
            b = startup + peakTxt + dispWarn + (activeEvent != "" ? "[" + activeEvent + "]    " : "") + "net " + (net >= 0 ? "+" : "-") + MnyAbs(Mathf.Abs(net)) + "/sprint";
            // Colour priority is peak, then pre-launch, then any warning, then an active event,
            // then neutral.
            bc = peakNow ? new Color(1f, 0.6f, 0.3f) : (!launched ? new Color(0.98f, 0.74f, 0.4f) : (needSecurity || over || nightAlone || nightWarn) ? new Color(0.98f, 0.45f, 0.4f) : activeEvent != "" ? new Color(0.97f, 0.7f, 0.45f) : new Color(0.82f, 0.86f, 0.95f));
        } else if (phase == Phase.Spawning) {
            // A power outage message replaces the default hint, and that hint appears only when
            // there are no warnings.
            b = "SPRINT  " + Mathf.CeilToInt(Mathf.Max(0, sprintTimer)) + "s left   —   " + dispWarn + (outageTimer > 0 ? "POWER OUTAGE — towers offline for " + Mathf.CeilToInt(outageTimer) + "s!" : (dispWarn == "" ? "clear the bugs before time runs out" : ""));
            bc = new Color(0.97f, 0.6f, 0.6f);
        } else {
            b = "SPRINT  " + Mathf.CeilToInt(Mathf.Max(0, sprintTimer)) + "s left   —   " + dispWarn + (dispWarn == "" ? "clear remaining bugs — leftovers carry to next sprint!" : "");
            bc = new Color(0.82f, 0.86f, 0.95f);
        }
        // The banner starts at x 200 and leaves 164 px free on the right.
        float bw = viewWidth - 364f;
        float bh2 = 24f;
        Rect br = new Rect(200, TOP + 6, bw, bh2);
        DrawRect(br, new Color(0.07f, 0.08f, 0.12f, 0.92f));
        DrawOutline(br, new Color(1, 1, 1, 0.07f), 1f);
        labelStyle.fontStyle = FontStyle.Bold;
        int sf = 14; labelStyle.fontSize = sf;
        // labelStyle is set first so CalcSize measures bold text at the candidate size. The size
        // drops one step at a time from 14 until the text fits within bw - 14, and at 8 it is
        // drawn even if it still overflows.
        while (sf > 8 && labelStyle.CalcSize(new GUIContent(b)).x > bw - 14) { sf--; labelStyle.fontSize = sf; }
        DrawLabel(br, b, bc, sf, FontStyle.Bold, TextAnchor.MiddleCenter);
    }
}
