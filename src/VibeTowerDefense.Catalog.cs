/*
 * Builds the game's static catalogs: the campaign missions, the opening strategies, the tower
 * (staff role) and enemy (bug) types. It also holds the lookups that map an enemy category to a
 * tint, a display name and the badge of the role that counters it. The three Build methods only
 * assign fields of this partial class, so missions, strats, towerTypes, vibeCoder and the
 * enemy-type fields stay unset until they have run. The staffing helpers at the end read the live
 * towers list to decide whether a role is on the team, whether it is available in the shop, and
 * whether a tower or the team can take a task. The team-wide checks only count a tower once its
 * hireLeft is zero or less.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour
{
    // ====================== CAMPAIGN ======================
    void BuildMissions()
    {
        // app-type flavor: theme tint, churn + law + breach threshold + penalty
        var rtsTheme  = new Color(0.20f, 0.80f, 0.72f);
        // Unity's three-argument Color constructor takes red, green and blue in the 0–1 range and
        // sets alpha to 1, so every tint here is fully opaque.
        var taskTheme = new Color(0.31f, 0.64f, 0.88f);
        var pinkTheme = new Color(0.88f, 0.44f, 0.69f);
        var marketTheme = new Color(0.95f, 0.63f, 0.24f);
        var telcoTheme  = new Color(0.25f, 0.71f, 0.47f);
        var casinoTheme = new Color(0.92f, 0.78f, 0.30f);
        var casinoRed   = new Color(0.88f, 0.32f, 0.30f);
        var bankTheme   = new Color(0.95f, 0.78f, 0.30f);
        var cryptoTheme = new Color(0.61f, 0.43f, 0.88f);
        var govTheme    = new Color(0.18f, 0.76f, 0.76f);
        var airTheme    = new Color(0.55f, 0.62f, 0.78f);
        var aeroTheme   = new Color(0.85f, 0.25f, 0.35f);
        // Array order is campaign order, and the index ties each mission to the tuning and lesson
        // tables below. The theme variables are reused by color, not by name: ConnectTel takes
        // govTheme, MediTrack takes telcoTheme, CryptoVault takes casinoTheme and GovCloud takes
        // airTheme. The loop below overwrites the inline startBudget, breachLimit, penaltyPerLeak
        // and hpMult for every mission that has a budgets entry, so those values must be tuned in
        // the tables.
        missions = new Mission[] {
            new Mission { name = "PetVibe",     tag = "e-shop",      theme = rtsTheme,    hpMult = 0.80f, churnMult = 0.80f, waves = 10, startBudget = 340, startUsers = START_USERS, regLaw = "",        breachLimit = 999, penaltyPerLeak = 2, usersGoal = 360, blurb = "A cute pet e-shop. Low stakes — even a vibe coder can keep this online. A bug or two just loses you a few customers." },
            new Mission { name = "TaskFlow",    tag = "SaaS",        theme = taskTheme,   hpMult = 0.95f, churnMult = 1.00f, waves = 12, startBudget = 330, startUsers = START_USERS, regLaw = "",        breachLimit = 999, penaltyPerLeak = 3, usersGoal = 360, blurb = "A productivity SaaS. Real users, real churn. Ship features to grow — but every feature drags regressions behind it." },
            new Mission { name = "SnapGram",    tag = "social",      theme = pinkTheme,   hpMult = 1.00f, churnMult = 1.30f, waves = 13, startBudget = START_BUDGET, startUsers = 120, regLaw = "GDPR",    breachLimit = 10,  penaltyPerLeak = 3, usersGoal = 330, blurb = "A viral social app. GDPR: personal data, profiling & ad-targeting — a data leak is a reportable breach. And users are fickle: one bad bug and they churn in droves." },

            new Mission { name = "StreamFlix",  tag = "streaming",   theme = new Color(0.90f, 0.28f, 0.40f), hpMult = 1.05f, churnMult = 1.45f, waves = 14, startBudget = 330, startUsers = 135, regLaw = "", breachLimit = 999, penaltyPerLeak = 5, usersGoal = 370, lowLatency = true, blurb = "A video streaming platform. LOW-LATENCY & bandwidth-hungry — buffering or outages send viewers (and ad revenue) packing fast. Keep it stable or they churn." },
            new Mission { name = "ShopZilla",   tag = "marketplace", theme = marketTheme, hpMult = 1.05f, churnMult = 1.25f, waves = 14, startBudget = 330, startUsers = 130, regLaw = "PCI / Consumer", breachLimit = 12,  penaltyPerLeak = 6, usersGoal = 410, blurb = "A marketplace at Black-Friday scale. Payment data (PCI) + EU consumer law + traffic spikes. A payment breach or downtime directly burns sales and trust." },
            new Mission { name = "ConnectTel",  tag = "telco",       theme = govTheme,    hpMult = 1.20f, churnMult = 1.30f, waves = 15, startBudget = 350, startUsers = 140, regLaw = "EU Telco",         breachLimit = 8,   penaltyPerLeak = 11, lowLatency = true, usersGoal = 500, blurb = "A telco core network. EU telecom regulation (lawful intercept, emergency-service uptime, GDPR) + brutal SLA + LOW-LATENCY: every outage is a contractual and regulatory hit." },
            new Mission { name = "BetBlitz",    tag = "online casino", theme = casinoRed, hpMult = 1.15f, churnMult = 1.30f, waves = 16, startBudget = 340, startUsers = 140, regLaw = "Gambling licence", breachLimit = 5, penaltyPerLeak = 9, lowLatency = true, usersGoal = 500, blurb = "A real-money casino. Gambling licence + AML + real-money fraud + responsible-gaming rules, all LOW-LATENCY. One breach risks the licence; fraud bleeds money. Tougher than it looks." },

            new Mission { name = "MediTrack",   tag = "health",      theme = telcoTheme,  hpMult = 1.18f, churnMult = 1.10f, waves = 16, startBudget = 330, startUsers = 120, regLaw = "GDPR", breachLimit = 4,  penaltyPerLeak = 8, blurb = "A health-records app. GDPR: leaking patient data brings massive fines, and several breaches = regulator shutdown." },
            new Mission { name = "NeuralDesk",  tag = "AI SaaS",     theme = cryptoTheme, hpMult = 1.20f, churnMult = 1.10f, waves = 17, startBudget = 330, startUsers = 110, regLaw = "GDPR", breachLimit = 5,  penaltyPerLeak = 7, aiActNeedsSecurity = true, usersGoal = 290, blurb = "An AI assistant. EU AI Act: running AI features with no Security Eng = instant shutdown. Compliance isn't optional." },
            new Mission { name = "CoreBank",    tag = "banking",     theme = bankTheme, hpMult = 1.28f, churnMult = 1.20f, waves = 18, startBudget = 360, startUsers = 130, regLaw = "Banking", breachLimit = 0, penaltyPerLeak = 14, lowLatency = true, blurb = "Core banking. LOW-LATENCY + ZERO breach tolerance: one breach = regulator shutdown, and every leak is a giant contractual fine." },
            new Mission { name = "CryptoVault", tag = "crypto",      theme = casinoTheme, hpMult = 1.34f, churnMult = 1.25f, waves = 19, startBudget = 370, startUsers = 130, regLaw = "Banking", breachLimit = 0, penaltyPerLeak = 16, lowLatency = true, blurb = "A crypto exchange. Hackers love you. One breach and the funds — and your studio — are gone. Penalties are enormous." },
            new Mission { name = "GovCloud",    tag = "government",  theme = airTheme,  hpMult = 1.74f, churnMult = 1.15f, waves = 20, startBudget = 380, startUsers = 140, regLaw = "GDPR", breachLimit = 1,  penaltyPerLeak = 18, aiActNeedsSecurity = true, blurb = "National government cloud. State contracts mean colossal contractual penalties per incident, GDPR + AI Act, near-zero tolerance." },
            new Mission { name = "SkyOps",      tag = "airline",     theme = new Color(0.32f, 0.72f, 0.96f), hpMult = 1.9f, churnMult = 1.18f, waves = 21, startBudget = 390, startUsers = 140, regLaw = "Safety-critical", breachLimit = 0, aiActNeedsSecurity = true, penaltyPerLeak = 22, blurb = "Airline flight-ops software. A SINGLE bug reaching PROD can bring an aircraft down — zero tolerance, lives on the line. The ultimate no-joke deploy." },
            new Mission { name = "AeroNet",     tag = "aerospace",   theme = aeroTheme, hpMult = 1.96f, churnMult = 1.20f, waves = 22, startBudget = 400, startUsers = 140, regLaw = "Safety-critical", breachLimit = 0, aiActNeedsSecurity = true, penaltyPerLeak = 24, lowLatency = true, blurb = "Avionics / aerospace control. Zero tolerance, AI Act, ruinous penalties, relentless sprints. Dev is absolutely NOT a joke here." },
            new Mission { name = "DefenseGrid", tag = "military",    theme = new Color(0.46f, 0.56f, 0.32f), hpMult = 2.1f, churnMult = 1.18f, waves = 22, startBudget = 410, startUsers = 140, regLaw = "Top secret", breachLimit = 0, aiActNeedsSecurity = true, penaltyPerLeak = 24, lowLatency = true, blurb = "Military command & control. Top-secret and safety-critical: a single breach or outage has battlefield consequences. Zero tolerance." },
            new Mission { name = "AstroShield", tag = "space",       theme = new Color(0.42f, 0.36f, 0.92f), hpMult = 2.45f, churnMult = 1.20f, waves = 24, startBudget = 430, startUsers = 150, regLaw = "Planetary safety", breachLimit = 0, aiActNeedsSecurity = true, penaltyPerLeak = 28, lowLatency = true, blurb = "Planetary asteroid-defense network. The most critical deploy in history — one bug and an asteroid gets through. Humanity is counting on you." },
        };

        // tune budget so a good player can clear the gauntlet
        int[] budgets = { 720, 950, 1050, 920, 940, 960, 960, 1060, 1950, 1280, 1340, 1950, 1900, 1600, 3200, 2700 };
        // per-app breach tolerance and penalty per leak
        int[] breachesBy = { 999, 999, 28, 999, 22, 14, 11, 14, 13, 5, 5, 9, 7, 8, 5, 5 };
        // The four tuning arrays are parallel, so entry i of each belongs to missions[i]. penBy
        // rises from 2 for the first app to 26 for the last two. breachesBy is not monotonic.
        int[] penBy      = { 2, 3, 3, 5, 5, 8, 7, 8, 7, 12, 13, 15, 22, 20, 26, 26 };
        // enemy HP multiplier, rising so each app is harder than the last
        float[] hpBy     = { 0.8f, 0.92f, 0.95f, 1.12f, 1.2f, 1.36f, 1.3f, 1.3f, 1.4f, 1.72f, 1.82f, 1.85f, 1.88f, 2.05f, 2.1f, 2.45f };
        // index defensively so the tables and the mission list may differ in length
        for (int bi = 0; bi < missions.Length && bi < budgets.Length; bi++)
        {
            // Only budgets.Length bounds the loop, so breachesBy, penBy and hpBy must be at least
            // as long as budgets, or the indexing throws. Worked case: CoreBank is index 9, so its
            // inline startBudget 360, breachLimit 0, penaltyPerLeak 14 and hpMult 1.28 become
            // 1280, 5, 12 and 1.72.
            missions[bi].startBudget = budgets[bi];
            missions[bi].breachLimit = breachesBy[bi];
            missions[bi].penaltyPerLeak = penBy[bi];
            missions[bi].hpMult = hpBy[bi];
        }

        // lessons (short, per-app takeaway)
        string[] lessonsByMission = {
            "BASICS — build your MVP, LAUNCH to PROD, then defend it. A missing role = more bugs of that kind.",
            "DEPENDENCIES — advanced features stay LOCKED until you ship their foundation. Build the core first.",
            "DATA-FIRST — skip the data model and estimates lie & you ship fragile; on GDPR that's a breach. Model the domain (Analyst/Architect) first.",
            "SCALE & LATENCY — traffic floods your infra; scale servers or viewers churn on every buffer.",
            "TECH-DEBT — cheap shortcuts pile up and amplify every bug. Pay it down with refactor sprints (DBA).",
            "SLA & NIGHT-SHIFT — 24/7 low-latency means 3am pages; staff a night crew or eat the downtime.",
            "PEAK EVENTS — scheduled surges (championship night) hit hard. Buy resilience patterns BEFORE they land.",
            "SKILL GAPS ARE LETHAL — without a Security Eng, breaches end the run. Hire the specialist, don't improvise.",
            "AI ACT — AI roles without Security = instant shutdown. AI ships fast but can't model your domain; feed it a real data model.",
            "ZERO-BREACH — one leak = regulator shutdown. A full CI/CD pipeline + canary rollout shrink the blast radius.",
            "SUPPLY CHAIN — dependency rot brings CVEs. Run an update bot and keep Security coverage high.",
            "COMPLIANCE — certifications + a legal team catch incidents before they breach. Invest early, not after.",
            "SAFETY-CRITICAL — a bug is a grounded plane. 24/7 ops, redundancy, near-perfect stability. No shortcuts.",
            "RESILIENCE — cascading failures & retry storms. Circuit breakers and bulkheads stop one fault sinking all.",
            "MISSION-CRITICAL — classified, air-gapped, zero tolerance. Everything you've learned, all at once.",
            "MASTERY — the asteroid accepts no excuses. Near-perfect stability or catastrophe. This is the final exam.",
        };
        // Lessons are matched by index as well. Both lengths are checked, so a mission past the
        // end of lessonsByMission keeps whatever lesson it already had, and any extra lessons are
        // ignored. With 16 missions and 16 lessons, each mission gets one.
        for (int i = 0; i < missions.Length && i < lessonsByMission.Length; i++) missions[i].lesson = lessonsByMission[i];
    }

    /// <summary>
    /// Fills strats with the selectable openers. Each entry pairs multipliers on wages and on debt
    /// growth with one-off deltas to budget, launch users and GPU. Craftsmanship's debtMul of 0.60
    /// is the "40% slower" in its text, and Move fast's 1.40 is the "40% faster". The freeTower
    /// strings used here equal the name of a TowerType declared in BuildTypes; an empty string
    /// stands for no free tower.
    /// </summary>
    void BuildStrats()
    {
        // openers are TRADEOFFS (fast start vs. secured long run), not just a free boost
        strats = new Strat[]
        {
            new Strat { name = "VC-funded",          difficulty = "EASY",   wageMul = 1.25f, debtMul = 1.10f, budgetDelta = 300,  userDelta = 0,  gpuDelta = 0, freeTower = "", desc = "+$300 runway — lots of capital. But investors demand growth: salaries +25%, debt grows faster." },
            new Strat { name = "Move fast (vibe)",   difficulty = "NORMAL", wageMul = 1.00f, debtMul = 1.40f, budgetDelta = 140,  userDelta = 0,  gpuDelta = 0, freeTower = "", desc = "Start with a cheap Vibe Coder + $140. Ship fast, but tech-debt piles up 40% faster." },
            new Strat { name = "AI-first",           difficulty = "NORMAL", wageMul = 1.00f, debtMul = 1.10f, budgetDelta = 60,   userDelta = 0,  gpuDelta = 2, freeTower = "Prompt Eng", desc = "+2 GPU and a free Prompt Eng, +$60. Bet on AI — but mind the GPU bills." },
            new Strat { name = "Security-first",     difficulty = "NORMAL", wageMul = 1.00f, debtMul = 1.00f, budgetDelta = 40,   userDelta = 0,  gpuDelta = 0, freeTower = "Security Eng", desc = "Free Security Eng + $40. Compliance-ready from day one." },
            new Strat { name = "Lean / bootstrapped", difficulty = "HARD",   wageMul = 0.85f, debtMul = 1.00f, budgetDelta = -20,  userDelta = -12, gpuDelta = 0, freeTower = "", desc = "Tight runway (-$20) and 12 fewer launch users, but salaries -15%. Survive on grit." },
            new Strat { name = "Craftsmanship",      difficulty = "HARD",   wageMul = 1.05f, debtMul = 0.60f, budgetDelta = -80,  userDelta = 0,  gpuDelta = 0, freeTower = "", desc = "Do it right: tech-debt grows 40% slower. But low capital (-$80) and higher salaries." },
        };
    }

    // ====================== TOWER / ENEMY DEFS ======================
    void BuildTypes()
    {
        // QA Tester — fast, low damage: catches many small bugs.
        towerTypes = new TowerType[] {
            new TowerType { name="QA Tester",       badge="QA",   cost=70,  range=1.1f, fireRate=3.2f, damage=8f,
                wage=8,  power=3, computeNeed=1, shotStyle=1, color=new Color(0.31f,0.64f,0.88f), desc="Fast fire, weak hits (AI-assisted)" },
            new TowerType { name="Full-Stack Eng",  badge="FSE",  cost=100, range=1.2f, fireRate=1.3f, damage=26f,
                wage=12, power=2, shotStyle=0, color=new Color(0.25f,0.71f,0.47f),
                desc="Full-stack: does Backend & Frontend tasks" },
            new TowerType { name="DevOps",          badge="DO",   cost=150, range=1.2f, fireRate=0.9f, damage=20f,
                wage=16, power=3, shotStyle=3, color=new Color(0.95f,0.63f,0.24f), splash=true, splashR=1.4f,
                desc="Splash deploy fix" },
            new TowerType { name="Security Eng",    badge="SEC",  cost=200, range=1.3f, fireRate=0.6f, damage=75f,
                wage=22, power=2, shotStyle=2, color=new Color(0.88f,0.32f,0.30f),
                desc="Hard hits, slow" },
            new TowerType { name="Architect",       badge="ARC",  cost=175, range=1.6f, fireRate=1.0f, damage=32f,
                wage=20, power=2, shotStyle=2, color=new Color(0.61f,0.43f,0.88f),
                desc="Long range" },
            new TowerType { name="Data Analyst",    badge="AN",   cost=90,  range=1.25f, fireRate=1.6f, damage=18f,
                wage=10, power=4, computeNeed=1, shotStyle=4, color=new Color(0.92f,0.78f,0.30f),
                desc="Spots anomalies early (AI-assisted)" },
            new TowerType { name="Database Admin",  badge="DBA",  cost=160, range=1.2f, fireRate=1.0f, damage=24f,
                wage=16, power=2, shotStyle=3, color=new Color(0.88f,0.44f,0.69f), splash=true, splashR=1.5f,
                desc="Optimizes data, clears tech-debt (splash)" },
            // Prompt Eng: the agentic AI option — big hits, heavy GPU per tower
            new TowerType { name="Prompt Eng",      badge="PE",   cost=210, range=1.5f,  fireRate=1.7f,  damage=40f,
                wage=24, power=8, computeNeed=3, shotStyle=4, color=new Color(0.18f,0.76f,0.76f),
                desc="Agentic AI: clean code, big hits (heavy GPU)" },
            // the wildcard tower: cheap, does any task, but heavy AI use and piles tech-debt
            new TowerType { name="Vibe Coder",       badge="VIBE", cost=40, range=1f, fireRate=3.6f, damage=4f,
                wage=3, power=6, computeNeed=2, shotStyle=1, color=new Color(0.55f,0.57f,0.64f),
                desc="WILD CARD: does any task, but heavy AI & piles tech-debt" },
        };
        // vibeCoder is found by exact name, and CanDoTask and IsNativeForTask compare t.Kind
        // against it by reference. Renaming the Vibe Coder entry would leave this field without
        // that entry and turn off the wildcard rule. If two entries shared the name, the last one
        // would win.
        foreach (var t in towerTypes) if (t.name == "Vibe Coder") vibeCoder = t;

        // ---- enemy roster (named after coding bugs/chaos) ----
        // Enemy CATEGORIES: each enemy is a bug of a category, and its counter is the matching role.
        nullRef = new EnemyType { name="NullReference", badge="NRE",  hp=42f, speed=1.6f, reward=8,  size=0.32f, cat=PeakCategory.Logic, color=CatColor(PeakCategory.Logic) };
        // RaceCondition trades hit points for speed: 26 hp at speed 3.0, against NullReference's
        // 42 hp at 1.6, and it pays one less reward.
        race    = new EnemyType { name="RaceCondition", badge="RC",   hp=26f, speed=3.0f, reward=7,  size=0.28f, cat=PeakCategory.Concurrency, color=CatColor(PeakCategory.Concurrency) };
        infLoop = new EnemyType { name="InfiniteLoop",  badge="LOOP", hp=72f, speed=1.8f, reward=12, size=0.34f, cat=PeakCategory.Perf, color=CatColor(PeakCategory.Perf) };
        // MemoryLeak, InfiniteLoop and Perf Bottleneck all share the Perf category, so RoleForCat
        // names ARC, the Architect, as their counter.
        memLeak = new EnemyType { name="MemoryLeak",    badge="LEAK", hp=130f, speed=1.0f, reward=16, size=0.40f, cat=PeakCategory.Perf, color=CatColor(PeakCategory.Perf) };
        exploit = new EnemyType { name="Security Exploit", badge="XPL", hp=60f, speed=2.2f, reward=14, size=0.33f, cat=PeakCategory.Security, color=CatColor(PeakCategory.Security) };
        // AI Hallucination, Prompt Injection and Model Drift share the AI category, which
        // RoleForCat maps to PE, the Prompt Eng badge.
        hallucination = new EnemyType { name="AI Hallucination", badge="HALU", hp=50f, speed=2.0f, reward=11, size=0.33f, cat=PeakCategory.AI, color=CatColor(PeakCategory.AI) };
        bottleneck = new EnemyType { name="Perf Bottleneck", badge="PERF", hp=96f, speed=1.4f, reward=15, size=0.36f, cat=PeakCategory.Perf, color=CatColor(PeakCategory.Perf) };
        // small glitch + splitter (splits into glitches on death)
        glitch    = new EnemyType { name="Glitch",       badge="GL",  hp=18f, speed=3.4f, reward=4,  size=0.22f, cat=PeakCategory.Logic, color=CatColor(PeakCategory.Logic) };
        // glitch has to be assigned before this line, because the initializer reads the glitch
        // field right now. Swapping these two lines would leave splitInto holding whatever glitch
        // held before. splitN=2 asks for two glitches per split.
        heisenbug = new EnemyType { name="Heisenbug",    badge="HSB", hp=80f, speed=1.7f, reward=18, size=0.38f, cat=PeakCategory.Logic, color=new Color(0.62f,0.42f,0.86f),
                                    splitInto=glitch, splitN=2 };
        // deadlock = tanky (Concurrency), data corruption (Security), blinker (Concurrency)
        deadlock       = new EnemyType { name="Deadlock",        badge="DLK",  hp=180f, speed=0.85f, reward=20, size=0.42f, cat=PeakCategory.Concurrency, color=CatColor(PeakCategory.Concurrency) };
        dataCorruption = new EnemyType { name="Data Corruption", badge="CRPT", hp=70f,  speed=2.0f, reward=16, size=0.34f, cat=PeakCategory.Security, color=CatColor(PeakCategory.Security) };
        blinker        = new EnemyType { name="Blinker",         badge="BLNK", hp=54f,  speed=1.4f, reward=13, size=0.32f, cat=PeakCategory.Concurrency, color=new Color(0.55f,0.95f,0.95f) };
        // category-countered enemies
        legacyCode = new EnemyType { name="Legacy Code",     badge="LGCY", hp=150f, speed=0.9f, reward=15, size=0.40f, cat=PeakCategory.Debt, color=CatColor(PeakCategory.Debt) };
        // SQL Injection joins Security Exploit and Data Corruption in the Security category, so
        // SEC is the counter for all three.
        injection  = new EnemyType { name="SQL Injection",      badge="SQLI", hp=66f, speed=2.3f, reward=15, size=0.34f, cat=PeakCategory.Security, color=CatColor(PeakCategory.Security) };
        promptInject = new EnemyType { name="Prompt Injection", badge="PINJ", hp=58f, speed=2.1f, reward=14, size=0.34f, cat=PeakCategory.AI, color=CatColor(PeakCategory.AI) };
        diskFull   = new EnemyType { name="Disk Full",       badge="DISK", hp=112f, speed=1.0f, reward=14, size=0.38f, cat=PeakCategory.Infra, color=CatColor(PeakCategory.Infra) };
        // Enemies with their own Color literal, such as DDoS Flood, Config Drift, Blinker and
        // Heisenbug, keep their category for countering but do not use the CatColor tint.
        ddos       = new EnemyType { name="DDoS Flood",      badge="DDOS", hp=20f, speed=3.2f, reward=6, size=0.26f, cat=PeakCategory.Infra, color=new Color(0.30f,0.85f,0.92f) };
        configDrift = new EnemyType { name="Config Drift",   badge="CFG",  hp=88f, speed=1.3f, reward=13, size=0.34f, cat=PeakCategory.Infra, color=new Color(0.20f,0.66f,0.80f) };
        // migration fail (Tech-debt) and model drift (AI)
        dataLoss   = new EnemyType { name="Migration Fail",  badge="MIGR", hp=160f, speed=0.85f, reward=18, size=0.42f, cat=PeakCategory.Debt, color=CatColor(PeakCategory.Debt) };
        modelDrift = new EnemyType { name="Model Drift",     badge="DRFT", hp=78f,  speed=1.6f, reward=15, size=0.36f, cat=PeakCategory.AI, color=new Color(0.72f,0.40f,0.92f) };
        // ProductionOutage and the persona bosses set boss=true and give no cat, so cat keeps its
        // default value.
        boss       = new EnemyType { name="ProductionOutage", badge="BOSS", hp=1600f, speed=0.85f, reward=220, size=0.62f, color=new Color(0.85f,0.2f,0.7f), boss=true };
        // human boss personas
        powerUser    = new EnemyType { name="Power User",    badge="PERF", hp=1100f, speed=1.5f, reward=160, size=0.56f, color=new Color(0.95f,0.55f,0.20f), boss=true };
        hackerUser   = new EnemyType { name="Hacker User",   badge="SEC",  hp=820f,  speed=2.4f, reward=180, size=0.50f, color=new Color(0.35f,0.95f,0.55f), boss=true };
        enterpriseClient = new EnemyType { name="Enterprise Client", badge="LOAD", hp=2200f, speed=0.75f, reward=240, size=0.66f, color=new Color(0.35f,0.55f,0.95f), boss=true };
        // personas reads the three fields at this point, so it must come after their assignments.
        // Reassigning powerUser or the others later does not change what this array holds.
        personas = new EnemyType[] { powerUser, hackerUser, enterpriseClient };
        // latency spike
        latency  = new EnemyType { name="Latency Spike", badge="LAT", hp=28f, speed=3.6f, reward=6, size=0.30f, cat=PeakCategory.Infra, color=CatColor(PeakCategory.Infra) };
        // Investor: drops no cash when killed
        investor = new EnemyType { name="Investor", badge="VC", hp=170f, speed=1.05f, reward=0, size=0.48f, color=new Color(1f,0.84f,0.30f), investor=true };
        // ---- CASCADE FAILURE wave ----
        // a cascading-failure boss with its herd, retry-storm and backpressure escort (no cash rewards)
        cascade = new EnemyType { name="Cascading Failure", badge="CASC", hp=440f, speed=1.35f, reward=0, size=0.46f, color=new Color(0.86f,0.18f,0.26f), boss=true };
        // The cascade escort is split by role. Herd and retry are fast and fragile (16 and 24 hp
        // at speeds 3.3 and 2.7), while backpressure is slow and tanky (240 hp at 0.8). None of
        // them sets boss or cat.
        herd    = new EnemyType { name="Thundering Herd",  badge="HERD", hp=16f,  speed=3.3f, reward=0, size=0.26f, color=new Color(0.95f,0.82f,0.25f) };
        retry   = new EnemyType { name="Retry Storm",      badge="RETRY", hp=24f, speed=2.7f, reward=0, size=0.28f, color=new Color(0.98f,0.55f,0.25f) };
        backpressure = new EnemyType { name="Backpressure",badge="BACK", hp=240f, speed=0.8f, reward=0, size=0.46f, color=new Color(0.25f,0.72f,0.70f) };
    }

    /// <summary>
    /// Gives the shared tint for a category, which the enemy types above use unless they set their
    /// own color. Any value without a case falls through to gray.
    /// </summary>
    static Color CatColor(PeakCategory c)
    {
        switch (c) {
            case PeakCategory.Logic: return new Color(0.78f,0.80f,0.84f);
            case PeakCategory.Concurrency: return new Color(0.96f,0.86f,0.25f);
            case PeakCategory.Perf: return new Color(0.98f,0.55f,0.16f);
            case PeakCategory.Infra: return new Color(0.27f,0.80f,0.88f);
            case PeakCategory.Security: return new Color(0.92f,0.22f,0.24f);
            case PeakCategory.AI: return new Color(0.82f,0.32f,0.90f);
            case PeakCategory.Debt: return new Color(0.62f,0.45f,0.30f);
        }
        return Color.gray;
    }
    /// <summary>
    /// Gives the display label for a category. Four labels differ from the enum names: Perf becomes
    /// Performance, Infra becomes Infra/Latency, AI becomes AI Hallucination and Debt becomes
    /// Tech-debt. Unlisted values give an empty string.
    /// </summary>
    static string CatName(PeakCategory c)
    {
        switch (c) {
            case PeakCategory.Logic: return "Logic"; case PeakCategory.Concurrency: return "Concurrency";
            case PeakCategory.Perf: return "Performance"; case PeakCategory.Infra: return "Infra/Latency";
            case PeakCategory.Security: return "Security"; case PeakCategory.AI: return "AI Hallucination"; case PeakCategory.Debt: return "Tech-debt";
        }
        return "";
    }
    // badge of the tower type that counters a category
    static string RoleForCat(PeakCategory c)
    {
        // Worked case: a MemoryLeak has cat Perf, so this returns "ARC". These strings must stay
        // equal to the badge fields in towerTypes, because badge checks in this class are exact
        // string comparisons.
        switch (c) { case PeakCategory.Logic: return "QA"; case PeakCategory.Concurrency: return "FSE"; case PeakCategory.Perf: return "ARC";
            case PeakCategory.Infra: return "DO"; case PeakCategory.Security: return "SEC"; case PeakCategory.AI: return "PE"; case PeakCategory.Debt: return "DBA"; }
        // An unlisted category returns the empty string. If that string is passed on,
        // RoleAvailable treats it as always available and CanDoTask as a task any tower can do.
        return "";
    }
    // ====================== STAFFING / TASK FIT ======================
    bool HaveRole(string badge)
    {
        // A null roster counts as not having the role.
        if (towers == null) return false;
        // A tower with hireLeft above zero is skipped. Agent towers count here, unlike in
        // HaveHumanRole.
        foreach (var t in towers) if (t.Kind.badge == badge && t.hireLeft <= 0) return true;
        return false;
    }
    bool HaveHumanRole(string badge)
    {
        if (towers == null) return false;
        // Same test as HaveRole, but it skips towers flagged isAgent, for checks that need a
        // person in the role.
        foreach (var t in towers) if (!t.isAgent && t.Kind.badge == badge && t.hireLeft <= 0) return true;
        return false;
    }
    // shop availability: owning the role, OR owning a wildcard VIBE (excluded from ARC/SEC)
    bool RoleAvailable(string badge)
    {
        // An empty badge means there is no requirement, so it is available even when the team is
        // empty.
        if (badge == "" || HaveRole(badge)) return true;
        if (HaveRole("VIBE") && badge != "ARC" && badge != "SEC") return true; // wildcard covers any normal biz role
        // a hired, fully trained tower specialized into the role also makes it available
        if (towers != null) foreach (var t in towers) if (t.hireLeft <= 0 && t.trainLeft <= 0 && t.specialty == badge) return true;
        // Worked case: with only a hired Vibe Coder, RoleAvailable("DBA") is true through the
        // wildcard. RoleAvailable("SEC") stays false until a SEC tower, or a SEC specialist with
        // both hireLeft and trainLeft at zero or less, is on the team.
        return false;
    }
    // A Modeler = a Data Analyst or Architect, by type or by specialty.
    bool IsModeler(Tower t) => t.Kind.badge == "AN" || t.Kind.badge == "ARC"
        || t.specialty == "AN" || t.specialty == "ARC";
    /// <summary>
    /// Applies the same modeler test as IsModeler, but only to towers able to work now: hired, not
    /// on vacation and with no sick sprints left. A modeler on vacation therefore makes this false,
    /// even though IsModeler alone would accept them.
    /// </summary>
    bool HasModeler()
    {
        if (towers == null) return false;
        foreach (var t in towers) if (t.hireLeft <= 0 && !t.onVacation && t.sickSprints <= 0
            && (t.Kind.badge == "AN" || t.Kind.badge == "ARC" || t.specialty == "AN" || t.specialty == "ARC")) return true;
        return false;
    }
    // Native fit: VIBE's wild card only counts for the biz roles (ARC/SEC need a human)
    bool CanDoTask(Tower t, string requires)
    {
        // No requirement means any tower fits.
        if (requires == "") return true;
        // MODELER tasks return here, so only Data Analysts and Architects, by type or by
        // specialty, qualify. Neither the Vibe wildcard nor the category fallback below is tried
        // for them.
        if (requires == MODELER) return IsModeler(t);
        if (t.Kind.badge == requires || t.specialty == requires) return true;
        // The wildcard Vibe Coder takes any badge except ARC and SEC. It is matched by reference
        // against the entry found in BuildTypes.
        if (t.Kind == vibeCoder && requires != "ARC" && requires != "SEC") return true;
        // a human with some level in the role's category can also do the task
        if (!t.isAgent && CatLevel(t, RoleCat(requires)) > 0) return true;
        // Towers flagged isAgent never pass through the category-level fallback, so they need a
        // native match by badge, specialty or the wildcard.
        return false;
    }
    // can any hired member of the team do this task?
    bool TeamCanBuild(string requires)
    {
        // Only finished hires count. Unlike HasModeler, this ignores vacation and sickness, so an
        // absent member still lets the team build.
        if (towers == null) return false;
        foreach (var t in towers)
            if (t.hireLeft <= 0 && CanDoTask(t, requires)) return true;
        return false;
    }
    // NATIVE fit only (role, specialty or the Vibe wildcard; no category-level fallback)
    bool IsNativeForTask(Tower t, string requires)
    {
        // Same rules as CanDoTask minus the category-level fallback. A human with some level in a
        // role's category passes CanDoTask but fails here unless their badge, specialty or the
        // wildcard matches.
        if (requires == "") return true;
        if (requires == MODELER) return IsModeler(t);
        return t.Kind.badge == requires || t.specialty == requires
            || (t.Kind == vibeCoder && requires != "ARC" && requires != "SEC");
    }
}
