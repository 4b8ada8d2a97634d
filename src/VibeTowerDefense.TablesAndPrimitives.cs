/*
 * Holds the per-instance game state and the static lookup tables for a partial MonoBehaviour, plus
 * small nested record classes for towers, enemy types and live enemies, and a set of
 * immediate-mode GUI drawing helpers. DrawApp builds the PROD panel from DrawRect, DrawDisc,
 * DrawOutline and DrawLabel, reads stability, popularity, techDebt and users, and writes appRect
 * as a side effect. DrawLabel and DrawDisc change shared GUI state (labelStyle, GUI.color) on
 * every call, so they must run inside an OnGUI pass. StartupMission, StartupCoast and StartupFpMul
 * are predicates over curMission that scale values only on gentle, low-numbered missions.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour
{
    float TOP = 58f, BOTTOM = 112f;

    // ---------------- state ----------------
    int volStep = 2;

    // ---------------- tower types ----------------
    class TowerType
    {
        /// <summary>
        /// Plain data record with no behaviour. Each field is written and read by code elsewhere in
        /// the partial class.
        /// </summary>
        public string name;
        public string badge;
        public string desc;
        public int cost;
        public float range, fireRate, damage;
        public Color color;
        public bool splash;
        public float splashR;
        public Texture2D tex;
        public int wage;
        public int computeNeed;
        public int power;
        public int shotStyle;
    }

    /// <summary>
    /// Enemy template shared by every Enemy that points to it through kind. splitInto and splitN
    /// pair a child template with a count.
    /// </summary>
    class EnemyType
    {
        public string name;
        public string badge;
        public float hp, speed, size;
        public int reward;
        public Color color;
        public Texture2D tex;
        public bool boss;
        public bool investor;
        public PeakCategory cat;
        /// <summary>
        /// splitInto is a reference to another EnemyType, so split chains are whatever the table
        /// code links together.
        /// </summary>
        public EnemyType splitInto; public int splitN;
    }

    /// <summary>
    /// Live per-spawn enemy. It copies its hp figures but refers back to its shared EnemyType
    /// through kind, so editing kind fields changes every enemy of that type.
    /// </summary>
    class Enemy
    {
        public EnemyType kind;
        public float hp, maxHp;
        public float dist;                      // cumulative path distance
        public int pathIdx;                     // path lane (0 .. pathCount-1)
        public Vector2 pos;
        public float slowTimer;
        /// <summary>
        /// alive starts true. Code that removes enemies can flag them first instead of changing the
        /// list during iteration.
        /// </summary>
        public bool shielded, alive = true;
        /// <summary>
        /// Starts at 2.5 for each new Enemy, not at zero.
        /// </summary>
        public float blinkCd = 2.5f;
    }
    List<Tower> towers = new List<Tower>();
    List<Enemy> enemies = new List<Enemy>();
    List<Shot> shots = new List<Shot>();
    List<Burst> bursts = new List<Burst>();
    /// <summary>
    /// A HashSet of grid cells gives constant-time checks for whether a cell is taken, and ignores
    /// a cell added twice.
    /// </summary>
    HashSet<Vector2Int> occupied = new HashSet<Vector2Int>();
    readonly List<EnemyType> spawnQueue = new List<EnemyType>();
    readonly List<EnemyType> pendingExtras = new List<EnemyType>();
    readonly List<PathRoute> routes = new List<PathRoute>();
    int pathCount = 1;
    float popPct = 100f;
    /// <summary>
    /// Starts at -1, below any real percentage, so it can mean that nothing has been recorded yet.
    /// </summary>
    float finalDestroyPct = -1f;
    int unlockedCount = 1;
    string overTitle = "";
    string overMsg = "";
    // working buffers — allocated once, reused
    int[] asgBuf = new int[64];
    /// <summary>
    /// Fixed at 64 slots, like asgBuf, so code that indexes these buffers must stay under 64
    /// entries or resize them.
    /// </summary>
    float[] powBuf = new float[64];
    readonly List<Contract> crBuf = new List<Contract>();
    float earlyMult = 1f;
    readonly List<PeakCategory> catBuf = new List<PeakCategory>();
    readonly List<object> planBuf = new List<object>();
    readonly List<Enemy> splitPending = new List<Enemy>();
    // scratch buffers (avoid per-frame allocations)
    readonly List<string> wipNames = new List<string>();
    readonly List<Feature> backlog = new List<Feature>();
    readonly List<float> wipFracs = new List<float>();
    readonly List<Feature> offerBuf = new List<Feature>();
    readonly List<bool> wipQual = new List<bool>();
    // ---------- product / business depth ----------
    float stability = 100f;      // PROD stability: user-visible health
    /// <summary>
    /// Clamped use is assumed in DrawApp, which divides by 100 to get a 0–1 lerp factor for the pop
    /// text colour.
    /// </summary>
    float popularity = 50f;       // brand awareness (0-100)
    float debtMult = 1f;
    float wageMult = 1f;
    float specClarity = 1f;
    float pipelineHealth = 1f;
    float electricityMult = 1f;
    float hwMarket = 1f;
    string activeEvent = "";
    string peakName = ""; string peakDesc = ""; int peakWave = -1;
    float prepBw = 142f;
    float gameSpeed = 1f;

    // ---------- live task board ----------
    readonly List<DevTask> activeTasks = new List<DevTask>();
    /// <summary>
    /// Keyed by the Feature object reference, so two distinct Feature instances get separate
    /// entries even if they look equal.
    /// </summary>
    readonly Dictionary<Feature, float> wipProgMemo = new Dictionary<Feature, float>();
    readonly Dictionary<Feature, float> wipEffMemo = new Dictionary<Feature, float>();
    readonly List<Feature> deployedFeatures = new List<Feature>();
    readonly List<Contract> contractBoard = new List<Contract>();
    readonly List<Contract> activeContracts = new List<Contract>();
    readonly List<Contract> liveContracts = new List<Contract>();
    /// <summary>
    /// Seven slots, the same count as the non-negative PracCat values 0–6.
    /// </summary>
    readonly float[] covBuf = new float[7];
    float[] qaCov = new float[7];        // per-role test coverage 0-1
    int agencyLevel = 1;
    float wageWant = 1f, wagePaid = 1f;
    float crCooldown = 14f;
    /// <summary>
    /// Default 1280×720 view. DrawApp clamps the panel's x against viewWidth.
    /// </summary>
    float viewWidth = 1280f, viewHeight = 720f, uiScale = 1f, aiThrottle = 1f; int diskCapacity = 4, ramCapacity = 32;
    int peAgentType = 1;
    /// <summary>
    /// Indexes the three-entry Reason arrays below. For example, 2 (High) picks ReasonPower 1.12
    /// and ReasonTokMul 2.4, so tokens cost 2.4 times as much for a 12% power gain.
    /// </summary>
    int aiReason = 1;       // Reasoning: 0 Low / 1 Medium / 2 High
    string toast = "";
    readonly List<string> freeRoster = new List<string>();
    readonly List<WorkUnit> wUnits = new List<WorkUnit>();

    // ---------------- data tables ----------------
    static readonly string[] LvlName = { "Junior", "Medior", "Senior", "Tech Lead" };
    /// <summary>
    /// LvlName, LvlDmg, LvlRange, LvlRate and LvlWage are parallel four-entry arrays indexed by
    /// level 0–3. A Tech Lead (index 3) gets 4.8× damage, 1.42× range, 2.05× rate and 3.4× wage.
    /// </summary>
    static readonly float[] LvlDmg = { 1f, 1.85f, 3.1f, 4.8f };
    static readonly float[] LvlRange = { 1f, 1.12f, 1.26f, 1.42f };
    static readonly float[] LvlRate = { 1f, 1.28f, 1.62f, 2.05f };
    static readonly float[] LvlWage = { 1f, 1.6f, 2.4f, 3.4f };
    /// <summary>
    /// SwHaste and SwDev are five-entry arrays that line up with SwName and SwPerk. Index 0 is the
    /// neutral 1.0 and index 4 is +15%.
    /// </summary>
    static readonly float[] SwHaste = { 1f, 1.02f, 1.05f, 1.1f, 1.15f };
    static readonly float[] SwDev = { 1f, 1.02f, 1.05f, 1.1f, 1.15f };
    static readonly string[] MgmtName = { "Scrum", "Kanban", "Micromanagement", "Waterfall" };
    static readonly string[] MktName = { "LinkedOut (B2B)", "Goggle Ads", "SEO / Content", "Social / Viral" };
    static readonly string[] MktDesc =
    {
        "B2B reach — strong on regulated / enterprise projects",
        "Paid ads — fast user growth, but expensive",
        "Organic growth — raises popularity, cheap, slow",
        "Cheap & viral — lots of users, but volatile (churn)"
    };
    /// <summary>
    /// Parallel to MktName and MktDesc, with four entries each and the same order.
    /// </summary>
    static readonly int[] MktCost = { 12, 30, 8, 11 };
    static readonly string[] SalName = { "Inbound demos", "Outbound (cold)", "Enterprise deals", "Partnerships" };
    static readonly string[] SalDesc =
    {
        "Converts popularity into users (demos / leads)",
        "Cold outreach — steady growth, pricier",
        "Big contracts — many users, but needs SOCKS2/ISO-ish cert",
        "Partners / integrations — slow but steady user income"
    };
    /// <summary>
    /// Parallel to SalName and SalDesc, with four entries each.
    /// </summary>
    static readonly int[] SalCost = { 14, 20, 18, 13 };
    static readonly string[] BenefitName = { "Masseur & Physio", "Company Psychologist", "Free Lunches", "Gym Membership", "Team Buildings", "Home Office / Flex" };
    static readonly string[] BenefitDesc =
    {
        "weekly massages — eases crunch",
        "mental health support — fewer burnouts",
        "catered food — happier devs",
        "fitness perk — healthier team",
        "offsites & parties — morale + bonding",
        "remote & flexible hours — less stress"
    };
    /// <summary>
    /// Parallel to BenefitName and BenefitDesc, with six entries each.
    /// </summary>
    static readonly int[] BenefitCost = { 60, 90, 50, 60, 80, 70 };
    /// <summary>
    /// HwName and HwPerk are five-entry parallel arrays ordered from baseline to strongest.
    /// </summary>
    static readonly string[] HwName =
    {
        "Office Laptop (i-Meh, 8GB)",
        "MapleBook Air M3 (16GB)",
        "MapleBook Pro 14 — M4 Pro, 32GB",
        "MapleBook Pro 16 — M4 Max, 64GB",
        "Threadshredder Workstation, 128GB"
    };
    static readonly string[] HwPerk =
    {
        "stock machine — baseline",
        "+range & +damage, runs cooler",
        "more RAM — bigger range, harder hits",
        "pro GPU — strong range & damage",
        "beast rig — max range & firepower"
    };
    static readonly string[] SwName = { "Notenope.exe", "Subprime Text", "VS Cope + Autopilot", "WetBrains IntelliShrug IDEA", "Full IDE + UML/Vis-No + dotfiles" };
    static readonly string[] SwPerk =
    {
        "raw-dogging code, zero autocomplete",
        "+haste: highlight, snippets, multi-cursor",
        "+haste: AI autocomplete pair-programmer",
        "+haste: smart refactor & inspections",
        "max haste: the whole toolchain, even diagrams"
    };
    /// <summary>
    /// Sixteen story texts in mission order, from the first mission to the last.
    /// </summary>
    static readonly string[] MissionStory =
    {
        "Day one. You, a laptop, and a dream: turn your vibe-coding into a REAL software studio. Goal — climb from this pet shop all the way to the systems humanity depends on. Cut corners and it WILL catch up. Everyone starts somewhere.",
        "Word got out you can actually ship. A productivity SaaS wants features — fast. Real users now, and real churn the moment you break something.",
        "A viral social app bets on you. Fame is fickle: one bad bug and the crowd stampedes to the next shiny thing.",
        "Black-Friday scale. The studio is growing — but so is the blast radius when checkout goes down mid-rush.",
        "Streaming money. Buffering = lost viewers. Welcome to latency that actually costs you revenue.",
        "Your first REGULATED client — a real-money casino. Now mistakes cost a licence, not just users. Training wheels off.",
        "Carrier-grade telco. Brutal SLAs, 24/7 uptime. People literally depend on this staying up.",
        "Patient records. GDPR. Leak this and the fines — and the guilt — are very real. Your work touches lives now.",
        "The AI gold rush. Ship fast — but the EU AI Act is watching: no Security Eng, no shipping AI to prod.",
        "Core banking. ZERO breach tolerance, hackers circling. This is where amateurs get wiped out.",
        "A crypto exchange. One breach and the funds — and your studio — vanish overnight. No second chances.",
        "You made it to GOVERNMENT. National scale, colossal penalties, GDPR + AI Act. Only the disciplined survive.",
        "Airline flight-ops. A single bug can ground — or worse — an aircraft. Lives ride on every deploy.",
        "Avionics. Zero tolerance, relentless sprints. The deep end: dev as a discipline, not a vibe.",
        "Top-secret military command & control. A breach has battlefield consequences. They trusted YOU with this.",
        "Planetary asteroid defense — the most critical deploy in history. From a pet shop to saving humanity. One bug and an asteroid gets through. No pressure."
    };
    /// <summary>
    /// ModelName, ModelCost, ModelTokens, ModelPower, ModelRate and ModelDesc are four-entry
    /// parallel arrays. Frontier (index 1) costs 120, gives 400 tokens, power 1.4 and rate 0.3,
    /// against Economy's 60, 700, 0.9 and 0.1.
    /// </summary>
    static readonly string[] ModelName = { "Economy", "Frontier", "Balanced", "Turbo" };
    static readonly int[] ModelCost = { 60, 120, 90, 70 };
    static readonly int[] ModelTokens = { 700, 400, 500, 480 };
    static readonly float[] ModelPower = { 0.9f, 1.4f, 1.15f, 0.95f };
    static readonly float[] ModelRate = { 0.1f, 0.3f, 0.18f, 0.13f };
    static readonly string[] ModelDesc =
    {
        "Huge context, strong value/token, light reasoning",
        "Top-tier reasoning, premium price, fewer tokens",
        "Balanced power at a fair price",
        "Fast and cheap, lighter on heavy reasoning"
    };
    static readonly string[] ReasonName = { "Low", "Medium", "High" };
    static readonly float[] ReasonPower = { 0.9f, 1f, 1.12f };
    static readonly float[] ReasonTokMul = { 0.55f, 1f, 2.4f };
    /// <summary>
    /// Four entries, rising from 1 to 12.
    /// </summary>
    static readonly int[] AgentCaps = { 1, 3, 7, 12 };
    /// <summary>
    /// Five entries. The first two are 0, so those choices have no capital cost.
    /// </summary>
    static readonly int[] InfraSwitchCapex = { 0, 0, 160, 380, 520 };
    static readonly string[] ClientNames = { "Acme Corp", "Globex", "Initech", "Hooli", "Umbrella", "Stark Ind.", "Wayne Ent.", "Wonka Co.", "Cyberdyne", "Soylent", "Vandelay", "Pied Piper", "Massive Dynamic", "Aperture", "Tyrell Corp" };
    static readonly string[] GovClients = { "NATO", "Pentagon", "EU Commission", "Central Bank", "National Health Service", "Space Agency", "Ministry of Defence", "Federal Reserve" };
    /// <summary>
    /// Each entry is a pair of task label and role code. The role codes are the same strings
    /// DrawSym switches on, so a code missing from that switch draws no glyph.
    /// </summary>
    static readonly string[][] CTaskDefs =
    {
        new[] { "Backend API", "FSE" },
        new[] { "Frontend UI", "FSE" },
        new[] { "Auth & login", "SEC" },
        new[] { "Database schema", "DBA" },
        new[] { "Payments", "SEC" },
        new[] { "Admin panel", "FSE" },
        new[] { "CI/CD pipeline", "DO" },
        new[] { "Testing & QA", "QA" },
        new[] { "AI features", "PE" },
        new[] { "Integrations", "ARC" },
        new[] { "Infra & scaling", "DO" },
        new[] { "Reporting", "AN" }
    };
    /// <summary>
    /// Five entries, not aligned with the eight-entry Prac arrays.
    /// </summary>
    static readonly int[] PatternCost = { 140, 120, 110, 160, 130 };
    /// <summary>
    /// PracName, PracRole, PracCat and PracDesc are eight-entry parallel arrays in the same order.
    /// </summary>
    static readonly string[] PracName =
    {
        "Unit Tests (JUnitish)",
        "Integration Tests",
        "Load / Perf Tests (k9)",
        "Monitoring & Alerting",
        "Security Pentest (OWOOPS)",
        "AI Evals & Guardrails",
        "Refactor / Pay tech-debt",
        "Documentation"
    };
    static readonly string[] PracRole = { "QA", "FSE", "ARC", "DO", "SEC", "PE", "DBA", "AN" };
    /// <summary>
    /// Documentation (index 7) has -1, a category outside the 0–6 range, so any code indexing a
    /// seven-slot array with this value must skip negatives.
    /// </summary>
    static readonly int[] PracCat = { 0, 1, 2, 3, 4, 5, 6, -1 };
    static readonly string[] PracDesc =
    {
        "Tests so you stop saying \"works on my machine\".",
        "Prove the microservices actually talk — not in standup.",
        "Find the bottleneck before Black Friday finds it for you.",
        "Dashboards nobody watches until prod is on fire.",
        "Hack yourself before a teenager in a hoodie does.",
        "Stop the LLM from confidently making things up.",
        "Delete the clever code. Past-you was not that smart.",
        "A README future-you will pretend to have read."
    };

    // ---------- in-studio UI ----------
    void DrawApp(Vector2 at)
    {
        // The panel is three cells wide and 2.25 tall. The x is clamped to stay 4 px inside the
        // view. With cell 40 and at.x 20, ax is 20 − 50.4 = −30.4, which is clamped to 4. Drawing
        // order matters: shadow, glow, body and then outline, so each later call paints over the
        // earlier ones.
        float w = cell * 3f, h = cell * 2.25f;
        float ax = Mathf.Clamp(at.x - w * 0.42f, 4f, viewWidth - w - 4f);   // keep it on screen
        Rect r = new Rect(ax, at.y - h * 0.5f, w, h);
        // Stores the drawn rectangle in appRect, so anything reading appRect sees where the panel
        // was last drawn.
        appRect = r;
        float deb = techDebt / 100f;
        DrawRect(new Rect(r.x + 5f, r.y + 7f, r.width, r.height), new Color(0f, 0f, 0f, 0.35f));
        // Glow alpha is 0.1·(1−deb)+0.02, fading from 0.12 with no debt to 0.02 at full debt.
        DrawDisc(new Vector2(r.center.x, r.center.y), h * 0.7f, new Color(0.3f, 0.85f, 0.5f, 0.1f * (1f - deb) + 0.02f));
        DrawRect(r, new Color(0.12f, 0.13f, 0.18f));
        DrawOutline(r, Color.Lerp(new Color(0.3f, 0.85f, 0.95f, 0.6f), new Color(0.95f, 0.25f, 0.25f, 0.9f), deb), 2f);
        // browser chrome
        float ch = cell * 0.42f;
        // The title bar height ch is 0.42 cells. The three dots sit at 0.55, 0.95 and 1.35 ch, and
        // the title text starts at 1.8 ch to clear them.
        DrawRect(new Rect(r.x, r.y, r.width, ch), new Color(0.08f, 0.09f, 0.13f));
        DrawDisc(new Vector2(r.x + ch * 0.55f, r.y + ch * 0.5f), ch * 0.15f, new Color(0.95f, 0.4f, 0.4f));
        DrawDisc(new Vector2(r.x + ch * 0.95f, r.y + ch * 0.5f), ch * 0.15f, new Color(0.95f, 0.8f, 0.3f));
        DrawDisc(new Vector2(r.x + ch * 1.35f, r.y + ch * 0.5f), ch * 0.15f, new Color(0.4f, 0.9f, 0.5f));
        DrawLabel(new Rect(r.x + ch * 1.8f, r.y, r.width, ch), AppName(), new Color(0.72f, 0.82f, 0.96f), Mathf.RoundToInt(cell * 0.2f), FontStyle.Bold, TextAnchor.MiddleLeft);
        // live server status light
        if (srvTex != null)
        {
            DrawSprite(new Rect(r.xMax - ch, r.y + ch * 0.1f, ch * 0.8f, ch * 0.8f), srvTex);
        }
        float y = r.y + ch + cell * 0.18f;
        DrawLabel(new Rect(r.x + cell * 0.28f, y, r.width * 0.46f, cell * 0.4f), PopShort() + " online", new Color(0.58f, 0.64f, 0.74f), Mathf.RoundToInt(cell * 0.16f), FontStyle.Normal, TextAnchor.MiddleLeft);
        Color usrBase = Color.Lerp(new Color(0.4f, 0.85f, 1f), new Color(0.95f, 0.4f, 0.4f), deb);
        // Font size shrinks as the user count gains digits: 0.5 cell below 1000, 0.38 from 1000
        // and 0.32 from 10000. This keeps the number inside its 46%-width box.
        DrawLabel(new Rect(r.x + cell * 0.26f, y + cell * 0.26f, r.width * 0.46f, cell * 0.7f), users.ToString(), usrBase, Mathf.RoundToInt(cell * (users >= 10000 ? 0.32f : users >= 1000 ? 0.38f : 0.5f)), FontStyle.Bold, TextAnchor.MiddleLeft);
        // popularity % + tech debt
        Color popColTxt = Color.Lerp(new Color(0.95f, 0.5f, 0.4f), new Color(0.5f, 0.9f, 0.6f), popularity / 100f);
        // Lerps from green to red as deb goes from 0 to 1. usrBase uses the same deb factor.
        Color debColTxt = Color.Lerp(new Color(0.5f, 0.9f, 0.6f), new Color(0.95f, 0.4f, 0.35f), deb);
        DrawLabel(new Rect(r.x + cell * 0.28f, r.yMax - cell * 0.74f, (r.width - cell * 0.5f) * 0.5f, cell * 0.30f), "pop " + Mathf.RoundToInt(popularity) + "%", popColTxt, Mathf.RoundToInt(cell * 0.15f), FontStyle.Bold, TextAnchor.MiddleLeft);
        DrawLabel(new Rect(r.center.x, r.yMax - cell * 0.74f, r.width * 0.5f - cell * 0.28f, cell * 0.30f), "debt " + Mathf.RoundToInt(techDebt) + "%", debColTxt, Mathf.RoundToInt(cell * 0.15f), FontStyle.Bold, TextAnchor.MiddleRight);
        DrawLabel(new Rect(r.x + cell * 0.28f, r.yMax - cell * 0.44f, r.width - cell * 0.5f, cell * 0.30f), "hosting " + MnyAbs(lastHosting) + "/spr", new Color(0.74f, 0.64f, 0.54f), Mathf.RoundToInt(cell * 0.14f), FontStyle.Bold, TextAnchor.MiddleLeft);
        // ---- PROD stability bar (right column) ----
        float stab = stability / 100f;
        // The bar fill width is barR.width·stab, so stability 50 fills half the track, and the
        // fill and the % text share the same green-to-red colour.
        Color barBase = Color.Lerp(new Color(0.95f, 0.35f, 0.3f), new Color(0.35f, 0.9f, 0.5f), stab);
        float bx = r.x + r.width * 0.48f, bw = r.width * 0.5f - cell * 0.1f;
        DrawLabel(new Rect(bx, y, bw, cell * 0.34f), "PROD stability", new Color(0.6f, 0.66f, 0.78f), Mathf.RoundToInt(cell * 0.15f), FontStyle.Normal, TextAnchor.MiddleRight);
        Rect barR = new Rect(bx, y + cell * 0.34f, bw, cell * 0.22f);
        DrawRect(barR, new Color(1f, 1f, 1f, 0.1f));
        DrawRect(new Rect(barR.x, barR.y, barR.width * stab, barR.height), barBase);
        DrawLabel(new Rect(bx, y + cell * 0.58f, bw, cell * 0.42f), Mathf.RoundToInt(stab * 100f) + "%", barBase, Mathf.RoundToInt(cell * 0.26f), FontStyle.Bold, TextAnchor.MiddleRight);
        // warning streaks while tech debt puts prod at risk
        if (deb > 0.04f)
        {
            // Warning streaks show only above 4% debt. The count is 1 + floor(deb·6), so debt 50%
            // gives 4 streaks and 100% gives 7.
            int streaks = 1 + (int)(deb * 6f);                      // more streaks as debt rises
            for (int s = 0; s < streaks; s++)
            {
                // Each streak scrolls down at 45 px/s and wraps over the panel height through
                // Mathf.Repeat. The 57 px offset per index spreads the streaks apart.
                float yy = r.y + Mathf.Repeat(Time.time * 45f + s * 57f, r.height);
                DrawRect(new Rect(r.x, yy, r.width, Mathf.Max(1f, cell * 0.05f)), new Color(0.95f, 0.25f, 0.25f, 0.12f + 0.22f * deb));
            }
            if (deb > 0.6f)
            {
                // Above 60% debt the streaks are joined by a DEGRADED tag under the title bar.
                DrawLabel(new Rect(r.x, r.y + ch + cell * 0.02f, r.width - cell * 0.2f, cell * 0.30f), "! DEGRADED", new Color(0.98f, 0.4f, 0.4f), Mathf.RoundToInt(cell * 0.18f), FontStyle.Bold, TextAnchor.MiddleRight);
            }
        }
        DrawLabel(new Rect(r.x, r.yMax + 1f, r.width, cell * 0.28f), "PROD", new Color(0.85f, 0.9f, 1f), Mathf.RoundToInt(cell * 0.20f), FontStyle.Bold, TextAnchor.MiddleCenter);
        DrawLabel(new Rect(r.x, r.y - cell * 0.30f, r.width, cell * 0.26f), "click → resilience", new Color(0.55f, 0.82f, 0.92f), Mathf.RoundToInt(cell * 0.16f), FontStyle.Bold, TextAnchor.MiddleCenter);
    }

    /// <summary>
    /// Draws a small glyph for a role code, centred on c and scaled by s. Line thickness is 0.2·s
    /// but never below 2 px. An unlisted code matches no case and draws nothing.
    /// </summary>
    void DrawSym(Vector2 c, float s, string k)
    {
        Color col = Color.white;
        float th = Mathf.Max(2f, s * 0.2f);
        Color bg = new Color(0.1f, 0.1f, 0.15f);
        switch (k)
        {
            case "QA":
                DrawRing(new Vector2(c.x - s * 0.15f, c.y - s * 0.15f), s * 0.5f, col);
                DrawLine(new Vector2(c.x + s * 0.18f, c.y + s * 0.18f), new Vector2(c.x + s * 0.6f, c.y + s * 0.6f), th, col);
                break;
            case "FSE":
                for (int i = 0; i < 3; i++) DrawRect(new Rect(c.x - s * 0.55f, c.y - s * 0.5f + i * s * 0.42f, s * 1.1f, s * 0.26f), col);
                break;
            case "DO":
                DrawRing(c, s * 0.55f, col);
                for (int i = 0; i < 4; i++)
                {
                    float a = i * Mathf.PI / 2f;
                    DrawRect(new Rect(c.x + Mathf.Cos(a) * s * 0.55f - s * 0.11f, c.y + Mathf.Sin(a) * s * 0.55f - s * 0.11f, s * 0.22f, s * 0.22f), col);
                }
                DrawDisc(c, s * 0.16f, col);
                break;
            case "SEC":
                DrawDisc(c, s * 0.58f, col);
                // The check mark is drawn in the dark bg colour over the white disc, so it reads
                // as a cut-out.
                DrawLine(new Vector2(c.x - s * 0.28f, c.y), new Vector2(c.x - s * 0.05f, c.y + s * 0.28f), th, bg);
                DrawLine(new Vector2(c.x - s * 0.05f, c.y + s * 0.28f), new Vector2(c.x + s * 0.32f, c.y - s * 0.28f), th, bg);
                break;
            case "ARC":
                DrawLine(new Vector2(c.x - s * 0.5f, c.y + s * 0.42f), new Vector2(c.x + s * 0.5f, c.y + s * 0.42f), th, col);
                DrawLine(new Vector2(c.x - s * 0.5f, c.y + s * 0.42f), new Vector2(c.x - s * 0.5f, c.y - s * 0.42f), th, col);
                DrawLine(new Vector2(c.x - s * 0.5f, c.y - s * 0.42f), new Vector2(c.x + s * 0.5f, c.y + s * 0.42f), th, col);
                break;
            case "AN":
                // Three bars share a baseline at c.y + 0.5·s and grow 0.32·s taller each step,
                // forming a rising chart.
                for (int i = 0; i < 3; i++) DrawRect(new Rect(c.x - s * 0.5f + i * s * 0.42f, c.y + s * 0.5f - (i + 1) * s * 0.32f, s * 0.28f, (i + 1) * s * 0.32f), col);
                break;
            case "DBA":
                for (int i = 0; i < 3; i++) DrawRect(new Rect(c.x - s * 0.5f, c.y - s * 0.5f + i * s * 0.42f, s * 1f, s * 0.28f), col);
                break;
            case "PE":
                DrawRect(new Rect(c.x - s * 0.08f, c.y - s * 0.58f, s * 0.16f, s * 1.16f), col);
                DrawRect(new Rect(c.x - s * 0.58f, c.y - s * 0.08f, s * 1.16f, s * 0.16f), col);
                DrawDiamond(c, s * 0.22f, col);
                break;
            case "VIBE":
                DrawRect(new Rect(c.x - s * 0.5f, c.y - s * 0.12f, s * 1f, s * 0.16f), col);
                DrawDisc(new Vector2(c.x - s * 0.28f, c.y + s * 0.02f), s * 0.2f, col);
                DrawDisc(new Vector2(c.x + s * 0.28f, c.y + s * 0.02f), s * 0.2f, col);
                break;
        }
    }

    /// <summary>
    /// Tints the disc texture by setting GUI.color, drawn in a 2·rad square centred on p. The old
    /// colour is restored afterwards so later GUI calls are not tinted.
    /// </summary>
    void DrawDisc(Vector2 p, float rad, Color c)
    {
        Color o = GUI.color; GUI.color = c;
        GUI.DrawTexture(new Rect(p.x - rad, p.y - rad, rad * 2f, rad * 2f), disc);
        GUI.color = o;
    }

    /// <summary>
    /// The night icon is a crescent: a dark disc of radius 6, shifted by (3.6, −2.4), is painted
    /// over a pale disc of radius 7. The day icon has eight rays every 45° from radius 8 to 11.5,
    /// then a core disc of radius 6.5.
    /// </summary>
    void DrawDayNight(Vector2 c, bool night)
    {
        if (night)
        {
            DrawDisc(c, 7f, new Color(0.88f, 0.91f, 1f));
            DrawDisc(c + new Vector2(3.6f, -2.4f), 6f, new Color(0.06f, 0.05f, 0.11f, 1f));
        }
        else
        {
            for (int i = 0; i < 8; i++)
            {
                float a = i * Mathf.PI / 4f;
                Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                DrawLine(c + d * 8f, c + d * 11.5f, 2f, new Color(1f, 0.82f, 0.3f));
            }
            DrawDisc(c, 6.5f, new Color(1f, 0.86f, 0.34f));
        }
    }

    /// <summary>
    /// Draws four strips of thickness t inside r, so the outline never grows the rect. The corners
    /// are painted twice.
    /// </summary>
    void DrawOutline(Rect r, Color c, float t = 1f)
    {
        DrawRect(new Rect(r.x, r.y, r.width, t), c);
        DrawRect(new Rect(r.x, r.yMax - t, r.width, t), c);
        DrawRect(new Rect(r.x, r.y, t, r.height), c);
        DrawRect(new Rect(r.xMax - t, r.y, t, r.height), c);
    }

    /// <summary>
    /// Every style property is reset on each call because labelStyle is shared, so no setting from
    /// a previous label carries over. The font size is never below 8.
    /// </summary>
    void DrawLabel(Rect r, string text, Color c, int size = 11, FontStyle fs = FontStyle.Normal, TextAnchor a = TextAnchor.MiddleCenter)
    {
        labelStyle.fontSize = Mathf.Max(8, size); labelStyle.normal.textColor = c; labelStyle.fontStyle = fs; labelStyle.alignment = a; labelStyle.wordWrap = false; labelStyle.clipping = TextClipping.Clip;
        // Pads the rect by ceil(0.45·fontSize) above and below, which is 5 px for size 11. This
        // stops glyphs from being clipped vertically while keeping the same vertical centre. The
        // width is not padded, and clipping trims horizontal overflow.
        float pad = Mathf.Ceil(labelStyle.fontSize * 0.45f);
        GUI.Label(new Rect(r.x, r.y - pad, r.width, r.height + pad * 2f), text, labelStyle);
    }

    /// <summary>
    /// True only when hpMult &lt; 1.1, regLaw equals "", breachLimit ≥ 999, aiActNeedsSecurity is
    /// false, churnMult ≤ 1.5 and selMission ≤ 4. Any one harsher setting disqualifies the mission.
    /// </summary>
    bool StartupMission()
    {
        return !(curMission.hpMult >= 1.1f || curMission.regLaw != "" || curMission.breachLimit < 999 || curMission.aiActNeedsSecurity)
            && curMission.churnMult <= 1.5f && selMission <= 4;
    }
    /// <summary>
    /// Adds four conditions to StartupMission: rateLimiterOwned, no leaks this wave, and money
    /// above four payrolls plus Dom(200). With lastPayroll 100, money must exceed 400 plus
    /// Dom(200).
    /// </summary>
    bool StartupCoast()
    {
        return StartupMission() && rateLimiterOwned && leaksThisWave == 0 && money > lastPayroll * 4 + Dom(200);
    }
    /// <summary>
    /// Returns STARTUP_FP_MUL only when StartupMission holds. Otherwise it returns 1, which leaves
    /// any value it multiplies unchanged.
    /// </summary>
    float StartupFpMul() { return StartupMission() ? STARTUP_FP_MUL : 1f; }
}
