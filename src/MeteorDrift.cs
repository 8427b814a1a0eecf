/*
 * Runs the whole rock-shooter on a 1024 by 768 wrapping field, with all game state kept in fields
 * shared by Begin, Tick and Render. Begin clears the lists and starts wave one. Each Tick then
 * advances the ship, rocks, drone and shots in turn, and resolves shot hits, ship crashes and
 * drone crashes against the positions moved earlier in that tick. Render only reads that state.
 * Probe and TestInput expose the ship position and a scripted key sequence for automated runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

// A small dart fighter drifting through a field of jagged rocks that
// split into two smaller, faster pieces whenever you hit them.
// Wrap-around playfield, a turn-and-thrust model with momentum, and
// a hunter drone that fires back. The large drone fires at random;
// the small one aims at the ship, more tightly as the waves go on.
public class MeteorDrift : Game
{
   public override string Title => "METEOR DRIFT";
   public override string Tagline => "STEER A DART FIGHTER THROUGH A DRIFTING ROCK FIELD";
   public override Color Accent => new Color(0.35f, 0.9f, 1f);
   public override string[] Help => new string[]
   {
      "BLAST THE DRIFTING ROCKS. BIG ROCKS BREAK",
      "INTO SMALLER, FASTER ONES.",
      "HUNTER DRONES FIRE BACK. SHOOT THEM FOR A BONUS.",
      "EXTRA SHIP EVERY 10000 POINTS.",
      "",
      "LEFT  RIGHT     TURN",
      "UP              THRUST",
      "SPACE           FIRE",
      "SHIFT OR DOWN   WARP TO A RANDOM SPOT",
      "CONTROLLER      STICK TURN/THRUST, A FIRE, B WARP"
   };

   sealed class Rock
   {
      public Vector2 p, v;
      /// <summary>
      /// Size also indexes RockR and RockPts, and BreakRock only splits while it is below 2, so 0
      /// to 2 are the only valid values.
      /// </summary>
      public int size; // 0 big, 1 medium, 2 small
      public float ang, spin;
      /// <summary>
      /// Ten local-space vertices, drawn rotated by ang in degrees.
      /// </summary>
      public Vector2[] shape;
   }

   sealed class Shot
   {
      public Vector2 p, v;
      public float life;
      /// <summary>
      /// Hostile shots can hit rocks and the ship, never the drone, and rocks they break give no
      /// points.
      /// </summary>
      public bool hostile;
   }

   sealed class Drone
   {
      public Vector2 p, v;
      public bool small;
      /// <summary>
      /// Both are countdowns in seconds: fireT until the next shot, turnT until the next vertical
      /// heading change.
      /// </summary>
      public float fireT, turnT;
   }

   readonly List<Rock> rocks = new();
   readonly List<Shot> shots = new();
   readonly Sparks sparks = new();
   readonly Popups pops = new();

   /// <summary>
   /// A null drone means none is on screen, and droneT is the delay before one may appear: 3
   /// seconds at start, 1 after one dies or leaves.
   /// </summary>
   Drone drone; float droneT;

   // ship
   Vector2 sp, sv;
   float sa;
   bool alive, thrusting;
   /// <summary>
   /// Every timer here counts down in seconds except waveT, which counts up while the field is
   /// empty.
   /// </summary>
   float respawnT, invulnT, warpT, warpCool, fireHoldT, waveT;

   /// <summary>
   /// Reference rate for the per-tick drone chances, so spawn odds stay the same at any frame rate.
   /// </summary>
   const float Hz = 20f;
   const float Width = 1024f;
   /// <summary>
   /// Rock radius per size, halving each step, and RockPts gives the score for the same index.
   /// </summary>
   static readonly float[] RockR = { 45.056f, 22.528f, 11.264f };
   static readonly int[] RockPts = { 20, 50, 100 };
   const float RockMinV = 40.96f;
   const float RockMaxV = 65.536f;
   /// <summary>
   /// Each split step multiplies speed by 1.5, so small rocks move 2.25 times as fast as big ones.
   /// </summary>
   const float SplitSpeedUp = 1.5f;
   const float TurnRate = 270f;
   const float Thrust = 204.8f;
   const float MaxV = 512f;
   /// <summary>
   /// Exponential decay rate per second: with no thrust the ship keeps exp(-0.6), about 55 percent,
   /// of its speed after one second.
   /// </summary>
   const float Drag = 0.6f;
   const float ShotV = 512f;
   const float ShotLife = 0.9f;
   const float ShipR = 12f;
   const float RepeatFire = 0.22f;
   const int MaxShots = 4;

   const float DroneSpeed = 143.36f;
   const float DroneFire = 0.6f;
   const float DroneChance = 0.005f;
   const float DroneChanceFew = 0.04f;
   const float DroneBigR = 18f;
   const float DroneSmallR = 10f;
   const float DroneShotV = 420f;
   const float DroneShotLife = 1.4f;

   /// <summary>
   /// Ship outline facing local +x, with the nose 16 units out, which matches the shot spawn
   /// offset.
   /// </summary>
   static readonly Vector2[] ShipShape = {
      new Vector2(16, 0), new Vector2(4, 5), new Vector2(-4, 12), new Vector2(-10, 10),
      new Vector2(-6, 4), new Vector2(-8, 0), new Vector2(-6, -4), new Vector2(-10, -10),
      new Vector2(-4, -12), new Vector2(4, -5)
   };
   static readonly Vector2[] DroneShape = {
      new Vector2(-18, 0), new Vector2(-6, 7), new Vector2(6, 7),
      new Vector2(18, 0), new Vector2(6, -7), new Vector2(-6, -7)
   };
   static readonly Color RockCol = new Color(1f, 0.72f, 0.32f);
   static readonly Color DroneCol = new Color(1f, 0.35f, 0.9f);

   protected override void Begin()
   {
      Level = 0;
      nextBonus = bonusStep = 10000;
      rocks.Clear(); shots.Clear(); sparks.Clear(); pops.Clear();
      drone = null; droneT = 3f;
      // The ship is placed before NextWave so that rock placement can keep away from sp.
      SpawnShip();
      NextWave();
   }

   void SpawnShip()
   {
      alive = true;
      sp = new Vector2(512f, 384f);
      sv = Vector2.zero; sa = 90f;
      // Collision checks require invulnT at or below zero, so a new ship is untouchable for two
      // seconds.
      invulnT = 2f;
      warpT = 0f;
   }

   static float RockSpeed(int size)
   {
      // Worked example: the base roll is 40.96 to 65.536, and for size 2 it becomes 92.16 to
      // 147.456.
      return U.Rnd(RockMinV, RockMaxV) * Mathf.Pow(SplitSpeedUp, size);
   }

   void NextWave()
   {
      Level++;
      // Rock count per wave: 4, 6, 8 and 10 for levels 1 to 4, then capped at 11.
      int n = Mathf.Min(4 + 2 * (Level - 1), 11);
      for (int i = 0; i < n; i++)
      {
         Vector2 p;
         int tries = 0;
         do
         {
            // Each big rock starts on a random point of one of the four edges.
            p = U.Chance(0.5f) ? new Vector2(U.Rnd(0f, Width), U.Chance(0.5f) ? 0f : 768f)
                               : new Vector2(U.Chance(0.5f) ? 0f : Width, U.Rnd(0f, 768f));
         } while ((p - sp).magnitude < 220f && ++tries < 20);
         rocks.Add(MakeRock(p, 0, U.Dir(U.Rnd(0f, 360f)) * RockSpeed(0)));
      }
      if (Level > 1) Sfx.Play("wave", 0.35f, 1f);
   }

   Rock MakeRock(Vector2 p, int size, Vector2 v)
   {
      var shape = new Vector2[10];
      for (int i = 0; i < 10; i++)
         shape[i] = U.Dir(i * 36f + U.Rnd(-9f, 9f)) * RockR[size] * U.Rnd(0.72f, 1.08f);
      return new Rock { p = p, v = v, size = size, ang = U.Rnd(0f, 360f),
                        spin = U.Rnd(-60f, 60f), shape = shape };
   }

   /// <summary>
   /// Mathf.Repeat maps each coordinate into the range 0 up to but not including the field size.
   /// </summary>
   static Vector2 Wrap(Vector2 p) { return new Vector2(Mathf.Repeat(p.x, Width), Mathf.Repeat(p.y, 768f)); }
   static float WDist(Vector2 a, Vector2 b)
   {
      float dx = Mathf.Abs(a.x - b.x), dy = Mathf.Abs(a.y - b.y);
      // Takes the shorter way around each axis. For example, x values 10 and 1010 give dx 1000,
      // which becomes 24.
      dx = Mathf.Min(dx, Width - dx); dy = Mathf.Min(dy, 768f - dy);
      return Mathf.Sqrt(dx * dx + dy * dy);
   }

   void BreakRock(Rock r, bool award, Vector2 hitV)
   {
      // Removes r and appends fragments, which shifts list indices, so every caller breaks out of
      // its rock loop right after this call.
      rocks.Remove(r);
      if (award) AddScore(RockPts[r.size]);
      // Sparks scale with size: 16 for big, 12 for medium, 8 for small.
      sparks.Burst(r.p, RockCol, 8 + 4 * (2 - r.size), 160f, 0.7f);
      Sfx.Play(r.size == 0 ? "boom" : "pop", r.size == 0 ? 0.45f : 0.35f, r.size == 2 ? 1.4f : 1f);
      if (r.size < 2)
      {
         for (int i = 0; i < 2; i++)
         {
            float spd = RockSpeed(r.size + 1);
            // Each fragment heads along the parent direction, plus 30 percent of the hit
            // direction, plus 80 percent of a random direction, then normalized. A zero hitV
            // normalizes to zero and adds nothing.
            Vector2 d = (r.v.normalized + hitV.normalized * 0.3f
                         + U.Dir(U.Rnd(0f, 360f)) * 0.8f).normalized;
            rocks.Add(MakeRock(r.p, r.size + 1, d * spd));
         }
      }
   }

   void KillShip()
   {
      alive = false; thrusting = false;
      Lives--;
      sparks.Burst(sp, Accent, 30, 260f, 1.4f, 8f);
      sparks.Burst(sp, Color.white, 14, 120f, 1f, 0f);
      Sfx.Play("die", 0.5f, 1f);
      // After two seconds the respawn code in Tick still waits for the centre to be clear.
      respawnT = 2f;
      if (Lives <= 0) Over = true;
   }

   void KillDrone(bool award)
   {
      if (award)
      {
         // A small drone is worth 1000 points and a big one 200.
         int pts = drone.small ? 1000 : 200;
         AddScore(pts);
         pops.Add(pts.ToString(), drone.p, DroneCol);
      }
      sparks.Burst(drone.p, DroneCol, 20, 220f, 1f, 6f);
      Sfx.Play("boom", 0.5f, 1.2f);
      // The same one-second delay applies whether the drone was shot, crashed or flew off.
      drone = null; droneT = 1f;
   }

   protected override void Tick(float dt)
   {
      sparks.Tick(dt);
      pops.Tick(dt);

      // ---------- ship ----------
      if (alive && !Over)
      {
         // While warping, no input is read and the ship is neither drawn nor hittable. When warpT
         // runs out, the ship reappears at a random point at least 60 units from the edges and
         // keeps 30 percent of its velocity.
         if (warpT > 0f)
         {
            warpT -= dt;
            if (warpT <= 0f)
            {
               sp = new Vector2(U.Rnd(60f, 964f), U.Rnd(60f, 668f));
               sv *= 0.3f;
               sparks.Burst(sp, Accent, 12, 140f, 0.5f);
            }
         }
         else
         {
            // Left gives +1 and Right gives -1, so holding both cancels out.
            float turn = (Inp.Left ? 1f : 0f) - (Inp.Right ? 1f : 0f);
            sa += turn * TurnRate * dt;
            thrusting = Inp.Up;
            if (thrusting) sv += U.Dir(sa) * Thrust * dt;
            // Drag is applied after thrust every tick, so the ship coasts down when not thrusting.
            sv *= Mathf.Exp(-Drag * dt);
            if (sv.magnitude > MaxV) sv = sv.normalized * MaxV;
            sp = Wrap(sp + sv * dt);

            fireHoldT -= dt;
            // A fresh press fires at once, and holding repeats every 0.22 seconds. fireHoldT
            // resets even when the shot cap blocks the shot.
            if (Inp.FireDown || (Inp.Fire && fireHoldT <= 0f))
            {
               fireHoldT = RepeatFire;
               int mine = 0;
               foreach (var s in shots) if (!s.hostile) mine++;
               if (mine < MaxShots)
               {
                  Vector2 d = U.Dir(sa);
                  // The shot starts at the nose and adds the ship velocity, so shots fired while
                  // moving travel faster.
                  shots.Add(new Shot { p = sp + d * 16f, v = d * ShotV + sv, life = ShotLife });
                  ShotsFired++;
                  Sfx.Play("pew", 0.3f, 1f);
               }
            }

            warpCool -= dt;
            // warpCool (1.2) outlasts warpT (0.45), so the next warp is possible 0.75 seconds
            // after reappearing.
            if ((Inp.SpecialDown || Inp.DownDown) && warpCool <= 0f)
            {
               warpT = 0.45f; warpCool = 1.2f;
               thrusting = false;
               sparks.Burst(sp, Accent, 12, 140f, 0.5f);
               Sfx.Play("warp", 0.35f, 1f);
            }
         }
         // invulnT keeps counting down during a warp too.
         invulnT -= dt;
      }
      else if (!Over)
      {
         respawnT -= dt;
         if (respawnT <= 0f)
         {
            bool clear = true;
            Vector2 c = new Vector2(512f, 384f);
            // The centre counts as clear only if no rock is within 140 plus its radius and the
            // drone is not within 160. Otherwise this check repeats every tick.
            foreach (var r in rocks) if (WDist(r.p, c) < 140f + RockR[r.size]) clear = false;
            if (drone != null && WDist(drone.p, c) < 160f) clear = false;
            if (clear) SpawnShip();
         }
      }
      Sfx.Loop("thrust", thrusting && alive && !Over, 0.35f, 1f);

      // ---------- rocks ----------
      foreach (var r in rocks)
      {
         r.p = Wrap(r.p + r.v * dt);
         r.ang += r.spin * dt;
      }

      // ---------- drone ----------
      if (drone == null)
      {
         droneT -= dt;
         float chance = (rocks.Count >= 1 && rocks.Count <= 3) ? DroneChanceFew : DroneChance;
         // Turns a chance per 1/20-second tick into a chance for this dt. Example: 0.005 at dt
         // 1/60 gives about 0.00167, or about 9.5 percent over a whole second.
         float perTick = 1f - Mathf.Pow(1f - chance, dt * Hz);
         if (droneT <= 0f && alive && !Over && U.Chance(perTick))
         {
            // At 30000 points and up the drone is always small, and from 10000 points it is small
            // half the time.
            bool small = Score >= 30000 || (Score >= 10000 && U.Chance(0.5f));
            bool left = U.Chance(0.5f);
            drone = new Drone
            {
               small = small,
               p = new Vector2(left ? -20f : 1044f, U.Rnd(100f, 660f)),
               v = new Vector2(left ? DroneSpeed : -DroneSpeed, 0f),
               fireT = DroneFire, turnT = 1.5f
            };
         }
      }
      else
      {
         var d = drone;
         d.p.x += d.v.x * dt;
         // Only y wraps. x runs freely, so the drone leaves once it passes -40 or 1064.
         d.p.y = Mathf.Repeat(d.p.y + d.v.y * dt, 768f);
         d.turnT -= dt;
         if (d.turnT <= 0f)
         {
            d.turnT = 1.5f;
            // Vertical speed is a multiple of 0.6 times the horizontal speed, which is 86.016 per
            // unit of the RndI offset.
            d.v.y = Mathf.Abs(d.v.x) * (U.RndI(0, 3) - 1) * 0.6f;
         }
         d.fireT -= dt;
         if (d.fireT <= 0f && !Over)
         {
            d.fireT = DroneFire;
            Vector2 dir;
            if (d.small && alive)
            {
               // Aim spread in degrees: 18 at level 1, down to a floor of 4 from level 8 on.
               float sloppy = Mathf.Max(4f, 20f - Level * 2f);
               dir = U.Rot((sp - d.p).normalized, U.Rnd(-sloppy, sloppy));
            }
            else dir = U.Dir(U.Rnd(0f, 360f));
            shots.Add(new Shot { p = d.p, v = dir * DroneShotV, life = DroneShotLife, hostile = true });
            Sfx.Play("pew2", 0.2f, 0.7f);
         }
         if (d.p.x < -40f || d.p.x > 1064f)
         {
            drone = null; droneT = 1f;
         }
      }
      Sfx.Loop("hum", drone != null && !thrusting && !Over, 0.12f,
               drone != null && drone.small ? 1.6f : 1f);

      // ---------- shots ----------
      for (int i = shots.Count - 1; i >= 0; i--)
      {
         var s = shots[i];
         s.p = Wrap(s.p + s.v * dt);
         s.life -= dt;
         bool dead = s.life <= 0;
         if (!dead)
         {
            for (int j = rocks.Count - 1; j >= 0; j--)
            {
               var r = rocks[j];
               // Shots use 92 percent of the rock radius plus 2 as their hit distance.
               if (WDist(s.p, r.p) < RockR[r.size] * 0.92f + 2f)
               {
                  BreakRock(r, !s.hostile, s.v);
                  if (!s.hostile) Hits++;
                  dead = true; break;
               }
            }
         }
         if (!dead && !s.hostile && drone != null)
         {
            if (WDist(s.p, drone.p) < (drone.small ? DroneSmallR : DroneBigR) + 2f)
            {
               KillDrone(true);
               Hits++;
               dead = true;
            }
         }
         // Only hostile shots can kill the ship, and only while it is neither invulnerable nor
         // warping.
         if (!dead && s.hostile && alive && invulnT <= 0f && warpT <= 0f)
         {
            if (WDist(s.p, sp) < ShipR)
            {
               KillShip();
               dead = true;
            }
         }
         if (dead) shots.RemoveAt(i);
      }

      // ---------- ship vs rock / drone ----------
      if (alive && invulnT <= 0f && warpT <= 0f && !Over)
      {
         for (int j = rocks.Count - 1; j >= 0; j--)
         {
            var r = rocks[j];
            if (WDist(sp, r.p) < RockR[r.size] * 0.85f + ShipR * 0.8f)
            {
               // Ramming a rock still splits it and awards its points before the ship dies.
               BreakRock(r, true, sv);
               KillShip();
               break;
            }
         }
         // Checking alive again skips the drone test if the rock crash above already killed the
         // ship.
         if (alive && drone != null && WDist(sp, drone.p) < (drone.small ? DroneSmallR : DroneBigR) + ShipR)
         {
            KillDrone(true);
            KillShip();
         }
      }
      if (drone != null)
      {
         // A drone hitting a rock destroys both with no points, checked even while the ship is
         // dead.
         for (int j = rocks.Count - 1; j >= 0; j--)
         {
            var r = rocks[j];
            if (WDist(drone.p, r.p) < RockR[r.size] * 0.85f + (drone.small ? DroneSmallR : DroneBigR))
            {
               BreakRock(r, false, drone.v);
               KillDrone(false);
               break;
            }
         }
      }

      // ---------- wave cleared ----------
      if (rocks.Count == 0 && !Over)
      {
         // A two-second pause follows each cleared field. waveT resets only when the next wave
         // starts.
         waveT += dt;
         if (waveT > 2f) { waveT = 0f; NextWave(); }
      }
   }

   void DrawShip(Vector2 p, float ang, float scale, Color c, float w = 2f)
   {
      Draw.Shape(ShipShape, p, ang, scale, true, c, w);
      Draw.Line(p + U.Rot(new Vector2(2f, 0f), ang) * scale,
                p + U.Rot(new Vector2(9f, 0f), ang) * scale, c, w);
   }

   public override void Render()
   {
      foreach (var r in rocks)
         Draw.Shape(r.shape, r.p, r.ang, 1f, true,
                    r.size == 0 ? RockCol : (r.size == 1 ? new Color(1f, 0.6f, 0.3f) : new Color(1f, 0.85f, 0.5f)),
                    2.2f);

      // The ship blinks while invulnerable and is hidden during a warp.
      if (alive && warpT <= 0f && (invulnT <= 0f || U.Blink(time, 10f)))
      {
         DrawShip(sp, sa, 1f, Accent, 2.2f);
         if (thrusting && U.Blink(time, 20f))
         {
            Vector2 a = sp + U.Rot(new Vector2(-8f, 3.5f), sa);
            Vector2 b = sp + U.Rot(new Vector2(-8f, -3.5f), sa);
            // The flame tip length is rerolled every frame to give a flicker.
            Vector2 tip = sp + U.Rot(new Vector2(-19f - U.Rnd(0f, 6f), 0f), sa);
            Draw.Line(a, tip, new Color(1f, 0.6f, 0.2f), 2f);
            Draw.Line(b, tip, new Color(1f, 0.6f, 0.2f), 2f);
         }
      }

      foreach (var s in shots)
      {
         Color c = s.hostile ? DroneCol : Color.white;
         Draw.Line(s.p, s.p - s.v.normalized * 6f, c, 3f);
      }

      if (drone != null)
      {
         // The small drone is the big outline scaled to 58 percent.
         float k = drone.small ? 0.58f : 1f;
         Draw.Shape(DroneShape, drone.p, 0f, k, true, DroneCol, 2f);
         Draw.Line(drone.p + new Vector2(-6, 7) * k, drone.p + new Vector2(0, 13) * k, DroneCol, 2f);
         Draw.Line(drone.p + new Vector2(6, 7) * k, drone.p + new Vector2(0, 13) * k, DroneCol, 2f);
         Draw.Line(drone.p + new Vector2(-18, 0) * k, drone.p + new Vector2(18, 0) * k, U.A(DroneCol, 0.6f), 1.5f);
         // The white dot sweeps left and right by 10 units.
         Draw.Dot(drone.p + new Vector2(Mathf.Sin(time * 6f) * 10f, -3f) * k, Color.white, 3f);
      }

      sparks.Render();
      pops.Render();

      DrawHud(Accent, p => DrawShip(p, 90f, 0.7f, Accent, 1.6f), "WAVE " + Level);
      // The message shows only once the respawn delay has passed and the ship is still waiting for
      // space.
      if (!alive && !Over && respawnT <= 0f)
         Draw.Text("WAITING FOR A CLEAR SPACE", new Vector2(512f, 300f), 12f, U.A(Accent, 0.7f), Align.Center);
   }

   public override void DrawIcon(Vector2 c, float s, float t)
   {
      // Icon coordinates are laid out for a size of 60 and scaled by k.
      float k = s / 60f;
      var rock = new Vector2[10];
      for (int i = 0; i < 10; i++)
         rock[i] = U.Dir(i * 36f) * (i % 3 == 0 ? 0.8f : 1f) * 22f;
      Draw.Shape(rock, c + new Vector2(18f, 12f) * k, t * 30f, k, true, RockCol, 2f);
      Draw.Shape(rock, c + new Vector2(30f, -26f) * k, -t * 50f, k * 0.45f, true, RockCol, 2f);
      float a = 30f + Mathf.Sin(t) * 20f;
      Vector2 p = c + new Vector2(-24f, -14f) * k;
      Draw.Shape(ShipShape, p, a, k * 1.1f, true, Accent, 2f);
      // The shot loops along a 30-unit stretch starting 24 units ahead of the ship.
      Vector2 shot = p + U.Dir(a) * (24f + Mathf.Repeat(t * 60f, 30f)) * k;
      Draw.Line(shot, shot - U.Dir(a) * 6f * k, Color.white, 2.5f);
   }

   public override Vector2 Probe => sp;

   /// <summary>
   /// Scripted keys for frame f: thrust for frames 0 to 69, turn left for 20 to 59, and fire in
   /// alternating blocks of five frames.
   /// </summary>
   public override void TestInput(int f)
   {
      var k = new List<Key>();
      if (f < 70) k.Add(Key.UpArrow);
      if (f >= 20 && f < 60) k.Add(Key.LeftArrow);
      if ((f / 5) % 2 == 0) k.Add(Key.Space);
      Inp.Inject(k.ToArray());
   }
}
