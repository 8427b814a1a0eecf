/*
 * Runs a grid shooter in which a chain of worm pieces winds across a 32 by 22 field of crystal
 * cells toward the player's strip in rows 0 to 5. Begin seeds crystals and spawns the first wave.
 * Tick advances the worm on a fixed step clock, then moves the pod and sweeps the single shot. It
 * then spawns extra heads, hoppers and droppers, checks contacts, and starts a new wave once no
 * pieces remain. The hp grid is shared by all of these: the worm turns at occupied cells, shots
 * wear them down, killed pieces and droppers add to them, and hoppers erase them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

// Stop the glow-worm before it reaches the garden
public class SporeField : Game {
	/// <summary>
	/// ZoneRows bounds the pod's strip: rows 0 to 5, so pod y stays below 192 px, while the worm
	/// enters at row Rows-1.
	/// </summary>
	const int Cols = 32, Rows = 22, ZoneRows = 6;
	const float Hz = 20f, Cell = 32f;
	const float PlayerSpeed = 380f, MouseSpeed = 1100f, PlayerR = 9f;
	const float ShotSpeed = 2560f;
	const float DropperSpeed = 640f;
	const int DropperThreshold = 5;
	const float DropperPlant = 0.17f; // per cell crossed
	const float HopperChance = 0.02f; // per second while none on screen
	const int CrystalHp = 4;

	// battlefield: 0 empty, 1..4 semi-transparent crystal (4 = full)
	readonly int[,] hp = new int[Cols, Rows];
	/// <summary>
	/// Every worm piece sits in this one flat list; a piece with a null leader is scored and drawn
	/// as a head.
	/// </summary>
	readonly List<Seg> segs = new();
	/// <summary>
	/// Time since the last grid step, used both to trigger steps and to interpolate drawn
	/// positions.
	/// </summary>
	float stepT;
	Vector2 pp; bool alive; float deadT;
	bool usingMouse;
	Vector2 shot; bool shotOn;
	Hopper hop; float hopT;
	Dropper drop;
	float zoneHeadT;
	readonly Sparks sparks = new();
	readonly Popups pops = new();

	static readonly Vector2[] PodShape = {
		new(0, 12), new(7, 4), new(10, -8), new(4, -5), new(-4, -5), new(-10, -8), new(-7, 4)
	};
	static readonly Vector2[] CrystalShape = {
		new(0, 13), new(9, 5), new(8, -8), new(0, -13), new(-8, -8), new(-9, 5)
	};

	/// <summary>
	/// c,r is the current cell and pc,pr the previous one, so drawing can slide between them; dir
	/// is the horizontal heading and vdir the row change used at each turn. Movement never reads
	/// leader: every piece follows the same turning rule, so a chain started in single file stays
	/// in single file.
	/// </summary>
	class Seg { public int c, r, pc, pr, dir, vdir; public bool low; public Seg leader; }
	class Hopper { public Vector2 p; public float vx, vy, flipT; }
	class Dropper { public Vector2 p; public float v; public int col; public int lastRow; }

	public override string Title => "SPORE FIELD";
	public override string Tagline => "STOP THE GLOW-WORM BEFORE IT REACHES YOUR GARDEN";
	public override Color Accent => new(0.55f, 1f, 0.4f);
	public override string[] Help => new[] {
		"A GLOW-WORM WINDS DOWN THROUGH THE CRYSTALS.",
		"EVERY PIECE YOU HIT TURNS INTO A CRYSTAL AND",
		"THE WORM SPLITS. HEADS 100, BODY 10.",
		"HOPPERS 300 TO 900 (CLOSER IS MORE). DROPPERS 200.",
		"",
		"ARROWS OR WASD   MOVE IN THE GARDEN",
		"MOUSE            MOVE (JUST MOVE IT)",
		"SPACE OR CLICK   FIRE (HOLD TO KEEP FIRING)",
		"CONTROLLER       STICK MOVES, A FIRES"
	};

	/// <summary>
	/// Steps per second start at 12 and rise by one per level to a cap of 18, so StepDur falls from
	/// about 0.083 s to about 0.056 s from level 7 on.
	/// </summary>
	float StepDur => 1f / Mathf.Min(12f + (Level - 1), 18f);
	Color CrystalCol => U.Hsv(0.78f + 0.13f * (Level - 1), 0.75f, 1f);
	Color WormCol => U.Hsv(0.33f + 0.13f * (Level - 1), 0.8f, 1f);
	/// <summary>
	/// Maps a cell to its pixel centre, e.g. cell (16, 1) gives (528, 48).
	/// </summary>
	static Vector2 CellC(int c, int r) => new((c + 0.5f) * Cell, (r + 0.5f) * Cell);
	static bool In(int c, int r) => c >= 0 && c < Cols && r >= 0 && r < Rows;

	protected override void Begin() {
		Level = 1; nextBonus = bonusStep = 12000;
		System.Array.Clear(hp, 0, hp.Length);
		// Each cell in rows 1 to 20 gets a full crystal with 7% chance, about 45 crystals on
		// average.
		for (int c = 0; c < Cols; c++)
			for (int r = 1; r < Rows - 1; r++) // leave the spawn band clear
				if (U.Chance(0.07f)) hp[c, r] = CrystalHp;
		segs.Clear(); sparks.Clear(); pops.Clear();
		// The first hopper roll waits 3 to 6 seconds.
		hop = null; drop = null; hopT = U.Rnd(3, 6); zoneHeadT = 0;
		pp = new Vector2(512, 40); alive = true; shotOn = false;
		// clear a little spawn island
		for (int c = 14; c < 18; c++) hp[c, 0] = hp[c, 1] = 0;
		SpawnWave(Mathf.Max(12 - (Level - 1), 6), Mathf.Min(Level - 1, 6));
	}

	/// <summary>
	/// Chain pieces start off the left edge at columns -1, -2, ... on the top row heading right,
	/// each linked to the one before, so only the first is a head. Lone heads start off the right
	/// edge four columns apart heading left. pc is set one cell behind so the first step slides in
	/// instead of jumping, and stepT restarts the step clock.
	/// </summary>
	void SpawnWave(int chain, int heads) {
		Seg leader = null;
		for (int i = 0; i < chain; i++) {
			var s = new Seg { c = -1 - i, r = Rows - 1, dir = 1, vdir = -1, leader = leader };
			s.pc = s.c - 1; s.pr = s.r;
			segs.Add(s); leader = s;
		}
		for (int i = 0; i < heads; i++) {
			var s = new Seg { c = Cols + 2 + i * 4, r = Rows - 1, dir = -1, vdir = -1 };
			s.pc = s.c + 1; s.pr = s.r;
			segs.Add(s);
		}
		stepT = 0;
	}

	/// <summary>
	/// A piece moves one column along dir unless that leaves the field on its heading side or hits
	/// a crystal; then it moves one row by vdir and reverses dir. Off-screen columns fail In, so
	/// waiting pieces walk in freely. Going below row 0 turns the piece upward and marks it low,
	/// and a low piece climbing to ZoneRows turns back down, so it stays in the zone.
	/// </summary>
	void StepSegs() {
		foreach (var s in segs) {
			// The previous cell is recorded before moving so SegPos can interpolate this step.
			s.pc = s.c; s.pr = s.r;
			int nc = s.c + s.dir;
			bool blocked = (s.dir > 0 && nc >= Cols) || (s.dir < 0 && nc < 0)
				|| (In(nc, s.r) && hp[nc, s.r] > 0);
			if (!blocked) { s.c = nc; continue; }
			int nr = s.r + s.vdir;
			if (nr < 0) { s.vdir = 1; nr = s.r + 1; s.low = true; }
			if (s.vdir > 0 && s.low && nr >= ZoneRows) { s.vdir = -1; nr = s.r - 1; } // rebounds at zone floor
			if (nr >= Rows) { s.vdir = -1; nr = Rows - 1; } // back to zone top
			s.r = nr;
			s.dir = -s.dir;
			if (s.r == 0) s.low = true;
		}
	}
	/// <summary>
	/// The step fraction is clamped to 1, so pieces never overshoot when surplus time is left in
	/// stepT after the per-frame step cap.
	/// </summary>
	Vector2 SegPos(Seg s) => Vector2.Lerp(CellC(s.pc, s.pr), CellC(s.c, s.r), Mathf.Clamp01(stepT / StepDur));

	/// <summary>
	/// The crystal lands in the cell under the drawn position, never on the top row. Any piece that
	/// followed the killed one loses its leader and becomes a head, which splits the chain.
	/// </summary>
	void KillSeg(Seg s) {
		bool head = s.leader == null;
		var p = SegPos(s);
		int c = Mathf.FloorToInt(p.x / Cell), r = Mathf.FloorToInt(p.y / Cell);
		if (In(c, r) && r < Rows - 1) hp[c, r] = CrystalHp; // rests as a crystal
		segs.Remove(s);
		foreach (var o in segs) if (o.leader == s) o.leader = null;
		int pt = head ? 100 : 10;
		AddScore(pt); Hits++;
		sparks.Burst(p, WormCol, 12, 180f, 0.6f);
		Sfx.Play("pop", 0.35f, head ? 0.8f : 1.2f);
	}

	/// <summary>
	/// Each crystal counts as its cell inset by 4 px per side; the nearest point of that square is
	/// compared with the 9 px radius. Only cells under the pod's bounding box are tested, e.g. at
	/// (512, 40) columns 15 to 16 and rows 0 to 1.
	/// </summary>
	bool Blocked(Vector2 p) {
		// 18px player swept against crystal cells
		int c0 = Mathf.FloorToInt((p.x - PlayerR) / Cell), c1 = Mathf.FloorToInt((p.x + PlayerR) / Cell);
		int r0 = Mathf.FloorToInt((p.y - PlayerR) / Cell), r1 = Mathf.FloorToInt((p.y + PlayerR) / Cell);
		for (int c = c0; c <= c1; c++) for (int r = r0; r <= r1; r++)
			if (In(c, r) && hp[c, r] > 0) {
				var cc = new Vector2(Mathf.Clamp(p.x, c * Cell + 4, c * Cell + Cell - 4),
					Mathf.Clamp(p.y, r * Cell + 4, r * Cell + Cell - 4));
				if ((cc - p).sqrMagnitude < PlayerR * PlayerR) return true;
			}
		return false;
	}

	/// <summary>
	/// Over is set only when lives run out; otherwise Tick waits out deadT and calls AfterDeath.
	/// </summary>
	void Die() {
		alive = false; deadT = 2f; Lives--;
		sparks.Burst(pp, Color.white, 24, 240f, 1.2f, 6f);
		sparks.Burst(pp, Accent, 20, 160f, 1f);
		Sfx.Play("die", 0.5f, 1f);
		if (Lives <= 0) Over = true;
	}

	// crystals heal, worm regrows
	void AfterDeath() {
		for (int c = 0; c < Cols; c++) for (int r = 0; r < Rows; r++)
			if (hp[c, r] > 0 && hp[c, r] < CrystalHp) { hp[c, r] = CrystalHp; AddScore(5); }
		int regrow = Mathf.Max(segs.Count, 1);
		segs.Clear(); hop = null; drop = null; shotOn = false;
		SpawnWave(regrow, 0);
		pp = new Vector2(512, 40);
		int col = Mathf.FloorToInt(pp.x / Cell);
		for (int c = col - 1; c <= col + 1; c++) if (In(c, 1)) { hp[c, 0] = 0; hp[c, 1] = 0; }
		alive = true;
	}

	protected override void Tick(float dt) {
		sparks.Tick(dt); pops.Tick(dt);
		if (Over) return;
		// Effects keep animating during game over and the death pause; all else stops.
		if (!alive) { deadT -= dt; if (deadT <= 0) AfterDeath(); return; }

		// ---- worm steps ----
		stepT += dt;
		// At most four steps run per frame so a long frame cannot fling the worm; surplus time
		// stays in stepT.
		int guard = 0;
		while (stepT >= StepDur && guard++ < 4) { stepT -= StepDur; StepSegs(); }

		// ---- player ----
		var mv = Inp.Move;
		// Keys or stick take control from the mouse, and any mouse movement takes it back; the
		// mouse pulls the pod toward the cursor at up to 1100 px per second.
		if (mv != Vector2.zero) usingMouse = false;
		if (Inp.MouseMoved) usingMouse = true;
		Vector2 d = usingMouse ? Vector2.ClampMagnitude(Inp.MousePos - pp, MouseSpeed * dt)
			: mv * (PlayerSpeed * dt);
		// Axes are tested separately so a pod pressed against a crystal can still slide along it.
		var np = new Vector2(Mathf.Clamp(pp.x + d.x, 9, 1024 - 9), pp.y);
		if (!Blocked(np)) pp = np;
		np = new Vector2(pp.x, Mathf.Clamp(pp.y + d.y, 9, ZoneRows * Cell - 9));
		if (!Blocked(np)) pp = np;

		// ---- shot (sweep so movers can't be tunneled through) ----
		if (!shotOn && (Inp.Fire || Inp.MouseHeld(0))) {
			shotOn = true; shot = pp + new Vector2(0, 12); ShotsFired++;
			Sfx.Play("pew2", 0.18f, 1f);
		}
		if (shotOn) {
			float mvPx = ShotSpeed * dt;
			// The flight is cut into sub-steps of at most 8 px: at 60 fps it moves about 42.7 px,
			// i.e. 6 sub-steps, each testing worm, crystal, hopper, dropper in that order; the
			// first hit ends the shot.
			int sub = Mathf.CeilToInt(mvPx / 8);
			for (int i = 0; i < sub && shotOn; i++) {
				shot.y += mvPx / sub;
				if (shot.y > Rows * Cell) { shotOn = false; break; }
				int c = Mathf.FloorToInt(shot.x / Cell), r = Mathf.FloorToInt(shot.y / Cell);
				Seg hitSeg = null;
				foreach (var s in segs) if ((SegPos(s) - shot).sqrMagnitude < 14f * 14f) { hitSeg = s; break; }
				if (hitSeg != null) { KillSeg(hitSeg); shotOn = false; break; }
				if (In(c, r) && hp[c, r] > 0) {
					// One point per hit, so a full crystal takes four shots.
					hp[c, r]--; Hits++;
					if (hp[c, r] == 0) { AddScore(1); sparks.Burst(CellC(c, r), CrystalCol, 6, 100f, 0.4f); } // clean clear
					Sfx.Play("hit", 0.2f, 1.5f); shotOn = false; break;
				}
				if (hop != null && (hop.p - shot).sqrMagnitude < 16f * 16f) {
					float dist = (hop.p - pp).magnitude;
					// Scored by distance from the pod: under 70 px 900, under 140 px 600, else
					// 300.
					int pt = dist < 70f ? 900 : dist < 140f ? 600 : 300;
					AddScore(pt); Hits++;
					pops.Add(pt.ToString(), hop.p, new Color(1, 0.6f, 0.2f));
					sparks.Burst(hop.p, new Color(1, 0.6f, 0.2f), 18, 200f, 0.8f);
					Sfx.Play("boom", 0.4f, 1.3f);
					hop = null; hopT = 0.5f;
					shotOn = false; break;
				}
				if (drop != null && (drop.p - shot).sqrMagnitude < 15f * 15f) {
					AddScore(200); Hits++;
					pops.Add("200", drop.p, new Color(0.4f, 0.9f, 1));
					sparks.Burst(drop.p, new Color(0.4f, 0.9f, 1), 14, 180f, 0.7f);
					Sfx.Play("pop", 0.4f, 0.7f);
					drop = null; shotOn = false; break;
				}
			}
		}

		// ---- zone head: new heads enter while any segment is in the zone ----
		bool anyLow = false;
		foreach (var s in segs) if (s.low) { anyLow = true; break; }
		if (anyLow) {
			zoneHeadT += dt;
			// The interval shrinks by half a second per level, from 6.5 s at level 1 to a 3 s
			// floor from level 8. The new head enters from a random side on row 5, already low,
			// starting one cell outside.
			if (zoneHeadT > Mathf.Max(3f, 7f - Level * 0.5f)) {
				zoneHeadT = 0;
				bool right = U.Chance(0.5f);
				var h = new Seg { c = right ? -1 : Cols, r = ZoneRows - 1, dir = right ? 1 : -1, vdir = -1, low = true };
				h.pc = h.c - h.dir; h.pr = h.r;
				segs.Add(h);
			}
		} else zoneHeadT = 0;

		// ---- hopper ----
		if (hop == null) {
			hopT -= dt;
			// This equals twenty 2% trials per second at any frame rate; one 60 fps frame gives
			// about 0.67%.
			if (hopT <= 0 && U.Chance(1 - Mathf.Pow(1 - HopperChance, dt * Hz))) {
				bool left = U.Chance(0.5f);
				hop = new Hopper {
					p = new Vector2(left ? -20 : Cols * Cell + 20, U.Rnd(40, 180)),
					vx = (left ? 1 : -1) * U.Rnd(120f, 180f) * (1 + 0.05f * Level),
					vy = (U.Chance(0.5f) ? 1 : -1) * U.Rnd(180f, 260f),
					flipT = U.Rnd(0.3f, 0.8f)
				};
			}
		} else {
			hop.p += new Vector2(hop.vx, hop.vy) * dt;
			// Vertical speed is turned back inside a band from 16 to 232 px, so the hopper can
			// rise about 40 px above the zone.
			if (hop.p.y < 16) hop.vy = Mathf.Abs(hop.vy);
			if (hop.p.y > 7 * Cell + 8) hop.vy = -Mathf.Abs(hop.vy);
			hop.flipT -= dt;
			if (hop.flipT <= 0) {
				hop.flipT = U.Rnd(0.3f, 0.8f);
				if (U.Chance(0.4f)) hop.vy = -hop.vy;
			}
			int c = Mathf.FloorToInt(hop.p.x / Cell), r = Mathf.FloorToInt(hop.p.y / Cell);
			if (In(c, r) && hp[c, r] > 0 && U.Chance(dt * 3f)) hp[c, r] = 0; // bites through
			if (hop.p.x < -40 || hop.p.x > Cols * Cell + 40) { hop = null; hopT = 0.5f; }
		}

		// ---- dropper (arrives only when the zone is running out) ----
		if (drop == null) {
			// A dropper may appear only while the zone holds fewer than five crystals, at roughly
			// half a chance per second.
			int near = 0;
			for (int c = 0; c < Cols; c++) for (int r = 0; r < ZoneRows; r++) if (hp[c, r] > 0) near++;
			if (near < DropperThreshold && U.Chance(dt * 0.5f)) {
				int col = U.RndI(0, Cols);
				drop = new Dropper { col = col, p = new Vector2((col + 0.5f) * Cell, Rows * Cell + 16), v = DropperSpeed, lastRow = Rows };
			}
		} else {
			drop.p.y -= drop.v * dt;
			int r = Mathf.FloorToInt(drop.p.y / Cell);
			// Only rows 1 to 20 are planted; lastRow gives each newly entered row one 17% roll,
			// made only if the cell is empty.
			if (r != drop.lastRow && r >= 1 && r < Rows - 1) {
				drop.lastRow = r;
				if (hp[drop.col, r] == 0 && U.Chance(DropperPlant))
					hp[drop.col, r] = CrystalHp;
			}
			if (drop.p.y < -20) drop = null;
		}

		// ---- death checks ----
		foreach (var s in segs) if ((SegPos(s) - pp).sqrMagnitude < 21f * 21f) { Die(); return; }
		if (hop != null && (hop.p - pp).sqrMagnitude < 22f * 22f) { Die(); return; }
		if (drop != null && (drop.p - pp).sqrMagnitude < 20f * 20f) { Die(); return; }

		// ---- wave cleared ----
		if (segs.Count == 0) {
			Level++;
			Sfx.Play("wave", 0.35f, 1);
			SpawnWave(Mathf.Max(12 - (Level - 1), 6), Mathf.Min(Level - 1, 6));
		}
	}

	public override void Render() {
		Color cr = CrystalCol;
		for (int c = 0; c < Cols; c++) for (int r = 0; r < Rows; r++) {
			int h = hp[c, r];
			if (h <= 0) continue;
			// a falls from 1 at full health to about 0.51 at one point, fading the crystal and
			// shortening its centre line as it wears.
			float a = 0.35f + 0.65f * h / CrystalHp;
			var p = CellC(c, r);
			Draw.FillShape(CrystalShape, p, 0, a, U.A(cr, 0.22f));
			Draw.Shape(CrystalShape, p, 0, a, true, cr, 1.8f);
			Draw.Line(p + new Vector2(0, 13) * a, p + new Vector2(0, -13) * a, U.A(cr, 0.5f), 1.2f);
		}
		Color wc = WormCol;
		// One sine drives every leg pair, left and right kicking in opposite phase.
		float twitch = Mathf.Sin(time * 18) * 4f; // leg kick per step
		foreach (var s in segs) {
			var p = SegPos(s);
			bool head = s.leader == null;
			Color col = head ? Color.Lerp(wc, Color.white, 0.4f) : wc;
			Draw.FillCircle(p, 11, U.A(col, 0.25f), 8); Draw.Circle(p, 11, col, 2f, 8);
			Draw.Line(p + new Vector2(-6, -11), p + new Vector2(-9, -15 + twitch), U.A(col, 0.8f), 1.5f);
			Draw.Line(p + new Vector2(6, -11), p + new Vector2(9, -15 - twitch), U.A(col, 0.8f), 1.5f);
			if (head) {
				float fx = s.dir * 5;
				Draw.Dot(p + new Vector2(fx, 4), new Color(1, 0.3f, 0.3f), 4);
				Draw.Dot(p + new Vector2(fx, -4), new Color(1, 0.3f, 0.3f), 4);
				// antennae
				Draw.Line(p + new Vector2(s.dir * 10, 5), p + new Vector2(s.dir * 16, 9), col, 1.5f);
				Draw.Line(p + new Vector2(s.dir * 10, -5), p + new Vector2(s.dir * 16, -9), col, 1.5f);
			}
		}
		if (hop != null) {
			Color hc = new(1, 0.6f, 0.2f);
			var hp0 = hop.p;
			float wig = Mathf.Sin(time * 14) * 5f;
			Draw.Circle(hp0, 9, hc, 2f, 10);
			for (int l = -1; l <= 1; l += 2) {
				Draw.Line(hp0 + new Vector2(8 * l, 2), hp0 + new Vector2(18 * l, 10 + wig), hc, 2f);
				Draw.Line(hp0 + new Vector2(18 * l, 10 + wig), hp0 + new Vector2(22 * l, -6), hc, 2f);
				Draw.Line(hp0 + new Vector2(7 * l, -4), hp0 + new Vector2(14 * l, -14 - wig), hc, 2f);
			}
			Draw.Dot(hp0 + new Vector2(0, 3), Color.white, 3);
		}
		if (drop != null) {
			Color dc = new(0.4f, 0.9f, 1f);
			var dp = drop.p;
			Draw.Shape(new[] { new Vector2(0, -14), new Vector2(8, -2), new Vector2(6, 8), new Vector2(0, 12), new Vector2(-6, 8), new Vector2(-8, -2) },
				dp, 0, 1, true, dc, 2f);
			Draw.Line(dp + new Vector2(0, 14), dp + new Vector2(0, 30), U.A(dc, 0.4f), 1.5f);
		}
		if (alive) {
			Draw.FillShape(PodShape, pp, 0, 1, new Color(1, 0.95f, 0.5f, 0.2f));
			Draw.Shape(PodShape, pp, 0, 1, true, new Color(1, 0.95f, 0.5f), 2f);
			Draw.Dot(pp + new Vector2(0, 3), Color.white, 3);
		}
		if (shotOn) Draw.Line(shot, shot - new Vector2(0, 14), Color.white, 2.5f);
		// faint zone edge + the top of the field
		Draw.Line(new Vector2(0, ZoneRows * Cell), new Vector2(1024, ZoneRows * Cell), U.A(Accent, 0.06f), 1f);
		Draw.Line(new Vector2(0, Rows * Cell + 1), new Vector2(1024, Rows * Cell + 1), U.A(Accent, 0.25f), 1f);
		sparks.Render(); pops.Render();
		DrawHud(Accent, p => Draw.Shape(PodShape, p, 0, 0.7f, true, new Color(1, 0.95f, 0.5f), 1.6f), "WAVE " + Level);
	}

	/// <summary>
	/// k scales the 60 px layout to size s; the worm circles wrap across 90 px every 3 seconds and
	/// the shot streak repeats every half second.
	/// </summary>
	public override void DrawIcon(Vector2 c, float s, float t) {
		float k = s / 60f;
		Color cc = U.Hsv(0.78f, 0.75f, 1f);
		Draw.Shape(CrystalShape, c + new Vector2(-28, 22) * k, 0, k * 0.8f, true, cc, 1.8f);
		Draw.Shape(CrystalShape, c + new Vector2(24, -2) * k, 0, k * 0.8f, true, cc, 1.8f);
		// worm crawling across
		for (int i = 0; i < 5; i++) {
			float x = Mathf.Repeat(t * 30f + i * 15f, 90f) - 45f;
			Draw.Circle(c + new Vector2(x, 32 + Mathf.Sin(t * 4 + i) * 2) * k, 6 * k,
				i == 4 ? Color.white : U.Hsv(0.33f, 0.8f, 1f), 1.8f, 8);
		}
		Draw.Shape(PodShape, c + new Vector2(-6, -30) * k, 0, k, true, new Color(1, 0.95f, 0.5f), 2f);
		float sh = Mathf.Repeat(t * 120f, 60f);
		Draw.Line(c + new Vector2(-6, -16 + sh) * k, c + new Vector2(-6, -10 + sh) * k, Color.white, 2);
	}

	public override Vector2 Probe => pp;

	/// <summary>
	/// Fire is held throughout; the pod moves left before frame 50, right until frame 100, then up.
	/// </summary>
	public override void TestInput(int f) {
		var k = new List<Key> { Key.Space };
		if (f < 50) k.Add(Key.LeftArrow);
		else if (f < 100) k.Add(Key.RightArrow);
		else k.Add(Key.UpArrow);
		Inp.Inject(k.ToArray());
	}
}

public enum Align {
	Left = 0,
	Center = 1,
	Right = 2,
}
