/*
 * Runs the agency side of the tower-defense game. It covers buying staff, tokens and area
 * licences, generating and signing client contracts, change requests, internal and startup
 * projects, and delivery with SLA income. It also holds the tower stat formulas (damage, range,
 * rate, wages, costs) and the grid-to-screen layout math. Contracts move from contractBoard to
 * activeContracts when signed. On delivery they may join liveContracts, and they leave
 * activeContracts a few seconds later. Money, popularity, tower mood and agencyLevel are shared
 * state that almost every method here reads or adjusts.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class VibeTowerDefense : MonoBehaviour {

    /// <summary>
    /// Both hires take the Dom-scaled price only when it is affordable; otherwise nothing changes
    /// and no toast shows.
    /// </summary>
    void HireNight() { if (money >= Dom(80)) { money -= Dom(80); nightShift++; SetToast("Hired night-shift / follow-the-sun coverage"); } }
    void HireOutsource() { if (money >= Dom(90)) { money -= Dom(90); outsourceTeam++; SetToast("Hired outsourcing — occasionally clears bugs"); } }

    void BuyTokens() { if (money >= Dom(80)) { money -= Dom(80); tokens += 500; SetToast("Bought 500 AI tokens"); } }


    /// <summary>
    /// Multiplier by mission tag: regulated or large-industry tags give 2.3, SaaS and marketplace
    /// 1.4, and any other tag, including an unknown one, 0.6.
    /// </summary>
    float SalesFactor() {
        // industry & size pay: a bank/health contract closes bigger than a vanity niche
        switch (curMission.tag) {
            case "banking": case "government": case "health": case "telco": case "AI SaaS": case "aerospace": return 2.3f;
            case "SaaS": case "marketplace": return 1.4f;
            default: return 0.6f;
        }
    }

    // Places a free tower of the named type on the first open starter cell
    void PlaceFreeTower(string name) {
        // The loop does not break, so if several types share the name, the last match is used.
        TowerType tt = null; foreach (var x in towerTypes) if (x.name == name) tt = x;
        if (tt == null) return;
        // Cells are tried in this order; if all four are on the path or taken, no tower is placed.
        var cands = new Vector2Int[] { new Vector2Int(5, 2), new Vector2Int(7, 2), new Vector2Int(9, 2), new Vector2Int(5, 8) };
        foreach (var c in cands) {
            if (!pathSet.Contains(c) && !occupied.Contains(c)) {
                // AI starts switched on only when the type is the vibe-coder type.
                var tw = new Tower { Kind = tt, cell = c, pos = CellCenter(c), level = 0, invested = 0, mood = 100f, hireTime = 0f, hireLeft = 0f, aiEnabled = tt == vibeCoder };
                InitPersona(tw); towers.Add(tw); occupied.Add(c); return;
            }
        }
    }

    /// <summary>
    /// curMission and strategyChoice are set before ResetGame so the reset sees the chosen mission.
    /// </summary>
    void StartMission(int strat) { endless = false; curMission = missions[selMission]; strategyChoice = strat; ResetGame(); app = AppState.Playing; }

    void StartEndless(int strat) {
        endless = true; curMission = endlessMission;
        // These fields must be cleared before ResetGame, because ApplyAgencyPressures writes them
        // as agencyLevel rises during a run.
        endlessMission.lowLatency = false; endlessMission.regLaw = ""; endlessMission.aiActNeedsSecurity = false; endlessMission.breachLimit = 999; endlessMission.penaltyPerLeak = 4;   // reset stale agency state from a previous run
        strategyChoice = strat; ResetGame();
        launched = true;
        // The board is rebuilt from empty, so a new run opens with exactly LeadCount() leads.
        contractBoard.Clear(); activeContracts.Clear(); liveContracts.Clear(); contractsDone = 0; contractSeq = 0;
        RefillContractBoard();
        backlogOpen = false; boardScroll = Vector2.zero; app = AppState.Playing;
    }

    /// <summary>
    /// Grows with the square of agencyLevel, scaled by popularity: level 1 at popularity 20 costs
    /// 300 × 1 × 1.0 = 300, and level 2 at the same popularity costs 1200.
    /// </summary>
    int LicenseCost() { return Mathf.RoundToInt(300f * agencyLevel * agencyLevel * (0.9f + popularity / 200f)); }
    bool CanBuyLicense() { return endless && agencyLevel < 4; }

    // Higher agency levels bring real-time (latency) and regulated/enterprise clients
    void ApplyAgencyPressures() {
        // Only endless runs change mission rules with agency level.
        if (!endless || curMission == null) return;
        curMission.lowLatency = agencyLevel >= 2;
        if (agencyLevel >= 3) {
            curMission.regLaw = "GDPR / Enterprise"; curMission.aiActNeedsSecurity = true;
            // Level 4 allows 5 breaches before failure and level 3 allows 8.
            curMission.breachLimit = agencyLevel >= 4 ? 5 : 8; curMission.penaltyPerLeak = 12;
            return;
        }
        // Below level 3 the regulated rules are removed, with 999 acting as a breach limit that is
        // not reached in practice; penaltyPerLeak is left unchanged.
        curMission.regLaw = ""; curMission.aiActNeedsSecurity = false; curMission.breachLimit = 999;
    }

    void BuyLicense() {
        // The cost is read again after the check, before agencyLevel changes, so both reads give
        // the same price.
        if (!CanBuyLicense() || money < LicenseCost()) return;
        money -= LicenseCost(); agencyLevel++; wageWant += 0.12f;
        ApplyAgencyPressures();
        SetToast("Licensed a new area (Lvl " + agencyLevel + ") — bigger contracts + a NEW front" + (agencyLevel >= 2 ? " + real-time SLA clients (latency: invest in Cloud/Edge)" : "") + (agencyLevel >= 3 ? " + regulated/enterprise clients (need Legal + cert or you breach)" : "") + ". Market salaries rising.");
    }

    void BuyTopLicense() {
        int total = 0;
        // Adds up each remaining level's price with a 15% surcharge. For example, from level 2 at
        // popularity 20: 300 × 4 × 1.0 × 1.15 = 1380 plus 300 × 9 × 1.15 = 3105, for 4485 in
        // total.
        for (int l = agencyLevel; l < 4; l++) total += Mathf.RoundToInt(300f * l * l * (0.9f + popularity / 200f) * 1.15f);
        if (!endless || agencyLevel >= 4 || money < total) return;
        // wageWant rises by 0.36, three times the single-licence step of 0.12.
        money -= total; agencyLevel = 4; wageWant += 0.36f;
        ApplyAgencyPressures();
        SetToast("WENT ENTERPRISE — all 4 fronts, real-time SLAs AND regulated clients at once. Huge contracts, but without capital, Legal/cert AND Edge this WILL ruin you.");
    }

    /// <summary>
    /// Once wagePaid matches wageWant, further calls do nothing. Agents get no mood boost, and the
    /// higher wagePaid raises TowerWage for the rest of the run.
    /// </summary>
    void GiveRaises() { if (!endless || wagePaid >= wageWant) { return; } wagePaid = wageWant; foreach (var tw in towers) { if (!tw.isAgent) tw.mood = Mathf.Min(100f, tw.mood + 6f); } SetToast("Gave the team raises to match the market — morale steadies, but payroll is permanently higher now."); }

    /// <summary>
    /// One lead plus one per 30 popularity, capped at 4: popularity 0 gives 1, 45 gives 2 and 95
    /// gives 4.
    /// </summary>
    int LeadCount() { return Mathf.Clamp(1 + Mathf.FloorToInt(popularity / 30f), 1, 4); }

    /// <summary>
    /// Tops up with new contracts or trims from the end until the board holds exactly LeadCount()
    /// entries.
    /// </summary>
    void RefillContractBoard() { int target = LeadCount(); while (contractBoard.Count < target) contractBoard.Add(GenContract()); while (contractBoard.Count > target) contractBoard.RemoveAt(contractBoard.Count - 1); }

    Contract GenContract() {
        contractSeq++;
        // Example: agencyLevel 2 with 9 contracts done gives lvl 2 + 2 = 4.
        int lvl = agencyLevel + contractsDone / 4;   // bigger/riskier as you grow
        PeakCategory[] cats = { PeakCategory.Logic, PeakCategory.Concurrency, PeakCategory.Perf, PeakCategory.Infra, PeakCategory.Security, PeakCategory.AI };
        PeakCategory ac = cats[Random.Range(0, cats.Length)];
        Contract d = new Contract();

        // Random.Range with ints excludes the maximum, so the extra term is 0 or 1. At lvl 4 that
        // gives 1 + 2 + 0..1, which is 3 or 4 tasks.
        int nTasks = Mathf.Clamp(1 + lvl / 2 + Random.Range(0, 2), 2, 4);
        // A copy is used so each task definition is drawn at most once per contract; def[0] is the
        // task name and def[1] the required role.
        List<string[]> defs = new List<string[]>(CTaskDefs);
        float totalEffort = 0f;
        for (int i = 0; i < nTasks && defs.Count > 0; i++) {
            string[] def = defs[Random.Range(0, defs.Count)]; defs.Remove(def);
            // Base effort is 9 to 15, plus 4 per level.
            float eff = Random.Range(9, 16) + lvl * 4;
            d.tasks.Add(new CTask { name = def[0], requires = def[1], effort = eff, progress = 0f });
            totalEffort += eff;
        }

        // Example: total effort 40, lvl 2, popularity 50 gives (240 + 120) × 0.9..1.3 × 1.1, which
        // is about 356 to 515.
        int reward = Mathf.RoundToInt((totalEffort * 6f + lvl * 60f) * Random.Range(0.9f, 1.3f) * (0.8f + popularity / 100f * 0.6f));
        d.name = new string[] { "CRM", "Mobile App", "Web Portal", "Payment API", "Dashboard", "Booking System", "Chatbot", "Data Pipeline", "Storefront", "Internal Tool" }[Random.Range(0, 10)] + " #" + contractSeq; d.client = ClientNames[Random.Range(0, ClientNames.Length)];
        d.reward = reward; d.penalty = Mathf.RoundToInt(reward * 0.4f); d.effort = totalEffort; d.progress = 0f;
        d.deadline = 6 + lvl * 2 + Random.Range(0, 3);
        // Resources ("where can the team do the project") — appropriate to size; biggest clients need real iron
        d.cpuNeed = Mathf.Clamp(1 + lvl / 2 + Random.Range(0, 2), 1, 16);
        // RAM and server needs scale with CPU need, at 16 and 18 per CPU.
        d.ramNeed = d.cpuNeed * 16;
        d.serverNeed = d.cpuNeed * 18;
        d.attack = EnemyForCat(ac); d.attackN = 1 + lvl / 2;
        d.sla = false; d.slaRevenue = Mathf.RoundToInt(reward * 0.18f);
        // Certified agencies can land (and must survive) classified/enterprise work — bank-style builds with ZERO-DAY attacks
        if (certified && agencyLevel >= 3 && contractsDone >= 6 && Random.value < 0.4f) {
            d.client = GovClients[Random.Range(0, GovClients.Length)]; d.name = "CLASSIFIED #" + contractSeq;
            // The penalty is taken from the already-boosted reward, so it ends up at 0.8 × 2.7 of
            // the base reward.
            d.reward = Mathf.RoundToInt(d.reward * 2.7f); d.penalty = Mathf.RoundToInt(d.reward * 0.8f);
            // RAM and server needs are recalculated from the raised CPU need.
            d.cpuNeed = Mathf.Clamp(d.cpuNeed + 3, 1, 16); d.ramNeed = d.cpuNeed * 16; d.serverNeed = d.cpuNeed * 18;
            d.attack = exploit; d.attackN += 2; d.deadline += 1; d.slaRevenue = Mathf.RoundToInt(d.reward * 0.14f);
        }
        return d;
    }

    /// <summary>
    /// Done only when every task reaches its effort; a contract with no tasks counts as done.
    /// </summary>
    bool ContractDone(Contract c) { foreach (var t in c.tasks) { if (t.progress < t.effort) return false; } return true; }

    // ---- Change requests (sprint disruption mechanic) ---------------------
    void TriggerChangeRequest() {
        var pool = new List<Contract>();
        // Startup products are excluded, so only client or internal contracts receive change
        // requests.
        foreach (var c in activeContracts) if (!c.isStartup) pool.Add(c);
        foreach (var c in liveContracts) if (!c.isStartup) pool.Add(c);
        if (pool.Count == 0) return;
        crContract = pool[Random.Range(0, pool.Count)];
        // This size level grows every 3 finished contracts, unlike the per-4 step in GenContract.
        int lvl = 1 + contractsDone / 3;
        string[] def = CTaskDefs[Random.Range(0, CTaskDefs.Length)];
        crNewTask = new CTask { name = "CR: " + def[0], requires = def[1], effort = Random.Range(8, 16) + lvl * 3, progress = 0f };
        // The request waits in crContract and crNewTask until AcceptChange or DeclineChange clears
        // them.
        crTimer = 12f;
        SetToast("CHANGE REQUEST from " + crContract.client + " — they want \"" + def[0] + "\" added NOW!");
    }

    void AcceptChange() {
        if (crContract == null) return;
        // Adding the task also raises the contract's total effort, so ContractFrac and
        // ContractDone include the new work.
        crContract.tasks.Add(crNewTask); crContract.effort += crNewTask.effort;
        // Pays 4 per effort point; for example, a 20-effort request adds 80 to the reward.
        crContract.reward += Mathf.RoundToInt(crNewTask.effort * 4f); crContract.deadline += 1;
        popularity = Mathf.Min(100f, popularity + 3f);            // client content = reputation
        foreach (var t in towers) t.mood = Mathf.Max(1f, t.mood - 7f);   // crunch -> team morale drop
        SetToast("Squeezed it into the sprint (+$" + Mathf.RoundToInt(crNewTask.effort * 4f) + ", +1 sprint deadline) — team grumbles (crunch).");
        crContract = null; crNewTask = null;
    }

    void DeclineChange() {
        if (crContract == null) return;
        // Declining lowers popularity by 5, floored at 0, in exchange for a small morale gain.
        popularity = Mathf.Max(0f, popularity - 5f);
        foreach (var t in towers) t.mood = Mathf.Min(100f, t.mood + 2f);
        SetToast("Declined the change request — " + crContract.client + " is annoyed (popularity drops).");
        crContract = null; crNewTask = null;
    }
    /// <summary>
    /// Sums task progress against the stored total effort and clamps to 0..1; zero effort gives 0
    /// instead of dividing by zero.
    /// </summary>
    float ContractFrac(Contract c) { if (c.effort <= 0) return 0; float p = 0f; foreach (var t in c.tasks) p += t.progress; return Mathf.Clamp01(p / c.effort); }

    void AcceptContract(Contract c) {
        contractBoard.Remove(c);
        // The new priority comes from NextPrio, which also orders internal and startup work.
        c.prio = NextPrio();
        activeContracts.Add(c);
        // Mood never drops below 1 here.
        foreach (var t in towers) t.mood = Mathf.Max(1f, t.mood - 2f);   // taking a project = overtime this sprint
        SetToast("Signed " + c.name + " for " + c.client + " — $" + c.reward + " on delivery, deadline " + c.deadline + " sprints.");
    }

    void ProcessDeliveries(float dt) {
        // Iterating backwards keeps the indexes valid when RemoveAt drops a finished entry.
        for (int i = activeContracts.Count - 1; i >= 0; i--) {
            var c = activeContracts[i];
            if (!c.deployed) {
                if (ContractDone(c)) {
                    if (CanDeploy(c)) DeliverContract(c);
                    else if (!c.blockedNotified) {
                        // The flag limits this toast to one per completion; it resets below if
                        // progress falls short again.
                        SetToast("\"" + c.name + "\" is DONE (100%) but can't ship — " + DeployBlock(c) + ". Buy it in Server/Infra (works mid-sprint too).");
                        c.blockedNotified = true;
                    }
                }
                else c.blockedNotified = false;
            }
            // A contract delivered earlier in this same pass starts its 3-second countdown here.
            if (c.deployed) {
                c.deliveredTimer -= dt;
                if (c.deliveredTimer <= 0) activeContracts.RemoveAt(i);   // app is now LIVE in liveContracts
            }
        }
    }

    void DeliverContract(Contract c) {
        // The timer keeps the entry in activeContracts for 3 more seconds, which ProcessDeliveries
        // counts down.
        c.deployed = true; c.deliveredTimer = 3f;
        // Internal refactor / documentation (not a client item)
        if (c.internalEffect != "") {
            // "qual:N" applies practice N. "debt" pays down tech debt. Any other non-empty effect
            // marks documentation as owned.
            if (c.internalEffect.StartsWith("qual:")) { int p; if (int.TryParse(c.internalEffect.Substring(5), out p)) ApplyPractice(p); }
            else if (c.internalEffect == "debt") { techDebt = Mathf.Max(0f, techDebt - 35f); stability = Mathf.Min(100f, stability + 8f); SetToast("Refactor done — tech-debt paid down, app hardened."); }
            else { docsOwned = true; SetToast("Documentation written — knowledge stays even if a dev is poached."); }
            // Internal work ends here and adds nothing to contractsDone, deployedApps or
            // popularity.
            return;
        }
        contractsDone++; deployedApps++;
        popularity = Mathf.Min(100f, popularity + 4f);

        if (c.isStartup) {
            // investors fund you after you've deployed + pitched a product (boosted by popularity)
            float chance = Mathf.Clamp01(0.2f + popularity / 100f * 0.45f + (leaksThisWave == 0 ? 0.15f : 0f));
            // The startup goes live whether or not investors fund it.
            c.sla = true; liveContracts.Add(c);   // product is running
            if (Random.value < chance) {
                // Example: 5 contracts done and popularity 60 gives 400 + 200 + 240 = 840.
                int funding = 400 + contractsDone * 40 + Mathf.RoundToInt(popularity * 4f);
                money += funding; lastRevenue += funding; popularity = Mathf.Min(100f, popularity + 15f);
                c.slaRevenue = Mathf.RoundToInt(c.slaRevenue * 1.8f);
                SetToast("INVESTORS FUNDED YOUR STARTUP! +$" + funding + " seed round — now earns +$" + c.slaRevenue + "/sprint.");
                return;
            }
            SetToast("No VC this round, but your product LAUNCHED — +$" + c.slaRevenue + "/sprint. Grow & pitch again.");
            return;
        }
        money += c.reward; lastRevenue += c.reward;
        // chance a happy client signs an SLA (clean sprint and reputation help)
        float slaChance = 0.55f + (leaksThisWave == 0 ? 0.2f : 0f) + popularity / 100f * 0.25f;
        if (Random.value < Mathf.Clamp01(slaChance)) {
            c.sla = true; liveContracts.Add(c);   // earns ongoing SLA revenue once the app is deployed AND used
            SetToast("Delivered & deployed " + c.name + "! +$" + c.reward + " — happy client signs SLA: +$" + c.slaRevenue + "/sprint");
            return;
        }
        SetToast("Delivered & deployed " + c.name + " to " + c.client + "! +$" + c.reward + " — it's now earning " + PopShort() + ".");
    }

    bool HasStartup() { foreach (var c in activeContracts) if (c.isStartup) return true; foreach (var c in liveContracts) if (c.isStartup) return true; return false; }

    /// <summary>
    /// Only activeContracts are checked, so once an internal job drops off that list another of the
    /// same kind can start.
    /// </summary>
    bool HasInternal(string eff) { foreach (var c in activeContracts) { if (c.internalEffect == eff) return true; } return false; }

    void StartInternal(string eff) {
        int lvl = 1 + contractsDone / 3;
        // A deadline of 999 and zero reward, penalty and server need keep internal work out of the
        // normal client rules.
        Contract c = new Contract { name = eff == "debt" ? "REFACTOR (pay tech-debt)" : "DOCUMENTATION", client = "internal", internalEffect = eff, reward = 0, penalty = 0, slaRevenue = 0, deadline = 999, serverNeed = 0, attack = null, attackN = 0, sla = false };
        if (eff == "debt") { c.tasks.Add(new CTask{ name = "Refactor & clean up", requires = "", effort = 24 + lvl * 6 }); c.tasks.Add(new CTask{ name = "Pay down debt", requires = "DBA", effort = 18 + lvl * 5 }); }
        else { c.tasks.Add(new CTask{ name = "Write docs", requires = "AN", effort = 20 + lvl * 5 }); c.tasks.Add(new CTask{ name = "Architecture notes", requires = "ARC", effort = 16 + lvl * 4 }); }
        // Effort is summed from the tasks just added, which ContractFrac needs as its denominator.
        foreach (var t in c.tasks) c.effort += t.effort;
        c.prio = NextPrio();
        activeContracts.Add(c);
        SetToast(eff == "debt" ? "Refactor scheduled — devs will pay down tech-debt this sprint." : "Documentation task added — needs Analyst & Architect.");
    }

    // A contract derived from your own product — "earns beyond client contracts": a plan lets you also pitch your own product to investors
    void StartStartup() {
        // Example: 6 contracts done gives lvl 3, which means 60 SLA revenue per sprint, 165
        // effort, 3 CPU, 48 RAM, 54 server and 2 attackers.
        int lvl = 1 + contractsDone / 3;
        PeakCategory[] cats = { PeakCategory.AI, PeakCategory.Perf, PeakCategory.Logic, PeakCategory.Security }; PeakCategory ac = cats[Random.Range(0, cats.Length)];
        activeContracts.Add(new Contract { name = "OWN STARTUP", client = "your product", isStartup = true, reward = 0, penalty = 0, slaRevenue = 30 + lvl * 10, effort = 90 + lvl * 25, progress = 0f, deadline = 999, cpuNeed = 2 + lvl / 2, ramNeed = (2 + lvl / 2) * 16, serverNeed = (2 + lvl / 2) * 18, attack = EnemyForCat(ac), attackN = 1 + lvl / 2, sla = false, prio = NextPrio() });
        foreach (var t in towers) t.mood = Mathf.Min(100f, t.mood + 6f);   // building your own product = passion
        SetToast("R&D started: your own product! No client — ship it, then pitch investors. Pulls dev capacity off contracts.");
    }


    void PlaceStarterVibeCoder() {
        if (towerTypes == null) return;
        // strategyChoice is clamped to a valid index; a strategy whose name contains "Move fast"
        // gets the vibe coder with AI on.
        bool aggressive = strats[Mathf.Clamp(strategyChoice, 0, strats.Length - 1)].name.Contains("Move fast");
        TowerType tt = aggressive ? vibeCoder : null;
        // Otherwise the last tower type badged FSE is used, with AI off; if there is none, nothing
        // is placed.
        if (!aggressive) { foreach (var t in towerTypes) if (t.badge == "FSE") tt = t; }
        if (tt == null) return;
        var c = new Vector2Int(3, 2);
        // The starter seat is skipped if cell (3,2) is on the path or already taken.
        if (pathSet.Contains(c) || occupied.Contains(c)) return;
        var tw = new Tower { Kind = tt, cell = c, pos = CellCenter(c), Cooldown = 0f, level = 0, invested = 0, mood = 100f, aiEnabled = aggressive };
        InitPersona(tw); towers.Add(tw); occupied.Add(c);
    }

    float TDamage(Tower t) {
        // damage = BASE_FIREPOWER × tower base × promotion level × training × prompt level × courses × (AI model × reasoning while AI is on)
        return BASE_FIREPOWER * t.Kind.damage * LvlDmg[t.level] * (1f + 0.25f * t.trained) * (1f + 0.2f * t.promptLevel) * (1f + 0.08f * CourseCount(t.coursesMask)) * (t.aiEnabled ? ModelPower[aiModel] * ReasonPower[aiReason] : 1f);
    }
    float CatBonus(Tower tw, Enemy e) {
        int lv = CatLevel(tw, e.kind.cat);
        // With no level in the enemy's category the multiplier is neutral.
        if (lv <= 0) return 1f;
        return 1f + COURSE_CAT_BONUS * lv;
    }
    float RoleDmgMult(Tower tw, Enemy e) {
        // Bosses and investors ignore role matchups.
        if (e.kind.boss || e.kind.investor) return 1f;
        var c = e.kind.cat; string role = RoleForCat(c);
        // specialist on their own bug category
        if (tw.Kind.badge == role || tw.specialty == role) return MX_SPECIALIST;
        // Programmers google/copy for security — they're weak at it (real-world CWE data)
        if (c == PeakCategory.Security || c == PeakCategory.AI) return tw.Kind.badge == "VIBE" ? MX_VIBE_EXPERT : MX_EXPERTONLY;
        if (c == PeakCategory.Concurrency || c == PeakCategory.Perf || c == PeakCategory.Infra) return MX_OFFROLE;
        return 1f;   // someone else's bug: passable with enough firepower
    }
    float TRange(Tower t) {
        // Range grows with promotion level and adds a flat step for each hardware level.
        return t.Kind.range * LvlRange[t.level] + HW_RANGE_STEP * t.hwLevel;
    }
    float TRate(Tower t) {
        // swLevel is clamped so it always indexes inside SwHaste.
        return t.Kind.fireRate * LvlRate[t.level] * SwHaste[Mathf.Clamp(t.swLevel, 0, SwHaste.Length - 1)];
    }

    /// <summary>
    /// The next step costs the base price × (0.85 + 0.65 × next level); at base 100 from level 0
    /// that is 150, before StartupFpMul and Dom. A maxed tower costs 0.
    /// </summary>
    int UpgradeCost(Tower t) { return t.level >= MAX_LEVEL ? 0 : Dom(Mathf.RoundToInt(t.Kind.cost * (0.85f + 0.65f * (t.level + 1)) * StartupFpMul())); }
    int BuyCost(TowerType tt, int level) {
        int c = tt.cost;
        // Adds each promotion step: base 100 at level 2 gives 100 + 150 + 215 = 465.
        for (int k = 0; k < level; k++) c += Mathf.RoundToInt(tt.cost * (0.85f + 0.65f * (k + 1)));
        // The startup multiplier applies to the whole price, base included, and only for level 1
        // or higher.
        if (level >= 1) c = Mathf.RoundToInt(c * StartupFpMul());
        return Dom(c);
    }

    // Selling back: you recover 60% of what the seat cost you.
    int SellValue(Tower t) { return Mathf.RoundToInt(t.invested * 0.60f); }
    /// <summary>
    /// Each level needs 30 more XP: 30, then 60, then 90.
    /// </summary>
    float XpNeeded(int level) { return 30f + level * 30f; }
    // Experience per kill: small, capped at 8, boosted while building your own product
    float KillXp(Enemy e) { float v = Mathf.Min(8f, 1.6f + e.maxHp * 0.012f); return StartupMission() ? v * STARTUP_XP_MUL : v; }
    bool ReadyToPromote(Tower t) { return !t.isAgent && t.level < MAX_LEVEL && t.xp >= XpNeeded(t.level); }
    void Upgrade(Tower t) {
        // Promotion needs both enough XP and enough money; if the money is short, the XP is kept.
        if (t.level >= MAX_LEVEL || !ReadyToPromote(t)) return; int c = UpgradeCost(t); if (money < c) return;
        // invested grows by the promotion cost, so SellValue includes it.
        money -= c; t.invested += c; t.level++; t.xp = 0f; t.promoteWaitSprints = 0;
        t.mood = Mathf.Min(100f, t.mood + 15f);   // promoted = happier
        SetToast(t.Kind.name + " promoted to " + LvlName[t.level] + "!");
        Play(sndUp, 0.6f);   // promotion! leveling up = progression feeling
    }

    /// <summary>
    /// Agents cost nothing; the wagePaid factor applies only in endless runs.
    /// </summary>
    int TowerWage(Tower t) { return t.isAgent ? 0 : Mathf.RoundToInt(t.Kind.wage * LvlWage[t.level] * wageMult * EconScale() * (endless ? wagePaid : 1f) * (StartupMission() ? STARTUP_WAGE_MUL : 1f)); }
    int TotalPayroll() { int a = 0; foreach (var t in towers) a += TowerWage(t); return a; }
    int TeamCount() { int c = 0; foreach (var t in towers) { if (!t.isAgent) c++; } return c; }
    /// <summary>
    /// Example: benefitsTeam 1 with 3 devs charges for 5; with 12 devs it charges for 12.
    /// </summary>
    int BenefitsCost() { return Dom(Mathf.RoundToInt(benefitsTeam * Mathf.Max(5f, TeamCount() * 1f))); }   // +1/dev, min 5 when first applied
    /// <summary>
    /// Counts only humans who are hired in and not on leave, paid 18 each.
    /// </summary>
    int OvertimePay() { if (overtime != 1) return 0; int a = 0; foreach (var t in towers) { if (!t.isAgent && t.hireLeft <= 0 && t.leaveSprints == 0) a += 1; } return a * 18; }   // flat premium per working dev
    /// <summary>
    /// Each working human beyond 6 takes 3% off, capped at 22%: 10 humans give 0.88, and the cap is
    /// reached at 14.
    /// </summary>
    float CoordFactor() { int c = 0; if (towers != null) { foreach (var t in towers) { if (!t.isAgent && t.hireLeft <= 0) c++; } } return 1f - Mathf.Min(0.22f, Mathf.Max(0, c - 6) * 0.03f); }

    // ---- AI tab: per-tower local LLM (GPU) + cloud API (tokens) ----
    int AiNeed(Tower t) { return t.Kind.computeNeed <= 0 ? 2 : t.Kind.computeNeed; }
    /// <summary>
    /// Human towers use GPU only with AI on and a local LLM; agents always use their AgentGpu
    /// share.
    /// </summary>
    int ComputeUsed() { int u = 0; foreach (var x in towers) { if (x.isAgent) u += AgentGpu(x); else if (x.aiEnabled && x.localLlm) u += AiNeed(x); } return u; }
    int GpuFree() { return computeCapacity - ComputeUsed(); }
    /// <summary>
    /// Unlike ComputeUsed, power counts a human's AI need whenever AI is on, even without a local
    /// LLM.
    /// </summary>
    int PowerDraw() { int p = 0; foreach (var x in towers) p += x.isAgent ? AgentGpu(x) : (x.Kind.power + (x.aiEnabled ? AiNeed(x) : 0)); return p; }

    /// <summary>
    /// Example: cost 130 at level 0 gives 2.8; level is clamped to 3, which multiplies the time by
    /// up to 2.05.
    /// </summary>
    float HireTimeFor(TowerType tt, int level = 0) { return (1.8f + tt.cost / 130f) * (1f + 0.35f * Mathf.Clamp(level, 0, 3)); }

    void Recalc() {
        playRect = new Rect(0, TOP, viewWidth, Mathf.Max(10, viewHeight - TOP - BOTTOM));
        float sidebarW = 196f, bl = 168f, ppadT = 134f;   // wider panels now (+~30%) so the game state stays legible
        float gw = Mathf.Max(10, playRect.width - sidebarW - bl);
        float gh = Mathf.Max(10, playRect.height - ppadT);
        // Cells are whole pixels and sized so all COLS × ROWS fit in the space left after the side
        // panels and top padding; the minimum is 1.
        cell = Mathf.Floor(Mathf.Min(gw / COLS, gh / ROWS));
        if (cell < 1) cell = 1;
        float ww = cell * COLS, wh = cell * ROWS;
        // Centres the grid inside the free area to the right of the sidebar.
        gridOrigin = new Vector2(playRect.x + sidebarW + (gw - ww) / 2, playRect.y + (gh - wh) / 2);
        // Routes are rebuilt because their points depend on cell and gridOrigin; the first route
        // then becomes the path PointAlong walks.
        foreach (var rt in routes) BuildRoutePts(rt);
        if (routes.Count > 0) { pathPts = routes[0].pts; segLen = routes[0].seg; totalLen = routes[0].total; }
    }

    Vector2 CellCenter(Vector2Int c) { return new Vector2(gridOrigin.x + (c.x + 0.5f) * cell, gridOrigin.y + (c.y + 0.5f) * cell); }
    Rect CellRect(Vector2Int c) { return new Rect(gridOrigin.x + c.x * cell, gridOrigin.y + c.y * cell, cell, cell); }
    /// <summary>
    /// This is the inverse of CellRect; points left of or above the grid give negative cells, which
    /// InGrid rejects.
    /// </summary>
    Vector2Int ScreenToCell(Vector2 p) { return new Vector2Int(Mathf.FloorToInt((p.x - gridOrigin.x) / cell), Mathf.FloorToInt((p.y - gridOrigin.y) / cell)); }
    bool InGrid(Vector2Int c) { return c.x >= 0 && c.x < COLS && c.y >= 0 && c.y < ROWS; }
    Vector2 PointAlong(float d) {
        if (pathPts == null || pathPts.Length == 0) return Vector2.zero;
        if (d <= 0) return pathPts[0];
        // Walks segment lengths until distance d falls inside one and interpolates there; a
        // zero-length segment returns its start point, and any distance past the end returns the
        // last point.
        for (int i = 0; i < segLen.Length; i++) { if (d <= segLen[i]) return Vector2.Lerp(pathPts[i], pathPts[i + 1], segLen[i] > 0 ? d / segLen[i] : 0f); d -= segLen[i]; }
        return pathPts[pathPts.Length - 1];
    }
}
