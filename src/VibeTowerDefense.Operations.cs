using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour
{
	/// <summary>
	/// Builds a 16 s mono loop of four three-tone chords, each held 4 s, so 44100 × 16 = 705600
	/// samples cover the chord cycle exactly once.
	/// </summary>
	private AudioClip MakeMusic()
	{
		int num = 44100;
		float num2 = 16f;
		int num3 = (int)((float)num * num2);
		float[] array = new float[num3];
		float[][] array2 = new float[4][]
		{
			new float[3] { 220f, 261.63f, 329.63f },
			new float[3] { 174.61f, 220f, 261.63f },
			new float[3] { 261.63f, 329.63f, 392f },
			new float[3] { 196f, 246.94f, 293.66f }
		};
		for (int i = 0; i < num3; i++)
		{
			float num4 = (float)i / (float)num;
			// Chord index advances every 4 s and wraps at 4, e.g. t = 9.5 s picks row 2.
			int num5 = (int)(num4 / 4f) % 4;
			float num6 = 0f;
			float[] array3 = array2[num5];
			for (int j = 0; j < array3.Length; j++)
			{
				num6 += Mathf.Sin((float)Math.PI * 2f * array3[j] * num4);
			}
			// Three unit sines scaled by 0.05 keep the chord within ±0.15 before the extra layers
			// are added.
			num6 *= 0.05f;
			num6 += 0.04f * Mathf.Sin((float)Math.PI * 2f * (array3[0] * 0.5f) * num4);
			num6 += 0.012f * Mathf.Sin((float)Math.PI * 2f * array3[2] * 2f * num4) * (0.5f + 0.5f * Mathf.Sin(num4 * 1.3f));
			float num7 = num4 % 4f;
			// Per-chord swell rises over the first 0.6 s and falls over the last 0.8 s of each 4 s
			// chord; at 0.3 s in it is 0.5.
			float num8 = Mathf.Clamp01(Mathf.Min(num7 / 0.6f, (4f - num7) / 0.8f));
			// Maps the swell to a 0.6–1.0 gain, so a chord never drops to silence between changes.
			num6 *= 0.6f + 0.4f * num8;
			// A 0.4 s fade at both ends of the clip starts and ends it at zero amplitude, so the
			// loop seam has no jump.
			float num9 = Mathf.Clamp01(Mathf.Min(num4, num2 - num4) / 0.4f);
			array[i] = num6 * num9 * 0.8f;
		}
		AudioClip audioClip = AudioClip.Create("vtd-music", num3, 1, num, stream: false);
		audioClip.SetData(array, 0);
		return audioClip;
	}

	/// <summary>
	/// Generates a one-shot clip whose amplitude decays linearly from 1 to 0 over dur.
	/// </summary>
	private AudioClip Tone(string name, float dur, Func<float, float> wave)
	{
		int num = 44100;
		// At least one sample, because AudioClip.Create rejects a zero length.
		int num2 = Mathf.Max(1, (int)((float)num * dur));
		float[] array = new float[num2];
		for (int i = 0; i < num2; i++)
		{
			float num3 = (float)i / (float)num;
			float num4 = Mathf.Clamp01(1f - num3 / dur);
			array[i] = wave(num3) * num4;
		}
		AudioClip audioClip = AudioClip.Create(name, num2, 1, num, stream: false);
		audioClip.SetData(array, 0);
		return audioClip;
	}

	private void Play(AudioClip c, float vol = 1f)
	{
		if (audioSrc != null && c != null)
		{
			audioSrc.PlayOneShot(c, vol);
		}
	}

	/// <summary>
	/// Builds the ring sprite, the background gradient and the vignette overlay at runtime.
	/// </summary>
	private void MakeFx()
	{
		int num = 128;
		ring = new Texture2D(num, num, TextureFormat.RGBA32, mipChain: false);
		ring.wrapMode = TextureWrapMode.Clamp;
		float num2 = (float)num / 2f;
		// The outer ring radius is half the texture minus 1.5; the inner radius sits 128 ×
		// 0.045 = 5.76 px further in.
		float num3 = num2 - 1.5f;
		float num4 = num3 - (float)num * 0.045f;
		Color[] array = new Color[num * num];
		for (int i = 0; i < num; i++)
		{
			for (int j = 0; j < num; j++)
			{
				// Distance is measured from pixel centres (+0.5), so the ring stays symmetric
				// about the texture centre.
				float num5 = Vector2.Distance(new Vector2((float)j + 0.5f, (float)i + 0.5f), new Vector2(num2, num2));
				// Alpha is the distance inside the nearer ring edge, clamped, giving a roughly
				// one-pixel soft edge on both sides.
				float a = Mathf.Clamp01(Mathf.Min(num3 - num5, num5 - num4));
				array[i * num + j] = new Color(1f, 1f, 1f, a);
			}
		}
		ring.SetPixels(array);
		ring.Apply();
		Color color = new Color(0.063f, 0.047f, 0.133f);
		Color end = new Color(0.118f, 0.075f, 0.196f);
		int num6 = 256;
		grad = new Texture2D(1, num6, TextureFormat.RGBA32, mipChain: false);
		grad.wrapMode = TextureWrapMode.Clamp;
		Color[] array2 = new Color[num6];
		for (int k = 0; k < num6; k++)
		{
			// Dividing by 255 makes t reach exactly 1 on the last row. Unity's row 0 is the
			// bottom, so the first colour lands at the top.
			array2[k] = Color.Lerp(end, color, (float)k / ((float)num6 - 1f));
		}
		grad.SetPixels(array2);
		grad.Apply();
		int num7 = 128;
		vig = new Texture2D(num7, num7, TextureFormat.RGBA32, mipChain: false);
		vig.wrapMode = TextureWrapMode.Clamp;
		Color[] array3 = new Color[num7 * num7];
		float num8 = (float)num7 / 2f;
		float num9 = num8 * 1.32f;
		for (int l = 0; l < num7; l++)
		{
			for (int m = 0; m < num7; m++)
			{
				// Distance is normalised by 1.32 × half-size, so the corners reach about 1.07 and
				// get the full 0.34 darkening, while the centre stays clear.
				float num10 = Vector2.Distance(new Vector2((float)m + 0.5f, (float)l + 0.5f), new Vector2(num8, num8)) / num9;
				float b = Mathf.Clamp01(Mathf.SmoothStep(0.68f, 1.05f, num10)) * 0.34f;
				array3[l * num7 + m] = new Color(0f, 0f, 0f, b);
			}
		}
		vig.SetPixels(array3);
		vig.Apply();
	}

	/// <summary>
	/// Rebuilds all run state. The strategy deltas are applied after the base values, so they add
	/// to the mission budget and users and overwrite the 1.0 wage and debt multipliers.
	/// </summary>
	private void ResetGame()
	{
		Mission mission = curMission;
		// pathCount must be set before BuildRoutes.
		pathCount = PathCount();
		spawnPathRot = 0;
		BuildRoutes();
		money = Dom(mission.startBudget);
		users = 0;
		maxWaves = mission.waves + 8;
		launched = false;
		launchWave = 0;
		launchUserBase = mission.startUsers;
		wave = 0;
		selectedIndex = 0;
		lastRevenue = (lastPayroll = (lastElectricity = (lastHosting = (leaksThisWave = 0))));
		towers.Clear();
		enemies.Clear();
		shots.Clear();
		bursts.Clear();
		splitPending.Clear();
		occupied.Clear();
		spawnQueue.Clear();
		pendingExtras.Clear();
		phase = Phase.Prep;
		gameOver = (won = false);
		selectedTower = null;
		techDebt = 0f;
		vibeCodersOnProject = 1;
		computeCapacity = START_COMPUTE;
		aiThrottle = 1f;
		tokens = 300;
		ramCapacity = 32;
		edgeOwned = false;
		infraModel = 0;
		deployStack = 0;
		rolloutTier = 0;
		pipelineHealth = 1f;
		depRot = 0f;
		specClarity = 1f;
		depBotOwned = false;
		cloudFailover = false;
		featurePendingBugs = 0;
		powerOutageNext = false;
		outageTimer = 0f;
		electricityMult = 1f;
		hwMarket = 1f;
		activeEvent = "";
		threat = 0;
		peakName = "";
		peakDesc = "";
		peakWave = -1;
		peakHitThisWave = false;
		killSwitchUsedThisWave = false;
		rolloutCaughtThisWave = 0;
		cbOwned = false;
		bulkheadOwned = false;
		rateLimiterOwned = false;
		autoscalerOwned = false;
		appPanelOpen = false;
		marketingTeam = (salesTeam = 0);
		perkTimer = 0f;
		benefitsTeam = (legalTeam = 0);
		fraudSysOwned = false;
		onPremLLM = false;
		nightShift = (outsourceTeam = 0);
		isNight = false;
		outsourceTimer = 0f;
		agentWorkTimer = 0f;
		aiModel = 0;
		aiReason = 1;
		tokenPanelOpen = (skillTreeOpen = (hwPanelOpen = (swPanelOpen = (mgmtPanelOpen = false))));
		mgmtScroll = Vector2.zero;
		specPanelOpen = (infraPanelOpen = (pipelinePanelOpen = (depPanelOpen = (rolloutPanelOpen = (legalPanelOpen = (benefitsPanelOpen = false))))));
		benefitsMask = 0;
		prepTab = 0;
		marketingMask = (salesMask = 0);
		marketingPanelOpen = (salesPanelOpen = false);
		breaches = 0;
		overTitle = (overMsg = "");
		debtMult = (wageMult = 1f);
		featuresShipped = (finalScore = (bestScore = (maxTechDebt = 0)));
		newBest = false;
		activeTasks.Clear();
		backlog.Clear();
		backlogOpen = false;
		stability = 100f;
		popularity = 50f;
		deployedFeatures.Clear();
		wipProgMemo.Clear();
		wipEffMemo.Clear();
		contractBoard.Clear();
		activeContracts.Clear();
		liveContracts.Clear();
		contractsDone = (contractSeq = (deployedApps = 0));
		agencyLevel = 1;
		wageWant = (wagePaid = 1f);
		crContract = null;
		crNewTask = null;
		crCooldown = 14f;
		docsOwned = false;
		codeQuality = 0f;
		prodSprints = (prodLeakSprints = (gpuBurned = (profitFailSprints = 0)));
		defended = (gotThrough = (defendedThisWave = 0));
		popPct = 100f;
		finalDestroyPct = -1f;
		// Depends on maxWaves set above: a 10-wave mission gives 18 waves and a launch deadline of
		// round(7.2) = 7, with a floor of 3.
		launchBy = Mathf.Max(3, Mathf.RoundToInt((float)maxWaves * 0.4f));
		milestonePhase = (phaseLeakAcc = (milestoneOverdue = (milestoneScore = 0)));
		qaCov = new float[7];
		qualityPanelOpen = false;
		profitFailSprints = 0;
		overtime = 0;
		mgmtStyle = 0;
		certified = false;
		gameSpeed = 1f;
		paused = false;
		Strat selStrat = strats[Mathf.Clamp(strategyChoice, 0, strats.Length - 1)];
		money += selStrat.budgetDelta;
		launchUserBase += selStrat.userDelta;
		computeCapacity += selStrat.gpuDelta;
		wageMult = selStrat.wageMul;
		debtMult = selStrat.debtMul;
		introOpen = true;
		startCountdown = 0f;
		freeRoster.Clear();
		// The match is case-sensitive; any strategy without "Move fast" gets the FSE hire.
		string text = (selStrat.name.Contains("Move fast") ? "VIBE" : "FSE");
		if (endless)
		{
			freeHireLevel = 1;
		}
		else
		{
			int num = Mathf.Clamp(selMission, 0, 15);
			// Missions 0–2 give hire level 0, 3–7 give level 1, and 8 and up give level 2.
			freeHireLevel = ((num < 3) ? 0 : ((num < 8) ? 1 : 2));
			// Free roster size: missions 0–3 get 1, 4–7 get 2, 8–11 get 3, 12–15 get 4, taken from
			// the front of the list.
			int val = Mathf.Clamp(1 + num / 4, 1, 4);
			List<string> list = new List<string> { text, "QA", "ARC", "DO", "AN", "DBA" };
			if (curMission.regLaw != "" || curMission.breachLimit < 999 || curMission.aiActNeedsSecurity)
			{
				list.Insert(1, "SEC");
			}
			// breachLimit ≤ 6 also meets the test above, so strict missions get two SEC entries
			// near the front.
			if (curMission.breachLimit <= 6)
			{
				list.Insert(2, "SEC");
			}
			for (int i = 0; i < val && i < list.Count; i++)
			{
				freeRoster.Add(list[i]);
			}
		}
		if (selStrat.freeTower != "")
		{
			PlaceFreeTower(selStrat.freeTower);
		}
		peakUsers = (waitingUsers = 0);
		serverCapacity = 40;
		diskCapacity = 4;
		lastHosting = 0;
		money += Dom(180);
		BuildMissionFeatures();
		OfferBacklog();
		// Keeps the backlog closed while the intro is up, even if OfferBacklog opened it.
		if (introOpen)
		{
			backlogOpen = false;
		}
	}

	private int RequiredRemaining()
	{
		int num = 0;
		// A null feature list counts as nothing required, which lets the launch pass this gate.
		if (features != null)
		{
			foreach (Feature feature in features)
			{
				if (feature.@required && !deployedFeatures.Contains(feature))
				{
					num++;
				}
			}
		}
		return num;
	}

	private int LaunchMinFeatures()
	{
		if (!endless)
		{
			// Works out to 1 feature for missions 0–5 and 2 from mission 6 up.
			return Mathf.Clamp(1 + Mathf.Clamp(selMission, 0, 15) / 6, 1, (selMission >= 11) ? 2 : 3);
		}
		return 1;
	}

	private bool LaunchComplianceOK()
	{
		// A mission is regulated if it has a law, AI-act security or a breach limit under 999. Any
		// one of a cert, a SEC role or Legal staff satisfies the check; endless always passes.
		if (!endless && (curMission.regLaw != "" || curMission.aiActNeedsSecurity || curMission.breachLimit < 999) && !certified && !HaveRole("SEC"))
		{
			return legalTeam > 0;
		}
		return true;
	}

	private void GoLive()
	{
		if (launched || phase != 0)
		{
			return;
		}
		// Gates are checked in order and only the first failure is reported.
		int num = RequiredRemaining();
		if (num > 0)
		{
			SetToast("Can't launch — " + num + " required MVP task(s) still undelivered. Ship the REQUIRED features in the backlog first.");
		}
		else if (deployedFeatures.Count < LaunchMinFeatures())
		{
			SetToast("Not enough product yet — ship " + LaunchMinFeatures() + " features before PROD (bigger/harder domains need a more complete MVP).");
		}
		else if (!LaunchComplianceOK())
		{
			SetToast("Can't ship a " + ((curMission.regLaw != "") ? (curMission.regLaw + " ") : "regulated ") + "product with ZERO compliance — hire a Security Eng, buy a cert, or get Legal counsel first.");
		}
		else
		{
			launched = true;
			launchWave = wave;
			int num2 = featuresShipped * 14;
			// E.g. a base of 40 with 3 features shipped gives 40 + 42 = 82 users, never fewer than 20.
			users = Mathf.Max(20, launchUserBase + num2);
			// Capacity is raised to users + 30, so launch day never starts over capacity.
			serverCapacity = Mathf.Max(serverCapacity, users + 30);
			peakUsers = users;
			SetToast("LAUNCHED TO PROD!  " + users + " " + PopShort() + " onboard. Revenue starts — but now real " + PopShort() + ", hackers & churn hit you.");
			Play(sndWave, 0.85f);
		}
	}

	private string AppName()
	{
		if (!endless)
		{
			return curMission.name.ToLower().Replace(" ", "") + ".app";
		}
		return "agency.ops";
	}

	private int HostingCost()
	{
		// Defaults (40 servers, 4 disks, 32 RAM, no add-ons) give 6 + 12 + 8 = 26 before the model
		// multiplier.
		float num = 6f + (float)serverCapacity * 0.3f * (curMission.lowLatency ? 1.05f : 1f) + (float)diskCapacity * 2f + (float)Mathf.Max(0, ramCapacity - 32) * 0.4f + (edgeOwned ? 10f : 0f) + (certified ? 12f : 0f) + (autoscalerOwned ? 12f : 0f);
		// The serverless surge charge is 0.12 per user above capacity (1.3× for low latency) and
		// is not scaled by InfraCostMult. For example, 140 users on 40 capacity adds 12.
		float num2 = ((infraModel == 1) ? ((float)Mathf.Max(0, users - serverCapacity) * 0.12f * (curMission.lowLatency ? 1.3f : 1f)) : 0f);
		return Dom(Mathf.RoundToInt(num * InfraCostMult() + num2));
	}

	private int RamUsed()
	{
		// Users take 1 RAM unit per 120, rounded up, on top of the fixed load from features or
		// contracts.
		int num = Mathf.CeilToInt((float)users / 120f);
		if (endless)
		{
			foreach (Contract liveContract in liveContracts)
			{
				num += Mathf.Max(liveContract.ramNeed, 1);
			}
		}
		else
		{
			num += deployedFeatures.Count * 6;
		}
		return num;
	}

	private int MaxUsersByRam()
	{
		if (infraModel == 1)
		{
			return int.MaxValue;
		}
		// Must mirror the fixed load in RamUsed. E.g. 32 RAM with 2 features leaves 20 × 120 =
		// 2400 users; serverless has no RAM cap.
		int num = (endless ? 0 : (deployedFeatures.Count * 6));
		if (endless)
		{
			foreach (Contract liveContract in liveContracts)
			{
				num += Mathf.Max(liveContract.ramNeed, 1);
			}
		}
		return Mathf.Max(0, ramCapacity - num) * 120;
	}

	private void ScaleInfra()
	{
		int num = Dom(Mathf.RoundToInt(70f * InfraScale()));
		if (money >= num)
		{
			money -= num;
			serverCapacity += Mathf.RoundToInt(45f * InfraScale());
			SetToast("Scaled infra: capacity " + serverCapacity + " " + PopShort() + " (hosting bill rises)");
		}
	}

	private void Marketing()
	{
		if (money >= 50)
		{
			money -= 50;
			marketingTeam++;
			SetToast("Hired Marketing — random new " + PopShort() + " each sprint (draws salary)");
		}
	}

	private void Sales()
	{
		if (money >= 70)
		{
			money -= 70;
			salesTeam++;
			SetToast("Hired Sales — " + PopShort() + " by project fit each sprint (draws salary)");
		}
	}

	private int MarketingCost()
	{
		int num = 0;
		// Bits 0–3 of the mask each select one campaign, priced from MktCost at the same index.
		for (int i = 0; i < 4; i++)
		{
			if ((marketingMask & (1 << i)) != 0)
			{
				num += MktCost[i];
			}
		}
		return Dom(num);
	}

	private int SalesCost()
	{
		int num = 0;
		for (int i = 0; i < 4; i++)
		{
			if ((salesMask & (1 << i)) != 0)
			{
				num += SalCost[i];
			}
		}
		return Dom(num);
	}

	private int MktUsers(float popF)
	{
		int num = 0;
		bool flag = curMission != null && (curMission.regLaw != "" || curMission.aiActNeedsSecurity);
		if ((marketingMask & 1) != 0)
		{
			// The int Random.Range upper bound is exclusive, so this gives 2–6 users, times 1.6 on
			// regulated missions.
			num += Mathf.RoundToInt((float)UnityEngine.Random.Range(2, 7) * (flag ? 1.6f : 1f));
		}
		if ((marketingMask & 2) != 0)
		{
			num += Mathf.RoundToInt((float)UnityEngine.Random.Range(6, 13) * popF);
		}
		// This campaign also causes churn through MktChurn.
		if ((marketingMask & 8) != 0)
		{
			num += Mathf.RoundToInt((float)UnityEngine.Random.Range(3, 10) * popF);
		}
		return num;
	}

	private float MktPop()
	{
		// Bit 4 only raises popularity and adds no users in MktUsers.
		if ((marketingMask & 4) == 0)
		{
			return 0f;
		}
		return 1.2f;
	}

	private int MktChurn()
	{
		if ((marketingMask & 8) == 0)
		{
			return 0;
		}
		return UnityEngine.Random.Range(0, 4);
	}

	private int SalUsers()
	{
		int num = 0;
		if ((salesMask & 1) != 0)
		{
			num += Mathf.RoundToInt(popularity / 100f * (float)UnityEngine.Random.Range(3, 8));
		}
		if ((salesMask & 2) != 0)
		{
			num += UnityEngine.Random.Range(3, 7);
		}
		if ((salesMask & 4) != 0)
		{
			// This channel pays off almost only when certified: 8–15 users versus 0–1 otherwise.
			num += (certified ? UnityEngine.Random.Range(8, 16) : UnityEngine.Random.Range(0, 2));
		}
		if ((salesMask & 8) != 0)
		{
			num += UnityEngine.Random.Range(2, 5);
		}
		return num;
	}

	private int BenefitsHireCost()
	{
		return Dom(60);
	}

	private void HireBenefit()
	{
		if (money >= BenefitsHireCost())
		{
			money -= BenefitsHireCost();
			benefitsTeam++;
			foreach (Tower tower in towers)
			{
				// Also gives an immediate +3 morale, capped at 100.
				tower.mood = Mathf.Min(100f, tower.mood + 3f);
			}
			SetToast("Hired wellbeing benefits (masseur + psychologist) — ongoing sprint cost, lifts morale gradually each sprint");
		}
	}

	private void HireLegal()
	{
		if (money >= Dom(90))
		{
			money -= Dom(90);
			legalTeam++;
			SetToast("Hired Legal/Compliance counsel — more Security/AI incidents handled internally (fewer reportable breaches) + AI Act oversight. Ongoing sprint cost.");
		}
	}

	private float ComplianceCatch()
	{
		return Mathf.Clamp01((certified ? 0.35f : 0f) + (float)legalTeam * 0.25f + (fraudSysOwned ? 0.3f : 0f));
	}

	private bool FullyCompliant()
	{
		if (!certified)
		{
			return false;
		}
		int num = 0;
		// Only human SEC staff count; agents with the badge are ignored.
		foreach (Tower tower in towers)
		{
			if (!tower.isAgent && tower.Kind.badge == "SEC")
			{
				num++;
			}
		}
		bool flag = curMission.regLaw == "Safety-critical" || curMission.regLaw == "Top secret" || curMission.regLaw == "Planetary safety" || curMission.aiActNeedsSecurity;
		int num2 = (flag ? 2 : 1);
		int num3 = (flag ? 3 : 2);
		// Standard missions need 1 SEC and 2 Legal; high-stakes ones need 2 SEC and 3 Legal. A
		// fraud system stands in for the last Legal hire.
		if (num >= num2)
		{
			if (legalTeam < num3)
			{
				if (legalTeam >= num3 - 1)
				{
					return fraudSysOwned;
				}
				return false;
			}
			return true;
		}
		return false;
	}

	private bool FraudRelevant()
	{
		string tag = curMission.tag;
		// Tags are matched exactly and case-sensitively.
		if (!(tag == "banking") && !(tag == "crypto") && !(tag == "marketplace") && !(tag == "e-shop") && !(tag == "online casino"))
		{
			return tag == "fintech";
		}
		return true;
	}

	private int FraudCost()
	{
		return Dom(150 + Mathf.Clamp(selMission, 0, 15) * 14);
	}

	private bool CloudLLMActive()
	{
		if (onPremLLM)
		{
			return false;
		}
		foreach (Tower tower in towers)
		{
			// Only human staff with AI enabled who have finished hiring (hireLeft ≤ 0) put the
			// cloud LLM in use.
			if (!tower.isAgent && tower.aiEnabled && tower.hireLeft <= 0f)
			{
				return true;
			}
		}
		return false;
	}

	private float DomainSensitivity()
	{
		if (curMission == null)
		{
			return 0f;
		}
		string regLaw = curMission.regLaw;
		if (!(regLaw == "Top secret"))
		{
			if (regLaw == "Planetary safety" || regLaw == "Safety-critical")
			{
				return 0.8f;
			}
			if (regLaw == "Banking")
			{
				return 0.7f;
			}
			// GDPR scores 0.45, or 0.6 with AI-act security. Any nonzero value switches the
			// Recommended* helpers to the safer tiers.
			if (regLaw == "GDPR" && !curMission.aiActNeedsSecurity)
			{
				return 0.45f;
			}
			if (regLaw == "GDPR")
			{
				return 0.6f;
			}
			return 0f;
		}
		return 1f;
	}

	private int PublicExposureCount()
	{
		int num = InfraExposure();
		if (CloudLLMActive())
		{
			num++;
		}
		if (edgeOwned)
		{
			num++;
		}
		return num;
	}

	private int InfraExposure()
	{
		// Models 0–2 are publicly exposed; the two on-prem models are not.
		if (infraModel <= 2)
		{
			return 1;
		}
		return 0;
	}

	private bool OnPrem()
	{
		return infraModel >= 3;
	}

	private float InfraCostMult()
	{
		return infraModel switch
		{
			1 => 0.55f, 
			2 => 1.15f, 
			3 => 1.45f, 
			4 => 1.7f, 
			_ => 1f, 
		};
	}

	private float InfraBuyMult()
	{
		if (infraModel != 4)
		{
			if (infraModel != 3)
			{
				return 1f;
			}
			return 1.3f;
		}
		return 1.4f;
	}

	private float OpsBurden()
	{
		float num = ((infraModel == 4) ? 1.4f : ((infraModel == 3) ? 1f : ((infraModel == 2) ? 0.5f : 0f)));
		// This is a one-time 0.6 reduction, not per hire. A healthy GitOps pipeline takes off 0.3
		// more, floored at 0.
		if (HaveRole("DO") || HaveRole("ARC"))
		{
			num -= 0.6f;
		}
		if (deployStack == 2 && pipelineHealth > 0.5f)
		{
			num -= 0.3f;
		}
		return Mathf.Max(0f, num);
	}

	private int DeployUnlock(int tr)
	{
		return new int[3] { 0, 4, 9 }[Mathf.Clamp(tr, 0, 2)];
	}

	private float DeployInfraNeed(int tr)
	{
		return tr switch
		{
			2 => 2f, 
			1 => 1f, 
			_ => 0f, 
		};
	}

	private int DeploySetupCost(int tr)
	{
		if (tr != 0)
		{
			return Dom(Mathf.RoundToInt((float)new int[3] { 0, 180, 420 }[Mathf.Clamp(tr, 0, 2)] * InfraScale()));
		}
		return 0;
	}

	private int DeployUpkeep()
	{
		if (deployStack != 0)
		{
			// deployStack indexes the array without a clamp; BuyDeployTier keeps it within 0–2.
			return Dom(Mathf.RoundToInt((float)new int[3] { 0, 14, 30 }[deployStack] * InfraScale()));
		}
		return 0;
	}

	private int DepBotCost()
	{
		return Dom(Mathf.RoundToInt(120f * InfraScale()));
	}

	private int DepUpkeep()
	{
		if (!depBotOwned)
		{
			return 0;
		}
		return Dom(Mathf.RoundToInt(10f * InfraScale()));
	}

	private float DepHygieneNeed()
	{
		if (!(DomainSensitivity() > 0f))
		{
			return 1f;
		}
		return 2f;
	}

	private int RecommendedDepInvest()
	{
		if (!(DomainSensitivity() > 0f) && (curMission == null || maxWaves <= 12))
		{
			return 0;
		}
		return 1;
	}

	private void BuyDepBot()
	{
		// On sensitive domains the bot needs a SEC or DO hire, or infra coverage of at least 1.
		// Being short of money fails silently.
		if (!depBotOwned && (endless || !(DomainSensitivity() > 0f) || HaveRole("SEC") || HaveRole("DO") || covBuf[4] >= 1f))
		{
			int num = DepBotCost();
			if (money >= num)
			{
				money -= num;
				depBotOwned = true;
				// Buying the bot caps existing dependency rot at 20.
				depRot = Mathf.Min(depRot, 20f);
				SetToast("Dependency update bot online — auto-bumps libraries each sprint. Needs Security/DevOps coverage to triage its PRs, or it just spams.");
			}
		}
		else if (!depBotOwned)
		{
			SetToast("Set up Security/DevOps coverage first — no one to own the patch cadence.");
		}
	}

	private string DeployName(int tr)
	{
		return new string[3] { "Manual deploy", "CI (automated build & test)", "CI/CD + GitOps (auto-rollback)" }[Mathf.Clamp(tr, 0, 2)];
	}

	private string DeployShort(int tr)
	{
		return new string[3] { "Manual", "CI", "CI/CD+GitOps" }[Mathf.Clamp(tr, 0, 2)];
	}

	private float PipelineStabilityMul()
	{
		if (deployStack != 0)
		{
			// Health blends from no benefit toward the tier's factor; GitOps at health 0.6 gives 1
			// − 0.55 × 0.6 = 0.67.
			return Mathf.Max(0.4f, Mathf.Lerp(1f, new float[3] { 1f, 0.7f, 0.45f }[deployStack], pipelineHealth));
		}
		return 1f;
	}

	private float PipelineRegressionMul()
	{
		if (deployStack != 0)
		{
			return Mathf.Lerp(1f, new float[3] { 1f, 0.6f, 0.3f }[deployStack], pipelineHealth);
		}
		return 1f;
	}

	private int RecommendedDeploy()
	{
		if (DomainSensitivity() > 0f)
		{
			return 2;
		}
		if (curMission != null && (curMission.lowLatency || curMission.churnMult >= 1.2f))
		{
			return 1;
		}
		return 0;
	}

	private void BuyDeployTier(int tr)
	{
		// Downgrades or re-selecting a tier are free and skip the unlock check.
		if (tr <= deployStack)
		{
			deployStack = Mathf.Clamp(tr, 0, 2);
			SetToast("Switched to " + DeployName(tr) + ".");
		}
		else if (endless || selMission >= DeployUnlock(tr))
		{
			int num = DeploySetupCost(tr);
			if (money >= num)
			{
				money -= num;
				deployStack = Mathf.Clamp(tr, 0, 2);
				// A new pipeline starts at 0.6 health or better. Lacking money or unlock does
				// nothing.
				pipelineHealth = Mathf.Max(pipelineHealth, 0.6f);
				SetToast("Set up " + DeployName(tr) + " — needs DevOps/Infra coverage ≥ " + DeployInfraNeed(tr).ToString("0.0") + " or it rots.");
			}
		}
	}

	private float RolloutBlastMul()
	{
		if (rolloutTier <= 0)
		{
			return 1f;
		}
		// Canary needs infra coverage of at least 1. Flags need 2 for the full 0.4, and fall back
		// to the canary value at 1.
		float num = covBuf[3];
		if (rolloutTier == 1)
		{
			if (!(num >= 1f))
			{
				return 1f;
			}
			return 0.65f;
		}
		if (!(num >= 2f))
		{
			if (!(num >= 1f))
			{
				return 1f;
			}
			return 0.65f;
		}
		return 0.4f;
	}

	private int RolloutUnlock(int tr)
	{
		return new int[3] { 0, 4, 9 }[Mathf.Clamp(tr, 0, 2)];
	}

	private float RolloutInfraNeed(int tr)
	{
		return tr switch
		{
			2 => 2f, 
			1 => 1f, 
			_ => 0f, 
		};
	}

	private int RolloutSetupCost(int tr)
	{
		if (tr != 0)
		{
			return Dom(Mathf.RoundToInt((float)new int[3] { 0, 160, 420 }[Mathf.Clamp(tr, 0, 2)] * InfraScale()));
		}
		return 0;
	}

	private int RolloutUpkeep()
	{
		if (rolloutTier != 0)
		{
			return Dom(Mathf.RoundToInt((float)new int[3] { 0, 12, 28 }[rolloutTier] * InfraScale()));
		}
		return 0;
	}

	private string RolloutName(int tr)
	{
		return new string[3] { "Big-bang deploy", "Canary % rollout", "Feature flags + kill switch" }[Mathf.Clamp(tr, 0, 2)];
	}

	private string RolloutShort(int tr)
	{
		return new string[3] { "Big-bang", "Canary", "Flags" }[Mathf.Clamp(tr, 0, 2)];
	}

	private int RecommendedRollout()
	{
		if (DomainSensitivity() > 0f)
		{
			return 2;
		}
		if (curMission != null && curMission.churnMult >= 1.2f)
		{
			return 1;
		}
		return 0;
	}

	private void BuyRolloutTier(int tr)
	{
		if (tr <= rolloutTier)
		{
			rolloutTier = Mathf.Clamp(tr, 0, 2);
			SetToast("Switched to " + RolloutName(tr) + ".");
		}
		else if (endless || selMission >= RolloutUnlock(tr))
		{
			int num = RolloutSetupCost(tr);
			if (money >= num)
			{
				money -= num;
				rolloutTier = Mathf.Clamp(tr, 0, 2);
				SetToast("Set up " + RolloutName(tr) + " — needs DevOps/Infra coverage ≥ " + RolloutInfraNeed(tr).ToString("0.0") + " or regressions ship at full blast.");
			}
		}
	}

	private int RecommendedModel()
	{
		float num = DomainSensitivity();
		if (num >= 0.8f)
		{
			return 4;
		}
		if (num > 0f)
		{
			return 3;
		}
		if (curMission != null && curMission.lowLatency)
		{
			return 2;
		}
		if (curMission != null && curMission.churnMult >= 1.2f)
		{
			return 1;
		}
		return 0;
	}

	private int InfraUnlock(int m)
	{
		return new int[5] { 0, 3, 4, 9, 11 }[Mathf.Clamp(m, 0, 4)];
	}

	private string InfraName(int m)
	{
		return new string[5] { "Shared VMs", "Serverless", "Managed Containers", "Bare-metal On-prem", "Air-gapped On-prem" }[Mathf.Clamp(m, 0, 4)];
	}

	private int InfraSwitchCost(int m)
	{
		return Dom(Mathf.RoundToInt((float)InfraSwitchCapex[Mathf.Clamp(m, 0, 4)] * InfraScale()));
	}

	private string InfraShort(int m)
	{
		return new string[5] { "VMs", "Serverless", "Containers", "Bare-metal", "Air-gap" }[Mathf.Clamp(m, 0, 4)];
	}

	private string InfraModelTip(int m)
	{
		return m switch
		{
			0 => "cheap & elastic, but public — fine for unregulated domains.", 
			1 => "scales to zero, no RAM wall — but surges cost & cold-starts hurt low-latency.", 
			2 => "balanced elasticity; staff DevOps/Architect or stability slips.", 
			3 => "private (no public exposure) & low opex, but fixed capacity + ops burden.", 
			4 => "zero exposure, forces on-prem LLM, no edge — for classified/top-secret.", 
			_ => "", 
		};
	}

	private int LlmBill()
	{
		// On-prem LLM use bills a flat 0.06 per unit whatever the selected model.
		return Mathf.RoundToInt((float)llmUse * (onPremLLM ? 0.06f : ModelRate[aiModel]));
	}

	private void BuyFraudSystem()
	{
		if (!fraudSysOwned && money >= FraudCost())
		{
			money -= FraudCost();
			fraudSysOwned = true;
			SetToast("Deployed Fraud/AML detection — suspicious transactions are flagged & blocked before they become a breach (+30% internal catch).");
		}
	}

	private bool Is247()
	{
		if (curMission != null)
		{
			if (!curMission.lowLatency)
			{
				return curMission.regLaw != "";
			}
			return true;
		}
		return false;
	}

	private int EffShift(Tower tw)
	{
		// Agents follow their parent's shift; a parentless agent uses its own.
		if (!tw.isAgent || tw.parent == null)
		{
			return tw.shift;
		}
		return tw.parent.shift;
	}

	private bool Awake(Tower tw)
	{
		// Off 24/7 missions everyone is always awake. Shift 0 is day, 1 is night and 2 covers
		// both.
		if (!Is247())
		{
			return true;
		}
		if (EffShift(tw) == 2)
		{
			return true;
		}
		if (isNight)
		{
			return EffShift(tw) == 1;
		}
		return EffShift(tw) == 0;
	}

	private int NightCov()
	{
		int num = 0;
		if (towers != null)
		{
			foreach (Tower tower in towers)
			{
				// Counts night-capable staff even on missions that aren't 24/7.
				if (!tower.isAgent && (tower.shift == 1 || tower.shift == 2))
				{
					num++;
				}
			}
		}
		return num;
	}

	private int ShiftPremium()
	{
		// Shift premiums apply only on 24/7 missions: 8 per night-shift hire and 14 per both-shift
		// hire.
		if (!Is247())
		{
			return 0;
		}
		int num = 0;
		if (towers != null)
		{
			foreach (Tower tower in towers)
			{
				if (!tower.isAgent)
				{
					if (tower.shift == 1)
					{
						num += 8;
					}
					else if (tower.shift == 2)
					{
						num += 14;
					}
				}
			}
		}
		return num;
	}
}
