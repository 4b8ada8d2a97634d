/*
 * Holds the game's whole state as fields: enemy and tower type tables, business counters, track
 * geometry, panel flags and tuning constants. It also has small helpers for colour shading,
 * procedural sprites, sound and display settings kept in PlayerPrefs, management-style multipliers
 * and virtual-canvas scaling. The sprite makers paint 32x32 images on a PixelCanvas, and later
 * shapes cover earlier ones, so call order is layer order. Awake builds the data tables, missions,
 * strategies, features, the endless-mode mission, routes and textures. It then restores the unlock
 * count and any saved resolution, and only then sets the app to the menu state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

public partial class VibeTowerDefense : MonoBehaviour {
    // ---------- Static data tables ----------
    TowerType[] towerTypes;

    TowerType vibeCoder;
    EnemyType nullRef;
    EnemyType race;

    EnemyType infLoop;
    EnemyType memLeak;
    EnemyType boss;
    EnemyType latency;
    EnemyType investor;
    EnemyType cascade;
    EnemyType herd;
    EnemyType retry;
    EnemyType backpressure;
    EnemyType exploit;

    EnemyType hallucination;
    EnemyType bottleneck;
    EnemyType heisenbug;
    EnemyType glitch;
    EnemyType deadlock;
    EnemyType dataCorruption;
    EnemyType blinker;
    EnemyType legacyCode;
    EnemyType injection;
    EnemyType promptInject;

    EnemyType diskFull;
    EnemyType ddos;
    EnemyType configDrift;
    EnemyType dataLoss;
    EnemyType modelDrift;

    EnemyType powerUser;
    EnemyType hackerUser;
    EnemyType enterpriseClient;
    EnemyType[] personas;

    // ---------- Business state ----------
    int money, users;
    int wave, selectedIndex;
    int lastRevenue;
    int lastPayroll;
    int lastElectricity;
    int lastHosting;
    int leaksThisWave, usersAtWaveStart, churnedThisWave;
    int defended, gotThrough;
    int defendedThisWave;
    int launchBy;
    bool finalBossLeaked;
    AppState app;
    Mission[] missions;
    Mission curMission;
    int selMission;

    // ---------- Settings ----------
    float techDebt;
    int vibeCodersOnProject = 0;

    AudioSource audioSrc;
    AudioSource musicSrc;
    bool settingsOpen;
    int strategyChoice = -1;
    int maxWaves;
    int breaches;
    bool menuEndless;
    bool menuScores;
    float cutsceneT;
    int cutsceneKind;
    bool cutsceneSkip;
    const float CUTSCENE_LEN = 4.6f;
    VideoPlayer outroVP;
    RenderTexture outroRT;
    AudioSource outroAudio;
    int outroPlaying;
    AudioClip sndShoot, sndKill, sndLeak, sndUp, sndWave, musicClip;
    float shootSndCd;

    // ---------- Track ----------
    List<Vector2Int> pathCells;
    HashSet<Vector2Int> pathSet;
    Vector2[] pathPts;
    float[] segLen;
    float totalLen;
    int spawnPathRot;
    int milestonePhase;
    int phaseLeakAcc;
    int milestoneOverdue;
    int milestoneScore;

    Strat[] strats;
    Feature[] features;
    bool backlogOpen;

    bool endless;
    Mission endlessMission;

    // ---------- Contract board ----------
    int contractsDone;
    int contractSeq;
    int deployedApps;
    Contract crContract;
    CTask crNewTask;
    float crTimer;
    Rect crRect;
    Vector2 boardScroll;
    bool docsOwned, qualityPanelOpen;
    float codeQuality;
    int prodSprints, prodLeakSprints, gpuBurned;
    int profitFailSprints, overtime;
    int mgmtStyle;
    bool certified;

    bool launched;
    int launchWave, launchUserBase;
    Rect backlogRect;
    int featuresShipped;
    int peakUsers, maxTechDebt;
    int finalScore, bestScore;
    bool newBest;
    bool touchUI;

    // ---------- Transformer stacks ----------
    int computeCapacity;
    int tokens;
    int serverCapacity;
    int waitingUsers;
    int infraModel;
    bool edgeOwned;
    int threat;
    int marketingTeam;
    int salesTeam;
    int benefitsTeam;
    int nightShift;
    int outsourceTeam;
    int legalTeam;
    bool fraudSysOwned;
    bool onPremLLM;
    int prepTab;
    int marketingMask;
    bool marketingPanelOpen;
    int salesMask;
    bool salesPanelOpen;
    int aiModel;
    bool tokenPanelOpen;
    bool skillTreeOpen;
    bool hwPanelOpen, swPanelOpen;
    bool mgmtPanelOpen;
    Vector2 mgmtScroll;
    bool specPanelOpen;
    bool infraPanelOpen;
    bool benefitsPanelOpen;
    int benefitsMask;
    int llmUse;
    bool isNight;
    float perkTimer, outsourceTimer, agentWorkTimer, toastLeft;
    bool cloudFailover;
    bool cbOwned, bulkheadOwned, rateLimiterOwned, autoscalerOwned;

    Rect appRect;
    bool appPanelOpen; Rect appPanelRect;
    bool pipelinePanelOpen; Rect pipelinePanelRect;
    bool depPanelOpen; Rect depPanelRect;
    bool legalPanelOpen; Rect legalPanelRect;
    bool rolloutPanelOpen; Rect rolloutPanelRect;
    bool killSwitchUsedThisWave;
    int rolloutCaughtThisWave;

    int freeHireLevel;

    bool introOpen;
    float startCountdown;

    int featurePendingBugs;
    int deployStack, rolloutTier;
    bool depBotOwned;
    float depRot;
    bool powerOutageNext;
    float outageTimer;
    PeakCategory peakCat; int peakSurge, peakUserBoost;
    bool peakHitThisWave;

    Tower selectedTower;
    int buyLevel;
    Rect panelRect;
    Rect prepActionsRect;
    Phase phase;
    float spawnTimer, spawnInterval, sprintTimer;
    bool paused, gameOver, won;
    Rect playRect;

    float cell;
    Vector2 gridOrigin;
    Texture2D white, disc, wizTex, srvTex, ring, grad, vig;
    GUIStyle labelStyle;

    const string MODELER = "@MODELER";
    const float CROSS_SKILL = 0.45f;
    const float SKILL_GAP_MUL = 0.55f;
    float sprintWorked;
    const float AGENT_DEV = 0.5f;
    Tower placingAgentFor;
    Tower movingTower;
    const int MAX_SKILL = 3;
    const float NIGHT_FACTOR = 1.18f;
    const float COURSE_CAT_BONUS = 0.05f;
    const int AGENT_GPU = 3;
    const float SPRINT_LEN = 34f;
    const float WAGE_TO_USD = 2600f;

    /// <summary>
    /// Being static, this flag is shared by every instance of the class rather than held per
    /// component.
    /// </summary>
    static bool harnessNoDeps;
    float researchPower;
    const float STARTUP_FP_MUL = 0.45f;
    const float STARTUP_XP_MUL = 2.5f;
    const float STARTUP_WAGE_MUL = 0.75f;

    const int COLS = 18;
    const int ROWS = 10;
    const int MAX_WAVES = 20;
    const float PREP_TIME = 8f;
    const int START_BUDGET = 320;
    const int START_USERS = 100;
    const int REV_PER_USER = 3;
    const int START_COMPUTE = 5;
    const int PROFIT_GRACE = 4;
    const int MAX_LEVEL = 3;
    const float BASE_FIREPOWER = 0.95f;
    const float HW_RANGE_STEP = 0.25f;
    const float MX_SPECIALIST = 1.7f;
    const float MX_OFFROLE = 0.65f;
    const float MX_EXPERTONLY = 0.32f;
    const float MX_VIBE_EXPERT = 0.18f;
    const float MORALE_WIP_PER_OVER = 0.05f;
const float MORALE_AWAY_DRAG = 0.24f;
    const float MORALE_VAC_RIPPLE = 3f;
    const float MORALE_SICK_RIPPLE = 3f;
    const float DEBT_DEVBUG_MULT = 0.3f;
const float RARE_BUG_BASE = 0.04f;
    const float RARE_BUG_INSTA = 0.14f;
    const float RARE_BUG_DEBT = 0.1f;
    const float LEAK_DEBT = 1.5f;
    const float LEAK_DEBT_BOSS = 5f;
    const float LEAK_DEBT_PRE = 1f;
    const float LEAK_DEBT_PRE_BOSS = 3f;
    const float SHIELD_PENALTY = 0.32f;
    const float VIBE_DEV = 0.3f;

    // ---------- Colour helpers ----------
    static Color Dark(Color c, float f) {
        Color result = Color.Lerp(c, Color.black, f);
        result.a = c.a;
        return result;
    }

    /// <summary>
    /// The same as Dark but blending toward white, so f 0.3 on a red channel of 0.5 yields 0.65,
    /// with alpha again left unchanged.
    /// </summary>
    static Color Lite(Color c, float f) {
        Color result = Color.Lerp(c, Color.white, f);
        result.a = c.a;
        return result;
    }

    // ---------- Procedural sprites ----------
    Texture2D MakeDev(Color acc) {
        return MakeDev(acc, false);
    }

    /// <summary>
    /// Body shapes sit at low y and the headband at y 26.5, so larger y is higher in the sprite;
    /// each later shape paints over the ones before it.
    /// </summary>
    Texture2D MakeDev(Color acc, bool shades) {
        Color skin = new Color(0.96f, 0.8f, 0.64f);
        Color hair = new Color(0.2f, 0.15f, 0.1f);
        Color pupil = new Color(0.1f, 0.1f, 0.13f);
        PixelCanvas px = new PixelCanvas(32, 32);
        // hoodie and hood
        px.Disc(16f, 4f, 12.5f, acc);
        // This darker disc is centred below the canvas, so only its upper part falls inside and
        // shades the lower hoodie.
        px.Disc(16f, -2f, 11f, Dark(acc, 0.3f));
        px.Disc(16f, 9f, 4.2f, acc);
        px.Rect(13f, 8f, 6f, 5f, skin);
        // head
        px.Disc(16f, 22f, 8.2f, hair);
        px.Disc(16f, 18f, 7.6f, skin);
        // Ears are drawn before the headphones so that the cups cover them.
        px.Disc(8.6f, 18.5f, 1.7f, skin);
        px.Disc(23.4f, 18.5f, 1.7f, skin);
        // headphones
        px.Disc(8.4f, 18.5f, 3.4f, acc);
        px.Disc(23.6f, 18.5f, 3.4f, acc);
        px.Disc(8.4f, 18.5f, 1.7f, Dark(acc, 0.45f));
        px.Disc(23.6f, 18.5f, 1.7f, Dark(acc, 0.45f));
        px.Rect(7.5f, 26.5f, 17f, 2.4f, acc);
        // Shades replace the eyes with two dark lenses joined by a bridge, each with a small
        // glint.
        if (shades) {
            Color lens = new Color(0.06f, 0.06f, 0.09f);
            Color glint = new Color(0.55f, 0.9f, 0.98f);
            px.Disc(12.5f, 18.7f, 2.4f, lens);
            px.Disc(19.5f, 18.7f, 2.4f, lens);
            px.Rect(10f, 18.2f, 12f, 1.6f, lens);
            px.Disc(13.3f, 19.4f, 0.7f, glint);
            px.Disc(20.3f, 19.4f, 0.7f, glint);
        } else {
            px.Disc(12.5f, 18.7f, 2.5f, Color.white);
            px.Disc(19.5f, 18.7f, 2.5f, Color.white);
            px.Disc(12.5f, 18.5f, 1.15f, pupil);
            px.Disc(19.5f, 18.5f, 1.15f, pupil);
            px.Rect(14.5f, 18.2f, 3f, 1f, pupil);
        }
        // mouth
        px.Rect(13.8f, 13.8f, 4.4f, 1.3f, new Color(0.62f, 0.34f, 0.34f));
        return px.ToTex();
    }

    /// <summary>
    /// Layers go from back to front: legs and antennae first, then the outlined shell, then the
    /// head and eyes on top.
    /// </summary>
    Texture2D MakeBug(Color body) {
        Color ink = new Color(0.08f, 0.08f, 0.1f);
        PixelCanvas px = new PixelCanvas(32, 32);
        // legs on both sides
        for (int side = -1; side <= 1; side += 2) {
            // side runs only -1 and +1, putting three legs at x 6 on the left and three at x 23 on
            // the right.
            float x = side < 0 ? 6 : 23;
            px.Rect(x, 11f, 3.5f, 1.4f, ink);
            px.Rect(x, 15f, 3.5f, 1.4f, ink);
            px.Rect(x, 19f, 3.5f, 1.4f, ink);
        }
        // antennae
        px.Rect(11.5f, 25f, 1.4f, 5f, ink);
        px.Rect(18.5f, 25f, 1.4f, 5f, ink);
        px.Disc(11.6f, 30.5f, 1.7f, body);
        px.Disc(19.6f, 30.5f, 1.7f, body);
        // shell
        px.Disc(16f, 14f, 10.6f, Dark(body, 0.45f));
        px.Disc(16f, 14f, 9.4f, body);
        px.Disc(16f, 10.5f, 5.2f, Lite(body, 0.3f));
        px.Disc(13f, 13f, 1.7f, Dark(body, 0.3f));
        px.Disc(19.5f, 16f, 1.5f, Dark(body, 0.3f));
        // head and eyes
        px.Disc(16f, 21.5f, 6.6f, Dark(body, 0.4f));
        px.Disc(16f, 21.5f, 5.6f, body);
        px.Disc(13f, 22.5f, 2.6f, Color.white);
        px.Disc(19f, 22.5f, 2.6f, Color.white);
        px.Disc(13f, 22f, 1.2f, ink);
        px.Disc(19f, 22f, 1.2f, ink);
        return px.ToTex();
    }

    /// <summary>
    /// Staff and gem come first, so the robe drawn next covers the lower end of the staff.
    /// </summary>
    Texture2D MakeWizard() {
        Color robe = new Color(0.46f, 0.26f, 0.7f);
        Color gem = new Color(0.92f, 0.32f, 0.86f);
        Color skin = new Color(0.95f, 0.8f, 0.66f);
        Color beard = new Color(0.86f, 0.86f, 0.92f);
        Color staff = new Color(0.45f, 0.3f, 0.18f);
        PixelCanvas px = new PixelCanvas(32, 32);
        // staff with glowing gem
        px.Rect(23f, 2f, 1.8f, 13f, staff);
        px.Disc(24f, 16.5f, 3.6f, gem);
        px.Disc(24f, 16.5f, 1.8f, Lite(gem, 0.5f));
        // robe
        px.Disc(16f, 4f, 11f, robe);
        px.Disc(16f, -3f, 9f, Dark(robe, 0.3f));
        // face
        px.Disc(16f, 16f, 6.4f, skin);
        px.Disc(13.4f, 16.5f, 1f, new Color(0.15f, 0.85f, 0.95f));
        px.Disc(18.6f, 16.5f, 1f, new Color(0.15f, 0.85f, 0.95f));
        px.Disc(16f, 11f, 6.2f, beard);
        // hat
        px.Disc(16f, 21f, 8.6f, Dark(robe, 0.25f));
        // Builds a tapered cone: halfWidth shrinks linearly from 7.5 at y 21 to 0.6 at y 31, so at
        // y 26 it is 4.05 and the row spans x 11.95 to 20.05.
        for (int y = 21; y <= 31; y++) {
            float halfWidth = Mathf.Lerp(7.5f, 0.6f, (y - 21) / 10f);
            px.Rect(16f - halfWidth, y, halfWidth * 2f, 1.2f, robe);
        }
        px.Rect(8f, 21.5f, 16f, 1.8f, gem);
        px.Disc(16f, 31.5f, 1.6f, gem);
        return px.ToTex();
    }

    /// <summary>
    /// Five drive slots are placed at y = 24 - slot*4.2, giving 24, 19.8, 15.6, 11.4 and 7.2. Their
    /// LEDs alternate green on even slots and orange on odd ones.
    /// </summary>
    Texture2D MakeServer() {
        Color chassis = new Color(0.24f, 0.25f, 0.3f);
        PixelCanvas px = new PixelCanvas(32, 32);
        px.Rect(6f, 3f, 20f, 26f, chassis);
        px.Rect(6f, 27.4f, 20f, 1.6f, Dark(chassis, 0.4f));
        for (int slot = 0; slot < 5; slot++) {
            float y = 24f - slot * 4.2f;
            px.Rect(9f, y, 11f, 1.8f, Dark(chassis, 0.45f));
            px.Disc(22f, y + 0.9f, 1f, slot % 2 == 0 ? new Color(0.3f, 0.9f, 0.4f) : new Color(0.95f, 0.55f, 0.2f));
        }
        return px.ToTex();
    }

    // ---------- Sound & display ----------
    float VolOf() {
        if (volStep == 0) return 0f;
        if (volStep == 1) return 0.5f;
        return 1f;
    }

    string VolLabel() {
        if (volStep == 0) return "Sound: OFF";
        if (volStep == 1) return "Sound: Half";
        return "Sound: Full";
    }

    /// <summary>
    /// The modulo makes the step cycle 0, 1, 2, 0. The new level is applied globally through
    /// AudioListener and stored under vtd_vol, and Save writes it out immediately.
    /// </summary>
    void CycleVolume() {
        volStep = (volStep + 1) % 3;
        AudioListener.volume = VolOf();
        PlayerPrefs.SetInt("vtd_vol", volStep);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Stores the same keys that Awake reads back at startup, so the chosen resolution and
    /// fullscreen state return on the next launch.
    /// </summary>
    void ApplyDisplay(int w, int h, bool fs) {
        Screen.SetResolution(w, h, fs);
        PlayerPrefs.SetInt("vtd_resW", w);
        PlayerPrefs.SetInt("vtd_resH", h);
        PlayerPrefs.SetInt("vtd_fs", fs ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Only a left-button double-click toggles fullscreen. The null check covers calls where no GUI
    /// event is being processed, and Use consumes the event so other controls do not also react to
    /// the click.
    /// </summary>
    void MaybeDoubleClickFullscreen() {
        Event e = Event.current;
        if (e != null && e.type == EventType.MouseDown && e.button == 0 && e.clickCount == 2) {
            Screen.fullScreen = !Screen.fullScreen;
            PlayerPrefs.SetInt("vtd_fs", Screen.fullScreen ? 1 : 0);
            PlayerPrefs.Save();
            e.Use();
        }
    }

    // ---------- Management style modifiers ----------
    float MgmtDev() {
        if (mgmtStyle == 1) return 1.15f;
        if (mgmtStyle == 2) return 0.85f;
        if (mgmtStyle == 3) return 0.88f;
        return 1f;
    }

    /// <summary>
    /// Style 2 raises firing by 18% while MgmtDev cuts its development to 0.85, MgmtMood lowers
    /// mood by 0.22 and MgmtReview adds 0.08.
    /// </summary>
    float MgmtFire() {
        if (mgmtStyle == 2) return 1.18f;
        if (mgmtStyle == 1) return 0.92f;
        return 1f;
    }

    float MgmtMood() {
        if (mgmtStyle == 0) return 0.1f;
        if (mgmtStyle == 2) return -0.22f;
        if (mgmtStyle == 3) return 0.03f;
        return 0f;
    }

    float MgmtReview() {
        return mgmtStyle == 2 ? 0.08f : 0f;
    }

    /// <summary>
    /// Style 3 has the strongest effect at 0.55 and style 0 gives 0.85; both also add a small
    /// positive mood offset in MgmtMood.
    /// </summary>
    float MgmtStabilityMul() {
        if (mgmtStyle == 3) return 0.55f;
        if (mgmtStyle == 0) return 0.85f;
        return 1f;
    }

    // ---------- Virtual canvas ----------
    void ComputeCanvas() {
        bool touchPlaying = touchUI && app == AppState.Playing;
        float baseHeight = touchPlaying ? 700f : 720f;
        uiScale = Mathf.Max(0.1f, Mathf.Min(Screen.height / baseHeight, Screen.width / 1200f));
        viewWidth = Screen.width / uiScale;
        viewHeight = Screen.height / uiScale;
        TOP = touchPlaying ? 84f : 58f;
        BOTTOM = touchPlaying ? 150f : 112f;
    }

    /// <summary>
    /// Works only in touch mode: a drag inside the viewport scrolls opposite the finger motion. The
    /// offset is clamped to 0..contentH minus the viewport height, so with content 900 high in a
    /// 400 viewport it stays within 0..500. Content shorter than the viewport stays at 0.
    /// </summary>
    void TouchScroll(Rect viewport, ref Vector2 scroll, float contentH) {
        if (!touchUI) return;
        Event e = Event.current;
        if (e.type == EventType.MouseDrag && viewport.Contains(e.mousePosition)) {
            scroll.y = Mathf.Clamp(scroll.y - e.delta.y, 0f, Mathf.Max(0f, contentH - viewport.height));
            e.Use();
        }
    }

    /// <summary>
    /// Indices 0 to 2 have their own colours; every other index, including negatives, gets the
    /// purple fallback.
    /// </summary>
    Color ModelColor(int i) {
        switch (i) {
            case 0: return new Color(0.45f, 0.7f, 0.98f);
            case 1: return new Color(0.86f, 0.6f, 0.36f);
            case 2: return new Color(0.3f, 0.85f, 0.6f);
        }
        return new Color(0.75f, 0.45f, 0.95f);
    }

    // ---------- Startup ----------
    void Awake() {
        Application.runInBackground = true;
        // Touch mode is switched on by touch hardware, a mobile platform, or a page URL containing
        // ui=touch. The IsNullOrEmpty check keeps Contains from running on a missing URL.
        touchUI = Input.touchSupported || Application.isMobilePlatform
            || (!string.IsNullOrEmpty(Application.absoluteURL) && Application.absoluteURL.Contains("ui=touch"));
        BuildTypes();
        BuildMissions();
        BuildStrats();
        BuildFeatures();
        // The endless mission uses huge wave and breach limits so that they act as no limit in
        // play, and it starts with a 900 budget and no users.
        endlessMission = new Mission {
            name = "Your Agency", tag = "software house",
            blurb = "Run a dev agency: take client contracts, ship them, get paid. Survive as long as you can.",
            theme = new Color(0.3f, 0.78f, 0.92f), hpMult = 1f, churnMult = 1f, waves = 99999,
            startBudget = 900, startUsers = 0, regLaw = "", breachLimit = 999, penaltyPerLeak = 4,
            lowLatency = false, aiActNeedsSecurity = false
        };
        pathCount = 1;
        BuildRoutes();
        MakeTextures();
        // Clamping keeps a missing or out-of-range saved value within 1..missions.Length, and 1
        // unlocks only the first mission. This line reads missions.Length, so BuildMissions must
        // run before it.
        unlockedCount = Mathf.Clamp(PlayerPrefs.GetInt("vtd_unlocked", 1), 1, missions.Length);
        // Saved resolutions are skipped on WebGL. On other platforms they are applied only when
        // both width and height were stored, since 0 is the default meaning nothing was saved, and
        // fullscreen defaults to on.
        if (Application.platform != RuntimePlatform.WebGLPlayer) {
            int resW = PlayerPrefs.GetInt("vtd_resW", 0);
            int resH = PlayerPrefs.GetInt("vtd_resH", 0);
            if (resW > 0 && resH > 0) {
                Screen.SetResolution(resW, resH, PlayerPrefs.GetInt("vtd_fs", 1) == 1);
            }
        }
        // Set last, after every table and texture exists, so the menu opens on fully built data.
        app = AppState.Menu;
    }
}
