/*
 * Draws the IMGUI panels for the management side of the game. These are a team-morale summary, a
 * bug-category legend with team coverage, a last-sprint cash-flow tooltip, a button that opens the
 * backlog or contracts board, a change-request dialog, and the scrollable contracts board. Each
 * method reads shared game state (towers, money, contracts, flags) and draws through DrawRect,
 * DrawOutline and DrawLabel. Buttons hand off to game actions such as AcceptContract,
 * StartInternal, StartStartup, AcceptChange and DeclineChange. GUI.Button and GUI.BeginScrollView
 * need an OnGUI pass, so these methods must run inside one. DrawChangeRequest records its
 * rectangle in crRect and DrawContractsBoard records its panel in backlogRect.
 */
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour
{
    // ---------------- team morale panel ----------------
    void DrawTeamPanel()
    {
        // With no tower list nothing is drawn at all, not even the empty panel.
        if (towers == null) return;

        int present = 0;
        float moodSum = 0f;
        foreach (Tower tw in towers)
        {
            // Only towers whose hireLeft has run out count toward the average, so devs still being
            // hired don't drag it. This loop includes agents, while the breakdown loop further
            // down skips them.
            if (tw.hireLeft <= 0f) { moodSum += tw.mood; present++; }
        }
        // Plain mean of the moods of present towers, e.g. moods 80 and 40 give 60. With nobody
        // present it shows 100 rather than dividing by zero.
        float morale = present > 0 ? moodSum / present : 100f;

        float w = 184f, x = 6f, y = TOP + 6f, h = 108f;
        Rect panel = new Rect(x, y, w, h);
        DrawRect(panel, new Color(0.06f, 0.07f, 0.11f, 0.9f));
        DrawOutline(panel, new Color(1f, 1f, 1f, 0.12f), 1f);

        // Red at 0 morale blends to green at 100. Color.Lerp clamps its factor to 0..1, so values
        // outside that range just saturate at either end.
        Color moraleCol = Color.Lerp(new Color(0.96f, 0.35f, 0.32f), new Color(0.4f, 0.92f, 0.5f), morale / 100f);
        // The empty case wins first, so a team of none reads "no devs" even though morale is 100.
        // Otherwise 67 reads healthy, 50 reads strained and 20 reads TOXIC.
        string state = present == 0 ? "no devs" : morale > 66f ? "healthy" : morale > 33f ? "strained" : "TOXIC";
        DrawLabel(new Rect(x + 6f, y + 2f, 90f, 13f), "TEAM MORALE", new Color(0.72f, 0.78f, 0.9f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(x + w - 48f, y + 2f, 42f, 13f), Mathf.RoundToInt(morale) + "%", moraleCol, 11, FontStyle.Bold, TextAnchor.MiddleRight);

        Rect bar = new Rect(x + 6f, y + 17f, w - 12f, 7f);
        DrawRect(bar, new Color(1f, 1f, 1f, 0.1f));
        // The fill scales the 172-px bar by morale/100, so 60 morale fills about 103 px. The width
        // is not clamped.
        DrawRect(new Rect(bar.x, bar.y, bar.width * morale / 100f, bar.height), moraleCol);
        DrawLabel(new Rect(x + w - 60f, y + 16f, 54f, 9f), state, moraleCol, 9, FontStyle.Bold, TextAnchor.MiddleRight);

        // what drags morale down / lifts it up
        string lowers = "";
        // These are display hints with fixed thresholds: more than 5 alive bugs, tech debt above
        // 15, and a GPU throttle below full. Each tag ends in a space that Trim removes when
        // shown.
        if (AliveCount() > 5) lowers += "bugs ";
        if (techDebt > 15f) lowers += "debt ";
        if (aiThrottle < 1f) lowers += "GPU-thr ";
        if (IsTopHeavy()) lowers += "top-hvy ";

        string raises = "";
        if (benefitsTeam > 0) raises += "benefits ";
        // One vacationing tower is enough to add the tag, and it is added only once.
        bool anyVacation = false;
        if (towers != null)
        {
            foreach (Tower tw in towers)
                if (tw.onVacation) anyVacation = true;
        }
        if (anyVacation) raises += "vacations ";

        // An empty list prints an em dash instead of a bare "lowers: ".
        DrawLabel(new Rect(x + 6f, y + 29f, w - 12f, 12f), "lowers: " + (lowers == "" ? "—" : lowers.Trim()), new Color(0.95f, 0.6f, 0.55f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(x + 6f, y + 42f, w - 12f, 12f), "raises: " + (raises == "" ? "—" : raises.Trim()), new Color(0.6f, 0.92f, 0.65f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);

        // Per-dev tallies for the breakdown line and the FIX hint. They cover only hired,
        // non-agent towers.
        int motivated = 0, strained = 0, away = 0, promotable = 0, unmetWants = 0, noOneOnOne = 0;
        foreach (Tower tw in towers)
        {
            if (tw.isAgent || tw.hireLeft > 0f) continue;
            // An absent dev (leave, sick or vacation) is counted once as away and skipped. Absent
            // devs therefore never count as motivated, promotable or lacking a 1:1.
            if (tw.leaveSprints > 0 || tw.sickSprints > 0 || tw.onVacation)
            {
                away++;
                continue;
            }
            // Moods from 35 up to 78 fall in neither bucket, so mot + strain + away can be less
            // than the head count.
            if (tw.mood >= 78f) motivated++;
            else if (tw.mood < 35f) strained++;
            if (ReadyToPromote(tw)) promotable++;
            // A persona mood delta above 0.12 is shown as an unmet want.
            if (PersonaMoodDelta(tw) > 0.12f) unmetWants++;
            if (!tw.metOneOnOne) noOneOnOne++;
        }
        DrawLabel(new Rect(x + 6f, y + 56f, w - 12f, 12f), motivated + " mot · " + strained + " strain · " + away + " away", new Color(0.78f, 0.82f, 0.92f), 10, FontStyle.Bold, TextAnchor.MiddleLeft);

        // The first matching condition wins. With 1 promotable dev and 3 strained ones the hint
        // says "promote 1 ready dev(s)". "thriving" needs morale over 80 (from the first loop) and
        // none of the earlier issues.
        string fix = promotable > 0 ? "promote " + promotable + " ready dev(s)"
                   : strained > 0 ? "low morale: +benefits"
                   : unmetWants > 0 ? "unmet wants: perks/AI"
                   : noOneOnOne > 0 ? "run " + noOneOnOne + " 1:1s for wants"
                   : morale > 80f ? "thriving — keep it up!"
                   : "steady";
        DrawLabel(new Rect(x + 6f, y + 70f, w - 12f, 13f), "FIX: " + fix, new Color(1f, 0.85f, 0.45f), 10, FontStyle.Bold, TextAnchor.MiddleLeft);

        // OpenOnly takes the flag by ref so it can set the management panel open.
        if (GUI.Button(new Rect(x + 4f, y + 84f, w - 8f, 18f), "Manage team  >"))
            OpenOnly(ref mgmtPanelOpen);
    }

    // ---------------- bug type legend ----------------
    void DrawBugLegend()
    {
        // Six categories in a fixed order; the array length drives both the row count and the
        // panel height.
        PeakCategory[] cats = { PeakCategory.Logic, PeakCategory.Concurrency, PeakCategory.Perf, PeakCategory.Infra, PeakCategory.Security, PeakCategory.AI };
        float w = 172f, rowH = 17f, x = 6f, y = TOP + 224f;
        // Header, rows and footer line: 18 + 6 × 17 + 16 = 136 px.
        float h = 18f + cats.Length * rowH + 16f;
        // The project's hot category gets its row highlighted and is named in the footer.
        PeakCategory hot = ProjectHotCat();

        Rect panel = new Rect(x, y, w, h);
        DrawRect(panel, new Color(0.06f, 0.07f, 0.11f, 0.82f));
        DrawOutline(panel, new Color(1f, 1f, 1f, 0.12f), 1f);
        DrawLabel(new Rect(x + 6f, y + 2f, w - 12f, 14f), "BUG TYPES · team cover", new Color(0.7f, 0.78f, 0.9f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);

        for (int i = 0; i < cats.Length; i++)
        {
            float ry = y + 16f + i * rowH;
            bool isHot = cats[i] == hot;
            // The hot row gets a 16%-alpha tint of its category colour plus a solid 2-px stripe at
            // the left edge.
            if (isHot)
            {
                Color hc = CatColor(hot);
                DrawRect(new Rect(x + 2f, ry + 1f, w - 4f, rowH - 2f), new Color(hc.r, hc.g, hc.b, 0.16f));
                DrawRect(new Rect(x + 2f, ry + 1f, 2f, rowH - 2f), hc);
            }
            DrawRect(new Rect(x + 7f, ry + 3f, 10f, 10f), CatColor(cats[i]));

            string role = RoleForCat(cats[i]);
            float cover = SkillCoverage(cats[i]);
            // Coverage of 1 or more is green, 0.3 up to 1 is amber, and anything below 0.3 is red.
            Color coverCol = cover >= 1f ? new Color(0.5f, 0.9f, 0.6f)
                           : cover >= 0.3f ? new Color(0.95f, 0.82f, 0.4f)
                           : new Color(0.95f, 0.5f, 0.45f);
            // Short forms keep long names inside the 56-px label column; other categories use
            // CatName.
            string label = cats[i] == PeakCategory.AI ? "AI"
                         : cats[i] == PeakCategory.Infra ? "Infra"
                         : cats[i] == PeakCategory.Concurrency ? "Concurr."
                         : cats[i] == PeakCategory.Perf ? "Perf."
                         : CatName(cats[i]);
            DrawLabel(new Rect(x + 22f, ry, 56f, rowH), label, isHot ? Color.white : new Color(0.86f, 0.88f, 0.92f), 11, isHot ? FontStyle.Bold : FontStyle.Normal, TextAnchor.MiddleLeft);
            DrawLabel(new Rect(x + 80f, ry, 28f, rowH), role, coverCol, 10, FontStyle.Bold, TextAnchor.MiddleLeft);

            Rect bar = new Rect(x + 108f, ry + 5f, 56f, 7f);
            DrawRect(bar, new Color(1f, 1f, 1f, 0.12f));
            // The bar is full at coverage 1.5, not 1, e.g. 0.75 fills half of the 56 px. Clamp01
            // stops it overflowing.
            DrawRect(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(cover / 1.5f), bar.height), coverCol);
        }

        // Footer wording for the hot category; Perf loses the trailing dot used in the rows.
        string hotName = hot == PeakCategory.AI ? "AI"
                       : hot == PeakCategory.Infra ? "Infra"
                       : hot == PeakCategory.Perf ? "Perf"
                       : hot == PeakCategory.Concurrency ? "Concurr."
                       : CatName(hot);
        // The multiplier is turned into a percentage, e.g. 1.25 prints "+25%". The line sits just
        // below the last row.
        DrawLabel(new Rect(x + 6f, y + 16f + cats.Length * rowH, w - 10f, 14f), "DOMAIN: +" + Mathf.RoundToInt((ProjectAttackMult() - 1f) * 100f) + "% " + hotName + " bugs", new Color(0.78f, 0.82f, 0.9f), 9, FontStyle.Bold, TextAnchor.MiddleLeft);
    }

    // ---------------- cash-flow tooltip ----------------
    void DrawIncomeTooltip()
    {
        float w = 268f, x = 292f, y = TOP + 2f;
        // Net result of the last sprint, e.g. 1000 revenue − 600 payroll − 150 power − 100 hosting
        // = +150.
        int net = lastRevenue - lastPayroll - lastElectricity - lastHosting;
        Rect r = new Rect(x, y, w, 108f);
        // The offset dark rectangle is drawn first so the panel covers it and it reads as a drop
        // shadow.
        DrawRect(new Rect(r.x + 4f, r.y + 5f, r.width, r.height), new Color(0f, 0f, 0f, 0.4f));
        DrawRect(r, new Color(0.07f, 0.08f, 0.13f, 0.99f));
        DrawOutline(r, new Color(1f, 1f, 1f, 0.08f), 1f);
        DrawLabel(new Rect(r.x + 8f, r.y + 4f, w - 16f, 14f), "LAST SPRINT — cash flow", new Color(0.75f, 0.85f, 0.96f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);

        // The revenue source label depends on the endless flag.
        string source = endless ? "contract deliveries + SLA" : "users x popularity";
        Color costCol = new Color(0.97f, 0.6f, 0.55f);
        DrawIncRow(r, 22f, "+ " + MnyAbs(lastRevenue), "revenue (" + source + ")", new Color(0.55f, 0.95f, 0.6f));
        DrawIncRow(r, 38f, "- " + MnyAbs(lastPayroll), "salaries (team + back-office)", costCol);
        DrawIncRow(r, 54f, "- " + MnyAbs(lastElectricity), "electricity (AI/GPU)", costCol);
        DrawIncRow(r, 70f, "- " + MnyAbs(lastHosting), "hosting / servers", costCol);
        // The sign is chosen here and MnyAbs gets the magnitude, e.g. net −250 prints "= -"
        // followed by MnyAbs(250). The colour turns red only below zero.
        DrawIncRow(r, 88f, "= " + (net >= 0 ? "+" : "-") + MnyAbs(Mathf.Abs(net)), "net per sprint", net >= 0 ? new Color(0.6f, 0.95f, 0.65f) : new Color(0.97f, 0.5f, 0.45f));
    }

    /// <summary>
    /// Offsets are relative to the tooltip rect. The value takes a 70-px column and the description
    /// starts 80 px in.
    /// </summary>
    void DrawIncRow(Rect r, float oy, string val, string label, Color c)
    {
        DrawLabel(new Rect(r.x + 8f, r.y + oy, 70f, 14f), val, c, 12, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(r.x + 80f, r.y + oy, r.width - 88f, 14f), label, new Color(0.72f, 0.76f, 0.85f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
    }

    float ActiveRowH(Contract c)
    {
        // 36 px of header and bar, 13 px per task line with at least one line reserved, plus 6 px
        // padding. Three tasks give 81 and no tasks give 55. The task lines drawn at row.y + 32 +
        // i × 13 and the board's height estimate both depend on this.
        return 36 + Mathf.Max(1, c.tasks.Count) * 13 + 6;
    }

    // ---------------- backlog / contracts button ----------------
    void DrawOpenTasksButton()
    {
        // Hidden outside play, after game over or a win, while the backlog is already open, and
        // during the pre-sprint phase.
        if (app != AppState.Playing || gameOver || won || backlogOpen || phase == Phase.PreSprint) return;

        Rect r = new Rect(viewWidth / 2f - 130f, viewHeight - BOTTOM - 32f, 260f, 26f);
        DrawRect(r, new Color(0.12f, 0.16f, 0.22f, 0.9f));
        DrawOutline(r, new Color(0.4f, 0.7f, 0.95f, 0.7f), 1f);
        if (GUI.Button(r, (endless ? "Open contracts" : "Open backlog") + "  (pauses) [B]"))
        {
            // Other overlays close first, and the board scroll resets to the top on every open.
            CloseOverlays();
            backlogOpen = true;
            boardScroll = Vector2.zero;
        }
    }

    // ---------------- change request dialog ----------------
    void DrawChangeRequest()
    {
        // With no pending request, crRect is parked as a zero-size rect at −1,−1, so no rectangle
        // from an earlier dialog is kept.
        if (crContract == null || app != AppState.Playing || gameOver || won)
        {
            crRect = new Rect(-1f, -1f, 0f, 0f);
            return;
        }

        float w = 440f, h = 124f;
        Rect r = new Rect((viewWidth - w) / 2f, TOP + 36f, w, h);
        crRect = r;
        // Swings between 0 and 1 at 5 rad/s, so the outline alpha pulses between 0.7 and 1.0.
        float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 5f);

        DrawRect(new Rect(r.x + 5f, r.y + 6f, r.width, r.height), new Color(0f, 0f, 0f, 0.4f));
        DrawRect(r, new Color(0.12f, 0.1f, 0.08f, 0.98f));
        DrawRect(new Rect(r.x, r.y, r.width, 4f), new Color(0.97f, 0.6f, 0.25f));
        DrawOutline(r, new Color(1f, 0.7f, 0.3f, 0.7f + 0.3f * pulse), 2f);

        DrawLabel(new Rect(r.x + 14f, r.y + 8f, w - 28f, 20f), "CHANGE REQUEST — " + crContract.client, new Color(1f, 0.85f, 0.5f), 15, FontStyle.Bold, TextAnchor.MiddleLeft);
        // The "CR: " prefix is removed from the task name for display.
        DrawLabel(new Rect(r.x + 14f, r.y + 30f, w - 28f, 18f), "On \"" + crContract.name + "\" they want: " + crNewTask.name.Replace("CR: ", ""), Color.white, 13, FontStyle.Bold, TextAnchor.MiddleLeft);
        // The shown payment is the task effort × 4, rounded, e.g. effort 12.5 shows +$50.
        DrawLabel(new Rect(r.x + 14f, r.y + 50f, w - 28f, 16f), "Squeeze in: +work, +$" + Mathf.RoundToInt(crNewTask.effort * 4f) + ", +1 sprint deadline, but CRUNCH (-mood).", new Color(0.7f, 0.9f, 0.75f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
        // CeilToInt makes a remaining 0.2 s still read "1s".
        DrawLabel(new Rect(r.x + 14f, r.y + 64f, w - 28f, 16f), "Decline: no extra work; client annoyed. auto-declines in " + Mathf.CeilToInt(crTimer) + "s", new Color(0.95f, 0.75f, 0.6f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);

        // The dialog is redrawn every frame while crContract is set; these buttons hand the choice
        // to AcceptChange or DeclineChange.
        if (GUI.Button(new Rect(r.x + 14f, r.yMax - 38f, 200f, 28f), "Squeeze into the sprint")) AcceptChange();
        if (GUI.Button(new Rect(r.x + 226f, r.yMax - 38f, 200f, 28f), "Decline")) DeclineChange();
    }

    // ---------------- contracts board ----------------
    void DrawContractsBoard()
    {
        float w = 700f, headerH = 52f, footerH = 40f;
        float y = TOP + 10f;
        // Vertical space left below the panel top after the bottom bar and an 84-px margin.
        float maxH = viewHeight - BOTTOM - 84f - y;

        // This estimate has to follow the layout below. The 44 covers the internal row (26) plus
        // the in-progress header (18). Then come 20 for the "none" note, each active row plus 4,
        // 20 for the available header, and 54 per offered contract plus 4.
        float contentH = 44f;
        if (activeContracts.Count == 0) contentH += 20f;
        foreach (Contract c in activeContracts) contentH += ActiveRowH(c) + 4f;
        contentH += 20f;
        contentH += contractBoard.Count * 54 + 4;

        // The scroll view is at least 80 px tall and at most what fits between header and footer.
        // Taller content scrolls instead of growing the panel.
        float viewH = Mathf.Clamp(contentH, 80f, maxH - headerH - footerH);
        float h = headerH + viewH + footerH;
        Rect panel = new Rect((viewWidth - w) / 2f, y, w, h);
        // backlogRect is set to the whole panel each frame the board is drawn.
        backlogRect = panel;

        DrawRect(new Rect(panel.x + 5f, panel.y + 6f, panel.width, panel.height), new Color(0f, 0f, 0f, 0.4f));
        DrawRect(panel, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(panel.x, panel.y, panel.width, 4f), new Color(0.4f, 0.85f, 0.95f));
        DrawOutline(panel, new Color(1f, 1f, 1f, 0.08f), 1f);
        DrawLabel(new Rect(panel.x + 16f, panel.y + 7f, panel.width - 32f, 22f), "CONTRACTS BOARD — Sprint " + wave, new Color(0.8f, 0.92f, 1f), 16, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(panel.x + 16f, panel.y + 30f, panel.width - 230f, 16f), "Budget $" + money + "   ·   delivered " + contractsDone + "   ·   rating " + Mathf.RoundToInt(popularity) + "%   ·   server cap " + serverCapacity, new Color(0.78f, 0.82f, 0.9f), 12, FontStyle.Normal, TextAnchor.MiddleLeft);

        if (!HasStartup())
        {
            if (GUI.Button(new Rect(panel.xMax - 212f, panel.y + 26f, 196f, 22f), "★ Build your own product"))
            {
                // Returns right away, before the scroll view opens, so no EndScrollView is needed
                // and the rest of the board is skipped this frame.
                StartStartup();
                return;
            }
        }
        else
        {
            DrawLabel(new Rect(panel.xMax - 212f, panel.y + 28f, 196f, 18f), "★ Own startup in development", new Color(0.7f, 0.95f, 0.8f), 11, FontStyle.Bold, TextAnchor.MiddleRight);
        }

        Rect viewRect = new Rect(panel.x + 6f, panel.y + headerH, w - 12f, viewH);
        // When content is taller than the view, 16 px of width are taken off for the vertical
        // scrollbar.
        Rect content = new Rect(0f, 0f, w - 12f - (contentH > viewH ? 16 : 0), contentH);
        // TouchScroll gets the view, the scroll position by ref and the content height before
        // IMGUI's own scroll view begins.
        TouchScroll(viewRect, ref boardScroll, content.height);
        boardScroll = GUI.BeginScrollView(viewRect, boardScroll, content);
        float cw = content.width;
        float cy = 0f;

        // internal work
        DrawLabel(new Rect(10f, cy, 130f, 22f), "INTERNAL:", new Color(0.85f, 0.82f, 0.6f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
        // Refactoring is enabled only when no debt job is running and tech debt exceeds 5.
        GUI.enabled = !HasInternal("debt") && techDebt > 5f;
        if (GUI.Button(new Rect(96f, cy, 150f, 22f), "Refactor tech-debt"))
        {
            // Leaving early still re-enables GUI and closes the scroll view, keeping
            // BeginScrollView/EndScrollView balanced.
            GUI.enabled = true;
            StartInternal("debt");
            GUI.EndScrollView();
            return;
        }
        // The docs button is greyed while a docs job runs or once docs are owned, and its label
        // then changes to "Docs: done".
        GUI.enabled = !HasInternal("docs") && !docsOwned;
        if (GUI.Button(new Rect(252f, cy, 130f, 22f), docsOwned ? "Docs: done" : "Write documentation"))
        {
            GUI.enabled = true;
            StartInternal("docs");
            GUI.EndScrollView();
            return;
        }
        // Re-enabled so the controls that follow are not drawn greyed out.
        GUI.enabled = true;
        cy += 26f;

        // in progress
        DrawLabel(new Rect(10f, cy, cw - 20f, 16f), "IN PROGRESS — team builds these (shares dev capacity, deadline ticks):", new Color(0.7f, 0.9f, 0.7f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
        cy += 18f;
        if (activeContracts.Count == 0)
        {
            DrawLabel(new Rect(16f, cy, cw - 32f, 16f), "— none. Accept a contract below.", new Color(0.6f, 0.62f, 0.7f), 11, FontStyle.Italic, TextAnchor.MiddleLeft);
            cy += 20f;
        }
        foreach (Contract c in activeContracts)
        {
            float rowH = ActiveRowH(c);
            Rect row = new Rect(8f, cy, cw - 16f, rowH);
            // A deployed contract collapses to one glowing green banner but keeps its full
            // ActiveRowH height, so the layout still matches the height estimate.
            if (c.deployed)
            {
                float glow = 0.5f + 0.5f * Mathf.Sin(Time.time * 8f);
                DrawRect(row, new Color(0.12f, 0.25f, 0.16f, 0.95f));
                DrawOutline(row, new Color(0.4f, 0.95f, 0.5f, 0.5f + 0.5f * glow), 2f);
                DrawLabel(new Rect(row.x + 8f, row.y, row.width - 16f, rowH), "DELIVERED — " + c.name + "  (100%)", new Color(0.55f, 1f, 0.65f), 14, FontStyle.Bold, TextAnchor.MiddleLeft);
                DrawLabel(new Rect(row.x + 8f, row.y, row.width - 16f, rowH), "deploying…", new Color(0.6f, 0.95f, 0.7f), 12, FontStyle.Bold, TextAnchor.MiddleRight);
                cy += rowH + 4f;
                continue;
            }

            DrawRect(row, new Color(0.13f, 0.17f, 0.2f, 0.95f));
            DrawOutline(row, new Color(0.4f, 0.6f, 0.7f, 0.5f), 1f);
            float frac = ContractFrac(c);
            bool canDeploy = CanDeploy(c);
            // A non-empty internalEffect marks internal work, which has no client or reward in its
            // title.
            bool isInternal = c.internalEffect != "";

            // Startups get a star and show the client but no reward. Internal work shows only its
            // name. Client contracts show the client and the reward.
            string title = (c.isStartup ? "★ " : "") + c.name + (isInternal ? "" : "  ·  " + c.client + (c.isStartup ? "" : "   $" + c.reward));
            Color titleCol = c.isStartup ? new Color(0.75f, 0.95f, 0.8f) : isInternal ? new Color(0.9f, 0.86f, 0.6f) : Color.white;
            DrawLabel(new Rect(row.x + 8f, row.y + 3f, row.width - 16f, 15f), title, titleCol, 13, FontStyle.Bold, TextAnchor.MiddleLeft);
            if (c.isStartup)
            {
                DrawLabel(new Rect(row.x + 8f, row.y + 3f, row.width - 16f, 15f), "R&D · pitch on deploy", new Color(0.7f, 0.9f, 0.95f), 12, FontStyle.Bold, TextAnchor.MiddleRight);
            }
            else if (isInternal)
            {
                DrawLabel(new Rect(row.x + 8f, row.y + 3f, row.width - 16f, 15f), "internal work", new Color(0.85f, 0.82f, 0.6f), 12, FontStyle.Bold, TextAnchor.MiddleRight);
            }
            else
            {
                string status = canDeploy ? (cloudFailover ? "deploy on Cloud" : "deploy on Server") : DeployBlock(c);
                // A deadline of 1 sprint or less turns red even when the contract is deployable.
                Color statusCol = c.deadline <= 1 ? new Color(0.97f, 0.4f, 0.35f)
                                : canDeploy ? new Color(0.6f, 0.92f, 0.7f)
                                : new Color(0.97f, 0.7f, 0.4f);
                DrawLabel(new Rect(row.x + 8f, row.y + 3f, row.width - 16f, 15f), "deadline " + c.deadline + " spr · " + status, statusCol, 12, FontStyle.Bold, TextAnchor.MiddleRight);
            }

            // The bar stops 60 px short of the row so the percentage label fits at the right.
            Rect bar = new Rect(row.x + 8f, row.y + 20f, row.width - 60f, 7f);
            DrawRect(bar, new Color(1f, 1f, 1f, 0.1f));
            DrawRect(new Rect(bar.x, bar.y, bar.width * frac, bar.height), frac >= 1f ? new Color(0.4f, 0.95f, 0.5f) : new Color(0.5f, 0.8f, 1f));
            DrawLabel(new Rect(row.xMax - 48f, row.y + 16f, 42f, 14f), Mathf.RoundToInt(frac * 100f) + "%", new Color(0.8f, 0.92f, 0.85f), 11, FontStyle.Bold, TextAnchor.MiddleRight);

            for (int i = 0; i < c.tasks.Count; i++)
            {
                CTask task = c.tasks[i];
                // Clamped so overworked tasks never draw past their bar.
                float taskFrac = Mathf.Clamp01(task.progress / task.effort);
                bool staffed = RoleAvailable(task.requires);
                float ty = row.y + 32f + i * 13;
                // Done is tested before staffing, so a finished task shows [x] even if its role is
                // no longer available. An unfinished task whose role RoleAvailable rejects is
                // shown as BLOCKED with a hire prompt.
                bool done = task.progress >= task.effort;
                string line = (done ? "[x] " : staffed ? "[ ] " : "[BLOCKED] ") + task.name + " (" + task.requires + (staffed ? "" : " — hire!") + ")";
                Color lineCol = done ? new Color(0.55f, 0.9f, 0.6f) : staffed ? new Color(0.78f, 0.82f, 0.9f) : new Color(0.97f, 0.6f, 0.4f);
                DrawLabel(new Rect(row.x + 12f, ty, 240f, 12f), line, lineCol, 11, FontStyle.Normal, TextAnchor.MiddleLeft);
                Rect tbar = new Rect(row.x + 256f, ty + 2f, row.width - 306f, 7f);
                DrawRect(tbar, new Color(1f, 1f, 1f, 0.08f));
                DrawRect(new Rect(tbar.x, tbar.y, tbar.width * taskFrac, tbar.height), done ? new Color(0.4f, 0.9f, 0.5f) : new Color(0.5f, 0.78f, 1f));
            }
            cy += rowH + 4f;
        }

        // available contracts
        int leads = LeadCount();
        DrawLabel(new Rect(10f, cy, cw - 20f, 16f), "AVAILABLE — rating " + Mathf.RoundToInt(popularity) + "% brings " + leads + " lead" + (leads == 1 ? "" : "s") + "/sprint (build your reputation for more):", new Color(0.9f, 0.85f, 0.6f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
        cy += 18f;
        foreach (Contract c in contractBoard)
        {
            Rect row = new Rect(8f, cy, cw - 16f, 50f);
            DrawRect(row, new Color(0.11f, 0.12f, 0.17f, 0.95f));
            DrawOutline(row, new Color(0.5f, 0.5f, 0.6f, 0.4f), 1f);
            if (GUI.Button(new Rect(row.x + 8f, row.y + 11f, 92f, 28f), "Sign $" + c.reward))
            {
                // Iteration over contractBoard stops right after signing. The scroll view is
                // closed and the rest of this frame's board is left undrawn.
                AcceptContract(c);
                GUI.EndScrollView();
                return;
            }
            DrawLabel(new Rect(row.x + 110f, row.y + 3f, row.width - 120f, 15f), c.name + "  ·  " + c.client + "   (happy client may sign SLA +$" + c.slaRevenue + "/spr)", Color.white, 13, FontStyle.Bold, TextAnchor.MiddleLeft);
            string taskList = "";
            // Task names joined with commas, with no separator before the first one.
            foreach (CTask task in c.tasks)
                taskList = taskList + (taskList == "" ? "" : ", ") + task.name;
            DrawLabel(new Rect(row.x + 110f, row.y + 19f, row.width - 120f, 14f), "Tasks: " + taskList, new Color(0.72f, 0.78f, 0.88f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
            // The colour swatch shows the bug category the contract brings.
            DrawRect(new Rect(row.x + 110f, row.y + 35f, 10f, 10f), CatColor(c.attack.cat));
            DrawLabel(new Rect(row.x + 124f, row.y + 33f, row.width - 132f, 14f), CatName(c.attack.cat) + " bugs · deadline " + c.deadline + " spr · needs " + c.cpuNeed + " vCPU · " + c.ramNeed + " GB RAM · penalty $" + c.penalty, new Color(0.75f, 0.8f, 0.9f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
            cy += 54f;
        }
        // Closes the scroll view opened above on the normal path.
        GUI.EndScrollView();

        // The close button sits in the footer, outside the scroll view, so it stays fixed while
        // the content scrolls.
        if (GUI.Button(new Rect(panel.xMax - 138f, panel.yMax - 34f, 122f, 28f), "Close board"))
            backlogOpen = false;
    }
}
