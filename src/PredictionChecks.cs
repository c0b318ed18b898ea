/*
 * Compares two otherwise identical simulations whose chaser uses profile 24 (Kora in messages) or
 * profile 0 (Mira) while a free ball moves. Scene builds the same arena with one idle chaser per
 * team. CheckPrediction requires equal running speed, an identical ball path until a catch, and an
 * earlier catch for Kora, in a direct and a rebound setup. CheckPriorityGuards lists five
 * situations in which the two chasers must move alike.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalbeLor
{
    public static class PredictionChecks
    {
        const float Step = 1f / 60f;
        const int MaxFrames = 240;

        public static string[] Run()
        {
            var errors = new List<string>();
            for (int team = 0; team < 2; team++)
            {
                CheckPrediction(errors, team, false);
                CheckPrediction(errors, team, true);
                CheckPriorityGuards(errors, team);
            }
            return errors.ToArray();
        }

        static void CheckPrediction(List<string> errors, int team, bool rebound)
        {
            var kora = Scene(team, 24, rebound);
            var mira = Scene(team, 0, rebound);
            // Chaser id is team × 9 + 5: 5 for team 0 and 14 for team 1.
            int id = team * 9 + 5;
            // Team 1 is expected at 0.86 of 5.8, about 4.99; both profiles must be within 0.02 of
            // it after one tick.
            float expectedSpeed = 5.8f * (team == 1 ? 0.86f : 1f);
            kora.Tick(Step, default, true);
            mira.Tick(Step, default, true);
            if (Mathf.Abs(kora.Players[id].Velocity.magnitude - expectedSpeed) > 0.02f
                || Mathf.Abs(mira.Players[id].Velocity.magnitude - expectedSpeed) > 0.02f)
                errors.Add($"Ball prediction changed team {team} player movement speed (rebound={rebound}).");

            kora = Scene(team, 24, rebound);
            mira = Scene(team, 0, rebound);
            // Each simulation stops ticking once its chaser owns the ball, while the other
            // continues, for up to 240 frames.
            int koraCatch = -1, miraCatch = -1;
            for (int frame = 1; frame <= MaxFrames && (koraCatch < 0 || miraCatch < 0); frame++)
            {
                // Until either chaser catches, both balls must match within 1e-6 squared in
                // position and velocity, so the profile may change only the player. The comparison
                // is of the state before this frame's ticks.
                if (koraCatch < 0 && miraCatch < 0
                    && ((kora.Ball.Position - mira.Ball.Position).sqrMagnitude > 1e-6f
                        || (kora.Ball.Velocity - mira.Ball.Velocity).sqrMagnitude > 1e-6f))
                    errors.Add($"Ball prediction changed team {team} ball trajectory before first catch (rebound={rebound}).");
                if (koraCatch < 0)
                {
                    kora.Tick(Step, default, true);
                    if (kora.Ball.Owner == id) koraCatch = frame;
                }
                if (miraCatch < 0)
                {
                    mira.Tick(Step, default, true);
                    if (mira.Ball.Owner == id) miraCatch = frame;
                }
            }
            // Kora must catch strictly first; if Mira never catches, any Kora catch passes.
            // Example: Kora 40 and Mira 40 fails.
            if (koraCatch < 0 || (miraCatch >= 0 && koraCatch >= miraCatch))
                errors.Add($"Kora did not catch team {team} free low ball earlier than Mira (rebound={rebound}, Kora={koraCatch}, Mira={miraCatch}).");
        }

        /// <summary>
        /// Stationary, high, keeper, recovering and owned-ball setups; each is applied to both
        /// scenes before a single tick.
        /// </summary>
        static void CheckPriorityGuards(List<string> errors, int team)
        {
            CheckSameMovement(errors, team, "stationary ball", sim =>
            {
                sim.Ball.Position = sim.Players[team * 9 + 5].Position;
                sim.Ball.Velocity = Vector2.zero;
            });
            CheckSameMovement(errors, team, "high ball", sim =>
            {
                sim.Ball.Position = sim.Players[team * 9 + 5].Position + Vector2.up * 3f;
                sim.Ball.Velocity = Vector2.right * 4f;
                sim.Ball.High = true;
                sim.Ball.Height = 2f;
                sim.Ball.FlightDuration = 0.75f;
                sim.Ball.FlightTime = 0.25f;
            });
            CheckSameMovement(errors, team, "keeper", sim =>
            {
                var player = sim.Players[team * 9 + 5];
                player.IsKeeper = true;
                sim.Ball.Position = player.Position + Vector2.right * 2.5f;
                sim.Ball.Velocity = Vector2.left * 2f;
            });
            CheckSameMovement(errors, team, "recovery", sim =>
            {
                var player = sim.Players[team * 9 + 5];
                player.Action = PlayerAction.Run;
                player.Recovery = 1f;
                player.Velocity = Vector2.right * 2f;
            });
            CheckSameMovement(errors, team, "owned ball", sim =>
            {
                int id = team * 9 + 5;
                sim.Players[id].HasBall = true;
                sim.Ball.Owner = id;
                sim.Ball.LastTeam = team;
            });
        }

        /// <summary>
        /// After one tick the two chaser velocities may differ by at most 0.05, which is 0.0025
        /// squared.
        /// </summary>
        static void CheckSameMovement(List<string> errors, int team, string guard, System.Action<MatchSimulation> prepare)
        {
            var kora = Scene(team, 24, false);
            var mira = Scene(team, 0, false);
            prepare(kora);
            prepare(mira);
            kora.Tick(Step, default, true);
            mira.Tick(Step, default, true);
            int id = team * 9 + 5;
            if ((kora.Players[id].Velocity - mira.Players[id].Velocity).sqrMagnitude > 0.0025f)
                errors.Add($"Ball prediction changed team {team} AI movement through {guard} priority.");
        }

        /// <summary>
        /// Seed 7301 and two ticks after StartMatch fix the start. Every player is parked injured
        /// with Recovery 100 at x = -10 + (Id mod 5) × 5, with y at -20 or 20 by team, so Id 7
        /// lands at x 0. Only the chaser is then made idle and ready, as a role-5 non-keeper with
        /// the given profile.
        /// </summary>
        public static MatchSimulation Scene(int team, int profile, bool rebound)
        {
            var sim = new MatchSimulation(7301);
            sim.StartMatch(1);
            sim.Tick(Step, default, true);
            sim.Tick(Step, default, true);
            foreach (var player in sim.Players)
            {
                player.Position = new Vector2(-10f + player.Id % 5 * 5f, player.Team == 0 ? -20f : 20f);
                player.Velocity = Vector2.zero;
                player.HasBall = false;
                player.Action = PlayerAction.Injured;
                player.Recovery = 100f;
            }
            var chaser = sim.Players[team * 9 + 5];
            chaser.Role = 5;
            chaser.IsKeeper = false;
            chaser.CharacterId = profile;
            chaser.Position = team == 0
                ? (rebound ? new Vector2(-6.18f, 2.09f) : new Vector2(-1.4f, 4.64f))
                : (rebound ? new Vector2(-2.27f, 2.96f) : new Vector2(6.89f, -0.69f));
            chaser.Velocity = Vector2.zero;
            chaser.Action = PlayerAction.Idle;
            chaser.Recovery = 0f;
            // The reciprocal of the profile's SpeedMultiplier, so both profiles are expected to
            // reach the same speed, as the first test in CheckPrediction asserts.
            chaser.SpeedTraining = 1f / CharacterRoster.Get(profile).SpeedMultiplier;
            // A free, low ball with no last team and PickupLock 0. Its position and velocity are
            // chosen per team and per rebound flag, and every scene sets DeviceLock to 1000.
            sim.Ball.Owner = -1;
            sim.Ball.LastTeam = -1;
            sim.Ball.Position = team == 0
                ? (rebound ? new Vector2(12.14f, 1.1f) : new Vector2(4.5f, -4.64f))
                : (rebound ? new Vector2(12.1f, 3.96f) : new Vector2(5.51f, -7.52f));
            sim.Ball.Velocity = team == 0
                ? (rebound ? new Vector2(5.08f, -3.97f) : new Vector2(3.99f, 3.28f))
                : (rebound ? new Vector2(7.23f, -3.84f) : new Vector2(-4.15f, 5.97f));
            sim.Ball.Height = 0.16f;
            sim.Ball.High = false;
            sim.Ball.FlightDuration = 0.35f;
            sim.Ball.FlightTime = 0f;
            sim.Ball.PickupLock = 0f;
            sim.Ball.DeviceLock = 1000f;
            return sim;
        }
    }
}
