/*
 * Checks the multiplier-zone rules of MatchSimulation on a frozen scene and returns one message
 * per broken expectation, or an empty array when all pass. FreeBall parks every player and frees
 * the ball. Contact drives the ball up through a zone with a chosen last team, and Exit moves it
 * away so the next Contact is a separate touch. Run sweeps each zone, last team and starting
 * level, then replays fixed sequences: held contact, drain-then-raise cycling, star scoring, a
 * carried ball and a high ball.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalbeLor
{
    public static class MultiplierContestChecks
    {
        /// <summary>
        /// Each of the 2 × 3 × 3 × 3 = 54 sweep cases builds its own simulation, so no level or
        /// event carries from one case to the next.
        /// </summary>
        public static string[] Run()
        {
            var errors = new List<string>();
            for (int team = 0; team < 2; team++)
            for (int lastTeam = -1; lastTeam < 2; lastTeam++)
            for (int home = 0; home < 3; home++)
            for (int away = 0; away < 3; away++)
            {
                var sim = FreeBall();
                sim.Multipliers[0] = home;
                sim.Multipliers[1] = away;
                Contact(sim, team, lastTeam);
                // Expected rule: if the last team matches the zone, the opponent's level drops
                // first, and only at zero does the zone team's level rise, capped at 2. If the
                // opponent touched last, the zone team's level drops when above zero. A neutral
                // last team (-1) changes nothing. Example: zone 0, last team 0, levels {1, 2}
                // gives {1, 1} with changedTeam 1.
                var expected = new[] { home, away };
                int opponent = 1 - team, changedTeam = -1;
                if (lastTeam == team)
                {
                    if (expected[opponent] > 0) { expected[opponent]--; changedTeam = opponent; }
                    else if (expected[team] < 2)
                    {
                        expected[team]++; changedTeam = team;
                    }
                }
                else if (lastTeam == opponent && expected[team] > 0)
                {
                    expected[team]--; changedTeam = team;
                }
                if (sim.Multipliers[0] != expected[0] || sim.Multipliers[1] != expected[1])
                    errors.Add($"levels: {team}/{lastTeam}/{home}/{away}");
                // At most one Multiplier event is allowed, and it must carry the changed team and
                // zero points; a case with no change must emit none.
                int multiplierEvents = 0;
                foreach (var moveEvent in sim.Events)
                    if (moveEvent.Kind == MatchEventKind.Multiplier)
                    {
                        multiplierEvents++;
                        if (changedTeam < 0 || moveEvent.Team != changedTeam || moveEvent.Points != 0) errors.Add($"event: {team}/{lastTeam}/{home}/{away}");
                    }
                if (multiplierEvents != (changedTeam < 0 ? 0 : 1)) errors.Add($"event count: {team}/{lastTeam}/{home}/{away}");
                // Contact may move levels only, never the score or the ball's charge.
                if (sim.Score[0] != 0 || sim.Score[1] != 0 || sim.Ball.Charge != 0) errors.Add("contact changed score or charge");
            }

            // Both teams start at 2, and team 0 touches zone 0, so the first contact drains team 1
            // to 1. Twenty more frames without an Exit must neither drain again nor leave an
            // event.
            var held = FreeBall();
            held.Multipliers[0] = 2;
            held.Multipliers[1] = 2;
            Contact(held, 0, 0);
            for (int frame = 0; frame < 20; frame++) held.Tick(1f / 60f, default, false);
            if (held.Multipliers[0] != 2 || held.Multipliers[1] != 1 || HasMultiplier(held)) errors.Add("held contact repeated");
            // After Exit, the same touch counts anew and drains team 1 to 0 with exactly one event
            // for team 1.
            Exit(held);
            Contact(held, 0, 0);
            if (held.Multipliers[0] != 2 || held.Multipliers[1] != 0 || !OneEvent(held, 1)) errors.Add("reentry did not drain once");

            // Team 1 starts at 2 and team 0 at 0. Five zone-0 touches by team 0 first take team 1
            // from 2 to 1 to 0, then raise team 0 from 0 to 1 to 2. The fifth touch hits the cap
            // and must emit no event.
            var cycle = FreeBall();
            cycle.Multipliers[1] = 2;
            Contact(cycle, 0, 0);
            if (cycle.Multipliers[1] != 1) errors.Add("drain chain 2 to 1");
            Exit(cycle);
            Contact(cycle, 0, 0);
            if (cycle.Multipliers[1] != 0) errors.Add("drain chain 1 to 0");
            Exit(cycle);
            Contact(cycle, 0, 0);
            if (cycle.Multipliers[0] != 1) errors.Add("first raise after drain");
            Exit(cycle);
            Contact(cycle, 0, 0);
            if (cycle.Multipliers[0] != 2) errors.Add("second raise");
            Exit(cycle);
            Contact(cycle, 0, 0);
            if (cycle.Multipliers[0] != 2 || HasMultiplier(cycle)) errors.Add("cap emitted event");
            // StartMatch must clear both levels.
            cycle.StartMatch(1);
            if (cycle.Multipliers[0] != 0 || cycle.Multipliers[1] != 0) errors.Add("StartMatch retained multiplier");

            // A ball reaching team 0's star must score 2 plus team 0's level, so level 0 gives 2
            // and level 2 gives 4. The result must be reported as the tick's single Star event.
            for (int level = 0; level < 3; level++)
            {
                var star = FreeBall();
                star.Multipliers[0] = level;
                Exit(star);
                star.Ball.Position = ArenaRules.StarPosition(0, 0);
                star.Ball.LastTeam = 0;
                star.Tick(1f / 60f, default, false);
                int expected = 2 + level;
                if (star.Score[0] != expected || star.Events.Count != 1 || star.Events[0].Kind != MatchEventKind.Star || star.Events[0].Points != expected)
                    errors.Add($"star scaling: {level}");
            }

            // An injured player holds the ball 0.43 below the zone-0 center. Owner and HasBall are
            // set together so the ball is carried, and one tick must leave both levels at 0.
            var hold = FreeBall();
            var injured = hold.Players[1];
            injured.Action = PlayerAction.Injured;
            injured.Position = ArenaRules.MultiplierPosition(0) - Vector2.up * 0.43f;
            injured.Facing = Vector2.up;
            injured.HasBall = true;
            hold.Ball.Owner = injured.Id;
            hold.Ball.LastTeam = 0;
            hold.Tick(1f / 60f, default, false);
            if (hold.Multipliers[0] != 0 || hold.Multipliers[1] != 0) errors.Add("carried ball activated multiplier");

            // The ball sits on the zone-0 center at height 2, 0.35 s into a 0.75 s high flight.
            // After one tick it must still be at least 1.4 high, with team 0's level unchanged.
            var high = FreeBall();
            high.Ball.Position = ArenaRules.MultiplierPosition(0);
            high.Ball.LastTeam = 0;
            high.Ball.Height = 2f;
            high.Ball.High = true;
            high.Ball.FlightDuration = 0.75f;
            high.Ball.FlightTime = 0.35f;
            high.Tick(1f / 60f, default, false);
            if (high.Ball.Height < 1.4f || high.Multipliers[0] != 0) errors.Add("high ball activated multiplier");

            return errors.ToArray();
        }

        /// <summary>
        /// Reads only sim.Events as left by the most recent tick, which is why callers test it
        /// straight after ticking.
        /// </summary>
        static bool HasMultiplier(MatchSimulation sim)
        {
            foreach (var moveEvent in sim.Events)
                if (moveEvent.Kind == MatchEventKind.Multiplier) return true;
            return false;
        }

        /// <summary>
        /// True only when the last tick left exactly one event, and it is a zero-point Multiplier
        /// for the given team.
        /// </summary>
        static bool OneEvent(MatchSimulation sim, int team)
        {
            return sim.Events.Count == 1 && sim.Events[0].Kind == MatchEventKind.Multiplier && sim.Events[0].Team == team && sim.Events[0].Points == 0;
        }

        /// <summary>
        /// Starts with Exit, then rests the ball 0.9 below the zone center for one tick before
        /// launching it upward at 12 units per second, about 0.2 per frame. The loop ends on the
        /// first Multiplier event, once the ball is 0.65 past the center, or after 20 frames;
        /// covering -0.9 to +0.65 takes about 8 frames.
        /// </summary>
        static void Contact(MatchSimulation sim, int zone, int last)
        {
            Exit(sim);
            Vector2 center = ArenaRules.MultiplierPosition(zone);
            sim.Ball.Position = center - Vector2.up * 0.9f;
            sim.Ball.Velocity = Vector2.zero;
            sim.Tick(1f / 60f, default, false);
            sim.Ball.Velocity = Vector2.up * 12f;
            sim.Ball.Height = 0.16f;
            sim.Ball.High = false;
            sim.Ball.LastTeam = last;
            sim.Ball.PickupLock = 2f;
            for (int frame = 0; frame < 20 && !HasMultiplier(sim) && sim.Ball.Position.y - center.y < 0.65f; frame++) sim.Tick(1f / 60f, default, false);
        }

        /// <summary>
        /// Puts the ball low and still at the origin and runs 20 frames. The held-contact case
        /// relies on this to separate one touch from the next.
        /// </summary>
        static void Exit(MatchSimulation sim)
        {
            sim.Ball.Position = Vector2.zero;
            sim.Ball.Velocity = Vector2.zero;
            sim.Ball.Height = 0.16f;
            sim.Ball.High = false;
            sim.Ball.PickupLock = 2f;
            for (int frame = 0; frame < 20; frame++) sim.Tick(1f / 60f, default, false);
        }

        /// <summary>
        /// Seed 42 and one tick after StartMatch give every case the same start. Players go to x =
        /// -10 for team 0 and 10 otherwise, with y = (role - 4) × 3, so role 4 sits at y 0 and role
        /// 6 at y 6. They are set injured, with Recovery 100 and zero velocity.
        /// </summary>
        static MatchSimulation FreeBall()
        {
            var sim = new MatchSimulation(42);
            sim.StartMatch(1);
            sim.Tick(1f / 60f, default, false);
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
            return sim;
        }
    }
}
