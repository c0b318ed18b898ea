/*
 * Checks that a multiplier zone counts only a complete low pass through its center by a team's
 * ball, stepping full simulations at 60 frames per second. Prime and Travel place the ball;
 * MoveProjection, MoveReverseProjection and MoveUntilEventOrExit then step it. Every step goes
 * through Tick, so each frame's events pile up in a list owned by the caller. Run first sweeps
 * zones, directions and speeds for passages that must drain the other team exactly once. It then
 * runs single scenarios that must not activate: starting inside, stopping, rebounding, grazing,
 * device lock, high balls, neutral or switched teams, a carried ball, and match resets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalbeLor
{
    public static class MultiplierPassageChecks
    {
        /// <summary>
        /// One frame; at 6 units per second the ball moves 0.1 per step.
        /// </summary>
        const float Step = 1f / 60f;

        public static string[] Run()
        {
            var errors = new List<string>();
            var directions = new[] { Vector2.right, Vector2.left, Vector2.up, Vector2.down };
            var speeds = new[] { 2f, 12f, 24f };
            // 2 zones × 4 directions × 3 speeds gives 24 passages. With the last team equal to the
            // zone (Travel's default), the other team's level must fall from 2 to 1 with one
            // zero-point event for that team. At 24 units per second the ball covers 0.4 per
            // frame, so the 1.72-unit run from 0.9 before center to 0.82 past it takes about 5
            // frames.
            for (int zone = 0; zone < 2; zone++)
            foreach (var direction in directions)
            foreach (float speed in speeds)
            {
                var sim = FreeBall();
                sim.Multipliers[1 - zone] = 2;
                var events = new List<MatchEvent>();
                Travel(sim, zone, direction, speed, 0f, events, out _, out _);
                if (sim.Multipliers[1 - zone] != 1 || CountMultiplierEvents(events) != 1 || !HasMultiplierEventFor(events, 1 - zone)) errors.Add($"valid passage: {zone}/{direction}/{speed}");
                // Eighteen further frames after the ball leaves must add no second event.
                for (int tail = 0; tail < 18; tail++) Tick(sim, events);
                if (CountMultiplierEvents(events) != 1) errors.Add($"passage repeated after exit: {zone}/{speed}");
            }

            var right = Vector2.right;
            Vector2 centre = ArenaRules.MultiplierPosition(0);
            var initial = FreeBall();
            initial.Multipliers[1] = 1;
            var initialEvents = new List<MatchEvent>();
            // The ball is set straight onto the zone-0 center and left for 30 frames; starting
            // inside must not count.
            Prime(initial, centre, initialEvents);
            for (int frame = 0; frame < 30; frame++) Tick(initial, initialEvents);
            if (CountMultiplierEvents(initialEvents) != 0 || initial.Multipliers[1] != 1) errors.Add("initial center placement activated multiplier");

            var partial = FreeBall();
            partial.Multipliers[1] = 1;
            centre = ArenaRules.MultiplierPosition(0);
            var partialEvents = new List<MatchEvent>();
            // The ball enters from the left, stops at 0.48 before center and then at 0.08 before
            // center, waiting 24 frames each time with no effect. Resuming rightward and leaving
            // on the far side must then drain team 1 from 1 to 0 with a single event.
            Prime(partial, centre - right * 0.9f, partialEvents);
            partial.Ball.Velocity = right * 6f;
            MoveProjection(partial, centre, right, -0.48f, partialEvents);
            partial.Ball.Velocity = Vector2.zero;
            for (int frame = 0; frame < 24; frame++) Tick(partial, partialEvents);
            if (CountMultiplierEvents(partialEvents) != 0 || partial.Multipliers[1] != 1) errors.Add("partial entry activated while stopped");
            partial.Ball.Velocity = right * 6f;
            MoveProjection(partial, centre, right, -0.08f, partialEvents);
            partial.Ball.Velocity = Vector2.zero;
            for (int frame = 0; frame < 24; frame++) Tick(partial, partialEvents);
            if (CountMultiplierEvents(partialEvents) != 0 || partial.Multipliers[1] != 1) errors.Add("center stop activated multiplier");
            partial.Ball.Velocity = right * 6f;
            MoveUntilEventOrExit(partial, centre, right, partialEvents);
            if (partial.Multipliers[1] != 0 || CountMultiplierEvents(partialEvents) != 1) errors.Add("opposite-side resume did not complete");

            var rebound = FreeBall();
            rebound.Multipliers[1] = 1;
            centre = ArenaRules.MultiplierPosition(0);
            var reboundEvents = new List<MatchEvent>();
            // The ball reaches 0.08 before center, reverses, and backs out to 0.78 before center,
            // leaving on the side it entered; this must not count.
            Prime(rebound, centre - right * 0.9f, reboundEvents);
            rebound.Ball.Velocity = right * 6f;
            MoveProjection(rebound, centre, right, -0.08f, reboundEvents);
            rebound.Ball.Velocity = -right * 6f;
            MoveReverseProjection(rebound, centre, right, -0.78f, reboundEvents);
            if (CountMultiplierEvents(reboundEvents) != 0 || rebound.Multipliers[1] != 1) errors.Add("same-side rebound activated multiplier");

            var graze = FreeBall();
            graze.Multipliers[1] = 1;
            var grazeEvents = new List<MatchEvent>();
            // The same low run at 6 units per second, shifted 0.45 sideways from the line through
            // the center.
            Travel(graze, 0, right, 6f, 0.45f, grazeEvents, out _, out _);
            if (CountMultiplierEvents(grazeEvents) != 0 || graze.Multipliers[1] != 1) errors.Add("outside-center graze activated multiplier");

            var locked = FreeBall();
            locked.Multipliers[1] = 1;
            // DeviceLock 0.8 is set while the passage lasts about 0.29 s (1.72 units at 6 per
            // second); the zone must not activate.
            locked.Ball.DeviceLock = 0.8f;
            var lockedEvents = new List<MatchEvent>();
            Travel(locked, 0, right, 6f, 0f, lockedEvents, out _, out _);
            if (CountMultiplierEvents(lockedEvents) != 0 || locked.Multipliers[1] != 1) errors.Add("device lock allowed passage");

            var high = FreeBall();
            high.Multipliers[1] = 1;
            // A ball 0.8 s into a 2 s high flight crosses the center. Its recorded peak must reach
            // 1.4, which shows the case really tested a high ball.
            high.Ball.High = true;
            high.Ball.FlightDuration = 2f;
            high.Ball.FlightTime = 0.8f;
            var highEvents = new List<MatchEvent>();
            Travel(high, 0, right, 6f, 0f, highEvents, out float highPeak, out _);
            if (highPeak < 1.4f || CountMultiplierEvents(highEvents) != 0 || high.Multipliers[1] != 1) errors.Add("actual high flight activated multiplier");

            var settlingHigh = FreeBall();
            settlingHigh.Multipliers[1] = 1;
            // At height 1.7 without the High flag, and moving 24 units per second, the ball
            // reaches the 0.65 radius within about a frame of launch. The height recorded there
            // must be at least 1.4, and the passage must not count.
            settlingHigh.Ball.Height = 1.7f;
            var settlingHighEvents = new List<MatchEvent>();
            Travel(settlingHigh, 0, right, 24f, 0f, settlingHighEvents, out _, out float settlingHighEntry);
            if (settlingHighEntry < 1.4f || CountMultiplierEvents(settlingHighEvents) != 0 || settlingHigh.Multipliers[1] != 1) errors.Add("high entry endpoint activated multiplier");

            var neutral = FreeBall();
            neutral.Multipliers[1] = 1;
            // LastTeam -1 is also passed to Travel, because Travel's -2 default would otherwise
            // replace it with the zone number.
            neutral.Ball.LastTeam = -1;
            var neutralEvents = new List<MatchEvent>();
            Travel(neutral, 0, right, 6f, 0f, neutralEvents, out _, out _, -1);
            if (CountMultiplierEvents(neutralEvents) != 0 || neutral.Multipliers[1] != 1) errors.Add("neutral passage activated multiplier");

            var interrupted = FreeBall();
            interrupted.Multipliers[1] = 1;
            centre = ArenaRules.MultiplierPosition(0);
            var interruptedEvents = new List<MatchEvent>();
            Prime(interrupted, centre - right * 0.9f, interruptedEvents);
            interrupted.Ball.Velocity = right * 6f;
            // Team 0 is the last team on entry and team 1 before exit; a passage whose last team
            // changes midway must be rejected.
            interrupted.Ball.LastTeam = 0;
            MoveProjection(interrupted, centre, right, -0.08f, interruptedEvents);
            interrupted.Ball.LastTeam = 1;
            MoveUntilEventOrExit(interrupted, centre, right, interruptedEvents);
            if (CountMultiplierEvents(interruptedEvents) != 0 || interrupted.Multipliers[1] != 1) errors.Add("team change during passage was accepted");

            var carried = FreeBall();
            carried.Multipliers[1] = 1;
            // The test moves player 5 by hand while it carries the ball, 0.1 per frame from 1.63
            // before center. After 25 frames it ends at 0.87 past center (25 × 0.1 − 1.63), beyond
            // the 0.82 exit line, and no event may result.
            var carrier = carried.Players[5];
            carrier.Action = PlayerAction.Injured;
            carrier.Recovery = 100f;
            carrier.Facing = right;
            carrier.Position = ArenaRules.MultiplierPosition(0) - right * 1.63f;
            carrier.HasBall = true;
            carried.Ball.Owner = carrier.Id;
            carried.Ball.LastTeam = 0;
            for (int frame = 0; frame < 25; frame++)
            {
                carrier.Position += right * 0.1f;
                carried.Tick(Step, default, false);
            }
            if (carried.Multipliers[1] != 1 || HasMultiplier(carried.Events)) errors.Add("carried passage activated multiplier");

            // Runs the reset case once through StartMatch and once through a goal and the kickoff
            // that follows.
            CheckReset(errors, false);
            CheckReset(errors, true);
            return errors.ToArray();
        }

        /// <summary>
        /// Leaves a passage half done at 0.48 before center, then resets the match. After Freeze,
        /// the ball restarts 0.72 past the center and moves on to 0.95. Joined to the stale entry
        /// this would look like a full passage, so no event may appear.
        /// </summary>
        static void CheckReset(List<string> errors, bool kickoff)
        {
            var sim = FreeBall();
            sim.Multipliers[1] = 1;
            var centre = ArenaRules.MultiplierPosition(0);
            var right = Vector2.right;
            var events = new List<MatchEvent>();
            Prime(sim, centre - right * 0.9f, events);
            sim.Ball.Velocity = right * 6f;
            sim.Ball.LastTeam = 0;
            MoveProjection(sim, centre, right, -0.48f, events);

            if (kickoff)
            {
                // The ball is launched upward from y ≈ 23.2 at 12 units per second. After 126
                // frames the phase must be back to Playing, or this case reports and stops.
                sim.Ball.Position = new Vector2(0f, 23.199999f);
                sim.Ball.Velocity = Vector2.up * 12f;
                sim.Tick(Step, default, false);
                for (int frame = 0; frame < 125; frame++) sim.Tick(Step, default, false);
                if (sim.Phase != MatchPhase.Playing) { errors.Add("goal did not reach reset kickoff"); return; }
            }
            else sim.StartMatch(1);

            sim.Tick(Step, default, false);
            Freeze(sim);
            sim.Ball.Position = centre + right * 0.72f;
            sim.Ball.Velocity = right * 6f;
            sim.Ball.LastTeam = 0;
            var afterEvents = new List<MatchEvent>();
            MoveProjection(sim, centre, right, 0.95f, afterEvents);
            if (CountMultiplierEvents(afterEvents) != 0) errors.Add(kickoff ? "kickoff retained partial passage" : "StartMatch retained partial passage");
        }

        /// <summary>
        /// Places the ball 0.9 before the zone center along direction, shifted by offset along
        /// direction turned a quarter turn. It ticks once at rest, then launches at speed and hands
        /// over to MoveUntilEventOrExit. A lastTeam of -2 means use the zone number. Returns
        /// whether a Multiplier event appeared.
        /// </summary>
        static bool Travel(MatchSimulation sim, int zone, Vector2 direction, float speed, float offset, List<MatchEvent> events, out float peakHeight, out float entryHeight, int lastTeam = -2)
        {
            direction.Normalize();
            Vector2 centre = ArenaRules.MultiplierPosition(zone);
            var perpendicular = new Vector2(-direction.y, direction.x);
            sim.Ball.Position = centre - direction * 0.9f + perpendicular * offset;
            sim.Ball.Velocity = Vector2.zero;
            sim.Ball.PickupLock = 2f;
            if (lastTeam != -2) sim.Ball.LastTeam = lastTeam;
            else sim.Ball.LastTeam = zone;
            Tick(sim, events);
            sim.Ball.Velocity = direction * speed;
            peakHeight = sim.Ball.Height;
            return MoveUntilEventOrExit(sim, centre, direction, events, out peakHeight, out entryHeight);
        }

        static bool MoveUntilEventOrExit(MatchSimulation sim, Vector2 center, Vector2 direction, List<MatchEvent> events) { return MoveUntilEventOrExit(sim, center, direction, events, out _, out _); }
        static bool MoveUntilEventOrExit(MatchSimulation sim, Vector2 center, Vector2 direction, List<MatchEvent> events, out float peakHeight) { return MoveUntilEventOrExit(sim, center, direction, events, out peakHeight, out _); }
        /// <summary>
        /// Steps up to 180 frames. It tracks the highest ball height and the height on the first
        /// frame within 0.65 of center, which stays NaN if the ball never gets that close. Returns
        /// true on the first tick whose events hold a Multiplier; this is checked before the exit
        /// test so an event on the crossing frame still counts. Returns false once the ball is more
        /// than 0.82 past center along direction, or when the frames run out.
        /// </summary>
        static bool MoveUntilEventOrExit(MatchSimulation sim, Vector2 center, Vector2 direction, List<MatchEvent> events, out float peakHeight, out float entryHeight)
        {
            peakHeight = sim.Ball.Height;
            entryHeight = float.NaN;
            for (int frame = 0; frame < 180; frame++)
            {
                Tick(sim, events);
                peakHeight = Mathf.Max(peakHeight, sim.Ball.Height);
                if (float.IsNaN(entryHeight) && Vector2.Distance(sim.Ball.Position, center) <= 0.65f) entryHeight = sim.Ball.Height;
                if (HasMultiplier(sim.Events)) return true;
                if (Vector2.Dot(sim.Ball.Position - center, direction) > 0.82f) break;
            }
            return false;
        }

        /// <summary>
        /// Ticks until the ball's signed distance past center along direction reaches projection,
        /// capped at 120 frames; a negative projection stops before the center.
        /// </summary>
        static void MoveProjection(MatchSimulation sim, Vector2 center, Vector2 direction, float projection, List<MatchEvent> events)
        {
            for (int frame = 0; frame < 120 && Vector2.Dot(sim.Ball.Position - center, direction) < projection; frame++) Tick(sim, events);
        }

        /// <summary>
        /// Mirror of MoveProjection for a ball moving back: it ticks while the signed distance is
        /// still above projection.
        /// </summary>
        static void MoveReverseProjection(MatchSimulation sim, Vector2 center, Vector2 direction, float projection, List<MatchEvent> events)
        {
            for (int frame = 0; frame < 120 && Vector2.Dot(sim.Ball.Position - center, direction) > projection; frame++) Tick(sim, events);
        }

        /// <summary>
        /// Puts the ball still at position and runs a single tick.
        /// </summary>
        static void Prime(MatchSimulation sim, Vector2 position, List<MatchEvent> events)
        {
            sim.Ball.Position = position;
            sim.Ball.Velocity = Vector2.zero;
            Tick(sim, events);
        }

        /// <summary>
        /// Seed 42 and one tick after StartMatch, then Freeze, so every scenario begins alike.
        /// </summary>
        static MatchSimulation FreeBall()
        {
            var sim = new MatchSimulation(42);
            sim.StartMatch(1);
            sim.Tick(Step, default, false);
            Freeze(sim);
            return sim;
        }

        /// <summary>
        /// Parks players at x ±10 by team and y = (role − 4) × 3, injured with Recovery 100. It
        /// then frees the ball low and still at the origin and clears DeviceLock, so only cases
        /// that set a lock see one.
        /// </summary>
        static void Freeze(MatchSimulation sim)
        {
            foreach (var player in sim.Players)
            {
                player.Position = new Vector2(player.Team == 0 ? -10f : 10f, (player.Role - 4) * 3f);
                player.Action = PlayerAction.Injured;
                player.Recovery = 100f;
                player.Velocity = Vector2.zero;
                player.HasBall = false;
            }
            sim.Ball.Owner = -1;
            sim.Ball.Position = Vector2.zero;
            sim.Ball.Velocity = Vector2.zero;
            sim.Ball.Height = 0.16f;
            sim.Ball.High = false;
            sim.Ball.PickupLock = 2f;
            sim.Ball.DeviceLock = 0f;
        }

        /// <summary>
        /// sim.Events is appended after every tick, so the list holds the events of every frame in
        /// the scenario.
        /// </summary>
        static void Tick(MatchSimulation sim, List<MatchEvent> events) { sim.Tick(Step, default, false); events.AddRange(sim.Events); }
        static int CountMultiplierEvents(List<MatchEvent> events) { int count = 0; foreach (var matchEvent in events) if (matchEvent.Kind == MatchEventKind.Multiplier) count++; return count; }
        /// <summary>
        /// Counts only zero-point Multiplier events for the given team.
        /// </summary>
        static bool HasMultiplierEventFor(List<MatchEvent> events, int team) { foreach (var matchEvent in events) if (matchEvent.Kind == MatchEventKind.Multiplier && matchEvent.Team == team && matchEvent.Points == 0) return true; return false; }
        static bool HasMultiplier(List<MatchEvent> events) { foreach (var matchEvent in events) if (matchEvent.Kind == MatchEventKind.Multiplier) return true; return false; }
    }
}
