/*
 * Draws the in-game management overlays with Unity's immediate-mode GUI: a quality-practice panel,
 * a benefits panel, shared-layout marketing and sales channel panels, a departments box, and a
 * right-side status panel showing projected per-sprint net and server load. The panel methods run
 * on each GUI pass, and the four popup panels return early unless their open flag is set and the
 * app is Playing. Rows are laid out from parallel arrays indexed by the same i. Clicks change
 * shared state directly: bitmasks, money, tower mood, team counters and open flags. Team counts
 * are then rederived from the masks through CourseCount.
 */
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour
{
    void DrawQualityPanel()
    {
        // The popup is redrawn on every GUI pass, so clearing qualityPanelOpen with the x button
        // hides it from the next pass on.
        if (!qualityPanelOpen || app != AppState.Playing) return;
        Color accent = new Color(0.45f, 0.82f, 0.95f);
        int n = PracName.Length;
        // Height is 60 px of header, 46 px per practice row and a footer strip; for example, 4
        // practices give 104 + 184 = 288 px.
        float pw = 712f, ph = 104 + n * 46;
        // The panel is centred, but py is clamped to at least TOP + 12, so a tall panel starts
        // below the top bar instead of sliding under it.
        float px = (viewWidth - pw) / 2, py = Mathf.Max(TOP + 12, (viewHeight - ph) / 2);
        Rect panel = new Rect(px, py, pw, ph);
        // Draw order matters because later rects paint over earlier ones: a full-screen dim, a
        // shadow offset by (6, 8), the opaque body, a 2 px top highlight, then the outline.
        DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0, 0, 0, 0.5f));
        DrawRect(new Rect(px + 6, py + 8, pw, ph), new Color(0, 0, 0, 0.45f));
        DrawRect(panel, new Color(0.07f, 0.08f, 0.13f, 0.99f));
        DrawRect(new Rect(px, py, pw, 2), new Color(1, 1, 1, 0.1f));
        DrawOutline(panel, new Color(1, 1, 1, 0.08f));
        DrawLabel(new Rect(px + 16, py + 9, pw - 60, 24), "QUALITY / TESTS — engineering hygiene", Color.white, 17, FontStyle.Bold);
        DrawLabel(new Rect(px + 16, py + 33, pw - 32, 16), "Each practice needs its specialist & is worked like a task. It kills a bug category — but coverage rots, so repeat it.", new Color(0.68f, 0.73f, 0.85f), 11);
        // Velocity is read once per pass and reused for every row's sprint estimate.
        float velocity = TeamVelocity();
        if (GUI.Button(new Rect(panel.xMax - 30, py + 8, 22, 22), "x")) qualityPanelOpen = false;
        for (int i = 0; i < n; i++)
        {
            // PracCat, PracRole, PracName and PracDesc are parallel arrays indexed by practice. A
            // negative category gets a neutral grey, no coverage bar and the "fewer bugs
            // everywhere" text.
            int c = PracCat[i];
            string role = PracRole[i];
            bool has = RoleAvailable(role);
            bool sched = PracScheduled(i);
            float cov = c >= 0 ? qaCov[c] : 0f;
            Color cc = c >= 0 ? CatColor((PeakCategory)c) : new Color(0.7f, 0.75f, 0.85f);
            float ry = py + 60 + i * 46;
            Rect row = new Rect(px + 12, ry, pw - 24, 42);
            DrawRect(row, sched ? new Color(0.2f, 0.4f, 0.5f, 0.4f) : new Color(1, 1, 1, 0.04f));
            DrawOutline(row, sched ? new Color(0.45f, 0.85f, 0.95f, 0.7f) : new Color(cc.r, cc.g, cc.b, 0.35f));
            DrawRect(new Rect(row.x, ry, 4, 42), cc);
            DrawLabel(new Rect(row.x + 14, ry + 3, 296, 17), PracName[i], Color.white, 13, FontStyle.Bold);
            DrawLabel(new Rect(row.x + 14, ry + 21, 300, 14), PracDesc[i], new Color(0.7f, 0.78f, 0.9f), 10);
            Rect barR = new Rect(row.x + 322, ry + 7, 150, 9);
            DrawRect(barR, new Color(0, 0, 0, 0.5f));
            // The bar is full at 90% coverage; for example, cov 45 fills half of the 150 px width.
            if (c >= 0) DrawRect(new Rect(barR.x, barR.y, barR.width * Mathf.Clamp01(cov / 90f), barR.height), cc);
            // The shown reduction is 70% of coverage, rounded; for example, cov 60 reads "~42%
            // fewer".
            string eff = c >= 0 ? "~" + Mathf.RoundToInt(cov * 0.7f) + "% fewer " + CatName((PeakCategory)c) + " bugs" : "fewer bugs everywhere + bus factor";
            DrawLabel(new Rect(row.x + 322, ry + 18, 250, 14), (c >= 0 ? "cover " + cov.ToString("0") + "%  ·  " : "") + eff, new Color(0.72f, 0.86f, 0.95f), 10);
            // workload: how many sprints this practice would take
            int sprints = velocity <= 0.01f ? 0 : Mathf.Max(1, Mathf.CeilToInt(PracEffort(i) / velocity));
            // The text is green when the required role is available and red when it is not.
            DrawLabel(new Rect(row.x + 322, ry + 30, 250, 12), "needs " + RoleName(role) + "  ·  ~" + (sprints == 0 ? "no devs!" : sprints + " sprint" + (sprints > 1 ? "s" : "")), has ? new Color(0.6f, 0.85f, 0.7f) : new Color(0.95f, 0.6f, 0.55f), 10, FontStyle.Bold);
            Rect act = new Rect(row.xMax - 104, ry + 8, 94, 26);
            // The action slot is checked in priority order: scheduled, then missing specialist,
            // then the button. Each early continue means StartPractice is reachable only for an
            // unscheduled practice whose role is available.
            if (sched) { DrawLabel(act, "ON THE BOARD", new Color(0.55f, 0.9f, 0.95f), 11, FontStyle.Bold, TextAnchor.MiddleCenter); continue; }
            if (!has) { DrawLabel(act, "hire " + role, new Color(0.95f, 0.62f, 0.55f), 12, FontStyle.Bold, TextAnchor.MiddleCenter); continue; }
            // The label shows PracGain rounded to a whole percent.
            if (GUI.Button(act, "+" + Mathf.RoundToInt(PracGain(i)) + "% cover")) StartPractice(i);
        }
        DrawLabel(new Rect(px + 16, panel.yMax - 22, pw - 32, 16), "Scheduling adds a task your idle devs work this sprint. No specialist = no progress. Tests rot ~3%/sprint as you ship.", new Color(0.66f, 0.7f, 0.8f), 11);
    }

    // ---------------- Benefits (employee welfare) panel ----------------
    void DrawBenefitsPanel()
    {
        if (!benefitsPanelOpen || app != AppState.Playing) return;
        Color accent = new Color(0.5f, 0.85f, 0.6f);
        int n = BenefitName.Length;
        // Rows here are 44 px each, under the same 60 px header offset as the quality panel.
        float pw = 560f, ph = 92 + n * 44;
        float px = (viewWidth - pw) / 2, py = Mathf.Max(TOP + 16, (viewHeight - ph) / 2);
        Rect panel = new Rect(px, py, pw, ph);
        DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0, 0, 0, 0.5f));
        DrawRect(new Rect(px + 6, py + 8, pw, ph), new Color(0, 0, 0, 0.45f));
        DrawRect(panel, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(px, py, pw, 2), new Color(1, 1, 1, 0.1f));
        DrawOutline(panel, new Color(1, 1, 1, 0.08f));
        DrawLabel(new Rect(px + 16, py + 9, pw - 60, 24), "EMPLOYEE BENEFITS", Color.white, 17, FontStyle.Bold);
        DrawLabel(new Rect(px + 16, py + 33, pw - 32, 16), "Each perk lifts morale every sprint (happier devs fight & build faster) but adds to payroll.", new Color(0.68f, 0.73f, 0.85f), 11);
        if (GUI.Button(new Rect(panel.xMax - 30, py + 8, 22, 22), "x")) benefitsPanelOpen = false;
        for (int i = 0; i < n; i++)
        {
            // Benefit i is active when bit i of benefitsMask is set.
            bool on = (benefitsMask & (1 << i)) != 0;
            float ry = py + 60 + i * 44;
            Rect row = new Rect(px + 12, ry, pw - 24, 40);
            DrawRect(row, on ? new Color(0.2f, 0.45f, 0.3f, 0.4f) : new Color(1, 1, 1, 0.04f));
            DrawOutline(row, on ? new Color(0.5f, 0.9f, 0.6f, 0.7f) : new Color(accent.r, accent.g, accent.b, 0.3f));
            DrawRect(new Rect(row.x, ry, 4, 40), accent);
            DrawLabel(new Rect(row.x + 14, ry + 4, 360, 18), BenefitName[i], on ? new Color(0.82f, 1f, 0.86f) : Color.white, 13, FontStyle.Bold);
            // The per-sprint figure is BenefitCost / 4, using integer division, passed through
            // Dom. The purchase button below charges the full BenefitCost through Dom.
            DrawLabel(new Rect(row.x + 14, ry + 22, 380, 15), BenefitDesc[i] + "  ·  " + FormatMoney(Dom(BenefitCost[i] / 4)) + "/spr", new Color(0.7f, 0.78f, 0.9f), 11);
            Rect br = new Rect(row.xMax - 96, ry + 7, 86, 26);
            int cost = Dom(BenefitCost[i]);
            if (on) DrawLabel(br, "ACTIVE", new Color(0.55f, 0.95f, 0.62f), 13, FontStyle.Bold, TextAnchor.MiddleCenter);
            else
            {
                // Setting GUI.enabled greys out the button when money is below cost. It is reset
                // to true after the button so that later controls stay clickable.
                GUI.enabled = money >= cost;
                if (GUI.Button(br, FormatMoney(cost)))
                {
                    // The purchase deducts the price, sets the bit, and rederives benefitsTeam
                    // from the whole mask. It also gives every tower 3 mood, capped at 100. No
                    // control here clears a bit, so an active benefit only shows ACTIVE.
                    money -= cost;
                    benefitsMask |= (1 << i);
                    benefitsTeam = CourseCount(benefitsMask);
                    foreach (Tower t in towers) t.mood = Mathf.Min(100f, t.mood + 3f);
                    SetToast("Added benefit: " + BenefitName[i] + " — morale will recover gradually over the next sprints (not an instant fix).");
                }
                GUI.enabled = true;
            }
        }
    }

    // ---------------- marketing / sales ----------------
    void DrawChannelPanel(bool open, string title, string sub, string[] names, string[] descs, int[] costs, ref int mask, System.Action close, Color accent)
    {
        // Marketing and sales both use this layout. Because mask is passed by ref, toggles write
        // straight to the caller's field, and close is a callback that clears the caller's open
        // flag.
        int n = names.Length;
        // Width is 600 px with 44 px rows, so n channels give a height of 96 + 44n.
        float pw = 600f, ph = 96 + n * 44;
        float px = (viewWidth - pw) / 2, py = Mathf.Max(TOP + 16, (viewHeight - ph) / 2);
        Rect panel = new Rect(px, py, pw, ph);
        DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0, 0, 0, 0.5f));
        DrawRect(new Rect(px + 6, py + 8, pw, ph), new Color(0, 0, 0, 0.45f));
        DrawRect(panel, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(px, py, pw, 2), new Color(1, 1, 1, 0.1f));
        DrawOutline(panel, new Color(1, 1, 1, 0.08f));
        DrawLabel(new Rect(px + 16, py + 9, pw - 60, 24), title, Color.white, 17, FontStyle.Bold);
        DrawLabel(new Rect(px + 16, py + 33, pw - 32, 16), sub, new Color(0.68f, 0.73f, 0.85f), 11);
        if (GUI.Button(new Rect(panel.xMax - 30, py + 8, 22, 22), "x")) close();
        for (int i = 0; i < n; i++)
        {
            bool on = (mask & (1 << i)) != 0;
            float ry = py + 60 + i * 44;
            Rect row = new Rect(px + 12, ry, pw - 24, 40);
            DrawRect(row, on ? new Color(0.2f, 0.4f, 0.5f, 0.4f) : new Color(1, 1, 1, 0.04f));
            DrawOutline(row, on ? accent : new Color(accent.r, accent.g, accent.b, 0.3f));
            DrawRect(new Rect(row.x, ry, 4, 40), accent);
            DrawLabel(new Rect(row.x + 14, ry + 4, 420, 18), names[i], on ? new Color(0.82f, 0.95f, 1f) : Color.white, 13, FontStyle.Bold);
            // The suffix shows the full costs[i] through Dom as a per-sprint price; nothing is
            // charged here.
            DrawLabel(new Rect(row.x + 14, ry + 22, 460, 15), descs[i] + "  ·  " + FormatMoney(Dom(costs[i])) + "/spr", new Color(0.7f, 0.78f, 0.9f), 11);
            // XOR flips bit i, so each click toggles the channel. The toast reads the bit after
            // the flip to say ON or off.
            if (GUI.Button(new Rect(row.xMax - 100, ry + 7, 90, 26), on ? "Disable" : "Enable")) { mask = mask ^ (1 << i); SetToast(title + ": " + names[i] + ((mask & (1 << i)) != 0 ? " ON" : " off")); }
        }
    }
    /// <summary>
    /// marketingTeam is rederived from the mask after drawing, on every pass the panel is open, so
    /// a toggle counts in the same frame.
    /// </summary>
    void DrawMarketingPanel() { if (!marketingPanelOpen || app != AppState.Playing) return; DrawChannelPanel(true, "MARKETING STRATEGY", "Pick channels — each draws users/popularity its own way, with an ongoing per-sprint cost.", MktName, MktDesc, MktCost, ref marketingMask, () => marketingPanelOpen = false, new Color(0.5f, 0.78f, 0.95f)); marketingTeam = CourseCount(marketingMask); }
    /// <summary>
    /// salesTeam is rederived from salesMask after drawing, on every pass the panel is open.
    /// </summary>
    void DrawSalesPanel() { if (!salesPanelOpen || app != AppState.Playing) return; DrawChannelPanel(true, "SALES STRATEGY", "Hire sales methods — each converts users differently (per-sprint cost). Enterprise needs SOCKS2/ISO-ish.", SalName, SalDesc, SalCost, ref salesMask, () => salesPanelOpen = false, new Color(0.55f, 0.9f, 0.7f)); salesTeam = CourseCount(salesMask); }


    // Left-side departments panel: managed depts with adjust buttons.
    void DrawDepartments()
    {
        // A running perk timer alone is enough to show the box, even with all team counters at
        // zero.
        bool perk = perkTimer > 0f;
        if (nightShift == 0 && outsourceTeam == 0 && benefitsTeam == 0 && legalTeam == 0 && !perk) return;
        Event ev = Event.current;
        float x = 10f, w = 178f, rowH = 19f;
        // The box height follows the visible lines: 8 px of padding plus 19 px each. For example,
        // night shift and legal alone give 46 px.
        int lines = (nightShift > 0 ? 1 : 0) + (outsourceTeam > 0 ? 1 : 0) + (benefitsTeam > 0 ? 1 : 0) + (legalTeam > 0 ? 1 : 0) + (perk ? 1 : 0);
        Rect box = new Rect(x, TOP + 120, w, 8 + lines * rowH);
        DrawRect(box, new Color(0.07f, 0.08f, 0.12f, 0.92f));
        DrawOutline(box, new Color(1, 1, 1, 0.08f));
        float ly = box.y + 4;
        // Each counter is passed by ref, so DeptLine's x button decrements that field directly. ly
        // advances only for lines that are drawn.
        if (nightShift > 0) { DeptLine(new Rect(x + 6, ly, w - 12, rowH), "Night-shift x" + nightShift, new Color(0.7f, 0.75f, 0.97f), ref nightShift, ev); ly += rowH; }
        if (outsourceTeam > 0) { DeptLine(new Rect(x + 6, ly, w - 12, rowH), "Outsourcing x" + outsourceTeam, new Color(0.92f, 0.82f, 0.5f), ref outsourceTeam, ev); ly += rowH; }
        if (benefitsTeam > 0) { DeptLine(new Rect(x + 6, ly, w - 12, rowH), "Benefits x" + benefitsTeam, new Color(1f, 0.78f, 0.85f), ref benefitsTeam, ev); ly += rowH; }
        if (legalTeam > 0) { DeptLine(new Rect(x + 6, ly, w - 12, rowH), "Legal x" + legalTeam, new Color(0.7f, 0.85f, 0.95f), ref legalTeam, ev); ly += rowH; }
        // The perk line has no button. Its seconds are rounded up, so 0.2 s shows as 1s.
        if (perk) DrawLabel(new Rect(x + 6, ly, w - 12, rowH), "Perk active " + Mathf.CeilToInt(perkTimer) + "s", new Color(1f, 0.85f, 0.4f), 12, FontStyle.Bold);
    }
    void DeptLine(Rect r, string label, Color c, ref int count, Event ev)
    {
        DrawLabel(new Rect(r.x, r.y, r.width - 26, r.height), label, c, 12, FontStyle.Bold);
        // Each click removes one unit, never going below zero.
        if (GUI.Button(new Rect(r.xMax - 22, r.y + 1, 20, r.height - 2), "x")) count = Mathf.Max(0, count - 1);
    }

    // ---------------- status panel ----------------
    int ProjectedNet()
    {
        // Per-head fees (13 per night shift, 18 per outsourcing and legal unit) are summed with
        // overtime and shift premium before Dom is applied once. Payroll, marketing, sales and
        // benefit pay are added as their methods return them.
        int wages = TotalPayroll() + MarketingCost() + SalesCost() + BenefitsPay()
                  + Dom(nightShift * 13 + outsourceTeam * 18 + legalTeam * 18 + OvertimePay() + ShiftPremium());
        // Upkeep is power draw scaled by electricityMult and rounded, plus 2 per compute unit, all
        // passed through Dom.
        int upkeep = Dom(Mathf.RoundToInt(PowerDraw() * electricityMult) + computeCapacity * 2);
        // Hosting is charged only after launch or in endless mode.
        int hosting = (launched || endless) ? HostingCost() : 0;
        int rev = 0;
        // Endless revenue is every live contract's SLA revenue plus users × REV_PER_USER × a
        // popularity factor. The factor runs from 0.6 at 0 popularity to 1.4 at 100; for example,
        // popularity 50 gives 1.0.
        if (endless) { foreach (Contract c in liveContracts) rev += c.slaRevenue; rev += Mathf.RoundToInt(users * REV_PER_USER * (0.6f + popularity / 100f * 0.8f)); }
        else if (launched) rev = Funded()
            ? Mathf.RoundToInt(GrantBase() * Mathf.Max(0f, popPct) / 100f * GrantDelivery())
            : Dom(Mathf.RoundToInt(users * REV_PER_USER * (0.6f + popularity / 100f * 0.8f)));
        // Before launch outside endless mode, rev stays 0 and net is minus all costs. After
        // launch, a funded project earns GrantBase scaled by popPct (negatives clamped to 0) and
        // GrantDelivery; otherwise user revenue goes through Dom.
        return rev - wages - upkeep - hosting;
    }
    void DrawStatusPanel()
    {
        // The panel is anchored to the right edge with a 6 px margin and sits 6 px below TOP.
        float w = 152, left = viewWidth - w - 6, y = TOP + 6;
        int rows = endless ? 6 : 5;
        // Height is a 26 px header, 26 px per row, 124 px for the load section and 20 px spare.
        // Endless mode counts one more row for its second contract line.
        Rect box = new Rect(left, y, w, 26 + rows * 26 + 124 + 20);
        DrawRect(box, new Color(0.06f, 0.07f, 0.11f, 0.9f));
        DrawOutline(box, new Color(1, 1, 1, 0.12f));
        DrawLabel(new Rect(left + 6, y + 3, w - 12, 14), endless ? "COMPANY STATUS" : "PROJECT STATUS", new Color(0.72f, 0.78f, 0.9f), 11, FontStyle.Bold);
        float ry = y + 22;
        StatRow(left, ref ry, w, "App stability", stability / 100f, Mathf.RoundToInt(stability) + "%", true);
        // Below 55% stability a hint is squeezed 3 px up into the bar's spacing. ry then advances
        // 12 px, which pushes everything below it down.
        if (stability < 55f)
        {
            DrawLabel(new Rect(left + 8, ry - 3, w - 14, 11), "fix: Quality/Tests or stabilize", new Color(0.96f, 0.78f, 0.45f), 9, FontStyle.Italic);
            ry += 12;
        }
        // With greenHigh false the colour scale is inverted, so more tech debt means redder.
        StatRow(left, ref ry, w, "Tech-debt", techDebt / 100f, Mathf.RoundToInt(techDebt) + "%", false);
        StatRow(left, ref ry, w, endless ? "Company rating" : "Popularity", popularity / 100f, Mathf.RoundToInt(popularity) + "%", true);
        // Net is computed once and used for both the Net/spr and End→ rows.
        int net = ProjectedNet();
        DrawLabel(new Rect(left + 6, ry, 44, 14), "Net/spr", new Color(0.78f, 0.8f, 0.86f), 10);
        // The sign is added by hand and MnyAbs receives the absolute value, so negatives read "-"
        // followed by the amount.
        DrawLabel(new Rect(left + 50, ry, w - 56, 14), (net >= 0 ? "+" : "-") + MnyAbs(Mathf.Abs(net)), net >= 0 ? new Color(0.55f, 0.95f, 0.6f) : new Color(0.97f, 0.5f, 0.45f), 11, FontStyle.Bold, TextAnchor.MiddleRight);
        ry += 18;
        DrawLabel(new Rect(left + 6, ry, 40, 14), "End→", new Color(0.72f, 0.82f, 0.95f), 10, FontStyle.Bold);
        // End→ shows money after one sprint at the projected net, coloured by whether that total
        // stays at or above zero.
        DrawLabel(new Rect(left + 46, ry, w - 52, 14), FormatMoney(money + net) + " (" + (net >= 0 ? "+" : "-") + MnyAbs(Mathf.Abs(net)) + ")", money + net >= 0 ? new Color(0.55f, 0.95f, 0.6f) : new Color(0.97f, 0.55f, 0.45f), 10, FontStyle.Bold, TextAnchor.MiddleRight);
        ry += 24;
        if (endless)
        {
            DrawLabel(new Rect(left + 6, ry, w - 12, 14), "Live " + liveContracts.Count + " · done " + contractsDone, new Color(0.7f, 0.88f, 0.95f), 11, FontStyle.Bold);
            ry += 22;
            DrawLabel(new Rect(left + 6, ry, w - 12, 14), "Active " + activeContracts.Count + " · " + users + " usr", new Color(0.75f, 0.85f, 0.78f), 11);
            ry += 22;
        } else
        {
            // The "/goal" part appears only when UsersGoal returns a positive value.
            DrawLabel(new Rect(left + 6, ry, w - 12, 14), users + (UsersGoal() > 0 ? "/" + UsersGoal() : "") + " usr · " + featuresShipped + " shipped", new Color(0.7f, 0.88f, 0.95f), 11, FontStyle.Bold);
            ry += 22;
        }
        // server + app hosting load
        DrawRect(new Rect(left + 6, ry + 2, w - 12, 1), new Color(1, 1, 1, 0.12f));
        int hosted = LiveAppsHosted();
        // diskCap is floored at 1, so the disk ratio never divides by zero. The CPU, RAM and GPU
        // ratios fall back to 0 when their capacity is zero.
        int diskCap = Mathf.Max(1, diskCapacity);
        // CPU load is measured as users against effective server capacity, not as a separate usage
        // figure.
        float cpu = EffServerCap() > 0 ? (float)users / EffServerCap() : 0f;
        float ram = ramCapacity > 0 ? (float)RamUsed() / ramCapacity : 0f;
        float gpu = computeCapacity > 0 ? (float)ComputeUsed() / computeCapacity : 0f;
        float disk = (float)hosted / diskCap;
        // Any resource above 98% adds "!FULL" to the header and turns it red.
        bool over = cpu > 0.98f || disk > 0.98f || ram > 0.98f || gpu > 0.98f;
        DrawLabel(new Rect(left + 6, ry + 5, w - 12, 13), "SERVER LOAD" + (over ? " !FULL" : "") + (edgeOwned ? " ·EDGE" : ""), over ? new Color(0.98f, 0.5f, 0.42f) : new Color(0.66f, 0.74f, 0.88f), 11, FontStyle.Bold);
        ry += 22;
        // A ratio above 1 shows OVER instead of a percentage.
        LoadRow(left, ref ry, w, "CPU", cpu, cpu > 1f ? "OVER" : Mathf.RoundToInt(cpu * 100) + "%");
        LoadRow(left, ref ry, w, "RAM", ram, ram > 1f ? "OVER" : Mathf.RoundToInt(ram * 100) + "%");
        LoadRow(left, ref ry, w, "GPU", gpu, gpu > 1f ? "OVER" : Mathf.RoundToInt(gpu * 100) + "%");
        // Disk shows a raw hosted/capacity count instead of a percentage.
        LoadRow(left, ref ry, w, "Disk", disk, hosted + "/" + diskCap);
    }
    void LoadRow(float x, ref float ry, float w, string label, float frac, string val)
    {
        DrawLabel(new Rect(x + 6, ry, 50, 13), label, new Color(0.76f, 0.79f, 0.86f), 11);
        // An overloaded value pulses red, with alpha swinging 0.1–1.0 at Time.time × 6. Otherwise
        // the colour blends green to amber up to 0.9. From 0.85 that blend is replaced by
        // amber-to-red over 0.85–1.0; for example, 0.925 sits halfway.
        bool ovr = frac > 1f;
        float pulse = ovr ? (0.55f + 0.45f * Mathf.Sin(Time.time * 6f)) : 1f;
        Color c = ovr ? new Color(0.98f, 0.32f, 0.28f, pulse) : Color.Lerp(new Color(0.4f, 0.9f, 0.5f), new Color(0.97f, 0.7f, 0.25f), Mathf.Clamp01(frac / 0.9f));
        if (frac > 0.85f && !ovr) c = Color.Lerp(new Color(0.97f, 0.7f, 0.25f), new Color(0.97f, 0.45f, 0.3f), (frac - 0.85f) / 0.15f);
        DrawLabel(new Rect(x + w - 56, ry, 50, 13), val, c, 11, FontStyle.Bold, TextAnchor.MiddleRight);
        Rect bar = new Rect(x + 6, ry + 14, w - 12, 5);
        DrawRect(bar, new Color(1, 1, 1, 0.1f));
        // The bar fill is clamped, so an overloaded resource shows a full bar and the OVER text
        // instead.
        DrawRect(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(frac), bar.height), c);
        ry += 22;
    }
    void StatRow(float x, ref float ry, float w, string label, float frac, string val, bool greenHigh)
    {
        DrawLabel(new Rect(x + 6, ry, 90, 14), label, new Color(0.78f, 0.8f, 0.86f), 11);
        DrawLabel(new Rect(x + w - 46, ry, 40, 14), val, new Color(0.85f, 0.9f, 0.95f), 11, FontStyle.Bold, TextAnchor.MiddleRight);
        Rect bar = new Rect(x + 6, ry + 15, w - 12, 6);
        DrawRect(bar, new Color(1, 1, 1, 0.1f));
        // With greenHigh, colour runs from red at 0 to green at 1; without it the scale is
        // reversed. Color.Lerp clamps frac to 0–1.
        Color c = greenHigh ? Color.Lerp(new Color(0.95f, 0.4f, 0.35f), new Color(0.45f, 0.92f, 0.5f), frac) : Color.Lerp(new Color(0.45f, 0.92f, 0.5f), new Color(0.97f, 0.45f, 0.35f), frac);
        DrawRect(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(frac), bar.height), c);
        // Stat rows take 26 px, compared with 22 px for load rows.
        ry += 26;
    }
}
