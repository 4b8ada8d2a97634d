/*
 * Draws modal IMGUI panels during play and applies the player's choices to shared game state. Each
 * panel returns early unless its open flag is set and the app is in the Playing state. It then
 * paints layered rectangles, where later draws cover earlier ones, and handles clicks that change
 * fields such as rolloutTier, aiModel, aiReason, onPremLLM, money and the selected Tower's course
 * mask, training timer and hardware level. The course and workstation panels act on selectedTower,
 * close themselves when it is null or an agent, and reopen the management panel from their close
 * button. GUI.Button only works inside OnGUI, so every method here has to be called from that
 * pass.
 */
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour
{
    /// <summary>
    /// Draws the rollout card, a row per tier, and under them the blast-radius bar, the staffing
    /// status and the kill switch. The card's rect is written into rolloutPanelRect on every frame
    /// the panel is drawn.
    /// </summary>
    private void DrawRolloutPanel()
    {
        if (!rolloutPanelOpen || app != AppState.Playing) return;
        float w = 480f, h = 348f;
        // The card is centred, but y is clamped to at least TOP + 16 so a short view can never
        // push it above the top strip.
        float x = (viewWidth - w) / 2f, y = Mathf.Max(TOP + 16f, (viewHeight - h) / 2f);
        Rect card = new Rect(x, y, w, h);
        rolloutPanelRect = card;
        Color accent = new Color(0.55f, 0.78f, 0.95f);
        // Draw order matters: full-screen dim, offset shadow, card body, accent strip, then
        // outline, each painted over the one before.
        DrawRect(new Rect(0f, 0f, viewWidth, viewHeight), new Color(0f, 0f, 0f, 0.5f));
        DrawRect(new Rect(x + 5f, y + 6f, w, h), new Color(0f, 0f, 0f, 0.4f));
        DrawRect(card, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(x, y, w, 4f), accent);
        DrawOutline(card, new Color(accent.r, accent.g, accent.b, 0.7f), 2f);
        DrawLabel(new Rect(x + 14f, y + 9f, w - 60f, 22f), "PROGRESSIVE ROLLOUT — blast radius", Color.white, 15, FontStyle.Bold, TextAnchor.MiddleLeft);
        if (GUI.Button(new Rect(card.xMax - 30f, y + 8f, 22f, 22f), "x")) rolloutPanelOpen = false;
        DrawLabel(new Rect(x + 14f, y + 32f, w - 28f, 15f),
            "Higher tier = fewer regressions reach PROD — but costs upkeep & needs DevOps/Infra.", new Color(0.66f, 0.72f, 0.84f));

        // desc is indexed by tier, so the loop below assumes exactly three tiers, 0 to 2.
        string[] desc = { "ship to 100% at once — every regression hits PROD", "release to a % ring first, roll back before the full base", "flags + rings + a kill switch to abort a live ship" };
        for (int t = 0; t < 3; t++)
        {
            // Rows are 44 px tall and spaced 50 px apart from y + 54, so the three rows end at y +
            // 204.
            float ry = y + 54f + t * 50;
            bool act = rolloutTier == t;
            // Tier locking only applies outside endless mode. It compares the selected mission
            // index with RolloutUnlock, which the button text shows one-based as "M" + (index +
            // 1).
            bool locked = !endless && selMission < RolloutUnlock(t);
            Rect row = new Rect(x + 12f, ry, w - 24f, 44f);
            DrawRect(row, act ? new Color(accent.r, accent.g, accent.b, 0.22f) : new Color(1f, 1f, 1f, locked ? 0.02f : 0.05f));
            DrawOutline(row, act ? accent : new Color(1f, 1f, 1f, 0.12f), act ? 2 : 1);
            DrawLabel(new Rect(row.x + 10f, ry + 3f, w - 150f, 18f), RolloutName(t), locked ? new Color(0.55f, 0.57f, 0.64f) : Color.white, 13, FontStyle.Bold, TextAnchor.MiddleLeft);
            DrawLabel(new Rect(row.x + 10f, ry + 20f, w - 150f, 13f), desc[t], new Color(0.7f, 0.74f, 0.84f));
            // Tier 0 shows fixed text. Other tiers build upkeep from the inline table {0, 12, 28},
            // scaled by InfraScale, rounded and passed through Dom. For example, tier 1 with
            // InfraScale 1.5 gives Dom(18).
            DrawLabel(new Rect(row.x + 10f, ry + 31f, w - 150f, 12f), t == 0
                ? "no setup · no upkeep · full blast"
                : "setup " + FormatMoney(RolloutSetupCost(t)) + " · upkeep " + FormatMoney(Dom(Mathf.RoundToInt(new[] { 0, 12, 28 }[t] * InfraScale()))) + "/spr · needs Infra " + RolloutInfraNeed(t).ToString("0.0"),
                new Color(0.6f, 0.7f, 0.82f));
            // The action slot is right-aligned in the row and shows ACTIVE, an unlock hint, or a
            // button, in that order of precedence.
            Rect bb = new Rect(card.xMax - 112f, ry + 9f, 98f, 26f);
            if (act)
            {
                DrawLabel(bb, "ACTIVE", accent, 13, FontStyle.Bold, TextAnchor.MiddleCenter);
            }
            else if (locked)
            {
                DrawLabel(bb, "Unlocks M" + (RolloutUnlock(t) + 1), new Color(0.6f, 0.6f, 0.68f), 11, FontStyle.Bold, TextAnchor.MiddleCenter);
            }
            else
            {
                // Moving to a lower tier is always allowed. Moving up needs money of at least the
                // setup cost, or the button is disabled.
                bool downShift = t < rolloutTier;
                GUI.enabled = downShift || money >= RolloutSetupCost(t);
                string btn = downShift ? "Downshift" : (RolloutSetupCost(t) == 0 ? "Use" : FormatMoney(RolloutSetupCost(t)));
                if (GUI.Button(bb, btn)) BuyRolloutTier(t);
                // GUI.enabled is reset right away so the disabled state does not leak into later
                // widgets.
                GUI.enabled = true;
            }
        }

        // Places the status block just under the third row: 54 + 150 + 6 = 210 below the card top.
        float ty = y + 54f + 150f + 6f;
        float blast = RolloutBlastMul() * 100f;
        // RolloutBlastMul is a fraction turned into a percent. Anything at 99.5 or above counts as
        // uncovered and is shown orange, 45 or below is green, and values in between are yellow.
        bool uncovered = blast >= 99.5f;
        // covBuf[3] is the value shown as Infra. The active tier is "backed" only when it reaches
        // RolloutInfraNeed for that tier.
        float covInfra = covBuf[3];
        float need = RolloutInfraNeed(rolloutTier);
        bool backed = covInfra >= need;
        DrawLabel(new Rect(x + 14f, ty, 130f, 16f), "Blast radius", new Color(0.8f, 0.85f, 0.95f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
        Rect bar = new Rect(x + 132f, ty + 3f, 190f, 11f);
        DrawRect(bar, new Color(0f, 0f, 0f, 0.35f));
        Color bc = uncovered ? new Color(0.95f, 0.6f, 0.45f) : (blast <= 45f ? new Color(0.5f, 0.9f, 0.6f) : new Color(0.95f, 0.8f, 0.4f));
        DrawRect(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(blast / 100f), 11f), bc);
        DrawLabel(new Rect(bar.xMax + 8f, ty, 150f, 16f), Mathf.RoundToInt(blast) + "% reaches PROD",
            uncovered ? new Color(0.95f, 0.7f, 0.5f) : new Color(0.6f, 0.9f, 0.65f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
        // The staffed or unstaffed line only applies above tier 0. Tier 0 gets the big-bang notice
        // instead.
        if (rolloutTier > 0)
            DrawLabel(new Rect(x + 14f, ty + 20f, w - 28f, 14f),
                backed ? "Skill-covered — Infra " + covInfra.ToString("0.0") + "/" + need.ToString("0.0") + " — rollout operating as designed"
                : "UN-STAFFED — Infra " + covInfra.ToString("0.0") + "/" + need.ToString("0.0") + " — can't operate flags, ships FULL blast; staff DevOps",
                backed ? new Color(0.55f, 0.9f, 0.62f) : new Color(0.97f, 0.7f, 0.4f), 10, FontStyle.Bold, TextAnchor.MiddleLeft);
        else
            DrawLabel(new Rect(x + 14f, ty + 20f, w - 28f, 14f), "Big-bang — no safety net. A bad ship hits every user at once.", new Color(0.7f, 0.72f, 0.8f));
        DrawLabel(new Rect(x + 14f, ty + 36f, w - 28f, 14f),
            rolloutCaughtThisWave > 0 ? "Caught this wave: " + rolloutCaughtThisWave + " bad release(s) held off PROD." : "Caught this wave: none.",
            rolloutCaughtThisWave > 0 ? new Color(0.6f, 0.86f, 0.7f) : new Color(0.6f, 0.64f, 0.74f));
        Rect ks = new Rect(x + 14f, ty + 54f, 210f, 28f);
        // The kill switch is enabled only at tier 2, after launch, with covBuf[3] of at least 2,
        // and only if it has not been used this wave. Once used, the label changes but the button
        // stays disabled.
        bool ksFree = rolloutTier == 2 && launched && covBuf[3] >= 2f && !killSwitchUsedThisWave;
        GUI.enabled = ksFree;
        if (GUI.Button(ks, killSwitchUsedThisWave ? "kill switch used this wave" : "KILL SWITCH — roll back now")) KillSwitch();
        GUI.enabled = true;
        DrawLabel(new Rect(ks.xMax + 10f, ty + 54f, w - 244f, 28f),
            rolloutTier == 2 ? "Despawns ~half of live regressions (once/wave)." : "Unlocks at the Feature-flags tier.", new Color(0.62f, 0.66f, 0.76f));

        // The regulated warning appears only when DomainSensitivity is positive and the current
        // tier is below RecommendedRollout. It is pinned to the card's bottom edge.
        if (DomainSensitivity() > 0f && rolloutTier < RecommendedRollout())
            DrawLabel(new Rect(x + 14f, card.yMax - 22f, w - 28f, 14f),
                "⚠ Regulated — a full-blast bad ship = BREACH. Use Canary/flags.", new Color(1f, 0.7f, 0.4f), 10, FontStyle.Bold, TextAnchor.MiddleLeft);
    }

    /// <summary>
    /// Draws the AI model panel at a fixed height of TOP + 56 without a full-screen dim. The header
    /// estimates spend as llmUse × ModelRate of the active model, rounded, so 1500 tokens at 0.02
    /// shows ~$30. Effective power is ModelPower × ReasonPower.
    /// </summary>
    private void DrawTokenPanel()
    {
        if (!tokenPanelOpen || app != AppState.Playing) return;
        float w = 468f, h = 360f;
        float x = (viewWidth - w) / 2f, y = TOP + 56f;
        Rect card = new Rect(x, y, w, h);
        DrawRect(new Rect(x + 5f, y + 6f, w, h), new Color(0f, 0f, 0f, 0.4f));
        DrawRect(card, new Color(0.08f, 0.09f, 0.13f, 0.98f));
        DrawRect(new Rect(x, y, w, 4f), new Color(0.55f, 0.5f, 0.95f));
        DrawOutline(card, new Color(0.55f, 0.5f, 0.95f, 0.8f), 2f);
        DrawLabel(new Rect(x + 12f, y + 8f, w - 40f, 22f), "AI MODEL — power, reasoning & cost", new Color(0.86f, 0.84f, 1f), 14, FontStyle.Bold, TextAnchor.MiddleLeft);
        if (GUI.Button(new Rect(card.xMax - 26f, y + 6f, 20f, 20f), "x")) tokenPanelOpen = false;
        DrawLabel(new Rect(x + 12f, y + 30f, w - 24f, 14f),
            "AI roles burn tokens each sprint — so far " + llmUse + " tok (~$" + Mathf.RoundToInt(llmUse * ModelRate[aiModel]) + "). " +
            "Eff. power x" + (ModelPower[aiModel] * ReasonPower[aiReason]).ToString("0.00") + ".", new Color(0.66f, 0.7f, 0.82f));
        // Four model rows, so ModelName, ModelDesc, ModelPower and ModelRate need at least four
        // entries.
        for (int i = 0; i < 4; i++)
        {
            float ry = y + 48f + i * 48;
            bool act = aiModel == i;
            Rect row = new Rect(x + 8f, ry, w - 16f, 44f);
            DrawRect(row, act ? new Color(ModelColor(i).r, ModelColor(i).g, ModelColor(i).b, 0.18f) : new Color(1f, 1f, 1f, 0.04f));
            if (act) DrawOutline(row, ModelColor(i), 2f);
            DrawDisc(new Vector2(x + 24f, ry + 22f), 7f, ModelColor(i));
            DrawLabel(new Rect(x + 40f, ry + 4f, 150f, 18f), ModelName[i] + (act ? " • ACTIVE" : ""), act ? Color.white : new Color(0.86f, 0.88f, 0.95f), 14, FontStyle.Bold, TextAnchor.MiddleLeft);
            DrawLabel(new Rect(x + 40f, ry + 22f, w - 150f, 16f), ModelDesc[i], new Color(0.68f, 0.72f, 0.82f));
            DrawLabel(new Rect(x + 200f, ry + 4f, w - 290f, 18f), "power x" + ModelPower[i].ToString("0.0") + "  ·  $" + ModelRate[i].ToString("0.00") + "/tok",
                ModelColor(i), 10, FontStyle.Bold, TextAnchor.MiddleRight);
            Rect b = new Rect(card.xMax - 86f, ry + 9f, 76f, 26f);
            // The active model's button is disabled. Selecting another model only sets aiModel and
            // shows a toast, with no charge at this point.
            GUI.enabled = !act;
            if (GUI.Button(b, act ? "ACTIVE" : "Select"))
            {
                aiModel = i;
                SetToast("LLM provider: " + ModelName[i] + " — AI power x" + ModelPower[i].ToString("0.0") + ", billed $" + ModelRate[i].ToString("0.00") + "/token used per sprint.");
            }
            GUI.enabled = true;
        }
        // The hosting row sits after the four 48 px model rows, at y + 48 + 192 + 2.
        float hy = y + 48f + 4 * 48f + 2f;
        Rect hr = new Rect(x + 8f, hy, w - 16f, 44f);
        bool sensitive = DomainSensitivity() > 0f;
        DrawRect(hr, onPremLLM ? new Color(0.3f, 0.7f, 0.5f, 0.18f) : new Color(1f, 1f, 1f, 0.04f));
        // When not on-prem, the outline turns orange if the domain is sensitive and stays grey
        // otherwise.
        DrawOutline(hr, onPremLLM ? new Color(0.4f, 0.85f, 0.6f, 0.9f) : new Color(sensitive ? 0.95f : 0.5f, sensitive ? 0.6f : 0.5f, 0.4f, 0.6f), onPremLLM ? 2 : 1);
        DrawLabel(new Rect(x + 18f, hy + 4f, w - 110f, 18f),
            onPremLLM ? "On-prem / air-gapped  • ACTIVE" : "Hosting: Public cloud API",
            onPremLLM ? new Color(0.7f, 0.95f, 0.78f) : Color.white, 13, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(x + 18f, hy + 22f, w - 110f, 16f),
            onPremLLM ? "no API bill, no data leaves perimeter (self-hosted GPU)" : (sensitive ? "⚠ classified data → 3rd-party API = attack surface" : "cheap & easy — fine for non-sensitive domains"),
            new Color(0.68f, 0.72f, 0.82f));
        // Each click flips onPremLLM, and the toast text follows the new state.
        if (GUI.Button(new Rect(card.xMax - 86f, hy + 9f, 76f, 26f), onPremLLM ? "Cloud" : "On-prem")) { onPremLLM = !onPremLLM; SetToast(onPremLLM ? "Switched to ON-PREM / air-gapped LLM — no 3rd-party API, no exposure penalty. Runs on your GPU cluster." : "Switched to PUBLIC CLOUD LLM — cheaper/easier, but classified domains will attract extra attacks."); }

        // Reasoning effort (cost-vs-power).
        float ryy = y + 48f + 4 * 48f + 2f + 48f;
        Rect rr = new Rect(x + 8f, ryy, w - 16f, 44f);
        DrawRect(rr, new Color(0.5f, 0.5f, 0.95f, 0.1f));
        DrawOutline(rr, new Color(0.55f, 0.5f, 0.95f, 0.55f), 1f);
        DrawLabel(new Rect(x + 18f, ryy + 4f, 220f, 18f), "Reasoning effort: " + ReasonName[aiReason],
            Color.white, 13, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(x + 18f, ryy + 23f, 230f, 16f), "AI power x" + ReasonPower[aiReason].ToString("0.00") + "  ·  " + (onPremLLM ? "GPU load" : "tokens") + " x" + ReasonTokMul[aiReason].ToString("0.0"),
            new Color(0.68f, 0.72f, 0.82f));
        float bw = 64f, gap = 6f;
        // Right-aligns three 64 px buttons with 6 px gaps and a 10 px margin: the first starts at
        // rr.xMax − 214.
        float segL = rr.xMax - (3 * bw) - (2 * gap) - 10f;
        for (int i = 0; i < 3; i++)
        {
            bool act = aiReason == i;
            Rect b = new Rect(segL + i * (bw + gap), ryy + 9f, bw, 26f);
            // Fixed colours for reasoning levels 0, 1 and 2. The loop assumes ReasonName,
            // ReasonPower and ReasonTokMul have three entries.
            Color c = i == 0 ? new Color(0.5f, 0.75f, 0.6f) : (i == 1 ? new Color(0.55f, 0.6f, 0.9f) : new Color(0.9f, 0.55f, 0.4f));
            DrawRect(b, act ? new Color(c.r, c.g, c.b, 0.35f) : new Color(1f, 1f, 1f, 0.05f));
            if (act) DrawOutline(b, c, 2f);
            // The button has no content and sits over the tinted rect. The label is drawn after it
            // so the text stays visible on top.
            if (GUI.Button(b, GUIContent.none)) { aiReason = i; SetToast("Reasoning effort: " + ReasonName[i] + " — AI power x" + ReasonPower[i].ToString("0.00") + ", " + (onPremLLM ? "GPU" : "token") + " usage x" + ReasonTokMul[i].ToString("0.0") + "."); }
            DrawLabel(b, ReasonName[i], act ? Color.white : new Color(0.8f, 0.83f, 0.9f), 12, act ? FontStyle.Bold : FontStyle.Normal, TextAnchor.MiddleCenter);
        }
    }

    /// <summary>
    /// Draws a pulsing highlight around the selected non-agent tower. pulse swings 0 to 1 via
    /// sin(5t), so the inner ring radius moves between rad + 5 and rad + 10 and the outer ring
    /// between rad + 11 and rad + 18.
    /// </summary>
    private void HighlightEditedTower()
    {
        if (selectedTower == null || selectedTower.isAgent) return;
        Vector2 c = CellCenter(selectedTower.cell); float rad = cell * 0.44f;
        float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 5f);
        Color hl = new Color(1f, 0.86f, 0.32f);
        DrawDisc(c, rad + 5f + pulse * 5f, new Color(hl.r, hl.g, hl.b, 0.16f));
        DrawRing(c, rad + 5f + pulse * 5f, new Color(hl.r, hl.g, hl.b, 0.95f));
        DrawRing(c, rad + 11f + pulse * 7f, new Color(hl.r, hl.g, hl.b, 0.4f));
        // The caption is centred on the tower and lifted above the rings by rad + 0.3 cell + 16
        // px.
        DrawLabel(new Rect(c.x - 80f, c.y - rad - cell * 0.3f - 16f, 160f, 16f),
            "▼ editing " + selectedTower.Kind.name, hl, 11, FontStyle.Bold, TextAnchor.MiddleCenter);
    }

    /// <summary>
    /// Draws the course list for the selected tower. Card height grows with the catalog, 92 + 46
    /// per course, so 4 courses give 276 px. A purchase marks the course, charges money and starts
    /// training.
    /// </summary>
    private void DrawSkillTree()
    {
        if (!skillTreeOpen || app != AppState.Playing) return;
        Tower tw = selectedTower;
        // Closes itself rather than drawing for a missing selection or an agent tower.
        if (tw == null || tw.isAgent) { skillTreeOpen = false; return; }
        Course[] courses = CourseCatalog(tw.Kind.badge);
        int n = courses.Length;
        float w = 580f, h = 92 + n * 46;
        float x = (viewWidth - w) / 2f, y = Mathf.Max(TOP + 16f, (viewHeight - h) / 2f);
        Rect card = new Rect(x, y, w, h);
        DrawRect(new Rect(0f, 0f, viewWidth, viewHeight), new Color(0f, 0f, 0f, 0.5f));
        // The highlight is drawn after the dim and before the card, so the tower shows above the
        // darkened view.
        HighlightEditedTower();
        DrawRect(new Rect(x + 6f, y + 8f, w, h), new Color(0f, 0f, 0f, 0.45f));
        DrawRect(card, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(x, y, w, 2f), new Color(1f, 1f, 1f, 0.1f));
        DrawOutline(card, new Color(1f, 1f, 1f, 0.08f), 1f);
        DrawLabel(new Rect(x + 16f, y + 9f, w - 60f, 24f), tw.Kind.name + "  —  COURSES & CERTS", Color.white, 17, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(x + 16f, y + 33f, w - 32f, 16f), "Courses send the dev OFFLINE in training (like leave) — +8% firepower & +5% vs its bug type.", new Color(0.68f, 0.73f, 0.85f), 11);
        if (GUI.Button(new Rect(card.xMax - 30f, y + 8f, 22f, 22f), "x")) { skillTreeOpen = false; mgmtPanelOpen = true; }
        // A tower with training time left cannot start another course. The button still responds,
        // but only with a toast.
        bool busy = tw.trainLeft > 0f;
        for (int i = 0; i < n; i++)
        {
            Course c = courses[i];
            // Course i is owned when bit i of coursesMask is set, which limits the catalog to 32
            // courses.
            bool owned = (tw.coursesMask & (1 << i)) != 0;
            // The displayed and charged price is the catalog cost passed through Dom.
            int co = Dom(c.cost);
            Color cc = CatColor(c.cat);
            float ry = y + 58f + i * 46;
            Rect row = new Rect(x + 12f, ry, w - 24f, 40f);
            DrawRect(row, owned ? new Color(0.2f, 0.45f, 0.28f, 0.4f) : new Color(1f, 1f, 1f, 0.04f));
            DrawOutline(row, owned ? new Color(0.45f, 0.9f, 0.55f, 0.7f) : new Color(cc.r, cc.g, cc.b, 0.35f), 1f);
            DrawRect(new Rect(row.x, ry, 4f, 40f), cc);
            DrawLabel(new Rect(row.x + 14f, ry + 4f, 430f, 18f), c.name, owned ? new Color(0.82f, 1f, 0.86f) : Color.white, 14, FontStyle.Bold);
            DrawLabel(new Rect(row.x + 14f, ry + 22f, 320f, 15f), "+5% vs " + CatName(c.cat) + " bugs  ·  +8% firepower", cc, 11, FontStyle.Normal);
            Rect b = new Rect(row.xMax - 96f, ry + 7f, 86f, 26f);
            if (owned)
            {
                DrawLabel(b, "DONE", new Color(0.55f, 0.95f, 0.62f), 13, FontStyle.Bold, TextAnchor.MiddleCenter);
            }
            else
            {
                bool can = money >= co;
                // Stays clickable and only tints — each refusal gets a reason toast.
                Color keep = GUI.color;
                // The previous GUI.color is saved and restored after the button so the tint only
                // affects this button.
                if (busy || !can) GUI.color = new Color(1f, 0.72f, 0.6f, 1f);
                if (GUI.Button(b, can ? "Learn " + FormatMoney(co) : "Need " + FormatMoney(co)))
                {
                    if (busy) SetToast(tw.Kind.name + " is already in training/onboarding this sprint — finish that first, then enroll in another course.");
                    else if (!can) SetToast(c.name + " costs " + FormatMoney(co) + " — you have " + FormatMoney(Mathf.RoundToInt(money)) + ". Not blocked, just not enough budget yet.");
                    else
                    {
                        // Sets the bit first so skillTier is recomputed from the updated mask,
                        // then charges money and adds the cost to invested.
                        tw.coursesMask |= (1 << i);
                        tw.skillTier = CourseCount(tw.coursesMask);
                        money -= co; tw.invested += co;
                        // Training time shrinks with level but never drops below 5: level 2 gives
                        // 6.8, level 4 would give 3.6 and is clamped to 5.
                        tw.trainLeft = Mathf.Max(5f, 10f - tw.level * 1.6f);
                        SetToast(tw.Kind.name + " sent to course: " + c.name + " — off the floor in training this sprint, back stronger vs " + CatName(c.cat) + ".");
                    }
                }
                GUI.color = keep;
            }
        }
        // The footer reflects the busy state read before the loop, so a course bought this frame
        // changes it on the next frame.
        string foot = busy ? tw.Kind.name + " is busy (in training / onboarding / on leave) — finish that first." : "Tip: a dev on a course is in training this sprint and won't fight at full strength.";
        DrawLabel(new Rect(x + 16f, card.yMax - 22f, w - 32f, 16f), foot, new Color(0.66f, 0.7f, 0.8f), 11);
    }

    /// <summary>
    /// Draws the workstation tiers for the selected tower, one row per HwName entry. Tiers up to
    /// hwLevel are owned, hwLevel + 1 is the only one that can be bought, and the rest are locked.
    /// </summary>
    private void DrawHwPanel()
    {
        if (!hwPanelOpen || app != AppState.Playing) return;
        Tower tw = selectedTower;
        // As with the course panel, the panel closes itself instead of drawing when there is no
        // valid non-agent selection.
        if (tw == null || tw.isAgent) { hwPanelOpen = false; return; }
        Color roleColor = new Color(0.6f, 0.8f, 0.95f);
        int n = HwName.Length;
        float w = 560f, h = 92 + n * 46;
        float x = (viewWidth - w) / 2f, y = Mathf.Max(TOP + 16f, (viewHeight - h) / 2f);
        Rect card = new Rect(x, y, w, h);
        DrawRect(new Rect(0f, 0f, viewWidth, viewHeight), new Color(0f, 0f, 0f, 0.5f));
        HighlightEditedTower();
        DrawRect(new Rect(x + 6f, y + 8f, w, h), new Color(0f, 0f, 0f, 0.45f));
        DrawRect(card, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(x, y, w, 2f), new Color(1f, 1f, 1f, 0.1f));
        DrawOutline(card, new Color(1f, 1f, 1f, 0.08f), 1f);
        DrawLabel(new Rect(x + 16f, y + 9f, w - 60f, 24f), tw.Kind.name + "  —  WORKSTATION", Color.white, 17, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(x + 16f, y + 33f, w - 32f, 16f), "Better hardware = more range & damage. Upgrade one tier at a time.", new Color(0.68f, 0.73f, 0.85f), 11);
        if (GUI.Button(new Rect(card.xMax - 30f, y + 8f, 22f, 22f), "x")) { hwPanelOpen = false; mgmtPanelOpen = true; }
        bool busy = false;
        for (int i = 0; i < n; i++)
        {
            bool owned = i <= tw.hwLevel;
            bool next = i == tw.hwLevel + 1;
            // Price rises by 50 per tier before Dom: tier 1 costs 70, tier 2 costs 120, tier 3
            // costs 170.
            int co = Dom(70 + (i - 1) * 50);
            float ry = y + 58f + i * 46;
            Rect row = new Rect(x + 12f, ry, w - 24f, 40f);
            DrawRect(row, owned ? new Color(0.2f, 0.4f, 0.5f, 0.4f) : (next ? new Color(roleColor.r, roleColor.g, roleColor.b, 0.14f) : new Color(1f, 1f, 1f, 0.04f)));
            DrawOutline(row, owned ? new Color(0.45f, 0.8f, 0.95f, 0.7f) : (next ? roleColor : new Color(1f, 1f, 1f, 0.16f)), next ? 2 : 1);
            DrawDisc(new Vector2(row.x + 18f, ry + 20f), 9f, owned ? new Color(0.45f, 0.8f, 0.95f) : (next ? roleColor : new Color(0.35f, 0.38f, 0.46f)));
            DrawLabel(new Rect(row.x + 36f, ry + 4f, 360f, 18f), HwName[i], owned ? new Color(0.82f, 0.95f, 1f) : (next ? Color.white : new Color(0.72f, 0.76f, 0.84f)), 13, FontStyle.Bold, TextAnchor.MiddleLeft);
            DrawLabel(new Rect(row.x + 36f, ry + 22f, 360f, 15f), HwPerk[i], new Color(0.7f, 0.78f, 0.9f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
            Rect b = new Rect(row.xMax - 100f, ry + 7f, 90f, 26f);
            // The current tier shows IN USE and lower tiers show owned.
            if (i <= tw.hwLevel)
            {
                DrawLabel(b, i == tw.hwLevel ? "IN USE" : "owned", new Color(0.55f, 0.9f, 0.95f), 12, FontStyle.Bold, TextAnchor.MiddleCenter);
            }
            else if (next)
            {
                bool can = money >= co;
                // Stays clickable and only tints — a refusal gets a reason toast.
                Color keep = GUI.color;
                // The tint is only applied when money is short, and GUI.color is restored after
                // the button.
                if (!can) GUI.color = new Color(1f, 0.72f, 0.6f, 1f);
                if (GUI.Button(b, can ? "Buy " + FormatMoney(co) : "Need " + FormatMoney(co)))
                {
                    // Each click advances exactly one tier and adds the cost to invested. The new
                    // hwLevel makes the following row buyable on the next frame.
                    if (can) { money -= co; tw.invested += co; tw.hwLevel++; SetToast(tw.Kind.name + " got a " + HwName[i] + " — +range."); }
                    else SetToast(HwName[i] + " costs " + FormatMoney(co) + " — you have " + FormatMoney(Mathf.RoundToInt(money)) + ". Not blocked, just not enough budget yet (earn revenue or sell an idle dev).");
                }
                GUI.color = keep;
            }
            else
            {
                // Tiers more than one step above hwLevel have no button and stay LOCKED until the
                // ones in between are bought.
                DrawLabel(b, "LOCKED", new Color(0.6f, 0.62f, 0.7f), 11, FontStyle.Bold, TextAnchor.MiddleCenter);
            }
        }
        string foot = busy ? tw.Kind.name + " is busy — finish current training first." : "Tip: setting up a new machine takes this sprint (dev in setup).";
        DrawLabel(new Rect(x + 16f, card.yMax - 22f, w - 32f, 16f), foot, new Color(0.66f, 0.7f, 0.8f), 11);
    }
}
