/*
 * Builds each sprint's enemy queue and updates the staff state that feeds into it. StartWave
 * advances the wave, resets per-wave tallies and rolls random events, then appends enemies to
 * spawnQueue from instability, staff sloppiness, rare bugs, persona waves, rollouts, capacity
 * overflow, threat, feature or contract attacks and live-user load. It then runs
 * ApplyProjectProfile and PruneByCoverage, adds the post-launch domain, CVE and peak enemies, and
 * derives spawn timing from the final count. SpawnEnemy later turns each queued type into a scaled
 * Enemy on a rotating path. The rest covers tech-debt accrual, new-hire personas, mentoring, and
 * the mood and text derived from a persona.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour
{
    /// <summary>
    /// The order of steps matters. ApplyProjectProfile multiplies whatever is already queued, and
    /// PruneByCoverage only sees enemies added before it. The post-launch domain, CVE and peak
    /// enemies appended afterwards are therefore neither scaled by the project profile nor removed
    /// by QA coverage.
    /// </summary>
    private void StartWave()
    {
        wave++;
        // The counter is bumped before the check, so with maxWaves 20 the 21st call ends the game
        // with a win instead of building a queue.
        if (wave > maxWaves)
        {
            WinGame();
            return;
        }
        backlogOpen = false;
        spawnQueue.Clear();
        leaksThisWave = 0;
        defendedThisWave = 0;
        killSwitchUsedThisWave = false;
        rolloutCaughtThisWave = 0;
        // Snapshot of users at sprint start, taken before any enemy is queued.
        usersAtWaveStart = users;
        churnedThisWave = 0;
        if (endless)
        {
            lastRevenue = 0;
        }
        RebuildCoverage();
        sprintWorked = 0f;
        // Utilization tallies and the 1:1 flag are per sprint, so every tower starts each wave at
        // zero.
        foreach (Tower tower in towers)
        {
            tower.utilDev = 0f;
            tower.utilFight = 0f;
            tower.utilOnline = 0f;
            tower.oneOnOneDone = false;
        }
        // Even waves are night waves (2, 4, 6…). The night incident roll and the sprint length
        // below depend on this.
        isNight = wave % 2 == 0;
        // Random walk clamped to 0.7–1.4; for example 1.35 plus a roll of 0.1 gives 1.45, which
        // clamps to 1.4.
        hwMarket = Mathf.Clamp(hwMarket + Random.Range(-0.14f, 0.14f), 0.7f, 1.4f);
        outsourceTimer = 6f;
        agentWorkTimer = 8f;
        // 0.6 on wave 1, 0.8 on wave 2, 1 from wave 3. Most enemy counts below are multiplied by
        // this, which softens the opening sprints.
        earlyMult = wave <= 1 ? 0.6f : wave == 2 ? 0.8f : 1f;

        // Sickness can only strike when wave mod 7 is 6 or 0 (waves 6, 7, 13, 14…), and then only
        // with a 55% chance. Only onboarded, non-vacationing staff who are not already sick are
        // eligible.
        if ((wave % 7 == 6 || wave % 7 == 0) && towers.Count > 0 && Random.value < 0.55f)
        {
            List<Tower> available = towers.FindAll(t => t.hireLeft <= 0f && !t.onVacation && t.sickSprints == 0);
            if (available.Count > 0)
            {
                Tower patient = available[Random.Range(0, available.Count)];
                // A 30% roll makes it serious: two sprints off instead of one. The patient's mood
                // drops by 8 but never below 1.
                bool serious = Random.value < 0.3f;
                patient.sickSprints = serious ? 2 : 1;
                patient.mood = Mathf.Max(1f, patient.mood - 8f);
                // Every other human also takes the morale ripple, floored at 1. Agents are skipped
                // because they carry no morale.
                foreach (Tower other in towers)
                {
                    if (other != patient && !other.isAgent)
                    {
                        other.mood = Mathf.Max(1f, other.mood - MORALE_SICK_RIPPLE);
                    }
                }
                SetToast("EVENT: " + patient.Kind.name + (serious ? " is seriously ill — off sick for 2 sprints! Team picks up the slack." : " caught the autumn flu — off sick this sprint! Team covers for them."));
            }
        }

        // After launch, 40% of night waves get an incident. On-call coverage (nightShift above
        // zero) cuts the queued exploits/bottlenecks from 7 to 3.
        if (launched && isNight && Random.value < 0.4f)
        {
            bool covered = nightShift > 0;
            int incidents = covered ? 3 : 7;
            for (int i = 0; i < incidents; i++)
            {
                spawnQueue.Add(Random.value < 0.5f ? exploit : bottleneck);
            }
            if (!covered && towers.Count > 0)
            {
                // Without coverage, one random tower is picked from the whole list and loses 12
                // mood, floored at 1.
                Tower woken = towers[Random.Range(0, towers.Count)];
                woken.mood = Mathf.Max(1f, woken.mood - 12f);
                SetToast("ON-CALL INCIDENT at 3AM — no coverage! " + woken.Kind.name + " woken up (-mood), PROD hit hard.");
            }
            else
            {
                SetToast("Night incident — on-call rotation handled it.");
            }
        }

        // Persona waves fall on every fifth wave, and only after launch.
        bool personaWave = launched && wave % 5 == 0;
        int workItems = deployedFeatures.Count + activeTasks.Count;
        float instability = 1f - stability / 100f;
        // Worked example at full earlyMult: stability 60 gives instability 0.4. With 3 work items
        // and launched, 3 × (0.4 + 0.88) = 3.84, plus 0.4 × 5 = 2, so 5.84 rounds to 6 bugs. On
        // wave 1 the 0.6 multiplier makes it 3.5, which rounds to 4.
        int instabilityBugs = Mathf.RoundToInt((workItems * (0.4f + instability * 2.2f) + instability * (launched ? 5f : 2f)) * earlyMult);
        for (int i = 0; i < instabilityBugs; i++)
        {
            spawnQueue.Add(InstabilityBug());
        }
        // A heisenbug needs stability below 75, at least two work items and a 60% roll.
        if (instability > 0.25f && workItems >= 2 && Random.value < 0.6f)
        {
            spawnQueue.Add(heisenbug);
        }

        // In endless mode, open work counts only active contracts whose internalEffect is empty.
        // Otherwise it is the active task count.
        int openWork;
        if (endless)
        {
            openWork = 0;
            foreach (Contract contract in activeContracts)
            {
                if (contract.internalEffect == "")
                {
                    openWork++;
                }
            }
        }
        else
        {
            openWork = activeTasks.Count;
        }
        if (openWork > 0)
        {
            // Sums a per-person sloppiness weight over available humans. A vibe coder weighs 1.2
            // whatever their level; others weigh 0.85, 0.45, 0.18 for levels 0–2 and 0.08 above
            // that.
            float sloppiness = 0f;
            foreach (Tower tower in towers)
            {
                if (tower.isAgent || tower.hireLeft > 0f || tower.onVacation || tower.sickSprints > 0 || tower.trainLeft > 0f)
                {
                    continue;
                }
                if (tower.Kind == vibeCoder)
                {
                    sloppiness += 1.2f;
                }
                else if (tower.level == 0)
                {
                    sloppiness += 0.85f;
                }
                else if (tower.level == 1)
                {
                    sloppiness += 0.45f;
                }
                else if (tower.level == 2)
                {
                    sloppiness += 0.18f;
                }
                else
                {
                    sloppiness += 0.08f;
                }
            }
            // Missing human roles inflate the bug count. Lacking both gives 1 + 0.45 + 0.3 = 1.75.
            float roleGap = 1f;
            if (!HaveHumanRole("ARC"))
            {
                roleGap += 0.45f;
            }
            if (!HaveHumanRole("AN"))
            {
                roleGap += 0.3f;
            }
            float debtFactor = 1f + techDebt / 100f * DEBT_DEVBUG_MULT;
            // Example: two level-0 staff give sloppiness 1.7. With 2 open items that is ×3 = 5.1,
            // ×1.45 for a missing ARC gives 7.395, and with zero tech debt it rounds to 7. No
            // earlyMult is applied to this count.
            int bugCount = Mathf.RoundToInt(sloppiness * (1f + openWork) * roleGap * debtFactor);
            // Zero for selMission up to 4, rising by 0.14 per step after that and capped at
            // SKILL_GAP_MUL. For example, selMission 7 gives 0.42 × SKILL_GAP_MUL.
            float skillGapChance = SKILL_GAP_MUL * Mathf.Clamp01((selMission - 4) * 0.14f);
            for (int i = 0; i < bugCount; i++)
            {
                EnemyType bug = InstabilityBug();
                spawnQueue.Add(bug);
                int cat = (int)bug.cat;
                // An extra enemy of the same category is added only when that category's covBuf
                // entry is below 1. The chance shrinks linearly as the entry approaches 1.
                if (covBuf[cat] < 1f && Random.value < (1f - covBuf[cat]) * skillGapChance)
                {
                    spawnQueue.Add(EnemyForCat(bug.cat));
                }
            }
        }

        // The rare-bug chance adds a base rate to terms for instability and tech debt, and needs
        // at least one work item.
        if (workItems >= 1 && Random.value < RARE_BUG_BASE + instability * RARE_BUG_INSTA + techDebt / 100f * RARE_BUG_DEBT)
        {
            spawnQueue.Add(RareBug());
            SetToast("RARE BUG slipped in — a gnarly one (instability/tech-debt breed these). Watch out!");
        }

        // Persona waves also raise vibeCodersOnProject, which feeds AccrueTechDebt, add compute,
        // and push tech debt up by 8, capped at 100.
        if (personaWave)
        {
            vibeCodersOnProject++;
            computeCapacity++;
            techDebt = Mathf.Min(100f, techDebt + 8f);
            // A persona wave at or past maxWaves becomes the final sprint: two bosses instead of a
            // persona, with finalBossLeaked reset first.
            if (wave >= maxWaves)
            {
                finalBossLeaked = false;
                spawnQueue.Add(boss);
                spawnQueue.Add(boss);
                SetToast("FINAL SPRINT — the big one is here! Everything you built decides how much of it you destroy.");
            }
            else
            {
                // Personas cycle by wave: wave 5 uses index 0, wave 10 index 1, and so on,
                // wrapping over the array. Each persona comes with five escorts of a type chosen
                // by persona.
                EnemyType persona = personas[(wave / 5 - 1) % personas.Length];
                EnemyType escort = persona == hackerUser ? race : persona == powerUser ? memLeak : infLoop;
                for (int i = 0; i < 5; i++)
                {
                    spawnQueue.Add(escort);
                }
                spawnQueue.Add(persona);
            }
        }

        // Pending rollout bugs split into shipped and caught. For example, 5 pending with a
        // multiplier of 0.6 gives 3 shipped and 2 caught. Shipped ones are races before wave 3 and
        // infinite loops from wave 3.
        int shipped = Mathf.RoundToInt(featurePendingBugs * RolloutBlastMul());
        int caught = featurePendingBugs - shipped;
        for (int i = 0; i < shipped; i++)
        {
            spawnQueue.Add(wave >= 3 ? infLoop : race);
        }
        featurePendingBugs = 0;
        if (caught > 0)
        {
            rolloutCaughtThisWave = caught;
            if (launched)
            {
                SetToast("Canary/flags caught " + caught + " bad release(s) — held back from PROD.");
            }
        }
        // Queued extras are moved in and cleared, so each one spawns in exactly one wave.
        spawnQueue.AddRange(pendingExtras);
        pendingExtras.Clear();
        // The outage flag is consumed here, so a scheduled outage fires once, at the start of this
        // wave.
        if (powerOutageNext)
        {
            outageTimer = 4f;
            powerOutageNext = false;
        }

        // Each lag enemy covers 12 overflow users, or 16 with edge owned. For example, 300 users
        // over a cap of 250 gives 50/12 = 4.17, which rounds up to 5 (4 with edge). The result is
        // clamped to 1–16.
        int serverCap = EffServerCap();
        if (users > serverCap)
        {
            int overflow = users - serverCap;
            float usersPerLag = edgeOwned ? 16f : 12f;
            int lagCount = Mathf.Clamp(Mathf.CeilToInt(overflow / usersPerLag), 1, 16);
            if (curMission != null && curMission.lowLatency && !edgeOwned)
            {
                lagCount += 2;
            }
            // Under infraModel 1, lag only appears on the peak wave. The low-latency +2 is added
            // after the reset, so a low-latency mission still gets 2 lag enemies off-peak, and up
            // to 4 extra on the peak wave without edge.
            if (infraModel == 1 && wave != peakWave)
            {
                lagCount = 0;
            }
            if (infraModel == 1 && curMission != null && curMission.lowLatency)
            {
                lagCount += 2;
            }
            for (int i = 0; i < lagCount; i++)
            {
                spawnQueue.Add(latency);
            }
        }
        // RAM overflow queues one bottleneck per unit over capacity, clamped to 1–8. It is skipped
        // entirely under infraModel 1.
        if (infraModel != 1 && RamUsed() > ramCapacity)
        {
            int ramBugs = Mathf.Clamp(RamUsed() - ramCapacity, 1, 8);
            for (int i = 0; i < ramBugs; i++)
            {
                spawnQueue.Add(bottleneck);
            }
        }
        // Each point of threat adds one enemy drawn uniformly from four types.
        for (int i = 0; i < threat; i++)
        {
            EnemyType[] threats = new EnemyType[] { race, infLoop, memLeak, latency };
            spawnQueue.Add(threats[Random.Range(0, threats.Length)]);
        }

        AddFeatureAttacks();
        if (launched)
        {
            // baseLoad is users/45 in integer division, clamped to 1–8. With SEC staffed, security
            // hits are 0 below 220 users and 1 from 220. Without SEC they are baseLoad + 1; for
            // example, 200 users gives 5 hits.
            int baseLoad = Mathf.Clamp(users / 45, 1, 8);
            int securityHits = HaveRole("SEC") ? Mathf.Clamp(users / 220, 0, 1) : baseLoad + 1;
            securityHits = Mathf.RoundToInt(securityHits * earlyMult);
            for (int i = 0; i < securityHits; i++)
            {
                spawnQueue.Add(Random.value < 0.5f ? exploit : dataCorruption);
            }
            // With ARC or FSE staffed, scale hits grow by one per 120 users, capped at 3.
            // Otherwise they equal baseLoad.
            int scaleHits = HaveRole("ARC") || HaveRole("FSE") ? Mathf.Clamp(users / 120, 0, 3) : baseLoad;
            scaleHits = Mathf.RoundToInt(scaleHits * earlyMult);
            for (int i = 0; i < scaleHits; i++)
            {
                spawnQueue.Add(Random.value < 0.5f ? bottleneck : latency);
            }
            // Counts onboarded humans with AI enabled. Agents are excluded.
            int aiUsers = 0;
            foreach (Tower tower in towers)
            {
                if (!tower.isAgent && tower.aiEnabled && tower.hireLeft <= 0f)
                {
                    aiUsers++;
                }
            }
            if (aiUsers > 0)
            {
                // Example at full earlyMult: 3 AI users without PE gives 2.7, which rounds to 3
                // hallucinations. Without SEC it also gives 1.5, which Mathf.RoundToInt rounds to
                // 2 exploits.
                int hallucinations = Mathf.RoundToInt(aiUsers * (HaveRole("PE") ? 0.25f : 0.9f) * earlyMult);
                for (int i = 0; i < hallucinations; i++)
                {
                    spawnQueue.Add(hallucination);
                }
                if (!HaveRole("SEC"))
                {
                    int aiLeaks = Mathf.RoundToInt(aiUsers * 0.5f * earlyMult);
                    for (int i = 0; i < aiLeaks; i++)
                    {
                        spawnQueue.Add(exploit);
                    }
                }
            }
        }
        // From wave 2, a 30% chance adds an investor, which is exempt from pruning and shielding.
        if (wave >= 2 && Random.value < 0.3f)
        {
            spawnQueue.Add(investor);
        }
        ApplyProjectProfile();
        PruneByCoverage();

        if (launched)
        {
            // Only missions with hpMult above 1 get profile bugs. For example, hpMult 1.3 with 90
            // users gives 0.3 × 5.5 = 1.65, which rounds to 2 enemies of the project's hot
            // category.
            int profileBugs = Mathf.RoundToInt(Mathf.Max(0f, curMission.hpMult - 1f) * (3.5f + users / 45f) * earlyMult);
            EnemyType hotEnemy = EnemyForCat(ProjectHotCat());
            for (int i = 0; i < profileBugs; i++)
            {
                spawnQueue.Add(hotEnemy);
            }
            // Always queued after launch. Even on wave 1, 1.5 × 0.6 = 0.9 rounds to at least one.
            int aiThreats = Mathf.RoundToInt((1.5f + users / 70f) * earlyMult);
            for (int i = 0; i < aiThreats; i++)
            {
                spawnQueue.Add(Random.value < 0.5f ? hallucination : exploit);
            }
            float sensitivity = DomainSensitivity();
            int exposure = PublicExposureCount();
            if (sensitivity > 0f && exposure > 0)
            {
                // Scales with how many public exposures there are, domain sensitivity and user
                // count. The toast only shows every third wave to limit repetition.
                int exposureThreats = Mathf.RoundToInt(exposure * sensitivity * (1.2f + users / 110f) * earlyMult);
                for (int i = 0; i < exposureThreats; i++)
                {
                    spawnQueue.Add(Random.value < 0.5f ? exploit : Random.value < 0.5f ? hallucination : dataCorruption);
                }
                if (exposureThreats > 0 && wave % 3 == 0)
                {
                    SetToast("⚠ Public infra/cloud/LLM on a " + curMission.regLaw + " system — wider attack surface (+" + exposureThreats + " threats). Switch to on-prem (Server/Infra · LLM) or staff Security/Legal.");
                }
            }
            // This extra leak source applies only under infraModel 4, without SEC, on a sensitive
            // domain.
            if (infraModel == 4 && !HaveRole("SEC") && sensitivity > 0f)
            {
                int misconfigLeaks = Mathf.RoundToInt(sensitivity * 0.4f * earlyMult);
                for (int i = 0; i < misconfigLeaks; i++)
                {
                    spawnQueue.Add(Random.value < 0.5f ? exploit : dataCorruption);
                }
                if (misconfigLeaks > 0 && wave % 3 == 0)
                {
                    SetToast("⚠ Air-gapped infra with no Security Eng — misconfig leaks (+" + misconfigLeaks + "). Hire Security to seal the perimeter.");
                }
            }
            // CVEs start above 26% dependency rot. SEC scales them by 0.45, and covBuf[4] scales
            // them down to 0.6× as it reaches 3. For example, 76% rot, no SEC, zero sensitivity
            // and coverage gives 50/100 × 3.5 = 1.75, which rounds to 2. The count is capped at 5.
            if (depRot > 26f)
            {
                float patchFactor = HaveRole("SEC") ? 0.45f : 1f;
                patchFactor *= Mathf.Lerp(1f, 0.6f, Mathf.Clamp01(covBuf[4] / 3f));
                int cveCount = Mathf.Min(5, Mathf.RoundToInt((depRot - 26f) / 100f * 3.5f * (1f + DomainSensitivity()) * patchFactor * earlyMult));
                for (int i = 0; i < cveCount; i++)
                {
                    spawnQueue.Add(Random.value < 0.34f ? injection : Random.value < 0.5f ? exploit : dataCorruption);
                }
                if (cveCount > 0 && wave % 3 == 0)
                {
                    SetToast("⚠ Stale dependencies (" + Mathf.RoundToInt(depRot) + "% rot) — unpatched CVEs leaking into PROD (+" + cveCount + "). Invest in dependency hygiene (Infra/HW · Dependencies).");
                }
            }
        }

        // Resetting peakWave to -1 makes the peak fire once. A perfect storm adds 6 to the surge
        // and raises threat by 2, which feeds the threat loop in later waves because this wave's
        // loop has already run.
        peakHitThisWave = launched && wave == peakWave;
        if (peakHitThisWave)
        {
            int surge = peakSurge;
            bool perfectStorm = activeEvent != "";
            if (perfectStorm)
            {
                surge += 6;
                threat += 2;
            }
            for (int i = 0; i < surge; i++)
            {
                spawnQueue.Add(EnemyForCat(peakCat));
            }
            SetToast((perfectStorm ? "PERFECT STORM: " + peakName + " + " + activeEvent + "!" : peakName + " IS HERE!") + "  " + peakDesc);
            peakWave = -1;
        }

        // Sprint length is multiplied by NIGHT_FACTOR only on night waves when Is247 holds.
        sprintTimer = SPRINT_LEN * (Is247() && isNight ? NIGHT_FACTOR : 1f);
        int queued = spawnQueue.Count;
        // Spreads the queue over roughly 27.2 seconds. For example, 20 enemies gives a 1.36s
        // interval, and 100 enemies gives 0.272, which clamps up to 0.45. Tech debt then shortens
        // the interval by up to 30%; at 50 debt it is ×0.85.
        spawnInterval = queued > 0 ? Mathf.Clamp(27.2f / queued, 0.45f, 2.2f) : 1f;
        spawnInterval *= Mathf.Lerp(1f, 0.7f, techDebt / 100f);
        spawnTimer = 0.5f;
        phase = Phase.Spawning;
        Play(sndWave, 0.6f);
    }

    /// <summary>
    /// Returns 1.0 to 1.75, adding a fixed bonus for each demanding mission trait.
    /// </summary>
    private float ProjectAttackMult()
    {
        float mult = 1f;
        if (curMission.lowLatency)
        {
            mult += 0.2f;
        }
        if (curMission.regLaw != "")
        {
            mult += 0.2f;
        }
        if (curMission.aiActNeedsSecurity)
        {
            mult += 0.15f;
        }
        if (curMission.breachLimit == 0)
        {
            mult += 0.2f;
        }
        return mult;
    }

    /// <summary>
    /// Maps the mission tag to the category its extra enemies come from. Unlisted tags fall back to
    /// Logic.
    /// </summary>
    private PeakCategory ProjectHotCat()
    {
        switch (curMission.tag)
        {
            case "banking":
            case "crypto":
            case "health":
            case "government":
                return PeakCategory.Security;
            case "online casino":
            case "telco":
            case "streaming":
                return PeakCategory.Perf;
            case "e-shop":
            case "marketplace":
            case "social":
                return PeakCategory.Infra;
            case "AI SaaS":
                return PeakCategory.AI;
            case "airline":
            case "aerospace":
            case "space":
            case "military":
                return PeakCategory.Concurrency;
            default:
                return PeakCategory.Logic;
        }
    }

    private void ApplyProjectProfile()
    {
        float mult = ProjectAttackMult();
        // The 1.001 tolerance treats a plain mission (multiplier 1) as needing no extra enemies.
        if (mult <= 1.001f)
        {
            return;
        }
        // Proportional to the current queue. For example, 40 queued with a multiplier of 1.4 at
        // full earlyMult adds 16 hot-category enemies.
        int extra = Mathf.RoundToInt(spawnQueue.Count * (mult - 1f) * earlyMult);
        PeakCategory hot = ProjectHotCat();
        for (int i = 0; i < extra; i++)
        {
            spawnQueue.Add(EnemyForCat(hot));
        }
    }

    private void PruneByCoverage()
    {
        // Iterates backwards so RemoveAt never shifts an unvisited element.
        for (int i = spawnQueue.Count - 1; i >= 0; i--)
        {
            EnemyType type = spawnQueue[i];
            if (type.boss || type.investor)
            {
                continue;
            }
            float coverage = qaCov[(int)type.cat];
            // 100% coverage removes an enemy with 70% probability, and 50% coverage with 35%.
            // Bosses and investors are never removed.
            if (coverage > 0f && Random.value < coverage / 100f * 0.7f)
            {
                spawnQueue.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Picks a category weighted by how many in-progress tasks and deployed features carry an
    /// attack of it, since repeats appear multiple times in catBuf. catBuf is reused scratch space
    /// and is cleared on every call.
    /// </summary>
    private EnemyType InstabilityBug()
    {
        catBuf.Clear();
        foreach (DevTask task in activeTasks)
        {
            if (task.FeatureRef.attack != null)
            {
                catBuf.Add(task.FeatureRef.attack.cat);
            }
        }
        foreach (Feature feature in deployedFeatures)
        {
            if (feature.attack != null)
            {
                catBuf.Add(feature.attack.cat);
            }
        }
        // With no attack categories available, the result is a coin flip between nullRef and race.
        if (catBuf.Count == 0)
        {
            return Random.value < 0.5f ? nullRef : race;
        }
        return EnemyForCat(catBuf[Random.Range(0, catBuf.Count)]);
    }

    /// <summary>
    /// Each category maps to one or more concrete enemy types. Multi-type categories pick randomly,
    /// and unknown values fall back to nullRef.
    /// </summary>
    private EnemyType EnemyForCat(PeakCategory c)
    {
        switch (c)
        {
            case PeakCategory.Logic:
                return nullRef;
            case PeakCategory.Concurrency:
                return Random.value < 0.35f ? blinker : race;
            case PeakCategory.Perf:
                return Random.value < 0.5f ? infLoop : bottleneck;
            case PeakCategory.Infra:
                EnemyType[] infra = new EnemyType[] { latency, diskFull, ddos, configDrift };
                return infra[Random.Range(0, infra.Length)];
            case PeakCategory.Security:
                return Random.value < 0.5f ? exploit : injection;
            case PeakCategory.AI:
                EnemyType[] ai = new EnemyType[] { hallucination, promptInject, modelDrift };
                return ai[Random.Range(0, ai.Length)];
            case PeakCategory.Debt:
                EnemyType[] debt = new EnemyType[] { legacyCode, memLeak, dataLoss };
                return debt[Random.Range(0, debt.Length)];
            default:
                return nullRef;
        }
    }

    private EnemyType RareBug()
    {
        EnemyType[] rare = new EnemyType[] { heisenbug, deadlock, dataCorruption, legacyCode, blinker };
        return rare[Random.Range(0, rare.Length)];
    }

    private void AddContractAtk(Contract c, bool live)
    {
        if (c.attack == null)
        {
            return;
        }
        // Not-yet-live contracts send one fewer attacker, but at least one, even when attackN is
        // 0. In endless mode live contracts add wave/8; wave 17 gives +2.
        int count = live ? c.attackN : Mathf.Max(1, c.attackN - 1);
        if (live && endless)
        {
            count += wave / 8;
        }
        if (HaveRole(RoleForCat(c.attack.cat)))
        {
            // Staffing the matching role halves the count with integer division, so 5 becomes 2
            // and 1 becomes 0.
            count /= 2;
        }
        count = Mathf.RoundToInt(count * earlyMult);
        for (int i = 0; i < count; i++)
        {
            spawnQueue.Add(c.attack);
        }
    }

    private void AddFeatAtk(Feature f, bool deployed)
    {
        if (f == null || f.attack == null)
        {
            return;
        }
        // Same counting as contracts: in-progress features send attackN - 1, minimum 1.
        int count = deployed ? f.attackN : Mathf.Max(1, f.attackN - 1);
        if (HaveRole(RoleForCat(f.attack.cat)))
        {
            count /= 2;
        }
        if (codeQuality > 0f)
        {
            // Code quality scales the count by 1 - codeQuality. For example, 4 attackers with 0.3
            // quality gives 2.8, which rounds to 3.
            count = Mathf.RoundToInt(count * (1f - codeQuality));
        }
        count = Mathf.RoundToInt(count * earlyMult);
        for (int i = 0; i < count; i++)
        {
            spawnQueue.Add(f.attack);
        }
    }

    /// <summary>
    /// Endless mode draws attacks from contracts, active and live. Otherwise it draws from tasks in
    /// progress and deployed features. The two sources are never mixed.
    /// </summary>
    private void AddFeatureAttacks()
    {
        if (endless)
        {
            foreach (Contract contract in activeContracts)
            {
                AddContractAtk(contract, false);
            }
            foreach (Contract contract in liveContracts)
            {
                AddContractAtk(contract, true);
            }
            return;
        }
        foreach (DevTask task in activeTasks)
        {
            AddFeatAtk(task.FeatureRef, false);
        }
        foreach (Feature feature in deployedFeatures)
        {
            AddFeatAtk(feature, true);
        }
    }

    private void SpawnEnemy(EnemyType t)
    {
        // HP grows 16% per wave, up to 80% more from tech debt, times the mission multiplier. For
        // example, wave 6 at 50 debt with hpMult 1.2 gives 1.8 × 1.4 × 1.2 = 3.024.
        float hpScale = (1f + 0.16f * (wave - 1)) * (1f + techDebt / 100f * 0.8f) * curMission.hpMult;
        int pathCount = Mathf.Min(routes.Count, ActivePaths());
        // Round-robins over the usable paths through spawnPathRot. With a single path it always
        // uses 0 and does not advance the counter.
        int pathIdx = pathCount > 1 ? spawnPathRot++ % pathCount : 0;
        Enemy enemy = new Enemy
        {
            kind = t,
            maxHp = t.hp * hpScale,
            hp = t.hp * hpScale,
            dist = 0f,
            pathIdx = pathIdx,
            pos = PointAlongIdx(pathIdx, 0f)
        };
        // Bosses and investors are never shielded. Security bugs are shielded 80% of the time
        // without SEC, and logic bugs 50% of the time without QA.
        if (!t.boss && !t.investor)
        {
            if (t.cat == PeakCategory.Security && !HaveRole("SEC") && Random.value < 0.8f)
            {
                enemy.shielded = true;
            }
            else if (t.cat == PeakCategory.Logic && !HaveRole("QA") && Random.value < 0.5f)
            {
                enemy.shielded = true;
            }
        }
        enemies.Add(enemy);
    }

    private bool BugHardened(Enemy e)
    {
        // A shield only hardens the bug while the role matching its category is unstaffed. Hiring
        // that role later removes the effect for bugs already on the field.
        return e.shielded && !HaveRole(RoleForCat(e.kind.cat));
    }

    /// <summary>
    /// Debt changes per second of dt. For example, 2 vibe coders on the project, 1 vibe-coder tower
    /// and 1 senior, with no DBA or role weight, give 0.32 + 0.22 - 0.1 = 0.44 × debtMult per
    /// second. The result is clamped to 0–100, and maxTechDebt records the highest whole value
    /// reached.
    /// </summary>
    private void AccrueTechDebt(float dt)
    {
        int vibeCoders = 0;
        int dbAdmins = 0;
        int seniors = 0;
        foreach (Tower tower in towers)
        {
            if (tower.Kind == vibeCoder)
            {
                vibeCoders++;
            }
            // Database admins are matched by display name, so a renamed kind would stop lowering
            // the rate.
            if (tower.Kind.name == "Database Admin")
            {
                dbAdmins++;
            }
            if (tower.level >= 2)
            {
                seniors++;
            }
        }
        float rate = 0.16f * vibeCodersOnProject + 0.22f * vibeCoders - 0.4f * dbAdmins - 0.1f * seniors - 0.12f * RoleWeight("DO") - 0.14f * RoleWeight("ARC");
        techDebt = Mathf.Clamp(techDebt + rate * debtMult * dt, 0f, 100f);
        if ((int)techDebt > maxTechDebt)
        {
            maxTechDebt = (int)techDebt;
        }
    }

    private void InitPersona(Tower t)
    {
        if (t.isAgent)
        {
            return;
        }
        bool usesCompute = t.Kind.computeNeed > 0;
        float roll = Random.value;
        if (usesCompute)
        {
            t.aiPersona = roll < 0.2f ? 2 : roll < 0.48f ? 1 : roll < 0.62f ? 3 : 0;
        }
        else
        {
            t.aiPersona = roll < 0.22f ? 3 : 0;
        }
        // 60% want a random benefit index; -1 means no want.
        t.wantBenefit = Random.value < 0.6f ? Random.Range(0, BenefitName.Length) : -1;
        t.prefersHandsOn = Random.value < 0.3f;
        t.gritty = Random.value < 0.35f;
        if (HiringGamble())
        {
            float skillRoll = Random.value;
            // Hidden skill: 8% of hires fall in 0.74–0.86, 84% land near 1 (Gaussian, clamped
            // 0.92–1.12), and 8% fall in 1.12–1.28.
            t.trueSkillMul = skillRoll < 0.08f ? Random.Range(0.74f, 0.86f) : skillRoll < 0.92f ? Mathf.Clamp(1f + Gauss() * 0.06f, 0.92f, 1.12f) : Random.Range(1.12f, 1.28f);
            t.familiar = 0.7f;
            t.probation = 3;
        }
        // Every human already on the team loses 3 mood, floored at 1, and agents are skipped.
        if (towers != null)
        {
            foreach (Tower tower in towers)
            {
                if (!tower.isAgent)
                {
                    tower.mood = Mathf.Max(1f, tower.mood - 3f);
                }
            }
        }
    }

    /// <summary>
    /// Teaches at most one course per call, returning on the first match. Mentors need mood of at
    /// least 82, availability, and either a course or level 2+. A same-badge mentor can only pass
    /// on courses they hold, by the same bit index. A level 2+ mentor can teach any missing course
    /// from a mentee of another badge.
    /// </summary>
    private void TryMentoring()
    {
        bool Avail(Tower x)
        {
            return !x.isAgent && x.hireLeft <= 0f && !x.onVacation && x.sickSprints == 0 && x.trainLeft <= 0f;
        }

        if (towers == null)
        {
            return;
        }
        foreach (Tower mentor in towers)
        {
            if (!Avail(mentor) || mentor.mood < 82f)
            {
                continue;
            }
            if (CourseCount(mentor.coursesMask) <= 0 && mentor.level < 2)
            {
                continue;
            }
            foreach (Tower mentee in towers)
            {
                if (mentee == mentor || !Avail(mentee))
                {
                    continue;
                }
                bool sameBadge = mentor.Kind.badge == mentee.Kind.badge;
                if (!sameBadge && mentor.level < 2)
                {
                    continue;
                }
                int courseCount = CourseCatalog(mentee.Kind.badge).Length;
                for (int course = 0; course < courseCount; course++)
                {
                    if ((mentee.coursesMask & (1 << course)) != 0)
                    {
                        continue;
                    }
                    if (sameBadge && (mentor.coursesMask & (1 << course)) == 0)
                    {
                        continue;
                    }
                    mentee.coursesMask |= 1 << course;
                    SetToast("MENTORING: " + mentor.Kind.name + " taught " + mentee.Kind.name + " \"" + CourseCatalog(mentee.Kind.badge)[course].name + "\" — learned for FREE (happy team mentors each other).");
                    return;
                }
            }
        }
    }

    private bool TowerHasAI(Tower t)
    {
        return t.aiEnabled;
    }

    private bool WantBenefitMet(Tower t)
    {
        // A member with no wanted benefit (-1) always counts as satisfied. Otherwise the wanted
        // index is tested as a bit in benefitsMask.
        return t.wantBenefit < 0 || (benefitsMask & (1 << t.wantBenefit)) != 0;
    }

    /// <summary>
    /// Higher values mean more discontent; PersonaUnhappy and WantLine flag anything above 0.12.
    /// For example, an AI-native member without AI (+0.5) with an unmet benefit (+0.1) who has
    /// waited 2 sprints to be promoted (+0.14) totals 0.74. Loves AI without AI alone gives 0.08,
    /// which stays under the flag.
    /// </summary>
    private float PersonaMoodDelta(Tower t)
    {
        float delta = 0f;
        bool hasAI = TowerHasAI(t);
        if (t.aiPersona == 2)
        {
            delta += hasAI ? -0.15f : 0.5f;
        }
        else if (t.aiPersona == 1)
        {
            delta += hasAI ? -0.12f : 0.08f;
        }
        else if (t.aiPersona == 3)
        {
            delta += hasAI ? 0.35f : -0.05f;
        }
        if (t.wantBenefit >= 0)
        {
            delta += WantBenefitMet(t) ? -0.12f : 0.1f;
        }
        if (ReadyToPromote(t))
        {
            delta += 0.08f + t.promoteWaitSprints * 0.03f;
        }
        return delta;
    }

    private static string AiPersonaName(int p)
    {
        switch (p)
        {
            case 1:
                return "Loves AI";
            case 2:
                return "AI-native";
            case 3:
                return "AI-skeptic";
            default:
                return "Pragmatist";
        }
    }

    private string PersonaLine(Tower t)
    {
        string line = AiPersonaName(t.aiPersona);
        bool hasAI = TowerHasAI(t);
        if (t.aiPersona == 2 && !hasAI)
        {
            line += " · NEEDS AI access!";
        }
        else if (t.aiPersona == 3 && hasAI)
        {
            line += " · forced onto AI :(";
        }
        else if (t.aiPersona == 1 && hasAI)
        {
            line += " · happy with AI";
        }
        if (t.wantBenefit >= 0)
        {
            line = line + "  ·  wants " + BenefitName[t.wantBenefit] + (WantBenefitMet(t) ? " (ok)" : " (!)");
        }
        if (ReadyToPromote(t))
        {
            line = line + "  ·  WANTS PROMOTION" + (t.promoteWaitSprints >= 2 ? " (eyeing the door!)" : "!");
        }
        if (t.prefersHandsOn)
        {
            line += "  ·  hands-on (dislikes training)";
        }
        return line;
    }

    private bool PersonaUnhappy(Tower t)
    {
        // Unhappiness is only reported once a 1:1 has revealed the persona, and never for agents
        // or staff still onboarding.
        return !t.isAgent && t.hireLeft <= 0f && t.metOneOnOne && PersonaMoodDelta(t) > 0.12f;
    }

    /// <summary>
    /// Checks status in priority order and returns the first match, with the colour set through the
    /// ref parameter. Onboarding outranks leave, vacation, sickness and agent status, and wants
    /// stay hidden until a 1:1.
    /// </summary>
    private string WantLine(Tower t, ref Color c)
    {
        if (t.hireLeft > 0f)
        {
            c = new Color(1f, 0.9f, 0.6f);
            return "Onboarding — joins soon (can still equip).";
        }
        if (t.leaveSprints > 0 || t.leaveNotice > 0)
        {
            c = new Color(0.75f, 0.85f, 1f);
            return "Parental leave — offline, can't be let go.";
        }
        if (t.onVacation)
        {
            c = new Color(0.55f, 0.9f, 1f);
            return "On vacation — morale recovering.";
        }
        if (t.sickSprints > 0)
        {
            c = new Color(0.95f, 0.7f, 0.5f);
            return "Out sick this sprint — offline.";
        }
        if (t.isAgent)
        {
            c = new Color(0.6f, 0.85f, 0.95f);
            return "AI agent — no morale, no requests.";
        }
        if (!t.metOneOnOne)
        {
            c = new Color(0.6f, 0.85f, 1f);
            return "Wants: unknown — run a 1:1 (blue ? above) to reveal." + (ReadyToPromote(t) ? "  Also ready to promote (green ^)." : "");
        }
        bool unhappy = PersonaMoodDelta(t) > 0.12f;
        c = unhappy ? new Color(1f, 0.78f, 0.4f) : new Color(0.78f, 0.9f, 1f);
        string line = "Wants: " + PersonaLine(t);
        // The hardware hint appears only for members with base hardware on missions with hpMult of
        // at least 1.2.
        if (t.hwLevel == 0 && curMission != null && curMission.hpMult >= 1.2f)
        {
            line += "  ·  better HW (amber v)";
        }
        return line;
    }
}
