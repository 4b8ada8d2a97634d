/*
 * Staff availability and skill are scored here, and the scores feed coverage, team-wide dev speed
 * and the seniority penalty. AI agents are placed for a prompt-engineer tower within its cap. Apps
 * are checked against server CPU, RAM and disk before deploying. Each tick, pending feature and
 * contract work is pooled and sorted, and every free worker joins the least-staffed unit they can
 * do. The enemy routes are built as cell lists, with cached points and segment lengths for
 * distance-based lookups. Textures and audio clips are generated in code at startup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class VibeTowerDefense : MonoBehaviour
{
    // Weighted skill coverage of a category by available staff: their own role's category,
    // the role mapped to the category, or courses taken in it.
    float SkillCoverage(PeakCategory c)
    {
        // Worked example: a level-2 human whose own role matches, with one course in the category,
        // has weight 2 and adds 2 × 1.35 = 2.7. A level-0 human with one course outside their role
        // adds only 1 × 0.45 × 0.75 ≈ 0.34.
        float cov = 0f;
        if (towers == null) return 0f;
        foreach (var t in towers)
        {
            // Unlike AssignAndProgress, this filter does not check leaveSprints, trainLeft or
            // fighting, so staff in those states still count toward coverage.
            if (t.hireLeft > 0f || t.onVacation || t.sickSprints > 0) continue;
            float w = (1f + 0.5f * t.level) * (t.isAgent ? 0.5f : 1f);   // agent = half
            // A role string from RoleForCat that is empty means no role maps to the category, so
            // only the home-category test can match.
            bool own = RoleCat(t.Kind.badge) == c
                    || (RoleForCat(c) != "" && (t.Kind.badge == RoleForCat(c) || t.specialty == RoleForCat(c)));
            int course = CatLevel(t, c);
            if (own) cov += w * (1f + 0.35f * course);
            else if (course > 0) cov += w * 0.45f * (0.5f + 0.25f * course);
        }
        return cov;
    }
    /// <summary>
    /// One available level-0 human of the home role with no courses scores exactly 1, which is just
    /// enough.
    /// </summary>
    bool TeamHasSkill(PeakCategory c) => SkillCoverage(c) >= 1f;
    /// <summary>
    /// Casts indexes 0–6 to PeakCategory, so covBuf and the enum are expected to hold seven
    /// categories in the same order.
    /// </summary>
    void RebuildCoverage() { for (int i = 0; i < 7; i++) covBuf[i] = SkillCoverage((PeakCategory)i); }
    // ---------- AI-AGENT SWARM ----------
    int AgentCap(Tower pe) { return AgentCaps[Mathf.Clamp(pe.level, 0, 3)]; }
    int AgentsOf(Tower pe)
    {
        int n = 0;
        if (towers != null) foreach (var t in towers) if (t.isAgent && t.parent == pe) n++;
        return n;
    }
    bool AgentTypeOk(int idx)
    {
        string b = towerTypes[idx].badge;   // ARC, SEC and PE itself can't be agents
        return b != "ARC" && b != "SEC" && b != "PE";
    }
    /// <summary>
    /// Steps through the types in direction dir, wrapping at both ends. Adding Length before the
    /// modulo keeps a step of -1 from index 0 non-negative: with 9 types, (0 - 1 + 9) % 9 = 8.
    /// </summary>
    int NextAgentType(int from, int dir)
    {
        int i = from;
        for (int k = 0; k < towerTypes.Length; k++)
        {
            i = (i + dir + towerTypes.Length) % towerTypes.Length;
            if (AgentTypeOk(i)) return i;
        }
        // If no type is eligible after a full lap, the starting index comes back unchanged, even
        // if it is itself ineligible.
        return from;
    }
    // Build ONE agent of the selected type on the given empty cell.
    void SpawnAgentAt(Tower pe, Vector2Int c)
    {
        // At the cap the call returns without a toast.
        if (pe == null || AgentsOf(pe) >= AgentCap(pe)) return;
        // pathSet holds the cells of every route built in BuildRoutes, so agents can't sit on any
        // lane.
        if (!InGrid(c) || pathSet.Contains(c) || occupied.Contains(c))
        { SetToast("Can't place an agent there — pick an empty cell."); return; }
        // Moves a stored selection that is not allowed as an agent forward to the next eligible
        // type.
        if (!AgentTypeOk(peAgentType)) peAgentType = NextAgentType(peAgentType, 1);
        var at = towerTypes[Mathf.Clamp(peAgentType, 0, towerTypes.Length - 1)];
        // The agent copies its parent's level and starts at full mood. aiEnabled is set only when
        // the chosen type has a positive computeNeed.
        var ag = new Tower { Kind = at, cell = c, pos = CellCenter(c), level = pe.level, mood = 100f,
            isAgent = true, parent = pe, aiEnabled = at.computeNeed > 0 };
        towers.Add(ag);
        // The cell is marked occupied so no later placement can reuse it.
        occupied.Add(c);
        SetToast(pe.Kind.name + " placed a " + at.name + " AI agent (G" + AgentGpu(ag) + ").");
    }
    // GPU weight of one agent.
    int AgentGpu(Tower agent) { return AGENT_GPU + agent.promptLevel * 2; }

    /// <summary>
    /// This can go negative. DeployBlock clamps it to 0 only for display.
    /// </summary>
    int RamFree() { return ramCapacity - RamUsed(); }
    // Usable shared-server capacity: base + Edge node + Cloud failover + infra-model bonus.
    int EffServerCap()
    {
        // Worked example: a base of 100, an owned Edge node on a low-latency mission, Cloud
        // failover and infraModel 2 give 100 + 80 + 25 + 15 = 220. With infraModel 4 the Edge
        // bonus is skipped entirely.
        int e = serverCapacity;
        if (edgeOwned && infraModel != 4) e += (curMission != null && curMission.lowLatency) ? 80 : 35;
        if (cloudFailover && infraModel <= 2) e += 25;
        if (infraModel == 2) e += 15;
        return e;
    }
    /// <summary>
    /// The player's own launched app counts as one extra hosted app, except in endless mode.
    /// </summary>
    int LiveAppsHosted() { return liveContracts.Count + ((launched && !endless) ? 1 : 0); }
    // ---------- app deployment vs server capacity ----------
    bool CanDeploy(Contract c)
    {
        // Internal tools and cloud-hosted apps need no own CPU / RAM / disk.
        if (c.internalEffect != "" || (cloudFailover && !OnPrem())) return true;
        // Disk is counted in apps: each live contract takes one slot out of diskCapacity.
        return serverCapacity >= c.serverNeed && RamFree() >= c.ramNeed && liveContracts.Count < diskCapacity;
    }
    // Why a contract can't be deployed ("" when it can).
    string DeployBlock(Contract c)
    {
        // RAM is checked before vCPU and disk, so only the first shortfall is reported. The disk
        // message is the fallback once the other two pass.
        if (CanDeploy(c)) return "";
        if (RamFree() < c.ramNeed)
            return "need " + c.ramNeed + " GB RAM (only " + Mathf.Max(0, RamFree()) + " free) — buy RAM or Cloud";
        if (serverCapacity < c.serverNeed)
            return "need " + c.serverNeed + " vCPU — buy CPU in Server/Infra or Cloud";
        return "disk full " + liveContracts.Count + "/" + diskCapacity + " — buy Disk in Server/Infra or Cloud";
    }
    void DevelopTasks(float dt)
    {
        // Worked example: techDebt 100 halves the result. FSE weight adds 5% per unit, up to +30%
        // from a weight of 6 on. Overtime adds 20%.
        float eff = (1 - techDebt / 100f * 0.5f) * TeamMoraleMult() * TopHeavyPenalty() * (1f + Mathf.Min(0.3f, RoleWeight("FSE") * 0.05f)) * (overtime > 0 ? 1.2f : 1f) * CoordFactor() * MgmtDev();
        // wUnits is reused each tick. Its indexes after sorting are the same indexes
        // AssignAndProgress uses for asgBuf.
        wUnits.Clear();
        // Only unfinished tasks join the pool. Data-first tasks join only while a modeler exists,
        // and they require MODELER instead of the feature's own skill.
        foreach (var t in activeTasks)
            if (t.progress < Target(t) && (!t.isDataFirst || HasModeler()))
                wUnits.Add(new WorkUnit { prio = t.prio, seq = wUnits.Count, req = t.isDataFirst ? MODELER : t.FeatureRef.requires, DevWork = t });
        // Contract tasks join only while their contract is undeployed.
        foreach (var c in activeContracts)
            if (!c.deployed)
                foreach (var ct in c.tasks)
                    if (ct.progress < ct.effort)
                        wUnits.Add(new WorkUnit { prio = c.prio, seq = wUnits.Count, req = ct.requires, ContractTask = ct });
        // priority first, then insertion order
        wUnits.Sort((a, b) => a.prio != b.prio ? a.prio.CompareTo(b.prio) : a.seq.CompareTo(b.seq));
        int n = wUnits.Count;
        // The callback clamps progress so it never passes the task's target or effort.
        AssignAndProgress(n, i => wUnits[i].req, (i, amt) =>
        {
            var u = wUnits[i];
            if (u.DevWork != null)
            {
                u.DevWork.progress = Mathf.Min(Target(u.DevWork), u.DevWork.progress + amt);
                return;
            }
            u.ContractTask.progress = Mathf.Min(u.ContractTask.effort, u.ContractTask.progress + amt);
        },
            dt, eff);
        // distribute computed head-counts to entities (reset first, then write)
        foreach (var t in activeTasks) t.workers = 0;
        // Every task's head-count is zeroed, including tasks not in this tick's pool, so finished
        // or blocked tasks show zero workers.
        foreach (var c in activeContracts) foreach (var ct in c.tasks) ct.workers = 0;
        // asgBuf[i] lines up with wUnits[i]. When n is 0 this loop does nothing.
        for (int i = 0; i < n; i++)
        {
            var u = wUnits[i];
            if (u.DevWork != null) u.DevWork.workers = asgBuf[i];
            else u.ContractTask.workers = asgBuf[i];
        }
        // A contract's progress is the plain sum of its tasks' progress.
        foreach (var c in activeContracts) { float sum = 0; foreach (var ct in c.tasks) sum += ct.progress; c.progress = sum; }
        // Data-first tasks finish once their data model is done.
        for (int di = activeTasks.Count - 1; di >= 0; di--)
        {
            var dt2 = activeTasks[di];
            if (dt2.isDataFirst && dt2.progress >= DFNeed(dt2.FeatureRef))
            {
                dt2.FeatureRef.dataFirstDone = true;
                SetToast("Data model for " + dt2.FeatureRef.name + " locked in — foundation ready. Add its build now (open backlog · B).");
                activeTasks.RemoveAt(di);
            }
        }
    }
    // Each available dev takes the least-staffed unit they can do; units then progress by
    // the summed skill of their workers.
    void AssignAndProgress(int n, Func<int, string> reqOf, Action<int, float> addProg, float dt, float mult)
    {
        // With no units, the buffers and utilDev are left untouched.
        if (n == 0) return;
        // The buffers only grow, so a larger earlier pool leaves spare capacity.
        if (n > asgBuf.Length)
        {
            asgBuf = new int[n];
            powBuf = new float[n];
        }
        for (int i = 0; i < n; i++) { asgBuf[i] = 0; powBuf[i] = 0f; }
        // Assignment is greedy in tower order, and each eligible tower joins at most one unit per
        // tick.
        foreach (var t in towers)
        {
            if (t.hireLeft > 0f || t.sickSprints > 0 || t.leaveSprints > 0 || t.onVacation || t.trainLeft > 0f || t.fighting) continue;
            // In Is247 mode, outside the Build phase, nobody works at night and towers that are
            // not Awake sit out.
            if (Is247() && phase != Phase.Build && (isNight || !Awake(t))) continue;
            // A strict less-than sends ties to the lowest index, which is the highest-priority
            // unit. Worked example: with two units, devs go to unit 0, then unit 1, then unit 0
            // again.
            int best = -1, fewest = int.MaxValue;
            for (int i = 0; i < n; i++)
                if (CanDoTask(t, reqOf(i)) && asgBuf[i] < fewest) { fewest = asgBuf[i]; best = i; }
            if (best < 0) continue;
            // The tower's agentCount raises its own output before the type multipliers apply.
            float pow = 1 + t.agentCount;
            if (t.isAgent) pow *= AGENT_DEV;
            if (t.Kind == vibeCoder) pow *= VIBE_DEV;
            if (!IsNativeForTask(t, reqOf(best))) pow *= CROSS_SKILL;
            asgBuf[best]++;
            powBuf[best] += DevSkill(t) * pow;
            t.utilDev += dt;
        }
        // A unit's gain is dt × summed power × 1.3 × mult, and only units with workers are
        // updated.
        for (int i = 0; i < n; i++)
            if (powBuf[i] > 0f) addProg(i, dt * powBuf[i] * 1.3f * mult);
    }
    float RoleWeight(string badge)
    {
        float w = 0;
        // Uses the same weighting as SkillCoverage: level bonus, agents at half weight, and only
        // staff who are not hiring, sick or on vacation.
        if (towers != null) foreach (var t in towers) if (t.Kind.badge == badge && t.hireLeft <= 0f && t.sickSprints == 0 && !t.onVacation) w += (1f + 0.5f * t.level) * (t.isAgent ? 0.5f : 1f);
        return w;
    }
    // TOP-HEAVY PENALTY: more seniors (level 3+) than a quarter of the staff slows delivery.
    float TopHeavyPenalty()
    {
        int high = 0, active = 0;
        // Only staff still being hired are excluded, so sick or vacationing staff count toward
        // both totals.
        if (towers != null) foreach (var t in towers) { if (t.hireLeft > 0f) continue; active++; if (t.level >= 3) high++; }
        if (active == 0) return 1f;
        // At least one senior is always allowed. With 8 active staff, 2 seniors are fine and 4
        // seniors put 2 over. The penalty never drops below 0.55.
        int needSr = Mathf.Max(1, active / 4);
        // Worked example: 3 over gives 1 − 0.42 = 0.58. 4 over would give 0.44, which is floored
        // to 0.55.
        int over = Mathf.Max(0, high - needSr);
        return Mathf.Max(0.55f, 1f - over * 0.14f);
    }
    /// <summary>
    /// The 0.999 threshold treats any applied penalty, even a single step, as top-heavy.
    /// </summary>
    bool IsTopHeavy() { return TopHeavyPenalty() < 0.999f; }
    // 4-tier skill ladder per role.
    static string[] SkillPath(string badge)
    {
        // Each call allocates a new four-entry array. The index is the skill tier.
        switch (badge)
        {
            case "QA":   return new[] { "Manual Tester", "Automation (Seleniyawn)", "SDET / CI Pipelines", "AI-Augmented QA" };
            case "FSE":  return new[] { "Junior Dev", "Mid Engineer", "Senior Engineer", "Staff Engineer" };
            case "DO":   return new[] { "AWZ Cloud Pretendtioner", "AWZ Developer Assoc.", "AWZ Solutions Astrologer", "AWZ DevOops Pro" };
            case "SEC":  return new[] { "Securit-Plus-Plus", "Pwntester (OSC-Pwn)", "Threat Whisperer", "Security Architip" };
            case "ARC":  return new[] { "Tech Lead", "Solution Architect", "Enterprise Architect", "Principal Architect" };
            case "AN":   return new[] { "SQL Analyst", "BI / Dashboards", "Data Scientist", "ML Engineer" };
            case "DBA":  return new[] { "DB Admin", "Performance Tuning", "Replication / HA", "Distributed Data" };
            case "PE":   return new[] { "Prompt Basics", "RAG / Tools", "Agentic Workflows", "Multi-Agent Orchestrator" };
            case "VIBE": return new[] { "Copy-paste Coder", "Stuck Overflow Ninja", "Autopilot Whisperer", "Full Vibe" };
            default:     return new[] { "Skill I", "Skill II", "Skill III", "Skill IV" };
        }
    }
    /// <summary>
    /// The index stays in range only while MAX_SKILL is at most 3, because every ladder has four
    /// entries.
    /// </summary>
    static string SkillName(string badge, int tier) { return SkillPath(badge)[Mathf.Clamp(tier, 0, MAX_SKILL)]; }
    // Home category of each role.
    static PeakCategory RoleCat(string badge)
    {
        // ARC and DBA share Perf, and AN and PE share AI. Unlisted badges, VIBE included, fall
        // back to Logic.
        switch (badge)
        {
            case "QA":  return PeakCategory.Logic;
            case "FSE": return PeakCategory.Concurrency;
            case "DO":  return PeakCategory.Infra;
            case "SEC": return PeakCategory.Security;
            case "ARC": return PeakCategory.Perf;
            case "AN":  return PeakCategory.AI;
            case "DBA": return PeakCategory.Perf;
            case "PE":  return PeakCategory.AI;
            default:    return PeakCategory.Logic;
        }
    }
    // Course catalog per role.
    static Course[] CourseCatalog(string badge)
    {
        // Each course's position in its array is its bit in coursesMask, so reordering or
        // inserting entries changes which stored bits mean which course.
        switch (badge)
        {
            case "QA":
                return new[] {
                    new Course("IZTQB Foundling", PeakCategory.Logic, 120),
                    new Course("IZTQB Test Automagic", PeakCategory.Logic, 220),
                    new Course("Seleniyawn / Cyprank", PeakCategory.Logic, 200),
                    new Course("JMeteor Perf Testing", PeakCategory.Perf, 180),
                    new Course("Security Theater (OWOOPS)", PeakCategory.Security, 300),
                };
            case "FSE":
                return new[] {
                    new Course("Javva / Sproing Cert", PeakCategory.Concurrency, 200),
                    new Course("Re-Yikes Developer Cert", PeakCategory.Logic, 180),
                    new Course("System Design", PeakCategory.Perf, 320),
                    new Course("AWZ Developer Assoc.", PeakCategory.Infra, 260),
                    new Course("Reactive / Async", PeakCategory.Concurrency, 240),
                };
            case "DO":
                return new[] {
                    new Course("AWZ Cloud Pretendtioner", PeakCategory.Infra, 120),
                    new Course("Terrorform Associate", PeakCategory.Infra, 220),
                    new Course("AWZ SighsOps", PeakCategory.Perf, 280),
                    new Course("KCA (Koobernetes)", PeakCategory.Infra, 300),
                    new Course("DevSecOops", PeakCategory.Security, 360),
                    new Course("AWZ DevOops Pro", PeakCategory.Infra, 480),
                };
            case "SEC":
                return new[] {
                    new Course("CramTIA Securimaybe+", PeakCategory.Security, 140),
                    new Course("Certified Ethical-ish Hacker", PeakCategory.Security, 420),
                    new Course("Cloud Currently Secure-Probably", PeakCategory.Infra, 560),
                    new Course("Certified Insomniac Studying Security Powerpoints", PeakCategory.Security, 620),
                    new Course("OSC-Pwn", PeakCategory.Security, 850),
                    new Course("ISO 27001 Lead Box-Ticker", PeakCategory.Security, 880),
                };
            case "ARC":
                return new[] {
                    new Course("Domain-Driven Design", PeakCategory.Logic, 260),
                    new Course("Event-Driven Arch", PeakCategory.Concurrency, 260),
                    new Course("Site Reliability (SRE)", PeakCategory.Perf, 300),
                    new Course("AWZ Solutions Astrologer", PeakCategory.Infra, 480),
                    new Course("TOGAFF", PeakCategory.Perf, 620),
                };
            case "AN":
                return new[] {
                    new Course("Googol Data Analytics", PeakCategory.Logic, 160),
                    new Course("SQL / BI Mastery", PeakCategory.Perf, 200),
                    new Course("TensorFlex Developer", PeakCategory.AI, 220),
                    new Course("Azuretic AI Engineer", PeakCategory.AI, 300),
                    new Course("MLOps", PeakCategory.AI, 360),
                };
            case "DBA":
                return new[] {
                    new Course("Reddish / Caching", PeakCategory.Perf, 200),
                    new Course("MangoDB Associate", PeakCategory.Concurrency, 220),
                    new Course("PostgreSQHell Tuning", PeakCategory.Perf, 240),
                    new Course("Data Security", PeakCategory.Security, 300),
                    new Course("Oraculo DBA", PeakCategory.Perf, 360),
                };
            case "PE":
                return new[] {
                    new Course("Prompt Engineering", PeakCategory.AI, 140),
                    new Course("LangChained / RAG", PeakCategory.AI, 240),
                    new Course("AI Safety / Evals", PeakCategory.Logic, 320),
                    new Course("Agentic AI", PeakCategory.AI, 320),
                    new Course("Fine-tuning / LoRA", PeakCategory.AI, 420),
                };
            case "VIBE":
                return new[] {
                    new Course("YouTube University", PeakCategory.Logic, 40),
                    new Course("Stuck Overflow Platinum", PeakCategory.Concurrency, 60),
                    new Course("Vibe Bootcramp", PeakCategory.Logic, 100),
                    new Course("Autopilot Certified", PeakCategory.AI, 120),
                    new Course("Cloud Quickstartled", PeakCategory.Infra, 140),
                };
            default:
                return new[] {
                    new Course("Course I", PeakCategory.Logic, 120), new Course("Course II", PeakCategory.Perf, 200),
                };
        }
    }
    /// <summary>
    /// Counts the set bits one at a time. Worked example: mask 0b1011 gives 3.
    /// </summary>
    static int CourseCount(int mask) { int c = 0; for (int m = mask; m != 0; m >>= 1) c += m & 1; return c; }

    // Number of completed courses of this role that train the given category.
    int CatLevel(Tower t, PeakCategory cat)
    {
        // Builds a new catalog on every call, and SkillCoverage calls it once per tower.
        var cc = CourseCatalog(t.Kind.badge);
        int n = 0;
        // Bit i of coursesMask marks catalog entry i as completed.
        for (int i = 0; i < cc.Length; i++) if ((t.coursesMask & (1 << i)) != 0 && cc[i].cat == cat) n++;
        return n;
    }

    // One-line perk per role.
    static string RolePerk(string badge)
    {
        switch (badge)
        {
            case "QA":   return "catches bugs before PROD";
            case "FSE":  return "speeds up team dev";
            case "DO":   return "slows app decay & tech-debt";
            case "SEC":  return "blocks security attacks";
            case "ARC":  return "less tech-debt & regressions";
            case "AN":   return "reduces user churn";
            case "DBA":  return "pays down tech-debt";
            case "PE":   return "spawns AI agent team";
            case "VIBE": return "fast, but piles tech-debt";
            default:     return "";
        }
    }

    // ---------- paths ----------
    // Main route: zig-zag from the left edge to the exit at (17,7).
    List<Vector2Int> BuildPath()
    {
        // The route is 17 + 3 + 14 + 3 + 15 = 52 cells, running from (0,1) to (17,7). Consecutive
        // cells are always grid neighbours.
        var p = new List<Vector2Int>();
        for (int x = 0; x <= 16; x++) p.Add(new Vector2Int(x, 1));
        for (int y = 2; y <= 4; y++) p.Add(new Vector2Int(16, y));
        for (int x = 15; x >= 2; x--) p.Add(new Vector2Int(x, 4));
        for (int y = 5; y <= 7; y++) p.Add(new Vector2Int(2, y));
        for (int x = 3; x <= 17; x++) p.Add(new Vector2Int(x, 7));
        return p;
    }
    int PathCount()
    {
        if (endless) return 4;
        // Worked example: mission 5 gives 1 + 5/4 = 2 paths, and mission 12 or above gives 4.
        // Indexes above 15 are treated as 15.
        return Mathf.Clamp(1 + Mathf.Clamp(selMission, 0, 15) / 4, 1, 4);
    }
    int PhaseLen()
    {
        // Worked example: 10 waves over 3 paths gives ceil(3.33) = 4 waves per phase. The result
        // is never below 3.
        return Mathf.Max(3, Mathf.CeilToInt((float)Mathf.Max(1, maxWaves) / Mathf.Max(1, pathCount)));
    }
    int ActivePaths()
    {
        // In endless mode the number of lanes follows agencyLevel, from 1 to 4.
        if (endless) return Mathf.Clamp(agencyLevel, 1, 4);
        if (pathCount <= 1) return 1;
        // Worked example: with PhaseLen 4, waves 1–4 use one path and wave 5 opens a second, since
        // 1 + 4/4 = 2.
        return Mathf.Clamp(1 + Mathf.Max(0, wave - 1) / PhaseLen(), 1, pathCount);
    }
    /// <summary>
    /// Phase p asks for 2 + p features, capped at the feature count. A missing features array
    /// leaves 99 as the cap.
    /// </summary>
    int PhaseQuota(int p) { return Mathf.Min(features != null ? features.Length : 99, 2 + p); }
    int PhaseGrant()
    {
        // Worked example: a start budget of 1000 gives 850 when Funded and 550 otherwise, before
        // Dom is applied.
        return Dom(Mathf.RoundToInt(curMission.startBudget * (Funded() ? 0.85f : 0.55f)));
    }
    int CurPhase()
    {
        if (pathCount <= 1) return 0;
        return Mathf.Clamp(wave / PhaseLen(), 0, pathCount - 1);
    }
    bool HardMilestones()
    {
        // These are exact, case-sensitive string matches on regLaw. A null mission always gives
        // false.
        return curMission != null && (curMission.aiActNeedsSecurity || curMission.regLaw == "Safety-critical"
            || curMission.regLaw == "Top secret" || curMission.regLaw == "Planetary safety" || curMission.regLaw == "Banking");
    }
    void BuildRoutes()
    {
        // Route order matters: index 0 is the main route that the single-path fields below mirror.
        routes.Clear();
        var main = new PathRoute { cells = BuildPath() };
        routes.Add(main);
        if (pathCount >= 2)
        {
            // Route 2 runs along row 9 to x = 16, up to row 7, then steps onto the shared exit at
            // (17,7).
            var r2 = new List<Vector2Int>();
            for (int x = 0; x <= 16; x++) r2.Add(new Vector2Int(x, 9));
            for (int y = 8; y >= 7; y--) r2.Add(new Vector2Int(16, y));
            r2.Add(new Vector2Int(17, 7));
            routes.Add(new PathRoute { cells = r2 });
        }
        if (pathCount >= 3)
        {
            // Route 3 runs along row 0 to x = 13, down that column to row 7, then east to the
            // exit.
            var r3 = new List<Vector2Int>();
            for (int x = 0; x <= 13; x++) r3.Add(new Vector2Int(x, 0));
            for (int y = 1; y <= 7; y++) r3.Add(new Vector2Int(13, y));
            for (int x = 14; x <= 17; x++) r3.Add(new Vector2Int(x, 7));
            routes.Add(new PathRoute { cells = r3 });
        }
        if (pathCount >= 4)
        {
            // Route 4 runs straight along row 5, then drops down column 17 to the exit.
            var r4 = new List<Vector2Int>();
            for (int x = 0; x <= 17; x++) r4.Add(new Vector2Int(x, 5));
            r4.Add(new Vector2Int(17, 6));
            r4.Add(new Vector2Int(17, 7));
            routes.Add(new PathRoute { cells = r4 });
        }
        // pathCells, pathPts, segLen and totalLen always describe route 0.
        pathCells = main.cells;
        // This is a union of all route cells, so shared cells appear once. A fresh set is assigned
        // rather than the old one being edited.
        var set = new HashSet<Vector2Int>();
        foreach (var rt in routes) foreach (var p in rt.cells) set.Add(p);
        pathSet = set;
        foreach (var rt in routes) BuildRoutePts(rt);
        if (routes.Count > 0)
        {
            pathPts = routes[0].pts;
            segLen = routes[0].seg;
            totalLen = routes[0].total;
        }
    }
    void BuildRoutePts(PathRoute rt)
    {
        // Arrays are reallocated only when the cell count changes. seg has one entry fewer than
        // pts.
        if (rt.pts == null || rt.pts.Length != rt.cells.Count)
        {
            rt.pts = new Vector2[rt.cells.Count];
            rt.seg = new float[Mathf.Max(0, rt.cells.Count - 1)];
        }
        for (int i = 0; i < rt.cells.Count; i++) rt.pts[i] = CellCenter(rt.cells[i]);
        rt.total = 0f;
        for (int i = 0; i < rt.seg.Length; i++)
        {
            rt.seg[i] = Vector2.Distance(rt.pts[i], rt.pts[i + 1]);
            rt.total += rt.seg[i];
        }
    }
    Vector2 PointAlongIdx(int idx, float d)
    {
        // The index is clamped, so an out-of-range route index falls back to the first or last
        // route.
        var rt = routes[Mathf.Clamp(idx, 0, routes.Count - 1)];
        if (rt.pts == null || rt.pts.Length == 0) return Vector2.zero;
        // Walks the segments and subtracts each length until d fits. Worked example: segments of 1
        // and 1 with d = 1.5 land halfway along the second segment. A d beyond the total returns
        // the last point.
        if (d <= 0f) return rt.pts[0];
        for (int i = 0; i < rt.seg.Length; i++)
        {
            if (d <= rt.seg[i])
                return Vector2.Lerp(rt.pts[i], rt.pts[i + 1], rt.seg[i] > 0f ? d / rt.seg[i] : 0f);
            d -= rt.seg[i];
        }
        return rt.pts[rt.pts.Length - 1];
    }
    float RouteLen(int idx)
    {
        // With no routes built, the length is 0.
        if (routes.Count == 0) return 0f;
        return routes[Mathf.Clamp(idx, 0, routes.Count - 1)].total;
    }

    // ---------- textures & audio ----------
    void MakeTextures()
    {
        white = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        white.SetPixel(0, 0, Color.white);
        white.Apply();
        // Each pixel's alpha is the radius minus its centre's distance from the disc centre,
        // clamped to 0–1, which gives a one-pixel soft edge. Worked example: a pixel at distance
        // 31.7 gets alpha 0.3.
        int size = 64;
        disc = new Texture2D(size, size, TextureFormat.RGBA32, false);
        float r = size / 2f;
        var center = new Vector2(r, r);
        var px = new Color[size * size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
                px[y * size + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(r - Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), center)));
        disc.SetPixels(px);
        disc.Apply();
        // Clamp wrapping keeps edge pixels from bleeding across when the disc is sampled at its
        // border.
        disc.wrapMode = TextureWrapMode.Clamp;
        foreach (var tt in towerTypes) tt.tex = MakeDev(tt.color);
        if (vibeCoder != null) vibeCoder.tex = MakeDev(vibeCoder.color, true);
        // Each enemy kind is textured by name here, so a kind missing from this list gets no
        // texture from this method.
        nullRef.tex = MakeBug(nullRef.color);
        race.tex = MakeBug(race.color);
        infLoop.tex = MakeBug(infLoop.color);
        memLeak.tex = MakeBug(memLeak.color);
        boss.tex = MakeBug(boss.color);
        powerUser.tex = MakeBug(powerUser.color);
        hackerUser.tex = MakeBug(hackerUser.color);
        enterpriseClient.tex = MakeBug(enterpriseClient.color);
        latency.tex = MakeBug(latency.color);
        investor.tex = MakeBug(investor.color);
        cascade.tex = MakeBug(cascade.color);
        herd.tex = MakeBug(herd.color);
        retry.tex = MakeBug(retry.color);
        backpressure.tex = MakeBug(backpressure.color);
        wizTex = MakeWizard();
        srvTex = MakeServer();
        // MakeAudio runs last and also starts the music.
        MakeFx();
        MakeAudio();
    }
    void MakeAudio()
    {
        const float TAU = 6.2831855f;
        // The first two AudioSource components are reused and missing ones are added, so once two
        // exist, later calls add no more.
        var srcs = GetComponents<AudioSource>();
        audioSrc = srcs.Length > 0 ? srcs[0] : gameObject.AddComponent<AudioSource>();
        audioSrc.playOnAwake = false;
        // Sign of a sine gives a square wave, here 760 Hz for 0.06 s.
        sndShoot = Tone("shoot", 0.06f, t => 0.22f * Mathf.Sign(Mathf.Sin(TAU * 760f * t)));
        // The pitch sweeps from 520 to 130 Hz, since t / 0.13 runs from 0 to 1 over the clip.
        sndKill = Tone("kill", 0.13f, t => 0.3f * Mathf.Sin(TAU * Mathf.Lerp(520f, 130f, t / 0.13f) * t));
        sndLeak = Tone("leak", 0.28f, t => 0.3f * Mathf.Sin(TAU * 90f * t) + 0.18f * Mathf.Sin(TAU * 138f * t));
        // This is a two-step rise: 520 Hz for the first 0.1 s, then 790 Hz.
        sndUp = Tone("up", 0.2f, t => 0.28f * Mathf.Sin(TAU * (t < 0.1f ? 520f : 790f) * t));
        sndWave = Tone("wave", 0.22f, t => 0.22f * Mathf.Sign(Mathf.Sin(TAU * 300f * t)));
        musicSrc = srcs.Length > 1 ? srcs[1] : gameObject.AddComponent<AudioSource>();
        musicSrc.loop = true;
        musicSrc.playOnAwake = false;
        musicSrc.volume = 0.4f;
        // The music clip is generated once and cached across calls.
        if (musicClip == null) musicClip = MakeMusic();
        musicSrc.clip = musicClip;
        // The check keeps a repeated call from restarting music that is already playing.
        if (!musicSrc.isPlaying) musicSrc.Play();
        // The saved volume step defaults to 2 when no preference is stored.
        volStep = PlayerPrefs.GetInt("vtd_vol", 2);
        AudioListener.volume = VolOf();
    }
}
