/*
 * Draws three modal IMGUI panels for the playing state (deploy pipeline tier, dependency rot, and
 * legal/compliance) and runs a kill switch that removes some live regression enemies. Each panel
 * returns at once unless its open flag is set and the app is Playing. It then dims the whole view,
 * draws a centred card, stores that card's rect in a field and offers an "x" button that clears
 * the flag. Displayed figures are read from shared state such as covBuf, money, deployStack and
 * depRot. State changes only through the Buy/Hire calls, the inline certification purchase and the
 * close buttons. Purchase buttons wrap GUI.Button in a GUI.enabled toggle and reset it to true so
 * later controls are not left greyed out.
 */
using System;
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour
{
    private void DrawPipelinePanel()
    {
        if (!pipelinePanelOpen || app != AppState.Playing) return;
        // The card is centred vertically but never placed above TOP + 16. For example, a 600-high
        // view gives (600 - 326) / 2 = 137, which is used only if it exceeds TOP + 16.
        float w = 480f, h = 326f, x = (viewWidth - w) / 2f, y = Mathf.Max(TOP + 16f, (viewHeight - h) / 2f);
        // The rect is reassigned every frame the panel is drawn, so it always matches the current
        // view size.
        var r = new Rect(x, y, w, h); pipelinePanelRect = r;
        Color accent = new Color(0.40f, 0.85f, 0.70f);
        // A full-view 50% black overlay is drawn first, then an offset shadow, then the card on
        // top; this draw order sets the layering.
        DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0, 0, 0, 0.50f));
        DrawRect(new Rect(x + 5f, y + 6f, w, h), new Color(0f, 0f, 0f, 0.40f));
        DrawRect(r, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(x, y, w, 4f), accent);
        DrawOutline(r, new Color(accent.r, accent.g, accent.b, 0.7f), 2f);
        DrawLabel(new Rect(x + 14, y + 9, w - 60, 22), "DEPLOY PIPELINE — how you ship to PROD", Color.white, 15, FontStyle.Bold, TextAnchor.MiddleLeft);
        if (GUI.Button(new Rect(r.xMax - 30, y + 8, 22, 22), "x")) pipelinePanelOpen = false;
        DrawLabel(new Rect(x + 14, y + 32, w - 28, 15), "Higher tier = fewer deploy regressions — but costs upkeep & needs DevOps/Infra skill.", new Color(0.66f, 0.72f, 0.84f), 10);

        string[] names = { "ship by hand — no gate, no rollback", "auto build & test — a red build blocks the deploy", "declarative deploys + auto-rollback of bad ships" };
        // The loop covers tiers 0 to 2, matching the three entries in names and the three in the
        // inline upkeep array.
        for (int i = 0; i < 3; i++)
        {
            // Rows are 50 px tall on a 56 px pitch, so row 0 starts at y+54 and row 2 at y+166;
            // the health readout below is placed from the same numbers.
            float py = y + 54 + i * 56;
            bool act = deployStack == i;
            // Tiers never lock in endless mode. Otherwise a tier stays locked while the selected
            // mission index is below DeployUnlock(i), and the label shows that index plus one.
            bool locked = !endless && selMission < DeployUnlock(i);
            var row = new Rect(x + 12, py, w - 24, 50);
            DrawRect(row, act ? new Color(accent.r, accent.g, accent.b, 0.22f) : new Color(1f, 1f, 1f, locked ? 0.02f : 0.05f));
            DrawOutline(row, act ? accent : new Color(1f, 1f, 1f, 0.12f), act ? 2 : 1);
            DrawLabel(new Rect(row.x + 10, py + 4, w - 150, 18), DeployName(i), locked ? new Color(0.55f, 0.57f, 0.64f) : Color.white, 13, FontStyle.Bold, TextAnchor.MiddleLeft);
            DrawLabel(new Rect(row.x + 10, py + 22, w - 150, 15), names[i], new Color(0.7f, 0.74f, 0.84f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);
            // Upkeep starts from a base of 0, 14 or 30 per tier, is multiplied by InfraScale and
            // rounded, then passed through Dom. For example, tier 2 with a scale of 1.5 gives 45
            // before Dom. Tier 0 skips the cost text entirely.
            DrawLabel(new Rect(row.x + 10, py + 36, w - 150, 13), i == 0 ? "no setup · no upkeep" : "setup " + FormatMoney(DeploySetupCost(i)) + " · upkeep " + FormatMoney(Dom(Mathf.RoundToInt(new int[]{0, 14, 30}[i] * InfraScale()))) + "/spr · needs Infra " + DeployInfraNeed(i).ToString("0.0"), new Color(0.6f, 0.7f, 0.82f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);
            var b = new Rect(r.xMax - 112, py + 12, 98, 26);
            if (act) DrawLabel(b, "ACTIVE", accent, 13, FontStyle.Bold, TextAnchor.MiddleCenter);
            else if (locked) DrawLabel(b, "Unlocks M" + (DeployUnlock(i) + 1), new Color(0.60f, 0.60f, 0.68f), 11, FontStyle.Bold, TextAnchor.MiddleCenter);
            else
            {
                // Only a move to a higher tier the player cannot afford is disabled. Downshifting
                // to a lower tier is always clickable whatever the money, and the active tier
                // never reaches this branch.
                GUI.enabled = !(i >= deployStack && money < DeploySetupCost(i));
                // The caption is "Downshift" for lower tiers, "Use" when setup costs nothing, and
                // the price otherwise; every click goes through BuyDeployTier.
                if (GUI.Button(b, i < deployStack ? "Downshift" : (DeploySetupCost(i) == 0 ? "Use" : FormatMoney(DeploySetupCost(i))))) BuyDeployTier(i);
                GUI.enabled = true;
            }
        }
        // pipeline-health readout
        float dy = y + 54 + 3 * 56 + 4;
        // The health readout appears only for tiers above manual, because tier 0 has no Infra
        // requirement to compare against.
        if (deployStack > 0)
        {
            float need = DeployInfraNeed(deployStack);
            // "good" compares the current Infra coverage with the active tier's need and picks
            // between the self-healing and drifting messages.
            float cov = covBuf[(int)PeakCategory.Infra]; bool good = cov >= need;
            DrawLabel(new Rect(x + 14, dy, 110, 14), "Pipeline health", new Color(0.8f, 0.85f, 0.95f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
            var bar2 = new Rect(x + 120, dy + 2, 150, 10); DrawRect(bar2, new Color(0, 0, 0, 0.35f));
            // Health above 0.6 shows green and above 0.3 amber; exactly 0.6 is therefore amber and
            // exactly 0.3 red.
            Color hc = pipelineHealth > 0.6f ? new Color(0.5f, 0.9f, 0.6f) : (pipelineHealth > 0.3f ? new Color(0.95f, 0.8f, 0.4f) : new Color(0.95f, 0.5f, 0.45f));
            // Clamping keeps the fill inside the 150 px track even if pipelineHealth leaves the
            // 0–1 range.
            DrawRect(new Rect(bar2.x, bar2.y, bar2.width * Mathf.Clamp01(pipelineHealth), 10), hc);
            DrawLabel(new Rect(bar2.xMax + 8, dy, 170, 14), Mathf.RoundToInt(pipelineHealth * 100) + "%  ·  hit \u00D7" + PipelineStabilityMul().ToString("0.00") + " · regr \u00D7" + PipelineRegressionMul().ToString("0.00"), hc, 9, FontStyle.Normal);
            DrawLabel(new Rect(x + 14, dy + 16, w - 28, 14), good ? "Skill-covered — Infra " + cov.ToString("0.0") + "/" + need.ToString("0.0") + " (self-healing)" : "DRIFTING — Infra " + cov.ToString("0.0") + "/" + need.ToString("0.0") + " — staff/train DevOps or it rots toward Manual", good ? new Color(0.55f, 0.9f, 0.62f) : new Color(0.97f, 0.7f, 0.4f), 10, FontStyle.Bold);
        }
        // The regulated-domain warning needs both a positive domain sensitivity and a tier below
        // the recommended one.
        if (DomainSensitivity() > 0f && deployStack < RecommendedDeploy())
            DrawLabel(new Rect(x + 14, r.yMax - 22, w - 28, 14), "⚠ Regulated domain — a weak pipeline turns regressions into BREACHES.", new Color(1f, 0.7f, 0.4f), 10, FontStyle.Bold);
    }

    private void DrawDependenciesPanel()
    {
        if (!depPanelOpen || app != AppState.Playing) return;
        float w = 480f, h = 282f, x = (viewWidth - w) / 2f, y = Mathf.Max(TOP + 16f, (viewHeight - h) / 2f);
        var r = new Rect(x, y, w, h); depPanelRect = r;
        Color accent = new Color(0.55f, 0.80f, 0.50f);
        DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0, 0, 0, 0.50f));
        DrawRect(new Rect(x + 5f, y + 6f, w, h), new Color(0f, 0f, 0f, 0.40f));
        DrawRect(r, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(x, y, w, 4f), accent);
        DrawOutline(r, new Color(accent.r, accent.g, accent.b, 0.7f), 2f);
        DrawLabel(new Rect(x + 14, y + 9, w - 60, 22), "DEPENDENCIES & SUPPLY CHAIN", Color.white, 15, FontStyle.Bold, TextAnchor.MiddleLeft);
        if (GUI.Button(new Rect(r.xMax - 30, y + 8, 22, 22), "x")) depPanelOpen = false;
        DrawLabel(new Rect(x + 14, y + 32, w - 28, 15), "Libraries rot — unpatched CVEs become Security bugs, then breaches on regulated PROD.", new Color(0.66f, 0.72f, 0.84f), 10);

        // The library count grows with shipped features, plus 2 for on-prem LLM, and is held
        // between 6 and 40. For example, 10 features with on-prem gives 18.
        int libs = Mathf.Clamp(6 + featuresShipped + (onPremLLM ? 2 : 0), 6, 40);
        float dsens = DomainSensitivity();
        // The rot growth estimate per sprint scales with libs/12, domain sensitivity and wave
        // progress capped at wave 30. For example, 12 libs, sensitivity 0 and wave 15 give 1.8 × 1
        // × 1 × 1.3 = 2.34.
        float growth = 1.8f * (libs / 12f) * (1f + 0.5f * dsens) * (1f + Mathf.Clamp01(wave / 30f) * 0.6f);
        float need = DepHygieneNeed();
        float cov = covBuf[(int)PeakCategory.Security];
        // The bot counts as patching only when owned and something can triage it: Security
        // coverage of at least 1, or a DO or SEC role.
        bool bot = depBotOwned && (cov >= 1f || HaveRole("DO") || HaveRole("SEC"));
        // Patch capacity adds 14 for a working bot, 10 when coverage meets the need and 8 for a
        // SEC role, for at most 32.
        float patch = (bot ? 14f : 0f) + (cov >= need ? 10f : 0f) + (HaveRole("SEC") ? 8f : 0f);
        // A positive net means rot is rising; the readout shows it amber and with a leading "+".
        float net = growth - patch;
        // A SEC role multiplies leaks by 0.45, and coverage lowers them further from ×1 at 0 down
        // to ×0.6 at 3 or more.
        float biasMul = (HaveRole("SEC") ? 0.45f : 1f) * Mathf.Lerp(1f, 0.6f, Mathf.Clamp01(cov / 3f));
        // Leaks start only above 20 rot and are capped at 6. For example, depRot 60 with
        // sensitivity 0 and multiplier 1 gives (40 / 100) × 5 = 2.
        int leakRate = depRot > 20f ? Mathf.Min(6, Mathf.RoundToInt((depRot - 20f) / 100f * 5f * (1f + dsens) * biasMul)) : 0;

        DrawLabel(new Rect(x + 14, y + 58, 120, 14), "Supply-chain rot", new Color(0.8f, 0.85f, 0.95f), 11, FontStyle.Bold);
        var bar = new Rect(x + 132, y + 60, 190, 10); DrawRect(bar, new Color(0, 0, 0, 0.35f));
        // Rot below 25 shows green and below 55 amber; the bar fills depRot/100 of its width,
        // clamped.
        Color rc = depRot < 25f ? new Color(0.5f, 0.9f, 0.6f) : (depRot < 55f ? new Color(0.95f, 0.8f, 0.4f) : new Color(0.95f, 0.5f, 0.45f));
        DrawRect(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(depRot / 100f), 10), rc);
        DrawLabel(new Rect(bar.xMax + 8, y + 58, 140, 14), Mathf.RoundToInt(depRot) + "%  ·  net " + (net >= 0 ? "+" : "") + net.ToString("0.0") + "/spr", net <= 0 ? new Color(0.55f, 0.9f, 0.6f) : new Color(0.97f, 0.7f, 0.4f), 10, FontStyle.Bold);
        DrawLabel(new Rect(x + 14, y + 76, w - 28, 14), leakRate > 0 ? "Leaking ~" + leakRate + " Security bug(s)/wave into PROD now." : "Below the 20% deadzone — no leaks yet.", leakRate > 0 ? new Color(0.97f, 0.62f, 0.45f) : new Color(0.6f, 0.85f, 0.65f), 10);

        // patch state card
        DrawLabel(new Rect(x + 14, y + 98, w - 28, 14), "Security coverage " + cov.ToString("0.0") + " / need " + need.ToString("0.0") + "   ·   patch cadence: " + (bot ? "BOT + bench" : (depBotOwned ? "BOT (no triage!)" : (cov >= need) ? "MANUAL (bench)" : "NONE")), (cov >= need || bot) ? new Color(0.6f, 0.86f, 0.7f) : new Color(0.97f, 0.7f, 0.4f), 11, FontStyle.Bold);

        // Dependency Update Bot purchase card
        var c = new Rect(x + 12, y + 122, w - 24, 46);
        // An owned bot gets a tinted fill and a 2 px accent outline; otherwise the card is faint
        // with a 1 px outline.
        DrawRect(c, depBotOwned ? new Color(accent.r, accent.g, accent.b, 0.20f) : new Color(1f, 1f, 1f, 0.05f));
        DrawOutline(c, depBotOwned ? accent : new Color(1f, 1f, 1f, 0.12f), depBotOwned ? 2 : 1);
        DrawLabel(new Rect(c.x + 10, y + 126, w - 150, 18), "Dependency Update Bot", Color.white, 13, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(c.x + 10, y + 144, w - 150, 15), "setup " + FormatMoney(DepBotCost()) + " · upkeep " + FormatMoney(Dom(Mathf.RoundToInt(10f * InfraScale()))) + "/spr · needs Security/DevOps", new Color(0.7f, 0.74f, 0.84f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);
        var b = new Rect(r.xMax - 112, y + 130, 98, 26);
        if (depBotOwned) DrawLabel(b, "ACTIVE", accent, 13, FontStyle.Bold, TextAnchor.MiddleCenter);
        else
        {
            // Enabling the bot requires money of at least DepBotCost; BuyDepBot handles the
            // purchase itself.
            GUI.enabled = money >= DepBotCost();
            if (GUI.Button(b, "Enable " + FormatMoney(DepBotCost()))) BuyDepBot();
            GUI.enabled = true;
        }
        // The owned-but-untriaged warning takes precedence; the recommendation line shows only
        // when the bot is not owned and RecommendedDepInvest returns 1.
        if (depBotOwned && !bot) DrawLabel(new Rect(x + 14, y + 174, w - 28, 14), "⚠ Bot owned but no SEC/DevOps to triage — 0 heal, still paying upkeep.", new Color(0.97f, 0.55f, 0.45f), 10, FontStyle.Bold);
        else if (RecommendedDepInvest() == 1 && !depBotOwned) DrawLabel(new Rect(x + 14, y + 174, w - 28, 14), "Long/regulated run — enable the bot or staff a Security bench.", new Color(0.95f, 0.8f, 0.45f), 10, FontStyle.Italic);
        DrawLabel(new Rect(x + 14, r.yMax - 22, w - 28, 14), "Manual patching (a Security bench) is free — but competes with attack defense.", new Color(0.62f, 0.66f, 0.76f), 10);
    }

    private void DrawLegalPanel()
    {
        if (!legalPanelOpen || app != AppState.Playing) return;
        // The card is 40 px taller when fraud is relevant, to fit the fraud card drawn at y+208.
        float w = 480f, h = FraudRelevant() ? 280 : 240, x = (viewWidth - w) / 2f, y = Mathf.Max(TOP + 16f, (viewHeight - h) / 2f);
        var r = new Rect(x, y, w, h); legalPanelRect = r;
        Color accent = new Color(0.55f, 0.62f, 0.92f);
        DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0f, 0f, 0f, 0.5f));
        DrawRect(new Rect(x + 5f, y + 6f, w, h), new Color(0f, 0f, 0f, 0.4f));
        DrawRect(r, new Color(0.08f, 0.09f, 0.14f, 0.99f));
        DrawRect(new Rect(x, y, w, 4f), accent);
        DrawOutline(r, new Color(accent.r, accent.g, accent.b, 0.7f), 2f);
        DrawLabel(new Rect(x + 14, y + 9, w - 60, 22), "LEGAL & COMPLIANCE", Color.white, 15, FontStyle.Bold, TextAnchor.MiddleLeft);
        if (GUI.Button(new Rect(r.xMax - 30, y + 8, 22, 22), "x")) legalPanelOpen = false;
        // An empty regLaw selects the unregulated text; otherwise the law name is put into the
        // breach sentence.
        DrawLabel(new Rect(x + 14, y + 32, w - 28, 15), curMission.regLaw == "" ? "Unregulated domain — compliance is optional here." : curMission.regLaw + " regulation: a leaked critical bug can become a reportable BREACH.", new Color(0.66f, 0.72f, 0.84f), 10);

        // breaches vs limit, with a progress bar
        int lim = curMission.breachLimit;
        // A limit of 999 or more is treated as no limit. Otherwise the colour is red at or over
        // the limit, amber one breach below it, and blue before that.
        Color bc = lim >= 999 ? new Color(0.6f, 0.85f, 0.65f) : (breaches >= lim ? new Color(0.97f, 0.4f, 0.4f) : (breaches >= lim - 1 ? new Color(0.97f, 0.7f, 0.4f) : new Color(0.72f, 0.85f, 0.95f)));
        DrawLabel(new Rect(x + 14, y + 54, w - 28, 15), lim >= 999 ? ("Breaches so far: " + breaches + "  (no hard limit on this domain)") : ("Breaches: " + breaches + " / " + lim + " allowed before regulator SHUTDOWN"), bc, 12, FontStyle.Bold);
        float catchRate = ComplianceCatch(); bool compliant = FullyCompliant();
        DrawLabel(new Rect(x + 14, y + 76, 150, 14), "Incident catch rate", new Color(0.8f, 0.85f, 0.95f), 11, FontStyle.Bold);
        var bar = new Rect(x + 150, y + 78, 180, 10); DrawRect(bar, new Color(0, 0, 0, 0.35f));
        // The fill width is catchRate times the 180 px track, and the fill is green only when
        // FullyCompliant holds.
        DrawRect(new Rect(bar.x, bar.y, bar.width * catchRate, 10), compliant ? new Color(0.4f, 0.95f, 0.5f) : new Color(0.6f, 0.78f, 0.95f));
        DrawLabel(new Rect(bar.xMax + 8, y + 76, 130, 14), Mathf.RoundToInt(catchRate * 100) + "% caught internally", new Color(0.8f, 0.85f, 0.9f), 10, FontStyle.Bold);

        // Only non-agent towers whose kind carries the "SEC" badge count toward the Security
        // requirement.
        int sec = 0; foreach (var t in towers) if (!t.isAgent && t.Kind.badge == "SEC") sec++;
        // The three named high-stakes laws, or an AI-Act security flag, raise the targets from 1
        // Security and 2 legal to 2 and 3.
        bool critComply = curMission.regLaw == "Safety-critical" || curMission.regLaw == "Top secret" || curMission.regLaw == "Planetary safety" || curMission.aiActNeedsSecurity;
        int needSec = critComply ? 2 : 1, needLegal = critComply ? 3 : 2;
        if (compliant) DrawLabel(new Rect(x + 14, y + 96, w - 28, 15), "✓ FULLY COMPLIANT — critical leaks are GUARANTEED caught; no random breach.", new Color(0.55f, 0.95f, 0.6f), 11, FontStyle.Bold);
        else
        {
            // Each shortfall adds a fragment ending in ", ", and TrimEnd removes the last
            // separator. For example, uncertified with 0 of 2 Security and 3 of 3 legal gives
            // "cert, 2× Security".
            string miss = (certified ? "" : "cert, ") + (sec >= needSec ? "" : (needSec - sec) + "× Security, ") + (legalTeam >= needLegal ? "" : (needLegal - legalTeam) + "× legal, ");
            DrawLabel(new Rect(x + 14, y + 96, w - 28, 15), "Not fully compliant — missing: " + miss.TrimEnd(',', ' ') + ".", new Color(0.95f, 0.75f, 0.45f), 11, FontStyle.Bold);
        }

        // Legal/Compliance hire card
        var c = new Rect(x + 12, y + 118, w - 24, 40);
        DrawRect(c, legalTeam > 0 ? new Color(accent.r, accent.g, accent.b, 0.18f) : new Color(1f, 1f, 1f, 0.05f));
        DrawOutline(c, legalTeam > 0 ? accent : new Color(1f, 1f, 1f, 0.12f), 1f);
        DrawLabel(new Rect(c.x + 10, y + 122, w - 150, 16), "Legal / Compliance counsel" + (legalTeam > 0 ? "  ×" + legalTeam : ""), Color.white, 13, FontStyle.Bold);
        DrawLabel(new Rect(c.x + 10, y + 138, w - 150, 14), "+25% catch each · AI-Act oversight · " + FormatMoney(Dom(90)) + "/sprint salary", new Color(0.7f, 0.74f, 0.84f), 10);
        // Hiring is enabled only when money covers Dom(90), the same amount shown as the
        // per-sprint salary.
        var bL = new Rect(r.xMax - 112, y + 126, 98, 24); GUI.enabled = money >= Dom(90);
        // The reset of GUI.enabled is a separate statement after the if, so it runs whether or not
        // the button was clicked.
        if (GUI.Button(bL, "Hire " + FormatMoney(Dom(90)))) HireLegal(); GUI.enabled = true;

        // Certification + Fraud purchase cards
        var cc = new Rect(x + 12, y + 164, w - 24, 38);
        DrawRect(cc, certified ? new Color(accent.r, accent.g, accent.b, 0.18f) : new Color(1f, 1f, 1f, 0.05f));
        DrawOutline(cc, certified ? accent : new Color(1f, 1f, 1f, 0.12f), 1f);
        DrawLabel(new Rect(cc.x + 10, y + 168, w - 150, 16), "SOCKS2 / ISO-ish certification", Color.white, 13, FontStyle.Bold);
        DrawLabel(new Rect(cc.x + 10, y + 184, w - 150, 14), "+35% catch · enterprise trust · audits catch incidents early", new Color(0.7f, 0.74f, 0.84f), 10);
        var bC = new Rect(r.xMax - 112, y + 170, 98, 24);
        // Certification is bought inline: Dom(200) is deducted, the flag is set, popularity rises
        // by 12 capped at 100, and a toast is shown.
        if (certified) DrawLabel(bC, "CERTIFIED", accent, 12, FontStyle.Bold, TextAnchor.MiddleCenter);
        else { GUI.enabled = money >= Dom(200); if (GUI.Button(bC, "Get " + FormatMoney(Dom(200)))) { money -= Dom(200); certified = true; popularity = Mathf.Min(100f, popularity + 12f); SetToast("Earned SOCKS2/ISO-ish certification — enterprise trust up; audits now catch some incidents before they breach."); } GUI.enabled = true; }
        // The fraud card is drawn only when FraudRelevant returns true, which matches the taller
        // panel height chosen above.
        if (FraudRelevant())
        {
            var d = new Rect(x + 12, y + 208, w - 24, 38);
            DrawRect(d, fraudSysOwned ? new Color(accent.r, accent.g, accent.b, 0.18f) : new Color(1f, 1f, 1f, 0.05f));
            DrawOutline(d, fraudSysOwned ? accent : new Color(1f, 1f, 1f, 0.12f), 1f);
            DrawLabel(new Rect(d.x + 10, y + 212, w - 150, 16), "Fraud / AML detection system", Color.white, 13, FontStyle.Bold);
            DrawLabel(new Rect(d.x + 10, y + 228, w - 150, 14), "+30% catch on a money-moving domain · one-time purchase", new Color(0.7f, 0.74f, 0.84f), 10);
            var bF = new Rect(r.xMax - 112, y + 214, 98, 24);
            if (fraudSysOwned) DrawLabel(bF, "ACTIVE", accent, 12, FontStyle.Bold, TextAnchor.MiddleCenter);
            else { GUI.enabled = money >= FraudCost(); if (GUI.Button(bF, "Buy " + FormatMoney(FraudCost()))) BuyFraudSystem(); GUI.enabled = true; }
        }
        // The footer shows the AI Act requirement on missions that set aiActNeedsSecurity, and a
        // general compliance note otherwise.
        DrawLabel(new Rect(x + 14, r.yMax - 22, w - 28, 14), curMission.aiActNeedsSecurity ? "EU AI Act: AI roles need a Security Eng OR legal oversight — or instant shutdown." : "Compliance investment turns reportable breaches into internally-handled incidents.", new Color(0.62f, 0.66f, 0.76f), 10);
    }

    private void KillSwitch()
    {
        // The kill switch works only at rollout tier 2, after launch, with Infra coverage of at
        // least 2, and once per wave.
        if (rolloutTier != 2 || !launched || covBuf[(int)PeakCategory.Infra] < 2f || killSwitchUsedThisWave) return;
        // The first pass counts every live enemy of the two regression kinds, which sets the
        // quota.
        int active = 0;
        foreach (var e in enemies) if (e.alive && (e.kind == infLoop || e.kind == race)) active++;
        // Mathf.RoundToInt rounds halves to even, so 1 active gives 0, 3 gives 2 and 5 gives 2.
        int quota = Mathf.RoundToInt(active * 0.5f);
        int rolled = 0;
        // The second pass removes the first "quota" matching live enemies in list order and stops
        // once the quota is used up.
        foreach (var e in enemies)
        {
            if (quota <= 0) break;
            if (!e.alive) continue;
            if (e.kind == infLoop || e.kind == race) { e.alive = false; quota--; rolled++; }
        }
        // also pull the same tags still waiting in the spawn queue
        spawnQueue.RemoveAll(x => x == infLoop || x == race);
        // The flag is set even when nothing was removed, so a call that rolls back nothing still
        // uses up the wave's kill switch.
        killSwitchUsedThisWave = true;
        SetToast("Kill switch — bad rollout flagged off, " + rolled + " regression(s) rolled back.");
    }
}
