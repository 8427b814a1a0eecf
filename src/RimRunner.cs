using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>RIM RUNNER. The player runs along the near rim of a tube and fires down its lanes. Hooks climb
/// toward the rim, switching lanes as they go, and once there chase the player along it. Splitters break
/// into two hooks. Spikers leave spikes that must be shot away before the dive to the next tube. A cleared
/// tube ends in a dive down the player's lane, and the next level is the next tube shape.</summary>
public class RimRunner : Game {
	const int N = 16;
	const float K = 7.33f;
	const float ShotSpeed = 2.6f;
	const float BoltSpeed = 0.55f;
	const float FireRepeat = .09f, LaneRepeat = .07f;
	const float MouseLane = 28f; // Mouse travel per lane step.
	const int MaxShots = 7;

	static readonly Color HookCol = new(1f, .30f, .45f);
	static readonly Color SplitCol = new(.30f, 1f, .50f);
	static readonly Color SpikerCol = new(.80f, 1f, .30f);

	// The tube being ridden: N rim points, either a closed loop or an open chain whose two ends are not joined.
	bool closed;
	int lanes;                            // Closed: N lanes. Chain: one per span of the polygon.
	readonly Vector2[] rim = new Vector2[N];
	Vector2 vp;

	sealed class En {
		public int kind;        // 0 hook, 1 splitter, 2 spiker.
		public int lane, from;  // Lane numbers (see LaneC).
		public float z, sw;     // sw = progress of a lane switch from "from" to "lane", or -1.
		public float actT;      // Reaction clock: next lane switch, or next rim step.
		public float turnZ;     // Spiker: the depth at which it turns back down.
		public bool onRim, up;  // Hook: reached the rim yet; spiker: still climbing.
	}
	sealed class Shot { public int lane; public float z; }
	sealed class Bolt { public int lane; public float z; }

	readonly List<En> ens = new();
	readonly List<Shot> shots = new();
	readonly List<Bolt> bolts = new();
	readonly float[] spike = new float[N]; // Per lane.
	readonly Sparks sparks = new();
	readonly Popups pops = new();

	int lane, laneMoves;
	float fireT, laneRepeatT, mouseAcc;
	bool dying, warping;
	float dieT, pz, warpV, introT;
	bool pulseReady;
	float pulseFlash;
	int toRelease;
	float releaseT;

	public override string Title => "RIM RUNNER";
	public override string Tagline => "HOLD THE RIM OF THE TUBE AGAINST WHAT CLIMBS UP";
	public override Color Accent => new(1f, .95f, .35f);
	public override string[] Help => new[] { "YOU RUN ALONG THE NEAR RIM OF A TUBE. SHOTS FLY", "DOWN YOUR LANE. HOOKS THAT REACH THE RIM CRAWL", "TOWARD YOU. SPLITTERS BREAK IN TWO. SPIKERS LEAVE", "SPIKES: CLEAR THEM BEFORE YOU DIVE TO THE NEXT TUBE.",
		"LEFT  RIGHT  OR MOUSE   MOVE ALONG THE RIM", "SPACE OR CLICK          FIRE (HOLD TO KEEP FIRING)",
		"SHIFT OR RIGHT CLICK    PULSE: ONCE PER TUBE, CLEARS",
		"                        THE NEAR HALF OF THE TUBE", "CONTROLLER: STICK MOVES, A FIRES, B PULSES" };

	Color TubeCol => U.Hsv(.62f + .11f * (Level - 1), .75f, 1f);

	// Perspective: a point at depth z is pulled toward the vanishing point by 1 / (1 + K z).
	float S(float z) => 1f / (1f + K * Mathf.Clamp(z, -.05f, 1.2f));
	/// <summary>
	/// At z = 0 this is the rim itself; at z = 1 it is 1 / 8.33, about 0.12 of the way out from vp.
	/// The clamp in S keeps the divisor positive: at -0.05 it is about 0.63.
	/// </summary>
	Vector2 Edge(int i, float z) => vp + (rim[i] - vp) * S(z);

	// The two rim points a lane joins. Closed: the next point round. Open: the next rim point along.
	int E2(int l) => closed ? (l + 1) % N : l + 1;
	Vector2 LaneC(int l, float z) => (Edge(l, z) + Edge(E2(l), z)) * .5f;

	// ---------------------------------------------------------------------------------------------------
	// Shapes. Each is sampled to a uniform number of points by ARC LENGTH, so every lane is the same width
	// and the ship always flies over the middle.
	// ---------------------------------------------------------------------------------------------------
	static Vector2[] Sample(Vector2[] poly, bool loop, int n) {
		int v = poly.Length;
		int seg = loop ? v : v - 1;
		float total = 0;
		for (int i = 0; i < seg; i++) total += (poly[(i + 1) % v] - poly[i]).magnitude;
		var o = new Vector2[n];
		// A loop divides by n, so its last point stops one spacing short of the first; a chain
		// divides by n - 1, so both ends are hit. For example, the rectangle's perimeter of 2400
		// gives 150 per lane, and the 800-wide hallway gives 800 / 15, about 53.3.
		int cuts = loop ? n : n - 1;
		for (int k = 0; k < n; k++) {
			float want = total * k / cuts, walked = 0;
			for (int i = 0; i < seg; i++) {
				Vector2 a = poly[i], b = poly[(i + 1) % v];
				float len = (b - a).magnitude;
				// The i == seg - 1 test and the small tolerance catch the last point, where
				// rounding can leave want just past the summed length. Zero-length spans lerp at 0
				// rather than dividing by zero.
				if (walked + len >= want - .001f || i == seg - 1) {
					o[k] = Vector2.Lerp(a, b, len > 0 ? Mathf.Clamp01((want - walked) / len) : 0);
					break;
				}
				walked += len;
			}
		}
		return o;
	}

	void LoadShape(int idx) {
		var c = new Vector2(512, 380);
		closed = true;
		vp = new Vector2(512, 410);
		Vector2[] pts;
		switch (idx % 8) {
			case 0: { // Circle of sixteen points.
				pts = new Vector2[N];
				// The half-step offset of 360/32 puts the middle of lane 0, not a rim point, on
				// the -90 degree direction.
				for (int i = 0; i < N; i++) pts[i] = c + U.Dir(360f / N * i - 90f - 360f / 32f) * 300f;
				break;
			}
			case 1: { // Rectangle.
				pts = Sample(new[] { new Vector2(512, 80), new Vector2(812, 80), new Vector2(812, 680),
					new Vector2(212, 680), new Vector2(212, 80) }, true, N);
				break;
			}
			case 2: { // Greek cross.
				pts = Sample(new[] { new Vector2(512, 70), new Vector2(612, 70), new Vector2(612, 280),
					new Vector2(822, 280), new Vector2(822, 480), new Vector2(612, 480), new Vector2(612, 690),
					new Vector2(412, 690), new Vector2(412, 480), new Vector2(202, 480), new Vector2(202, 280),
					new Vector2(412, 280), new Vector2(412, 70) }, true, N);
				break;
			}
			case 3: { // Open chain: a straight hallway.
				closed = false;
				vp = new Vector2(512, 640);
				pts = Sample(new[] { new Vector2(112, 150), new Vector2(912, 150) }, false, N);
				break;
			}
			case 4: { // Triangle.
				pts = Sample(new[] { new Vector2(512, 90), new Vector2(852, 90), new Vector2(512, 690),
					new Vector2(172, 90) }, true, N);
				vp = new Vector2(512, 330);
				break;
			}
			case 5: { // V chain: steep two-leg tube.
				closed = false;
				vp = new Vector2(512, 600);
				pts = Sample(new[] { new Vector2(132, 560), new Vector2(512, 110), new Vector2(892, 560) },
					false, N);
				break;
			}
			case 6: { // Star: wide at the tips, narrow at the valleys; exercises uneven lane widths.
				var sc = new Vector2[10];
				for (int i = 0; i < 10; i++)
					sc[i] = c + U.Dir(-90 + i * 36f) * (i % 2 == 0 ? 330f : 160f);
				pts = Sample(sc, true, N);
				break;
			}
			default: { // Gentle S-chain.
				closed = false;
				vp = new Vector2(512, 620);
				var sc = new Vector2[17];
				for (int i = 0; i < 17; i++)
					sc[i] = new Vector2(120 + i * 49f, 190 + 80f * Mathf.Sin(i * .8f));
				pts = Sample(sc, false, N);
				break;
			}
		}
		for (int i = 0; i < N; i++) rim[i] = pts[i];
		lanes = closed ? N : N - 1;
		// Coming from a ring of 16 lanes onto a chain of 15, the old lane may be out of range.
		lane = Mathf.Clamp(lane, 0, lanes - 1);
	}

	protected override void Begin() {
		Level = 1;
		nextBonus = bonusStep = 20000;
		lane = 0;
		sparks.Clear(); pops.Clear();
		StartLevel();
	}

	void StartLevel() {
		LoadShape(Level - 1);
		ens.Clear(); shots.Clear(); bolts.Clear();
		System.Array.Clear(spike, 0, N);
		// Level 1 releases 10; the cap of 30 is reached at level 11.
		toRelease = Mathf.Min(8 + 2 * Level, 30);
		releaseT = 1.2f;
		warping = false; pz = 0;
		dying = false;
		pulseReady = true; // One use per tube.
		introT = .8f;
		if (!closed) lane = lanes / 2;
	}

	/// <summary>
	/// Level 1 waits 1.42 s between releases; the .35 s floor holds from level 15 on.
	/// </summary>
	float ReleaseInterval => Mathf.Max(.35f, 1.5f - .08f * Level);
	/// <summary>
	/// Level 1 climbs at .175 per second, about 5.7 s from the far end to the rim; the cap holds
	/// from level 16.
	/// </summary>
	float HookSpeed => Mathf.Min(.16f + .015f * Level, .4f);
	// Seconds per rim step for a hook on the rim; shorter on later levels.
	float RimStep => Mathf.Max(.25f, .55f - .02f * Level);

	/// <summary>The next lane to make for, one at a time: round the short way on a ring, along the chain
	/// otherwise.</summary>
	int Toward(int from, int to) {
		if (from == to) return from;
		if (!closed) return from + (to > from ? 1 : -1);
		// The step goes down only when the upward distance exceeds N / 2, so an exact half-way tie
		// goes up. From 2 to 12: 10 > 8, so the step is to 1.
		return (to - from + N) % N > N / 2 ? (from - 1 + N) % N : (from + 1) % N;
	}

	int Neighbour(int l, int d) {
		int n = l + d;
		// On a chain the clamp returns l itself at an end, so a step there is a no-op.
		return closed ? (n + N) % N : Mathf.Clamp(n, 0, lanes - 1);
	}

	void Release() {
		float r = Random.value;
		// From level 3, r below .15 gives a spiker and .15 to .35 a splitter. Level 2 has only
		// splitters in that .35 band.
		int kind = Level >= 3 && r < .15f ? 2 : Level >= 2 && r < .35f ? 1 : 0;
		var e = new En { kind = kind, lane = U.RndI(0, lanes), z = 1, sw = -1,
			actT = U.Rnd(.8f, 1.6f), up = true, turnZ = U.Rnd(.3f, .55f) };
		e.from = e.lane;
		ens.Add(e);
	}

	void Kill(En e, bool award) {
		ens.Remove(e);
		if (award) { AddScore(e.kind == 0 ? 150 : e.kind == 1 ? 100 : 50); Hits++; }
		var at = LaneC(e.lane, e.z);
		sparks.Burst(at, e.kind == 0 ? HookCol : e.kind == 1 ? SplitCol : SpikerCol, 12, 220f * S(e.z) + 40, .6f);
		Sfx.Play("pop", .3f, 1f + e.z * .5f);
		// Only an awarded kill splits. The new hooks start mid-switch out of the splitter's lane.
		if (e.kind == 1 && award)
			for (int d = -1; d <= 1; d += 2) {
				ens.Add(new En { kind = 0, lane = Neighbour(e.lane, d), from = e.lane, z = e.z, sw = 0,
					actT = U.Rnd(.6f, 1.2f), up = true });
			}
	}

	void Die() {
		if (dying) return;
		dying = true; dieT = 2.0f; Lives--;
		sparks.Burst(LaneC(lane, pz), Accent, 30, 300f, 1.4f, 8);
		Sfx.Play("die", .5f, 1);
		if (Lives <= 0) Over = true;
	}

	protected override void Tick(float dt) {
		sparks.Tick(dt); pops.Tick(dt);
		pulseFlash -= dt;
		if (introT > 0) introT -= dt;
		if (Over) return;

		if (dying) {
			dieT -= dt;
			if (dieT <= 0) {
				dying = false;
				if (warping) { Level++; StartLevel(); return; }
				// Drones still in the tube go back into the count, so the whole rest of the wave
				// comes again after a respawn. A death during the dive still advances the tube.
				toRelease += ens.Count; ens.Clear(); bolts.Clear(); shots.Clear(); // Survivors are released again.
				releaseT = 1.2f;
			}
			return;
		}

		// Lane moves: a tap moves at once, a held key repeats.
		int want = (Inp.Right ? 1 : 0) - (Inp.Left ? 1 : 0); // Open-chain ends clamp (don't wrap) per move below.
		laneRepeatT -= dt;
		// A fresh press zeroes the repeat clock, so a tap always moves at once.
		if (Inp.RightDown || Inp.LeftDown) laneRepeatT = 0;
		int moves = want != 0 && laneRepeatT <= 0 ? want : 0;
		if (want != 0 && laneRepeatT <= 0) laneRepeatT = LaneRepeat;
		if (Inp.MouseMoved)
			for (mouseAcc += Inp.MouseDelta.x; mouseAcc > MouseLane; mouseAcc -= MouseLane) moves++;
		for (; mouseAcc < -MouseLane; mouseAcc += MouseLane) moves--;
		while (moves != 0) {
			int dir = moves > 0 ? 1 : -1;
			int next = closed ? (lane + dir + N) % N : Mathf.Clamp(lane + dir, 0, lanes - 1);
			if (next != lane) { lane = next; laneMoves++; } // Clamped at an open end: the step is dropped.
			moves -= dir;
		}

		fireT -= dt;
		// A fresh press fires at once whatever fireT is; only holding waits for it. fireT is reset
		// even when MaxShots blocks the shot.
		if (Inp.FireDown || Inp.MouseDown(0) || ((Inp.Fire || Inp.MouseHeld(0)) && fireT <= 0)) {
			if (shots.Count < MaxShots) {
				shots.Add(new Shot { lane = lane, z = pz });
				ShotsFired++;
				Sfx.Play("pew2", .22f, 1.2f);
			}
			fireT = FireRepeat;
		}
		if ((Inp.SpecialDown || Inp.MouseDown(1)) && !warping) {
			if (pulseReady) {
				// Kills everything in the near part of the tube and clears all bolts.
				pulseReady = false;
				pulseFlash = .5f;
				Sfx.Play("zap", .5f, .6f);
				// Kill on a splitter appends two hooks at its depth; the forward walk reaches them too.
				for (int i = 0; i < ens.Count; i++) if (ens[i].z < .6f) Kill(ens[i--], true);
				bolts.Clear();
			} else Sfx.Play("click", .3f, 1f); // Already spent: a dull tick.
		}

		// Shots down the tube. A shot's lane is its position.
		for (int i = shots.Count - 1; i >= 0; i--) {
			var s = shots[i];
			float from = s.z; s.z += ShotSpeed * dt;
			bool hit = s.z > 1.02f;
			// The test sweeps from the shot's previous depth to its new one, with small margins,
			// so a shot moving 2.6 per second (about .04 per frame at 60 fps) cannot pass through
			// a drone. A drone mid-switch counts in its old lane until half way.
			if (!hit) foreach (var e in ens) if ((e.sw >= 0 && e.sw < .5f ? e.from : e.lane) == s.lane && e.z >= from - .05f && e.z <= s.z + .04f) { Kill(e, true); hit = true; break; }
			if (!hit) for (int j = bolts.Count - 1; j >= 0; j--) if (bolts[j].lane == s.lane && bolts[j].z >= from - .04f && bolts[j].z <= s.z + .04f) { bolts.RemoveAt(j); hit = true; Hits++; break; }
			// A spike is hit at its tip and loses .06 per shot, so a .7 spike takes about a dozen
			// shots.
			if (!hit && spike[s.lane] > 0 && s.z >= 1 - spike[s.lane]) { spike[s.lane] = Mathf.Max(0, spike[s.lane] - .06f); AddScore(2); hit = true; Sfx.Play("hit", .15f, 1.6f); }
			if (hit) shots.RemoveAt(i);
		}

		if (!warping && toRelease > 0) {
			releaseT -= dt;
			if (releaseT <= 0) { releaseT = ReleaseInterval; toRelease--; Release(); }
		}

		for (int i = ens.Count - 1; i >= 0; i--) {
			// A splitter reaching the rim removes itself and appends two hooks, so the list
			// changes under this loop. The appended hooks first move next frame.
			if (i >= ens.Count) continue; // Skip an index that no longer exists.
			var e = ens[i];
			// A lane switch takes .25 s; sw goes back to -1 when it is done.
			if (e.sw >= 0) { e.sw += dt / .25f; if (e.sw >= 1) e.sw = -1; }

			if (e.kind == 0) {
				if (!e.onRim) {
					// Climbing. Every so often it picks a new lane to turn onto at its own depth: most
					// often one step toward the player, otherwise a random neighbour. On later levels
					// it may also drop a bolt.
					e.z -= HookSpeed * dt;
					if ((e.actT -= dt) <= 0 && e.sw < 0) {
						e.actT = U.Rnd(.8f, 1.6f);
						int candidate = U.Chance(.6f) ? Toward(e.lane, lane)
							: Neighbour(e.lane, U.Chance(.5f) ? 1 : -1);
						// A clamped neighbour at a chain end gives the same lane, and then no
						// switch starts.
						if (candidate != e.lane) { e.from = e.lane; e.lane = candidate; e.sw = 0; }
						if (Level >= 2 && U.Chance(.25f) && bolts.Count < 3) bolts.Add(new Bolt { lane = e.lane, z = e.z });
					}
					// On level 1 a rim step comes every .53 s; the .25 s floor holds from level
					// 15.
					if (e.z <= 0) { e.z = 0; e.onRim = true; e.actT = RimStep; }
				} else {
					// On the rim it steps one lane at a time toward the player, and kills the player once
					// it has settled in the player's lane.
					e.actT -= dt;
					if (e.actT <= 0 && e.sw < 0 && e.lane != lane) {
						e.actT = RimStep;
						e.from = e.lane;
						e.lane = Toward(e.lane, lane);
						e.sw = 0;
					}
					// The return ends this frame's update; the other drones, the bolts and the
					// dive check wait until after the respawn.
					if (e.lane == lane && e.sw < 0 && !warping) { Die(); return; }
				}
			}
			else if (e.kind == 1) {
				// A splitter climbs steadily; when it reaches the rim it becomes two hooks on the rim, in
				// the two neighbouring lanes.
				e.z -= .10f * dt;
				if (e.z <= 0) {
					ens.RemoveAt(i);
					for (int d = -1; d <= 1; d += 2)
						ens.Add(new En { kind = 0, lane = Neighbour(e.lane, d), from = e.lane, z = 0, sw = 0, onRim = true, actT = RimStep });
				}
			}
			else { // Spiker: climbs leaving a spike behind, turns back down, and becomes a hook at the far end.
				if (e.up) {
					e.z -= .20f * dt;
					spike[e.lane] = Mathf.Max(spike[e.lane], 1 - e.z);
					// The spike covers the lane from the far end to the nearest depth reached, so
					// it ends up 1 - turnZ long.
					if (e.z <= e.turnZ) e.up = false;
				} else if ((e.z += .20f * dt) >= 1) { e.kind = 0; e.z = 1; e.up = true; e.actT = U.Rnd(.8f, 1.6f); }
			}
		}

		for (int i = bolts.Count - 1; i >= 0; i--) {
			var b = bolts[i];
			b.z -= BoltSpeed * dt;
			// A bolt in any other lane just vanishes at the rim.
			if (b.z <= .02f) { bolts.RemoveAt(i); if (b.lane == lane && !warping) { Die(); return; } }
		}

		// The dive starts only once the whole quota is released and killed and no bolt is left;
		// spikes may remain.
		if (!warping && toRelease == 0 && ens.Count == 0 && bolts.Count == 0) {
			warping = true; pz = 0; warpV = .15f;
			Sfx.Play("warp", .4f, .7f);
		}
		if (warping) {
			// Starting at .15 and gaining .55 per second, the dive reaches the far end in about
			// 1.65 s.
			warpV += dt * .55f; pz += warpV * dt;
			// A spike in the player's lane ends the dive as soon as the ship reaches its tip.
			if (spike[lane] > 0 && pz >= 1 - spike[lane]) { Die(); return; }
			if (pz >= 1) {
				// The bonus uses the level just cleared, before Level++.
				AddScore(500 * Level);
				pops.Add("TUBE BONUS " + (500 * Level), new Vector2(512, 420), Accent);
				Level++;
				Sfx.Play("wave", .4f, 1);
				StartLevel();
			}
		}
	}

	// --- Drawing -----------------------------------------------------------------------------------------------

	void DrawRunner(int l, float z, Color c) {
		// A chevron straddling the lane between its two rim corners.
		var a = Edge(l, z); var b = Edge(E2(l), z);
		var mid = (a + b) * .5f;
		var away = (mid - vp).normalized;
		float w = (b - a).magnitude;
		var tip = a + away * w * .55f + (mid - a) * .15f;
		var tip2 = b + away * w * .55f + (mid - b) * .15f;
		Draw.Poly(new[] { a, tip, mid + away * w * .2f, tip2, b }, false, c, 2.4f);
		Draw.Line(a, b, U.A(c, .5f), 1.5f);
		Draw.Dot(mid + away * w * .25f, Color.white, 4);
	}

	void DrawHook(En e) {
		float f = e.sw >= 0 ? e.sw : 1;
		// During a switch the hook's corners slide from the old lane's edges to the new lane's, so
		// it is drawn between the two lanes.
		var a = Vector2.Lerp(Edge(e.from, e.z), Edge(e.lane, e.z), f);
		var b = Vector2.Lerp(Edge(E2(e.from), e.z), Edge(E2(e.lane), e.z), f);
		var mid = (a + b) * .5f;
		// A hook: a barb lying across the lane, its points bent away from the vanishing point, with a stem
		// pointing toward it.
		var away = (mid - vp).normalized;
		float w = (b - a).magnitude * .3f;
		Draw.Poly(new[] { a, Vector2.Lerp(a, b, .25f) + away * w, mid, Vector2.Lerp(a, b, .75f) + away * w, b }, false, HookCol, 2.2f);
		Draw.Line(mid, mid - away * w * .8f, U.A(HookCol, .7f), 1.6f);
	}

	public override void Render() {
		float reveal = introT > 0 ? 1 - introT / .8f : 1;
		var tube = TubeCol;
		float rayA = Mathf.Lerp(.15f, 1f, reveal);

		// Rays, rims and lane lines.
		for (int i = 0; i < N; i++) {
			// Rays are drawn for all N points, so a chain shows both of its end rays.
			bool own = i == lane || i == E2(lane);
			Color c = own && !dying ? Accent : tube;
			Draw.Line(Edge(i, 0), Edge(i, 1), U.A(c, rayA * (own ? .9f : .6f)), 1.6f);
		}
		for (int i = 0; i < lanes; i++) { // One line per lane: segment i, which on a chain has no E2 wrap.
			bool own = i == lane;
			Draw.Line(Edge(i, 0), Edge(E2(i), 0), U.A(own && !dying ? Accent : tube, rayA), own ? 2.6f : 2f);
			Draw.Line(Edge(i, 1), Edge(E2(i), 1), U.A(tube, rayA * .7f), 1.4f);
		}
		if (pulseFlash > 0)
			for (int i = 0; i < lanes; i++) Draw.Line(Edge(i, .3f), Edge(E2(i), .3f), U.A(Color.white, pulseFlash * 2), 3);

		// Spikes rise from the far end of their lane.
		for (int i = 0; i < N; i++) if (spike[i] > 0 && i < lanes)
			Draw.Line(LaneC(i, 1), LaneC(i, 1 - spike[i]), SpikerCol, 2f);

		// Drones: a hook is a barb, a split a diamond, a spiker a spinning triangle.
		foreach (var e in ens) {
			if (e.kind == 0) DrawHook(e);
			else if (e.kind == 1) {
				var at = LaneC(e.lane, e.z);
				float sz = (Edge(e.lane, e.z) - Edge(E2(e.lane), e.z)).magnitude * .35f;
				var d = new[] { new Vector2(0, 1), new Vector2(1, 0), new Vector2(0, -1), new Vector2(-1, 0) };
				Draw.Shape(d, at, 0, sz, true, SplitCol, 2f);
				Draw.Shape(d, at, 45, sz * .6f, true, U.A(SplitCol, .7f), 1.5f);
			}
			else {
				var at = LaneC(e.lane, e.z);
				float sz = (Edge(e.lane, e.z) - Edge(E2(e.lane), e.z)).magnitude * .3f;
				Draw.Shape(new[] { new Vector2(0, 1), new Vector2(.87f, -.5f), new Vector2(-.87f, -.5f) }, at, time * 300, sz, true, SpikerCol, 2f);
			}
		}

		foreach (var b in bolts) {
			var at = LaneC(b.lane, b.z);
			float sz = 10f * S(b.z) + 2;
			Draw.Line(at + new Vector2(-sz, -sz), at + new Vector2(sz, sz), new(1f, .5f, .3f), 2); // An X.
			Draw.Line(at + new Vector2(-sz, sz), at + new Vector2(sz, -sz), new(1f, .5f, .3f), 2);
		}
		foreach (var s in shots) {
			var at = LaneC(s.lane, s.z);
			float sz = 7f * S(s.z) + 1.5f;
			Draw.Shape(new[] { new Vector2(0, 1), new Vector2(1f, 0), new Vector2(0, -1), new Vector2(-1, 0) }, at, 0, sz, true, Color.white, 2f);
		}

		if (!dying && !Over) DrawRunner(lane, pz, Accent);
		sparks.Render();
		pops.Render();

		if (introT > 0) Draw.Text("TUBE " + Level, new Vector2(512, 400), 26, U.A(Accent, introT / .8f), Align.Center, 2.5f);
		DrawHud(Accent, p => Draw.Poly(new[] { p + new Vector2(-10f, -4f), p + new Vector2(-7f, 6f), p + new Vector2(0, 1), p + new Vector2(7f, 6f), p + new Vector2(10f, -4f) }, false, Accent, 1.6f), "TUBE " + Level + (pulseReady ? "   PULSE READY" : "   PULSE USED"));
	}

	public override void DrawIcon(Vector2 c, float s, float t) {
		// An octagon tube, one hook climbing it, and the player's chevron on the rim.
		float k = s / 60f;
		var v = c + new Vector2(0, 4) * k;
		for (int i = 0; i < 8; i++) {
			var a0 = c + U.Dir(i * 45 + 22.5f) * 46 * k; var b1 = c + U.Dir((i + 1) * 45 + 22.5f) * 46 * k;
			Draw.Line(a0, b1, U.Hsv(.62f, .75f, 1f), 1.8f);
			Draw.Line(a0, v + (a0 - v) * .15f, U.A(U.Hsv(.62f, .75f, 1f), .6f), 1.2f);
		}
		float z = Mathf.Repeat(t * .5f, 1);
		var h = v + (c + U.Dir(-90) * 42 * k - v) * (1f / (1 + 5f * (1 - z)));
		Draw.Line(h + new Vector2(-6f, 0) * k, h + new Vector2(0, 4f) * k, HookCol, 1.8f);
		Draw.Line(h + new Vector2(0, 4f) * k, h + new Vector2(6f, 0) * k, HookCol, 1.8f);
		var p0 = c + U.Dir(-67.5f) * 46 * k; var p1 = c + U.Dir(-112.5f) * 46 * k;
		var pm = (p0 + p1) * .5f;
		Draw.Poly(new[] { p1, pm + new Vector2(-8f, -12f) * k, pm + new Vector2(0, -6f) * k, pm + new Vector2(8f, -12f) * k, p0 }, false, Accent, 2);
	}

	public override Vector2 Probe => new(laneMoves * 40, 0);
	public override void TestInput(int f) {
		var k = new List<Key>();
		// Run right round the tube, then left for a while, firing in bursts of four frames.
		if (f < 40) k.Add(Key.RightArrow);
		else if (f >= 90 && f < 110) k.Add(Key.LeftArrow);
		if ((f / 4) % 2 == 0) k.Add(Key.Space);
		Inp.Inject(k.ToArray());
	}
}
