/*
 * Runs the sprint loop of a Unity tower-defense game: it builds the backlog offer, keeps an
 * ordered plan of committed feature tasks and contracts, resolves that plan at sprint end, sells
 * shop upgrades and rolls random and peak events. OfferBacklog ranks features by tier, dependency
 * readiness and effort, and ToggleTask or ToggleDataFirst commit them as DevTask entries in
 * activeTasks. Tasks and undeployed contracts share one integer prio ordering that SprintPlan
 * sorts and MovePlan or BumpPlanTop rewrite. ResolveTasks then ships finished build tasks into
 * deployedFeatures and adjusts money, users, techDebt, stability and featurePendingBugs. RollEvent
 * and SchedulePeak change the same shared counters and report each outcome through SetToast.
 */
using UnityEngine;
using System.Collections.Generic;

// Vibe Coding Tower Defense — Startup edition (Unity C# version).
// Jira/Scrum sprints, infra & security, compute-powered AI towers, phases.
public partial class VibeTowerDefense : MonoBehaviour {

    // ---------------- Backlog (next feature to work) ----------------
    void OfferBacklog() {
        CloseOverlays(); // mutual exclusion: only one modal/shop open at a time
        // An empty features array still opens the backlog, just with nothing in it.
        backlog.Clear();
        if (features == null || features.Length == 0) { backlogOpen = true; return; }
        offerBuf.Clear();
        // Deployed features are skipped here, and so is any feature with any task in activeTasks,
        // data-first or build.
        foreach (var f in features) if (!deployedFeatures.Contains(f) && !IsCommitted(f)) offerBuf.Add(f);
        // Rank: tier first, then dep-ready before locked, then effort.
        offerBuf.Sort((a, b) => {
            // Example: two tier-1 features, A locked with effort 3 and B dependency-ready with
            // effort 8, give a tier tie, then d = 1 - 0 = 1, so B ranks before A even though it
            // costs more.
            int c = a.tier.CompareTo(b.tier);
            if (c != 0) return c;
            int d = (DepMet(a) ? 0 : 1) - (DepMet(b) ? 0 : 1);
            return d != 0 ? d : a.effort.CompareTo(b.effort);
        });
        // Every unshipped, uncommitted required feature is listed in rank order, whether its
        // dependency is met or not.
        foreach (var f in offerBuf) if (f.required) backlog.Add(f);
        // After those come at most six optional features whose dependency is already met.
        int s = 0; foreach (var f in offerBuf) if (!f.required && DepMet(f)) { backlog.Add(f); if (++s >= 6) break; }
        // At most one locked optional feature follows, the best-ranked one, as a preview of what
        // comes next.
        int k = 0; foreach (var f in offerBuf) if (!f.required && !DepMet(f)) { backlog.Add(f); if (++k >= 1) break; }
        foreach (var d in features) if (deployedFeatures.Contains(d) && d.required && !d.dataFirstDone && !IsCommitted(d)) backlog.Add(d); // re-plannable for data-first after deploy
        backlogOpen = true;
    }

    /// <summary>
    /// Example: level 2 with one training gives 1 + 0.6 + 0.32 = 1.92, which is then scaled by the
    /// SwDev entry, trueSkillMul and familiar. The clamp keeps swLevel a valid index into SwDev.
    /// </summary>
    float DevSkill(Tower t) => (1f + 0.3f * t.level + 0.32f * t.trainedDev) * SwDev[Mathf.Clamp(t.swLevel, 0, SwDev.Length - 1)] * t.trueSkillMul * t.familiar;

    // Standard normal via Box-Muller
    float Gauss() {
        float u1 = Random.value, u2 = Random.value;
        // Random.value can return 0, so the small offset keeps Log away from 0; with u1 = 1 the
        // radius is sqrt(-2 ln 1.0001), close to 0.
        return Mathf.Sqrt(-2f * Mathf.Log(u1 + 0.0001f)) * Mathf.Cos(2f * Mathf.PI * u2);
    }

    // Hiring gamble: open in endless mode or from mission 4 on.
    bool HiringGamble() { return endless || selMission >= 4; }

    // Interview band per role badge: established roles tight, others wider.
    float InterviewBand(string badge) {
        switch (badge) { case "FSE": case "QA": case "DBA": return 0.06f; // tight
                         case "DO": case "SEC": case "ARC": return 0.12f; // mid
                         default: return 0.20f; } // wide
    }

    // Difficulty cone: no spread before mission 2, widening toward 1.18 at higher tiers (endless counts as tier 8).
    float Cone() {
        // Endless is treated as tier 8, so k = 0.75: the mean is 1.05 + 0.75 * 0.13 = 1.1475 and
        // the noise scale is 0.04 + 0.75 * 0.14 = 0.145.
        int tier = endless ? 8 : selMission;
        if (tier < 2) return 1f;
        float k = Mathf.Clamp01((tier - 2) / 8f);
        // At tier 2, k = 0 and the result is 1.05 plus Gauss noise scaled by 0.04. The final clamp
        // bounds any roll to 0.9..1.6.
        return Mathf.Clamp(Mathf.Lerp(1.05f, 1.18f, k) + Gauss() * Mathf.Lerp(0.04f, 0.18f, k), 0.9f, 1.6f);
    }
    // Training time shrinks with level.
    float TrainTime(Tower t) => 5f * (1.7f - 0.3f * t.level);
    /// <summary>
    /// Returns the first role that an unfinished task needs and RoleAvailable reports missing, or
    /// an empty string when there is none.
    /// </summary>
    string NeededRole() {
        foreach (var c in activeContracts) foreach (var tk in c.tasks) if (tk.progress < tk.effort && tk.requires != "" && !RoleAvailable(tk.requires)) return tk.requires; // contract roles first
        // Endless mode skips feature tasks. Progress is compared with the feature's plain effort,
        // not the rolled Target, and data-first tasks are checked too.
        if (!endless) foreach (var tk in activeTasks) if (tk.progress < tk.FeatureRef.effort && tk.FeatureRef.requires != "" && !RoleAvailable(tk.FeatureRef.requires)) return tk.FeatureRef.requires;
        return "";
    }
    // Average mood of hired devs mapped to a 0.7..1.15 multiplier.
    float TeamMoraleMult() { float sum = 0f; int n = 0; if (towers != null) foreach (var t in towers) if (t.hireLeft <= 0f) { sum += t.mood; n++; } if (n == 0) return 1f; return Mathf.Lerp(0.7f, 1.15f, sum / n / 100f); }
    // Chance a review catches a bug: QA weight, available seniors and management, capped.
    float ReviewCatchChance() { int seniors = 0; if (towers != null) foreach (var t in towers) if (t.hireLeft <= 0f && t.sickSprints == 0 && !t.onVacation && t.level >= 2) seniors++; return Mathf.Clamp(RoleWeight("QA") * 0.11f + seniors * 0.05f + MgmtReview(), 0f, 0.65f); }
    // --- Sprint engine: commit & resolve ---
    // Velocity of available devs; agents count half.
    float TeamVelocity() { float v = 0f; if (towers != null) foreach (var t in towers) if (t.hireLeft <= 0f && !t.onVacation && t.sickSprints == 0 && t.trainLeft <= 0f) v += DevSkill(t) * (t.isAgent ? 0.5f : 1f); return v * 14f; }
    /// <summary>
    /// Returns 0 when nobody can work, as a "no estimate" value. Example: effort 50 at velocity 14
    /// gives ceil(3.57) = 4 sprints, and the result is never below 1.
    /// </summary>
    int EstimateSprints(Feature f) { float v = TeamVelocity(); if (v <= 0.01f) return 0; return Mathf.Max(1, Mathf.CeilToInt(f.effort / v)); }
    /// <summary>
    /// A pending data-first task also counts as committed.
    /// </summary>
    bool IsCommitted(Feature f) { foreach (var tk in activeTasks) if (tk.FeatureRef == f) return true; return false; }
    // Dep-ready if the dependency is shipped, its data model is locked in, or its build task has finished
    bool FeatureReady(Feature x) { if (x == null) return false; if (deployedFeatures.Contains(x)) return true; if (x.dataFirstDone) return true; foreach (var tk in activeTasks) if (tk.FeatureRef == x && tk.progress >= Target(tk)) return true; return false; }
    // MVP = the required features
    bool DepMet(Feature f) { if (harnessNoDeps) return true; if (f == null || string.IsNullOrEmpty(f.dep)) return true; if (f.dep == "MVP") { if (features != null) foreach (var r in features) if (r.required && !FeatureReady(r)) return false; return true; } if (features != null) foreach (var d in features) if (d != null && d.name.StartsWith(f.dep) && FeatureReady(d)) return true; return false; }
    /// <summary>
    /// The dependency "MVP" is shown as "core MVP", and any other dependency as its raw prefix.
    /// Features with no dependency get an empty label.
    /// </summary>
    string DepLabel(Feature f) => (f != null && !string.IsNullOrEmpty(f.dep)) ? (f.dep == "MVP" ? "core MVP" : f.dep) : "";
    // Data-first effort: 90% of the feature's effort once deployed, half before.
    float DFNeed(Feature f) => f.effort * (deployedFeatures.Contains(f) ? 0.9f : 0.5f);
    // Spec clarity: fraction of required features already data-modeled.
    float SpecClarity() {
        // dm counts the data-modeled required features and dr counts all required features.
        int dm = 0, dr = 0;
        if (features != null) foreach (var r in features) if (r.required) { dr++; if (r.dataFirstDone) dm++; }
        // With no required features clarity is full (1). Example: 2 of 4 modeled gives 0.5.
        return dr == 0 ? 1f : dm / (float)dr;
    }
    // Effort multiplier: spread grows with missing data models, scaled by domain sensitivity.
    float ConeMult() {
        // A domain with no sensitivity rolls no overrun at all.
        float sens = DomainSensitivity(); if (sens <= 0f) return 1f;
        float spread = 1f - SpecClarity(); if (spread <= 0f) return 1f; // every required model exists → nothing to miss
        float s = spread * sens;
        // Example: clarity 0.5 and sensitivity 1 give s = 0.5, a mean of 1.3 and a noise scale of
        // 0.09. The result is clamped to 1..1.8, so a roll never cuts effort below the base.
        return Mathf.Clamp(1f + 0.6f * s + Gauss() * 0.18f * s, 1f, 1.8f);
    }
    // Resolve target effort: data-first = plain effort; build = rolled effort when set.
    float Target(DevTask tk) => tk.isDataFirst ? tk.FeatureRef.effort : (tk.actualEffort > 0f ? tk.actualEffort : tk.FeatureRef.effort);

    // Player-controlled work order.
    bool HasBuildTask(Feature f) { foreach (var tk in activeTasks) if (tk.FeatureRef == f && !tk.isDataFirst) return true; return false; }
    /// <summary>
    /// ResolveTasks removes data-first tasks once they finish, so any match here is unfinished.
    /// </summary>
    bool HasPendingDataFirst(Feature f) { foreach (var tk in activeTasks) if (tk.FeatureRef == f && tk.isDataFirst) return true; return false; }
    // Optional data-first pass: queue a data-modeling task for the feature.
    void ToggleDataFirst(Feature f) {
        // A feature can hold only one data-first task at a time.
        if (HasPendingDataFirst(f)) return;
        if (!DepMet(f)) { SetToast("Locked — ship " + DepLabel(f) + " first."); return; }
        // NextPrio puts the new task at the bottom of the plan.
        activeTasks.Add(new DevTask { FeatureRef = f, isDataFirst = true, progress = 0f, prio = NextPrio() });
        // Each queued data-first pass costs every tower 2 mood, floored at 1.
        foreach (var t in towers) t.mood = Mathf.Max(1f, t.mood - 2f);
        // The modeler check only warns here; the task stays queued either way.
        if (!HasModeler()) SetToast("Data-first queued — but BLOCKED until an Analyst or Architect is on the team. AI/vibe can't model the domain; hire human judgment and it starts. (You can hire after planning.)");
    }
    /// <summary>
    /// The returned list is planBuf itself. Each call clears and refills it, so a list held from an
    /// earlier call changes under its holder.
    /// </summary>
    List<object> SprintPlan() {
        planBuf.Clear();
        foreach (var tk in activeTasks) planBuf.Add(tk);
        foreach (var c in activeContracts) if (!c.deployed) planBuf.Add(c);
        // List.Sort is not stable, so entries with equal prio have no fixed order between them.
        planBuf.Sort((a, b) => PlanPrio(a).CompareTo(PlanPrio(b)));
        return planBuf;
    }
    /// <summary>
    /// Anything that is not a DevTask is cast to Contract, so the plan must hold only those two
    /// types.
    /// </summary>
    int PlanPrio(object o) => o is DevTask tk ? tk.prio : ((Contract)o).prio;
    void SetPlanPrio(object o, int p) { if (o is DevTask tk) tk.prio = p; else ((Contract)o).prio = p; }
    /// <summary>
    /// Returns one above the highest prio among tasks and undeployed contracts, or 0 when both are
    /// empty.
    /// </summary>
    int NextPrio() { int m = -1; foreach (var tk in activeTasks) if (tk.prio > m) m = tk.prio; foreach (var c in activeContracts) if (!c.deployed && c.prio > m) m = c.prio; return m + 1; }
    void MovePlan(object o, int dir) {
        // An object that is not in the plan is ignored.
        var p = SprintPlan(); int i = p.IndexOf(o); if (i < 0) return;
        // dir -1 moves up and +1 moves down. The clamp makes moving the first entry up, or the
        // last entry down, a no-op.
        int j = Mathf.Clamp(i + dir, 0, p.Count - 1); if (j == i) return;
        int a = PlanPrio(p[i]), b = PlanPrio(p[j]);
        // Only the two prio values are swapped. Example: prios 0,1,2 with the last entry moved up
        // become 0,2,1.
        SetPlanPrio(p[i], b); SetPlanPrio(p[j], a);
    }
    void BumpPlanTop(object o) {
        int min = int.MaxValue; foreach (var x in SprintPlan()) min = Mathf.Min(min, PlanPrio(x));
        // Sets prio to one below the current minimum, which can go negative. An empty plan gives
        // -1.
        SetPlanPrio(o, (min == int.MaxValue ? 0 : min) - 1);
    }
    /// <summary>
    /// Returns the first task for the feature, which may be its data-first task rather than its
    /// build task.
    /// </summary>
    DevTask ActiveTaskOf(Feature f) { foreach (var tk in activeTasks) if (tk.FeatureRef == f) return tk; return null; }
    // Queued internal quality contract for a level
    Contract QualContract(int p) { foreach (var c in activeContracts) { if (!c.deployed && c.internalEffect == "qual:" + p) return c; } return null; }
    /// <summary>
    /// A null object or one that is not in the plan gives -1.
    /// </summary>
    int PlanPos(object o) { var p = SprintPlan(); return o != null ? p.IndexOf(o) : -1; }
    // wrappers for the UI
    int TaskPriority(Feature f) => PlanPos(ActiveTaskOf(f));
    /// <summary>
    /// Moves whichever task ActiveTaskOf finds first for the feature.
    /// </summary>
    void MoveTask(Feature f, int dir) { var t = ActiveTaskOf(f); if (t != null) MovePlan(t, dir); }
    void ToggleTask(Feature f) {
        // Un-committing removes only the build task and saves its progress and rolled effort, so
        // committing the feature again resumes the same work.
        for (int i = 0; i < activeTasks.Count; i++) if (activeTasks[i].FeatureRef == f && !activeTasks[i].isDataFirst) { wipProgMemo[f] = activeTasks[i].progress; wipEffMemo[f] = activeTasks[i].actualEffort; activeTasks.RemoveAt(i); return; }
        // The dependency check applies only when adding, never when removing.
        if (!DepMet(f)) { SetToast("Locked — finish " + DepLabel(f) + " first; then " + f.name + " unlocks. You can't build on a foundation that isn't there yet."); return; }
        float prior = wipProgMemo.TryGetValue(f, out var pr) ? pr : 0f;
        // A new overrun is rolled only when no positive effort is saved, so toggling a task off
        // and on cannot re-roll it. Example: effort 40 with ConeMult 1.3 gives 52.
        float rolled = wipEffMemo.TryGetValue(f, out var ae) && ae > 0f ? ae : f.effort * ConeMult();
        activeTasks.Add(new DevTask { FeatureRef = f, progress = prior, prio = NextPrio(), actualEffort = rolled });
        // Committing costs every tower 3 mood, floored at 1.
        foreach (var t in towers) t.mood = Mathf.Max(1f, t.mood - 3f);
        // Committing mid-sprint spawns the feature's bugs right away.
        if (phase != Phase.Idle) {
            // Example: 5 bugs gives round(3.0) = 3 spawns, and 0 bugs still spawns 1.
            int n = Mathf.Max(1, Mathf.RoundToInt(f.bugs * 0.6f));
            for (int i = 0; i < n; i++) spawnQueue.Add(f.attack != null ? f.attack : InstabilityBug());
            // If bugs are queued during cleanup while sprint time remains, the phase switches back
            // to spawning after 0.3 s so the new bugs actually come out.
            if (phase == Phase.Cleanup && sprintTimer > 0f) { phase = Phase.Spawning; spawnTimer = 0.3f; }
        }
    }
    void ResolveTasks() {
        // This is captured before any removal, so the stabilization bonus applies only when
        // nothing was committed, not when every task finished.
        bool wasIdle = activeTasks.Count == 0;
        int carried = 0;
        // Iterating backwards keeps RemoveAt from shifting entries that are still to be visited.
        for (int i = activeTasks.Count - 1; i >= 0; i--) {
            var tk = activeTasks[i]; var f = tk.FeatureRef;
            if (tk.isDataFirst) {
                // DFNeed is read at resolution time, so a feature that is already deployed needs
                // 90% of its effort here instead of 50%.
                if (tk.progress >= DFNeed(f)) { f.dataFirstDone = true; SetToast("Data model for " + f.name + " locked in — clean foundation; the build on top will hold."); activeTasks.RemoveAt(i); }
                else carried++;
            } else if (tk.progress >= Target(tk) && !HasPendingDataFirst(f)) {
                // A build task ships only when no data-first task is pending for the same feature;
                // otherwise it is carried over. Users and money are granted only after launch.
                if (launched) { users += f.users; money += f.budget; }
                techDebt = Mathf.Min(100f, techDebt + f.debt);
                featuresShipped++;
                deployedFeatures.Add(f);
                popularity = Mathf.Min(100f, popularity + 5f);
                int reg = 0;
                // Regressions start only in a sensitive domain whose deploy stack is below the
                // recommended level. Example: 5 bugs gives round(2 * PipelineRegressionMul()).
                if (DomainSensitivity() > 0f && deployStack < RecommendedDeploy()) { reg = Mathf.RoundToInt((1f + f.bugs * 0.2f) * PipelineRegressionMul()); }
                // data-first features land cleaner
                bool ai = f.attack != null && f.attack.cat == PeakCategory.AI;  // AI features double the regression swing
                // A required feature that is already data-modeled removes 1 regression, or 2 for
                // an AI feature, never going below zero.
                if (f.required && f.dataFirstDone) reg = Mathf.Max(0, reg - (ai ? 2 : 1));
                else if (f.required) { float ds = DomainSensitivity(), k = ai ? 2f : 1f; reg += Mathf.RoundToInt((0.5f + f.bugs * 0.35f) * ds * k); techDebt = Mathf.Min(100f, techDebt + f.debt * 0.5f * ds * k); }
                // These regressions are added to the bugs for the next wave.
                featurePendingBugs += reg;
                // Example: debt 4 with DO weight 2 gives 12 * (1 - 0.24) = 9.12 before the
                // management and pipeline multipliers. The DO relief is capped at 60%.
                stability = Mathf.Max(0f, stability - (8f + f.debt) * (1f - Mathf.Min(0.6f, RoleWeight("DO") * 0.12f)) * MgmtStabilityMul() * PipelineStabilityMul());
                // The rollback message needs all three of: deploy stack 2, pipeline health above
                // 0.6, and zero regressions.
                SetToast(deployStack == 2 && pipelineHealth > 0.6f && reg == 0 ? "Shipped " + f.name + " — bad deploy AUTO-ROLLED BACK, no regressions." : reg > 0 ? "Shipped " + f.name + " — risky deploy, +" + reg + " regressions next wave." : "Shipped " + f.name + " — clean deploy.  " + f.pro);
                activeTasks.RemoveAt(i);
            } else carried++;
        }
        // The mood penalty is a flat 2 per tower, however many tasks carried over.
        if (carried > 0) {
            foreach (var t in towers) t.mood = Mathf.Max(1f, t.mood - 2f);
            SetToast(carried + " task(s) carried over to next sprint.");
        }
        // An empty sprint stabilizes the app.
        if (wasIdle) {
            // An empty sprint adds 14 stability and removes 6 debt.
            stability = Mathf.Min(100f, stability + 14f);
            techDebt = Mathf.Max(0f, techDebt - 6f);
            // With a DBA, a further 10 debt is removed (16 in total) and codeQuality rises by
            // 0.12, capped at 0.6.
            if (HaveRole("DBA")) { codeQuality = Mathf.Min(0.6f, codeQuality + 0.12f); techDebt = Mathf.Max(0f, techDebt - 10f); SetToast("Refactor sprint — DBA paid down debt; future regressions permanently reduced (code quality " + Mathf.RoundToInt(codeQuality * 100) + "%)"); }
            else SetToast("Stabilization sprint — app hardened, fewer bugs ahead (stability " + Mathf.RoundToInt(stability) + "%)");
        }
    }

    /// <summary>
    /// Docs are bought once; a second purchase is refused while docsOwned is true.
    /// </summary>
    void BuyDocs() { if (!docsOwned && money >= Dom(100)) { money -= Dom(100); docsOwned = true; SetToast("Documentation & onboarding — knowledge stays even if a dev is poached"); } }
    /// <summary>
    /// GPU capacity can be bought repeatedly, one unit per purchase.
    /// </summary>
    void BuyGPU() { if (money >= Dom(120)) { money -= Dom(120); computeCapacity++; SetToast("GPU cluster expanded: capacity " + computeCapacity); } }
    /// <summary>
    /// Cloud failover is a one-time purchase.
    /// </summary>
    void BuyCloud() { if (!cloudFailover && money >= Dom(200)) { money -= Dom(200); cloudFailover = true; SetToast("Cloud failover enabled — outages survivable"); } }
    /// <summary>
    /// This is refused when there is no debt, so money is not spent for nothing.
    /// </summary>
    void PayTechDebt() { if (money >= Dom(90) && techDebt > 0f) { money -= Dom(90); techDebt = Mathf.Max(0f, techDebt - 22f); SetToast("Hired consultants — tech-debt paid down"); } }
    // ---------------- Random events ----------------
    void RollEvent() {
        // Cleared on every roll, so a roll with no event leaves the label empty.
        activeEvent = "";
        // From wave 3 there is a 1.5% chance of this event, and it returns early so no other event
        // fires in the same roll.
        if (wave >= 3 && Random.value < 0.015f) { // rare colleague loss
            var alive = towers.FindAll(tw => !tw.isAgent);
            // Losing a PE also removes the agents whose parent it was and frees their cells. Every
            // remaining human loses 20 mood, floored at 1.
            if (alive.Count > 0) { var lost = alive[Random.Range(0, alive.Count)]; occupied.Remove(lost.cell); if (selectedTower == lost) selectedTower = null; towers.Remove(lost); if (lost.Kind.badge == "PE") towers.RemoveAll(a => { if (a.isAgent && a.parent == lost) { occupied.Remove(a.cell); return true; } return false; }); foreach (var t in towers) if (!t.isAgent) t.mood = Mathf.Max(1f, t.mood - 20f); SetToast("DEVASTATING: " + lost.Kind.name + " passed away. The whole team is in shock."); activeEvent = "Loss of a colleague"; return; }
        }
        // From wave 2, a roll continues to an event only when the value is 0.62 or less.
        if (wave < 2 || Random.value > 0.62f) return;
        bool hasSec = false;
        // Security coverage is detected by the tower kind's display name.
        foreach (var o in towers) if (o.Kind.name == "Security Eng") hasSec = true;
        // The integer overload excludes the upper bound, so the cases 0..13 each have a 1/14
        // chance.
        switch (Random.Range(0, 14)) {
            // Security cuts the added bugs from 10 to 3, and only an unpatched CVE raises threat.
            case 12: featurePendingBugs += hasSec ? 3 : 10; activeEvent = hasSec ? "CVE (patched fast)" : "CVE — UNPATCHED!"; SetToast(hasSec ? "EVENT: Critical CVE in a dependency — Security Eng patched it fast." : "EVENT: Critical CVE (critical 3rd-party CVE) & no Security Eng — exploit incoming, patch NOW!"); if (!hasSec) threat++; break;
            case 13: popularity = Mathf.Min(100f, popularity + 8f); if (launched) users += Random.Range(6, 16); featurePendingBugs += 5; techDebt = Mathf.Min(100f, techDebt + 8f); activeEvent = "Hype rewrite"; SetToast("EVENT: 'Let's rewrite it in the trendy stack!' — buzz & new " + PopShort() + ", but regressions and tech-debt pile up."); break;
            // Only humans who are hired, not sick and not on leave can be chosen.
            case 10: { var healthy = towers.FindAll(tw => !tw.isAgent && tw.sickSprints == 0 && tw.leaveSprints == 0 && tw.hireLeft <= 0f); if (healthy.Count > 0) { var t = healthy[Random.Range(0, healthy.Count)]; t.sickSprints = 3; t.mood = Mathf.Max(1f, t.mood - 6f); SetToast("EVENT: " + t.Kind.name + " broke a leg — out on sick leave for 3 sprints (still on payroll)."); } activeEvent = "Injury / sick leave"; } break;
            // This sets a two-sprint notice; the leave itself is handled elsewhere from
            // leaveNotice.
            case 11: { var noticeable = towers.FindAll(tw => !tw.isAgent && tw.leaveNotice == 0 && tw.leaveSprints == 0 && tw.hireLeft <= 0f); if (noticeable.Count > 0) { var t = noticeable[Random.Range(0, noticeable.Count)]; t.leaveNotice = 2; SetToast("HR: " + t.Kind.name + " announced parental leave in 2 sprints — arrange cover. By law you can't let them go; they stay on payroll while away."); } activeEvent = "Parental leave announced"; } break;
            case 0: {
                var able = towers.FindAll(tw => !tw.isAgent);
                if (able.Count > 0) {
                    var lost = able[Random.Range(0, able.Count)];
                    occupied.Remove(lost.cell);
                    if (selectedTower == lost) selectedTower = null;
                    towers.Remove(lost);
                    // As in the colleague-loss event, a departing PE takes its agents with it.
                    if (lost.Kind.badge == "PE") { towers.RemoveAll(a => { if (a.isAgent && a.parent == lost) { occupied.Remove(a.cell); return true; } return false; }); }
                    // Docs limit the knowledge loss to 3 debt instead of 14.
                    if (docsOwned) { techDebt = Mathf.Min(100f, techDebt + 3f); SetToast("EVENT: " + lost.Kind.name + " quit for FAANG — but docs kept the knowledge."); }
                    else { techDebt = Mathf.Min(100f, techDebt + 14f); SetToast("EVENT: " + lost.Kind.name + " quit for FAANG — no docs, knowledge walked out (tech-debt spikes)!"); }
                }
                // Threat rises even when there were no human devs to lose.
                activeEvent = "Talent poached"; threat++;
            } break;
            case 1: featurePendingBugs += hasSec ? 4 : 11; activeEvent = hasSec ? "Hacking attack (mitigated)" : "Hacking attack — NO SECURITY!"; SetToast(hasSec ? "EVENT: Hacking attack — Security held it" : "EVENT: Hacking attack & no Security Eng — breach incoming!"); threat++; break;
            // The outage is queued for next sprint only when there is no failover.
            case 2: powerOutageNext = !cloudFailover; activeEvent = cloudFailover ? "Outage (cloud held)" : "Power outage next sprint"; SetToast(cloudFailover ? "EVENT: Power outage — cloud failover held!" : "EVENT: Power outage — towers offline at sprint start!"); if (!cloudFailover) threat++; break;
            // The infra counts as under-scaled once users pass 85% of server capacity.
            case 3: { bool hit = users > serverCapacity * 0.85f; activeEvent = hit ? "Traffic spike — UNDER-SCALED!" : "Traffic spike (infra held)"; SetToast(hit ? "EVENT: Traffic spike — infra under-scaled, latency flood!" : "EVENT: Traffic spike — your infra held the load"); if (hit) { featurePendingBugs += 5; threat += 2; } } break;
            case 4: electricityMult = 1.8f; activeEvent = "Energy price spike"; SetToast("EVENT: Energy prices spike — electricity +80%"); break;
            // Example: at wave 5 the bonus is Dom(170).
            case 5: { int bonus = Dom(110 + wave * 12); money += bonus; activeEvent = "Investor bonus"; SetToast("EVENT: Investor bonus +" + FormatMoney(bonus)); } break;
            // Before launch the viral users go to the waitlist instead of the live user count.
            case 6: if (launched) { users += 16; SetToast("EVENT: Went viral +16 " + PopShort() + " — mind your infra!"); } else { launchUserBase += 16; SetToast("EVENT: Went viral — waitlist +16 (converts at launch)!"); } activeEvent = "Went viral"; break;
            // Queues 12 herd extras for next sprint, or 6 when a rate limiter is owned.
            case 7: { int n = 0; while (n < (rateLimiterOwned ? 6 : 12)) { pendingExtras.Add(herd); n++; } activeEvent = "Thundering Herd"; SetToast("EVENT: Thundering Herd — a swarm hits next sprint!"); threat++; } break;
            // The rate limiter cuts the retry extras from 9 to 4.
            case 8: { int n = 0; while (n < (rateLimiterOwned ? 4 : 9)) { pendingExtras.Add(retry); n++; } activeEvent = "Retry Storm"; SetToast("EVENT: Retry Storm — clients hammer PROD next sprint!"); threat++; } break;
            case 9: pendingExtras.Add(cascade); activeEvent = "Cascading Failure"; SetToast("EVENT: Cascading Failure incoming — brace PROD!"); threat++; break;
        }
    }

    // ---------------- Peak events ----------------
    void SchedulePeak() {
        // Peaks start only after launch, and a new one is not scheduled until the last scheduled
        // wave has been reached.
        if (!launched || peakWave > wave) return;
        // Each eligible call has a 45% chance to schedule a peak two waves ahead.
        if (Random.value < 0.45f) { AssignPeak(); peakWave = wave + 2; SetToast("HEADS-UP: " + peakName + " scheduled for sprint " + peakWave + " — prepare!"); }
    }
    void AssignPeak() {
        string tag = curMission.tag;
        // Tags are matched by substring and the first matching branch wins, so a tag containing
        // both "shop" and "stream" gets BLACK FRIDAY. Unmatched tags fall through to the default
        // peak.
        if (tag.Contains("shop") || tag.Contains("marketplace")) { peakName = "BLACK FRIDAY"; peakDesc = "Massive shopping traffic — scale infra or drown in latency"; peakCat = PeakCategory.Infra; peakSurge = 10; peakUserBoost = 42; }
        else if (tag.Contains("stream")) { peakName = "SEASON FINALE DROP"; peakDesc = "Everyone streams at once — bandwidth peak"; peakCat = PeakCategory.Perf; peakSurge = 10; peakUserBoost = 46; }
        else if (tag.Contains("casino")) { peakName = "CHAMPIONSHIP FINAL"; peakDesc = "Bettors flood in at kickoff"; peakCat = PeakCategory.Infra; peakSurge = 11; peakUserBoost = 40; }
        else if (tag.Contains("social")) { peakName = "VIRAL MOMENT"; peakDesc = "A post blows up — a herd of new users hits at once"; peakCat = PeakCategory.Perf; peakSurge = 12; peakUserBoost = 52; }
        else if (tag.Contains("bank") || tag.Contains("crypto")) { peakName = "PAYDAY RUSH"; peakDesc = "End-of-month transaction spike"; peakCat = PeakCategory.Concurrency; peakSurge = 9; peakUserBoost = 30; }
        else if (tag.Contains("telco")) { peakName = "NEW PHONE LAUNCH"; peakDesc = "Activation storm across the network"; peakCat = PeakCategory.Infra; peakSurge = 11; peakUserBoost = 38; }
        else if (tag.Contains("health")) { peakName = "FLU SEASON SURGE"; peakDesc = "Patients flood the portal"; peakCat = PeakCategory.Infra; peakSurge = 9; peakUserBoost = 30; }
        else if (tag.Contains("airline") || tag.Contains("aero")) { peakName = "HOLIDAY TRAVEL PEAK"; peakDesc = "Booking surge before the holidays"; peakCat = PeakCategory.Infra; peakSurge = 10; peakUserBoost = 36; }
        else if (tag.Contains("government")) { peakName = "TAX DEADLINE"; peakDesc = "Citizens all file at the last minute"; peakCat = PeakCategory.Infra; peakSurge = 10; peakUserBoost = 28; }
        else if (tag.Contains("military") || tag.Contains("space")) { peakName = "LIVE OPERATION"; peakDesc = "Mission-critical load spike — zero margin for error"; peakCat = PeakCategory.Perf; peakSurge = 11; peakUserBoost = 30; }
        else { peakName = "PRODUCT HUNT FEATURE"; peakDesc = "Front-page traffic spike"; peakCat = PeakCategory.Perf; peakSurge = 9; peakUserBoost = 35; }
    }
}
