/*
 * Draws the immediate-mode GUI for the planning phase and the mission intro, and turns clicks into
 * game-state changes. DrawPrepActions builds the LAUNCH and START SPRINT buttons, a three-tab
 * selector, and a row of option buttons that open panels or toggle settings. DrawMissionStakes,
 * DrawStartCountdown and DrawIntro are read-only overlays driven by shared fields such as phase,
 * wave, launched, users and popPct. DrawAppPanel lists the resilience patterns and buys them
 * through BuyPattern. Closing the intro sets backlogOpen, and DrawPrepActions then stays hidden
 * until that flag is cleared.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class VibeTowerDefense : MonoBehaviour
{
    void DrawPrepActions()
    {
        // Returns early so these buttons are neither drawn nor clickable under an end screen or
        // the backlog overlay.
        if (gameOver || won || backlogOpen) return;
        // The intro covers this area too, so nothing here draws or takes clicks until it is
        // dismissed.
        if (introOpen) return;
        // top row: LAUNCH (pre-launch only) + START SPRINT. Tab group and option buttons to the right.
        float ax = prepActionsRect.x, ay = prepActionsRect.y + 24f;
        // aw is the width of the launch/start column, bw the width of each option button, rowH the
        // height of one row and st the gap between rows and buttons.
        float aw = 200f, bw = prepBw, rowH = 30, st = 8f;
        if (phase == Phase.Prep)
        {
            // START SPRINT spans both rows (2×30+8 = 68 px tall) by default. Before launch it
            // shrinks to the second row so LAUNCH fits in the first.
            Rect combined = new Rect(ax, ay + 4f, aw, rowH*2 + st);
            if (!launched)
            {
                Rect li = new Rect(ax, ay + 4f, aw, rowH);
                combined      = new Rect(ax, ay + 4f + rowH + st, aw, rowH);
                int rem = RequiredRemaining();
                // All three conditions must hold: enough deployed features, no MVP items left, and
                // compliance met.
                bool canLaunch = deployedFeatures.Count >= LaunchMinFeatures() && rem == 0 && LaunchComplianceOK();
                bool hi = li.Contains(Event.current.mousePosition);
                // pulse swings between 0 and 1, so the idle fill alpha moves between 0.28 and
                // 0.42.
                float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 4f);
                if (canLaunch)
                {
                    DrawRect(li, hi ? new Color(0.96f, 0.62f, 0.22f, 0.5f) : new Color(0.92f, 0.55f, 0.20f, 0.28f + 0.14f * pulse));
                    DrawOutline(li, new Color(1f, 0.74f, 0.34f, hi ? 1f : 0.8f), 2f);
                    // Shows the projected user count, launchUserBase plus 14 per shipped feature.
                    // For example, a base of 100 with 3 features shows 142u.
                    DrawLabel(li, "★ LAUNCH TO PROD (" + (launchUserBase + featuresShipped * 14) + "u)", new Color(1f, 0.92f, 0.74f), 13, FontStyle.Bold, TextAnchor.MiddleCenter);
                    // Acts only on a left-button press over the button. Use() consumes the event
                    // so later controls in this pass ignore it.
                    if (Event.current.type == EventType.MouseDown && Event.current.button == 0 && hi) { GoLive(); Event.current.Use(); }
                }
                else
                {
                    DrawRect(li, new Color(0.18f, 0.19f, 0.24f, 0.9f));
                    DrawOutline(li, new Color(0.5f, 0.52f, 0.6f, 0.5f), 1f);
                    // Shows the first unmet condition in a fixed order: MVP items, then
                    // compliance, then feature count. With a minimum of 3 and 1 deployed it reads
                    // "ship 2 more", and Max keeps the number at 1 or more.
                    DrawLabel(new Rect(li.x + 4, li.y, li.width - 8, li.height), rem > 0 ? "LAUNCH — MVP: " + rem + " left" : (!LaunchComplianceOK() ? "LAUNCH — need cert/SEC/Legal" : "LAUNCH — ship " + Mathf.Max(1, LaunchMinFeatures() - deployedFeatures.Count) + " more"), new Color(0.7f, 0.72f, 0.8f), 10, FontStyle.Bold, TextAnchor.MiddleCenter);
                }
            }
            // Hover test for START SPRINT, which takes whichever rect was chosen above.
            bool vh = combined.Contains(Event.current.mousePosition);
            float p2 = 0.5f + 0.5f * Mathf.Sin(Time.time * 4f);
            DrawRect(combined, vh ? new Color(0.3f, 0.85f, 0.45f, 0.45f) : new Color(0.22f, 0.65f, 0.38f, 0.28f + 0.12f * p2));
            DrawOutline(combined, new Color(0.4f, 0.95f, 0.55f, vh ? 1f : 0.7f), 2f);
            float cy2 = combined.center.y;
            // These three lines draw a play triangle. Two edges meet 34 px in from the left edge
            // at the vertical centre, and the third closes the left side.
            DrawLine(new Vector2(combined.x + 18f, cy2 - 9f), new Vector2(combined.x + 34f, cy2), 3f, new Color(0.78f, 1f, 0.84f));
            DrawLine(new Vector2(combined.x + 18f, cy2 + 9f), new Vector2(combined.x + 34f, cy2), 3f, new Color(0.78f, 1f, 0.84f));
            DrawLine(new Vector2(combined.x + 18f, cy2 - 9f), new Vector2(combined.x + 18f, cy2 + 9f), 3f, new Color(0.78f, 1f, 0.84f));
            // After launch the label also shows the Space shortcut, in a larger font.
            DrawLabel(new Rect(combined.x + 26f, combined.y, combined.width - 30f, combined.height), launched ? "START SPRINT\n(Space)" : "START SPRINT", new Color(0.78f, 1f, 0.84f), launched ? 16 : 14, FontStyle.Bold, TextAnchor.MiddleCenter);
            // Same left-click pattern as LAUNCH, but it starts the sprint through BeginWave.
            if (Event.current.type == EventType.MouseDown && Event.current.button == 0 && vh) { BeginWave(); Event.current.Use(); }
        }
        else
        {
            // Sprint running — no launch / start buttons.
            Rect rp = new Rect(ax, ay + 4f, aw, rowH*2 + st);
            // While a sprint runs, this static box takes the place of both buttons, so neither
            // LAUNCH nor START SPRINT can be clicked.
            DrawRect(rp, new Color(0.20f, 0.30f, 0.50f, 0.25f));
            DrawOutline(rp, new Color(0.45f, 0.70f, 0.95f, 0.5f), 1f);
            DrawLabel(new Rect(rp.x + 6f, rp.y, rp.width - 12f, rp.height*0.5f), "SPRINT RUNNING", new Color(0.7f, 0.85f, 1f), 13, FontStyle.Bold, TextAnchor.MiddleCenter);
            DrawLabel(new Rect(rp.x + 6f, rp.y + rp.height*0.42f, rp.width - 12f, rp.height*0.5f), "buy resources to deploy mid-sprint", new Color(0.62f, 0.72f, 0.86f), 10, FontStyle.Normal, TextAnchor.MiddleCenter);
        }
        // Tab group (INFRA | PEOPLE | PRODUCT).
        float rx = ax + aw + st;
        // Index k becomes prepTab (0–2), which selects the option set built below.
        string[] tabs = new string[] { "INFRA / HW", "PEOPLE", "PRODUCT" };
        for (int k = 0; k < tabs.Length; k++)
        {
            // Tabs sit 20 px above the action row, each 120 px wide and 124 px apart.
            Rect t = new Rect(rx + k * 124, ay - 20f, 120f, 17f);
            bool on = (prepTab == k); bool tv = t.Contains(Event.current.mousePosition);
            DrawRect(t, on ? new Color(0.40f, 0.60f, 0.95f, 0.40f) : new Color(1f, 1f, 1f, tv ? 0.12f : 0.05f));
            DrawOutline(t, on ? new Color(0.6f, 0.85f, 1f, 0.9f) : new Color(1f, 1f, 1f, 0.18f), on ? 2 : 1);
            DrawLabel(t, tabs[k], on ? Color.white : new Color(0.72f, 0.77f, 0.86f), 11, FontStyle.Bold, TextAnchor.MiddleCenter);
            // Switching tabs consumes the click. The new option set appears from this same pass
            // onward, because the lists are built after this loop.
            if (tv && Event.current.type == EventType.MouseDown && Event.current.button == 0) { prepTab = k; Event.current.Use(); }
        }
        // Three parallel lists indexed together: label, enabled flag and click action. Every entry
        // must add to all three, or the button loop pairs the wrong values.
        var opts = new List<string>(); var oen = new List<bool>(); var oact = new List<Action>();
        if (prepTab == 0) // INFRA — capacity & resilience
        {
            // Each panel entry passes that panel's open flag by reference to OpenOnly.
            opts.Add("Server / Infra >");        oen.Add(true); oact.Add(() => { OpenOnly(ref infraPanelOpen); });
            opts.Add("LLM: " + ModelName[aiModel] + " >");  oen.Add(true); oact.Add(() => { OpenOnly(ref tokenPanelOpen); });
            opts.Add("Resilience >");      oen.Add(true); oact.Add(() => { OpenOnly(ref appPanelOpen); });
            opts.Add("Pipeline: " + DeployShort(deployStack) + " >"); oen.Add(true); oact.Add(() => { OpenOnly(ref pipelinePanelOpen); });
            // Rot is rounded to a whole percent, and " · bot" is appended when depBotOwned is set.
            opts.Add("Deps: " + Mathf.RoundToInt(depRot) + "% rot" + (depBotOwned ? " · bot" : "") + " >"); oen.Add(true); oact.Add(() => { OpenOnly(ref depPanelOpen); });
            opts.Add("Rollout: " + RolloutShort(rolloutTier) + " >"); oen.Add(true); oact.Add(() => { OpenOnly(ref rolloutPanelOpen); });
        }
        else if (prepTab == 1) // PEOPLE — back office + team workflow
        {
            // The count suffix appears only when the mask is nonzero. CourseCount supplies the
            // number.
            opts.Add("Marketing >" + (marketingMask != 0 ? " (" + CourseCount(marketingMask) + ")" : ""));    oen.Add(true); oact.Add(() => { OpenOnly(ref marketingPanelOpen); });
            opts.Add("Sales >" + (salesMask != 0 ? " (" + CourseCount(salesMask) + ")" : ""));              oen.Add(true); oact.Add(() => { OpenOnly(ref salesPanelOpen); });
            opts.Add("Benefits >" + (benefitsTeam > 0 ? " (" + benefitsTeam + ")" : ""));                    oen.Add(true); oact.Add(() => { OpenOnly(ref benefitsPanelOpen); });
            opts.Add(overtime == 0 ? "Overtime: off" : (overtime == 1 ? "Overtime: PAID" : "Overtime: unpaid")); oen.Add(true);
            // Overtime cycles 0 off → 1 paid → 2 unpaid → 0. Each click lowers mood on non-agent
            // towers by 6 when entering unpaid, 2 when entering paid and 0 when turning it off,
            // never below 1. A mood of 5 entering unpaid drops to 1.
            oact.Add(() => { overtime = (overtime + 1) % 3;
                foreach (var w in towers) { if (!w.isAgent) w.mood = Mathf.Max(1f, w.mood - (overtime == 2 ? 6f : overtime == 1 ? 2f : 0f)); }
                SetToast(overtime == 0 ? "Overtime OFF — team relaxes." : (overtime == 1 ? "PAID overtime ON — +output, +payroll, some grumbling." : "UNPAID overtime — +output but morale tanks (people are different — some resent it hard).")); });
            // mgmtTip and cycleName are both indexed by mgmtStyle and hold four entries each.
            string[] mgmtTip = new string[] {
                "Scrum — ceremonies lift morale, slight planning overhead.",
                "Kanban — continuous flow speeds dev, but less firefighting focus (slower bug clearing).",
                "Micromanagement — you clear bugs faster, but dev slows & morale drops (people hate it).",
                "Waterfall — big upfront design = more stable / fewer regressions, but slower dev."
            };
            string[] cycleName = new string[] { "Scrum", "Kanban", "Micro", "Waterfall" };
            opts.Add("Mgmt: " + cycleName[mgmtStyle]);                                                      oen.Add(true);
            // Advances the style modulo MgmtName.Length, then toasts the tip for the new style.
            oact.Add(() => { mgmtStyle = (mgmtStyle + 1) % MgmtName.Length; SetToast(mgmtTip[mgmtStyle]); });
            opts.Add("Compliance >" + (legalTeam > 0 ? " (" + legalTeam + ")" : ""));                       oen.Add(true); oact.Add(() => { OpenOnly(ref legalPanelOpen); });
            // Offered only in endless mode while wagePaid trails wageWant by more than 0.001. The
            // gap is shown as a percentage, so 1.10 wanted against 1.00 paid reads +10%.
            if (endless && wagePaid < wageWant - 0.001f) { opts.Add("Give raises (+" + Mathf.RoundToInt((wageWant - wagePaid) * 100f) + "%)"); oen.Add(true); oact.Add(() => { GiveRaises(); }); }
        }
        else // PRODUCT — features, QA & enterprise
        {
            opts.Add("Quality / Tests >"); oen.Add(true); oact.Add(() => { OpenOnly(ref qualityPanelOpen); });
            // The single-level license is enabled when money covers LicenseCost(). "Go enterprise"
            // requires twice that amount.
            if (endless && CanBuyLicense())
            { opts.Add("License " + FormatMoney(LicenseCost()) + " (L" + agencyLevel + "→" + (agencyLevel + 1) + ")"); oen.Add(money >= LicenseCost()); oact.Add(() => { BuyLicense(); }); opts.Add("Go enterprise (all)"); oen.Add(money >= LicenseCost() * 2); oact.Add(() => { BuyTopLicense(); }); }
        }
        // The caption under the options follows the selected tab.
        string cap = prepTab == 0 ? "INFRA — scale capacity, GPU, tokens, resilience patterns" : prepTab == 1 ? "PEOPLE — back-office staff; each draws a salary every sprint" : "PRODUCT — ship features & schedule Quality work (tests, pentest, docs) that the team does to kill bugs";
        DrawLabel(new Rect(rx, ay + rowH + st - 2f, 780f, 14f), cap, new Color(0.66f, 0.71f, 0.82f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);
        { int fs = GUI.skin.button.fontSize; GUI.skin.button.fontSize = bw < 120f ? 10 : 11;
        for (int b = 0; b < opts.Count; b++)
        {
            Rect bb = new Rect(rx + b * (bw + st), ay, bw, rowH);
            // Disabled entries render greyed and GUI.Button returns false for them, so their
            // action cannot fire.
            GUI.enabled = oen[b]; if (GUI.Button(bb, opts[b])) oact[b]();
        }
        // Re-enabling the GUI and restoring the font size keeps later controls drawn this frame
        // unaffected.
        GUI.enabled = true; GUI.skin.button.fontSize = fs; }
    }

    // Audience / population panel on the right edge, below the tower palette.
    void DrawMissionStakes()
    {
        // Shown only during active, non-endless play that has not ended.
        if (app != AppState.Playing || gameOver || won || endless) return;
        float paletteH = 300f, pw = 152f;                         // palette height offset; panel width
        float px = viewWidth - pw - 6f, py = TOP + 6f + paletteH + 10f;  // just below the tower palette on the right edge
        // With more than one path the panel grows from 76 to 94 px to fit the phase line at y+74.
        float ph = pathCount > 1 ? 94 : 76;
        var panel = new Rect(px, py, pw, ph);
        float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 3f);
        bool prot = ProtectDomain();
        // In protect domains the colour follows popPct: green above 50, amber above 20, red
        // otherwise. Elsewhere it turns green once users reach a positive goal and is cyan before
        // that.
        Color bc = prot ? (popPct > 50 ? new Color(0.4f, 0.95f, 0.6f) : popPct > 20 ? new Color(0.97f, 0.72f, 0.32f) : new Color(0.97f, 0.36f, 0.32f))
                        : (UsersGoal() > 0 && users >= UsersGoal() ? new Color(0.4f, 0.95f, 0.6f) : new Color(0.45f, 0.9f, 0.95f));
        DrawRect(panel, new Color(0.06f, 0.08f, 0.12f, 0.95f));
        DrawOutline(panel, new Color(bc.r, bc.g, bc.b, 0.45f + 0.45f * pulse), 2f);
        DrawLabel(new Rect(panel.x + 8, panel.y + 3, panel.width - 16, 13), PopNoun().ToUpper(), new Color(0.72f, 0.86f, 0.96f), 9, FontStyle.Bold, TextAnchor.MiddleLeft);
        float frac; string numTxt; string line2; Color c2;
        if (prot) { numTxt = PopFormat() + " (" + Mathf.RoundToInt(popPct) + "%)"; frac = Mathf.Clamp01(popPct / 100f); }
        else { int goal = UsersGoal(); numTxt = "▲ " + users + (goal > 0 ? " / " + goal : ""); frac = goal > 0 ? Mathf.Clamp01(users / (float)goal) : (peakUsers > 0 ? Mathf.Clamp01(users / (float)peakUsers) : 0f); }
        DrawLabel(new Rect(panel.x + 8, panel.y + 15, panel.width - 16, 22), numTxt, bc, 16, FontStyle.Bold, TextAnchor.MiddleLeft);
        // Outside protect domains this line shows waiting users when there are any, otherwise the
        // peak.
        if (!prot) DrawLabel(new Rect(panel.x + 8, panel.y + 36, panel.width - 16, 12), (waitingUsers > 0 ? "⏳ " + waitingUsers + " " + WaitNoun() : "peak " + peakUsers), waitingUsers > 0 ? new Color(0.98f, 0.78f, 0.40f) : new Color(0.6f, 0.7f, 0.8f), 9, FontStyle.Bold, TextAnchor.MiddleLeft);
        Rect ar = new Rect(panel.x + 8, panel.y + 48, panel.width - 16, 6);
        DrawRect(ar, new Color(1, 1, 1, 0.10f));
        DrawRect(new Rect(ar.x, ar.y, ar.width * frac, ar.height), bc);
        // Second line: runway to launch, the grant income, or the mission's goal.
        if (!launched) { int rem = Mathf.Max(0, launchBy - wave); line2 = rem > 0 ? "Launch: " + rem + " spr left" : "LATE — launch now!"; c2 = rem > 0 ? new Color(0.8f, 0.84f, 0.94f) : new Color(0.98f, 0.6f, 0.4f); }
        else if (prot && Funded()) { line2 = "Grant " + FormatMoney(Mathf.RoundToInt(GrantBase() * Mathf.Max(0f, popPct) / 100f * GrantDelivery())) + "/spr"; c2 = new Color(0.7f, 0.92f, 0.72f); }
        else if (prot) { line2 = "keep them safe"; c2 = new Color(0.78f, 0.84f, 0.94f); }
        else { line2 = "grow the audience"; c2 = new Color(0.6f, 0.9f, 0.95f); }
        DrawLabel(new Rect(panel.x + 8, panel.y + 58, panel.width - 16, 14), line2, c2, 10, FontStyle.Bold, TextAnchor.MiddleLeft);
        // Progressive-path status line — current phase's shipped features vs its quota (multi-phase paths).
        if (pathCount > 1) {
            int curPh = CurPhase();
            // gate is the sprint by which the current phase's quota is due, (phase+1) × PhaseLen.
            // Phase 0 with a length of 5 gives s5.
            int quota = PhaseQuota(curPh); int gate = (curPh + 1) * PhaseLen();
            bool met = deployedFeatures.Count >= quota;
            // Phase is shown 1-based. The line is green when the quota is met, red-orange when
            // milestones are hard, and yellow otherwise.
            DrawLabel(new Rect(panel.x + 8, panel.y + 74, panel.width - 16, 14), "Ph " + (curPh + 1) + "/" + pathCount + ": " + deployedFeatures.Count + "/" + quota + " by s" + gate,
                met ? new Color(0.6f, 0.92f, 0.70f) : (HardMilestones() ? new Color(0.98f, 0.6f, 0.4f) : new Color(0.9f, 0.85f, 0.6f)), 10, FontStyle.Bold, TextAnchor.MiddleLeft);
        }
    }
    // first-sprint countdown banner: if the player doesn't start wave 1 themselves, it auto-starts.
    void DrawStartCountdown()
    {
        if (introOpen) return;
        // Shown only before the first sprint, during prep, while the countdown is positive.
        if (wave != 0 || phase != Phase.Prep || startCountdown <= 0f || gameOver || won) return;
        // Rounding up means 9.2 s shows as 10s. Because the method returns at 0 or below, "0s" is
        // never shown.
        int secs = Mathf.CeilToInt(startCountdown);
        float w = 520f, h = 48f;
        Rect b = new Rect((viewWidth - w) / 2f, TOP + 20f, w, h);
        DrawRect(b, new Color(0.5f, 0.18f, 0.12f, 0.92f));
        DrawOutline(b, new Color(0.98f, 0.6f, 0.3f, 0.9f), 2f);
        DrawLabel(new Rect(b.x, b.y + 4f, b.width, 24f), "FIRST ATTACK IN " + secs + "s — place your free team!", new Color(1f, 0.92f, 0.8f), 18, FontStyle.Bold, TextAnchor.MiddleCenter);
        DrawLabel(new Rect(b.x, b.y + 28f, b.width, 16f), "(or press START SPRINT / Space to begin now)", new Color(0.95f, 0.8f, 0.65f), 11, FontStyle.Normal, TextAnchor.MiddleCenter);
    }

    // ------------ INTRO / OBJECTIVES ------------
    void DrawIntro()
    {
        if (!introOpen || wave != 0 || phase != Phase.Prep || gameOver || won) return;
        // The panel is 52 px taller when the mission has a lesson, to fit the lesson box at y+214.
        float w = 600f, h = curMission.lesson != "" ? 352 : 300;
        Rect p = new Rect((viewWidth - w)/2f, TOP+48f, w, h);
        // A translucent copy offset 4–5 px down-right acts as a drop shadow.
        DrawRect(new Rect(p.x+4, p.y+5, p.width, p.height), new Color(0,0,0,0.35f));
        DrawRect(p, new Color(0.07f, 0.08f, 0.13f, 0.97f));
        DrawRect(new Rect(p.x, p.y, p.width, 4f), curMission.theme);
        DrawOutline(p, new Color(curMission.theme.r, curMission.theme.g, curMission.theme.b, 0.7f), 2f);
        Vector2 c = new Vector2(p.x + 30f, p.y + 24f);
        // The emblem disc uses the theme colour darkened to 30%, with a full-strength ring around
        // it.
        DrawDisc(c, 16f, new Color(curMission.theme.r*0.3f, curMission.theme.g*0.3f, curMission.theme.b*0.3f));
        DrawRing(c, 16f, curMission.theme);
        DrawMissionEmblem(c, 10f, curMission, true);
        DrawLabel(new Rect(p.x+54, p.y+10, p.width-70, 28), curMission.name + "  —  " + curMission.tag, Color.white, 20, FontStyle.Bold, TextAnchor.MiddleLeft);
        LabWrap(new Rect(p.x+18, p.y+44, p.width-36, 56), curMission.blurb, new Color(0.82f,0.85f,0.94f), 13);
        bool prot = ProtectDomain();
        // The objective wording and its colour depend on whether the domain is a protect domain.
        string youJob = prot ? "YOUR JOB: protect " + PopNoun() + ". Every PROD bug is real — " + FailNoun() + "." : "YOUR JOB: win over " + PopNoun() + ". Ship features & keep it solid — PROD bugs churn them away.";
        DrawLabel(new Rect(p.x+18, p.y+104, p.width-36, 18), youJob, prot ? new Color(0.98f,0.78f,0.55f) : new Color(0.6f,0.92f,0.95f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(p.x+18, p.y+126, p.width-36, 16), "Build pre-launch → LAUNCH to PROD → defend it. Missing a role = more of that bug type.", new Color(0.74f,0.78f,0.88f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(p.x+18, p.y+144, p.width-36, 16), Funded() ? "Funded project: your GRANT scales with the population you protect — lose them, lose your funding." : "Revenue = " + PopNoun() + " x how good the product is. Bankruptcy ends the run.", new Color(0.74f,0.78f,0.88f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
        Rect obj = new Rect(p.x+14, p.y+168, p.width-28, 40);
        DrawRect(obj, new Color(0.16f, 0.32f, 0.20f, 0.9f));
        DrawOutline(obj, new Color(0.4f,0.9f,0.55f,0.7f), 1f);
        // Lists the win conditions. The audience clause is added only when UsersGoal() is
        // positive.
        DrawLabel(new Rect(obj.x+8, obj.y+4, obj.width-16, 16), "WIN: launch + survive all " + maxWaves + " sprints + finish with app stability >= " + Mathf.RoundToInt(WinStability()) + "%" + (UsersGoal() > 0 ? " + grow to " + UsersGoal() + " " + PopShort() : "") + ".", new Color(0.7f,0.98f,0.78f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
        // The note below stresses growth when there is a user goal, and otherwise the stability
        // threshold.
        DrawLabel(new Rect(obj.x+8, obj.y+21, obj.width-16, 15), UsersGoal() > 0 ? "(survive isn't enough — stay stable AND grow the audience to win.)" : "(this domain demands >= " + Mathf.RoundToInt(WinStability()) + "% — coasting on budget is NOT a win.)", new Color(0.6f,0.85f,0.68f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
        // Domain lesson — a short note on what the mission teaches.
        if (curMission.lesson != "") {
            Rect lp = new Rect(p.x+14, p.y+214, p.width-28, 46);
            DrawRect(lp, new Color(0.15f,0.19f,0.34f,0.92f));
            DrawOutline(lp, new Color(0.5f,0.62f,0.95f,0.7f), 1f);
            DrawLabel(new Rect(lp.x+8, lp.y+3, lp.width-16, 14), ">> THIS MISSION TEACHES", new Color(0.66f,0.8f,1f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
            LabWrap(new Rect(lp.x+8, lp.y+18, lp.width-16, 26), curMission.lesson, new Color(0.84f,0.88f,0.98f), 11);
        }
        // The dismiss button is centred, 310 px wide and 34 px above the panel bottom.
        Rect b = new Rect(p.center.x-155f, p.yMax-34f, 310, 26);
        GUI.backgroundColor = new Color(0.35f,0.8f,0.5f);
        // Dismissing closes the intro, starts a 10-second auto-start countdown outside endless
        // mode, and opens the backlog, which in turn hides the prep actions.
        if (GUI.Button(b, "GOT IT — plan sprint & place your team")) { introOpen = false; if (!endless) startCountdown = 10f; backlogOpen = true; }
        // Resets the tint so other buttons drawn afterward are not green.
        GUI.backgroundColor = Color.white;
    }

    // Buy an automated resilience pattern for the app.
    void BuyPattern(int i)
    {
        // The cost is scaled through Dom. If money falls short, the method returns without
        // changing anything.
        if (money < Dom(PatternCost[i])) return;
        money -= Dom(PatternCost[i]);
        // Indices 0–4 map to the same pattern order used by the panel's name, description and
        // owned arrays.
        if (i==0) cbOwned = true; else if (i==1) bulkheadOwned = true; else if (i==2) rateLimiterOwned = true;
        else if (i==3) autoscalerOwned = true; else if (i==4) cloudFailover = true;
        // The toast for index 4 describes the power backup. All other indices share a generic
        // message.
        SetToast(i == 4 ? "Power backup ready — outages survivable" : "App hardened — resilience pattern enabled");
    }

    void DrawAppPanel()
    {
        if (!appPanelOpen || app != AppState.Playing) return;
        float pw = 480f, ph = 318f;
        // Centred in the view, but never placed higher than 16 px below TOP.
        float px = (viewWidth - pw)/2f, py = Mathf.Max(TOP+16f, (viewHeight - ph)/2f);
        Rect p = new Rect(px, py, pw, ph);
        // The panel rect is stored each time the panel is drawn.
        appPanelRect = p;
        Color gold = new Color(0.3f,0.85f,0.95f);
        // A full-view 50% black scrim dims everything behind the modal.
        DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0f, 0f, 0f, 0.50f));                  // scrim
        DrawRect(new Rect(px+5f, py+6f, pw, ph), new Color(0f,0f,0f,0.4f));             // drop shadow
        DrawRect(p, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(px, py, pw, 4f), gold);
        DrawOutline(p, new Color(gold.r, gold.g, gold.b, 0.7f), 2f);
        DrawLabel(new Rect(px+14, py+9, pw-60, 22), "RESILIENCE PATTERNS — keep PROD up", Color.white, 15, FontStyle.Bold, TextAnchor.MiddleLeft);
        // The close button only clears the flag, so the panel disappears on the next draw.
        if (GUI.Button(new Rect(p.xMax-30, py+8, 22, 22), "x")) appPanelOpen = false;
        DrawLabel(new Rect(px+14, py+32, pw-28, 15), "Release It! patterns that blunt surges, cascades and outages on PROD.", new Color(0.66f, 0.72f, 0.84f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);
        string[] nm = new string[5]{"Circuit Breaker","Bulkhead","Rate Limiter","Autoscaler","Power Backup"};
        string[] ds = new string[5]{"Halves the cascading / boss-leak hit","Leaks churn 35% fewer users","Herd & retry-storm bursts halved","Auto-scales server capacity with users","Generator / multi-zone — survive outages"};
        // The order matches nm, ds and BuyPattern's index mapping, so row i reflects and buys
        // pattern i.
        bool[] owned = new bool[5]{cbOwned, bulkheadOwned, rateLimiterOwned, autoscalerOwned, cloudFailover};
        for (int i = 0; i < 5; i++)
        {
            // Rows are 44 px tall on a 48 px pitch starting 54 px down. The fifth row ends at 290,
            // inside the 318 px panel.
            float ry = py + 54f + i * 48;
            Rect row = new Rect(px+12, ry, pw-24, 44);
            DrawRect(row, owned[i] ? new Color(gold.r, gold.g, gold.b, 0.20f) : new Color(1f,1f,1f, 0.05f));
            DrawOutline(row, owned[i] ? gold : new Color(1f,1f,1f, 0.12f), owned[i] ? 2 : 1);
            DrawLabel(new Rect(row.x+10, ry+5, pw-150, 18), nm[i], Color.white, 13, FontStyle.Bold, TextAnchor.MiddleLeft);
            DrawLabel(new Rect(row.x+10, ry+23, pw-150, 15), ds[i], new Color(0.70f, 0.74f, 0.84f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);
            Rect btn = new Rect(p.xMax-112, ry+9, 98, 26);
            // The Buy button is disabled when money is short, and BuyPattern rechecks the same
            // Dom-scaled cost before charging.
            if (owned[i]) DrawLabel(btn, "ACTIVE", gold, 13, FontStyle.Bold, TextAnchor.MiddleCenter);
            else { GUI.enabled = money >= Dom(PatternCost[i]); if (GUI.Button(btn, "Buy " + FormatMoney(Dom(PatternCost[i])))) BuyPattern(i); GUI.enabled = true; }
        }
    }
}
