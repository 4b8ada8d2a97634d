/*
 * Draws the menu screens with immediate-mode GUI calls and acts on clicks in the same pass that
 * draws them. Each screen sizes a panel from viewWidth and viewHeight and steps its rows down from
 * running offsets. The briefing and the endless menu share DrawStratPicker, which returns the
 * clicked card index or -1, and they pass that index to StartMission or StartEndless. The scores
 * screen calls LoadScores on every call, and the settings panel calls ApplyDisplay with a size and
 * a full-screen flag.
 */
using System.Collections.Generic;
using UnityEngine;

// Menu screens: mission briefing, endless agency, top scores, display settings, mission emblems.
public partial class VibeTowerDefense : MonoBehaviour
{
    // ---------------- briefing ----------------
    void DrawBriefing()
    {
        GUI.DrawTexture(new Rect(0, 0, viewWidth, viewHeight), grad, ScaleMode.StretchToFill);
        Mission m = missions[selMission];
        // Width is the view less a 20 px margin on each side, capped at 960 and centred: at
        // viewWidth 1280 the panel is 960 wide from x 160, and at 800 it is 760 wide from x 20.
        float w = Mathf.Min(viewWidth - 40f, 960f);
        Rect p = new Rect((viewWidth - w) / 2f, 20f, w, viewHeight - 40f);
        // The shadow is the same rect shifted by 4, 5 and drawn first, so the panel covers all of
        // it except its lower right edge.
        DrawRect(new Rect(p.x + 4, p.y + 5, p.width, p.height), new Color(0, 0, 0, 0.35f));
        DrawRect(p, new Color(0.07f, 0.08f, 0.13f, 0.97f));
        DrawRect(new Rect(p.x, p.y, p.width, 4f), m.theme);
        DrawOutline(p, new Color(m.theme.r, m.theme.g, m.theme.b, 0.7f), 2f);
        Vector2 c = new Vector2(p.x + 40f, p.y + 40f);
        DrawDisc(c, 24f, new Color(m.theme.r * 0.3f, m.theme.g * 0.3f, m.theme.b * 0.3f));
        DrawRing(c, 24f, m.theme);
        // The emblem radius of 15 sits inside the radius 24 disc and ring, so the ring shows
        // around it.
        DrawMissionEmblem(c, 15f, m, true);
        DrawLabel(new Rect(p.x + 76f, p.y + 12f, p.width - 220f, 30f), (selMission + 1) + ". " + m.name + "  —  " + m.tag, Color.white, 24, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(p.x + 76f, p.y + 42f, p.width - 220f, 16f), "MISSION BRIEFING", new Color(0.6f, 0.85f, 0.95f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
        // Returning at once skips the rest of the briefing for this pass, including the strategy
        // picker, once the state has been set back to Menu.
        if (GUI.Button(new Rect(p.xMax - 124f, p.y + 16f, 108f, 28f), "‹ Back")) { app = AppState.Menu; return; }
        // y is a running top offset: each section adds its height plus a gap, which puts the
        // picker at p.y + 264, and the picker takes the height that is left.
        float x = p.x + 24f, cw = p.width - 48f, y = p.y + 74f;
        // story, then the client's own pitch
        LabWrap(new Rect(x, y, cw, 54f), MissionStory[Mathf.Min(selMission, MissionStory.Length - 1)], new Color(0.86f, 0.88f, 0.96f), 14);
        // The story index above is clamped to the last entry, so a mission past the end of
        // MissionStory reuses the last story rather than indexing out of range.
        y += 58f;
        LabWrap(new Rect(x, y, cw, 38f), m.blurb, new Color(0.72f, 0.78f, 0.9f), 12);
        y += 44f;
        // stakes
        Rect st = new Rect(x, y, cw, 44f);
        DrawRect(st, new Color(0.3f, 0.16f, 0.12f, 0.7f));
        DrawOutline(st, new Color(0.97f, 0.65f, 0.45f, 0.6f));
        // A breachLimit of 999 or more prints as none, and the AI Act suffix appears only when
        // aiActNeedsSecurity is set.
        DrawLabel(new Rect(st.x + 10f, st.y + 4f, st.width - 20f, 16f), "STAKES  ·  law: " + (m.regLaw != "" ? m.regLaw : "unregulated") + (m.aiActNeedsSecurity ? " + AI Act" : "") + "  ·  breach limit: " + (m.breachLimit >= 999 ? "none" : m.breachLimit.ToString()) + "  ·  penalty per leak: " + m.penaltyPerLeak, new Color(0.98f, 0.8f, 0.62f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
        // A usersGoal of zero or less prints as none.
        DrawLabel(new Rect(st.x + 10f, st.y + 23f, st.width - 20f, 16f), "users goal: " + (m.usersGoal > 0 ? m.usersGoal.ToString() : "none") + (m.lowLatency ? "  ·  low-latency" : ""), new Color(0.85f, 0.8f, 0.74f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
        y += 52f;
        // lesson
        Rect ls = new Rect(x, y, cw, 26f);
        DrawRect(ls, new Color(0.16f, 0.32f, 0.20f, 0.9f));
        DrawLabel(new Rect(ls.x + 10f, ls.y, ls.width - 20f, ls.height), "LESSON: " + m.lesson, new Color(0.7f, 0.98f, 0.78f), 12, FontStyle.Bold, TextAnchor.MiddleLeft);
        y += 36f;
        int pick = DrawStratPicker(new Rect(x, y, cw, p.yMax - y - 12f), Event.current);
        if (pick >= 0) StartMission(pick);
    }

    /// <summary>
    /// The six opening strategies as cards in a 3x2 grid; returns the index clicked, or -1.
    /// Shared by the mission briefing and the endless menu.
    /// </summary>
    int DrawStratPicker(Rect area, Event e)
    {
        DrawLabel(new Rect(area.x, area.y, area.width, 20f), "CHOOSE YOUR OPENING STRATEGY", new Color(0.92f, 0.84f, 1f), 15, FontStyle.Bold, TextAnchor.MiddleLeft);
        const float gap = 10f;
        // Three columns share the width left after two 10 px gaps, and the height of the two rows
        // is capped at 110. For example, a 912 by 400 area gives cards about 297 wide and 110
        // tall, because (400 - 38) / 2 = 181 exceeds the cap.
        float cw = (area.width - gap * 2f) / 3f, ch = Mathf.Min(110f, (area.height - 28f - gap) / 2f);
        int pick = -1;
        for (int i = 0; i < strats.Length; i++)
        {
            Strat s = strats[i];
            // Card i goes to column i % 3 and row i / 3, with rows starting 28 px below the
            // heading, so an index of 6 or more lands in a third row.
            Rect r = new Rect(area.x + (i % 3) * (cw + gap), area.y + 28f + (i / 3) * (ch + gap), cw, ch);
            bool hov = r.Contains(e.mousePosition);
            // Any difficulty other than EASY or HARD gets the amber colour.
            Color dc = s.difficulty == "EASY" ? new Color(0.55f, 0.95f, 0.6f) : (s.difficulty == "HARD" ? new Color(0.97f, 0.55f, 0.45f) : new Color(0.97f, 0.8f, 0.42f));
            // The button is created before the card is painted, covers the whole card and shows no
            // content of its own; pick keeps the last index whose button reported a click.
            if (GUI.Button(r, GUIContent.none)) pick = i;
            DrawRect(r, new Color(1f, 1f, 1f, hov ? 0.12f : 0.05f));
            DrawOutline(r, hov ? dc : new Color(1f, 1f, 1f, 0.15f), hov ? 2f : 1f);
            DrawLabel(new Rect(r.x + 10f, r.y + 6f, r.width - 90f, 20f), s.name, Color.white, 15, FontStyle.Bold, TextAnchor.MiddleLeft);
            DrawLabel(new Rect(r.xMax - 80f, r.y + 6f, 70f, 20f), s.difficulty, dc, 11, FontStyle.Bold, TextAnchor.MiddleRight);
            LabWrap(new Rect(r.x + 10f, r.y + 30f, r.width - 20f, r.height - 34f), s.desc, new Color(0.78f, 0.82f, 0.9f), 11);
        }
        return pick;
    }

    // ---------------- endless (agency) ----------------
    void DrawEndlessMenu(Event e)
    {
        Mission m = endlessMission;
        float w = Mathf.Min(viewWidth - 40f, 960f);
        // The panel starts 168 px down and stops 40 px above the bottom of the view.
        Rect p = new Rect((viewWidth - w) / 2f, 168f, w, viewHeight - 168f - 40f);
        DrawRect(p, new Color(0.07f, 0.08f, 0.13f, 0.92f));
        DrawRect(new Rect(p.x, p.y, p.width, 4f), m.theme);
        Vector2 c = new Vector2(p.x + 34f, p.y + 32f);
        DrawDisc(c, 20f, new Color(m.theme.r * 0.3f, m.theme.g * 0.3f, m.theme.b * 0.3f));
        DrawRing(c, 20f, m.theme);
        DrawMissionEmblem(c, 12f, m, true);
        DrawLabel(new Rect(p.x + 66f, p.y + 12f, p.width - 80f, 26f), m.name + "  —  " + m.tag, Color.white, 20, FontStyle.Bold, TextAnchor.MiddleLeft);
        LabWrap(new Rect(p.x + 66f, p.y + 40f, p.width - 80f, 36f), m.blurb, new Color(0.72f, 0.78f, 0.9f), 12);
        // The picker is inset 16 px on each side and starts 84 px into the panel, below the
        // emblem, title and blurb.
        int pick = DrawStratPicker(new Rect(p.x + 16f, p.y + 84f, p.width - 32f, p.height - 96f), e);
        if (pick >= 0) StartEndless(pick);
    }

    // ---------------- top scores ----------------
    void DrawScores()
    {
        List<KeyValuePair<int, string>> scores = LoadScores();
        // The height keeps one 28 px row even for an empty list, so the placeholder message fits:
        // three scores give 64 + 84 = 148, and none gives 92.
        float w = 560f, h = 64f + Mathf.Max(1, scores.Count) * 28f;
        Rect p = new Rect((viewWidth - w) / 2f, 140f, w, h);
        DrawRect(p, new Color(0.07f, 0.08f, 0.13f, 0.95f));
        DrawOutline(p, new Color(0.55f, 0.32f, 0.95f, 0.7f), 2f);
        DrawLabel(new Rect(p.x, p.y + 10f, p.width, 28f), "TOP SCORES", new Color(0.92f, 0.84f, 1f), 22, FontStyle.Bold, TextAnchor.MiddleCenter);
        if (scores.Count == 0)
        {
            DrawLabel(new Rect(p.x, p.y + 50f, p.width, 24f), "No scores yet — finish a run to set one.", new Color(0.6f, 0.66f, 0.78f), 13, FontStyle.Italic, TextAnchor.MiddleCenter);
            return;
        }
        // RecordScore keeps the list sorted best first.
        for (int i = 0; i < scores.Count; i++)
        {
            float ry = p.y + 50f + i * 28f;
            // Only the first row is drawn in gold.
            Color col = i == 0 ? new Color(1f, 0.9f, 0.4f) : Color.white;
            DrawLabel(new Rect(p.x + 20f, ry, 40f, 24f), "#" + (i + 1), col, 14, FontStyle.Bold, TextAnchor.MiddleLeft);
            // Key is drawn right-aligned in a 100 px column, and Value is drawn beside it in the
            // wider column.
            DrawLabel(new Rect(p.x + 64f, ry, 100f, 24f), scores[i].Key.ToString(), col, 14, FontStyle.Bold, TextAnchor.MiddleRight);
            DrawLabel(new Rect(p.x + 184f, ry, p.width - 204f, 24f), scores[i].Value, new Color(0.78f, 0.82f, 0.9f), 13, FontStyle.Normal, TextAnchor.MiddleLeft);
        }
    }

    // ---------------- display settings ----------------
    static readonly int[][] WindowSizes = { new[] { 1280, 720 }, new[] { 1600, 900 }, new[] { 1920, 1080 } };

    /// <summary>
    /// Each WindowSizes entry is a width and height pair. The panel is anchored 330 px from the
    /// right edge and grows 34 px per entry, which gives 186 px for the three sizes listed.
    /// </summary>
    void DrawSettings()
    {
        Rect p = new Rect(viewWidth - 330f, 140f, 316f, 84f + WindowSizes.Length * 34f);
        DrawRect(p, new Color(0.07f, 0.08f, 0.13f, 0.97f));
        DrawOutline(p, new Color(0.3f, 0.85f, 0.95f, 0.6f), 2f);
        DrawLabel(new Rect(p.x + 14f, p.y + 8f, p.width - 28f, 20f), "DISPLAY", new Color(0.8f, 0.92f, 1f), 15, FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(p.x + 14f, p.y + 28f, p.width - 28f, 16f), "now " + Screen.width + " x " + Screen.height + (Screen.fullScreen ? ", full screen" : ", windowed"), new Color(0.6f, 0.66f, 0.78f), 11, FontStyle.Normal, TextAnchor.MiddleLeft);
        float y = p.y + 50f;
        foreach (int[] s in WindowSizes)
        {
            // The current size is matched exactly against Screen.width and Screen.height, so a
            // resolution that is not in the list highlights no button.
            bool cur = Screen.width == s[0] && Screen.height == s[1];
            // GUI.color tints every later control until it is changed, which is why it is set back
            // to white after the loop.
            GUI.color = cur ? new Color(0.7f, 1f, 0.8f) : Color.white;
            // A size button keeps the current full-screen flag; the toggle below keeps the current
            // size and flips only the flag.
            if (GUI.Button(new Rect(p.x + 14f, y, p.width - 28f, 28f), s[0] + " x " + s[1])) ApplyDisplay(s[0], s[1], Screen.fullScreen);
            y += 34f;
        }
        GUI.color = Color.white;
        if (GUI.Button(new Rect(p.x + 14f, y, p.width - 28f, 28f), Screen.fullScreen ? "Windowed" : "Full screen")) ApplyDisplay(Screen.width, Screen.height, !Screen.fullScreen);
    }

    // ---------------- mission emblem ----------------
    void DrawMissionEmblem(Vector2 c, float r, Mission m, bool unlocked)
    {
        Color col = unlocked ? m.theme : new Color(0.4f, 0.4f, 0.46f);
        // Three layers are painted back to front: a dark disc at full radius, the diamond at 0.62
        // of it and a light centre at 0.22. A radius of 15 gives a diamond of 9.3 and a centre of
        // 3.3.
        DrawDisc(c, r, Dark(col, 0.35f));
        DrawDiamond(c, r * 0.62f, col);
        DrawDisc(c, r * 0.22f, Lite(col, 0.6f));
    }
}
