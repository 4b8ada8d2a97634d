/*
 * Restores a saved run from PlayerPrefs, keeps a top-ten score table there, and builds the feature
 * backlog the player ships. LoadGame reads the JSON save, picks the mission, rebuilds that
 * mission's feature array, clears the runtime collections, and then copies back saved values,
 * towers, contracts and dev tasks. Dev tasks and deployed features are stored as indices into that
 * feature array, so it must be rebuilt before they are read. RecordScore and LoadScores share one
 * tab-separated text entry. MakeTieredFeature turns a name hash and a tier into stats, and
 * BuildMissionFeatures decides which tiered features each mission gets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour
{
    void LoadGame()
    {
        // An empty string means nothing was ever saved, and the method returns with the current
        // state left untouched.
        string json = PlayerPrefs.GetString("vtd_save", "");
        if (json == "") return;
        SaveData save = JsonUtility.FromJson<SaveData>(json);
        if (save == null) return;

        endless = save.endless;
        selMission = save.selMission;
        strategyChoice = save.strategyChoice;
        // The saved mission index is clamped into the missions array; endless runs use
        // endlessMission instead.
        curMission = endless ? endlessMission : missions[Mathf.Clamp(selMission, 0, missions.Length - 1)];
        // The features must be rebuilt for this mission before any saved feature index below is
        // resolved, or the indices would point into a different list.
        BuildMissionFeatures();
        pathCount = PathCount();
        spawnPathRot = 0;
        BuildRoutes();
        Recalc();

        // Every runtime collection and selection reference is wiped, so nothing from the session
        // in progress mixes with the loaded one.
        towers.Clear(); enemies.Clear(); shots.Clear(); bursts.Clear(); splitPending.Clear(); occupied.Clear();
        activeTasks.Clear(); backlog.Clear(); deployedFeatures.Clear(); wipProgMemo.Clear(); wipEffMemo.Clear();
        contractBoard.Clear(); activeContracts.Clear(); liveContracts.Clear();
        selectedTower = null; placingAgentFor = null; movingTower = null; crContract = null;
        gameOver = false; won = false; backlogOpen = false; paused = false;
        phase = Phase.Prep;

        launched = save.launched;
        docsOwned = save.docsOwned;
        cloudFailover = save.cloudFailover;
        cbOwned = save.cbOwned;
        bulkheadOwned = save.bulkheadOwned;
        rateLimiterOwned = save.rateLimiterOwned;
        autoscalerOwned = save.autoscalerOwned;
        edgeOwned = save.edgeOwned;
        certified = save.certified;
        fraudSysOwned = save.fraudSysOwned;
        onPremLLM = save.onPremLLM;
        depBotOwned = save.depBotOwned;
        wave = save.wave;
        maxWaves = save.maxWaves;
        money = save.money;
        users = save.users;
        tokens = save.tokens;
        computeCapacity = save.computeCapacity;
        serverCapacity = save.serverCapacity;
        // Disk capacity is floored at 1 and RAM at 32, whatever the save holds.
        diskCapacity = Mathf.Max(1, save.diskCapacity);
        ramCapacity = Mathf.Max(32, save.ramCapacity);
        // infraModel is clamped to 0..4; model 4 forces onPremLLM on and edgeOwned off, and any
        // model of 3 or more turns cloudFailover off, overriding the saved flags.
        infraModel = Mathf.Clamp(save.infraModel, 0, 4);
        if (infraModel == 4) { onPremLLM = true; edgeOwned = false; }
        if (infraModel >= 3) cloudFailover = false;
        deployStack = Mathf.Clamp(save.deployStack, 0, 2);
        rolloutTier = Mathf.Clamp(save.rolloutTier, 0, 2);
        vibeCodersOnProject = save.vibeCodersOnProject;
        maxTechDebt = save.maxTechDebt;
        freeHireLevel = save.freeHireLevel;
        freeRoster.Clear();
        if (save.freeRoster != null) freeRoster.AddRange(save.freeRoster);
        introOpen = false;
        startCountdown = 0f;
        launchWave = save.launchWave;
        launchUserBase = save.launchUserBase;
        breaches = save.breaches;
        featuresShipped = save.featuresShipped;
        contractsDone = save.contractsDone;
        contractSeq = save.contractSeq;
        deployedApps = save.deployedApps;
        // A launchBy of 0 or less is derived instead: with maxWaves 20 it is round(8) = 8, and
        // with maxWaves 5 it is max(3, 2) = 3.
        launchBy = save.launchBy > 0 ? save.launchBy : Mathf.Max(3, Mathf.RoundToInt(maxWaves * 0.4f));
        defended = save.defended;
        gotThrough = save.gotThrough;
        milestonePhase = save.milestonePhase;
        milestoneScore = save.milestoneScore;
        phaseLeakAcc = 0;
        milestoneOverdue = 0;
        marketingTeam = save.marketingTeam;
        salesTeam = save.salesTeam;
        nightShift = save.nightShift;
        outsourceTeam = save.outsourceTeam;
        benefitsTeam = save.benefitsTeam;
        benefitsMask = save.benefitsMask;
        aiModel = Mathf.Clamp(save.aiModel, 0, 3);
        aiReason = Mathf.Clamp(save.aiReason, 0, 2);
        marketingMask = save.marketingMask;
        salesMask = save.salesMask;
        legalTeam = save.legalTeam;
        techDebt = save.techDebt;
        stability = save.stability;
        popularity = save.popularity;
        codeQuality = save.codeQuality;
        // Zero or negative values count as missing and fall back to 100, 1 and 1, so a saved value
        // of exactly 0 also becomes the default.
        popPct = save.popPct > 0f ? save.popPct : 100f;
        pipelineHealth = save.pipelineHealth > 0f ? save.pipelineHealth : 1f;
        specClarity = save.specClarity > 0f ? save.specClarity : 1f;
        depRot = Mathf.Clamp(save.depRot, 0f, 100f);
        // These end-of-game markers are reset rather than loaded.
        finalDestroyPct = -1f;
        finalBossLeaked = false;
        // An agency level below 1 becomes 1, and the result is capped at 4.
        agencyLevel = Mathf.Clamp(save.agencyLevel < 1 ? 1 : save.agencyLevel, 1, 4);
        wageWant = save.wageWant > 0f ? save.wageWant : 1f;
        wagePaid = save.wagePaid > 0f ? save.wagePaid : 1f;

        // qaCov always has 7 slots: saved entries beyond 7 are dropped, and slots the save lacks
        // stay 0.
        qaCov = new float[7];
        if (save.qaCov != null)
            for (int i = 0; i < qaCov.Length && i < save.qaCov.Count; i++) qaCov[i] = save.qaCov[i];

        // The wage and debt multipliers are not saved; they are rederived from the clamped
        // strategy choice.
        Strat strat = strats[Mathf.Clamp(strategyChoice, 0, strats.Length - 1)];
        wageMult = strat.wageMul;
        debtMult = strat.debtMul;

        // Towers are added in save order, so each list index matches its saved index, which the
        // parentIdx pass below depends on; the tower type is clamped and the position is
        // recomputed from the cell.
        foreach (STower st in save.towers)
        {
            Vector2Int at = new Vector2Int(st.cx, st.cy);
            Tower tw = new Tower {
                Kind = towerTypes[Mathf.Clamp(st.type, 0, towerTypes.Length - 1)],
                cell = at, pos = CellCenter(at),
                level = st.level, trained = st.trained, trainedDev = st.trainedDev,
                hwLevel = st.hwLevel, swLevel = st.swLevel, skillTier = st.skillTier,
                coursesMask = st.coursesMask, promptLevel = st.promptLevel, aiPersona = st.aiPersona,
                wantBenefit = st.wantBenefit, prefersHandsOn = st.prefersHandsOn, gritty = st.gritty,
                metOneOnOne = st.metOneOnOne, leaveNotice = st.leaveNotice, leaveSprints = st.leaveSprints,
                specialty = st.specialty, mood = st.mood, isAgent = st.isAgent,
                abSlow = st.abSlow, abChain = st.abChain, aiEnabled = st.aiEnabled, localLlm = st.localLlm,
                shift = st.shift, trueSkillMul = st.trueSkillMul, familiar = st.familiar, probation = st.probation
            };
            towers.Add(tw);
            occupied.Add(tw.cell);
        }
        // Parents are linked in a second pass because a parent may come later in the list than its
        // child; a negative or out-of-range parentIdx leaves parent unset.
        for (int i = 0; i < save.towers.Count; i++)
        {
            int parentIdx = save.towers[i].parentIdx;
            if (parentIdx >= 0 && parentIdx < towers.Count) towers[i].parent = towers[parentIdx];
        }

        foreach (SContract sc in save.board) contractBoard.Add(FromSerial(sc));
        foreach (SContract sc in save.active) activeContracts.Add(FromSerial(sc));
        foreach (SContract sc in save.live) liveContracts.Add(FromSerial(sc));
        foreach (int idx in save.deployedFeatures) deployedFeatures.Add(features[Mathf.Clamp(idx, 0, features.Length - 1)]);

        // The saved task lists run in parallel by index; missing progress gives 0, missing or
        // non-positive actual effort falls back to the feature's base effort, and a missing
        // data-first flag means false.
        for (int i = 0; i < save.activeFeat.Count; i++)
        {
            Feature feat = features[Mathf.Clamp(save.activeFeat[i], 0, features.Length - 1)];
            activeTasks.Add(new DevTask {
                FeatureRef = feat,
                progress = i < save.activeProg.Count ? save.activeProg[i] : 0f,
                actualEffort = i < save.activeActual.Count && save.activeActual[i] > 0f ? save.activeActual[i] : feat.effort,
                isDataFirst = i < save.activeIsDataFirst.Count && save.activeIsDataFirst[i]
            });
        }
        // These flags are set on the freshly built feature objects, so they must be applied after
        // BuildMissionFeatures.
        if (save.dataFirstDoneIdx != null)
            foreach (int idx in save.dataFirstDoneIdx) features[Mathf.Clamp(idx, 0, features.Length - 1)].dataFirstDone = true;

        // In endless mode the contract board is refilled only if the save left it empty, and the
        // backlog is opened directly; missions go through OfferBacklog.
        if (endless)
        {
            if (contractBoard.Count == 0) RefillContractBoard();
            CloseOverlays();
            backlogOpen = true;
        }
        else OfferBacklog();

        peakUsers = users;
        // Hosting cost counts only once the run is endless or launched; otherwise it is 0.
        lastHosting = endless || launched ? HostingCost() : 0;
        app = AppState.Playing;
        menuScores = false;
        menuEndless = false;
        SetToast("Game loaded.");
    }

    /// <summary>
    /// Keeps the ten highest scores as lines of "score&lt;TAB&gt;label". The new entry is merged in
    /// and sorted in descending order, so an 11th entry drops the lowest score; List.Sort is
    /// unstable, so tied scores may swap order.
    /// </summary>
    void RecordScore(int score, string label)
    {
        List<KeyValuePair<int, string>> scores = LoadScores();
        scores.Add(new KeyValuePair<int, string>(score, label));
        scores.Sort((x, y) => y.Key.CompareTo(x.Key));
        if (scores.Count > 10) scores.RemoveRange(10, scores.Count - 10);
        string text = "";
        foreach (KeyValuePair<int, string> entry in scores) text += entry.Key + "\t" + entry.Value + "\n";
        PlayerPrefs.SetString("vtd_scores", text);
        PlayerPrefs.Save();
    }

    List<KeyValuePair<int, string>> LoadScores()
    {
        List<KeyValuePair<int, string>> scores = new List<KeyValuePair<int, string>>();
        // Blank lines, lines without a tab and lines whose score is not an integer are skipped;
        // any text after a second tab is ignored.
        foreach (string line in PlayerPrefs.GetString("vtd_scores", "").Split('\n'))
        {
            if (line.Trim() == "") continue;
            string[] parts = line.Split('\t');
            int value;
            if (parts.Length >= 2 && int.TryParse(parts[0], out value))
                scores.Add(new KeyValuePair<int, string>(value, parts[1]));
        }
        return scores;
    }

    /// <summary>
    /// The price rises 12 per wave: wave 0 costs 60 and wave 5 costs 120.
    /// </summary>
    int FeatureCost() => 60 + wave * 12;

    void ShipFeature()
    {
        int cost = FeatureCost();
        // When money is short, nothing happens and no message is shown.
        if (money < cost) return;
        money -= cost;
        // Random.Range with int arguments excludes its maximum, so gained is 9 to 17.
        int gained = 9 + Random.Range(0, 9);
        // Before launch, gains go into the launch user base instead of live users.
        if (launched) users += gained;
        else launchUserBase += gained;
        techDebt = Mathf.Min(100f, techDebt + 10f);
        featurePendingBugs += 4;
        featuresShipped++;
        // Each tower loses 8 mood, but never drops below 1.
        foreach (Tower tw in towers) tw.mood = Mathf.Max(1f, tw.mood - 8f);
        SetToast("Shipped feature: +" + gained + " clients, but regressions incoming");
    }

    // ---- FEATURE ENGINE ----
    // Tiered features derive their stats deterministically from a hash of the feature name and its tier.
    void BuildFeatures()
    {
        // Unlike the tiered features, these stats are fixed by hand; BuildMissionFeatures replaces
        // this whole array whenever it runs.
        features = new Feature[] {
            new Feature { name = "User Accounts (MVP)", pro = "Sign-up & login (+8 users)", con = "Auth edge cases (+2 bugs)", users = 8, bugs = 2, debt = 2f, effort = 24f, penalty = 60, attack = exploit, attackN = 1, requires = "FSE", required = true },
            new Feature { name = "Core Workflow (MVP)", pro = "The actual product (+10 users)", con = "Many code paths (+3 bugs)", users = 10, bugs = 3, debt = 3f, effort = 30f, penalty = 70, attack = nullRef, attackN = 1, requires = "FSE", required = true },
            new Feature { name = "Dark Mode", pro = "Users love it (+10 users)", con = "Rushed CSS (+2 bugs)", users = 10, bugs = 2, debt = 3f, effort = 26f, penalty = 50, attack = nullRef, attackN = 1, requires = "QA" },
            new Feature { name = "AI Chatbot", pro = "Modern, +14 users", con = "Hallucinations (+4 bugs, debt)", users = 14, bugs = 4, debt = 8f, effort = 44f, penalty = 80, attack = hallucination, attackN = 3, requires = "PE" },
            new Feature { name = "Payments v2", pro = "New revenue (+$120)", con = "Security surface (+5 bugs)", budget = 120, bugs = 5, debt = 6f, effort = 48f, penalty = 90, attack = exploit, attackN = 3, requires = "SEC" },
            new Feature { name = "Social Login", pro = "Easy signup (+12 users)", con = "GDPR data (+3 bugs, debt)", users = 12, bugs = 3, debt = 7f, effort = 36f, penalty = 70, attack = exploit, attackN = 2, requires = "SEC" },
            new Feature { name = "Realtime Sync", pro = "Sticky, +8 users", con = "Race conditions (+4 bugs)", users = 8, bugs = 4, debt = 5f, effort = 40f, penalty = 75, attack = race, attackN = 2, requires = "FSE" },
            new Feature { name = "Referral Program", pro = "Viral, +16 users", con = "Load spike (+3 bugs)", users = 16, bugs = 3, debt = 4f, effort = 34f, penalty = 70, attack = latency, attackN = 3, requires = "DO" },
            new Feature { name = "Analytics Dashboard", pro = "Investors love data (+$140)", con = "Scope creep (+tech-debt)", budget = 140, bugs = 2, debt = 9f, effort = 42f, penalty = 80, attack = bottleneck, attackN = 2, requires = "ARC" },
            new Feature { name = "Mobile App", pro = "New market (+18 users)", con = "Huge surface (+6 bugs, debt)", users = 18, bugs = 6, debt = 10f, effort = 58f, penalty = 110, attack = bottleneck, attackN = 3, requires = "DO" },
        };
    }

    /// <summary>
    /// This is 32-bit FNV-1a over the string's UTF-16 code units; the multiply wraps in C#'s
    /// default unchecked context, and the same name always gives the same hash, so stats stay
    /// stable between sessions.
    /// </summary>
    static uint FHash(string s)
    {
        uint h = 2166136261u;
        for (int i = 0; i < s.Length; i++) { h ^= s[i]; h *= 16777619u; }
        return h;
    }

    /// <summary>
    /// The tier is clamped to 0..3 and picks the base values; u (the low 16 bits of the hash) and w
    /// (the high 16 bits) both lie in [0, 1) and add jitter. Effort varies by ±4, debt by ±1 and
    /// penalty by ±9, and bugs rise by 1 when w &gt; 0.72. For example, at tier 1 with u = 0.5,
    /// effort is 39 + 4 - 4 = 39.
    /// </summary>
    Feature MakeTieredFeature(string name, string pro, string con, string role, EnemyType atk, int tier, bool budgetValue = false, string dep = null)
    {
        int t = Mathf.Clamp(tier, 0, 3);
        uint h = FHash(name);
        float u = (h & 65535u) / 65536f;
        float w = ((h >> 16) & 65535u) / 65536f;
        float[] tEf = { 27f, 39f, 47f, 53f };
        int[] tBug = { 2, 3, 4, 4 };
        float[] tDeb = { 3f, 5f, 7f, 6f };
        int[] tPen = { 66, 82, 100, 112 };
        int[] tAtkN = { 1, 2, 3, 3 };
        int[] tUsr = { 10, 15, 18, 15 };
        int[] tBud = { 0, 105, 145, 122 };
        // The budget flag is ignored at tier 0, so MVP features always grant users.
        bool isBudget = budgetValue && t > 0;
        // Only tier 0 is required; without an explicit dep, tier 0 depends on nothing and every
        // other tier depends on "MVP".
        Feature f = new Feature {
            name = name, requires = role, attack = atk, tier = t, required = (t == 0),
            dep = dep != null ? dep : (t == 0 ? "" : "MVP"),
            effort = Mathf.Round(tEf[t] + u * 8f - 4f),
            bugs = tBug[t] + (w > 0.72f ? 1 : 0),
            debt = tDeb[t] + (u - 0.5f) * 2f,
            penalty = tPen[t] + Mathf.RoundToInt(w * 18f - 9f),
            attackN = tAtkN[t]
        };
        // The budget spread is ±20: at tier 2 with u = 0.25, the budget is 145 + round(-10) = 135.
        if (isBudget) f.budget = tBud[t] + Mathf.RoundToInt(u * 40f - 20f);
        else f.users = tUsr[t] + Mathf.RoundToInt(u * 8f - 4f);
        // The labels are built from the computed numbers, so the text always matches the stats.
        f.pro = pro + (isBudget ? " (+$" + f.budget + ")" : " (+" + f.users + " users)");
        f.con = con + " (+" + f.bugs + " bugs)";
        return f;
    }
    /// <summary>
    /// The current mission's backlog. Tier 0 is the required MVP; standard features build on the
    /// MVP, advanced ones (from mission 2) and hardening ones (from mission 4) on a named feature.
    /// AI features come with the AI missions. The order never changes for a mission, since a save
    /// stores features by index.
    /// </summary>
    void BuildMissionFeatures()
    {
        // Endless mode uses missions.Length as its mission number, so it passes every mission gate
        // that a mission count that large reaches.
        int m = endless ? missions.Length : selMission;
        bool ai = curMission.aiActNeedsSecurity || curMission.tag == "AI SaaS";
        List<Feature> list = new List<Feature> {
            MakeTieredFeature("User Accounts (MVP)", "Sign-up & login", "Auth edge cases", "FSE", exploit, 0),
            MakeTieredFeature("Core Workflow (MVP)", "The actual product", "Many code paths", "FSE", nullRef, 0),
            MakeTieredFeature("Dark Mode", "Users love it", "Rushed CSS", "QA", nullRef, 1),
            MakeTieredFeature("Payments", "New revenue", "Security surface", "SEC", exploit, 1, true),
            MakeTieredFeature("Realtime Sync", "Sticky", "Race conditions", "FSE", race, 1),
            MakeTieredFeature("Referral Program", "Viral growth", "Load spike", "DO", latency, 1),
        };
        // When the mission is an AI one, the AI Assistant is inserted before the gated features,
        // which shifts their indices for these missions.
        if (ai) list.Add(MakeTieredFeature("AI Assistant", "Modern", "Hallucinations", "PE", hallucination, 1));
        if (m >= 1)
        {
            list.Add(MakeTieredFeature("Subscriptions", "Recurring revenue", "Billing edge cases", "SEC", exploit, 2, true, "Payments"));
            list.Add(MakeTieredFeature("Analytics Dashboard", "Investors love data", "Scope creep", "AN", bottleneck, 2, true, "Realtime Sync"));
            // AI Recommendations is added only under the same condition as the AI Assistant it
            // depends on, so its dependency always exists.
            if (ai) list.Add(MakeTieredFeature("AI Recommendations", "Personal feeds", "Model drift", "PE", modelDrift, 2, false, "AI Assistant"));
        }
        if (m >= 3)
        {
            list.Add(MakeTieredFeature("Autoscaling", "Survives the rush", "Config drift", "DO", configDrift, 3, false, "Referral Program"));
            list.Add(MakeTieredFeature("Audit Trail", "Compliance-ready", "Data migrations", "DBA", dataLoss, 3, true, "Subscriptions"));
        }
        features = list.ToArray();
    }
}
