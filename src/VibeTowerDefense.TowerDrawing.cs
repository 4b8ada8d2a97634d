/*
 * Draws every tower on the grid, layering a shadow, a tinted halo, a body disc, a coloured ring
 * and the tower's artwork, then overlays that depend on the tower's hiring, absence, mood, level
 * and selection. Most choices turn on two absence tests: the tower's own hire countdown and, for
 * agents, whether the parent is sick, on vacation, on leave or still being hired. Pulses and
 * spinners are driven by sines of Time.time, so they animate only when these methods are called
 * every frame. GUI.color and GUI.matrix are changed for single draws and restored afterwards, so
 * later shapes do not inherit the tint or rotation. DrawSelectionRing draws the range circle for
 * the selected tower on its own.
 */
using System.Linq;

using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour {

    /// <summary>
    /// Towers are drawn in list order, so where shapes overlap a later tower paints over an earlier
    /// one.
    /// </summary>
    void DrawTowers() {
        foreach (Tower t in towers) {
            Vector2 c = CellCenter(t.cell);
            // A radius of 0.44 of a cell keeps the body just inside its half-cell bounds of 0.5.
            float r = cell*.44f;
            Color tc = t.Kind.color;
            // A hire is still clocking in: the desk stays empty, the agent spinning up.
            bool hiring = t.hireLeft > 0f;
            // An agent whose PE is away (sick, on leave or still being hired) stops producing.
            bool hostAway = t.isAgent && t.parent != null && (t.parent.sickSprints > 0 || t.parent.onVacation || t.parent.leaveSprints > 0 || t.parent.hireLeft > 0f);
            // Once absent, the halo drops to 0.05 alpha and the ring to 0.40.
            bool absent = hiring || hostAway;
            // The shadow sits about a quarter radius lower because GUI y grows downward.
            DrawDisc(new Vector2(c.x, c.y + r*.24f), r*1.02f, new Color(0,0,0,.3f));
            DrawDisc(c, r*1.06f, new Color(tc.r,tc.g,tc.b,absent?.05f:.10f));
            DrawDisc(c, r, new Color(.13f,.14f,.2f));
            // The ring's alpha is 0.40 when absent, 1 when selected and 0.85 otherwise.
            DrawRing(c, r, new Color(tc.r,tc.g,tc.b,absent?.40f:(selectedTower==t?1f:.85f)));
            // A happy PE glows: a pulsing gold aura and seeds of light drifting up around the body.
            if (!hiring && !t.isAgent && !t.onVacation && t.sickSprints==0 && t.leaveSprints==0 && t.mood>=78f) {
                // Adding c.x to the phase keeps towers in different columns from pulsing in step.
                float lp = .5f+.5f*Mathf.Sin(Time.time*3f+c.x*0.05f);
                DrawRing(c, r*1.16f+lp*2.2f, new Color(1f,.83f,.32f,.22f+.20f*lp));
                DrawRing(c, r*1.3f, new Color(1f,.78f,.34f,.08f+.10f*lp));
                for (int k = 0; k < 3; k++) {
                    // Each seed's phase wraps from 0 to 1 and the seeds are a third apart. At
                    // Time.time = 1, seed 0 is at 0.9, so it has risen 0.9r and shrunk to a tenth
                    // of its size.
                    float sp = (Time.time*.9f + k*.34f) % 1f;                      // seed: drifting up and fading
                    // The three seeds start at -0.42r, 0 and +0.42r from the centre, half a radius
                    // up.
                    Vector2 sq = new Vector2(c.x + (k-1)*r*.42f, c.y - r*.5f - sp*r*1f);
                    DrawDisc(sq, Mathf.Max(1.5f, cell*.045f)*(1f-sp), new Color(1f,.9f,.5f,(1f-sp)*.85f));
                }
            }
            Color prevColor = GUI.color;
            // The sprite is drawn at 0.3 alpha while hiring and 0.42 for any away state, including
            // the tower's own vacation, sickness or leave. Otherwise it is fully opaque.
            GUI.color = new Color(1,1,1, hiring?.3f:(hostAway||t.onVacation||t.sickSprints>0||t.leaveSprints>0?.42f:1f));
            DrawSprite(new Rect(c.x - r*.92f, c.y - r*.98f, r*1.84f, r*1.84f), t.Kind.tex);
            // Restoring the colour keeps the following tags and labels from being faded too.
            GUI.color = prevColor;
            // AI-assisted desks carry a small machine tag, red while AI use is throttled.
            if (t.aiEnabled && !hostAway) {
                // The tag turns red whenever aiThrottle is below 1 and cyan otherwise.
                Color ac = aiThrottle < 1f ? new Color(.96f,.38f,.32f) : new Color(.35f,.85f,0.95f);
                Rect tag = new Rect(c.x + r*.36f, c.y + r*.34f, r*.62f, r*.5f);
                DrawRect(tag, new Color(.1f,.11f,.16f,.98f));
                DrawOutline(tag, ac, 1f);
                // The tag holds three bars at 22%, 48% and 74% of its height, each at least 1
                // pixel thick.
                for (int k = 0; k < 3; k++)
                    DrawRect(new Rect(tag.x + tag.width*.2f, tag.y + tag.height*(.22f + k*.26f), tag.width*.6f, Mathf.Max(1f, tag.height*.12f)), new Color(ac.r,ac.g,ac.b,.7f));
            }
            if (hiring) {
                Matrix4x4 prev = GUI.matrix;
                // The rotation is about c: the draw moves to the origin, turns 220 degrees per
                // second and moves back. It is composed onto the previous matrix so any existing
                // transform still applies.
                GUI.matrix = prev * Matrix4x4.Translate(c) * Matrix4x4.Rotate(Quaternion.Euler(0,0,Time.time*220f)) * Matrix4x4.Translate(-c);
                DrawRing(c, r*.66f, new Color(tc.r,tc.g,tc.b,.9f));
                DrawDisc(new Vector2(c.x + r*.66f, c.y), Mathf.Max(2f, cell*.07f), Color.white);
                // Only the ring and the orbiting dot are rotated; the bar and label are drawn
                // upright.
                GUI.matrix = prev;
                // prog is the fraction of the hire done, and Max avoids dividing by zero. For
                // example, hireTime 10 with hireLeft 4 fills 0.6 of the bar.
                float prog = 1f - t.hireLeft/Mathf.Max(0.01f,t.hireTime);
                Rect bar = new Rect(c.x - r*.7f, c.y + r*.6f, r*1.4f, Mathf.Max(3f,cell*.08f));
                DrawRect(bar, new Color(0,0,0,.5f));
                DrawRect(new Rect(bar.x, bar.y, bar.width*prog, bar.height), tc);
                DrawLabel(new Rect(c.x - r, c.y - r - cell*.22f, r*2f, cell*.22f), "hiring…", new Color(1f,.9f,.6f), Mathf.RoundToInt(cell*.16f), FontStyle.Bold, TextAnchor.MiddleCenter);
            } else {
                // Move focus to a tower: a glowing ring around it.
                if (selectedTower==t) { float pp = .5f+.5f*Mathf.Sin(Time.time*5f); DrawRing(c, r+3f+pp*3f, new Color(1,1,1,.5f)); }
                // Level coins under the bust: one per level.
                {
                    float cs = Mathf.Max(3f, cell*.11f), by = c.y + r*.64f;
                    // cw spans level + 1 coins with 3-pixel gaps. At level 2 with cs = 5 it is 3*8
                    // - 3 = 21, so the coin centres fall at c.x - 8, c.x and c.x + 8.
                    float cw = (t.level + 1)*(cs+3f) - 3f;
                    for (int k = 0; k <= t.level; k++) {
                        Vector2 q = new Vector2(c.x - cw/2f + k*(cs+3f) + cs/2f, by);
                        DrawDisc(q, cs*.75f, new Color(0,0,0,.5f));
                        DrawDisc(q, cs*.6f, new Color(1f,.86f,.3f));
                    }
                }
                // Symbol badge: the tower's artwork in a dark disc ringed in the tower's colour.
                Vector2 bd = new Vector2(c.x + r*.62f, c.y - r*.5f);
                float br = r*.22f;
                DrawDisc(bd, br*1.3f, new Color(0.1f,0.11f,0.16f,.96f));
                DrawRing(bd, br*1.3f, tc);
                // DrawSym renders the kind's badge inside the disc at radius br.
                DrawSym(bd, br, t.Kind.badge);
                // Pulsing bug badge on non-agents without hardware upgrades in the hard contracts
                // (hp stretch >= 1.2).
                if (!t.isAgent && t.hwLevel==0 && curMission!=null && curMission.hpMult>=1.2f) {
                    float bp = .5f + .5f*Mathf.Sin(Time.time*4f + c.y);
                    Color bc = new Color(.97f,.62f,0.25f,.45f+.45f*bp);
                    Vector2 bz = new Vector2(c.x - r*.6f, c.y + r*.46f);
                    float bb = cell*.12f;
                    // With y growing downward, the three lines form an arrow pointing down whose
                    // stem rises to 1.4 times the half-size.
                    DrawLine(new Vector2(bz.x-bb,bz.y-bb),new Vector2(bz.x,bz.y+bb),3f,bc);
                    DrawLine(new Vector2(bz.x+bb,bz.y-bb),new Vector2(bz.x,bz.y+bb),3f,bc);
                    DrawLine(new Vector2(bz.x,bz.y+bb),new Vector2(bz.x,bz.y-bb*1.4f),3f,bc);
                }
            }
            // Status label above the head; the first state that applies wins.
            if (t.leaveSprints>0) DrawLabel(new Rect(c.x - cell, c.y - r - cell*.22f, cell*2f, cell*.22f), "parental leave " + t.leaveSprints, new Color(.75f,.85f,1f), Mathf.RoundToInt(cell*.15f), FontStyle.Bold, TextAnchor.MiddleCenter);
            else if (t.leaveNotice>0) DrawLabel(new Rect(c.x - r, c.y - r - cell*.22f, r*2f, cell*.22f), "leave in " + t.leaveNotice, new Color(.8f,.8f,.6f), Mathf.RoundToInt(cell*.15f), FontStyle.Bold, TextAnchor.MiddleCenter);
            else if (t.onVacation) DrawLabel(new Rect(c.x - cell, c.y - r - cell*.22f, cell*2f, cell*.22f), "on leave " + Mathf.CeilToInt(t.vacLeft) + "s", new Color(.55f,.9f,1f), Mathf.RoundToInt(cell*.15f), FontStyle.Bold, TextAnchor.MiddleCenter);
            else if (t.sickSprints>0) DrawLabel(new Rect(c.x - cell, c.y - r - cell*.22f, cell*2f, cell*.22f), t.sickSprints>1?"sick (2 spr)":"sick", new Color(0.95f,.7f,.5f), Mathf.RoundToInt(cell*.15f), FontStyle.Bold, TextAnchor.MiddleCenter);
            else if (hostAway) DrawLabel(new Rect(c.x - cell, c.y - r - cell*.22f, cell*2f, cell*.22f), "PE away — idle", new Color(.7f,.74f,.85f), Mathf.RoundToInt(cell*.15f), FontStyle.Bold, TextAnchor.MiddleCenter);
            else if (t.agentCount>0) DrawLabel(new Rect(c.x - r, c.y - r - cell*.22f, r*2f, cell*.22f), "agents x" + t.agentCount, new Color(.4f,0.95f,.85f), Mathf.RoundToInt(cell*.15f), FontStyle.Bold, TextAnchor.MiddleCenter);
            // Ready for promotion: a pulsing green arrow above the head.
            if (!hiring && ReadyToPromote(t)) {
                // Pulsing at 6 radians per second, the arrow's alpha swings between 0.45 and 1.
                float pulse = .5f+.5f*Mathf.Sin(Time.time*6f);
                Color ic = new Color(.45f,1f,.55f,.45f+.55f*pulse);
                Vector2 ip = new Vector2(c.x, c.y - r - cell*.46f);
                float isz = cell*.17f;
                // These lines form an upward arrow, tip at the top, with a stem that reaches down
                // to 1.5 times the half-size.
                DrawLine(new Vector2(ip.x-isz,ip.y+isz),new Vector2(ip.x,ip.y-isz),3f,ic);
                DrawLine(new Vector2(ip.x+isz,ip.y+isz),new Vector2(ip.x,ip.y-isz),3f,ic);
                DrawLine(new Vector2(ip.x,ip.y-isz),new Vector2(ip.x,ip.y+isz*1.5f),3f,ic);
            }
            // Mood bar under the desk.
            if (!hiring && !t.isAgent) {
                float mw = r*1.5f;
                Rect mb = new Rect(c.x - mw/2f, c.y + r*.98f, mw, Mathf.Max(2f,cell*.055f));
                DrawRect(mb, new Color(0,0,0,.55f));
                // The 78 threshold for gold matches the glow threshold above. A mood of 60 draws
                // green at 60% of the bar's width.
                Color mc = t.mood>=78f ? new Color(1f, .82f, .3f) : t.mood>50f ? new Color(.35f,.9f,.45f) : t.mood>25f ? new Color(0.95f,.8f,0.25f) : new Color(0.95f,.4f,.35f);
                // Clamp01 keeps the fill inside the bar when mood falls outside 0 to 100.
                DrawRect(new Rect(mb.x, mb.y, mb.width * Mathf.Clamp01(t.mood/100f), mb.height), mc);
            }
            // 1:1 state: an amber "!" when the mood calls for a talk, a blue "?" while this
            // round's 1:1 is still open.
            if (!hiring && PersonaUnhappy(t)) {
                float ep = 0.5f+0.5f*Mathf.Sin(Time.time*4f);
                Vector2 cq = new Vector2(c.x - r*.6f, c.y - r*.62f);
                float csz = r*.26f;
                DrawDisc(cq, csz*1.25f, new Color(0.1f,0.11f,0.16f,.92f));
                DrawRing(cq, csz*1.25f, new Color(1f,.7f,0.25f,.6f+.4f*ep));
                DrawLabel(new Rect(cq.x-csz,cq.y-csz,csz*2,csz*2), "!", new Color(1f,.82f,.4f), Mathf.RoundToInt(cell*.20f), FontStyle.Bold, TextAnchor.MiddleCenter);
            } else if (!hiring && !t.isAgent && !t.metOneOnOne && t.hireLeft<=0f) {
                float qp = 0.5f+0.5f*Mathf.Sin(Time.time*2.5f);
                Vector2 qq = new Vector2(c.x - r*.6f, c.y - r*.62f);
                float qsz = r*.26f;
                DrawDisc(qq, qsz*1.25f, new Color(0.1f,0.11f,0.16f,.92f));
                DrawRing(qq, qsz*1.25f, new Color(.4f,.75f,1f,.4f+.35f*qp));
                DrawLabel(new Rect(qq.x-qsz,qq.y-qsz,qsz*2,qsz*2), "?", new Color(.7f,.9f,1f), Mathf.RoundToInt(cell*.20f), FontStyle.Bold, TextAnchor.MiddleCenter);
            }
        }
    }

    /// <summary>
    /// Only the selected tower gets a range circle; with nothing selected the method draws nothing.
    /// </summary>
    void DrawSelectionRing() {
        if (selectedTower==null) return;
        Tower t = selectedTower;
        // The radius is TRange in cells scaled by cell pixels, centred on t.pos. It is drawn as a
        // faint 0.04 fill with a 0.45 outline.
        DrawDisc(t.pos, TRange(t)*cell, new Color(t.Kind.color.r,t.Kind.color.g,t.Kind.color.b, 0.04f));
        DrawRing(t.pos, TRange(t)*cell, new Color(t.Kind.color.r,t.Kind.color.g,t.Kind.color.b,.45f));
    }
}
