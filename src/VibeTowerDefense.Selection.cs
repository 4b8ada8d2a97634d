/*
 * Draws the IMGUI side panel for the selected tower, the cell overlays shown while placing an
 * agent or moving a tower, and the badge over each tower on the grid. DrawSelection draws the
 * human panel and hands agents to DrawAgentPanel. Both panels apply button clicks straight to the
 * shared state: money, towers, occupied, selectedTower, movingTower and placingAgentFor. The two
 * overlay methods only draw a highlight and a banner; the only state they change is clearing a
 * reference to a tower no longer in towers. Every button that is switched off through GUI.enabled
 * is followed by a reset to true, so later controls stay clickable.
 */
using System.Collections.Generic;
using UnityEngine;

// Vibe Coder Tower Defense — selection panels and placement overlays.
public partial class VibeTowerDefense : MonoBehaviour
{
    #region Selection UI
    /// <summary>
    /// Runs on each GUI pass. Rows are placed at fixed offsets below panelRect.y, while the move,
    /// shift and wants rows are pinned to panelRect.yMax. Any click that removes or deselects the
    /// tower returns at once, so the rest of the panel is never drawn for a stale reference.
    /// </summary>
    void DrawSelection()
    {
        if (selectedTower == null) return;
        Tower t = selectedTower;
        if (t.isAgent) { DrawAgentPanel(t); return; }
        // Agents were already routed away, so an agent panel still shows while one of these four
        // panels is open; a human's panel hides so the two don't overlap.
        if (mgmtPanelOpen || hwPanelOpen || swPanelOpen || skillTreeOpen) return;
        DrawRect(panelRect, new Color(0.08f, 0.09f, 0.13f, 0.97f));
        DrawRect(new Rect(panelRect.x, panelRect.y, panelRect.width, 4f), t.Kind.color);
        DrawOutline(panelRect, new Color(t.Kind.color.r, t.Kind.color.g, t.Kind.color.b, 0.8f), 2f);
        // Padding is 12 on each side, and halfW splits the width into two columns with an 8 gap.
        // For a panel 300 wide, w = 276 and halfW = 134.
        float x = panelRect.x + 12f, y = panelRect.y + 8f, w = panelRect.width - 24f;
        float halfW = (w - 8f) / 2f;
        DrawLabel(new Rect(x, y, w - 24f, 20f), t.Kind.name, Color.white, 16, FontStyle.Bold, TextAnchor.MiddleLeft);
        // Closing clears the selection and stops drawing at once.
        if (GUI.Button(new Rect(panelRect.xMax - 26f, panelRect.y + 6f, 20f, 20f), "x")) { selectedTower = null; return; }
        // t.level indexes LvlName, so it must be a valid index into that array. Each count tag is
        // added only when it is above zero. "frz" shows from level 2 and "chn" from level 3.
        DrawLabel(new Rect(x, y + 22f, w, 18f), LvlName[t.level] + (t.trained > 0 ? "  C" + t.trained : "") + (t.trainedDev > 0 ? " D" + t.trainedDev : "") + (t.hwLevel > 0 ? " HW" + t.hwLevel : "") + (t.swLevel > 0 ? " SW" + t.swLevel : "") + (t.level >= 2 ? " frz" : "") + (t.level >= 3 ? " chn" : ""), new Color(1f, 0.9f, 0.4f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
        string probTag = "";
        // Probation outranks the dud and gem tags, which appear only outside the 0.9–1.1 skill
        // band. The learning percentage is appended on its own whenever familiar is below 1.
        if (t.probation > 0) probTag = "  · PROB " + t.probation + "spr";
        else if (t.trueSkillMul < 0.9f) probTag = "  · dud " + t.trueSkillMul.ToString("0.00") + "×";
        else if (t.trueSkillMul > 1.1f) probTag = "  · gem " + t.trueSkillMul.ToString("0.00") + "×";
        if (t.familiar < 1f) probTag += "  · learn " + Mathf.RoundToInt(t.familiar * 100) + "%";
        bool isHuman = !t.isAgent;
        bool aiOn = isHuman && t.aiEnabled;
        // These are display values only. With AI on, damage is scaled by aiThrottle and rate by 1
        // + 0.6 × aiThrottle. At a throttle of 0.5 that gives damage ×0.5 and rate ×1.3.
        float shownDmg = TDamage(t) * (aiOn ? aiThrottle : 1f);
        float shownRate = TRate(t) * (aiOn ? (1f + 0.6f * aiThrottle) : 1f);
        // A dud who is not on probation gets a reddish line. The font drops to 11 whenever any tag
        // was added, so the longer text fits.
        DrawLabel(new Rect(x, y + 42f, w, 18f), "DMG " + shownDmg.ToString("0") + "  RNG " + TRange(t).ToString("0.0") + "  " + shownRate.ToString("0.0") + "/s" + (aiOn ? " (AI)" : "") + probTag, t.trueSkillMul < 0.9f && t.probation == 0 ? new Color(0.97f, 0.62f, 0.5f) : new Color(0.8f, 0.8f, 0.85f), probTag != "" ? 11 : 12, FontStyle.Normal, TextAnchor.MiddleLeft);
        // salary row + the AI toggle: enable it, then pick local or cloud.
        DrawLabel(new Rect(x, y + 60f, w * 0.62f, 18f), MnyAbs(DisplayWage(t)) + "/yr salary", new Color(0.98f, 0.72f, 0.5f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
        if (isHuman)
        {
            Rect arow = new Rect(x + w * 0.54f, y + 58f, w * 0.46f, 22f);
            // With AI off, a single button turns it on. With AI on, the row splits into an off
            // button and a Local/Cloud toggle.
            if (!t.aiEnabled) { if (GUI.Button(arow, "Enable AI")) t.aiEnabled = true; }
            else
            {
                float hb = (arow.width - 4f) / 2f;
                if (GUI.Button(new Rect(arow.x, arow.y, hb, 22f), "AI on")) t.aiEnabled = false;
                if (GUI.Button(new Rect(arow.x + hb + 4f, arow.y, hb, 22f), t.localLlm ? "Local" : "Cloud"))
                {
                    // The GPU check runs only when switching from cloud to local. Going back to
                    // cloud is always allowed, and a failed switch leaves localLlm unchanged.
                    if (!t.localLlm && GpuFree() < AiNeed(t)) SetToast("No free GPU (" + ComputeUsed() + "/" + computeCapacity + ") — buy GPU in Server/Infra to run a LOCAL LLM. Staying on Cloud (tokens).");
                    else { t.localLlm = !t.localLlm; SetToast(t.localLlm ? t.Kind.name + ": LOCAL LLM — no token bill, runs on your GPU." : t.Kind.name + ": CLOUD LLM — billed per token used each sprint (no GPU needed)."); }
                }
            }
        }
        // mood meter + level progress
        Color moodCol = t.mood > 50f ? new Color(0.4f, 0.9f, 0.5f) : (t.mood > 25f ? new Color(0.95f, 0.8f, 0.25f) : new Color(0.95f, 0.4f, 0.35f));
        DrawLabel(new Rect(x, y + 80f, 46f, 16f), "Mood", new Color(0.8f, 0.82f, 0.9f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
        Rect moodTrack = new Rect(x + 46f, y + 84f, w - 88f, 9f);
        DrawRect(moodTrack, new Color(1f, 1f, 1f, 0.1f));
        // The mood is clamped to 0–1 of the track width, so a value outside 0–100 cannot overdraw
        // the bar.
        DrawRect(new Rect(moodTrack.x, moodTrack.y, moodTrack.width * Mathf.Clamp01(t.mood / 100f), moodTrack.height), moodCol);
        DrawLabel(new Rect(x, y + 80f, w, 16f), Mathf.RoundToInt(t.mood) + "%", moodCol, 12, FontStyle.Bold, TextAnchor.MiddleRight);
        // Promote / progress
        Rect up = new Rect(x, y + 100f, w, 28f);
        // Below MAX_LEVEL the row shows a promote button once ReadyToPromote holds, and an XP bar
        // until then.
        if (t.level < MAX_LEVEL)
        {
            if (ReadyToPromote(t))
            {
                int c = UpgradeCost(t);
                // The button is greyed out when cash is short. Upgrade is only reached through a
                // click on an enabled button.
                GUI.enabled = money >= c;
                if (GUI.Button(up, "PROMOTE -> " + LvlName[t.level + 1] + "  ($" + c + ")")) Upgrade(t);
                GUI.enabled = true;
            }
            else
            {
                // The fill is xp over the XP needed for the current level, clamped. For example,
                // 30 of 120 gives a quarter bar.
                float prog = Mathf.Clamp01(t.xp / XpNeeded(t.level));
                DrawRect(up, new Color(0.1f, 0.11f, 0.16f, 0.9f));
                DrawOutline(up, new Color(0.4f, 0.5f, 0.6f, 0.4f), 1f);
                DrawLabel(new Rect(up.x + 6f, up.y + 1f, up.width - 12f, 13f), "Skilling to " + LvlName[t.level + 1] + " (bugfix/mentor)", new Color(0.72f, 0.82f, 0.92f), 10, FontStyle.Bold, TextAnchor.MiddleLeft);
                Rect bar = new Rect(up.x + 6f, up.y + 16f, up.width - 12f, 8f);
                DrawRect(bar, new Color(1f, 1f, 1f, 0.1f));
                DrawRect(new Rect(bar.x, bar.y, bar.width * prog, bar.height), new Color(0.5f, 0.85f, 1f));
                DrawLabel(new Rect(up.x + 6f, up.y + 1f, up.width - 12f, 13f), Mathf.RoundToInt(t.xp) + "/" + Mathf.RoundToInt(XpNeeded(t.level)), new Color(0.72f, 0.9f, 1f), 10, FontStyle.Bold, TextAnchor.MiddleRight);
            }
        }
        else
        {
            DrawLabel(up, "MAX seniority (Tech Lead)", new Color(0.6f, 0.95f, 0.6f), 13, FontStyle.Bold, TextAnchor.MiddleCenter);
        }
        // Manage — ONE entry for all the education & equipment content (HW · SW · courses on their own pages).
        if (GUI.Button(new Rect(x, y + 132f, w, 26f), "Manage  ·  HW · SW · courses  >"))
        {
            mgmtPanelOpen = true; hwPanelOpen = swPanelOpen = skillTreeOpen = false;
        }
        // effective fit: the role archetype + a paid retrain when the wrong hat blocks a demand.
        string neededRole = NeededRole();
        // A retrain is offered only when a role is demanded that neither the tower's badge nor its
        // specialty covers, and the tower is not hiring, training, on vacation or sick.
        if (neededRole != "" && neededRole != t.Kind.badge && t.specialty != neededRole && t.trainLeft <= 0f && t.hireLeft <= 0f && !t.onVacation && t.sickSprints == 0 && t.trainLeft <= 0f)
        {
            int rc = Dom(110);
            DrawRect(new Rect(x, y + 160f, w, 30f), new Color(0.95f, 0.7f, 0.3f, 0.14f));
            GUI.enabled = money >= rc;
            if (GUI.Button(new Rect(x, y + 160f, w, 28f), "Retrain: " + neededRole + " spec  ($" + rc + ")"))
            {
                money -= rc; t.invested += rc; t.specialty = neededRole;
                SetToast(t.Kind.name + " retrained as " + neededRole + " specialist — now unblocks " + neededRole + " tasks.");
            }
            GUI.enabled = true;
        }
        else
        {
            DrawRect(new Rect(x, y + 160f, w, 30f), new Color(t.Kind.color.r, t.Kind.color.g, t.Kind.color.b, 0.12f));
            DrawLabel(new Rect(x + 6f, y + 160f, w - 12f, 15f), RolePerk(t.Kind.badge) + (t.specialty != "" ? "  +" + t.specialty : ""), new Color(0.78f, 0.9f, 1f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
            // Owned courses are counted from the bitmask and compared with the catalog size for
            // this badge.
            int ownedC = CourseCount(t.coursesMask), totalC = CourseCatalog(t.Kind.badge).Length;
            DrawLabel(new Rect(x + 6f, y + 176f, w - 12f, 14f), "Equip: HW" + t.hwLevel + " · SW" + t.swLevel + " · courses " + ownedC + "/" + totalC, new Color(0.6f, 0.9f, 0.75f), 10, FontStyle.Bold, TextAnchor.MiddleLeft);
        }
        // time off — the rest of the team covers while they're out.
        Rect humanOff = new Rect(x, y + 192f, halfW, 26f);
        // The vacation countdown is rounded up, so 0.2 seconds left still reads "Vac 1s".
        if (t.onVacation) DrawLabel(humanOff, "Vac " + Mathf.CeilToInt(t.vacLeft) + "s", new Color(0.55f, 0.9f, 1f), 12, FontStyle.Bold, TextAnchor.MiddleCenter);
        else if (t.sickSprints > 0) DrawLabel(humanOff, t.sickSprints > 1 ? "sick (2 spr)" : "sick", new Color(0.95f, 0.7f, 0.5f), 12, FontStyle.Bold, TextAnchor.MiddleCenter);
        else
        {
            // Vacation cannot start while the tower is still being hired or trained.
            GUI.enabled = t.hireLeft <= 0f && t.trainLeft <= 0f;
            if (GUI.Button(humanOff, "Vacation"))
            {
                // Every other human loses MORALE_VAC_RIPPLE of mood, with a floor of 1; agents are
                // skipped.
                t.onVacation = true; t.vacLeft = 10f;
                foreach (Tower o in towers)
                    if (o != t && !o.isAgent) o.mood = Mathf.Max(1f, o.mood - MORALE_VAC_RIPPLE); // covering their work chips at the rest of the team
                SetToast(t.Kind.name + " is on vacation — the rest of the team covers their work.");
            }
            GUI.enabled = true;
        }
        // there's always an exit — let go on probation, or sell.
        Rect leaveR = new Rect(x + halfW + 8f, y + 192f, halfW, 26f);
        // A tower on leave or under notice gets no exit button at all.
        if (t.leaveSprints > 0 || t.leaveNotice > 0) DrawLabel(leaveR, "on leave · protected", new Color(0.7f, 0.82f, 0.96f), 10, FontStyle.Bold, TextAnchor.MiddleCenter);
        else if (GUI.Button(leaveR, t.probation > 0 ? "Let go +$" + Mathf.RoundToInt(t.invested * 0.85f) : "Sell +$" + SellValue(t))) // probation = a 15% no-refund clawback
        {
            // On probation the refund is 85% of invested, so 200 invested returns 170. Otherwise
            // SellValue is paid. The tower's cell is freed for reuse.
            money += t.probation > 0 ? Mathf.RoundToInt(t.invested * 0.85f) : SellValue(t); towers.Remove(t); occupied.Remove(t.cell); selectedTower = null;
            // Every remaining human loses 6 mood if the leaver was level 2 or higher and 3
            // otherwise, with a floor of 1.
            foreach (Tower o in towers) if (!o.isAgent) o.mood = Mathf.Max(1f, o.mood - (t.level >= 2 ? 6f : 3f)); // watching a veteran walk hits the team morale
            // When a PE leaves, every agent whose parent is that tower is removed too, and its
            // cell is freed.
            if (t.Kind.badge == "PE") towers.RemoveAll(a => { if (a.isAgent && a.parent == t) { occupied.Remove(a.cell); return true; } return false; }); // engineering leader gone — their agents shut down
            return;
        }
        // 1:1 meeting — lifts mood, resets promotion frustration and makes their wants visible.
        if (t.Kind.badge != "PE" && !t.oneOnOneDone && GUI.Button(new Rect(x + w - 100f, y + 218f, 100f, 16f), "1:1 meeting"))
        {
            bool wasFirst = !t.metOneOnOne;
            // wasBlocked only changes the toast text; promoteWaitSprints is reset to 0 either way.
            bool wasBlocked = ReadyToPromote(t) && !(t.promoteWaitSprints < 2);
            // Mood rises by 8, capped at 100.
            t.metOneOnOne = true; t.oneOnOneDone = true; t.mood = Mathf.Min(100f, t.mood + 8f);
            t.promoteWaitSprints = 0;
            SetToast(t.Kind.name + ": 1:1 done — felt heard (+mood)" + (wasBlocked ? " · talked through their growth path — promotion frustration reset (won't walk)" : "") + (wasFirst ? ". Their wants are now visible." : "."));
        }
        if (t.Kind.badge == "PE")
        {
            int cap = AgentCap(t), used = AgentsOf(t);
            int agentCost = Dom(100);
            DrawLabel(new Rect(x, y + 222f, w, 15f), "AGENT ARMY  " + used + "/" + cap + "  ·  more per rank", new Color(0.7f, 0.92f, 1f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
            // An invalid agent type is stepped forward to a valid one, and the index is clamped so
            // the towerTypes lookup cannot go out of range.
            if (!AgentTypeOk(peAgentType)) peAgentType = NextAgentType(peAgentType, 1);
            TowerType peNext = towerTypes[Mathf.Clamp(peAgentType, 0, towerTypes.Length - 1)];
            if (GUI.Button(new Rect(x, y + 240f, 22f, 24f), "<")) peAgentType = NextAgentType(peAgentType, -1);
            DrawLabel(new Rect(x + 26f, y + 240f, w - 132f, 24f), peNext.name, Color.white, 11, FontStyle.Bold, TextAnchor.MiddleLeft);
            if (GUI.Button(new Rect(x + w - 112f, y + 240f, 22f, 24f), ">")) peAgentType = NextAgentType(peAgentType, 1);
            Rect place = new Rect(x + w - 84f, y + 240f, 84f, 24f);
            // While there is room under the cap but too little free GPU, the place slot becomes a
            // GPU purchase instead.
            if (used < cap && GpuFree() < AGENT_GPU) // no free GPU → place becomes a BUY-GPU that's gated by CASH
            {
                // The price is Dom of (110 + 22 per GPU above 5) × hwMarket. At capacity 7 and
                // hwMarket 1, Dom gets 154.
                int gpuCost = Dom(Mathf.RoundToInt((110 + Mathf.Max(0, computeCapacity - 5) * 22) * hwMarket));
                GUI.enabled = money >= gpuCost;
                // Each click adds one GPU, so it may take several clicks to reach AGENT_GPU free.
                if (GUI.Button(place, "+GPU " + FormatMoney(gpuCost))) { money -= gpuCost; computeCapacity += 1; SetToast(GpuFree() < AGENT_GPU ? "GPU added (" + GpuFree() + "/3 free) — an agent needs 3 free GPU." : "GPU added — you can place an AI agent now."); }
                GUI.enabled = true;
            }
            else
            {
                GUI.enabled = used < cap && money >= agentCost;
                // The click only toggles agent placement mode for this PE, and no money is taken
                // here. A second click cancels.
                if (GUI.Button(place, placingAgentFor == t ? "click cell" : "Place " + FormatMoney(agentCost))) { placingAgentFor = placingAgentFor == t ? null : t; }
                GUI.enabled = true;
            }
        }
        // role note: how engineering leads and vibe coders work with AI.
        float moveY = Is247() ? panelRect.yMax - 110f : panelRect.yMax - 78f;
        if (t.Kind.badge == "PE" || t.Kind.badge == "VIBE")
        {
            bool isPE = t.Kind.badge == "PE";
            // The note box sits 52 above the move row, so it moves along with it.
            Rect noteR = new Rect(x, moveY - 52f, w, 46f);
            DrawRect(noteR, new Color(isPE ? 0.42f : 0.55f, isPE ? 0.6f : 0.5f, isPE ? 0.95f : 0.42f, 0.13f));
            DrawOutline(noteR, new Color(isPE ? 0.5f : 0.72f, isPE ? 0.72f : 0.6f, isPE ? 0.98f : 0.4f, 0.45f), 1f);
            LabWrap(new Rect(noteR.x + 5f, noteR.y + 3f, noteR.width - 10f, noteR.height - 6f), isPE ? "AI ships fast — but only as good as the data you feed it. Model the domain first, or it ships confident garbage." : "Leans on AI without judgment: fast, fragile — can't model the domain or spot a hallucination.", isPE ? new Color(0.74f, 0.84f, 1f) : new Color(0.96f, 0.8f, 0.52f), 10);
        }
        Rect moveR = new Rect(x, moveY, w, 24f);
        {
            // Move — one person at a time, between defense and development.
            bool moving = movingTower == t;
            DrawRect(moveR, moving ? new Color(0.4f, 0.85f, 0.5f, 0.26f) : new Color(0.5f, 0.7f, 0.95f, 0.12f));
            DrawOutline(moveR, moving ? new Color(0.5f, 0.95f, 0.6f, 0.8f) : new Color(0.5f, 0.7f, 0.95f, 0.35f), 1f);
            // Starting or cancelling a move clears any agent placement, so only one cell-picking
            // mode is active at a time.
            if (GUI.Button(moveR, GUIContent.none)) { movingTower = moving ? null : t; placingAgentFor = null; if (movingTower != null) SetToast("Move " + t.Kind.name + " — click an empty cell. Near the bug path = defends & levels up; away from it = develops features."); }
            DrawLabel(moveR, moving ? "click a cell  ·  right-click cancels" : "Move tower  ·  dev <-> defense", moving ? new Color(0.7f, 0.95f, 0.75f) : new Color(0.8f, 0.87f, 0.98f), 12, FontStyle.Bold, TextAnchor.MiddleCenter);
        }
        // shifts in 24/7 mode — day, night, or a 24h rotation with burnout risk.
        if (Is247())
        {
            // Shift cycles 0, 1, 2, 0, and shLbl is indexed by it, so values must stay within 0–2.
            string[] shLbl = { "Day", "Night", "24h" };
            Color shCol = t.shift == 0 ? new Color(0.95f, 0.78f, 0.4f) : (t.shift == 1 ? new Color(0.5f, 0.55f, 0.95f) : new Color(0.96f, 0.6f, 0.3f));
            Rect shR = new Rect(x, panelRect.yMax - 78f, halfW, 26f);
            DrawRect(shR, new Color(shCol.r, shCol.g, shCol.b, 0.2f));
            if (GUI.Button(shR, GUIContent.none)) { t.shift = (t.shift + 1) % 3; SetToast(t.Kind.name + " → " + shLbl[t.shift] + " shift" + (t.shift == 2 ? " — 24h, burnout risk" : (t.shift == 1 ? " — owns the night" : ""))); }
            DrawLabel(shR, "Shift: " + shLbl[t.shift], shCol, 12, FontStyle.Bold, TextAnchor.MiddleCenter);
            bool awake = Awake(t);
            // At night an awake tower ships and a sleeping one only defends. By day a tower that
            // is not awake reads as off, for the night crew.
            DrawLabel(new Rect(x + halfW + 8f, panelRect.yMax - 78f, halfW, 26f), isNight && awake ? "on watch · ships" : (isNight ? "defends only" : (awake ? "on watch · ships" : "off (night crew)")), awake ? new Color(0.6f, 0.9f, 0.7f) : new Color(0.78f, 0.74f, 0.55f), 10, FontStyle.Normal, TextAnchor.MiddleCenter);
        }
        // what they want right now
        Color wantCol = Color.white; string wantLine = WantLine(t, ref wantCol);
        Rect wantR = new Rect(x, panelRect.yMax - 48f, w, 44f);
        DrawRect(wantR, new Color(wantCol.r, wantCol.g, wantCol.b, 0.1f));
        LabWrap(new Rect(wantR.x + 5f, wantR.y + 3f, wantR.width - 10f, wantR.height - 6f), wantLine, wantCol, 10);
    }
    void DrawAgentPlacing()
    {
        // If the owning PE is gone from towers, placement mode is cancelled before anything is
        // drawn.
        if (placingAgentFor == null || !towers.Contains(placingAgentFor)) { placingAgentFor = null; return; }
        Vector2Int ch = ScreenToCell(Event.current.mousePosition); // crosshair over the empty cell you're choosing
        if (InGrid(ch))
        {
            // A cell is shown green only when it is off the bug path and unoccupied, and red
            // otherwise.
            bool okCh = !pathSet.Contains(ch) && !occupied.Contains(ch);
            // The screen rect is gridOrigin plus the cell index times the cell size.
            Rect cr = new Rect(gridOrigin.x + ch.x * cell, gridOrigin.y + ch.y * cell, cell, cell);
            DrawRect(cr, okCh ? new Color(0.4f, 0.95f, 0.5f, 0.3f) : new Color(0.95f, 0.4f, 0.35f, 0.3f));
            DrawOutline(cr, okCh ? new Color(0.5f, 1f, 0.6f, 0.9f) : new Color(0.97f, 0.5f, 0.4f, 0.9f), 2f);
        }
        // peAgentType is clamped again so the banner lookup stays in range.
        DrawLabel(new Rect(0f, TOP + 8f, viewWidth, 20f), "Placing " + towerTypes[Mathf.Clamp(peAgentType, 0, towerTypes.Length - 1)].name + " agent — click an empty cell (right-click to cancel)", new Color(0.7f, 0.95f, 1f), 14, FontStyle.Bold, TextAnchor.MiddleCenter);
    }
    void DrawTowerMoving()
    {
        // Same guard as agent placement: a moving tower that has been removed cancels the move.
        if (movingTower == null || !towers.Contains(movingTower)) { movingTower = null; return; }
        Vector2Int ch = ScreenToCell(Event.current.mousePosition);
        if (InGrid(ch))
        {
            bool okCh = !pathSet.Contains(ch) && !occupied.Contains(ch);
            Rect cr = new Rect(gridOrigin.x + ch.x * cell, gridOrigin.y + ch.y * cell, cell, cell);
            DrawRect(cr, okCh ? new Color(0.4f, 0.95f, 0.5f, 0.3f) : new Color(0.95f, 0.4f, 0.35f, 0.3f));
            DrawOutline(cr, okCh ? new Color(0.5f, 1f, 0.6f, 0.9f) : new Color(0.97f, 0.5f, 0.4f, 0.9f), 2f);
        }
        DrawLabel(new Rect(0f, TOP + 8f, viewWidth, 20f), "Moving " + movingTower.Kind.name + " — click an empty cell  (near the bug path = defends & levels · away = develops · right-click cancels)", new Color(0.7f, 0.95f, 1f), 14, FontStyle.Bold, TextAnchor.MiddleCenter);
    }
    /// <summary>
    /// This panel serves agents. It shows the parent, prompt level and GPU draw, and offers prompt
    /// upgrades and decommissioning.
    /// </summary>
    void DrawAgentPanel(Tower t)
    {
        DrawRect(panelRect, new Color(0.08f, 0.1f, 0.16f, 0.97f));
        DrawRect(new Rect(panelRect.x, panelRect.y, panelRect.width, 4f), new Color(0.4f, 0.85f, 0.95f));
        DrawOutline(panelRect, new Color(0.4f, 0.85f, 0.95f, 0.8f), 2f);
        float x = panelRect.x + 12f, y = panelRect.y + 8f, w = panelRect.width - 24f;
        DrawLabel(new Rect(x, y, w - 24f, 20f), "Agent: " + t.Kind.name, new Color(0.7f, 0.95f, 1f), 16, FontStyle.Bold, TextAnchor.MiddleLeft);
        if (GUI.Button(new Rect(panelRect.xMax - 26f, panelRect.y + 6f, 20f, 20f), "x")) { selectedTower = null; return; }
        // An agent without a parent shows "?".
        DrawLabel(new Rect(x, y + 22f, w, 16f), "by " + (t.parent != null ? t.parent.Kind.name : "?") + " · L" + t.promptLevel, new Color(0.8f, 0.85f, 0.95f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(x, y + 42f, w, 16f), "DMG " + TDamage(t).ToString("0") + "  RNG " + TRange(t).ToString("0.0") + "  " + TRate(t).ToString("0.0") + "/s", new Color(0.8f, 0.8f, 0.85f), 12, FontStyle.Normal, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(x, y + 60f, w, 16f), "GPU draw: " + AgentGpu(t) + "  ·  no salary", new Color(0.6f, 0.85f, 0.95f), 12, FontStyle.Normal, TextAnchor.MiddleLeft);
        int upCost = Dom(70);
        GUI.enabled = money >= upCost;
        // Each upgrade costs Dom(70) and raises promptLevel by one, with no upper limit in this
        // panel.
        if (GUI.Button(new Rect(x, y + 84f, w, 28f), "Upgrade prompt  +20% power · " + FormatMoney(upCost))) { money -= upCost; t.promptLevel++; SetToast("Agent prompt upgraded — stronger, but eats more GPU & tokens."); }
        GUI.enabled = true;
        // A downgrade is offered only above level 0 and refunds nothing.
        if (t.promptLevel > 0 && GUI.Button(new Rect(x, y + 116f, w, 26f), "Downgrade prompt (frees GPU)")) { t.promptLevel--; }
        // Decommissioning frees the cell and removes the agent with no refund. Only the agent's
        // own cell is freed here.
        if (GUI.Button(new Rect(x, panelRect.yMax - 34f, w, 28f), "Decommission agent")) { occupied.Remove(t.cell); towers.Remove(t); selectedTower = null; }
    }
    void DrawTowerLabels()
    {
        // Nothing is drawn before the towers list exists.
        if (towers == null) return;
        foreach (Tower t in towers)
        {
            if (t.hireLeft > 0f) continue; // still being hired
            // The badge is drawn above the cell centre, with the font scaled from the cell size. A
            // 60-pixel cell gets size 10 text in a box 52.8 wide.
            Vector2 c = CellCenter(t.cell); float s = cell * 0.44f;
            DrawLabel(new Rect(c.x - s, c.y - s - cell * 0.2f, s * 2f, cell * 0.22f), t.Kind.badge, Color.white, Mathf.RoundToInt(cell * 0.17f), FontStyle.Bold, TextAnchor.MiddleCenter);
        }
    }
    #endregion
}
