/*
 * Draws the game's immediate-mode overlays: the in-play task priority panel, the fading warning
 * toast, the bottom hire palette with its hover tooltip, and the main menu with its mission grid.
 * Each method reads shared game fields such as app, phase, money, freeRoster, buyLevel and
 * selectedIndex, and draws through the class's rectangle, label and shape helpers. Input is
 * handled during the same draw pass by testing Event.current. A handled left click calls Use(), so
 * widgets drawn later in that pass do not also react to it. Menu clicks switch app to Briefing or
 * toggle the scores and settings flags, and palette clicks change buyLevel or selectedIndex.
 */
using System.Collections.Generic;
using UnityEngine;

// IMGUI rendering: screens, side panels and palettes.
public partial class VibeTowerDefense : MonoBehaviour
{
    // ---------------- rendering ----------------
private void DrawFeatureProgress()
{
// Nothing is drawn unless app is Playing and the backlog is closed.
if (app != AppState.Playing || backlogOpen)
{
return;
}
// SprintPlan entries are copied into an object list holding DevTask or Contract items. List order
// sets the row number, so the first entry is shown as P1, the second as P2, and so on.
var tasks = new List<object>(SprintPlan());
if (tasks.Count == 0)
{
    return;
}
// Any phase other than Prep counts as running. Outside it, every unfinished row shows "idle"
// instead of a worker status.
bool running = phase != Phase.Prep;
float w = 196f, rowH = 30f, pad = 6f;
float y0 = TOP + 366f;
// Panel height is a 22px header plus 30px per row, so three tasks give 22 + 90 = 112px.
var panel = new Rect(pad, y0, w, 22f + tasks.Count * rowH);
DrawRect(panel, new Color(0.08f, 0.09f, 0.13f, 0.92f));
DrawOutline(panel, new Color(1f, 1f, 1f, 0.08f), 1f);
DrawLabel(new Rect(panel.x + 6f, panel.y + 3f, w - 60f, 14f),
    endless ? "PROJECTS (priority)" : "SPRINT WIP (priority)",
    new Color(0.7f, 0.82f, 0.95f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
// game speed indicator
string spdTag = paused ? "II" : new string('>', Mathf.Clamp(Mathf.RoundToInt(gameSpeed), 1, 3));
// The speed tag is "II" while paused. Otherwise it shows one to three '>' from the rounded
// gameSpeed clamped to 1..3: a speed of 2.4 gives ">>" and 0.4 rounds to 0 and is clamped to ">".
DrawLabel(new Rect(panel.x + w - 36f, panel.y + 3f, 30f, 14f), spdTag,
    paused ? new Color(0.95f, 0.7f, 0.4f) : new Color(0.5f, 0.95f, 0.7f), 12, FontStyle.Bold, TextAnchor.MiddleRight);
for (int k = 0; k < tasks.Count; k++)
{
object task = tasks[k];
// Anything that is not a DevTask is treated as a Contract. A contract with a non-empty
// internalEffect is labelled as QA and gets the cyan colours.
var dt = task as DevTask;
var c = task as Contract;
bool isDev = dt != null;
bool isQa = !isDev && c.internalEffect != "";
string nm = isDev ? (dt.isDataFirst ? "◇ Data-first: " + dt.FeatureRef.name : dt.FeatureRef.name) : c.name;
// Names longer than 12 characters are cut to 11 plus an ellipsis, so a 12-character name stays
// whole. The data-first prefix counts toward this length.
if (nm.Length > 12)
{
    nm = nm.Substring(0, 11) + "…";
}
// Dev progress is divided by DFNeed for data-first tasks or by Target otherwise, then clamped to
// 0..1. Contracts take their fraction from ContractFrac.
float frac = isDev
    ? Mathf.Clamp01(dt.progress / (dt.isDataFirst ? DFNeed(dt.FeatureRef) : Target(dt)))
    : ContractFrac(c);
int workers = 0;
if (isDev)
{
    workers = dt.workers;
}
else
{
    // A contract's worker count is the sum of the workers on all of its sub-tasks.
    foreach (var sub in c.tasks) workers += sub.workers;
}
// Rows start 18px below the panel top and are 30px apart, each holding a 13px label line and a bar
// 15px lower.
float ry = panel.y + 18f + k * rowH;
Color col = isQa ? new Color(0.45f, 0.85f, 0.98f) : new Color(0.82f, 0.9f, 1f);
DrawLabel(new Rect(panel.x + 6f, ry, w - 78f, 13f), "P" + (k + 1) + " " + (isQa ? "QA " : "") + nm,
    col, 11, FontStyle.Bold, TextAnchor.MiddleLeft);
DrawLabel(new Rect(panel.x + w - 72f, ry, 30f, 13f), Mathf.RoundToInt(frac * 100f) + "%",
    frac >= 1f ? new Color(0.55f, 0.95f, 0.6f) : new Color(0.7f, 0.95f, 0.8f), 11, FontStyle.Bold, TextAnchor.MiddleRight);
bool done = frac >= 1f;
string note = "";
// A blocking note is only worked out for an unfinished dev task with no workers during a running
// phase. "AN" means a data-first task with no modeler; otherwise the note is the feature's
// required tool when the team cannot build it.
if (!done && running && workers == 0 && isDev)
{
    if (dt.isDataFirst && !HasModeler())
    {
        note = "AN";
    }
    else if (!TeamCanBuild(dt.FeatureRef.requires))
    {
        note = dt.FeatureRef.requires;
    }
}
bool blockedByTool = note != "";
// Status priority is ✓ when done, then "idle" before the run, then ●N when workers are assigned,
// then the blocking note, and "wait" if none of these apply.
DrawLabel(new Rect(panel.x + w - 44f, ry, 38f, 13f),
    done ? "✓" : (!running ? "idle" : (workers > 0 ? "●" + workers : (blockedByTool ? note : "wait"))),
    done ? new Color(0.5f, 0.95f, 0.6f) : (!running ? new Color(0.6f, 0.62f, 0.7f) : (workers > 0 ? new Color(0.5f, 0.95f, 0.6f) : (blockedByTool ? new Color(0.98f, 0.5f, 0.45f) : new Color(0.85f, 0.7f, 0.4f)))),
    11, FontStyle.Bold, TextAnchor.MiddleRight);
var bar = new Rect(panel.x + 6f, ry + 15f, w - 12f, 6f);
DrawRect(bar, new Color(1f, 1f, 1f, 0.1f));
// The fill width is frac times the track width. The QA colour wins over the done colour, so a
// finished QA row stays cyan.
DrawRect(new Rect(bar.x, bar.y, bar.width * frac, bar.height),
    isQa ? new Color(0.4f, 0.8f, 0.95f) : done ? new Color(0.4f, 0.95f, 0.5f) : new Color(0.5f, 0.8f, 1f));
}
}

private void DrawToast()
{
if (toastLeft <= 0f || string.IsNullOrEmpty(toast))
{
    return;
}
// Alpha stays at 1 until the last 0.6 s, then fades linearly: 0.3 s left gives 0.5.
float a = Mathf.Clamp01(toastLeft / 0.6f);
float maxW = Mathf.Min(viewWidth - 40f, 760f);
// Width-aware sizing: a one-liner when the whole message fits, otherwise wrap.
int oneLiner = Mathf.FloorToInt((maxW - 18f) / Mathf.Max(1f, toast.Length * 0.52f));
if (oneLiner >= 11)
{
    var t = new Rect((viewWidth - maxW) / 2f, TOP + 40f, maxW, 32f);
    DrawRect(t, new Color(0.5f, 0.15f, 0.15f, 0.92f * a));
    DrawOutline(t, new Color(0.95f, 0.4f, 0.35f, a), 2f);
    DrawLabel(t, toast, new Color(1f, 0.9f, 0.85f, a), Mathf.Min(oneLiner, 16), FontStyle.Bold, TextAnchor.MiddleCenter);
}
else
{
    int size = 12;
    // Wrapped mode uses a fixed size of 12, or about 6.24px per character. With maxW 760, (740 /
    // 6.24) floors to 118 characters per line, so a 200-character toast gets 2 lines and a 12 + 32
    // = 44px box. The line count is clamped to 2..3.
    int charsPerLine = Mathf.Max(1, Mathf.FloorToInt((maxW - 20f) / (size * 0.52f)));
    int lines = Mathf.Clamp(Mathf.CeilToInt((float)toast.Length / charsPerLine), 2, 3);
    float h = 12f + lines * 16f;
    var t = new Rect((viewWidth - maxW) / 2f, TOP + 40f, maxW, h);
    DrawRect(t, new Color(0.5f, 0.15f, 0.15f, 0.92f * a));
    DrawOutline(t, new Color(0.95f, 0.4f, 0.35f, a), 2f);
    LabWrap(new Rect(t.x + 10f, t.y + 6f, t.width - 20f, t.height - 10f), toast, new Color(1f, 0.9f, 0.85f, a), size);
}
}

private void DrawPalette()
{
// The palette fills the bottom BOTTOM pixels of the view, with a thin cyan rule on its top edge.
float yTop = viewHeight - BOTTOM;
DrawRect(new Rect(0f, yTop, viewWidth, BOTTOM), new Color(0.07f, 0.08f, 0.11f, 0.98f));
DrawRect(new Rect(0f, yTop, viewWidth, 2f), new Color(0.3f, 0.9f, 0.95f, 0.3f));
Event e = Event.current;
const float pad = 8f;
// Hire-level picker.
const float lvlW = 132f;
var lvl = new Rect(pad, yTop + 8f, lvlW, BOTTOM - 16f);
DrawRect(lvl, new Color(1f, 1f, 1f, 0.05f));
DrawOutline(lvl, new Color(0.4f, 0.7f, 0.95f, 0.5f), 1f);
DrawLabel(new Rect(lvl.x, lvl.y + 5f, lvl.width, 14f), "HIRE AS", new Color(0.7f, 0.78f, 0.9f), 11, FontStyle.Bold, TextAnchor.MiddleCenter);
// buyLevel indexes LvlName directly, so it must stay within 0..MAX_LEVEL, which the arrow clicks
// below enforce.
DrawLabel(new Rect(lvl.x, lvl.y + 22f, lvl.width, 22f), LvlName[buyLevel], new Color(1f, 0.9f, 0.45f), 16, FontStyle.Bold, TextAnchor.MiddleCenter);
var dn = new Rect(lvl.x + 8f, lvl.y + 50f, 30f, 28f);
var up = new Rect(lvl.xMax - 38f, lvl.y + 50f, 30f, 28f);
bool onDn = dn.Contains(e.mousePosition);
bool onUp = up.Contains(e.mousePosition);
DrawRect(dn, new Color(1f, 1f, 1f, onDn ? 0.2f : 0.09f));
DrawRect(up, new Color(1f, 1f, 1f, onUp ? 0.2f : 0.09f));
DrawLine(new Vector2(dn.center.x + 5f, dn.center.y - 7f), new Vector2(dn.center.x - 6f, dn.center.y), 3f, Color.white);
DrawLine(new Vector2(dn.center.x + 5f, dn.center.y + 7f), new Vector2(dn.center.x - 6f, dn.center.y), 3f, Color.white);
DrawLine(new Vector2(up.center.x - 5f, up.center.y - 7f), new Vector2(up.center.x + 6f, up.center.y), 3f, Color.white);
DrawLine(new Vector2(up.center.x - 5f, up.center.y + 7f), new Vector2(up.center.x + 6f, up.center.y), 3f, Color.white);
// While free hires remain, their count replaces the keyboard hint.
DrawLabel(new Rect(lvl.x, lvl.yMax - 17f, lvl.width, 14f),
    freeRoster.Count > 0 ? freeRoster.Count + " FREE hires left" : "( [ and ] keys )",
    freeRoster.Count > 0 ? new Color(0.55f, 0.95f, 0.65f) : new Color(0.55f, 0.58f, 0.66f), 10, FontStyle.Bold, TextAnchor.MiddleCenter);
// The left arrow lowers buyLevel and the right arrow raises it, clamped to 0..MAX_LEVEL. The click
// is consumed so the cards below do not also see it.
if (e.type == EventType.MouseDown && e.button == 0)
{
    if (onDn) { buyLevel = Mathf.Max(0, buyLevel - 1); e.Use(); }
    else if (onUp) { buyLevel = Mathf.Min(MAX_LEVEL, buyLevel + 1); e.Use(); }
}

int n = towerTypes.Length;
float x0 = pad + lvlW + pad;
// The width left after the level picker is split evenly, with pad after each card. With viewWidth
// 1280, x0 148 and 6 types, (1280 − 148 − 48) / 6 ≈ 180.7px per card.
float cardW = (viewWidth - x0 - pad * n) / n;
int hoverIdx = -1;
for (int i = 0; i < n; i++)
{
TowerType tt = towerTypes[i];
var r = new Rect(x0 + i * (cardW + pad), yTop + 8f, cardW, BOTTOM - 16f);
bool selC = i == selectedIndex; bool hov = r.Contains(e.mousePosition);
if (hov) { hoverIdx = i; }
bool isFree = freeRoster.Contains(tt.badge);
// A type on the free roster is priced at freeHireLevel and is always affordable. Any other type
// costs BuyCost at buyLevel and must be covered by money.
int cost = BuyCost(tt, isFree ? freeHireLevel : buyLevel);
bool affordable = isFree || money >= cost;
DrawRect(r, selC ? new Color(tt.color.r, tt.color.g, tt.color.b, 0.28f) : (hov ? new Color(1f, 1f, 1f, 0.1f) : new Color(1f, 1f, 1f, 0.045f)));
DrawOutline(r, selC ? tt.color : new Color(1f, 1f, 1f, 0.08f), selC ? 2 : 1);
Vector2 sw = new Vector2(r.center.x, r.y + r.height * 0.30f);
float sr = Mathf.Min(r.width, r.height) * 0.20f;
DrawDisc(sw, sr * 1.45f, new Color(0.11f, 0.12f, 0.17f));
DrawRing(sw, sr * 1.45f, tt.color);
DrawSym(sw, sr, tt.badge);
// The name font is sized to fit the card width using the same 0.52 width estimate, then clamped to
// 9..12.
int tsz = Mathf.Clamp(Mathf.FloorToInt((r.width - 6f) / Mathf.Max(1f, tt.name.Length * 0.52f)), 9, 12);
DrawLabel(new Rect(r.x + 2f, r.y + r.height * 0.5f, r.width - 4f, r.height * 0.24f), tt.name, affordable ? Color.white : new Color(0.65f, 0.66f, 0.72f), tsz, FontStyle.Bold, TextAnchor.MiddleCenter);
DrawLabel(new Rect(r.x + 2f, r.y + r.height * 0.72f, r.width - 4f, r.height * 0.26f), isFree ? "FREE" : FormatMoney(cost), isFree ? new Color(0.5f, 0.97f, 0.65f) : (affordable ? new Color(0.55f, 0.95f, 0.6f) : new Color(0.95f, 0.5f, 0.5f)), 14, FontStyle.Bold, TextAnchor.MiddleCenter);
DrawLabel(new Rect(r.x + 4f, r.y + 1f, 18f, 14f), (i + 1).ToString(), new Color(0.6f, 0.62f, 0.7f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
// Once the run is over the cards take no clicks, so the cutscene's Skip chip above them works.
if (e.type == EventType.MouseDown && e.button == 0 && hov && !gameOver && !won)
{
// This only selects a type; nothing is bought here.
selectedIndex = i; e.Use();
}
}
// The tooltip is drawn after every card so it sits on top of them. It belongs to the card under
// the mouse, if any.
if (hoverIdx >= 0)
{
DrawPaletteTooltip(hoverIdx, yTop);
}
}

private void DrawPaletteTooltip(int i, float paletteY)
{
TowerType t = towerTypes[i];
// The extra 22px holds the interview line at y + 84, which only exists with HiringGamble.
float tw = 344f, th = HiringGamble() ? 114f : 92f;
// The tooltip is centred on the mouse x but clamped to stay 6px inside both edges of the view.
float tipX = Mathf.Clamp(Event.current.mousePosition.x - tw / 2f, 6f, viewWidth - tw - 6f);
// A positive prepActionsRect width means that action bar is present, so the tooltip sits 8px above
// it; otherwise it sits 8px above the palette.
float bottomEdge = prepActionsRect.width > 0f ? prepActionsRect.yMin : paletteY;
float tipY = bottomEdge - th - 8f;
var p = new Rect(tipX, tipY, tw, th);
// A translucent black rect offset by (4, 5) is drawn first to act as a drop shadow.
DrawRect(new Rect(p.x + 4f, p.y + 5f, p.width, p.height), new Color(0f, 0f, 0f, 0.35f));
DrawRect(p, new Color(0.09f, 0.1f, 0.14f, 0.99f));
DrawRect(new Rect(p.x, p.y, p.width, 4f), t.color);
DrawOutline(p, new Color(t.color.r, t.color.g, t.color.b, 0.85f), 2f);
float x = p.x + 14f, y = p.y + 10f, cw = p.width - 28f;
DrawLabel(new Rect(x, y, cw, 22f), t.name, Color.white, 16, FontStyle.Bold, TextAnchor.MiddleLeft);
DrawLabel(new Rect(x, y + 24f, cw, 18f), "DMG " + t.damage + "    RNG " + t.range.ToString("0.0") + "    " + t.fireRate.ToString("0.0") + "/s" + (t.splash ? "    splash" : ""), new Color(0.8f, 0.82f, 0.9f), 13, FontStyle.Normal, TextAnchor.MiddleLeft);
// Free-roster types show their fixed level and yearly salary. Others show the hire cost, salary
// and hire time at the current buyLevel, so the line follows the picker.
DrawLabel(new Rect(x, y + 44f, cw, 18f), freeRoster.Contains(t.badge) ? "FREE · " + LvlName[freeHireLevel] + " · salary " + MnyAbs(DisplayWageType(t, freeHireLevel)) + "/yr" : "Hire " + LvlName[buyLevel] + " " + FormatMoney(BuyCost(t, buyLevel)) + " · salary " + MnyAbs(DisplayWageType(t, buyLevel)) + "/yr · hire " + HireTimeFor(t, buyLevel).ToString("0.0") + "s", new Color(0.98f, 0.75f, 0.5f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
DrawLabel(new Rect(x, y + 64f, cw, 18f), t.desc, new Color(0.7f, 0.72f, 0.8f), 12, FontStyle.Italic, TextAnchor.MiddleLeft);
// Hiring read — an interview signal.
if (HiringGamble())
{
    if (freeRoster.Contains(t.badge))
    {
        DrawLabel(new Rect(x, y + 84f, cw, 16f), "FREE roster — known quantity (no interview risk).", new Color(0.6f, 0.86f, 0.7f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);
    }
    else
    {
        float band = InterviewBand(t.badge);
        // Bands up to 0.07 read Strong, up to 0.13 read Mixed and anything above reads Weak. The
        // band is also shown as a percentage, so 0.10 shows as "Mixed signal (±10% skill)".
        string sig = band <= 0.07f ? "Strong" : (band <= 0.13f ? "Mixed" : "Weak");
        Color sc = band <= 0.07f ? new Color(0.55f, 0.9f, 0.6f) : (band <= 0.13f ? new Color(0.97f, 0.8f, 0.42f) : new Color(0.97f, 0.6f, 0.45f));
        DrawLabel(new Rect(x, y + 84f, cw, 16f), "Interview: " + sig + " signal (±" + Mathf.RoundToInt(band * 100f) + "% skill) — hiring is a bet you can't fully read.", sc, 10, FontStyle.Bold, TextAnchor.MiddleLeft);
    }
}
}

// Word-wrapped label.
private void LabWrap(Rect r, string text, Color c, int size)
{
// The font size has a floor of 8. wordWrap is reset to false after the label because labelStyle is
// a shared field and later labels expect no wrapping.
labelStyle.fontSize = Mathf.Max(8, size);
labelStyle.normal.textColor = c; labelStyle.fontStyle = FontStyle.Normal; labelStyle.alignment = TextAnchor.UpperLeft;
labelStyle.wordWrap = true;
GUI.Label(r, text, labelStyle);
labelStyle.wordWrap = false;
}
private void DrawMenu()
{
GUI.DrawTexture(new Rect(0, 0, viewWidth, viewHeight), grad, ScaleMode.StretchToFill);
float t = Time.time;
// soft ambient orbs
DrawDisc(new Vector2(viewWidth * 0.2f, viewHeight * 0.3f), viewHeight * 0.6f, new Color(0.45f, 0.2f, 0.85f, 0.06f));
DrawDisc(new Vector2(viewWidth * 0.82f, viewHeight * 0.7f), viewHeight * 0.6f, new Color(0.12f, 0.6f, 0.85f, 0.06f));
// hero title with a breathing glow
float pulse = 0.5f + 0.5f * Mathf.Sin(t * 2.2f);
DrawDisc(new Vector2(viewWidth / 2f, 116f), 100f + pulse * 14f, new Color(0.55f, 0.32f, 0.95f, 0.1f));
DrawLabel(new Rect(0, 42f, viewWidth, 58f), "SHIP  IT!", new Color(0.92f, 0.84f, 1f), 50, FontStyle.Bold, TextAnchor.MiddleCenter);
// BETA badge beside the title
var bdg = new Rect(viewWidth / 2f + 150f, 52f, 68f, 28f);
DrawRect(bdg, new Color(0.97f, 0.58f, 0.22f, 0.16f + pulse * 0.24f));
DrawOutline(bdg, new Color(1f, 0.72f, 0.32f, 0.45f + pulse * 0.5f), 2f);
DrawLabel(bdg, "BETA", new Color(1f, 0.84f, 0.42f), 17, FontStyle.Bold, TextAnchor.MiddleCenter);
DrawLabel(new Rect(0, 96f, viewWidth, 24f), "a brutal dev-studio simulator — build the product, stop the bugs, don't get fined", new Color(0.6f, 0.85f, 0.95f), 15, FontStyle.Normal, TextAnchor.MiddleCenter);
DrawLabel(new Rect(0, viewHeight - 46f, viewWidth, 16f), "Ship It!  —  created by Alex Sample.  Please credit the author if you share or fork.", new Color(0.52f, 0.56f, 0.66f), 11, FontStyle.Normal, TextAnchor.MiddleCenter);
DrawLabel(new Rect(0, viewHeight - 62f, viewWidth, 14f), "Trademarks & product names are property of their owners. Satirical/educational parody — not affiliated with or endorsed by anyone.", new Color(0.46f, 0.5f, 0.6f), 10, FontStyle.Normal, TextAnchor.MiddleCenter);
// top-right controls: real container widgets so clicks never leak into gameplay.
if (GUI.Button(new Rect(viewWidth - 130f, 14f, 116f, 28f), VolLabel()))
{
    CycleVolume();
}
if (GUI.Button(new Rect(viewWidth - 130f, 46f, 116f, 26f), menuScores ? "‹ Back" : "Top Scores"))
{
    menuScores = !menuScores;
}
if (GUI.Button(new Rect(viewWidth - 130f, 108f, 116f, 26f), "Quit"))
{
    Application.Quit();
}
if (GUI.Button(new Rect(viewWidth - 130f, 76f, 116f, 26f), settingsOpen ? "‹ Close" : "Display"))
{
    settingsOpen = !settingsOpen;
}
// ---- Continue (save slot) ----
bool havesave = HasSave();
// With no save the button is disabled and greyed. A successful load returns at once, skipping the
// rest of this frame's menu.
GUI.enabled = havesave;
GUI.color = havesave ? new Color(0.7f, 1f, 0.8f) : new Color(0.48f, 0.52f, 0.6f);
if (GUI.Button(new Rect(14f, 14f, 168f, 26f), havesave ? "> Continue saved run" : "Continue (no save yet)"))
{
    LoadGame();
    return;
}
GUI.color = Color.white; GUI.enabled = true;
DrawLabel(new Rect(14f, 48f, 280f, 16f), "Use the in-game Save button to store progress", new Color(0.6f, 0.66f, 0.78f), 10, FontStyle.Normal, TextAnchor.MiddleLeft);
// The scores view replaces the tabs and mission grid entirely.
if (menuScores)
{
    DrawScores();
    return;
}
// menuEndless is cleared on every pass, and the endless tab never registers hover, so only the
// career tab responds to clicks.
menuEndless = false;
for (int tab = 0; tab < 2; tab++)
{
bool endT = tab == 1;
bool campT = tab == 0;
// The two 196px tabs sit 200px apart, with their pair centred on the view.
var tr = new Rect(viewWidth / 2f - 200f + tab * 200, 124f, 196f, 32f);
bool tHov = !endT && tr.Contains(Event.current.mousePosition);
DrawRect(tr, endT ? new Color(1f, 1f, 1f, 0.03f) : (campT ? new Color(0.35f, 0.6f, 0.95f, 0.35f) : new Color(1f, 1f, 1f, tHov ? 0.1f : 0.05f)));
DrawOutline(tr, endT ? new Color(1f, 1f, 1f, 0.1f) : (campT ? new Color(0.5f, 0.8f, 1f, 0.9f) : new Color(1f, 1f, 1f, 0.2f)), campT ? 2 : 1);
DrawLabel(tr, tab == 0 ? "CAREER  (campaign)" : "ENDLESS  —  soon", endT ? new Color(0.5f, 0.53f, 0.62f) : Color.white, 15, FontStyle.Bold, TextAnchor.MiddleCenter);
if (endT)
{
    DrawLabel(new Rect(tr.x, tr.yMax + 2f, tr.width, 14f), "agency mode in beta", new Color(0.55f, 0.58f, 0.68f), 9, FontStyle.Italic, TextAnchor.MiddleCenter);
}
if (tHov && tab == 0 && Event.current.type == EventType.MouseDown && Event.current.button == 0)
{
menuEndless = false;
Event.current.Use();
}
}
if (menuEndless)
{
DrawEndlessMenu(Event.current);
return;
}
int cnt = missions.Length;
int cols = 4;
const float mw = 236f, mh = 104f, gx = 16f, gy = 10f;
float gridW = cols * mw + (cols - 1) * gx;
float ox0 = (viewWidth - gridW) / 2f;
float oy0 = 168f;
for (int i = 0; i < cnt; i++)
{
// Missions fill the grid row by row with 4 columns: index 5 lands in column 1 of row 1. The whole
// grid is centred horizontally.
int cx = i % cols, cy = i / cols;
// A mission is playable only when its index is below unlockedCount.
Mission m = missions[i]; bool unlocked = i < unlockedCount;
var cr = new Rect(ox0 + cx * (mw + gx), oy0 + cy * (mh + gy), mw, mh);
bool chov = unlocked && cr.Contains(Event.current.mousePosition);
DrawRect(cr, chov ? new Color(m.theme.r, m.theme.g, m.theme.b, 0.22f) : new Color(1f, 1f, 1f, unlocked ? 0.06f : 0.03f));
DrawRect(new Rect(cr.x, cr.y, cr.width, 5f), unlocked ? m.theme : new Color(0.4f, 0.4f, 0.46f));
DrawOutline(cr, unlocked ? new Color(m.theme.r, m.theme.g, m.theme.b, 0.6f) : new Color(1f, 1f, 1f, 0.08f), chov ? 2 : 1);
// mission badge
Vector2 bp = new Vector2(cr.x + 40f, cr.y + mh * 0.5f + 4f);
float bc = 26f;
DrawDisc(bp, bc + 4f, new Color(0f, 0f, 0f, 0.45f));
DrawDisc(bp, bc + 2f, new Color(unlocked ? m.theme.r * 0.3f : 0.18f, unlocked ? m.theme.g * 0.3f : 0.18f, unlocked ? m.theme.b * 0.3f : 0.2f));
DrawRing(bp, bc + 2f, unlocked ? m.theme : new Color(0.4f, 0.4f, 0.46f));
DrawMissionEmblem(bp, bc * 0.62f, m, unlocked);
float tx = cr.x + 78f;
// Missions with low latency or a non-empty regulation get the day/night infrastructure icon in the
// card corner.
bool hasInfra = m.lowLatency || m.regLaw != "";
DrawLabel(new Rect(tx, cr.y + 10f, cr.width - 86f, 24f), (i + 1) + ". " + m.name, unlocked ? Color.white : new Color(0.5f, 0.5f, 0.56f), 17, FontStyle.Bold, TextAnchor.MiddleLeft);
DrawLabel(new Rect(tx, cr.y + 32f, cr.width - 86f, 16f), m.tag + (m.lowLatency ? " · low-lat" : ""), unlocked ? new Color(0.72f, 0.82f, 0.95f) : new Color(0.45f, 0.45f, 0.5f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
if (hasInfra)
{
    DrawDayNight(new Vector2(cr.xMax - 14f, cr.yMax - 14f), true);
}
DrawLabel(new Rect(tx, cr.y + 47f, cr.width - 86f, 16f), (m.regLaw != "" ? m.regLaw : "unregulated") + (m.aiActNeedsSecurity ? " +AI Act" : ""), unlocked ? (m.regLaw != "" ? new Color(0.97f, 0.65f, 0.45f) : new Color(0.6f, 0.85f, 0.65f)) : new Color(0.45f, 0.45f, 0.5f), 11, FontStyle.Bold, TextAnchor.MiddleLeft);
// Six difficulty pips are drawn, with i/2 + 1 of them lit. Mission index 4 lights 3 pips and index
// 10 or higher lights all 6.
for (int d = 0; d < 6; d++)
{
DrawDisc(new Vector2(tx + 5f + d * 13, cr.y + 74f), 4.5f, (d <= i / 2) ? new Color(0.95f, 0.55f, 0.4f) : new Color(1f, 1f, 1f, 0.12f));
}
if (unlocked)
{
DrawLabel(new Rect(tx, cr.yMax - 20f, cr.width - 86f, 20f), chov ? "▶  START" : "click to brief", chov ? new Color(0.6f, 0.95f, 0.7f) : new Color(0.55f, 0.6f, 0.7f), chov ? 14 : 12, FontStyle.Bold, TextAnchor.MiddleLeft);
}
else
{
DrawLabel(new Rect(tx, cr.yMax - 20f, cr.width - 86f, 20f), "LOCKED", new Color(0.72f, 0.72f, 0.78f), 13, FontStyle.Bold, TextAnchor.MiddleLeft);
}
// Clicks on cards are ignored while settings are open, because that panel is drawn last over the
// grid. A valid click records the mission and moves app to Briefing.
if (unlocked && !settingsOpen && Event.current.type == EventType.MouseDown && Event.current.button == 0 && cr.Contains(Event.current.mousePosition))
{
selMission = i;
app = AppState.Briefing;
Event.current.Use();
}
}
DrawLabel(new Rect(0, viewHeight - 26f, viewWidth, 20f), "Beat a mission to unlock the next. Game over = bankruptcy — downtime loses users and triggers contractual penalties.", new Color(0.62f, 0.66f, 0.78f), 12, FontStyle.Normal, TextAnchor.MiddleCenter);
if (settingsOpen)
{
DrawSettings();
}
}
}
