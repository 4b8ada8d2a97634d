/*
 * Draws the end-of-run screens and the immediate-mode drawing helpers for the board. DrawOverlay
 * shows a stats card over a dimmed screen, chooses its rows by endless or mission mode, and offers
 * retry and menu buttons. DrawCutscene animates the outro from cutsceneT and cutsceneKind. It
 * draws either frames from outroRT, while a clip plays, or a procedural scene. DrawBackground,
 * DrawPath and DrawVignette paint the board layers. All of them go through DrawRect, DrawRing and
 * DrawLine, which change GUI.color or GUI.matrix only for one draw and then restore it, and like
 * all GUI calls they need to run inside OnGUI.
 */
using UnityEngine;

/// <summary>Game-over/victory reports, cutscene drawing and OnGUI primitives.</summary>
public partial class VibeTowerDefense
{

    // ---------------- management-friendly screens ----------------
    void DrawOverlay(string title, string sub, Color col)
    {
        // victory & game-over reports (shared plain-language card)
        DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0, 0, 0, 0.82f));
        float cy = viewHeight / 2f;
        // Uptime is the share of production sprints without a leak: 20 prod sprints with 3 leak
        // sprints gives round(100*17/20) = 85. With no prod sprints it avoids dividing by zero and
        // reports 100 if the product launched, otherwise 0.
        int uptime = prodSprints > 0 ? Mathf.RoundToInt(100f * (prodSprints - prodLeakSprints) / prodSprints) : (launched ? 100 : 0);
        DrawLabel(new Rect(0, cy - 214f, viewWidth, 60), title, col, 48, FontStyle.Bold, TextAnchor.MiddleCenter);
        DrawLabel(new Rect(0, cy - 166f, viewWidth, 40), sub, new Color(0.92f, 0.92f, 0.96f), 17, FontStyle.Normal, TextAnchor.MiddleCenter);
        // Picks one of three quotes: endless mode, a won mission or a lost mission; curMission is
        // only read in the two mission variants.
        string line = endless
            ? "\"Proud of the agency — " + contractsDone + " client contracts delivered over " + wave + " sprints before we folded. #founder\""
            : (won
                ? "\"Thrilled — scaled " + curMission.name + " to " + peakUsers + " users at " + uptime + "% uptime over " + wave + " sprints. #buildinpublic\""
                : "\"Hard lessons shipping " + curMission.name + ". " + peakUsers + " peak users, " + uptime + "% uptime. We'll be back. #startuplife\"");
        DrawLabel(new Rect(viewWidth / 2 - 320, cy - 140f, 640, 34), line, new Color(0.62f, 0.86f, 0.98f), 13, FontStyle.Italic, TextAnchor.MiddleCenter);
        float cw = 500f, ch = 232f;
        // The card is centred horizontally and starts 104px above the screen middle, under the
        // title, subtitle and quote lines.
        Rect card = new Rect((viewWidth - cw) / 2f, cy - 104f, cw, ch);
        DrawRect(card, new Color(0.08f, 0.09f, 0.13f, 0.97f));
        // A 4px strip in the accent colour runs along the card's top edge, and the outline below
        // uses the same colour at 60% alpha.
        DrawRect(new Rect(card.x, card.y, card.width, 4f), col);
        DrawOutline(card, new Color(col.r, col.g, col.b, 0.6f), 2f);
        DrawLabel(new Rect(card.x + 18f, card.y + 8f, cw - 36f, 18f), endless ? "agency — final report" : AppName() + " — career card", new Color(0.7f, 0.78f, 0.9f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
        // labels and values are parallel arrays paired by index, so any row added to one must be
        // added to the other at the same position (8 rows in endless mode, 9 for a mission).
        string[] labels; string[] values;
        if (endless)
        {
            labels = new[] { "Mode", "Sprints survived", "Contracts delivered", "Live SLA projects", "Code quality", "GPU burned", "Max tech-debt", "Final budget" };
            values = new[] { "Endless agency", wave.ToString(), contractsDone.ToString(), liveContracts.Count.ToString(),
                Mathf.RoundToInt(codeQuality * 100f) + "%", gpuBurned + " GPU-sprints", maxTechDebt + "%", FormatMoney(money) };
        }
        else
        {
            // Upper-cases only the first character of each noun, which needs a non-empty string
            // from DefendNoun and PopNoun.
            labels = new[] { "Mission", "Sprints survived", char.ToUpper(DefendNoun()[0]) + DefendNoun().Substring(1), char.ToUpper(PopNoun()[0]) + PopNoun().Substring(1), "Final threat destroyed", "PROD uptime", "Features shipped", "Breaches", "Final budget" };
            // A negative finalDestroyPct prints a dash instead of a percentage.
            values = new[] { curMission.name + " (" + curMission.tag + ")", wave + " / " + maxWaves, defended + " ok · " + gotThrough + " lost", PopFormat() + " (" + Mathf.RoundToInt(popPct) + "%)", finalDestroyPct >= 0 ? Mathf.RoundToInt(finalDestroyPct) + "%" : "—", uptime + "%", featuresShipped.ToString(), breaches.ToString(), FormatMoney(money) };
        }
        for (int i = 0; i < labels.Length; i++)
        {
            // Rows are 19.5px apart starting 30px below the card top; with 9 rows the last starts
            // at 186 and ends at 204, inside the 232px card.
            float ry = card.y + 30f + i * 19.5f;
            DrawLabel(new Rect(card.x + 18f, ry, 250, 18), labels[i], new Color(0.68f, 0.72f, 0.82f), 13, FontStyle.Normal, TextAnchor.MiddleLeft);
            DrawLabel(new Rect(card.x + cw - 268, ry, 250, 18), values[i], Color.white, 13, FontStyle.Bold, TextAnchor.MiddleRight);
        }
        float y0 = card.yMax + 8f;
        // newBest switches both the text (star banner versus previous best) and the colour (gold
        // versus pale blue).
        DrawLabel(new Rect(0, y0, viewWidth, 28), "SCORE  " + finalScore + (newBest ? "     ★ NEW BEST!" : "     (best " + bestScore + ")"),
            newBest ? new Color(1f, 0.9f, 0.4f) : new Color(0.82f, 0.86f, 0.96f), 21, FontStyle.Bold, TextAnchor.MiddleCenter);
        DrawLabel(new Rect(0, y0 + 27, viewWidth, 16), "Screenshot this card for your LinkedIn flex.", new Color(0.6f, 0.66f, 0.78f), 12, FontStyle.Italic, TextAnchor.MiddleCenter);
        DrawLabel(new Rect(0, y0 + 45, viewWidth, 18), "AI ate the grunt work — judgment, security & the 3am page are still yours. Shipping is still hard.", new Color(0.8f, 0.84f, 0.94f), 13, FontStyle.Italic, TextAnchor.MiddleCenter);
        // GUI.Button returns true only on the frame it is clicked; retry restarts the same mode
        // with the current strategyChoice.
        if (GUI.Button(new Rect(viewWidth / 2f - 200f, y0 + 70f, 185f, 40), "Retry mission"))
        {
            if (endless) StartEndless(strategyChoice); else StartMission(strategyChoice);
        }
        if (GUI.Button(new Rect(viewWidth / 2f + 15f, y0 + 70f, 185f, 40), "Back to menu"))
        {
            app = AppState.Menu;
        }
    }

    /// <summary>
    /// Only these four mission tags get the planet and incoming-body scene in DrawCutscene; with no
    /// mission it returns false.
    /// </summary>
    bool IsSpaceMission() => curMission != null && (curMission.tag == "space" || curMission.tag == "aerospace" || curMission.tag == "airline" || curMission.tag == "military");

    void StartOutroVideo(bool win)
    {
        // Stopping here resets outroPlaying to 0, so DrawCutscene takes its procedural branch
        // rather than the video branch.
        StopOutroVideo();
    }

    /// <summary>
    /// outroPlaying is the flag DrawCutscene checks; zero means no clip frames are drawn.
    /// </summary>
    void StopOutroVideo() { if (outroVP != null) outroVP.Stop(); outroPlaying = 0; }

    void DrawCutscene()
    {
        float t = cutsceneT;
        // e is normalised progress: halfway through CUTSCENE_LEN gives 0.5, and it stays clamped
        // at 1 if t runs past the end.
        float e = Mathf.Clamp01(t / CUTSCENE_LEN);
        // Kind 5 is the only winning cutscene; every other kind takes the failure visuals.
        bool win = cutsceneKind == 5;
        // real video clip playing — render its frames over the overlay card chrome
        if (outroPlaying != 0 && outroRT != null)
        {
            // ScaleAndCrop fills the whole view and crops the clip's overflow rather than
            // letterboxing it.
            GUI.DrawTexture(new Rect(0, 0, viewWidth, viewHeight), outroRT, ScaleMode.ScaleAndCrop, false);
            // Skip only sets cutsceneSkip; the flag is read outside this method.
            if (GUI.Button(new Rect(viewWidth - 132f, viewHeight - 46f, 118f, 30f), "Skip >>")) cutsceneSkip = true;
            Rect tl = new Rect(viewWidth - 300f, viewHeight - 42f, 150f, 20f);
            // CeilToInt rounds up, so 2.1s left shows as 3s and the label reads 0s only at the
            // very end.
            int remaining = Mathf.CeilToInt(CUTSCENE_LEN - t);
            DrawLabel(tl, remaining + "s", new Color(0.85f, 0.88f, 0.95f), 12, FontStyle.Normal, TextAnchor.MiddleRight);
            return;
        }

        Color ac;            // accent colour per cutscene
        string head, sub, kicker;
        // Kinds 0–3 and 5 have their own colours and text; 4 and any other value fall to default,
        // and kind 4 also shakes the card.
        switch (cutsceneKind)
        {
            case 5: ac = new Color(0.30f, 0.92f, 0.52f); head = "SHIPPED & STABLE"; sub = "*"; kicker = "LAUNCHED"; break;
            case 0: ac = new Color(0.96f, 0.40f, 0.32f); head = "OUT OF RUNWAY"; sub = "$"; kicker = "BANKRUPT"; break;
            case 1: ac = new Color(0.97f, 0.32f, 0.32f); head = "DATA BREACH"; sub = "!"; kicker = "SHUT DOWN"; break;
            case 2: ac = new Color(0.80f, 0.45f, 0.97f); head = "EU AI ACT VIOLATION"; sub = "AI"; kicker = "AI PULLED"; break;
            case 3: ac = new Color(0.62f, 0.66f, 0.76f); head = "NEVER LAUNCHED"; sub = "?"; kicker = "NO SHIP"; break;
            default: ac = new Color(0.98f, 0.46f, 0.30f); head = "CRITICAL FAILURE"; sub = "X"; kicker = "FAILURE"; break;
        }
        // full-screen tint
        DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0.02f, 0.02f, 0.05f, Mathf.Lerp(0f, 0.93f, Mathf.Clamp01(t / 0.4f))));
        // ambient glow behind the card (accent colour, brighter on win)
        DrawDisc(new Vector2(viewWidth / 2f, viewHeight * 0.44f), viewHeight * 0.5f, new Color(ac.r, ac.g, ac.b, win ? 0.10f : 0.05f));

        // planet and incoming body for space missions
        if (IsSpaceMission())
        {
            // The planet centre sits below the screen at 1.12 view heights with radius 0.72, so
            // only its top arc shows, peaking at 0.40 of the height.
            Vector2 oc = new Vector2(viewWidth / 2f, viewHeight * 1.12f); float or = viewHeight * 0.72f;
            DrawDisc(oc, or, new Color(0.16f, 0.30f, 0.52f));
            DrawRing(oc, or, new Color(0.45f, 0.72f, 1f, 0.55f));
            DrawDisc(new Vector2(oc.x - or * 0.4f, oc.y - or * 0.55f), or * 0.22f, new Color(0.22f, 0.45f, 0.35f));
            // As e goes 0 to 1 the body slides from 0.34 of the width right of centre to 0.02, and
            // down from 0.08 to 0.42 of the height.
            float sx = viewWidth / 2f + Mathf.Lerp(viewWidth * 0.34f, viewWidth * 0.02f, e);
            float sy = viewHeight * 0.08f + Mathf.Lerp(0f, viewHeight * 0.34f, e);
            if (win)
            {
                // On a win the body is drawn for the first half, then two rings expand and fade as
                // aa runs 0 to 1; at e = 0.75, aa = 0.5, the outer ring has radius 81 and alpha
                // 0.5.
                if (e < 0.5f) { DrawDisc(new Vector2(sx, sy), 16f, new Color(0.55f, 0.45f, 0.38f)); DrawDisc(new Vector2(sx + 6f, sy - 4f), 6f, new Color(0.38f, 0.3f, 0.26f)); }
                else { float aa = (e - 0.5f) / 0.5f; DrawRing(new Vector2(sx, sy), 16f + aa * 130f, new Color(1f, 0.72f, 0.30f, 1f - aa)); DrawRing(new Vector2(sx, sy), 8f + aa * 70f, new Color(1f, 0.9f, 0.5f, 1f - aa)); }
            }
            else
            {
                // On failure the body grows from 16 to 42px; after e = 0.68 the planet turns
                // orange and a ring swells to 1.28 times its radius while fading.
                float asz = 16f + e * 26f;
                DrawDisc(new Vector2(sx, sy), asz, new Color(0.6f, 0.4f, 0.3f));
                DrawDisc(new Vector2(sx + 8f, sy - 6f), asz * 0.4f, new Color(0.42f, 0.28f, 0.24f));
                if (e > 0.68f) { float aa = (e - 0.68f) / 0.32f; DrawDisc(oc, or, new Color(0.95f, 0.42f, 0.20f, aa * 0.55f)); DrawRing(oc, or * (1f + aa * 0.28f), new Color(1f, 0.5f, 0.20f, 1f - aa)); }
            }
        }
        // shake on fail
        float shx = (cutsceneKind == 4 && e < 0.6f) ? Mathf.Sin(t * 55f) * Mathf.Lerp(11f, 0f, e) : 0f;

        // main terminal card
        float w = 360f, h = 210f;
        // shx is non-zero only for kind 4 during the first 60% of progress, a 55 rad/s sine whose
        // amplitude falls from 11px toward 0.
        Rect r = new Rect(viewWidth / 2f - w / 2f + shx, viewHeight * 0.30f, w, h);
        // corrupt ramps from 0 at t = 0.3s to 1 at t = 1.7s and stays 0 on a win; it drives the
        // card tint, scanlines and particle alpha.
        float corrupt = win ? 0f : Mathf.Clamp01((t - 0.3f) / 1.4f);
        // Drop shadow offset 6px right and 8px down, drawn before the card so the card covers most
        // of it.
        DrawRect(new Rect(r.x + 6, r.y + 8, r.width, r.height), new Color(0, 0, 0, 0.5f));
        DrawRect(r, Color.Lerp(new Color(0.10f, 0.12f, 0.17f), new Color(0.17f, 0.05f, 0.06f), win ? 0f : corrupt * 0.85f));
        // Outline alpha pulses between 0.5 and 0.9; a win uses a 3px border, failures 2px.
        DrawOutline(r, new Color(ac.r, ac.g, ac.b, 0.5f + 0.4f * Mathf.Abs(Mathf.Sin(t * 4f))), win ? 3 : 2);
        // title bar
        float tb = 26f; DrawRect(new Rect(r.x, r.y, r.width, tb), new Color(0.06f, 0.07f, 0.11f));
        // Three coloured dots 16px apart mimic window controls, and the app name starts after them
        // at x + 64.
        DrawDisc(new Vector2(r.x + 16, r.y + 13), 5f, new Color(0.95f, 0.4f, 0.4f));
        DrawDisc(new Vector2(r.x + 32, r.y + 13), 5f, new Color(0.95f, 0.8f, 0.3f));
        DrawDisc(new Vector2(r.x + 48, r.y + 13), 5f, new Color(0.4f, 0.9f, 0.5f));
        DrawLabel(new Rect(r.x + 64, r.y, r.width - 70, tb), AppName(), new Color(0.7f, 0.8f, 0.95f), 13, FontStyle.Bold, TextAnchor.MiddleLeft);

        // content
        if (win)
        {
            // success: users ticking up, stable uptime
            int shown = Mathf.RoundToInt(Mathf.Lerp(0f, peakUsers, e));
            DrawLabel(new Rect(r.x, r.y + 46f, r.width, 26f), "users online", new Color(0.6f, 0.7f, 0.8f), 14, FontStyle.Normal, TextAnchor.MiddleCenter);
            // shown counts up from 0 to peakUsers in step with e.
            DrawLabel(new Rect(r.x, r.y + 70f, r.width, 54f), shown.ToString(), ac, 44, FontStyle.Bold, TextAnchor.MiddleCenter);
            DrawLabel(new Rect(r.x, r.y + 128f, r.width, 24f), "100% uptime - stable", ac, 14, FontStyle.Bold, TextAnchor.MiddleCenter);
        }
        else
        {
            // failure: flicker static lines + kind-specific fill
            int lines = Mathf.RoundToInt(corrupt * 10);
            // Up to 10 scanlines appear as corrupt reaches 1; Repeat wraps each one inside the
            // card body below the title bar, and the 47px index offset spreads them apart.
            for (int i = 0; i < lines; i++)
            {
                float yy = r.y + tb + Mathf.Repeat(t * 120f + i * 47f, r.height - tb);
                DrawRect(new Rect(r.x, yy, r.width, 2f), new Color(ac.r, ac.g, ac.b, 0.18f));
            }
            // big kicker word / number
            if (cutsceneKind == 0)
            {
                // Bankruptcy drains the budget from the current money (or 200 when money is zero
                // or less) to -400, and the colour switches to the accent once it goes negative.
                int cash = Mathf.RoundToInt(Mathf.Lerp(money > 0 ? money : 200, -400f, e));
                DrawLabel(new Rect(r.x, r.y + 70f, r.width, 44f), "budget  " + FormatMoney(cash), cash < 0 ? ac : new Color(0.9f, 0.9f, 0.6f), 30, FontStyle.Bold, TextAnchor.MiddleCenter);
            }
            else
            {
                // Other failures show the one- or two-character sub glyph in large type.
                DrawLabel(new Rect(r.x, r.y + 56f, r.width, 70f), sub, ac, 56, FontStyle.Bold, TextAnchor.MiddleCenter);
            }
        }
        if (e > 0.45f && !win)
        {
            // The kicker stamp fades in over e 0.45 to 0.57 while shrinking from 92 to 42pt, and
            // its box outline appears only once st reaches 1.
            float st = Mathf.Clamp01((e - 0.45f) / 0.12f);
            int stamp = Mathf.RoundToInt(Mathf.Lerp(92f, 42f, st));
            DrawLabel(new Rect(r.x - 40, r.yMax - 66f, r.width + 80, 56f), kicker, new Color(ac.r, ac.g, ac.b, st), stamp, FontStyle.Bold, TextAnchor.MiddleCenter);
            if (st >= 1f) DrawOutline(new Rect(r.center.x - 138f, r.yMax - 62f, 276f, 48f), new Color(ac.r, ac.g, ac.b, 0.9f), 3f);
        }

        // float/burst particles
        int pn = 46;
        for (int i = 0; i < pn; i++)
        {
            // Positions come from the index alone, so particles are identical every frame; speeds
            // run 60 to 240 px/s by i % 6.
            float h0 = i * 97.13f;
            float px = (h0 * 1.7f) % viewWidth;
            float spd = 60f + (i % 6) * 36f;
            // On a win particles rise from the bottom, otherwise they fall; Repeat wraps both
            // within the view height.
            float py = win ? (viewHeight - Mathf.Repeat(t * spd + h0, viewHeight)) : Mathf.Repeat(t * spd + h0, viewHeight);
            float a = win ? 0.5f : Mathf.Clamp01(0.2f + corrupt * 0.6f);
            if (win) DrawDisc(new Vector2(px, py), 2.5f + (i % 3), new Color(ac.r, ac.g, ac.b, a * 0.7f));
            else if (cutsceneKind == 0) DrawLabel(new Rect(px - 8f, py, 18f, 18f), "$", new Color(ac.r, ac.g, ac.b, a), 16, FontStyle.Bold, TextAnchor.MiddleCenter);
            else { DrawRect(new Rect(px, py, 3 + (i % 3), 3 + (i % 4)), new Color(ac.r, ac.g, ac.b, a * 0.8f)); }
        }
        // towers bouncing on win, sliding away and fading on fail
        int tn = Mathf.Min(10, towers != null ? towers.Count : 0);
        // Only the first 10 towers are shown, spaced 42px apart.
        for (int i = 0; i < tn; i++)
        {
            // Towers form a row starting at 30% of the width, at 80% of the height.
            var tw = towers[i]; float baseX = viewWidth * 0.30f + i * 42f; float baseY = viewHeight * 0.80f;
            float tx, ty;
            // On a win each tower bounces up to 16px, its phase offset by its index; on failure
            // the e*e slide starts slowly and speeds up to 260px.
            if (win) { tx = baseX; ty = baseY - Mathf.Abs(Mathf.Sin(t * 4f + i)) * 16f; }
            else { tx = baseX + e * e * 260f; ty = baseY; }
            // Failure alpha reaches 0 at e ≈ 0.91, so towers vanish before the slide ends.
            float al = win ? 1f : Mathf.Clamp01(1f - e * 1.1f);
            DrawDisc(new Vector2(tx, ty), 9f, new Color(tw.Kind.color.r, tw.Kind.color.g, tw.Kind.color.b, al));
            DrawDisc(new Vector2(tx, ty - 3f), 3.5f, new Color(1, 1, 1, 0.5f * al));
        }

        // caption strip
        DrawLabel(new Rect(viewWidth * 0.1f, viewHeight * 0.80f + 18f, viewWidth * 0.55f, 18f), win ? "the team celebrates!" : "the team packs up and leaves...", new Color(0.7f, 0.74f, 0.82f, win ? 1f : Mathf.Clamp01(1f - e)), 12, FontStyle.Italic, TextAnchor.MiddleLeft);

        // The headline fades in between t = 0.5s and 1.0s while growing from 34 to 52pt.
        if (t > 0.5f)
        {
            float ta = Mathf.Clamp01((t - 0.5f) / 0.5f);
            int bigF = Mathf.RoundToInt(Mathf.Lerp(34f, 52f, ta));
            DrawLabel(new Rect(0, viewHeight * 0.1f, viewWidth, 64f), head, new Color(ac.r, ac.g, ac.b, ta), bigF, FontStyle.Bold, TextAnchor.MiddleCenter);
            DrawLabel(new Rect(0, viewHeight * 0.1f + 58f, viewWidth, 26f), win ? "next mission unlocked" : "this is what cutting corners costs", new Color(0.85f, 0.88f, 0.95f, ta * 0.8f), 15, FontStyle.Italic, TextAnchor.MiddleCenter);
        }

        // skip chip — small right-aligned overlay button + countdown, clear of the HUD chrome
        if (GUI.Button(new Rect(viewWidth - 132f, viewHeight - 46f, 118f, 30f), "Skip >>")) cutsceneSkip = true;
        // Same countdown as the video branch, in a dimmer colour.
        float countdown = CUTSCENE_LEN - t;
        Rect tlD = new Rect(viewWidth - 300f, viewHeight - 42f, 150f, 20f);
        int left = Mathf.CeilToInt(countdown);
        DrawLabel(tlD, left + "s", new Color(0.6f, 0.64f, 0.74f), 12, FontStyle.Normal, TextAnchor.MiddleRight);
    }

    /// <summary>
    /// Tints the shared white texture through GUI.color and restores the previous colour, so later
    /// GUI draws are not affected.
    /// </summary>
    void DrawRect(Rect r, Color c) { Color pc = GUI.color; GUI.color = c; GUI.DrawTexture(r, white); GUI.color = pc; }
    /// <summary>
    /// A null texture is skipped; ScaleToFit keeps the sprite's aspect inside r.
    /// </summary>
    void DrawSprite(Rect r, Texture2D t) { if (t != null) GUI.DrawTexture(r, t, ScaleMode.ScaleToFit, true); }
    /// <summary>
    /// Draws the ring texture in the 2r square centred on c, with the same save-and-restore of
    /// GUI.color.
    /// </summary>
    void DrawRing(Vector2 c, float r, Color col) { Color pc = GUI.color; GUI.color = col; GUI.DrawTexture(new Rect(c.x - r, c.y - r, r * 2f, r * 2f), ring); GUI.color = pc; }
    void DrawLine(Vector2 a, Vector2 b, float w, Color c)
    {
        // Segments shorter than 0.01 are skipped, since they have no usable direction.
        Vector2 d = b - a; float len = d.magnitude; if (len < 0.01f) return;
        float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
        Matrix4x4 m = GUI.matrix;
        // Translating a to the origin, rotating, then translating back turns the drawing about a;
        // composing onto the current matrix keeps any existing GUI scaling.
        GUI.matrix = m * Matrix4x4.Translate(a) * Matrix4x4.Rotate(Quaternion.Euler(0, 0, ang)) * Matrix4x4.Translate(-a);
        // The unrotated rect starts at a, is len long and is centred on the line with thickness w;
        // restoring the matrix afterwards limits the rotation to this one draw.
        DrawRect(new Rect(a.x, a.y - w / 2f, len, w), c);
        GUI.matrix = m;
    }
    /// <summary>Gradient + soft orbs for the background, board frame and grid dots.</summary>
    void DrawBackground()
    {
        GUI.DrawTexture(new Rect(0, 0, viewWidth, viewHeight), grad, ScaleMode.StretchToFill);
        float t = Time.time * 0.12f;
        DrawDisc(new Vector2(viewWidth * (0.16f + 0.01f * Mathf.Sin(t)), viewHeight * 0.28f), viewHeight * 0.55f, new Color(0.45f, 0.2f, 0.85f, 0.06f));
        DrawDisc(new Vector2(viewWidth * (0.86f + 0.01f * Mathf.Cos(t)), viewHeight * 0.72f), viewHeight * 0.55f, new Color(0.12f, 0.6f, 0.85f, 0.06f));
        // The board frame pads the grid by 0.35 cell on every side, so it is COLS + 0.7 cells
        // wide.
        var fr = new Rect(gridOrigin.x - cell * 0.35f, gridOrigin.y - cell * 0.35f, cell * COLS + cell * 0.7f, cell * ROWS + cell * 0.7f);
        DrawDisc(fr.center, fr.height * 0.62f, new Color(0.3f, 0.55f, 0.85f, 0.05f));
        DrawRect(fr, new Color(0.16f, 0.18f, 0.25f, 0.94f));
        Color grid = new Color(0.5f, 0.75f, 0.98f, 0.12f);
        for (int c = 0; c < COLS; c++) for (int rr = 0; rr < ROWS; rr++)
        {
            // Dots mark only free cells, skipping path and occupied cells; a null set skips no
            // cells.
            var v = new Vector2Int(c, rr); if (pathSet != null && pathSet.Contains(v)) continue; if (occupied != null && occupied.Contains(v)) continue;
            DrawDisc(new Vector2(gridOrigin.x + (c + 0.5f) * cell, gridOrigin.y + (rr + 0.5f) * cell), Mathf.Max(1.5f, cell * 0.05f), grid);
        }
        // The night tint is drawn last, so it darkens everything this method painted.
        if (isNight) DrawRect(new Rect(0, 0, viewWidth, viewHeight), new Color(0.02f, 0.03f, 0.16f, 0.34f));
    }
    /// <summary>Active paths as layered tubes with moving pulses; locked paths faded, dashed and labelled.</summary>
    void DrawPath()
    {
        Color tube = new Color(0.2f, 0.85f, 0.95f, 0.10f), glow = new Color(0.32f, 0.95f, 0.98f, 0.55f), casing = new Color(0.07f, 0.09f, 0.16f, 1f);
        // Routes at or beyond the active count are drawn as locked.
        int active = Mathf.Min(routes.Count, ActivePaths());
        for (int pi = 0; pi < routes.Count; pi++)
        {
            var route = routes[pi]; var pts = route.pts;
            if (pts == null || pts.Length < 2) continue;
            if (pi >= active)
            {
                var lockFill = new Color(0.34f, 0.4f, 0.52f, 0.22f); var lockEdge = new Color(0.45f, 0.55f, 0.70f, 0.30f);
                for (int i = 0; i < pts.Length - 1; i++) { DrawLine(pts[i], pts[i + 1], cell * 0.86f, lockFill); DrawDisc(pts[i], cell * 0.43f, lockFill); }
                DrawDisc(pts[pts.Length - 1], cell * 0.43f, lockFill);
                var dash = new Color(0.95f, 0.72f, 0.25f, 0.32f);
                // Dashes are 0.55 cell long and every other one is drawn: a route 11 cells long
                // gives n = 20 and dashes at i = 0, 2 … 18, ten in all, each end clamped to the
                // route length.
                float seg = cell * 0.55f; int n = Mathf.Max(1, (int)(route.total / seg));
                for (int i = 0; i < n; i += 2) { Vector2 a = PointAlongIdx(pi, i * seg), bnd = PointAlongIdx(pi, Mathf.Min(route.total, (i + 1) * seg)); DrawLine(a, bnd, cell * 0.1f, dash); }
                // The lock label numbers phases from 1, so route index 1 reads "opens phase 2".
                int phase = pi + 1;
                Vector2 o = pts[0];
                DrawDisc(o, cell * 0.20f, new Color(0.10f, 0.12f, 0.18f, 0.85f)); DrawRing(o, cell * 0.20f, lockEdge);
                DrawLabel(new Rect(o.x - cell * 1.4f, o.y - cell * 0.18f, cell * 2.8f, cell * 0.36f), "🔒 opens phase " + phase, new Color(0.78f, 0.84f, 0.95f, 0.9f), Mathf.RoundToInt(cell * 0.16f), FontStyle.Bold, TextAnchor.MiddleCenter);
                continue;
            }
            // Three passes draw progressively narrower layers: a faint wide tube, a bright glow,
            // then a dark casing on top. This leaves the glow showing only as a rim around the
            // casing.
            for (int pass = 0; pass < 3; pass++)
            {
                float w = pass == 0 ? cell * 0.98f : pass == 1 ? cell * 0.76f : cell * 0.6f;
                var col = pass == 0 ? tube : pass == 1 ? glow : casing;
                for (int i = 0; i < pts.Length - 1; i++) { DrawLine(pts[i], pts[i + 1], w, col); DrawDisc(pts[i], w / 2f, col); }
                DrawDisc(pts[pts.Length - 1], w / 2f, col);
            }
            // One pulse per 1.7 cells of route, at least one; Max(1, total) keeps the modulo from
            // dividing by zero on a zero-length route.
            float along = cell * 1.7f; int pulses = Mathf.Max(1, (int)(route.total / along));
            for (int i = 0; i < pulses; i++)
            {
                float offs = (Time.time * cell * 2.4f + i * along) % Mathf.Max(1f, route.total);
                Vector2 p = PointAlongIdx(pi, offs);
                DrawDisc(p, cell * 0.1f, new Color(0.35f, 0.95f, 1f, 0.25f));
                DrawDisc(p, cell * 0.06f, new Color(0.75f, 1f, 1f, 0.95f));
            }
        }
    }
    /// <summary>
    /// The vignette texture is stretched over the whole view and is meant to be drawn over the
    /// board layers.
    /// </summary>
    void DrawVignette() { GUI.DrawTexture(new Rect(0, 0, viewWidth, viewHeight), vig, ScaleMode.StretchToFill); }
}
