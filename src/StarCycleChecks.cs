/*
 * Runs scripted ball placements against fresh MatchSimulation instances to check star scoring, and
 * returns one message per failed expectation, so an empty array means every check held. Contact
 * and ExitDevice drive the simulation only through Tick with empty commands after moving the ball.
 * FreeBall builds a started match with every player injured and parked away from the centre. The
 * checks expect sim.Events to hold only the events of the latest Tick.
 */
using UnityEngine;

namespace RalbeLor {
    public static class StarCycleChecks {
        /// <summary>
        /// Fixed step of one sixtieth of a second for every Tick.
        /// </summary>
        private const float FrameTime = 1f / 60f;

        public static string[] Run() {
            var failures = new System.Collections.Generic.List<string>();
            // Each owner and multiplier pair gets its own simulation. Base points per star are 2 +
            // multiplier.
            for (var owner = 0; owner < 2; owner++)
                for (var multiplier = 0; multiplier < 3; multiplier++) {
                    var sim = FreeBall();
                    sim.Multipliers[owner] = multiplier;
                    var expectedBase = 2 + multiplier;
                    for (var cycle = 0; cycle < 2; cycle++)
                        for (var star = 0; star < 5; star++) {
                            Contact(sim, owner, star, owner);
                            var completion = star == 4;
                            // A normal star emits one Star event worth the base. The fifth emits a
                            // second event worth the row bonus, 10 + 5 × multiplier.
                            var expectedPoints = completion ? 2 : 1;
                            var emittedPoints = 0;
                            foreach (var starEvent in sim.Events) {
                                if (starEvent.Kind != MatchEventKind.Star) continue;
                                emittedPoints++;
                                var expected = emittedPoints == 1 ? expectedBase : 10 + 5 * multiplier;
                                if (starEvent.Team != owner || starEvent.Points != expected)
                                    failures.Add("star event team/points: " + owner + "/" + multiplier + "/" + cycle + "/" + star);
                            }
                            if (emittedPoints != expectedPoints)
                                failures.Add("star event count: " + owner + "/" + multiplier + "/" + cycle + "/" + star);
                            // Base times stars hit, plus one row bonus per completed row. With
                            // multiplier 1 at cycle 1, star 4: 3 × 10 + 2 × 15 = 60.
                            var expectedScore = expectedBase * (cycle * 5 + star + 1)
                                + (cycle + (completion ? 1 : 0)) * (10 + 5 * multiplier);
                            if (sim.Score[owner] != expectedScore)
                                failures.Add("star score: " + owner + "/" + multiplier + "/" + cycle + "/" + star);
                            // After a completed row every flag must be clear; otherwise stars 0
                            // through the current one must be set.
                            for (var expectedStar = 0; expectedStar < 5; expectedStar++)
                                if (sim.Stars[owner, expectedStar] != (!completion && expectedStar <= star))
                                    failures.Add("star flags: " + owner + "/" + multiplier + "/" + cycle + "/" + star + "/" + expectedStar);
                        }
                    var completedScore = sim.Score[owner];
                    // The last Contact left the ball on star 4, and 24 more ticks there must add
                    // neither score nor Star events.
                    for (var frame = 0; frame < 24; frame++)
                        sim.Tick(FrameTime, new PlayerCommand(), false);
                    if (sim.Score[owner] != completedScore || sim.Events.Exists(e => e.Kind == MatchEventKind.Star))
                        failures.Add("held completed star repeated: " + owner + "/" + multiplier);
                    // Leaving and then returning to star 4 of the emptied row must give base
                    // points only and light that star alone.
                    ExitDevice(sim);
                    sim.Ball.Position = ArenaRules.StarPosition(owner, 4);
                    sim.Ball.LastTeam = owner;
                    sim.Tick(FrameTime, new PlayerCommand(), false);
                    if (sim.Score[owner] != completedScore + expectedBase || !sim.Stars[owner, 4]
                        || sim.Events.Count != 1 || sim.Events[0].Kind != MatchEventKind.Star
                        || sim.Events[0].Points != expectedBase)
                        failures.Add("fresh row reentry was not base-only: " + owner + "/" + multiplier);
                    // StartMatch must reset every star flag for both teams.
                    sim.StartMatch(1);
                    for (var team = 0; team < 2; team++)
                        for (var star = 0; star < 5; star++)
                            if (sim.Stars[team, star])
                                failures.Add("StartMatch retained star: " + team + "/" + star);
                }
            // Opposing contact on a lit star must clear it and remove min(2, score) points without
            // going below zero: score 1 loses 1 and score 2 loses 2. The owner's recollection must
            // then give exactly 2 with no row bonus.
            for (var owner = 0; owner < 2; owner++)
                for (var score = 0; score <= 2; score++)
                {
                    var sim = FreeBall();
                    sim.Score[owner] = score; sim.Stars[owner, 0] = true;
                    Contact(sim, owner, 0, 1 - owner);
                    var removed = Mathf.Min(2, score);
                    if (sim.Score[owner] != score - removed || sim.Stars[owner, 0]
                        || sim.Events.Count != 1 || sim.Events[0].Kind != MatchEventKind.Star
                        || sim.Events[0].Team != owner || sim.Events[0].Points != -removed)
                        failures.Add("opposing removal floor: " + owner + "/" + score);
                    Contact(sim, owner, 0, owner);
                    if (sim.Score[owner] != score - removed + 2 || !sim.Stars[owner, 0]
                        || sim.Events.Count != 1 || sim.Events[0].Kind != MatchEventKind.Star
                        || sim.Events[0].Points != 2)
                        failures.Add("removal recollection farmed row bonus: " + owner + "/" + score);
                }
            // A ball carried over a star, or one passing high above it, must not light it.
            for (var owner = 0; owner < 2; owner++) {
                var carried = FreeBall();
                var carrier = carried.Players[owner * 9 + 1];
                carrier.Action = PlayerAction.Injured;
                // The carrier stands 0.43 below star 0, facing it and holding the ball.
                carrier.Position = ArenaRules.StarPosition(owner, 0) - Vector2.up * 0.43f;
                carrier.Facing = Vector2.up; carrier.HasBall = true;
                carried.Ball.Owner = carrier.Id; carried.Ball.LastTeam = owner;
                carried.Tick(FrameTime, new PlayerCommand(), false);
                if (carried.Stars[owner, 0] || carried.Score[owner] != 0)
                    failures.Add("carried ball activated star: " + owner);

                var high = FreeBall();
                high.Ball.Position = ArenaRules.StarPosition(owner, 0);
                high.Ball.LastTeam = owner; high.Ball.Height = 2f;
                // Mid-flight at 0.35 of 0.75 s, the ball must still be at least 1.4 high after one
                // tick and leave the star unlit.
                high.Ball.High = true; high.Ball.FlightDuration = 0.75f; high.Ball.FlightTime = 0.35f;
                high.Tick(FrameTime, new PlayerCommand(), false);
                if (high.Ball.Height < 1.4f || high.Stars[owner, 0] || high.Score[owner] != 0)
                    failures.Add("high ball activated star: " + owner);
            }
            return failures.ToArray();
        }
        /// <summary>
        /// ExitDevice runs first so each contact is a fresh entry onto the star. The ball then
        /// arrives at rest, low, not high, and last touched by the given team.
        /// </summary>
        private static void Contact(MatchSimulation sim, int owner, int star, int team)
        {
            ExitDevice(sim);
            sim.Ball.Position = ArenaRules.StarPosition(owner, star); sim.Ball.Velocity = Vector2.zero;
            sim.Ball.Height = 0.16f; sim.Ball.High = false; sim.Ball.LastTeam = team;
            sim.Ball.PickupLock = 2f;
            sim.Tick(FrameTime, new PlayerCommand(), false);
        }

        /// <summary>
        /// Twenty ticks, a third of a second, with the ball at rest at the centre.
        /// </summary>
        private static void ExitDevice(MatchSimulation sim)
        {
            sim.Ball.Position = Vector2.zero; sim.Ball.Velocity = Vector2.zero;
            sim.Ball.Height = 0.16f; sim.Ball.High = false; sim.Ball.PickupLock = 2f;
            for (var frame = 0; frame < 20; frame++)
                sim.Tick(FrameTime, new PlayerCommand(), false);
        }
        /// <summary>
        /// Starts the match, ticks once, then injures every player with Recovery 100, takes away
        /// any ball, and places players at x = -10 or 10 by team and y = (Role - 4) × 3, so role 0
        /// stands at y = -12. The ball is left free and at rest at the centre.
        /// </summary>
        private static MatchSimulation FreeBall() {
            var sim = new MatchSimulation(42);
            sim.StartMatch(1);
            sim.Tick(FrameTime, new PlayerCommand(), false);
            foreach (var player in sim.Players) {
                player.Position = new Vector2(player.Team == 0 ? -10f : 10f, (player.Role - 4) * 3f);
                player.Action = PlayerAction.Injured;
                player.Recovery = 100f; player.Velocity = Vector2.zero; player.HasBall = false;
            }
            sim.Ball.Owner = -1; sim.Ball.Position = Vector2.zero; sim.Ball.Velocity = Vector2.zero;
            sim.Ball.Height = 0.16f; sim.Ball.High = false; sim.Ball.PickupLock = 2f;
            return sim;
        }
    }
}
