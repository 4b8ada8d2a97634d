/*
 * Declares the data classes the game runs on and the serialisable forms it saves them in. Apart
 * from PixelCanvas, these classes hold only fields and their defaults; PixelCanvas paints discs
 * and rectangles into a colour array and turns it into a texture. Runtime objects refer to each
 * other directly, as Tower.parent, DevTask.FeatureRef and the WorkUnit fields do. The save forms
 * use ints instead, such as STower.parentIdx and SContract.attackCat, each defaulting to -1.
 * SaveData keeps the active tasks as separate lists per field, so they match up only when written
 * and read in the same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Model types: staff, work, missions, effects, and the save forms.
public partial class VibeTowerDefense : MonoBehaviour
{
    enum AppState { Menu, Briefing, Playing }
    enum Phase { Prep, Spawning, Cleanup, Build, Idle, PreSprint, Setup }
    /// <summary>
    /// The order is the one CatName, RoleForCat, PracCat and covBuf (3 Infra, 4 Security) index by.
    /// </summary>
    enum PeakCategory { Logic, Concurrency, Perf, Infra, Security, AI, Debt }

    // ---------------- staff ----------------
    class Tower
    {
        public TowerType Kind;
        public Vector2Int cell;
        public Vector2 pos;
        public float Cooldown, specialCd;
        public int level;
        public float xp;
        public int invested;
        public float hireTime, hireLeft;          // hiring countdown: no work until it ends
        /// <summary>
        /// Mood starts at 100 for each new Tower, and trueSkillMul and familiar start at 1 until
        /// they are set.
        /// </summary>
        public float mood = 100f;
        public bool fighting;
        public float utilFight, utilDev, utilOnline;
        // skills & equipment
        public int trained, trainedDev, hwLevel, swLevel, skillTier, coursesMask, promptLevel;
        /// <summary>
        /// Defaults to an empty string, so a new Tower never holds null here.
        /// </summary>
        public string specialty = "";
        public float trainLeft;
        public bool wasTraining;
        // persona (hiring gamble)
        public int aiPersona;
        public int wantBenefit = -1;              // benefit index wanted, -1 = none
        public bool prefersHandsOn, gritty;
        public float trueSkillMul = 1f, familiar = 1f;
        public int probation;
        // people events
        public bool metOneOnOne, oneOnOneDone, onVacation;
        public float vacLeft;
        public int leaveNotice, leaveSprints, sickSprints, promoteWaitSprints;
        public int shift;                         // 0 day, 1 night, 2 24h
        // AI
        public bool aiEnabled, localLlm;
        public bool isAgent;
        public Tower parent;                      // the PE that runs this agent
        public int agentCount;
        public bool abSlow, abChain;
    }

    // ---------------- product work ----------------
    class Feature
    {
        public string name, pro, con;
        public int users, budget, bugs, penalty, attackN;
        public float debt, effort;
        public EnemyType attack;
        /// <summary>
        /// requires and dep default to empty strings, so a Feature built without setting them holds
        /// no null there.
        /// </summary>
        public string requires = "";
        public bool required;
        public int tier;
        public string dep = "";                   // name prefix of the feature this one builds on
        public bool dataFirstDone;
    }

    class DevTask
    {
        public Feature FeatureRef;
        public float progress, actualEffort;
        public bool isDataFirst;
        public int prio, workers;
    }

    class Contract
    {
        public string name, client, internalEffect = "";
        public int reward, penalty, slaRevenue, deadline, serverNeed, cpuNeed, ramNeed;
        public EnemyType attack;
        public int attackN;
        public float effort, estEffort, progress, deliveredTimer;
        public bool sla, deployed, isStartup, blockedNotified;
        public int prio;
        /// <summary>
        /// The list is created with the Contract, so a new Contract starts with an empty tasks list
        /// rather than null.
        /// </summary>
        public List<CTask> tasks = new List<CTask>();
    }

    class CTask
    {
        public string name, requires = "";
        public float effort, progress;
        public int workers;
    }

    class WorkUnit
    {
        public int prio, seq;
        public string req;
        public DevTask DevWork;
        public CTask ContractTask;
    }

    // ---------------- campaign ----------------
    class Mission
    {
        public string name, tag, blurb, lesson = "";
        public Color theme;
        /// <summary>
        /// hpMult and churnMult start at 1 unless a mission sets them.
        /// </summary>
        public float hpMult = 1f, churnMult = 1f;
        public int waves, startBudget, startUsers, usersGoal;
        public string regLaw = "";
        public int breachLimit, penaltyPerLeak;
        public bool lowLatency, aiActNeedsSecurity;
    }

    class Strat
    {
        public string name, difficulty, desc;
        /// <summary>
        /// A strategy that sets nothing keeps multipliers of 1 and int deltas of 0.
        /// </summary>
        public float wageMul = 1f, debtMul = 1f;
        public int budgetDelta, userDelta, gpuDelta;
        public string freeTower = "";
    }

    class Course
    {
        public string name;
        public PeakCategory cat;
        public int cost;
        public Course(string name, PeakCategory cat, int cost) { this.name = name; this.cat = cat; this.cost = cost; }
    }

    // ---------------- track & effects ----------------
    class PathRoute
    {
        /// <summary>
        /// cells starts as an empty list, while pts and seg stay null until they are assigned.
        /// </summary>
        public List<Vector2Int> cells = new List<Vector2Int>();
        public Vector2[] pts;
        public float[] seg;
        public float total;
    }

    class Shot
    {
        public Tower src;
        public Enemy target;
        public Vector2 to;
        public Color color;
        public float life, maxLife;
    }

    class Burst
    {
        public Vector2 Position;
        public float Radius;
        public Color Tint;
        public float life, max;
    }

    /// <summary>
    /// The canvas the procedural sprites are painted on. y grows upward, as in a texture; a pixel
    /// is painted when its centre lies inside the shape.
    /// </summary>
    class PixelCanvas
    {
        /// <summary>
        /// px holds w * h colours row by row, with pixel (x, y) at index y * w + x.
        /// </summary>
        readonly int w, h;
        readonly Color[] px;
        public PixelCanvas(int w, int h) { this.w = w; this.h = h; px = new Color[w * h]; }

        /// <summary>
        /// Scans only the circle's bounding box, clamped to the canvas, and overwrites each pixel
        /// whose centre lies within r. For example, Disc(4, 4, 1.5) scans rows and columns 2 to 6,
        /// paints pixel (3, 3) at distance 0.71 and skips (2, 2) at 2.12.
        /// </summary>
        public void Disc(float cx, float cy, float r, Color c)
        {
            for (int y = Mathf.Max(0, Mathf.FloorToInt(cy - r)); y < Mathf.Min(h, Mathf.CeilToInt(cy + r) + 1); y++)
                for (int x = Mathf.Max(0, Mathf.FloorToInt(cx - r)); x < Mathf.Min(w, Mathf.CeilToInt(cx + r) + 1); x++)
                    if (Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(cx, cy)) <= r) px[y * w + x] = c;
        }

        /// <summary>
        /// Paints pixels whose centres fall in [rx, rx + rw) and [ry, ry + rh), with the bounds
        /// found by rounding up from edge minus 0.5: Rect(1, 0, 2, 1) paints columns 1 and 2 of row
        /// 0. Like Disc, it overwrites without blending, so the order of painting decides what
        /// shows.
        /// </summary>
        public void Rect(float rx, float ry, float rw, float rh, Color c)
        {
            for (int y = Mathf.Max(0, Mathf.CeilToInt(ry - 0.5f)); y < Mathf.Min(h, Mathf.CeilToInt(ry + rh - 0.5f)); y++)
                for (int x = Mathf.Max(0, Mathf.CeilToInt(rx - 0.5f)); x < Mathf.Min(w, Mathf.CeilToInt(rx + rw - 0.5f)); x++)
                    px[y * w + x] = c;
        }

        public Texture2D ToTex()
        {
            // The texture has no mipmaps and is clamped at its edges; SetPixels takes px in the
            // same row order, and Apply uploads it.
            Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            t.SetPixels(px);
            t.Apply();
            t.wrapMode = TextureWrapMode.Clamp;
            return t;
        }
    }

    // ---------------- save forms (JsonUtility: public fields) ----------------
    [Serializable]
    class SaveData
    {
        /// <summary>
        /// All lists start empty rather than null, so a new SaveData can be filled with Add
        /// straight away.
        /// </summary>
        public bool endless, launched, docsOwned, cloudFailover, cbOwned, bulkheadOwned, rateLimiterOwned, autoscalerOwned,
            edgeOwned, certified, fraudSysOwned, onPremLLM, depBotOwned;
        public int selMission, strategyChoice, wave, maxWaves, money, users, tokens, computeCapacity, serverCapacity,
            diskCapacity, ramCapacity, vibeCodersOnProject, maxTechDebt, freeHireLevel, infraModel, deployStack, rolloutTier,
            launchWave, launchUserBase, breaches, featuresShipped, contractsDone, contractSeq, deployedApps, launchBy,
            defended, gotThrough, milestonePhase, milestoneScore, marketingTeam, salesTeam, nightShift, outsourceTeam,
            benefitsTeam, benefitsMask, aiModel, aiReason, marketingMask, salesMask, legalTeam, agencyLevel;
        public float techDebt, stability, popularity, codeQuality, popPct, wageWant, wagePaid, pipelineHealth, depRot, specClarity;
        public List<string> freeRoster = new List<string>();
        public List<STower> towers = new List<STower>();
        public List<SContract> board = new List<SContract>(), active = new List<SContract>(), live = new List<SContract>();
        public List<int> deployedFeatures = new List<int>(), activeFeat = new List<int>(), dataFirstDoneIdx = new List<int>();
        public List<float> activeProg = new List<float>(), activeActual = new List<float>(), qaCov = new List<float>();
        public List<bool> activeIsDataFirst = new List<bool>();
    }

    [Serializable]
    class STower
    {
        /// <summary>
        /// Tower fields with no match here, such as xp, invested, Cooldown and the hiring timers,
        /// have no place in this form.
        /// </summary>
        public int type, cx, cy, parentIdx = -1;
        public int level, trained, trainedDev, hwLevel, swLevel, skillTier, coursesMask, promptLevel, aiPersona, wantBenefit,
            leaveNotice, leaveSprints, shift, probation;
        public bool prefersHandsOn, gritty, metOneOnOne, isAgent, abSlow, abChain, aiEnabled, localLlm;
        /// <summary>
        /// Unlike Tower.specialty, this field has no default, so a new STower holds null here until
        /// it is set.
        /// </summary>
        public string specialty;
        public float mood, trueSkillMul, familiar;
    }

    [Serializable]
    class SContract
    {
        public string name, client, internalEffect;
        /// <summary>
        /// Contract.prio and blockedNotified have no field here.
        /// </summary>
        public int reward, penalty, slaRevenue, deadline, serverNeed, cpuNeed, ramNeed, attackCat = -1, attackN;
        public float effort, estEffort, progress, deliveredTimer;
        public bool sla, deployed, isStartup;
        public List<SCTask> tasks = new List<SCTask>();
    }

    [Serializable]
    class SCTask
    {
        /// <summary>
        /// CTask.workers has no field here.
        /// </summary>
        public string name, requires;
        public float effort, progress;
    }
}
