using System.Collections.Generic;
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour
{
    // ---------------- UNITY LIFECYCLE ----------------
    void Update()
    {
        // Re-runs Awake when its setup fields are still null, so the frame never proceeds against
        // uninitialised tables.
        if (towerTypes == null || white == null) { Awake(); }
        // Runs before the state check, so canvas layout is kept current on menus and briefing
        // screens too.
        ComputeCanvas();
        if (app != AppState.Playing) { return; } // menu/briefing only

        if (gameOver || won)
        {
            // After a win or game over only this timer advances, on real time, while every
            // simulation step below is skipped.
            cutsceneT += Time.deltaTime;
            return;  // world frozen until restart
        }

        Recalc();
        // Game time is zero while paused or while any management panel is open, and otherwise
        // scales with gameSpeed.
        float gameDelta = Time.deltaTime * (paused || backlogOpen || skillTreeOpen || tokenPanelOpen || hwPanelOpen || swPanelOpen || mgmtPanelOpen || infraPanelOpen || benefitsPanelOpen || qualityPanelOpen || marketingPanelOpen || salesPanelOpen ? 0f : gameSpeed);

        switch (phase)
        {
            case Phase.Prep:
                // Auto-start applies only to the first sprint. It counts raw Time.deltaTime, so
                // pausing or opening other panels does not stop it; only the intro and the backlog
                // do.
                if (wave == 0 && !introOpen && startCountdown > 0f && !backlogOpen)
                {
                    startCountdown -= Time.deltaTime;
                    if (startCountdown <= 0f) { startCountdown = 0f; BeginWave(); }
                }
                break;

            case Phase.Spawning:
                spawnTimer -= gameDelta;
                // Spawns at most one queued enemy per interval, always from the head of the queue.
                if (spawnQueue.Count > 0 && spawnTimer <= 0f)
                {
                    SpawnEnemy(spawnQueue[0]);
                    spawnQueue.RemoveAt(0);
                    spawnTimer = spawnInterval;
                }
                // If the sprint clock runs out first, the rest of the queue is dropped rather than
                // carried over.
                if (spawnQueue.Count == 0 || sprintTimer <= 0f)
                {
                    spawnQueue.Clear();
                    phase = Phase.Cleanup;
                }
                break;

            case Phase.Cleanup:
                // Cleanup waits for the sprint clock, not for the enemies to die. Anything still
                // alive carries into the next sprint.
                if (sprintTimer <= 0f)
                {
                    EndOfWaveAccounting();
                    if (wave >= maxWaves)
                    {
                        WinGame();
                    }
                    else
                    {
                        phase = Phase.Prep;
                        RollEvent(); // company news for the next sprint
                        SchedulePeak();
                        // Endless mode opens the backlog directly instead of going through
                        // OfferBacklog.
                        if (endless) { CloseOverlays(); backlogOpen = true; }
                        else OfferBacklog();   // always go through the picker before prep
                    }
                }
                break;
        }

        // Runs in every phase, including Prep, but uses gameDelta, so it stalls while a panel is
        // open.
        ProcessDeliveries(gameDelta);
        if (phase != Phase.Prep)
        {
            sprintTimer -= gameDelta;

            // ---- company backlog: tech-debt / CR phase runs alongside the defense ----
            AccrueTechDebt(gameDelta);
            if (endless)
            {
                if (crContract != null)
                {
                    crTimer -= gameDelta;
                    if (crTimer <= 0f) DeclineChange(); // customer times out -> declined
                }
                else
                {
                    crCooldown -= gameDelta;
                    if (crCooldown <= 0f)
                    {
                        // The cooldown is re-rolled whether or not a request fires. At 16–28 s
                        // with a 70% chance, requests come roughly every 22 / 0.7 ≈ 31 s of game
                        // time.
                        crCooldown = Random.Range(16f, 28f);
                        if (Random.value < 0.7f) TriggerChangeRequest();
                    }
                }
            }
            // powerup timer
            if (perkTimer > 0f) { perkTimer -= gameDelta; }
            // outsourced devs clear backlog passively
            if (outsourceTeam > 0)
            {
                outsourceTimer -= gameDelta;
                // The timer resets to a fixed 7 s instead of carrying the overshoot, so long
                // frames stretch the interval slightly.
                if (outsourceTimer <= 0f) { OutsourceClear(); outsourceTimer = 7f; }
            }
            // free AI agents work on a fixed interval
            agentWorkTimer -= gameDelta;
            if (agentWorkTimer <= 0f) { AgentAntWork(); agentWorkTimer = 8f; }
            // hired devs work their tasks
            DevelopTasks(gameDelta);
        }
        peakUsers = Mathf.Max(peakUsers, users);

        // The mid-sprint bankruptcy line is -Dom(400), which is looser than the end-of-sprint
        // check that fails on any negative cash.
        if (money <= -Dom(400)) SetGameOver("BANKRUPT", "Out of runway — penalties sank the studio mid-sprint. Game over.");
        if (stability <= 0f)
        {
            // Production collapses once the product is live (or endless studio).
            if (launched || endless) SetGameOver("PRODUCTION MELTDOWN", "App stability hit 0% — production is a smoking crater, users fled, the product is dead. Game over.");
        }
        // Protected domains: once live, losing the whole population ends the run.
        if (popPct <= 0f && launched && !endless && ProtectDomain())
            SetGameOver("CATASTROPHE", "Too much got through to PROD — " + PopNoun() + " wiped out. The failures had real-world consequences. Game over.");

        UpdateMood(gameDelta);

        // Only simulate the world during a wave. In Prep, enemies/towers/shots
        // stay frozen between sprints.
        if (phase != Phase.Prep)
        {
            MoveEnemies(gameDelta);
            UpdateTowers(gameDelta);
            UpdateShots(gameDelta);
            // Split children are appended only after towers and shots finish iterating. Adding
            // them to enemies during those loops would break any foreach over the list.
            if (splitPending.Count > 0) { enemies.AddRange(splitPending); splitPending.Clear(); }
            enemies.RemoveAll(e => !e.alive);
        }
    }

    // ---------------- TICKETS / USERS / METRICS ----------------
    int AliveCount()
    {
        // Dead enemies can linger in the list until the next RemoveAll, so only alive ones are
        // counted.
        int n = 0;
        foreach (Enemy e in enemies) { if (e.alive) n++; }
        return n;
    }

    void ServerOverloadHit()
    {
        // Cloud failover or an autoscaler cancels the overload penalty entirely.
        if (cloudFailover || autoscalerOwned) { return; }
        float sev = 0f;
        // Severity is the fractional overage, and zero capacities are skipped to avoid dividing by
        // zero. Example: 150 users on capacity 100 gives 0.5, a loss of 9; any severity of 0.84 or
        // more hits the 15 cap.
        if (serverCapacity > 0 && users > serverCapacity) { sev += (float)(users - serverCapacity) / serverCapacity; }
        if (ramCapacity > 0 && RamUsed() > ramCapacity) { sev += (float)(RamUsed() - ramCapacity) / ramCapacity; }
        if (sev <= 0f) { return; }
        float loss = Mathf.Min(15f, sev * 18f);
        stability = Mathf.Max(0f, stability - loss);
        SetToast("Server overloaded — the app is lagging! Stability -" + Mathf.RoundToInt(loss) + "%. Scale CPU/RAM or enable Cloud/Autoscaler.");
    }

    // ---------------- SPRINT ACCOUNTING ----------------
    void EndOfWaveAccounting()
    {
        // Per-sprint staff timers. Leave notice counts down only when the person is not already on
        // leave. When it reaches 0, a 6-sprint leave starts, and on return mood is lifted to at
        // least 80.
        foreach (Tower tw in towers)
        {
            tw.agentCount = 0;
            if (tw.sickSprints > 0) { tw.sickSprints--; }
            if (tw.leaveSprints > 0)
            {
                tw.leaveSprints--;
                if (tw.leaveSprints == 0) { tw.mood = Mathf.Max(tw.mood, 80f); SetToast(tw.Kind.name + " is back from parental leave."); }
            }
            else if (tw.leaveNotice > 0)
            {
                tw.leaveNotice--;
                if (tw.leaveNotice == 0) { tw.leaveSprints = 6; SetToast(tw.Kind.name + " just started parental leave — offline ~6 sprints (still on payroll)."); }
            }
        }

        // QA coverage decays every sprint — faster once the product is live.
        for (int a = 0; a < qaCov.Length; a++) { qaCov[a] = Mathf.Max(0f, qaCov[a] - (launched ? 2.5f : 1.5f)); }

        foreach (Tower pt in towers)
        {
            if (pt.isAgent || pt.hireLeft > 0f) { continue; }
            // Counts consecutive sprints of promotion readiness and resets on any sprint that is
            // not ready. Agents and hires still in progress are excluded.
            if (ReadyToPromote(pt)) { pt.promoteWaitSprints++; } else { pt.promoteWaitSprints = 0; }
        }

        if (UnityEngine.Random.value < 0.6f) { TryMentoring(); }

        // Endless mode stops here, so tasks, milestones, profit failure and the AI Act check below
        // apply only to missions.
        if (endless) { EndlessAccounting(); return; }

        ResolveTasks();

        // ---- final threat: resolved on the last wave once the product is live ----
        if (wave >= maxWaves && launched)
        {
            ResolveFinalThreat();
        }

        // ---- milestones: phase-gated funding tranches + over-delivery bonus ----
        // A project advances to its next phase (a new front opens) once enough
        // features have been deployed for the current phase's quota.
        phaseLeakAcc += leaksThisWave;
        // Milestones exist only for multi-path missions, and they settle only once CurPhase has
        // moved past the last paid milestone.
        if (pathCount > 1)
        {
            int cp = CurPhase();
            if (cp > milestonePhase)
            {
                int need = PhaseQuota(milestonePhase);
                if (deployedFeatures.Count >= need)
                {
                    int grant = PhaseGrant();
                    money += grant;
                    int extra = deployedFeatures.Count - need;
                    // Over-delivery pays 22% of the start budget per extra feature, and a
                    // leak-free phase adds 25%. Example: budget 1000 with 2 extra features gives
                    // 440 plus 250, before Dom.
                    int overBonus = extra > 0 ? Dom(extra * Mathf.RoundToInt(curMission.startBudget * 0.22f)) : 0;
                    int cleanBonus = phaseLeakAcc == 0 ? Dom(Mathf.RoundToInt(curMission.startBudget * 0.25f)) : 0;
                    money += overBonus + cleanBonus;
                    milestoneScore += extra * 50 + (phaseLeakAcc == 0 ? 80 : 0);
                    SetToast("PHASE " + (cp + 1) + "/" + pathCount + " — new front opens! Funding +" + FormatMoney(grant)
                             + (overBonus > 0 ? " · over-delivery +" + FormatMoney(overBonus) : "") + (cleanBonus > 0 ? " · CLEAN +" + FormatMoney(cleanBonus) : ""));
                    milestonePhase = cp; phaseLeakAcc = 0; milestoneOverdue = 0;
                }
                else if (HardMilestones())
                {
                    // milestonePhase is not advanced on a hard miss, so the same quota is
                    // re-checked each sprint. The first miss warns and the second ends the run.
                    milestoneOverdue++;
                    if (milestoneOverdue >= 2)
                    {
                        SetGameOver("MISSED MILESTONE", "Phase " + (milestonePhase + 1) + " deliverables not shipped ("
                                    + deployedFeatures.Count + "/" + need + ") in a " + curMission.regLaw + " project — contract cancelled.");
                        // Returns early, so the rest of the sprint's accounting is skipped once
                        // the run has ended.
                        return;
                    }
                    SetToast("⚠ OVERDUE — phase " + (milestonePhase + 1) + " needs " + need + " features (" + deployedFeatures.Count
                             + " shipped). Ship them or the project is cancelled next sprint!");
                    milestoneScore -= 40;
                }
                else
                {
                    // Soft milestones still pay the grant and advance the phase, but the bonuses
                    // are lost.
                    money += PhaseGrant();
                    SetToast("Phase deliverables late — funding continues, but no milestone bonus (it shows in your score).");
                    milestoneScore -= 30;
                    milestonePhase = cp; phaseLeakAcc = 0; milestoneOverdue = 0;
                }
            }
        }

        int open = AliveCount();
        if (open > 0) SetToast(open + " unresolved bug(s) carried into next sprint — they don't go away on their own.");

        // DevOps passively repairs overall app stability.
        float doWeight = RoleWeight("DO"); if (doWeight > 0f) { stability = Mathf.Min(100f, stability + doWeight * 1.5f); }

        // Deployment/release pipeline — with enough infra coverage the pipeline heals
        // and shores up app stability; without it the pipeline degrades (faster at tier 2).
        // Every rung has upkeep.
        if (deployStack > 0)
        {
            float needD = DeployInfraNeed(deployStack);
            float haveD = covBuf[3];
            // Decay scales with the coverage shortfall. Example: need 2, have 1 halves the rate.
            // The 0.01 floor guards against a zero need.
            if (haveD >= needD) { pipelineHealth = Mathf.Min(1f, pipelineHealth + 0.08f); }
            else { pipelineHealth = Mathf.Max(0f, pipelineHealth - (deployStack == 2 ? 0.1f : 0.06f) * Mathf.Clamp01((needD - haveD) / Mathf.Max(0.01f, needD))); }
            if (pipelineHealth > 0.5f) { stability = Mathf.Min(100f, stability + (deployStack == 2 ? 2f : 1f)); }
            else if (deployStack == 2 && pipelineHealth < 0.3f) { stability = Mathf.Max(0f, stability - (0.3f - pipelineHealth) * 6f); }
            money -= DeployUpkeep();
        }

        // DEPENDENCY ROT — third-party deps accrue CVE risk every sprint. The Dep
        // Update Bot, enough dependency-hygiene coverage and a Security Eng all
        // mitigate it; sensitive domains and later waves raise the CVE chance.
        if (launched || depBotOwned || HaveRole("SEC"))
        {
            // Complexity is clamped to 6–40. With complexity 12, no domain sensitivity and wave 0,
            // rot grows 1.8 per sprint; from wave 30 the wave factor raises that by ×1.6.
            int complexity = Mathf.Clamp(6 + featuresShipped + (onPremLLM ? 2 : 0), 6, 40);
            float rotSpeed = 1.8f * (complexity / 12f) * (1f + 0.5f * DomainSensitivity()) * (1f + Mathf.Clamp01(wave / 30f) * 0.6f);
            float depNeed = DepHygieneNeed();
            float depHave = covBuf[4];
            // The bot counts only when it has some dependency coverage or a DevOps or Security
            // role backs it.
            bool bot = depBotOwned && (depHave >= 1f || HaveRole("DO") || HaveRole("SEC"));
            float mitig = (bot ? 14f : 0f) + (depHave >= depNeed ? 10f : 0f) + (HaveRole("SEC") ? 8f : 0f);
            depRot = Mathf.Clamp(depRot + rotSpeed - mitig, 0f, 100f);
            // Example: complexity 12 with rot 50 gives 0.05 + 0.072 + 0.1 = 0.222 per sprint.
            float cveChance = Mathf.Clamp01(0.05f + complexity * 0.006f + depRot * 0.002f);
            // CVEs can land only in sensitive domains or after wave 12.
            if (DomainSensitivity() > 0f || wave > 12)
            {
                if (UnityEngine.Random.value < cveChance)
                {
                    bool indirect = UnityEngine.Random.value < 0.45f;
                    float hit = (indirect ? 14f : 8f) * (1f + 0.6f * DomainSensitivity());
                    if (bot && depHave >= depNeed) { hit *= 0.45f; }
                    depRot = Mathf.Min(100f, depRot + hit);
                    // The notice appears only on every third wave; the rot is applied every time.
                    if (wave % 3 == 0) SetToast("⚠ CVE disclosed in a " + (indirect ? "transitive" : "direct") + " dependency (+" + Mathf.RoundToInt(hit) + "% rot). Patch deps or run the update bot.");
                }
            }
            money -= DepUpkeep();
        }

        money -= RolloutUpkeep();

        // ---- product health + user churn (only once the product is live) ----
        if (launched) { prodSprints++; if (leaksThisWave > 0) prodLeakSprints++; }
        gpuBurned += ComputeUsed();

        if (launched)
        {
            // Runs before this sprint's growth, so load is judged on the previous user count.
            ServerOverloadHit(); // big user base w/o Cloud/Autoscaler + high RAM use -> stability hit

            // Popularity drives growth: clean sprints raise it, leaks lower it.
            if (leaksThisWave == 0) { popularity = Mathf.Min(100f, popularity + 4f); }
            else { popularity = Mathf.Max(0f, popularity - leaksThisWave * 1.2f); }
            if (stability < 50f) { popularity = Mathf.Max(0f, popularity - 1.5f); }
            // pGrowth ranges 0–2. Example: popularity 50 with 1 leak adds 5 users.
            float pGrowth = popularity / 50f;
            users += Mathf.RoundToInt(Mathf.Max(0f, 6f - leaksThisWave) * pGrowth);

            // Without grant funding, each deployed feature draws extra sign-ups,
            // scaled by popularity.
            if (!Funded())
            {
                users += Mathf.RoundToInt(deployedFeatures.Count * 0.7f * pGrowth);
            }

            // Edge Ownership — co-located edge devices pull fresh users to the nearby app.
            if (edgeOwned) { users += Mathf.RoundToInt(Random.Range(3f, 7f) * pGrowth); }

            // Techdebt tax on live users: churn as the codebase gets messy.
            users -= Mathf.RoundToInt((techDebt / 100f) * 4f);
            users += MktUsers(Mathf.Max(0.5f, pGrowth)) + SalUsers();
            popularity = Mathf.Min(100f, popularity + MktPop());
            users = Mathf.Max(0, users - MktChurn());

            // Sustained instability: once production is shaky (< 70%), users leave
            // = less revenue.
            if (stability < 70f && users > 0)
            {
                // Example: 200 users at 35% stability lose 200 × 0.5 × 0.12 = 12.
                int churn = Mathf.RoundToInt(users * ((70f - stability) / 70f) * 0.12f);
                if (churn > 0) { users = Mathf.Max(0, users - churn); SetToast("Unstable app (" + Mathf.RoundToInt(stability) + "% stability) — " + churn + " " + PopShort() + " churned away. Fewer " + PopShort() + " = less revenue. Stabilize it!"); }
            }
            // Clamped again after the peak boost and the RAM cap below, because both can move
            // users.
            users = Mathf.Clamp(users, 0, 999);

            // Peak-event reward/punishment resolves at the end of the wave it hit
            if (peakHitThisWave)
            {
                if (leaksThisWave <= 2) { users += peakUserBoost; SetToast("Survived " + peakName + "! +" + peakUserBoost + " " + PopShort() + " from the surge."); }
                else { int loss = peakUserBoost / 2; users = Mathf.Max(0, users - loss); SetToast(peakName + " overwhelmed PROD — bad press, -" + loss + " " + PopShort() + "."); }
            }

            // Infrastructure mitigations
            if (autoscalerOwned) { serverCapacity = Mathf.Max(serverCapacity, users + 30); } // autoscaler tracks demand
            // Finite RAM: demand above the cap waits until RAM is scaled.
            int cap = MaxUsersByRam();
            if (users > cap)
            {
                // Excess demand is parked in waitingUsers instead of being lost, and it is
                // released as RAM headroom appears.
                waitingUsers += (users - cap);
                users = cap;
                SetToast("At capacity (RAM " + RamUsed() + "/" + ramCapacity + " GB) — demand is " + WaitNoun() + " (" + waitingUsers + "). Scale RAM/infra to serve them.");
            }
            else if (waitingUsers > 0)
            {
                int release = Mathf.Min(cap - users, waitingUsers);
                if (release > 0) { users += release; waitingUsers -= release; SetToast("Scaled up — " + release + " " + PopShort() + " now served (+revenue)."); }
            }
            users = Mathf.Clamp(users, 0, 999);

            // Grant model while funded; otherwise revenue comes from users.
            lastRevenue = Funded()
                ? Mathf.RoundToInt(GrantBase() * Mathf.Max(0f, popPct) / 100f * GrantDelivery())
                : Dom(Mathf.RoundToInt(users * REV_PER_USER * (0.6f + popularity / 100f * 0.8f)));
        }
        else
        {
            lastRevenue = 0;
            // Before launch, leaked bugs add to tech debt.
            if (leaksThisWave > 0) { techDebt = Mathf.Min(100f, techDebt + leaksThisWave * 1.2f); }
            // Pre-launch marketing builds the launch base rather than live users.
            launchUserBase += MktUsers(1f); // some people still find it pre-launch via Marketing
            if (ProtectDomain() && wave >= launchBy)
            {
                // Protected domains lose 7% population every sprint they stay unlaunched past
                // launchBy.
                popPct = Mathf.Max(0f, popPct - 7f); // "LAUNCH NOW" pressure
                SetToast("LATE! No defense in PROD yet — threats are hitting unprotected. " + PopNoun() + " falling. LAUNCH NOW!");
            }
        }

        // Company-sim accounting (hire costs already paid on spend)
        lastPayroll = TotalPayroll() + MarketingCost() + SalesCost() + BenefitsPay() + Dom(nightShift * 13 + outsourceTeam * 18 + legalTeam * 18 + OvertimePay() + ShiftPremium());
        // Ping-Pong Tower: a "full ping-pongs" retention team keeps the whole crew comfier
        if (benefitsTeam > 0)
        {
            foreach (Tower tw in towers) { tw.mood = Mathf.Min(100f, tw.mood + benefitsTeam * 3f); }
        }
        // electricityMult lasts one sprint and is reset to 1 right after it is billed.
        lastElectricity = Dom(Mathf.RoundToInt(PowerDraw() * electricityMult) + computeCapacity * 2 + LlmBill()); electricityMult = 1f;
        llmUse = 0; // AI token spend is per-sprint; reset each accounting pass
        lastHosting = launched ? HostingCost() : 0; // pre-launch = not hosted yet, zero ongoing cost
        // Cash is settled before the strict insolvency check below, so this sprint's costs decide
        // it.
        money += lastRevenue - lastPayroll - lastElectricity - lastHosting;
        if (launched && OpsBurden() > 0f) { stability = Mathf.Max(0f, stability - OpsBurden()); }

        foreach (Tower tt in towers)
        {
            if (tt.isAgent) { continue; }
            // Familiarity rises 0.3 per sprint, so a new hire reaches full familiarity on the
            // fourth accounting pass.
            if (tt.familiar < 1f) { tt.familiar = Mathf.Min(1f, tt.familiar + 0.3f); }
            if (tt.probation > 0)
            {
                tt.probation--;
                if (tt.probation == 0 && tt.trueSkillMul < 0.9f) { SetToast(tt.Kind.name + " is off probation — develops below the interviewed seniority."); }
            }
        }

        // Profit failure: shut down if net cash flow stays negative (or low cash) too long.
        // Skipped in short missions (maxWaves <= 6).
        int net = lastRevenue - lastPayroll - lastElectricity - lastHosting;
        // Profit failure applies only after launch and only in missions longer than 6 waves.
        if (launched && maxWaves > 6)
        {
            if (net < 0) { profitFailSprints++; } else { profitFailSprints = 0; }
            int sl = wave - launchWave;
            // Needs 4 sprints since launch, 4 consecutive loss sprints and low cash. The warning
            // fires a sprint earlier at a higher cash threshold.
            if (sl >= PROFIT_GRACE && profitFailSprints >= 4 && money < Dom(120)) { SetGameOver("FUNDING PULLED", "Months of red ink AND the bank account ran dry — investors walked. Game over."); return; }
            if (sl >= PROFIT_GRACE && profitFailSprints >= 3 && money < Dom(250)) { SetToast("Investors warning: sustained losses & low cash — turn a profit or funding gets pulled."); }
        }

        if (money < 0) { SetGameOver("BANKRUPT", "Couldn't make payroll — the studio is in the red and insolvent. Game over."); return; }

        // EU AI Act-style oversight: AI-enabled staff in prod without a Security Eng.
        // With Legal/AI Act Compliance there's a reduced fee instead of a fine or shutdown.
        if (curMission.aiActNeedsSecurity && launched)
        {
            // Only staff who have finished hiring count, and Security Eng is matched by its exact
            // Kind.name.
            int aiCnt = 0; bool hasSec = false;
            foreach (Tower tw in towers) { if (tw.aiEnabled && tw.hireLeft <= 0f) aiCnt++; if (tw.Kind.name == "Security Eng" && tw.hireLeft <= 0f) hasSec = true; }
            if (aiCnt > 0 && !hasSec)
            {
                // With Legal present the fee is divided by 1 + legalTeam, and it can never end the
                // run.
                if (legalTeam > 0)
                {
                    int aiFee = Dom(Mathf.RoundToInt((20 + users / 5 + aiCnt * 10) / (1f + legalTeam)));
                    if (aiFee > 0) { money -= aiFee; SetToast("AI Act: Legal/Compliance handled oversight — reduced fine -" + FormatMoney(aiFee) + " (a Security Eng would remove it)."); }
                }
                else
                {
                    // Without Legal, two or more AI staff end the run at once. A single one draws
                    // a fine and a breach, which ends the run only once breaches exceed the
                    // mission limit.
                    if (aiCnt >= 2) { SetGameOver("EU AI Act VIOLATION", "A heavily AI-driven product in prod with zero security/compliance oversight — regulator shut you down. Game over."); return; }
                    int fine = Dom(30 + users / 3 + aiCnt * 20);
                    money -= fine; breaches++; SetToast("EU AI Act fine -" + FormatMoney(fine) + " (AI in prod without Security Eng or Legal) — get oversight or the next audit shuts you down.");
                    if (breaches > curMission.breachLimit) { SetGameOver(BreachTitle(), BreachMsg()); return; }
                }
            }
        }
    }

    // ---------------- ENDLESS MODE (software agency) ----------------
    void EndlessAccounting()
    {
        // contract deadlines / late penalties
        for (int i = activeContracts.Count - 1; i >= 0; i--)
        {
            Contract c = activeContracts[i];
            if (!c.deployed)
            {
                c.deadline--;
                if (c.deadline <= 0)
                {
                    // The penalty applies whether the contract was finished but blocked from
                    // deploying or simply unfinished.
                    if (ContractDone(c)) SetToast("" + c.name + " is done but can't deploy (" + DeployBlock(c) + ")! Penalty -$" + c.penalty);
                    else SetToast("Missed deadline on " + c.name + "! Contractual penalty -$" + c.penalty);
                    money -= c.penalty; popularity = Mathf.Max(0f, popularity - 6f);
                    // Mood is floored at 1 here, unlike the floor of 0 used elsewhere.
                    foreach (Tower tw in towers) { tw.mood = Mathf.Max(1f, tw.mood - 6f); }
                    activeContracts.RemoveAt(i);
                }
            }
        }

        ServerOverloadHit(); // bigger user base -> bigger load -> stability hit if unscaled/uncloud

        // SLA revenue from live customers
        int sla = 0;
        foreach (Contract c in liveContracts) sla += c.slaRevenue;
        // Shipped apps drive active users: the agency's recurring revenue.
        if (deployedApps > 0)
        {
            // pPop ranges 0.5–1.5, so it never zeroes growth the way pGrowth can.
            float pPop = 0.5f + popularity / 100f;
            users += Mathf.RoundToInt(deployedApps * Random.Range(2f, 5f) * pPop);
            if (edgeOwned) { users += Mathf.RoundToInt(Random.Range(3f, 7f) * pPop); }
            users += MktUsers(pPop) + SalUsers();
            popularity = Mathf.Min(100f, popularity + MktPop());
            users = Mathf.Max(0, users - MktChurn());
            // sloppy codebase bleeds users too
            users -= Mathf.RoundToInt((techDebt / 100f) * 4f);
            // sustained instability: an unstable app has users leave it
            if (stability < 70f && users > 0)
            {
                int churn = Mathf.RoundToInt(users * ((70f - stability) / 70f) * 0.12f);
                if (churn > 0) { users = Mathf.Max(0, users - churn); SetToast("Unstable app (" + Mathf.RoundToInt(stability) + "% stability) — " + churn + " " + PopShort() + " churned. Stabilize it!"); }
            }
            // serve more users only if RAM allows
            int cap = MaxUsersByRam();
            if (users > cap)
            {
                waitingUsers += (users - cap); users = cap;
                SetToast("At capacity (RAM " + RamUsed() + "/" + ramCapacity + " GB) — " + waitingUsers + " " + WaitNoun() + ". Scale RAM to serve them.");
            }
            else if (waitingUsers > 0)
            {
                int release = Mathf.Min(cap - users, waitingUsers);
                if (release > 0) { users += release; waitingUsers -= release; }
            }
            // Endless mode allows up to 99999 users, against 999 in missions.
            users = Mathf.Clamp(users, 0, 99999);
        }
        // Computed from the existing user base even when no apps are deployed, and not passed
        // through Dom.
        int usRev = Mathf.RoundToInt(users * REV_PER_USER * (0.6f + popularity / 100f * 0.8f));
        lastRevenue += sla + usRev;

        // payroll + electricity + hosting
        lastPayroll = TotalPayroll() + MarketingCost() + SalesCost() + BenefitsPay() + Dom(nightShift * 13 + outsourceTeam * 18 + legalTeam * 18 + OvertimePay() + ShiftPremium());
        if (benefitsTeam > 0)
        {
            foreach (Tower tw in towers) { tw.mood = Mathf.Min(100f, tw.mood + benefitsTeam * 3f); }
        }
        lastElectricity = Dom(Mathf.RoundToInt(PowerDraw() * electricityMult) + computeCapacity * 2 + LlmBill()); electricityMult = 1f;
        llmUse = 0;
        lastHosting = HostingCost();
        money += (sla + usRev) - lastPayroll - lastElectricity - lastHosting;

        // ---- GPU fleet + live-product health (endless is always "live") ----
        gpuBurned += ComputeUsed();
        prodSprints++; // the app is always in prod here
        if (leaksThisWave > 0) prodLeakSprints++;
        peakUsers = Mathf.Max(peakUsers, users);
        if (launched && OpsBurden() > 0f) stability = Mathf.Max(0f, stability - OpsBurden());
        foreach (Tower tt in towers) { if (!tt.isAgent) { if (tt.familiar < 1f) tt.familiar = Mathf.Min(1f, tt.familiar + 0.3f); if (tt.probation > 0) { tt.probation--; if (tt.probation == 0 && tt.trueSkillMul < 0.9f) SetToast(tt.Kind.name + " is off probation — develops below the interviewed seniority."); } } }

        // ---- deployment/release pipeline (as in wave mode) ----
        if (deployStack > 0)
        {
            float needD = DeployInfraNeed(deployStack);
            float haveD = covBuf[3];
            if (haveD >= needD) { pipelineHealth = Mathf.Min(1f, pipelineHealth + 0.08f); }
            else { pipelineHealth = Mathf.Max(0f, pipelineHealth - (deployStack == 2 ? 0.1f : 0.06f) * Mathf.Clamp01((needD - haveD) / Mathf.Max(0.01f, needD))); }
            if (pipelineHealth > 0.5f) { stability = Mathf.Min(100f, stability + (deployStack == 2 ? 2f : 1f)); }
            else if (deployStack == 2 && pipelineHealth < 0.3f) { stability = Mathf.Max(0f, stability - (0.3f - pipelineHealth) * 6f); }
            money -= DeployUpkeep();
        }

        // ---- dependency rot (as in wave mode, without the CVE notice) ----
        if (launched || depBotOwned || HaveRole("SEC"))
        {
            int complexity = Mathf.Clamp(6 + featuresShipped + (onPremLLM ? 2 : 0), 6, 40);
            float rotSpeed = 1.8f * (complexity / 12f) * (1f + 0.5f * DomainSensitivity()) * (1f + Mathf.Clamp01(wave / 30f) * 0.6f);
            float depNeed = DepHygieneNeed();
            float depHave = covBuf[4];
            bool bot = depBotOwned && (depHave >= 1f || HaveRole("DO") || HaveRole("SEC"));
            float mitig = (bot ? 14f : 0f) + (depHave >= depNeed ? 10f : 0f) + (HaveRole("SEC") ? 8f : 0f);
            depRot = Mathf.Clamp(depRot + rotSpeed - mitig, 0f, 100f);
            float cveChance = Mathf.Clamp01(0.05f + complexity * 0.006f + depRot * 0.002f);
            if (DomainSensitivity() > 0f || wave > 12)
            {
                if (UnityEngine.Random.value < cveChance)
                {
                    bool indirect = UnityEngine.Random.value < 0.45f;
                    float hit = (indirect ? 14f : 8f) * (1f + 0.6f * DomainSensitivity());
                    if (bot && depHave >= depNeed) { hit *= 0.45f; }
                    depRot = Mathf.Min(100f, depRot + hit);
                }
            }
            money -= DepUpkeep();
        }

        money -= RolloutUpkeep();

        // Paying below-market wages drags morale (raise wages to fix).
        float mktW = 1f + (agencyLevel - 1) * 0.2f;
        wageWant = Mathf.MoveTowards(wageWant, mktW, 0.04f); // near-market
        if (wagePaid < wageWant - 0.001f)
        {
            float shortfall = wageWant - wagePaid;
            // Morale loss is the shortfall × 28. Example: being 10% behind costs 2.8 mood per
            // sprint.
            foreach (Tower tw in towers) { if (!tw.isAgent) { tw.mood = Mathf.Max(0f, tw.mood - shortfall * 28f); } }
            if (wave % 3 == 0) SetToast("Team is underpaid vs the market (" + Mathf.RoundToInt(shortfall * 100f) + "% behind) — morale slipping. Give raises in the prep menu.");
        }

        // Insolvency is checked before new contracts are signed.
        if (money < 0) { SetGameOver("BANKRUPT", "The agency couldn't make payroll — insolvent. You ran " + contractsDone + " contracts. Game over."); return; }
        RefillContractBoard(); // sign the next contracts automatically
    }

    // ---------------- FLOW CONTROL ----------------
    void BeginWave()
    {
        // BeginWave does nothing outside Prep or after the run has ended.
        if (phase != Phase.Prep || gameOver || won) { return; }
        StartWave();
    }
}
