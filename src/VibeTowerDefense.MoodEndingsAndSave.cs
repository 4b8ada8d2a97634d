/*
 * Runs the per-frame morale simulation for staff, the automatic bug knock-down by outsourced
 * contractors and AI agents, the end-of-run logic, and the saving of a run in progress. UpdateMood
 * drains or restores each non-agent's mood, and removes anyone who reaches zero with a knock-on
 * hit to the rest of the team. WinGame checks launch, stability and user count, and either marks
 * the run won or routes through SetGameOver. Both paths end in FinalizeRun, which scores the run
 * and stores per-mode bests in PlayerPrefs. Many small helpers map curMission.tag to labels,
 * starting populations and economy multipliers. SaveGame flattens towers and contracts into
 * index-based records and writes them as JSON under "vtd_save", the key HasSave tests.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;

// ============================================================
//  VIBE TOWER DEFENSE — Attack of the Vibe-Coders.
// ============================================================

public partial class VibeTowerDefense : MonoBehaviour
{
    /// <summary>
    /// Mood is updated as mood minus delta times dt, so a positive delta drains morale and a
    /// negative one restores it; agents are pinned at 100, and staff still being hired or trained
    /// are frozen apart from the one-time hands-on training penalty.
    /// </summary>
    void UpdateMood(float dt)
    {
        // The toast countdown runs here, so a message set by SetToast fades only while UpdateMood
        // keeps being called.
        if (toastLeft > 0f) toastLeft -= dt;
        // When aiThrottle is below 1, fighting staff with AI enabled take an extra 0.6 per second
        // of drain further down.
        bool throttle = aiThrottle < 1f;
        int alive = AliveCount();
        int tasks = activeTasks.Count;
        // Contracts with an empty internalEffect add to the same task count as dev tasks, so they
        // raise sprintLoad too.
        foreach (Contract c in activeContracts) if (c.internalEffect == "") tasks++;
        int trainedNow = 0, awayNow = 0, countable = 0;
        // Only hired human staff are tallied; anyone on vacation, sick or on leave counts as away
        // and is excluded from countable.
        foreach (Tower m in towers)
            if (!m.isAgent && m.hireLeft <= 0f)
            {
                if (m.onVacation || m.sickSprints > 0 || m.leaveSprints > 0) awayNow++;
                else
                {
                    countable++;
                    // This counts present staff whose training is finished, which is the
                    // number that sprintLoad is measured against.
                    if (m.trainLeft <= 0f) trainedNow++;
                }
            }
        // sprintLoad is the number of tasks beyond trained present staff, with at least one worker
        // assumed: 5 tasks and 3 trained gives 2, while 5 tasks and 0 trained gives 4.
        float sprintLoad = Mathf.Max(0, tasks - Mathf.Max(1, trainedNow));
        // Absence drag scales with away staff divided by present staff, not by headcount, so 2
        // away and 4 present gives half of MORALE_AWAY_DRAG, and more absentees than present staff
        // pushes it above the constant.
        float teamDrag = countable > 0 ? MORALE_AWAY_DRAG * awayNow / countable : 0f;
        // The loop walks backwards because a burned-out tower is removed by index mid-loop.
        for (int i = towers.Count - 1; i >= 0; i--)
        {
            Tower t = towers[i];
            if (t.isAgent) { t.mood = 100f; continue; }
            // wasTraining latches the start of a training stint so the 12-point hands-on penalty
            // fires once per stint; it is cleared once trainLeft runs out.
            if (t.trainLeft > 0f && !t.wasTraining)
            {
                t.wasTraining = true;
                if (t.prefersHandsOn)
                {
                    t.mood = Mathf.Max(0f, t.mood - 12f);
                    SetToast(t.Kind.name + " resents being pulled into training (hands-on type).");
                }
            }
            if (t.trainLeft <= 0f) t.wasTraining = false;
            if (t.hireLeft > 0f || t.trainLeft > 0f) continue;
            // Vacation only counts down outside Prep, restoring 16 mood per second, and a
            // returning worker comes back with at least 92 mood.
            if (t.onVacation)
            {
                if (phase != Phase.Prep)
                {
                    t.vacLeft -= dt;
                    t.mood = Mathf.Min(100f, t.mood + 16f * dt);
                    if (t.vacLeft <= 0f) { t.onVacation = false; t.mood = Mathf.Max(t.mood, 92f); }
                }
                continue;
            }
            // Sick or on-leave staff recover slowly at 3 per second; their sprint counters are not
            // decremented here.
            if (t.sickSprints > 0 || t.leaveSprints > 0)
            {
                if (phase != Phase.Prep) t.mood = Mathf.Min(100f, t.mood + 3f * dt);
                continue;
            }
            // During Prep present staff slowly gain mood, 0.05 per second plus 0.04 per benefits
            // level, and skip every drain below.
            if (phase == Phase.Prep)
            {
                t.mood = Mathf.Min(100f, t.mood + (0.05f + benefitsTeam * 0.04f * 1f) * dt);
                continue;
            }
            // Idle staff get a negative delta and so slowly recover; fighting staff drain by
            // workload. For example, techDebt 50 and 10 live bugs with no AI throttle or benefits
            // give 0.12 + 0.3 + 0.18 = 0.6 per second.
            float delta;
            if (phase == Phase.Prep || !t.fighting)
                delta = -0.05f - benefitsTeam * 0.04f;
            else
                delta = 0.12f + techDebt * 0.006f + alive * 0.018f +
                        (t.aiEnabled && throttle ? 0.6f : 0f) - benefitsTeam * 0.16f;
            delta += PersonaMoodDelta(t);
            // Task overload and the team absence drag are added for everyone present, fighting or
            // not.
            if (phase != Phase.Prep) delta += sprintLoad * MORALE_WIP_PER_OVER + teamDrag;
            // Overtime level 2 costs 0.4 per second (0.1 if gritty), and any other positive level
            // costs 0.16 (0.02 if gritty).
            if (overtime > 0 && phase != Phase.Prep)
                delta += overtime == 2 ? (t.gritty ? 0.1f : 0.4f) : (t.gritty ? 0.02f : 0.16f);
            if (!t.isAgent && t.shift == 2 && Is247() && isNight && phase != Phase.Prep)
                delta += t.gritty ? 0.06f : 0.18f;
            // Whatever MgmtMood returns is subtracted, so a positive value offsets drain.
            delta -= MgmtMood();
            // Mood is capped at 100 but not floored, which lets the zero check below catch anyone
            // whose drain overshoots.
            t.mood = Mathf.Min(100f, t.mood - delta * dt);
            // A burnout clears the selection and frees the grid cell before removal. A senior
            // (level 2 or more) leaving without docsOwned adds 14 tech debt, capped at 100.
            if (t.mood <= 0f)
            {
                if (selectedTower == t) selectedTower = null;
                occupied.Remove(t.cell);
                bool wasSenior = t.level >= 2;
                towers.RemoveAt(i);
                if (wasSenior && !docsOwned)
                {
                    techDebt = Mathf.Min(100f, techDebt + 14f);
                    SetToast(t.Kind.name + " (senior) burned out & quit — undocumented knowledge walked out the door. Tech-debt spikes!");
                }
                else SetToast(t.Kind.name + " burned out and quit!");
                // Remaining humans lose 8 mood for a senior leaving and 4 otherwise, but never
                // below 1, so the hit alone cannot make anyone quit.
                foreach (Tower o in towers) if (!o.isAgent) o.mood = Mathf.Max(1f, o.mood - (wasSenior ? 8f : 4f));
                Play(sndLeak, 0.5f);
            }
        }
    }

    /// <summary>
    /// A new toast replaces any current one and shows for 3.5 seconds, counted down in UpdateMood.
    /// </summary>
    void SetToast(string msg) { toast = msg; toastLeft = 3.5f; }

    /// <summary>
    /// Bugs are scanned from the end of the list. Dead, boss, investor and hardened bugs are
    /// skipped, and cleared counts hits rather than kills.
    /// </summary>
    void OutsourceClear()
    {
        // Each outsourced contractor knocks 70% off one non-boss bug.
        int cleared = 0;
        for (int i = enemies.Count - 1; i >= 0 && cleared < outsourceTeam; i--)
        {
            Enemy e = enemies[i];
            if (!e.alive || e.kind.boss || e.kind.investor || BugHardened(e)) continue;
            // The damage is 70% of max HP, not of current HP: a bug at 50 of 100 drops to -20 and
            // dies, while a full one survives at 30.
            e.hp -= e.maxHp * 0.7f;
            if (e.hp <= 0f) e.alive = false;
            cleared++;
        }
        if (cleared > 0)
        {
            Play(sndKill, 0.4f);
            SetToast("Outsourcing cleared " + cleared + " bug(s)");
        }
    }

    void AgentAntWork()
    {
        // Autonomous agents knock the weakest trivial bugs down by 70% (never bosses), at most three per call.
        int alive = 0;
        foreach (Tower t in towers)
            if (t.isAgent && t.hireLeft <= 0f) alive++;
        if (alive == 0) return;
        // The attempt count is 40% of ready agents rounded up, capped at 3: 1 agent gives 1, 5
        // give 2, and 8 give ceil(3.2) = 4, capped to 3.
        int attempts = Mathf.Min(3, Mathf.CeilToInt(alive * 0.4f));
        int cleared = 0;
        for (int k = 0; k < attempts; k++)
        {
            // The weakest bug is re-chosen by current HP on every attempt, so a bug that survives
            // a hit can be picked again if it is still the lowest.
            Enemy weakest = null;
            foreach (Enemy e in enemies)
                if (e.alive && !e.kind.boss && !e.kind.investor && !BugHardened(e) && (weakest == null || e.hp < weakest.hp))
                    weakest = e;
            if (weakest == null) break;
            weakest.hp -= weakest.maxHp * 0.7f;
            // Only kills spawn a burst sized from the bug kind, while cleared also counts hits
            // that leave the bug alive.
            if (weakest.hp <= 0f)
            {
                weakest.alive = false;
                bursts.Add(new Burst { Position = weakest.pos, life = 0.3f, max = 0.3f, Radius = weakest.kind.size * cell, Tint = new Color(0.6f, 0.7f, 1f) });
            }
            cleared++;
        }
        if (cleared > 0)
        {
            Play(sndKill, 0.32f);
            SetToast("AI agents auto-resolved " + cleared + " trivial issue(s) — grunt work handled.");
        }
    }

    void SetGameOver(string title, string msg)
    {
        // The won/gameOver guard makes a run end once, so FinalizeRun and the outro video start
        // only a single time.
        if (gameOver || won) return;
        gameOver = true;
        overTitle = title;
        overMsg = msg;
        users = Mathf.Max(0, users);
        cutsceneT = 0f;
        cutsceneSkip = false;
        // The title string alone decides the ending cutscene.
        cutsceneKind = ClassifyEnding(title);
        StartOutroVideo(false);
        FinalizeRun();
    }

    int ClassifyEnding(string t)
    {
        // Keywords are tested in a fixed order, so a title matching several groups takes the
        // first. Money words give 0, "NEVER SHIPPED" gives 3, AI Act gives 2, and catastrophe
        // words give 4. Anything else, including a null title, gives 1; for example "SHIPPED, BUT
        // NOT GOOD ENOUGH" gives 1.
        t = (t ?? "").ToUpperInvariant();
        if (t.Contains("FUNDING") || t.Contains("BANKRUPT") || t.Contains("RUNWAY") || t.Contains("PAYROLL")) return 0;
        if (t.Contains("NEVER SHIPPED")) return 3;
        if (t.Contains("AI ACT") || t.Contains("AI-ACT")) return 2;
        if (t.Contains("CATASTROPH") || t.Contains("MISSION-CRITICAL") || t.Contains("SAFETY") || t.Contains("CRASH") || t.Contains("DISASTER") || t.Contains("MELTDOWN"))
            return 4;
        return 1;
    }

    string BreachTitle()
    {
        // "CATASTROPHIC FAILURE" and "MISSION-CRITICAL BREACH" both classify as ending 4. The
        // "<regLaw> BREACH" default classifies as 1 unless regLaw itself holds one of the
        // keywords.
        switch (curMission.tag)
        {
            case "airline": case "aerospace": case "space": return "CATASTROPHIC FAILURE";
            case "military": return "MISSION-CRITICAL BREACH";
            default: return curMission.regLaw + " BREACH";
        }
    }

    string BreachMsg()
    {
        // Banking and crypto get their own message here but still take the regLaw-based title from
        // BreachTitle.
        switch (curMission.tag)
        {
            case "airline":    return "A bug brought an aircraft down — lives lost. THIS is why dev is no joke. Game over.";
            case "aerospace":  return "A bug let a launch failure through — irreversible. Game over.";
            case "space":      return "A bug let an asteroid slip past the shield. Catastrophe. Game over.";
            case "military":   return "A breach compromised a defense system — mission lost. Game over.";
            case "banking": case "crypto": return "Funds and customer data exposed — regulator shutdown. Game over.";
            default:           return "A bug exposed protected data on a regulated product — regulator fine, studio shut down.";
        }
    }

    string DefendNoun()
    {
        // Like the other tag switches below, this assumes curMission is set and matches tags
        // exactly and case-sensitively, with unknown tags falling to the default label.
        switch (curMission.tag)
        {
            case "e-shop": case "marketplace": return "orders fulfilled";
            case "social": return "posts served";
            case "streaming": return "streams delivered";
            case "online casino": return "bets settled";
            case "telco": return "calls connected";
            case "health": return "patient records protected";
            case "AI SaaS": return "AI requests served";
            case "banking": return "transactions secured";
            case "crypto": return "blocks validated";
            case "government": return "filings processed";
            case "airline": return "flights landed safely";
            case "aerospace": return "launches protected";
            case "military": return "threats neutralized";
            case "space": return "asteroids deflected";
            default: return "requests served";
        }
    }

    string FailNoun()
    {
        switch (curMission.tag)
        {
            case "e-shop": case "marketplace": return "orders lost";
            case "social": return "feeds broken";
            case "streaming": return "streams dropped";
            case "online casino": return "bets voided";
            case "telco": return "calls dropped";
            case "health": return "records exposed";
            case "AI SaaS": return "bad AI outputs";
            case "banking": return "funds exposed";
            case "crypto": return "exploits landed";
            case "government": return "data leaks";
            case "airline": return "flight incidents";
            case "aerospace": return "launch failures";
            case "military": return "systems compromised";
            case "space": return "asteroids got through";
            default: return "incidents";
        }
    }

    string PopNoun()
    {
        switch (curMission.tag)
        {
            case "space": return "Earth population";
            case "airline": return "passengers airborne";
            case "aerospace": return "lives on the line";
            case "military": return "personnel protected";
            case "banking": case "crypto": return "account holders";
            case "health": return "patients";
            case "government": return "citizens served";
            case "telco": return "subscribers";
            case "e-shop": case "marketplace": return "customers";
            case "social": case "streaming": return "active users";
            case "online casino": return "players";
            case "AI SaaS": return "API users";
            default: return "users";
        }
    }

    string WaitNoun()
    {
        // Unlike the neighbouring label helpers, this one tolerates a missing mission and returns
        // the generic label.
        if (curMission == null) return "waiting";
        switch (curMission.tag)
        {
            case "e-shop": case "marketplace": return "in queue";
            case "SaaS": return "on waitlist";
            case "social": return "awaiting invite";
            case "streaming": return "buffering";
            case "telco": return "awaiting SIM";
            case "online casino": return "in lobby";
            case "AI SaaS": return "rate-limited";
            default: return "waiting";
        }
    }

    string PopShort()
    {
        // Protected domains always take the generic short label before the tag switch is
        // consulted.
        if (ProtectDomain()) return "users";
        switch (curMission.tag)
        {
            case "e-shop": case "marketplace": return "customers";
            case "social": return "users";
            case "streaming": return "viewers";
            case "online casino": return "players";
            case "AI SaaS": return "API users";
            case "telco": return "subscribers";
            case "health": return "patients";
            case "banking": case "crypto": return "clients";
            case "government": return "citizens";
            case "airline": return "passengers";
            case "space": return "people";
            default: return "users";
        }
    }

    long PopStartNum()
    {
        // The starting population for the tag; PopFormat scales it by popPct to show what remains.
        switch (curMission.tag)
        {
            case "space": return 8000000000L;
            case "airline": return 1200000L;
            case "aerospace": return 500000L;
            case "military": return 250000L;
            case "banking": case "crypto": return 5000000L;
            case "health": return 2000000L;
            case "government": return 40000000L;
            case "telco": return 12000000L;
            case "e-shop": case "marketplace": return 800000L;
            case "social": case "streaming": return 20000000L;
            case "online casino": return 600000L;
            case "AI SaaS": return 1500000L;
            default: return 1000000L;
        }
    }

    bool Funded()
    {
        string g = curMission.tag;
        // The four tags treated as funded rather than market-driven.
        return g == "space" || g == "aerospace" || g == "military" || g == "government";
    }

    bool ProtectDomain()
    {
        string g = curMission.tag;
        // These eight tags also drop the user-count goal to 0 in UsersGoal.
        return g == "health" || g == "banking" || g == "crypto" || g == "government" || g == "airline" || g == "aerospace" || g == "military" || g == "space";
    }

    int GrantBase()
    {
        // The base grows 44 per mission index, clamped to 0..15, before Dom scaling. For mission 3
        // on e-shop: 360 + 132 = 492, times EconScale 100 gives 49200.
        return Dom(360 + Mathf.Clamp(selMission, 0, 15) * 44);
    }

    float GrantDelivery()
    {
        // Each deployed feature adds 12%, so 5 features give 1.6.
        return 1f + deployedFeatures.Count * 0.12f;
    }

    float InfraScale()
    {
        // Endless mode stays at 1; otherwise 3% per mission index, up to 1.45 at index 15.
        return endless ? 1f : 1f + Mathf.Clamp(selMission, 0, 15) * 0.03f;
    }

    long EconScale()
    {
        if (curMission == null) return 100L;
        // SalaryScale is expressed in hundredths: AI SaaS at 3.4 gives 340, and no mission gives
        // 100.
        return Mathf.RoundToInt(SalaryScale() * 100f);
    }

    int Dom(int baseVal)
    {
        // Dom multiplies by that hundredths figure, so 500 on AI SaaS becomes 170000 before the
        // cast back to int.
        return (int)(baseVal * EconScale());
    }

    float SalaryScale()
    {
        if (curMission == null) return 1f;
        switch (curMission.tag)
        {
            case "e-shop":        return 1.0f;
            case "SaaS":          return 1.8f;
            case "social":        return 2.8f;
            case "streaming":     return 2.7f;
            case "marketplace":   return 2.4f;
            case "telco":         return 0.9f;
            case "online casino": return 0.9f;
            case "health":        return 1.0f;
            case "AI SaaS":       return 3.4f;
            case "banking":       return 1.1f;
            case "crypto":        return 2.2f;
            case "government":    return 0.8f;
            case "airline":       return 0.85f;
            case "aerospace":     return 0.95f;
            case "military":      return 0.95f;
            case "space":         return 1.4f;
            default:              return 1f;
        }
    }

    /// <summary>
    /// This indexes LvlWage with t.level directly, while DisplayWageType clamps the level to 0..3
    /// first.
    /// </summary>
    int DisplayWage(Tower t) =>
        Mathf.RoundToInt(t.Kind.wage * LvlWage[t.level] * SalaryScale() * WAGE_TO_USD);

    int DisplayWageType(TowerType tt, int lvl) =>
        Mathf.RoundToInt(tt.wage * LvlWage[Mathf.Clamp(lvl, 0, 3)] * SalaryScale() * WAGE_TO_USD);

    string MnyAbs(long v)
    {
        // Compact money: 2500000 shows as "$2.5M", 1500 as "$1.5K", 2000 as "$2K" because of the
        // "0.#" format, and values under 1000 show as whole dollars.
        double d = v;
        if (d >= 1e9) return "$" + (d / 1e9).ToString("0.0") + "B";
        if (d >= 1e6) return "$" + (d / 1e6).ToString("0.0") + "M";
        if (d >= 1e3) return "$" + (d / 1e3).ToString("0.#") + "K";
        return "$" + d.ToString("0");
    }

    string FormatMoney(long v)
    {
        // Negative values are formatted as their magnitude with a leading minus.
        if (v >= 0) return MnyAbs(v);
        return "-" + MnyAbs(-v);
    }

    string MnyFlat(long v)
    {
        // non-compact dollars: $5.0M, $297K, $969
        double d = v < 0 ? -v : v;
        string s;
        // Thousands only start at 10000 and carry no decimals, so 9999 stays "$9999" and 12345
        // becomes "$12K".
        if (d >= 1000000) s = "$" + (d / 1e6).ToString("0.0") + "M";
        else if (d >= 10000) s = "$" + (d / 1e3).ToString("0") + "K";
        else s = "$" + d.ToString("0");
        return v < 0 ? "-" + s : s;
    }

    int BenefitsPay()
    {
        return BenefitsCost();
    }

    float FinalReadiness()
    {
        // Readiness is 0.85 times the deployed share of features plus half of codeQuality, clamped
        // to 0..1. For example, 6 of 10 deployed with codeQuality 0.4 gives 0.51 + 0.2 = 0.71;
        // with no feature list only codeQuality counts.
        return Mathf.Clamp01((features != null && features.Length > 0 ? (float)deployedFeatures.Count / features.Length : 0f) * 0.85f + codeQuality * 0.5f);
    }

    // Per-mission finale: how much of the final threat gets destroyed depends on how ready
    // the app is; a leaked boss costs part of the population.
    void ResolveFinalThreat()
    {
        // A negative finalDestroyPct marks the finale as unresolved; once set, later calls return
        // at once.
        if (finalDestroyPct >= 0f) return;
        float readyFinal = FinalReadiness();
        // With readiness 0.71, stability 80 and no leaked boss: 46.15 + 30 + 4 = 80.15, shown as
        // 80%. A leak removes the 30-point bonus.
        finalDestroyPct = Mathf.Clamp(readyFinal * 65f + (finalBossLeaked ? 0f : 30f) + stability * 0.05f, 0f, 100f);
        // A leak costs population in proportion to what was not destroyed: at 50.15% destroyed,
        // popPct falls by 49.85 × 0.35, about 17.4 points.
        if (finalBossLeaked) popPct = Mathf.Max(0f, popPct - (100f - finalDestroyPct) * 0.35f);
        SetToast("FINAL THREAT " + Mathf.RoundToInt(finalDestroyPct) + "% destroyed" + (finalBossLeaked ? " — the rest hit " + PopNoun() + "!" : " — fully neutralized!"));
    }

    string PopFormat()
    {
        // Negative popPct is treated as 0. Space at 62.5% gives 8e9 × 0.625 = 5e9, shown as
        // "5.0B"; thousands are shown with no decimals.
        double v = (double)PopStartNum() * Mathf.Max(0f, popPct) / 100.0;
        if (v >= 1e9) return (v / 1e9).ToString("0.0") + "B";
        if (v >= 1e6) return (v / 1e6).ToString("0.0") + "M";
        if (v >= 1e3) return (v / 1e3).ToString("0") + "K";
        return v.ToString("0");
    }

    float WinStability()
    {
        // reaching the deadline with lower stability than this market demands = shipped
        // something too broken to call a success
        float need = 70f;
        // Each later check overwrites the last, so the strictest matching rule wins: 70 by
        // default, 82 when any regulation, breach limit or AI Act security applies, 90 when
        // breachLimit is 6 or less, and 97 for the safety-critical tags.
        if (curMission.regLaw != "" || curMission.breachLimit < 999 || curMission.aiActNeedsSecurity) need = 82f;
        if (curMission.breachLimit <= 6) need = 90f;
        if (curMission.tag == "airline" || curMission.tag == "aerospace" || curMission.tag == "space" || curMission.tag == "military") need = 97f;
        return need;
    }

    int UsersGoal()
    {
        // With a goal of 0 in endless and protected domains, only stability and having any users
        // decide a win there.
        return endless || ProtectDomain() ? 0 : curMission.usersGoal;
    }

    void WinGame()
    {
        if (won || gameOver) return;
        // Reaching the deadline without launching ends the run as "NEVER SHIPPED", which
        // ClassifyEnding maps to ending 3.
        if (!launched)
        {
            SetGameOver("NEVER SHIPPED", "The runway ran out in development — you never launched to PROD. Game over.");
            return;
        }
        float need = WinStability();
        int goal = UsersGoal();
        if (stability < need || users <= 0 || users < goal)
        {
            // Only the first failing condition is reported, in the order: no users, then low
            // stability, then the unmet user goal.
            string why = users <= 0
                ? "the product has no " + PopShort() + " left — you shipped, but nobody's using it"
                : stability < need
                    ? "app stability is only " + Mathf.RoundToInt(stability) + "% — this domain needs >= " + Mathf.RoundToInt(need) + "% to call it a success"
                    : "you only grew to " + users + " users — this market needed " + goal + " to call it a hit (ship more features, invest in marketing/sales)";
            SetGameOver("SHIPPED, BUT NOT GOOD ENOUGH", "You reached the deadline, but " + why + ". Surviving on budget isn't winning. Game over.");
            return;
        }
        won = true;
        cutsceneT = 0f;
        cutsceneSkip = false;
        // Cutscene kind 5 is the win ending, which ClassifyEnding never returns.
        cutsceneKind = 5;
        StartOutroVideo(true);
        // A win unlocks up to the next mission, as a count of selMission + 2 clamped to the
        // mission count: winning mission 0 with 1 unlocked raises it to 2. The count never
        // decreases.
        unlockedCount = Mathf.Clamp(Mathf.Max(unlockedCount, selMission + 2), 1, missions.Length);
        PlayerPrefs.SetInt("vtd_unlocked", unlockedCount);
        PlayerPrefs.Save();
        FinalizeRun();
    }

    void FinalizeRun()
    {
        if (endless)
        {
            // Endless score is 100 per contract, 20 per wave and any positive money: 12 contracts,
            // wave 20 and 3000 money give 1200 + 400 + 3000 = 4600. The stored best, however,
            // tracks contractsDone, not this score.
            finalScore = Mathf.Max(0, contractsDone * 100 + wave * 20 + Mathf.Max(0, money));
            int prev = PlayerPrefs.GetInt("vtd_endless_best", 0);
            newBest = contractsDone > prev;
            bestScore = Mathf.Max(prev, contractsDone);
            if (newBest) { PlayerPrefs.SetInt("vtd_endless_best", contractsDone); PlayerPrefs.Save(); }
            RecordScore(finalScore, "Agency · " + contractsDone + " contracts · " + wave + " sprints");
            return;
        }
        // peakUsers is refreshed first so the final user count can count toward the peak term.
        peakUsers = Mathf.Max(peakUsers, users);
        int tier = selMission + 1;
        // Waves and milestone score are multiplied by the mission tier (index + 1). Each breach
        // costs 120 and a win adds 1200, and the total is floored at 0.
        finalScore = Mathf.Max(0, wave * 80 * tier + users * 8 + peakUsers * 3 + featuresShipped * 60 - breaches * 120 + (won ? 1200 : 0)
            + milestoneScore * tier + Mathf.RoundToInt(finalDestroyPct) * 4 + Mathf.RoundToInt(popPct) * 3);
        // Each mission keeps its own best under a key built from its index; RecordScore is called
        // whether or not it is a new best.
        string key = "vtd_best_" + selMission;
        int prev2 = PlayerPrefs.GetInt(key, 0);
        newBest = finalScore > prev2;
        bestScore = Mathf.Max(prev2, finalScore);
        if (newBest) { PlayerPrefs.SetInt(key, finalScore); PlayerPrefs.Save(); }
        RecordScore(finalScore, curMission.name + (won ? " (won)" : "") + " · sprint " + wave);
    }

    /// <summary>
    /// Any non-empty string under the key counts as a save, without checking that it parses.
    /// </summary>
    bool HasSave() => PlayerPrefs.GetString("vtd_save", "") != "";

    int TypeIdx(TowerType tt)
    {
        // Matching is by reference, and a miss returns 0, which cannot be told apart from the
        // first entry; FeatIdx works the same way.
        for (int i = 0; i < towerTypes.Length; i++) if (towerTypes[i] == tt) return i;
        return 0;
    }

    int FeatIdx(Feature f)
    {
        for (int i = 0; i < features.Length; i++) if (features[i] == f) return i;
        return 0;
    }

    SContract ToSerial(Contract c)
    {
        // The attack is saved as its category number, with -1 meaning none, so FromSerial can
        // rebuild it through EnemyForCat.
        SContract sc = new SContract
        {
            name = c.name, client = c.client, internalEffect = c.internalEffect,
            reward = c.reward, penalty = c.penalty, slaRevenue = c.slaRevenue,
            deadline = c.deadline, serverNeed = c.serverNeed, cpuNeed = c.cpuNeed, ramNeed = c.ramNeed,
            attackCat = c.attack != null ? (int)c.attack.cat : -1, attackN = c.attackN,
            effort = c.effort, estEffort = c.estEffort, progress = c.progress,
            deliveredTimer = c.deliveredTimer, sla = c.sla, deployed = c.deployed,
            isStartup = c.isStartup
        };
        foreach (CTask k in c.tasks)
            sc.tasks.Add(new SCTask { name = k.name, requires = k.requires, effort = k.effort, progress = k.progress });
        return sc;
    }

    Contract FromSerial(SContract s)
    {
        Contract c = new Contract
        {
            name = s.name, client = s.client, internalEffect = s.internalEffect,
            reward = s.reward, penalty = s.penalty, slaRevenue = s.slaRevenue,
            deadline = s.deadline, serverNeed = s.serverNeed, cpuNeed = s.cpuNeed, ramNeed = s.ramNeed,
            attack = s.attackCat >= 0 ? EnemyForCat((PeakCategory)s.attackCat) : null, attackN = s.attackN,
            effort = s.effort, estEffort = s.estEffort > 0f ? s.estEffort : s.effort, progress = s.progress,
            deliveredTimer = s.deliveredTimer, sla = s.sla, deployed = s.deployed,
            isStartup = s.isStartup
        };
        foreach (SCTask k in s.tasks)
            c.tasks.Add(new CTask { name = k.name, requires = k.requires, effort = k.effort, progress = k.progress });
        return c;
    }

    void SaveGame()
    {
        // Saving is refused outside an active, unfinished run.
        if (app != AppState.Playing || gameOver || won)
        {
            SetToast("Can only save during a run.");
            return;
        }
        SaveData d = new SaveData
        {
            endless = endless, launched = launched, docsOwned = docsOwned,
            cloudFailover = cloudFailover, cbOwned = cbOwned, bulkheadOwned = bulkheadOwned,
            rateLimiterOwned = rateLimiterOwned, autoscalerOwned = autoscalerOwned, edgeOwned = edgeOwned,
            certified = certified, fraudSysOwned = fraudSysOwned, onPremLLM = onPremLLM, depBotOwned = depBotOwned,
            selMission = selMission, strategyChoice = strategyChoice, wave = wave, maxWaves = maxWaves,
            money = money, users = users, tokens = tokens, computeCapacity = computeCapacity,
            serverCapacity = serverCapacity, diskCapacity = diskCapacity, ramCapacity = ramCapacity,
            vibeCodersOnProject = vibeCodersOnProject, maxTechDebt = maxTechDebt, freeHireLevel = freeHireLevel,
            infraModel = infraModel, deployStack = deployStack, rolloutTier = rolloutTier,
            freeRoster = new List<string>(freeRoster),
            launchWave = launchWave, launchUserBase = launchUserBase, breaches = breaches,
            featuresShipped = featuresShipped, contractsDone = contractsDone, contractSeq = contractSeq,
            deployedApps = deployedApps, launchBy = launchBy, defended = defended, gotThrough = gotThrough,
            milestonePhase = milestonePhase, milestoneScore = milestoneScore,
            marketingTeam = marketingTeam, salesTeam = salesTeam, nightShift = nightShift,
            outsourceTeam = outsourceTeam, benefitsTeam = benefitsTeam, benefitsMask = benefitsMask,
            aiModel = aiModel, aiReason = aiReason, marketingMask = marketingMask,
            salesMask = salesMask, legalTeam = legalTeam, techDebt = techDebt,
            stability = stability, popularity = popularity,
            codeQuality = codeQuality, popPct = popPct,
            agencyLevel = agencyLevel, wageWant = wageWant, wagePaid = wagePaid,
            pipelineHealth = pipelineHealth, depRot = depRot, specClarity = specClarity
        };
        // Towers are saved in list order, with their type stored as an index into towerTypes.
        foreach (Tower t in towers)
            d.towers.Add(new STower
            {
                type = TypeIdx(t.Kind), cx = t.cell.x, cy = t.cell.y, level = t.level,
                trained = t.trained, trainedDev = t.trainedDev, hwLevel = t.hwLevel, swLevel = t.swLevel,
                skillTier = t.skillTier, coursesMask = t.coursesMask, promptLevel = t.promptLevel,
                aiPersona = t.aiPersona, wantBenefit = t.wantBenefit, prefersHandsOn = t.prefersHandsOn,
                gritty = t.gritty, metOneOnOne = t.metOneOnOne,
                leaveNotice = t.leaveNotice, leaveSprints = t.leaveSprints,
                specialty = t.specialty, mood = t.mood,
                isAgent = t.isAgent, abSlow = t.abSlow, abChain = t.abChain,
                aiEnabled = t.aiEnabled, localLlm = t.localLlm, shift = t.shift, trueSkillMul = t.trueSkillMul,
                familiar = t.familiar, probation = t.probation
            });
        // Parent links need every tower's position, so they are patched in a second pass. It
        // indexes d.towers by the same i as towers, relying on the first loop having added one
        // entry per tower in order.
        for (int i = 0; i < towers.Count; i++)
            if (towers[i].isAgent && towers[i].parent != null)
                d.towers[i].parentIdx = towers.IndexOf(towers[i].parent);
        foreach (Contract c in contractBoard) d.board.Add(ToSerial(c));
        foreach (Contract c in activeContracts) d.active.Add(ToSerial(c));
        foreach (Contract c in liveContracts) d.live.Add(ToSerial(c));
        foreach (Feature f in deployedFeatures) d.deployedFeatures.Add(FeatIdx(f));
        // Each active task is split across four parallel lists at the same position, so a loader
        // has to read them in step.
        foreach (DevTask t in activeTasks)
        {
            d.activeFeat.Add(FeatIdx(t.FeatureRef));
            d.activeProg.Add(t.progress);
            d.activeActual.Add(t.actualEffort);
            d.activeIsDataFirst.Add(t.isDataFirst);
        }
        // Only features with dataFirstDone set are recorded, by their index in features.
        if (features != null)
            foreach (Feature f in features)
                if (f.dataFirstDone) d.dataFirstDoneIdx.Add(FeatIdx(f));
        for (int i = 0; i < qaCov.Length; i++)
            d.qaCov.Add(qaCov[i]);
        // The whole snapshot goes into one PlayerPrefs string via JsonUtility, replacing any
        // earlier save.
        PlayerPrefs.SetString("vtd_save", JsonUtility.ToJson(d));
        PlayerPrefs.Save();
        SetToast("Game saved.");
    }
}
