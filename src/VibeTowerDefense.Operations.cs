/*
 * Builds this game's procedural audio and overlay textures, resets all run state for a new
 * mission, gates the launch to production, and supplies the cost, capacity, compliance,
 * infrastructure, deploy, rollout and shift rules that the rest of the class reads. Nearly every
 * helper reads shared fields (curMission, selMission, endless, money, infraModel, deployStack,
 * rolloutTier, towers, covBuf) rather than taking arguments, so their results change as soon as
 * those fields do. ResetGame must run after curMission, strats and strategyChoice are set, because
 * it reads them. Purchase methods check money first and leave all state unchanged when the player
 * can't afford the item. GoLive runs its launch checks in a fixed order and stops at the first
 * failure.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class VibeTowerDefense : MonoBehaviour
{
	/// <summary>
	/// Synthesises a 16 s mono pad at 44100 Hz (705600 samples) that walks through four three-note
	/// chords, holding each for 4 s so the cycle spans the clip exactly once.
	/// </summary>
	private AudioClip MakeMusic()
	{
		int rate = 44100;
		float len = 16f;
		int samples = (int)(rate * len);
		float[] data = new float[samples];
		float[][] chords = new float[4][]
		{
			new float[3] { 220f, 261.63f, 329.63f },
			new float[3] { 174.61f, 220f, 261.63f },
			new float[3] { 261.63f, 329.63f, 392f },
			new float[3] { 196f, 246.94f, 293.66f }
		};
		for (int i = 0; i < samples; i++)
		{
			float t = (float)i / rate;
			// Picks the chord from elapsed time: at t = 9.5 s, 9.5 / 4 = 2.375 truncates to 2, so
			// the third chord plays.
			int chord = (int)(t / 4f) % 4;
			float s = 0f;
			float[] notes = chords[chord];
			for (int j = 0; j < notes.Length; j++)
			{
				s += Mathf.Sin((float)Math.PI * 2f * notes[j] * t);
			}
			// The three summed sines reach at most ±3, so scaling by 0.05 keeps the chord within
			// ±0.15 before the bass and shimmer are added.
			s *= 0.05f;
			// Adds a quiet bass an octave below the chord's root note.
			s += 0.04f * Mathf.Sin((float)Math.PI * 2f * (notes[0] * 0.5f) * t);
			// Adds a faint shimmer an octave above the chord's top note; its level drifts slowly
			// between 0 and 1 through 0.5 + 0.5·sin(1.3t).
			s += 0.012f * Mathf.Sin((float)Math.PI * 2f * notes[2] * 2f * t) * (0.5f + 0.5f * Mathf.Sin(t * 1.3f));
			float inChord = t % 4f;
			// Swell rises over the first 0.6 s of each chord and falls over its last 0.8 s; at 0.3
			// s into a chord it is 0.5, which scales the sample by 0.6 + 0.4 × 0.5 = 0.8.
			float swell = Mathf.Clamp01(Mathf.Min(inChord / 0.6f, (4f - inChord) / 0.8f));
			s *= 0.6f + 0.4f * swell;
			// Ramps the level up from zero over the first 0.4 s of the clip and down to zero over
			// the last 0.4 s, so both ends start and finish silent.
			float fade = Mathf.Clamp01(Mathf.Min(t, len - t) / 0.4f);
			data[i] = s * fade * 0.8f;
		}
		AudioClip clip = AudioClip.Create("vtd-music", samples, 1, rate, stream: false);
		clip.SetData(data, 0);
		return clip;
	}

	/// <summary>
	/// Renders dur seconds of the given wave into a mono clip, multiplying it by a linear envelope
	/// that falls from 1 at the start to 0 at the end.
	/// </summary>
	private AudioClip Tone(string name, float dur, Func<float, float> wave)
	{
		int rate = 44100;
		// Keeps the sample count at one or more, so AudioClip.Create never receives a zero length
		// even for a tiny dur.
		int samples = Mathf.Max(1, (int)(rate * dur));
		float[] data = new float[samples];
		for (int i = 0; i < samples; i++)
		{
			float t = (float)i / rate;
			float env = Mathf.Clamp01(1f - t / dur);
			data[i] = wave(t) * env;
		}
		AudioClip clip = AudioClip.Create(name, samples, 1, rate, stream: false);
		clip.SetData(data, 0);
		return clip;
	}

	/// <summary>
	/// Fires a one-shot through the shared audio source; it does nothing if either the source or
	/// the clip is missing.
	/// </summary>
	private void Play(AudioClip c, float vol = 1f)
	{
		if (audioSrc != null && c != null)
		{
			audioSrc.PlayOneShot(c, vol);
		}
	}

	/// <summary>
	/// Builds three textures in code and stores them in the ring, grad and vig fields: a thin
	/// anti-aliased white ring, a 1×256 vertical colour gradient and a dark vignette overlay.
	/// </summary>
	private void MakeFx()
	{
		int size = 128;
		ring = new Texture2D(size, size, TextureFormat.RGBA32, mipChain: false);
		ring.wrapMode = TextureWrapMode.Clamp;
		float half = size / 2f;
		// The outer ring radius is half the texture minus 1.5; the inner radius sits 128 ×
		// 0.045 = 5.76 px further in.
		float outer = half - 1.5f;
		float inner = outer - size * 0.045f;
		Color[] px = new Color[size * size];
		for (int i = 0; i < size; i++)
		{
			for (int j = 0; j < size; j++)
			{
				// Measures from each pixel's centre (index + 0.5), so the ring stays symmetric
				// about the texture's centre.
				float d = Vector2.Distance(new Vector2(j + 0.5f, i + 0.5f), new Vector2(half, half));
				// Alpha is the distance to the nearer edge, clamped to 0..1, which gives a
				// one-pixel soft falloff on each side; at d = 60 the value is min(2.5, 3.26) =
				// 2.5, which clamps to full opacity.
				float a = Mathf.Clamp01(Mathf.Min(outer - d, d - inner));
				px[i * size + j] = new Color(1f, 1f, 1f, a);
			}
		}
		ring.SetPixels(px);
		ring.Apply();
		Color top = new Color(0.063f, 0.047f, 0.133f);
		Color bottom = new Color(0.118f, 0.075f, 0.196f);
		int gradH = 256;
		grad = new Texture2D(1, gradH, TextureFormat.RGBA32, mipChain: false);
		grad.wrapMode = TextureWrapMode.Clamp;
		Color[] gradPx = new Color[gradH];
		for (int k = 0; k < gradH; k++)
		{
			// Index 0 gets the bottom colour and index 255 the top colour, linearly blended
			// between them.
			gradPx[k] = Color.Lerp(bottom, top, k / (gradH - 1f));
		}
		grad.SetPixels(gradPx);
		grad.Apply();
		int vigSize = 128;
		vig = new Texture2D(vigSize, vigSize, TextureFormat.RGBA32, mipChain: false);
		vig.wrapMode = TextureWrapMode.Clamp;
		Color[] vigPx = new Color[vigSize * vigSize];
		float vigHalf = vigSize / 2f;
		// Distances are divided by 1.32 × 64 = 84.48 px, so even the corners, about 89.8 px from
		// the centre, land only slightly past 1.
		float vigR = vigHalf * 1.32f;
		for (int l = 0; l < vigSize; l++)
		{
			for (int m = 0; m < vigSize; m++)
			{
				float d = Vector2.Distance(new Vector2(m + 0.5f, l + 0.5f), new Vector2(vigHalf, vigHalf)) / vigR;
				// Vignette opacity is capped at 0.34, so the overlay darkens the image but never
				// hides it.
				float b = Mathf.Clamp01(Mathf.SmoothStep(0.68f, 1.05f, d)) * 0.34f;
				vigPx[l * vigSize + m] = new Color(0f, 0f, 0f, b);
			}
		}
		vig.SetPixels(vigPx);
		vig.Apply();
	}

	/// <summary>
	/// Returns every piece of run state to a mission-start baseline, then applies the chosen
	/// strategy, the free hires and tower, and the mission's features and backlog.
	/// </summary>
	private void ResetGame()
	{
		// Path count and routes are rebuilt first, before anything that spawns or places on them.
		pathCount = PathCount();
		spawnPathRot = 0;
		BuildRoutes();
		// Money is built up in three steps: the mission budget here, then the strategy's
		// budgetDelta, then a flat Dom(180) further down.
		money = Dom(curMission.startBudget);
		users = 0;
		// The wave limit is the mission's wave count plus 8 spare waves.
		maxWaves = curMission.waves + 8;
		launched = false;
		launchWave = 0;
		launchUserBase = curMission.startUsers;
		wave = 0;
		selectedIndex = 0;
		lastRevenue = lastPayroll = lastElectricity = lastHosting = leaksThisWave = 0;
		towers.Clear();
		enemies.Clear();
		shots.Clear();
		bursts.Clear();
		splitPending.Clear();
		occupied.Clear();
		spawnQueue.Clear();
		pendingExtras.Clear();
		phase = Phase.Prep;
		gameOver = won = false;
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
		marketingTeam = salesTeam = 0;
		perkTimer = 0f;
		benefitsTeam = legalTeam = 0;
		fraudSysOwned = false;
		onPremLLM = false;
		nightShift = outsourceTeam = 0;
		isNight = false;
		outsourceTimer = 0f;
		agentWorkTimer = 0f;
		aiModel = 0;
		aiReason = 1;
		tokenPanelOpen = skillTreeOpen = hwPanelOpen = swPanelOpen = mgmtPanelOpen = false;
		mgmtScroll = Vector2.zero;
		specPanelOpen = infraPanelOpen = pipelinePanelOpen = depPanelOpen = rolloutPanelOpen = legalPanelOpen = benefitsPanelOpen = false;
		benefitsMask = 0;
		prepTab = 0;
		marketingMask = salesMask = 0;
		marketingPanelOpen = salesPanelOpen = false;
		breaches = 0;
		overTitle = (overMsg = "");
		debtMult = wageMult = 1f;
		featuresShipped = finalScore = bestScore = maxTechDebt = 0;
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
		contractsDone = contractSeq = deployedApps = 0;
		agencyLevel = 1;
		wageWant = wagePaid = 1f;
		crContract = null;
		crNewTask = null;
		crCooldown = 14f;
		docsOwned = false;
		codeQuality = 0f;
		prodSprints = prodLeakSprints = gpuBurned = profitFailSprints = 0;
		defended = gotThrough = defendedThisWave = 0;
		popPct = 100f;
		finalDestroyPct = -1f;
		// Launch deadline is 40% of maxWaves, but never less than 3; for example, 10 mission waves
		// give maxWaves 18, and 18 × 0.4 = 7.2 rounds to 7.
		launchBy = Mathf.Max(3, Mathf.RoundToInt(maxWaves * 0.4f));
		milestonePhase = phaseLeakAcc = milestoneOverdue = milestoneScore = 0;
		qaCov = new float[7];
		qualityPanelOpen = false;
		profitFailSprints = 0;
		overtime = 0;
		mgmtStyle = 0;
		certified = false;
		gameSpeed = 1f;
		paused = false;
		// Clamps strategyChoice into range, so an out-of-range value selects the first or last
		// strategy instead of throwing.
		Strat selStrat = strats[Mathf.Clamp(strategyChoice, 0, strats.Length - 1)];
		// These deltas add on top of the base values assigned above, so they must come after those
		// assignments.
		money += selStrat.budgetDelta;
		launchUserBase += selStrat.userDelta;
		computeCapacity += selStrat.gpuDelta;
		wageMult = selStrat.wageMul;
		debtMult = selStrat.debtMul;
		introOpen = true;
		startCountdown = 0f;
		freeRoster.Clear();
		string firstHire = selStrat.name.Contains("Move fast") ? "VIBE" : "FSE";
		if (endless)
		{
			freeHireLevel = 1;
		}
		else
		{
			int tier = Mathf.Clamp(selMission, 0, 15);
			// Free hire level is 0 for missions 0–2, 1 for missions 3–7 and 2 for missions 8–15.
			freeHireLevel = tier < 3 ? 0 : (tier < 8 ? 1 : 2);
			// Free roster size: missions 0–3 get 1, 4–7 get 2, 8–11 get 3, 12–15 get 4, taken from
			// the front of the roster.
			int rosterSize = Mathf.Clamp(1 + tier / 4, 1, 4);
			List<string> roster = new List<string> { firstHire, "QA", "ARC", "DO", "AN", "DBA" };
			// Regulated or breach-limited missions get a Security hire placed second in the
			// roster, so it falls within even a 2-slot free roster.
			if (curMission.regLaw != "" || curMission.breachLimit < 999 || curMission.aiActNeedsSecurity)
			{
				roster.Insert(1, "SEC");
			}
			// Because a breach limit of 6 or less also satisfies the check above, these missions
			// get SEC in both slots 1 and 2; with a roster size of 2 that gives [first hire, SEC].
			if (curMission.breachLimit <= 6)
			{
				roster.Insert(2, "SEC");
			}
			for (int i = 0; i < rosterSize && i < roster.Count; i++)
			{
				freeRoster.Add(roster[i]);
			}
		}
		if (selStrat.freeTower != "")
		{
			PlaceFreeTower(selStrat.freeTower);
		}
		peakUsers = waitingUsers = 0;
		serverCapacity = 40;
		diskCapacity = 4;
		lastHosting = 0;
		money += Dom(180);
		BuildMissionFeatures();
		OfferBacklog();
		// Keeps the backlog closed while the intro is showing, even though OfferBacklog just
		// filled it.
		if (introOpen)
		{
			backlogOpen = false;
		}
	}

	/// <summary>
	/// Counts required features that are not yet in deployedFeatures; it returns 0 when the
	/// features list is null.
	/// </summary>
	private int RequiredRemaining()
	{
		int left = 0;
		if (features != null)
		{
			foreach (Feature feature in features)
			{
				if (feature.required && !deployedFeatures.Contains(feature))
				{
					left++;
				}
			}
		}
		return left;
	}

	/// <summary>
	/// For missions this gives 1 + mission / 6, capped at 2 from mission 11: missions 0–5 need 1
	/// feature and missions 6–15 need 2. Endless mode always needs 1.
	/// </summary>
	private int LaunchMinFeatures()
	{
		if (!endless)
		{
			return Mathf.Clamp(1 + Mathf.Clamp(selMission, 0, 15) / 6, 1, (selMission >= 11) ? 2 : 3);
		}
		return 1;
	}

	/// <summary>
	/// Only regulated or breach-limited missions without a certification or a Security role are
	/// checked; those pass only if at least one Legal hire exists.
	/// </summary>
	private bool LaunchComplianceOK()
	{
		if (!endless && (curMission.regLaw != "" || curMission.aiActNeedsSecurity || curMission.breachLimit < 999) && !certified && !HaveRole("SEC"))
		{
			return legalTeam > 0;
		}
		return true;
	}

	/// <summary>
	/// Launches only from Prep and only once per run; each failed check shows a toast and changes
	/// nothing.
	/// </summary>
	private void GoLive()
	{
		if (launched || phase != Phase.Prep)
		{
			return;
		}
		int left = RequiredRemaining();
		if (left > 0)
		{
			SetToast("Can't launch — " + left + " required MVP task(s) still undelivered. Ship the REQUIRED features in the backlog first.");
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
			int shippedUsers = featuresShipped * 14;
			// E.g. a base of 40 with 3 features shipped gives 40 + 42 = 82 users, never fewer than 20.
			users = Mathf.Max(20, launchUserBase + shippedUsers);
			// Raises server capacity, if needed, to the new user count plus 30 spare.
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

	/// <summary>
	/// The base bill adds up flat fees, servers, disk and RAM above 32, plus fees for edge,
	/// certification and the autoscaler. With 40 servers, 4 disks and 32 RAM it is 6 + 12 + 8 = 26,
	/// then multiplied by the infra model's cost factor.
	/// </summary>
	private int HostingCost()
	{
		float baseCost = 6f + serverCapacity * 0.3f * (curMission.lowLatency ? 1.05f : 1f) + diskCapacity * 2f + Mathf.Max(0, ramCapacity - 32) * 0.4f + (edgeOwned ? 10f : 0f) + (certified ? 12f : 0f) + (autoscalerOwned ? 12f : 0f);
		// Surge is charged only on Serverless (model 1), at 0.12 per user over capacity; for
		// example, 140 users on 40 capacity cost 12 more, or 30% more again on low-latency
		// missions.
		float surge = infraModel == 1 ? Mathf.Max(0, users - serverCapacity) * 0.12f * (curMission.lowLatency ? 1.3f : 1f) : 0f;
		return Dom(Mathf.RoundToInt(baseCost * InfraCostMult() + surge));
	}

	/// <summary>
	/// Counts one RAM unit per 120 users, rounded up, plus reservations: 6 per deployed feature in
	/// missions, or each live contract's ramNeed (at least 1) in endless mode. For example, 250
	/// users and 2 features use 3 + 12 = 15.
	/// </summary>
	private int RamUsed()
	{
		int ram = Mathf.CeilToInt(users / 120f);
		if (endless)
		{
			foreach (Contract liveContract in liveContracts)
			{
				ram += Mathf.Max(liveContract.ramNeed, 1);
			}
		}
		else
		{
			ram += deployedFeatures.Count * 6;
		}
		return ram;
	}

	/// <summary>
	/// Uses the same reservation rule as RamUsed, then turns the free RAM into users at 120 each;
	/// for example, 32 RAM with 2 features gives (32 − 12) × 120 = 2400. On Serverless there is no
	/// RAM limit.
	/// </summary>
	private int MaxUsersByRam()
	{
		if (infraModel == 1)
		{
			return int.MaxValue;
		}
		int reserved = (endless ? 0 : (deployedFeatures.Count * 6));
		if (endless)
		{
			foreach (Contract liveContract in liveContracts)
			{
				reserved += Mathf.Max(liveContract.ramNeed, 1);
			}
		}
		// Never goes below 0 when reservations exceed capacity.
		return Mathf.Max(0, ramCapacity - reserved) * 120;
	}

	private void ScaleInfra()
	{
		int cost = Dom(Mathf.RoundToInt(70f * InfraScale()));
		if (money >= cost)
		{
			money -= cost;
			serverCapacity += Mathf.RoundToInt(45f * InfraScale());
			SetToast("Scaled infra: capacity " + serverCapacity + " " + PopShort() + " (hosting bill rises)");
		}
	}

	/// <summary>
	/// Costs a flat 50, compared with money directly; it does nothing if the player can't afford
	/// it.
	/// </summary>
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

	/// <summary>
	/// Adds up the cost of each marketing channel whose bit (0–3) is set in marketingMask.
	/// </summary>
	private int MarketingCost()
	{
		int total = 0;
		for (int i = 0; i < 4; i++)
		{
			if ((marketingMask & (1 << i)) != 0)
			{
				total += MktCost[i];
			}
		}
		return Dom(total);
	}

	private int SalesCost()
	{
		int total = 0;
		for (int i = 0; i < 4; i++)
		{
			if ((salesMask & (1 << i)) != 0)
			{
				total += SalCost[i];
			}
		}
		return Dom(total);
	}

	/// <summary>
	/// Random.Range with integer arguments excludes its upper bound, so bit 0 yields 2–6 users
	/// (×1.6 on regulated missions), and bits 1 and 3 scale 6–12 and 3–9 by popF. Bit 2 adds no
	/// users; its effect is handled by MktPop.
	/// </summary>
	private int MktUsers(float popF)
	{
		int gained = 0;
		bool regulated = curMission != null && (curMission.regLaw != "" || curMission.aiActNeedsSecurity);
		if ((marketingMask & 1) != 0)
		{
			gained += Mathf.RoundToInt(UnityEngine.Random.Range(2, 7) * (regulated ? 1.6f : 1f));
		}
		if ((marketingMask & 2) != 0)
		{
			gained += Mathf.RoundToInt(UnityEngine.Random.Range(6, 13) * popF);
		}
		if ((marketingMask & 8) != 0)
		{
			gained += Mathf.RoundToInt(UnityEngine.Random.Range(3, 10) * popF);
		}
		return gained;
	}

	private float MktPop()
	{
		if ((marketingMask & 4) == 0)
		{
			return 0f;
		}
		return 1.2f;
	}

	/// <summary>
	/// Channel bit 3 brings extra users in MktUsers but also loses 0–3 users here.
	/// </summary>
	private int MktChurn()
	{
		if ((marketingMask & 8) == 0)
		{
			return 0;
		}
		return UnityEngine.Random.Range(0, 4);
	}

	/// <summary>
	/// Bit 0 scales 3–7 by popularity (0–100 mapped to 0–1); bit 2 pays off mainly when certified,
	/// giving 8–15 users instead of 0–1.
	/// </summary>
	private int SalUsers()
	{
		int gained = 0;
		if ((salesMask & 1) != 0)
		{
			gained += Mathf.RoundToInt(popularity / 100f * UnityEngine.Random.Range(3, 8));
		}
		if ((salesMask & 2) != 0)
		{
			gained += UnityEngine.Random.Range(3, 7);
		}
		if ((salesMask & 4) != 0)
		{
			gained += (certified ? UnityEngine.Random.Range(8, 16) : UnityEngine.Random.Range(0, 2));
		}
		if ((salesMask & 8) != 0)
		{
			gained += UnityEngine.Random.Range(2, 5);
		}
		return gained;
	}

	private int BenefitsHireCost()
	{
		return Dom(60);
	}

	/// <summary>
	/// Each hire immediately raises every tower's mood by 3, capped at 100.
	/// </summary>
	private void HireBenefit()
	{
		if (money >= BenefitsHireCost())
		{
			money -= BenefitsHireCost();
			benefitsTeam++;
			foreach (Tower tower in towers)
			{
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

	/// <summary>
	/// Each source adds to the catch rate, clamped to 1; for example, a certification plus one
	/// Legal hire gives 0.35 + 0.25 = 0.6, and adding the fraud system makes it 0.9.
	/// </summary>
	private float ComplianceCatch()
	{
		return Mathf.Clamp01((certified ? 0.35f : 0f) + legalTeam * 0.25f + (fraudSysOwned ? 0.3f : 0f));
	}

	/// <summary>
	/// Requires a certification, enough non-agent SEC staff and enough Legal hires: 2 SEC and 3
	/// Legal on critical domains, otherwise 1 and 2. Being one Legal hire short is accepted only if
	/// the fraud system is owned.
	/// </summary>
	private bool FullyCompliant()
	{
		if (!certified)
		{
			return false;
		}
		int secStaff = 0;
		foreach (Tower tower in towers)
		{
			if (!tower.isAgent && tower.Kind.badge == "SEC")
			{
				secStaff++;
			}
		}
		bool critical = curMission.regLaw == "Safety-critical" || curMission.regLaw == "Top secret" || curMission.regLaw == "Planetary safety" || curMission.aiActNeedsSecurity;
		int needSec = (critical ? 2 : 1);
		int needLegal = (critical ? 3 : 2);
		if (secStaff >= needSec)
		{
			if (legalTeam < needLegal)
			{
				if (legalTeam >= needLegal - 1)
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
		// Returns true only for the six money-handling tags listed here and on the next line.
		if (!(tag == "banking") && !(tag == "crypto") && !(tag == "marketplace") && !(tag == "e-shop") && !(tag == "online casino"))
		{
			return tag == "fintech";
		}
		return true;
	}

	/// <summary>
	/// The price grows by 14 per mission index; for example, mission 10 costs 150 + 140 = 290
	/// before Dom.
	/// </summary>
	private int FraudCost()
	{
		return Dom(150 + Mathf.Clamp(selMission, 0, 15) * 14);
	}

	/// <summary>
	/// True when the LLM is not on-prem and at least one non-agent tower that has finished hiring
	/// (hireLeft ≤ 0) has AI enabled.
	/// </summary>
	private bool CloudLLMActive()
	{
		if (onPremLLM)
		{
			return false;
		}
		foreach (Tower tower in towers)
		{
			if (!tower.isAgent && tower.aiEnabled && tower.hireLeft <= 0f)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Maps the regulation to a sensitivity level: Top secret 1, Planetary safety or
	/// Safety-critical 0.8, Banking 0.7, GDPR 0.6 with an AI-Act security need or 0.45 without,
	/// anything else 0. Most recommendations below only test whether it is above 0.
	/// </summary>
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

	/// <summary>
	/// Counts public exposure points, up to 3: the infra model itself unless on-prem, a cloud LLM
	/// in use, and an edge network.
	/// </summary>
	private int PublicExposureCount()
	{
		int count = InfraExposure();
		if (CloudLLMActive())
		{
			count++;
		}
		if (edgeOwned)
		{
			count++;
		}
		return count;
	}

	private int InfraExposure()
	{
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

	/// <summary>
	/// Base burden grows with model (0, 0 Serverless, 0.5, 1, 1.4). A DevOps or Architect hire
	/// removes 0.6, and healthy CI/CD+GitOps removes 0.3. For example, air-gapped with both gives
	/// 1.4 − 0.6 − 0.3 = 0.5, and the result never goes below 0.
	/// </summary>
	private float OpsBurden()
	{
		float burden = ((infraModel == 4) ? 1.4f : ((infraModel == 3) ? 1f : ((infraModel == 2) ? 0.5f : 0f)));
		if (HaveRole("DO") || HaveRole("ARC"))
		{
			burden -= 0.6f;
		}
		if (deployStack == 2 && pipelineHealth > 0.5f)
		{
			burden -= 0.3f;
		}
		return Mathf.Max(0f, burden);
	}

	/// <summary>
	/// Lowest mission index that allows each deploy tier: 0, 4 or 9.
	/// </summary>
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
			return Dom(Mathf.RoundToInt(new int[3] { 0, 180, 420 }[Mathf.Clamp(tr, 0, 2)] * InfraScale()));
		}
		return 0;
	}

	private int DeployUpkeep()
	{
		if (deployStack != 0)
		{
			// Indexes by deployStack without clamping; this relies on BuyDeployTier keeping
			// deployStack within 0–2.
			return Dom(Mathf.RoundToInt(new int[3] { 0, 14, 30 }[deployStack] * InfraScale()));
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

	/// <summary>
	/// Buying is allowed in endless mode, on non-sensitive domains, with a Security or DevOps hire,
	/// or when covBuf[4] is at least 1; otherwise it shows a toast telling the player what to set
	/// up first.
	/// </summary>
	private void BuyDepBot()
	{
		if (!depBotOwned && (endless || !(DomainSensitivity() > 0f) || HaveRole("SEC") || HaveRole("DO") || covBuf[4] >= 1f))
		{
			int cost = DepBotCost();
			if (money >= cost)
			{
				money -= cost;
				depBotOwned = true;
				// Buying the bot immediately caps dependency rot at 20.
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
			// Pipeline health blends between no benefit and the tier's full multiplier; for
			// example, CI/CD at health 0.5 gives lerp(1, 0.45, 0.5) = 0.725.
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

	/// <summary>
	/// Moving to the same or a lower tier is free and gives no refund. Moving up requires the tier
	/// to be unlocked for this mission and enough money, and it raises pipeline health to at least
	/// 0.6.
	/// </summary>
	private void BuyDeployTier(int tr)
	{
		if (tr <= deployStack)
		{
			deployStack = Mathf.Clamp(tr, 0, 2);
			SetToast("Switched to " + DeployName(tr) + ".");
		}
		else if (endless || selMission >= DeployUnlock(tr))
		{
			int cost = DeploySetupCost(tr);
			if (money >= cost)
			{
				money -= cost;
				deployStack = Mathf.Clamp(tr, 0, 2);
				pipelineHealth = Mathf.Max(pipelineHealth, 0.6f);
				SetToast("Set up " + DeployName(tr) + " — needs DevOps/Infra coverage ≥ " + DeployInfraNeed(tr).ToString("0.0") + " or it rots.");
			}
		}
	}

	/// <summary>
	/// How far a regression spreads depends on the tier and on the coverage in covBuf[3]. Canary
	/// cuts it to 0.65 with coverage of 1. Flags cut it to 0.4 with coverage of 2, or 0.65 with
	/// coverage of 1. Without enough coverage either tier stays at full spread (1).
	/// </summary>
	private float RolloutBlastMul()
	{
		if (rolloutTier <= 0)
		{
			return 1f;
		}
		float cov = covBuf[3];
		if (rolloutTier == 1)
		{
			if (!(cov >= 1f))
			{
				return 1f;
			}
			return 0.65f;
		}
		if (!(cov >= 2f))
		{
			if (!(cov >= 1f))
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
			return Dom(Mathf.RoundToInt(new int[3] { 0, 160, 420 }[Mathf.Clamp(tr, 0, 2)] * InfraScale()));
		}
		return 0;
	}

	private int RolloutUpkeep()
	{
		if (rolloutTier != 0)
		{
			return Dom(Mathf.RoundToInt(new int[3] { 0, 12, 28 }[rolloutTier] * InfraScale()));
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

	/// <summary>
	/// Follows the same rules as BuyDeployTier: switching to the same or a lower tier is free, and
	/// upgrading requires the unlock and enough money.
	/// </summary>
	private void BuyRolloutTier(int tr)
	{
		if (tr <= rolloutTier)
		{
			rolloutTier = Mathf.Clamp(tr, 0, 2);
			SetToast("Switched to " + RolloutName(tr) + ".");
		}
		else if (endless || selMission >= RolloutUnlock(tr))
		{
			int cost = RolloutSetupCost(tr);
			if (money >= cost)
			{
				money -= cost;
				rolloutTier = Mathf.Clamp(tr, 0, 2);
				SetToast("Set up " + RolloutName(tr) + " — needs DevOps/Infra coverage ≥ " + RolloutInfraNeed(tr).ToString("0.0") + " or regressions ship at full blast.");
			}
		}
	}

	/// <summary>
	/// Suggests an infra model from the highest need first: air-gapped for sensitivity 0.8 or more,
	/// bare-metal for any other sensitive domain, then containers for low latency, then serverless
	/// for high churn.
	/// </summary>
	private int RecommendedModel()
	{
		float sens = DomainSensitivity();
		if (sens >= 0.8f)
		{
			return 4;
		}
		if (sens > 0f)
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
		return Dom(Mathf.RoundToInt(InfraSwitchCapex[Mathf.Clamp(m, 0, 4)] * InfraScale()));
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

	/// <summary>
	/// On-prem LLM use is billed at a flat 0.06 per unit; otherwise the rate depends on the
	/// selected model.
	/// </summary>
	private int LlmBill()
	{
		return Mathf.RoundToInt(llmUse * (onPremLLM ? 0.06f : ModelRate[aiModel]));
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

	/// <summary>
	/// Low-latency or regulated missions run 24/7, which makes shifts matter; otherwise every tower
	/// counts as awake.
	/// </summary>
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

	/// <summary>
	/// Agents use their parent's shift; non-agents and agents without a parent use their own.
	/// </summary>
	private int EffShift(Tower tw)
	{
		if (!tw.isAgent || tw.parent == null)
		{
			return tw.shift;
		}
		return tw.parent.shift;
	}

	/// <summary>
	/// Shift 2 is awake both day and night, shift 1 only at night and shift 0 only by day.
	/// </summary>
	private bool Awake(Tower tw)
	{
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
		int count = 0;
		if (towers != null)
		{
			foreach (Tower tower in towers)
			{
				if (!tower.isAgent && (tower.shift == 1 || tower.shift == 2))
				{
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Charges 8 per non-agent on shift 1 and 14 per non-agent on shift 2, and only on 24/7
	/// missions; for example, two shift-1 hires and one shift-2 hire cost 30.
	/// </summary>
	private int ShiftPremium()
	{
		if (!Is247())
		{
			return 0;
		}
		int premium = 0;
		if (towers != null)
		{
			foreach (Tower tower in towers)
			{
				if (!tower.isAgent)
				{
					if (tower.shift == 1)
					{
						premium += 8;
					}
					else if (tower.shift == 2)
					{
						premium += 14;
					}
				}
			}
		}
		return premium;
	}
}
