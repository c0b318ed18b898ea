/*
 * Runs a fixed-step simulation of an 18-player, two-team ball match in a walled arena. Tick banks
 * real time and runs FixedTick in 1/60 s steps. Outside play, each step only counts down the phase
 * timer. During play it updates timers, picks the human-controlled player, drives every
 * participant through Human or AI, resolves bodies, slides and pickups, then moves the ball or
 * pins it to its carrier. Goals, stars, domes and injuries score through AddPoints, scaled by each
 * team's multiplier level. Events is emptied on every Tick and lists what that call produced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalbeLor
{
    public sealed class MatchSimulation
    {
        /// <summary>
        /// Every timer in the class is reduced by this amount once per fixed step, so a 0.28 s
        /// recovery lasts about 17 steps.
        /// </summary>
        private const float Step = 1f / 60f;
        private const float PlayerSpeed = 5.8f;
        private const float BallSpeed = 15.0f;
        private const float SlideSpeed = 11.0f;
        /// <summary>
        /// Applied once per step, so a slide keeps about 0.985^60 ≈ 0.40 of its speed after one
        /// second.
        /// </summary>
        private const float SlideDrag = 0.985f;
        private const float KeeperDiveSpeed = 8.0f;
        private const float PickupLifetime = 14.0f;
        /// <summary>
        /// Kept so StartMatch can reseed pickupRandom for each new round; random drives AI choices
        /// and is seeded only in the constructor.
        /// </summary>
        private readonly int seed;
        private readonly System.Random random;
        private System.Random pickupRandom;
        /// <summary>
        /// accumulator holds real time not yet spent on a whole Step; phaseTime counts down the
        /// non-playing phases; pickupSpawnTimer counts down to the next spawn attempt.
        /// </summary>
        private float accumulator, phaseTime, pickupSpawnTimer;
        private int kickoffTeam;
        private int rosterRound;
        /// <summary>
        /// Per-player contact cooldown indexed by player Id; while it is above zero for either
        /// side, Contact refuses a new slide hit between them.
        /// </summary>
        private readonly float[] contactLock = new float[18];
        /// <summary>
        /// Both arrays are filled from one snapshot before any AI moves, so chaser ranking and
        /// teammate spacing see the same positions whatever the update order.
        /// </summary>
        private readonly float[] chaserDistanceSq = new float[18];
        private readonly Vector2[] decisionPositions = new Vector2[18];
        /// <summary>
        /// Indexed by club tactic: the width factor scales x and the depth offset is added along
        /// the attack direction for non-chasing outfielders. All three club arrays must keep the
        /// same length, since ClubNames.Length is the only bound checked.
        /// </summary>
        private static readonly float[] ClubWidths = { 1.0f, 0.85f, 0.72f, 1.20f, 1.10f, 0.80f };
        private static readonly float[] ClubDepthOffsets = { 0.0f, 2.0f, -1.5f, 0.0f, 1.5f, -2.0f };
        private static readonly string[] ClubNames = { "AUSGEWOGEN", "ENG / VORNE", "KOMPAKT / TIEF", "BREIT", "BREIT / VORNE", "ENG / TIEF" };
        private readonly int[] clubTactics = new int[2];
        /// <summary>
        /// Device the loose ball is currently touching, or -1. Codes are 0-9 for stars
        /// (team*5+star), 12-13 for domes, 14-17 for warps and 18 up for chargers; a device fires
        /// only when this value changes.
        /// </summary>
        private int currentDevice = -1;
        /// <summary>
        /// Progress of one loose ball through a team's multiplier ring: entered, passed near the
        /// centre, which team last touched it and the outward direction it came in from.
        /// </summary>
        private struct MultiplierPassage { public bool Entered; public bool ThroughCenter; public int Team; public Vector2 EntryDirection; }
        private readonly MultiplierPassage[] multiplierPassages = new MultiplierPassage[2];
        /// <summary>
        /// Maps role 0-8 to a silhouette group; RosterCharacter returns group*6 + variant, so ids
        /// run up to 7*6+5 = 47, the same limit StartPractice clamps to.
        /// </summary>
        private static readonly int[] RoleSilhouettes = { 3, 0, 1, 2, 4, 5, 6, 7, 0 };
        /// <summary>
        /// Only one team effect exists at a time; ApplyTeamEffect overwrites any running effect and
        /// ClearTeamEffect sets EffectTeam back to -1.
        /// </summary>
        public TeamEffectKind EffectKind { get; private set; }
        public int EffectTeam { get; private set; } = -1;
        public float EffectRemaining { get; private set; }
        public PlayerState[] Players { get; } = new PlayerState[18];
        public PickupState[] Pickups { get; } = { new PickupState(), new PickupState(), new PickupState() };
        public BallState Ball { get; } = new BallState();
        public int ActivePlayer { get; private set; }
        public int[] Score { get; } = new int[2];
        public int[] Coins { get; } = new int[2];
        public int[] Multipliers { get; } = new int[2];
        public bool[,] Stars { get; } = new bool[2, 5];
        public List<MatchEvent> Events { get; } = new List<MatchEvent>();
        public bool Practice { get; private set; }
        public int Half { get; private set; }
        public int Difficulty { get; private set; }
        public float RemainingSeconds { get; private set; }
        public float ElapsedSeconds { get; private set; }
        public MatchPhase Phase { get; private set; }

        /// <summary>
        /// Sprint speeds the affected team up to 1.15 and Slow brings it down to 0.85; every other
        /// team, and every team when no effect is running, moves at 1.
        /// </summary>
        public float TeamMovementMultiplier(int team) => team == EffectTeam
            ? EffectKind == TeamEffectKind.Sprint ? 1.15f : EffectKind == TeamEffectKind.Slow ? 0.85f : 1f
            : 1f;

        /// <summary>
        /// StartMatch sets both tactics back to 0, so a tactic chosen before it is lost; set
        /// tactics after starting the match.
        /// </summary>
        public void SetClubTactic(int team, int club)
        {
            if (team < 0 || team > 1) throw new ArgumentOutOfRangeException(nameof(team));
            if (club < 0 || club >= ClubNames.Length) throw new ArgumentOutOfRangeException(nameof(club));
            clubTactics[team] = club;
        }

        public int ClubTactic(int team)
        {
            if (team < 0 || team > 1) throw new ArgumentOutOfRangeException(nameof(team));
            return clubTactics[team];
        }

        public static string ClubTacticName(int club)
        {
            if (club < 0 || club >= ClubNames.Length) throw new ArgumentOutOfRangeException(nameof(club));
            return ClubNames[club];
        }

        /// <summary>
        /// Players 0-8 form team 0 and 9-17 team 1; role is the index mod 9 and role 0 is the
        /// keeper. pickupRandom takes a seed separate from random, so pickup spawns and AI choices
        /// draw from different streams.
        /// </summary>
        public MatchSimulation(int seed = 42)
        {
            this.seed = seed;
            random = new System.Random(seed);
            pickupRandom = new System.Random(seed ^ 1374496523);
            for (int i = 0; i < Players.Length; i++) Players[i] = new PlayerState
            {
                Id = i, CharacterId = RosterCharacter(i, 0), Team = i / 9, Role = i % 9, IsKeeper = i % 9 == 0
            };
            ResetPositions(fresh: true);
        }

        /// <summary>
        /// Resets scores, coins, multipliers, stars, pickups, timers and the formation for a 90 s
        /// first half. Phase is Ready with phaseTime 0, so the very next FixedTick counts below
        /// zero and calls Kickoff for team 0.
        /// </summary>
        public void StartMatch(int difficulty = 1)
        {
            Practice = false;
            ClearTeamEffect();
            clubTactics[0] = clubTactics[1] = 0;
            // Difficulty is kept to 0-2 because AI tackle chance and team 1 speed are chosen from
            // exactly three levels.
            Difficulty = Mathf.Clamp(difficulty, 0, 2);
            for (int i = 0; i < Players.Length; i++)
            {
                // Characters for this match come from the current rosterRound, which is only
                // advanced afterwards, so the first match uses round 0.
                Players[i].CharacterId = RosterCharacter(i, rosterRound);
                Players[i].SpeedTraining = Players[i].ThrowTraining = Players[i].ImpactTraining = 1f;
                Players[i].IsKeeper = i % 9 == 0;
            }
            rosterRound++;
            // Reseeding from the round means each new match gets a different but repeatable pickup
            // sequence for the same constructor seed.
            pickupRandom = new System.Random(seed + 1374496523 + rosterRound);
            // The first pickup is tried after 5 s of play; later spawns use the 7-11 s interval
            // set in UpdatePickups.
            pickupSpawnTimer = 5f;
            foreach (var pickup in Pickups)
            {
                pickup.Active = false;
                pickup.Position = Vector2.zero;
                pickup.RemainingSeconds = 0;
            }
            Score[0] = Score[1] = 0;
            Multipliers[0] = Multipliers[1] = 0;
            Coins[0] = Coins[1] = 0;
            for (int team = 0; team < 2; team++) for (int i = 0; i < 5; i++) Stars[team, i] = false;
            Array.Clear(contactLock, 0, contactLock.Length);
            Half = 1;
            RemainingSeconds = 90f;
            ElapsedSeconds = accumulator = phaseTime = 0f;
            kickoffTeam = 0;
            ResetPositions(fresh: true);
            Phase = MatchPhase.Ready;
            Events.Clear();
        }

        /// <summary>
        /// Builds on a full StartMatch, then makes player 1 (a team 0 outfielder) the only
        /// participant, placed 14 units into the half team 0 attacks. The spawn timer is pushed to
        /// float.MaxValue so no pickup appears.
        /// </summary>
        public void StartPractice(int characterId)
        {
            StartMatch();
            ClearTeamEffect();
            Practice = true;
            PlayerState player = Players[1];
            player.CharacterId = Mathf.Clamp(characterId, 0, 47);
            player.Position = new Vector2(0, 14f);
            player.Facing = Vector2.up;
            ActivePlayer = player.Id;
            foreach (var pickup in Pickups) pickup.Active = false;
            pickupSpawnTimer = float.MaxValue;
            ResetPracticeBall();
        }

        /// <summary>
        /// In practice only player 1 counts, so timer updates, movement, catching and active
        /// selection skip everyone else.
        /// </summary>
        public bool IsPlayerParticipating(int index) => index >= 0 && index < Players.Length && (!Practice || index == 1);

        /// <summary>
        /// Gives player 1 the ball and returns to Playing with fresh energy and no pending action.
        /// It is also called from FixedTick when the practice goal pause runs out. Ball placement,
        /// 0.43 ahead at height 1.05, matches where FixedTick pins a carried ball.
        /// </summary>
        public void ResetPracticeBall()
        {
            if (!Practice) return;
            ClearTeamEffect();
            PlayerState player = Players[1];
            player.Position = ClampPlayer(player.Position);
            // Facing is normalised below, so a near-zero facing is replaced first to avoid a zero
            // direction.
            if (player.Facing.sqrMagnitude < 0.001f) player.Facing = Vector2.up;
            player.Velocity = Vector2.zero;
            player.ThrowDirection = Vector2.zero;
            player.Action = PlayerAction.Idle;
            player.ActionTime = player.Recovery = 0;
            player.Energy = 100;
            // All players lose the ball before player 1 gets it, so only one player can hold
            // HasBall.
            foreach (PlayerState other in Players) other.HasBall = false;
            player.HasBall = true;
            Array.Clear(contactLock, 0, contactLock.Length);
            Ball.Owner = player.Id;
            Ball.LastTeam = player.Team;
            Ball.Position = player.Position + player.Facing.normalized * 0.43f;
            Ball.Velocity = Vector2.zero;
            Ball.Height = 1.05f;
            Ball.FlightTime = Ball.FlightDuration = 0;
            Ball.High = false;
            Ball.PickupLock = Ball.DeviceLock = 0;
            Ball.Charge = 0;
            currentDevice = -1;
            // Clearing ring progress and currentDevice keeps an earlier ball path from finishing a
            // multiplier pass or blocking a device hit.
            Array.Clear(multiplierPassages, 0, multiplierPassages.Length);
            ActivePlayer = player.Id;
            Phase = MatchPhase.Playing;
            phaseTime = 0;
        }

        /// <summary>
        /// Events is cleared even when the call is ignored. Each dt adds at most 0.25 s and the
        /// bank is capped at 0.5 s; at most 16 steps run per call and any remainder waits for the
        /// next call. Example: dt 0.1 runs 6 steps. Once the match finishes, the loop stops and
        /// later calls return at once.
        /// </summary>
        public void Tick(float dt, PlayerCommand command, bool autoplay = false)
        {
            Events.Clear();
            if (!IsFinite(dt) || dt <= 0 || Phase == MatchPhase.Finished) return;
            accumulator += Mathf.Min(dt, 0.25f);
            accumulator = Mathf.Min(accumulator, 0.5f);
            int guard = 0;
            while (accumulator >= Step && guard++ < 16)
            {
                accumulator -= Step;
                FixedTick(command, autoplay);
                if (Phase == MatchPhase.Finished) break;
            }
        }

        /// <summary>
        /// Example: slot 14 is team 1, role 5, so in round 0 the variant is (1 + 0 + 0) % 6 = 1 and
        /// the id is 5*6+1 = 31. Role 8 is shifted by two more variants, and each round shifts
        /// every slot by two.
        /// </summary>
        private static int RosterCharacter(int slot, int round)
        {
            int role = slot % 9;
            int silhouette = (slot / 9 + round * 2 + (role == 8 ? 2 : 0)) % 6;
            return RoleSilhouettes[role] * 6 + silhouette;
        }

        private void FixedTick(PlayerCommand command, bool autoplay)
        {
            // Outside Playing only the phase timer runs. When half-time ends, the second half is
            // set up with team 1 to kick off after a 1.5 s Ready pause. A practice goal pause
            // resets the practice ball; any other ending phase (Ready or a match goal pause) leads
            // to Kickoff.
            if (Phase != MatchPhase.Playing)
            {
                phaseTime -= Step;
                if (phaseTime <= 0)
                {
                    if (Phase == MatchPhase.HalfTime)
                    {
                        Half = 2; RemainingSeconds = 90; kickoffTeam = 1;
                        // Not fresh, so health, energy, armor and running injury recoveries carry
                        // into the second half.
                        ResetPositions(fresh: false);
                        Phase = MatchPhase.Ready; phaseTime = 1.5f;
                    }
                    else if (Practice && Phase == MatchPhase.GoalPause) ResetPracticeBall();
                    else Kickoff(kickoffTeam);
                }
                return;
            }
            if (EffectRemaining > 0)
            {
                EffectRemaining = Mathf.Max(0, EffectRemaining - Step);
                if (EffectRemaining <= 0) ClearTeamEffect();
            }
            // Practice has no clock and never reaches half-time or the end, but ElapsedSeconds
            // still counts.
            if (!Practice) RemainingSeconds = Mathf.Max(0, RemainingSeconds - Step);
            ElapsedSeconds += Step;
            // When the first half's clock runs out, play pauses 2.5 s and every player who is not
            // injured gets 20 health back and at least 80 energy. When the second half runs out,
            // the match finishes and an End event is raised, after which Tick does nothing.
            if (!Practice && RemainingSeconds <= 0)
            {
                if (Half == 1)
                {
                    Phase = MatchPhase.HalfTime;
                    ClearTeamEffect();
                    foreach (var pickup in Pickups) pickup.Active = false;
                    phaseTime = 2.5f;
                    foreach (PlayerState player in Players)
                        if (player.Action != PlayerAction.Injured)
                        {
                            player.Health = Mathf.Min(100, player.Health + 20);
                            player.Energy = Mathf.Max(player.Energy, 80);
                        }
                    return;
                }
                ClearTeamEffect();
                Phase = MatchPhase.Finished;
                Events.Add(new MatchEvent(MatchEventKind.End, Ball.Position, -1));
                return;
            }

            Ball.PickupLock = Mathf.Max(0, Ball.PickupLock - Step);
            Ball.DeviceLock = Mathf.Max(0, Ball.DeviceLock - Step);
            if (!Practice) UpdatePickups();
            // Energy refills at 1.4 per second while running and 4 per second otherwise, capped at
            // 100. When recovery reaches zero, injured players come back through RecoverInjured
            // and stunned or timed actions return to Idle. Throw is not in that list, because it
            // ends only in ReleaseThrow.
            for (int i = 0; i < 18; i++) if (IsPlayerParticipating(i))
            {
                contactLock[i] = Mathf.Max(0, contactLock[i] - Step);
                var p = Players[i];
                p.Recovery = Mathf.Max(0, p.Recovery - Step);
                p.ActionTime += Step;
                p.Energy = Mathf.Min(100, p.Energy + (p.Action == PlayerAction.Run ? 1.4f : 4.0f) * Step);
                if (p.Action == PlayerAction.Injured && p.Recovery <= 0) RecoverInjured(p);
                else if (p.Action == PlayerAction.Stunned && p.Recovery <= 0)
                {
                    p.Velocity = Vector2.zero;
                    SetAction(p, PlayerAction.Idle);
                }
                else if (p.Recovery <= 0 && (p.Action == PlayerAction.Slide || p.Action == PlayerAction.Jump || p.Action == PlayerAction.Strike || p.Action == PlayerAction.Dive))
                    SetAction(p, PlayerAction.Idle);
            }

            // In a match the human player is chosen again when autoplay is on, when the current
            // one is injured or stunned, or when no button is pressed and no committed action is
            // still running. Practice always controls player 1.
            PlayerState active = Players[ActivePlayer];
            bool activeCanSwitch = active.Action != PlayerAction.Injured && active.Action != PlayerAction.Stunned;
            bool committedAction = active.Recovery > 0 && (active.Action == PlayerAction.Slide || active.Action == PlayerAction.Strike ||
                                                         active.Action == PlayerAction.Throw || active.Action == PlayerAction.Jump ||
                                                         active.Action == PlayerAction.Dive);
            if (Practice)
                ActivePlayer = 1;
            else if (autoplay || !activeCanSwitch || (!command.Pressed && !committedAction))
                SelectActive();

            for (int i = 0; i < Players.Length; i++)
            {
                PlayerState p = Players[i];
                decisionPositions[i] = p.Position;
                // Keepers, injured and stunned players get float.MaxValue so they always rank last
                // when PrimaryChaser picks who goes for the ball.
                chaserDistanceSq[i] = p.IsKeeper || p.Action == PlayerAction.Injured || p.Action == PlayerAction.Stunned
                    ? float.MaxValue
                    : (p.Position - Ball.Position).sqrMagnitude;
            }
            for (int i = 0; i < Players.Length; i++)
            {
                if (!IsPlayerParticipating(i)) continue;
                PlayerState p = Players[i];
                // Stunned players drift on their knock-back velocity, which falls by up to 0.4 per
                // step, and take no decisions.
                if (p.Action == PlayerAction.Stunned)
                {
                    if (p.Recovery > 0)
                    {
                        p.Position = ClampMovement(p, p.Position + p.Velocity * Step);
                        p.Velocity = Vector2.MoveTowards(p.Velocity, Vector2.zero, 0.4f);
                    }
                    continue;
                }
                if (p.Recovery > 0 && p.Action == PlayerAction.Injured) continue;
                // The active player follows input only when autoplay is off, or always in
                // practice; everyone else is run by the AI.
                if (i == ActivePlayer && (Practice || !autoplay)) Human(p, command);
                else AI(p);
                p.Position = ClampMovement(p, p.Position + p.Velocity * Step);
                // The speed threshold keeps facing from turning to a random direction while a
                // player is nearly stopped.
                if (p.Velocity.sqrMagnitude > 0.05f) p.Facing = p.Velocity.normalized;
            }
            if (!Practice)
            {
                ResolveBodies();
                // ResolveBodies only applies the general arena clamp, so keepers pushed by bodies
                // are clamped back into their goal box here.
                foreach (var keeper in Players) if (keeper.IsKeeper && keeper.Action != PlayerAction.Injured) keeper.Position = ClampMovement(keeper, keeper.Position);
                ResolveContact();
                ResolvePickups();
            }

            // A carried ball sits 0.43 ahead of the carrier at height 1.05 and copies the
            // carrier's velocity. CheckBallDevices is still called so that device and ring state
            // is cleared while the ball is held.
            if (Ball.Owner >= 0)
            {
                PlayerState carrier = Players[Ball.Owner];
                Ball.Position = carrier.Position + carrier.Facing * 0.43f;
                Ball.Height = 1.05f;
                Ball.Velocity = carrier.Velocity;
                Ball.High = false;
                CheckBallDevices();
            }
            else MoveBall();
        }

        /// <summary>
        /// Handles input in priority order: a throw wind-up, then a running recovery, then a press,
        /// then slide drag, and otherwise plain running from the stick.
        /// </summary>
        private void Human(PlayerState p, PlayerCommand c)
        {
            Vector2 m = Vector2.ClampMagnitude(c.Move, 1);
            if (p.Action == PlayerAction.Throw)
            {
                p.Velocity *= 0.94f;
                // Shooting position means more than 13.4 units into the attacking half with the
                // throw aimed mostly forward (y share above 0.5). There a held button still gives
                // a low, fast shot instead of a lob.
                bool shootingPosition = p.Position.y * Attack(p.Team) > 13.4f && p.ThrowDirection.y * Attack(p.Team) > 0.5f;
                // The tiny epsilon absorbs float rounding, since six additions of 1/60 can land
                // just below 0.1 and would delay the release by a step.
                if (p.ActionTime + 0.000001f >= 0.1f) ReleaseThrow(p, c.Held && !shootingPosition, false, m);
            }
            else if (p.Recovery > 0) p.Velocity *= p.Action == PlayerAction.Slide || p.Action == PlayerAction.Dive ? SlideDrag : 0.85f;
            else if (c.Pressed)
            {
                if (p.HasBall)
                {
                    // Direction falls back from the stick to the facing and then to straight
                    // up-field, so a throw always has a direction.
                    p.ThrowDirection = m.sqrMagnitude > 0.01f ? m.normalized : p.Facing.sqrMagnitude > 0.01f ? p.Facing.normalized : new Vector2(0, Attack(p.Team));
                    SetAction(p, PlayerAction.Throw);
                    p.Facing = p.ThrowDirection;
                    p.Velocity = Vector2.zero;
                }
                else if (p.IsKeeper && Mathf.Abs(m.x) > 0.5f && IncomingKeeperBall(p))
                {
                    SetAction(p, PlayerAction.Dive);
                    p.Recovery = 0.28f;
                    p.Velocity = Vector2.right * Mathf.Sign(m.x) * KeeperDiveSpeed * p.SpeedTraining;
                }
                else
                {
                    // Looks for the nearest able opponent within 3 units. With none in range and a
                    // high loose ball within 1.7, the player jumps to catch it. Otherwise the
                    // player slides toward the stick, the target, the facing or up-field, in that
                    // order, for 12 energy. A slide with no target also kicks a loose ball that is
                    // close enough.
                    PlayerState target = null; float bestSq = 3 * 3;
                    foreach (PlayerState o in Players)
                    {
                        if (!IsPlayerParticipating(o.Id) || o.Team == p.Team || o.Action == PlayerAction.Injured) continue;
                        float d = (o.Position - p.Position).sqrMagnitude;
                        if (d < bestSq) { bestSq = d; target = o; }
                    }
                    if (target == null && Ball.Owner < 0 && Ball.High && Vector2.Distance(p.Position, Ball.Position) < 1.7f)
                    {
                        SetAction(p, PlayerAction.Jump);
                        p.Recovery = 0.42f;
                        p.Velocity = m * 1.5f * p.SpeedTraining;
                    }
                    else
                    {
                        Vector2 toTarget = target != null ? target.Position - p.Position : Vector2.zero;
                        Vector2 slideDirection = m.sqrMagnitude > 0.12f ? m.normalized : toTarget.sqrMagnitude > 0.01f ? toTarget.normalized : p.Facing.sqrMagnitude > 0.01f ? p.Facing.normalized : new Vector2(0, Attack(p.Team));
                        SetAction(p, PlayerAction.Slide); p.Recovery = 0.28f; p.Energy = Mathf.Max(0, p.Energy - 12);
                        p.Velocity = slideDirection * SlideSpeed * p.SpeedTraining;
                        if (target == null) KickLooseBall(p);
                    }
                }
            }
            else if (p.Action == PlayerAction.Slide || p.Action == PlayerAction.Dive) p.Velocity *= SlideDrag;
            else
            {
                // Example: speed multiplier 1.1, training 1, no effect, carrying the ball gives
                // 5.8*1.1*0.88 ≈ 5.61 units/s at full stick.
                p.Velocity = m * PlayerSpeed * CharacterRoster.Get(p.CharacterId).SpeedMultiplier * p.SpeedTraining * TeamMovementMultiplier(p.Team) * (p.HasBall ? 0.88f : 1);
                SetAction(p, m.sqrMagnitude > 0.01f ? PlayerAction.Run : PlayerAction.Idle);
            }
        }

        private void AI(PlayerState p)
        {
            if (p.Action == PlayerAction.Throw)
            {
                p.Velocity = Vector2.zero;
                // The AI waits 0.18 s and then throws; it lobs only when less than about 8.12
                // units into the attacking half (its own half included), and then only 35% of the
                // time.
                if (p.ActionTime >= 0.18f) ReleaseThrow(p, p.Position.y * Attack(p.Team) < 8.124994f && random.NextDouble() < 0.35, true, Vector2.zero);
                return;
            }
            if (p.Recovery > 0) { p.Velocity *= p.Action == PlayerAction.Slide || p.Action == PlayerAction.Dive ? SlideDrag : 0.88f; return; }
            if (p.HasBall)
            {
                bool inShootingRange = p.Position.y * Attack(p.Team) > 8.124994f;
                // A carrier throws when it is the keeper, is in shooting range, has an opponent
                // within 1.5, or on a 0.3% chance per step; otherwise it keeps running with the
                // ball.
                bool commit = p.IsKeeper || inShootingRange || NearestOpponentDistance(p) < 1.5f || random.NextDouble() < 0.003;
                if (commit)
                {
                    SetAction(p, PlayerAction.Throw);
                    p.Velocity = Vector2.zero;
                }
                else
                {
                    // Carry lane: even roles go left and odd roles go right, aimed deep into the
                    // attacking half. Roles 0 mod 3 deep in their own half instead carry the ball
                    // to their own multiplier ring while the team has no level. Roles 1 mod 3
                    // there carry it to the first star not yet taken.
                    Vector2 lane = new(p.Role % 2 == 0 ? -2.1125f : 2.1125f, Attack(p.Team) * ArenaRules.HalfLength * 0.833333f);
                    if (p.Position.y * Attack(p.Team) < 4.8749924f && p.Role % 3 == 0 && Multipliers[p.Team] == 0) lane = ArenaRules.MultiplierPosition(p.Team);
                    else if (p.Position.y * Attack(p.Team) < 4.8749924f && p.Role % 3 == 1)
                        for (int i = 0; i < 5; i++) if (!Stars[p.Team, i]) { lane = ArenaRules.StarPosition(p.Team, i); break; }
                    MoveTowards(p, lane);
                }
                return;
            }
            Vector2 target = RoleTarget(p);
            float reaction = p.IsKeeper ? 3.2f : 2.5f;
            bool isChaser = !p.IsKeeper && PrimaryChaser(p);
            // Club tactics only reshape the positions of outfielders who are not chasing; chasers
            // and keepers keep their raw target.
            if (!p.IsKeeper && !isChaser)
            {
                int club = clubTactics[p.Team];
                target.x *= ClubWidths[club];
                target.y += Attack(p.Team) * ClubDepthOffsets[club];
                target = ClampPlayer(target);
            }
            bool shouldChase = p.IsKeeper ? Vector2.Distance(p.Position, Ball.Position) < reaction : isChaser;
            bool teamLacksBall = Ball.Owner < 0 || Players[Ball.Owner].Team != p.Team;
            PlayerState victim = null;
            // Outfielders may turn aside for a useful pickup within 3.5 units, except a chaser
            // whose team lacks the ball or anyone within 2 units of an opposing carrier.
            if (!p.IsKeeper && !(isChaser && teamLacksBall) && !NearOpponentCarrier(p))
            {
                float bestPickupSq = 3.5f * 3.5f;
                foreach (PickupState pickup in Pickups)
                {
                    if (!pickup.Active || !PickupUseful(p, pickup.Kind)) continue;
                    float d = (pickup.Position - p.Position).sqrMagnitude;
                    if (d < bestPickupSq) { bestPickupSq = d; target = pickup.Position; }
                }
            }
            if (Ball.Owner < 0 && shouldChase)
            {
                float speed = PlayerSpeed * CharacterRoster.Get(p.CharacterId).SpeedMultiplier * p.SpeedTraining * TeamMovementMultiplier(p.Team);
                float lead = !p.IsKeeper && !Ball.High ? CharacterRoster.Get(p.CharacterId).BallPredictionSeconds : 0.35f;
                // The chaser leads a loose ball by its character's prediction time, or 0.35 s for
                // keepers and high balls, but never by more than its own travel time to the ball.
                Vector2 predicted = Ball.Position + Ball.Velocity * Mathf.Min(lead, Vector2.Distance(p.Position, Ball.Position) / speed);
                // With longer leads the guess is mirrored off the side wall with the same 0.78
                // damping MoveBall uses. Example: a predicted x of 14 becomes 12.87 - 1.13*0.78 ≈
                // 11.99.
                if (lead > 0.35f)
                {
                    float ballWallX = 12.87f;
                    if (Mathf.Abs(predicted.x) > ballWallX)
                        predicted.x = Mathf.Sign(predicted.x) * (ballWallX - (Mathf.Abs(predicted.x) - ballWallX) * 0.78f);
                }
                target = ClampPlayer(predicted);
                if (p.IsKeeper && IncomingKeeperBall(p))
                {
                    // The time the ball needs to reach the keeper's own y line; the keeper dives
                    // only when that is under 0.35 s and the crossing point is between 0.65 and
                    // 2.5 units to one side.
                    float timeToLine = (p.Position.y - Ball.Position.y) / Ball.Velocity.y;
                    float crossing = Ball.Position.x + Ball.Velocity.x * Mathf.Clamp(timeToLine, 0, 0.35f);
                    if (timeToLine > 0 && timeToLine < 0.35f && Mathf.Abs(crossing - p.Position.x) > 0.65f && Mathf.Abs(crossing - p.Position.x) < 2.5f)
                    {
                        SetAction(p, PlayerAction.Dive);
                        p.Recovery = 0.28f;
                        p.Velocity = Vector2.right * Mathf.Sign(crossing - p.Position.x) * KeeperDiveSpeed * p.SpeedTraining;
                        return;
                    }
                }
                // A high ball within 0.7 brings a jump, which TryCatch needs before it can catch a
                // ball above 0.8.
                if (Ball.High && Vector2.Distance(p.Position, Ball.Position) < 0.7f && p.Recovery <= 0)
                {
                    MoveTowards(p, target);
                    SetAction(p, PlayerAction.Jump);
                    p.Recovery = 0.35f;
                    return;
                }
            }
            else if (Ball.Owner >= 0 && Players[Ball.Owner].Team != p.Team && shouldChase)
            {
                target = Players[Ball.Owner].Position;
                victim = Players[Ball.Owner];
            }
            // Aggressive outfielders with spare energy and far from the ball may instead go for
            // any able opponent within 1.5 units.
            if (!p.IsKeeper && !isChaser && p.Energy >= 10 && CharacterRoster.Get(p.CharacterId).Aggression > 1f && Vector2.Distance(p.Position, Ball.Position) > 3)
            {
                float bestSq = 1.5f * 1.5f;
                foreach (PlayerState o in Players)
                {
                    if (o.Team == p.Team || o.Action == PlayerAction.Injured || o.Action == PlayerAction.Stunned) continue;
                    float d = (o.Position - p.Position).sqrMagnitude;
                    if (d < bestSq) { bestSq = d; victim = o; target = o.Position; }
                }
            }
            if (victim != null)
            {
                // Chance per step of a slide tackle from within 0.85. Team 1 uses 0.006, 0.014 or
                // 0.025 by difficulty and team 0 always uses 0.018; both are scaled by aggression.
                // Example: difficulty 1 with aggression 1.2 gives about 0.0168 per step.
                float chance = (p.Team == 1 ? (Difficulty == 0 ? 0.006f : Difficulty == 1 ? 0.014f : 0.025f) : 0.018f) * CharacterRoster.Get(p.CharacterId).Aggression;
                if (Vector2.Distance(p.Position, target) < 0.85f && p.Energy >= 10 && random.NextDouble() < chance)
                {
                    SetAction(p, PlayerAction.Slide); p.Recovery = 0.28f; p.Energy -= 10;
                    p.Velocity = (target - p.Position).normalized * SlideSpeed * p.SpeedTraining;
                }
                else MoveTowards(p, target);
            }
            else MoveTowards(p, target);
        }

        /// <summary>
        /// True when the other team holds the ball and its carrier is within 2 units.
        /// </summary>
        private bool NearOpponentCarrier(PlayerState p) => Ball.Owner >= 0 && Players[Ball.Owner].Team != p.Team &&
            (Players[Ball.Owner].Position - p.Position).sqrMagnitude < 4f;

        /// <summary>
        /// Coins are always useful. Armor and health count only below 20 and 80. Sprint counts
        /// unless the own team already sprints, and Slow unless the opponents are already slowed.
        /// </summary>
        private bool PickupUseful(PlayerState p, PickupKind kind) => kind switch
        {
            PickupKind.Coin => true,
            PickupKind.Armor => p.Armor < 20f,
            PickupKind.Health => p.Health < 80f,
            PickupKind.Sprint => EffectKind != TeamEffectKind.Sprint || EffectTeam != p.Team,
            PickupKind.Slow => EffectKind != TeamEffectKind.Slow || EffectTeam != 1 - p.Team,
            _ => false
        };

        /// <summary>
        /// Expired pickups are freed first. While a slot is free, the spawn timer runs; a spawn
        /// resets it to 7-11 s and a failed placement retries after 1 s. The timer keeps falling
        /// while all slots are full, so a freed slot can fill on the next step.
        /// </summary>
        private void UpdatePickups()
        {
            int active = 0;
            foreach (var pickup in Pickups)
            {
                if (!pickup.Active) continue;
                pickup.RemainingSeconds -= Step;
                if (pickup.RemainingSeconds <= 0) pickup.Active = false;
                else active++;
            }
            pickupSpawnTimer -= Step;
            if (pickupSpawnTimer <= 0 && active < Pickups.Length)
            {
                if (TrySpawnPickup()) pickupSpawnTimer = 7 + (float)pickupRandom.NextDouble() * 4;
                else pickupSpawnTimer = 1;
            }
        }

        private bool TrySpawnPickup()
        {
            PickupState slot = null;
            foreach (var pickup in Pickups) if (!pickup.Active) { slot = pickup; break; }
            if (slot == null) return false;
            // Up to 16 random spots are tried inside a box of ±11.5 by ±16.848; every try uses
            // more values from pickupRandom.
            for (int attempt = 0; attempt < 16; attempt++)
            {
                Vector2 position = new(-11.5f + (float)pickupRandom.NextDouble() * 23f,
                    -16.848f + (float)pickupRandom.NextDouble() * 33.696f);
                if (PickupPositionIsClear(position))
                {
                    // Values 0 and 1 both give a coin and 2-5 are cast to PickupKind values 1-4,
                    // so a coin comes up twice as often as any other kind.
                    int kind = pickupRandom.Next(6);
                    slot.Kind = kind < 2 ? PickupKind.Coin : (PickupKind)(kind - 1);
                    slot.Position = position;
                    slot.RemainingSeconds = PickupLifetime;
                    slot.Active = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A spot is blocked within 1.3 of a dome, warp, charger or multiplier ring, or within 2 of
        /// another active pickup.
        /// </summary>
        private bool PickupPositionIsClear(Vector2 position)
        {
            foreach (Vector2 center in ArenaRules.Domes) if ((position - center).sqrMagnitude < 1.3f * 1.3f) return false;
            foreach (Vector2 center in ArenaRules.Warps) if ((position - center).sqrMagnitude < 1.3f * 1.3f) return false;
            foreach (Vector2 center in ArenaRules.Chargers) if ((position - center).sqrMagnitude < 1.3f * 1.3f) return false;
            for (int team = 0; team < 2; team++) if ((position - ArenaRules.MultiplierPosition(team)).sqrMagnitude < 1.3f * 1.3f) return false;
            foreach (PickupState pickup in Pickups) if (pickup.Active && (position - pickup.Position).sqrMagnitude < 4f) return false;
            return true;
        }

        private void ResolvePickups()
        {
            // Each active pickup goes to the nearest able player within 0.65 of it, from either
            // team, keepers included. Players already full on armor or health are passed over for
            // those kinds.
            foreach (PickupState pickup in Pickups)
            {
                if (!pickup.Active) continue;
                PlayerState collector = null;
                float collectionSq = 0.65f * 0.65f;
                foreach (PlayerState player in Players)
                {
                    if (player.Action == PlayerAction.Injured || player.Action == PlayerAction.Stunned) continue;
                    if (pickup.Kind == PickupKind.Armor && player.Armor >= ArenaRules.ArmorCapacity) continue;
                    if (pickup.Kind == PickupKind.Health && player.Health >= 100f) continue;
                    float d = (player.Position - pickup.Position).sqrMagnitude;
                    if (d > collectionSq) continue;
                    // Using > rather than >= means a later player at exactly the same distance
                    // replaces the earlier one.
                    collectionSq = d; collector = player;
                }
                if (collector == null) continue;
                pickup.Active = false;
                if (pickup.Kind == PickupKind.Coin)
                {
                    Coins[collector.Team]++;
                    Events.Add(new MatchEvent(MatchEventKind.Coin, pickup.Position, collector.Team, ArenaRules.CoinValue));
                }
                else if (pickup.Kind == PickupKind.Armor)
                {
                    collector.Armor = ArenaRules.ArmorCapacity;
                    Events.Add(new MatchEvent(MatchEventKind.Armor, pickup.Position, collector.Team, Mathf.RoundToInt(ArenaRules.ArmorCapacity)));
                }
                else if (pickup.Kind == PickupKind.Health)
                {
                    float previous = collector.Health;
                    collector.Health = Mathf.Min(100f, collector.Health + ArenaRules.HealthPickupRestore);
                    Events.Add(new MatchEvent(MatchEventKind.Heal, pickup.Position, collector.Team, Mathf.RoundToInt(collector.Health - previous)));
                }
                else
                {
                    // Sprint helps the collector's own team while Slow hits the other team; the
                    // event value is +15 or -15 to match.
                    int targetTeam = pickup.Kind == PickupKind.Sprint ? collector.Team : 1 - collector.Team;
                    ApplyTeamEffect(pickup.Kind == PickupKind.Sprint ? TeamEffectKind.Sprint : TeamEffectKind.Slow, targetTeam);
                    Events.Add(new MatchEvent(MatchEventKind.Effect, pickup.Position, targetTeam, pickup.Kind == PickupKind.Sprint ? 15 : -15));
                }
            }
        }

        /// <summary>
        /// Counts able outfield teammates nearer to the ball, with equal distances broken by lower
        /// Id. Two players per team chase, or only one for team 1 on difficulty 0. Distances come
        /// from this step's snapshot.
        /// </summary>
        private bool PrimaryChaser(PlayerState p)
        {
            float distance = chaserDistanceSq[p.Id];
            int closer = 0;
            foreach (PlayerState other in Players)
            {
                if (other.Team != p.Team || other == p || other.IsKeeper || other.Action == PlayerAction.Injured || other.Action == PlayerAction.Stunned) continue;
                float otherDistance = chaserDistanceSq[other.Id];
                if (otherDistance < distance || (otherDistance == distance && other.Id < p.Id)) closer++;
            }
            return closer < (p.Team == 1 && Difficulty == 0 ? 1 : 2);
        }

        private Vector2 RoleTarget(PlayerState p)
        {
            float a = p.Team == 0 ? 1 : -1;
            if (p.IsKeeper)
            {
                float line = 20.8375f;
                float timeToLine = Ball.Owner < 0 && Ball.Velocity.y * a < -2
                    ? Mathf.Clamp((-a * line - Ball.Position.y) / Ball.Velocity.y, 0, 0.6f)
                    : 0;
                return new Vector2(Mathf.Clamp((Ball.Position.x + Ball.Velocity.x * timeToLine) * 0.65f, -3.25f, 3.25f), -a * line);
            }
            // Roles 1-8 map through (Role-1)%4 to four columns, -1.5 to 1.5 steps of
            // HalfWidth*0.39375. Example: role 6 gives 5%4 = 1, so the column is -0.5 steps.
            float lane = ((p.Role - 1) % 4 - 1.5f) * ArenaRules.HalfWidth * 0.39375f;
            // When a teammate carries the ball, roles 1-4 hold 5.85 units behind it and roles 5-8
            // hold 5.85 ahead, shifted a little toward the carrier's side.
            if (Ball.Owner >= 0 && Players[Ball.Owner].Team == p.Team)
            {
                float carrierDepth = Players[Ball.Owner].Position.y * a;
                float offset = p.Role <= 4 ? -5.85f : 5.85f;
                return ClampPlayer(new Vector2(lane + Mathf.Clamp(Players[Ball.Owner].Position.x * 0.12f, -1, 1), a * (carrierDepth + offset)));
            }
            bool defensive = p.Role <= 4;
            bool recoveringBall = Ball.Owner < 0 && Ball.LastTeam == p.Team;
            float recoveryOffset = 5.85f;
            // Otherwise a team that last touched a loose ball sets up around it. If not, depth is
            // blended from the own end toward the ball. Example: ball at depth 10 puts defenders
            // at -20.9 + 30.9*0.55 ≈ -3.91 and forwards at -20.9 + 30.9*0.82 ≈ 4.44.
            float depth = recoveringBall
                ? Ball.Position.y * a + (defensive ? -recoveryOffset : recoveryOffset)
                : Mathf.Lerp(-20.9f, Ball.Position.y * a, defensive ? 0.55f : 0.82f);
            float side = Mathf.Clamp(Ball.Position.x * 0.9f, -6.5f, 6.5f);
            return ClampPlayer(new Vector2(lane * (defensive || recoveringBall ? 1 : 0.85f) + side, a * depth));
        }

        /// <summary>
        /// Teammates within 2.8, at their snapshot positions, push the target away, weighted from 1
        /// up close down to 0 at the edge. The summed push is capped at length 1 and scaled by 1.5.
        /// Team 1 runs at 0.72, 0.86 or 1.0 of normal speed by difficulty.
        /// </summary>
        private void MoveTowards(PlayerState p, Vector2 target)
        {
            Vector2 separation = Vector2.zero;
            const float cohesionRadius = 2.8f;
            float cohesionRadiusSq = cohesionRadius * cohesionRadius;
            for (int other = p.Team * 9; other < p.Team * 9 + 9; other++)
            {
                PlayerState teammate = Players[other];
                if (teammate == p || teammate.IsKeeper || teammate.Action == PlayerAction.Injured || teammate.Action == PlayerAction.Stunned) continue;
                Vector2 offset = p.Position - decisionPositions[other];
                float distanceSq = offset.sqrMagnitude;
                if (distanceSq < 0.001f || distanceSq >= cohesionRadiusSq) continue;
                float distance = Mathf.Sqrt(distanceSq);
                separation += offset / distance * (1 - distance / cohesionRadius);
            }
            if (separation.sqrMagnitude > 0.001f)
                target = ClampPlayer(target + Vector2.ClampMagnitude(separation, 1) * 1.5f);
            Vector2 to = target - p.Position;
            float speed = PlayerSpeed * CharacterRoster.Get(p.CharacterId).SpeedMultiplier * p.SpeedTraining * TeamMovementMultiplier(p.Team) * (p.Team == 1 ? 0.72f + 0.14f * Difficulty : 1f) * (p.HasBall ? 0.88f : 1);
            if (p.Action == PlayerAction.Slide) p.Velocity *= SlideDrag;
            else
            {
                // Stopping within about 0.35 of the target keeps players from jittering around it.
                p.Velocity = to.sqrMagnitude < 0.12f ? Vector2.zero : to.normalized * speed;
                SetAction(p, p.Velocity.sqrMagnitude > 0.01f ? PlayerAction.Run : PlayerAction.Idle);
            }
        }

        /// <summary>
        /// If the ball was lost during the wind-up, the throw is cancelled. AI players aim through
        /// ChooseThrowTarget; humans use the stored direction. Lobs fly at 13.5 and low throws at
        /// 15, both times throw multiplier and training. The 0.15 s pickup lock keeps the thrower
        /// from catching its own throw at once.
        /// </summary>
        private void ReleaseThrow(PlayerState p, bool high, bool ai, Vector2 adjustment)
        {
            if (!p.HasBall) { p.ThrowDirection = Vector2.zero; SetAction(p, PlayerAction.Idle); return; }
            Vector2 direction;
            if (ai) direction = ChooseThrowTarget(p) - p.Position;
            else
            {
                Vector2 forward = p.ThrowDirection.sqrMagnitude > 0.1f ? p.ThrowDirection.normalized : new Vector2(0, Attack(p.Team));
                direction = forward;
                // Only a throw along an axis can be bent, by the stick's sideways part, up to 0.35
                // of its length; diagonal throws go straight.
                if (Mathf.Abs(forward.x) < 0.01f || Mathf.Abs(forward.y) < 0.01f)
                {
                    Vector2 perpendicular = new(-forward.y, forward.x);
                    direction += perpendicular * (Mathf.Clamp(Vector2.Dot(adjustment, perpendicular), -1, 1) * 0.35f);
                }
            }
            if (direction.sqrMagnitude < 0.01f) direction = new Vector2(0, Attack(p.Team));
            p.Facing = direction.normalized;
            p.ThrowDirection = Vector2.zero;
            DropBall(p, direction.normalized * (high ? 13.5f : BallSpeed) * CharacterRoster.Get(p.CharacterId).ThrowMultiplier * p.ThrowTraining, high, 0.15f);
            Ball.FlightDuration = high ? 0.75f : 0.35f;
            p.Recovery = ai ? 0.24f : 0.10f;
            SetAction(p, PlayerAction.Idle);
            Events.Add(new MatchEvent(MatchEventKind.Throw, p.Position, p.Team));
        }

        /// <summary>
        /// The shot aims at the post on the side away from the opposing keeper. If the thrower is
        /// in range with a clear lane, it shoots. Otherwise it picks the best teammate at least 1.2
        /// units further forward with a clear lane (keepers skip that check). Score is depth -
        /// 0.28*distance + 0.25*free space from opponents. With no receiver it shoots anyway.
        /// </summary>
        private Vector2 ChooseThrowTarget(PlayerState p)
        {
            float x = Players[(1 - p.Team) * 9].Position.x >= 0 ? -1.1875f : 1.1875f;
            Vector2 goal = new(x, Attack(p.Team) * ArenaRules.HalfLength);
            if (p.Position.y * Attack(p.Team) > 8.124994f && ClearThrowLane(p, goal)) return goal;
            PlayerState best = null; float bestScore = -999;
            for (int i = p.Team * 9; i < p.Team * 9 + 9; i++)
            {
                PlayerState o = Players[i];
                if (o == p || o.IsKeeper || o.Action == PlayerAction.Injured || o.Action == PlayerAction.Stunned) continue;
                if ((o.Position.y - p.Position.y) * Attack(p.Team) < 1.2f) continue;
                Vector2 receiverTarget = o.Position + o.Velocity * 0.25f;
                if (!p.IsKeeper && !ClearThrowLane(p, receiverTarget)) continue;
                float score = o.Position.y * Attack(p.Team) - Vector2.Distance(o.Position, p.Position) * 0.28f
                    - NearestOpponentDistance(o) * -0.25f;
                if (score > bestScore) { bestScore = score; best = o; }
            }
            return best != null ? best.Position + best.Velocity * 0.25f : goal;
        }

        /// <summary>
        /// Each able outfield opponent is projected onto the throw path; one lying between 5% and
        /// 100% of the way and within 0.85 of it blocks the lane. A path of near-zero length counts
        /// as blocked.
        /// </summary>
        private bool ClearThrowLane(PlayerState thrower, Vector2 target)
        {
            Vector2 segment = target - thrower.Position;
            float lengthSq = segment.sqrMagnitude;
            if (lengthSq < 0.01f) return false;
            foreach (PlayerState opponent in Players)
            {
                if (opponent.Team == thrower.Team || opponent.IsKeeper || opponent.Action == PlayerAction.Injured || opponent.Action == PlayerAction.Stunned) continue;
                float along = Vector2.Dot(opponent.Position - thrower.Position, segment) / lengthSq;
                if (along <= 0.05f || along >= 1) continue;
                Vector2 closest = thrower.Position + segment * along;
                if ((opponent.Position - closest).sqrMagnitude < 0.85f * 0.85f) return false;
            }
            return true;
        }

        /// <summary>
        /// A low loose ball within 1.15 is sent at speed 13 along the slide, or the facing if
        /// still, and credited to the slider's team.
        /// </summary>
        private void KickLooseBall(PlayerState p)
        {
            bool looseAndClose = Ball.Owner < 0 && Vector2.Distance(Ball.Position, p.Position) < 1.15f && Ball.Height < 0.7f;
            if (looseAndClose)
            {
                Vector2 facing = p.Velocity.sqrMagnitude > 0.1f ? p.Velocity : p.Facing;
                Ball.Velocity = facing.normalized * 13f;
                Ball.High = false;
                Ball.Height = 0.22f;
                Ball.PickupLock = 0.22f;
                Ball.LastTeam = p.Team;
                Events.Add(new MatchEvent(MatchEventKind.Throw, Ball.Position, p.Team));
            }
        }

        private void MoveBall()
        {
            // The step is split so the ball moves at most 0.13 per part and cannot skip over
            // players or devices. Example: speed 15 moves 0.25 per step, so 2 parts.
            int segments = Mathf.Max(1, Mathf.CeilToInt(Ball.Velocity.magnitude * Step / 0.13f));
            float seg = Step / segments;
            for (int s = 0; s < segments; s++)
            {
                var previousPosition = Ball.Position;
                float previousHeight = Ball.Height;
                Ball.Position += Ball.Velocity * seg;
                Ball.FlightTime += seg;
                if (Ball.High)
                {
                    float f = Mathf.Clamp01(Ball.FlightTime / Mathf.Max(0.2f, Ball.FlightDuration));
                    // A lob follows height 0.16 + 10f(1-f), peaking at 2.66 halfway through its
                    // flight and landing when f reaches 1.
                    Ball.Height = 0.16f + 10f * f * (1 - f);
                    if (f >= 1) { Ball.High = false; Ball.Height = 0.16f; }
                }
                else Ball.Height = Mathf.MoveTowards(Ball.Height, 0.16f, 2f * seg);
                float wallX = 12.87f;
                if (Mathf.Abs(Ball.Position.x) > wallX)
                {
                    Ball.Position = new Vector2(Mathf.Sign(Ball.Position.x) * wallX, Ball.Position.y);
                    Ball.Velocity = new Vector2(-Ball.Velocity.x * 0.78f, Ball.Velocity.y);
                    Events.Add(new MatchEvent(MatchEventKind.Bounce, Ball.Position, -1));
                }
                float wallY = 23.27f;
                if (Mathf.Abs(Ball.Position.y) > wallY)
                {
                    // A ball past the +y end counts for team 0, which attacks +y, and past -y for
                    // team 1. It scores only inside the goal mouth, below 0.65 and still moving
                    // outward; otherwise it bounces back at 75% speed.
                    int defendingTeam = Ball.Position.y > 0 ? 0 : 1;
                    bool goalMouth = Mathf.Abs(Ball.Position.x) < 1.37f;
                    bool heading = Ball.Velocity.y * Mathf.Sign(Ball.Position.y) > 0;
                    if (goalMouth && Ball.Height < 0.65f && heading) { Goal(defendingTeam); return; }
                    Ball.Position = new Vector2(Ball.Position.x, Mathf.Sign(Ball.Position.y) * wallY);
                    if (heading) Ball.Velocity = new Vector2(Ball.Velocity.x, -Ball.Velocity.y * 0.75f);
                    Events.Add(new MatchEvent(MatchEventKind.Bounce, Ball.Position, -1));
                }
                CheckMultiplierPassage(previousPosition, previousHeight);
                CheckBallDevices();
                // Returning on a catch or a goal stops the remaining parts and the drag, so the
                // ball stays where it was caught.
                if (TryCatch()) return;
            }
            // Loose-ball drag per step; below speed 0.1 the ball stops fully.
            Ball.Velocity *= 0.996f;
            if (Ball.Velocity.sqrMagnitude < 0.01f) Ball.Velocity = Vector2.zero;
        }

        /// <summary>
        /// Picks the nearest able participant in range: 0.95 when diving, 0.65 for keepers, 0.53
        /// otherwise. Divers cannot take balls at 1.5 or higher. Above 0.8 only jumpers, or keepers
        /// below 1.5, can catch.
        /// </summary>
        private bool TryCatch()
        {
            if (Ball.PickupLock > 0) return false;
            int best = -1; float bestSq = float.MaxValue;
            for (int i = 0; i < 18; i++) if (IsPlayerParticipating(i))
                {
                    var p = Players[i]; if (p.Action == PlayerAction.Injured || p.Action == PlayerAction.Stunned) continue;
                    float d = (p.Position - Ball.Position).sqrMagnitude;
                    float range = p.Action == PlayerAction.Dive ? 0.95f
                        : p.IsKeeper ? 0.65f : 0.53f;
                    if (d >= range * range || d >= bestSq) continue;
                    if (p.Action == PlayerAction.Dive && Ball.Height >= 1.5f) continue;
                    if (Ball.Height > 0.8f && p.Action != PlayerAction.Jump && !(p.IsKeeper && Ball.Height < 1.5f)) continue;
                    best = i; bestSq = d;
                }
            if (best < 0) return false;
            PlayerState candidate = Players[best];
            // An opponent reaching a charged ball is stunned for 0.6 s and loses 10 energy instead
            // of catching it; the charge is spent and the ball rolls on under a 0.3 s lock.
            if (Ball.Charge > 0 && Ball.LastTeam >= 0 && candidate.Team != Ball.LastTeam)
            {
                Ball.Charge = 0;
                Ball.PickupLock = 0.3f;
                candidate.Recovery = 0.6f; candidate.Energy = Mathf.Max(0, candidate.Energy - 10);
                candidate.Velocity = Vector2.zero; SetAction(candidate, PlayerAction.Stunned);
                contactLock[best] = 0.6f;
                Events.Add(new MatchEvent(MatchEventKind.Tackle, candidate.Position, Ball.LastTeam));
                return false;
            }
            Ball.Owner = best; Ball.LastTeam = candidate.Team; Ball.High = false; Ball.Velocity = Vector2.zero;
            candidate.HasBall = true;
            Events.Add(new MatchEvent(MatchEventKind.Catch, candidate.Position, candidate.Team));
            return true;
        }

        /// <summary>
        /// In one pass per step, overlapping pairs closer than 0.68 are each moved half the overlap
        /// apart; exact overlaps split along x. Each player is then kept at least 0.74 from every
        /// dome centre.
        /// </summary>
        private void ResolveBodies()
        {
            for (int i = 0; i < Players.Length; i++)
            {
                var a = Players[i]; if (a.Action == PlayerAction.Injured) continue;
                for (int j = i + 1; j < Players.Length; j++)
                {
                    var b = Players[j]; if (b.Action == PlayerAction.Injured) continue;
                    Vector2 offset = b.Position - a.Position; float distance = offset.magnitude, radius = 0.68f;
                    if (distance >= radius) continue;
                    Vector2 push = (distance > 0.001f ? offset / distance : Vector2.right) * ((radius - distance) * 0.5f);
                    a.Position = ClampPlayer(a.Position - push);
                    b.Position = ClampPlayer(b.Position + push);
                }
                foreach (Vector2 dome in ArenaRules.Domes)
                {
                    Vector2 offset = a.Position - dome; float distance = offset.magnitude;
                    float domeContactRadius = 0.74f;
                    if (distance < domeContactRadius)
                        a.Position = dome + (distance > 0.001f ? offset / distance : Vector2.up) * domeContactRadius;
                }
            }
        }

        /// <summary>
        /// Each sliding attacker not on cooldown hits at most one opponent within 0.75, the first
        /// in index order that Contact accepts.
        /// </summary>
        private void ResolveContact()
        {
            foreach (var attacker in Players)
            {
                if (attacker.Action != PlayerAction.Slide || contactLock[attacker.Id] > 0) continue;
                foreach (var target in Players)
                    if (target.Team != attacker.Team && target.Action != PlayerAction.Injured && Vector2.Distance(attacker.Position, target.Position) < 0.75f
                        && Contact(attacker, target)) break;
            }
        }

        private bool Contact(PlayerState attacker, PlayerState target)
        {
            // Both players get a 0.55 s cooldown so one slide cannot hit them again on later
            // steps.
            if (contactLock[attacker.Id] > 0 || contactLock[target.Id] > 0) return false;
            contactLock[attacker.Id] = contactLock[target.Id] = 0.55f;
            // A carrier holding a charged ball stuns the attacker for 0.6 s and uses up the
            // charge, taking no damage.
            if (target.HasBall && Ball.Charge > 0 && Ball.LastTeam == target.Team)
            {
                Ball.Charge = 0; attacker.Recovery = 0.6f; attacker.Velocity = Vector2.zero;
                SetAction(attacker, PlayerAction.Stunned);
                Events.Add(new MatchEvent(MatchEventKind.Tackle, attacker.Position, target.Team));
                return true;
            }
            // Theft at least equal to the carrier's control knocks the ball loose before the hit
            // is applied, so the later drop below finds HasBall already false.
            if (target.HasBall && CharacterRoster.Get(attacker.CharacterId).BallTheft >= CharacterRoster.Get(target.CharacterId).BallControl)
            {
                Vector2 steal = target.Position - attacker.Position;
                if (steal.sqrMagnitude < 0.01f) steal = attacker.Facing;
                DropBall(target, steal.normalized * 6 + attacker.Velocity * 0.3f, false, 0.42f);
            }
            Vector2 direction = target.Position - attacker.Position;
            if (direction.sqrMagnitude < 0.01f) direction = attacker.Facing.sqrMagnitude > 0.01f ? attacker.Facing : Vector2.up;
            target.Position = ClampMovement(target, target.Position + direction.normalized * 0.18f);
            target.Energy = Mathf.Max(0, target.Energy - 8);
            // Example: impact 1.2, training 1 and resistance 1.3 give 26*1.2/1.3 = 24 damage; 10
            // armor takes 10 and health loses 14.
            float damage = (attacker.Action == PlayerAction.Slide ? 26 : 22) * CharacterRoster.Get(attacker.CharacterId).ImpactMultiplier * attacker.ImpactTraining;
            damage /= CharacterRoster.Get(target.CharacterId).DamageResistance;
            float absorbed = Mathf.Min(target.Armor, damage); target.Armor -= absorbed;
            target.Health = Mathf.Max(0, target.Health - (damage - absorbed));
            bool injured = target.Health <= 0;
            if (target.HasBall) DropBall(target, direction.normalized * 6 + attacker.Velocity * 0.3f, false, 0.42f);
            target.Velocity = injured ? Vector2.zero : direction.normalized * 6;
            // Reaching zero health injures the target for the arena's injury time and gives the
            // attacker's team 10 base points; otherwise the target is stunned for 1.2 s and
            // knocked back at 6 units/s.
            target.Recovery = injured ? ArenaRules.InjuryRecoverySeconds : 1.2f;
            SetAction(target, injured ? PlayerAction.Injured : PlayerAction.Stunned);
            if (injured) { target.Injuries++; AddPoints(attacker.Team, 10, MatchEventKind.Injury, target.Position); }
            Events.Add(new MatchEvent(MatchEventKind.Tackle, target.Position, attacker.Team));
            return true;
        }

        /// <summary>
        /// A pass counts only for a low loose ball someone has touched, so a held, lobbed or raised
        /// ball wipes all progress. The ball must enter a 0.65 ring, come within 0.3 of its centre
        /// along its path, and leave on the side opposite its entry. A change of last team, or a
        /// part that misses the ring, cancels it.
        /// </summary>
        private void CheckMultiplierPassage(Vector2 previousPosition, float previousHeight)
        {
            if (Ball.Owner >= 0 || Ball.High || Ball.Height >= 1.4f
                || previousHeight >= 1.4f || Ball.LastTeam < 0)
            {
                Array.Clear(multiplierPassages, 0, multiplierPassages.Length);
                return;
            }
            for (int team = 0; team < 2; team++)
            {
                Vector2 target = ArenaRules.MultiplierPosition(team);
                var previous = previousPosition - target;
                var current = Ball.Position - target;
                bool wasInside = previous.sqrMagnitude < 0.65f * 0.65f;
                bool isInside = current.sqrMagnitude < 0.65f * 0.65f;
                var passage = multiplierPassages[team];
                // A passage starts when the ball moves from outside to inside while the device lock
                // is clear, and it stores the direction from the centre to the outside point.
                if (!passage.Entered && !wasInside && isInside && Ball.DeviceLock <= 0)
                    passage = new MultiplierPassage { Entered = true, Team = Ball.LastTeam, EntryDirection = previous.normalized };
                if (passage.Entered)
                {
                    if (passage.Team != Ball.LastTeam || (!wasInside && !isInside)) passage = default;
                    else
                    {
                        var motion = current - previous;
                        // t is where this step's path passes closest to the ring centre, kept
                        // inside the path; this catches a centre crossing that lies between two
                        // sampled positions.
                        float t = motion.sqrMagnitude > 0 ? Mathf.Clamp01(-Vector2.Dot(previous, motion) / motion.sqrMagnitude) : 0;
                        passage.ThroughCenter |= (previous + motion * t).sqrMagnitude <= 0.09f;
                        if (!isInside)
                        {
                            bool completed = wasInside && passage.ThroughCenter && Vector2.Dot(passage.EntryDirection, current) < 0 && Ball.DeviceLock <= 0;
                            passage = default;
                            if (completed)
                            {
                                ActivateMultiplier(team);
                                Ball.DeviceLock = 0.28f;
                            }
                        }
                    }
                }
                multiplierPassages[team] = passage;
            }
        }

        /// <summary>
        /// The ring belongs to team. Its own team's pass first takes a level off the opponents if
        /// they have one, otherwise adds one up to 2. The other team's pass takes a level off the
        /// ring's team. The event names the team whose level changed.
        /// </summary>
        private void ActivateMultiplier(int team)
        {
            int target = -1;
            if (Ball.LastTeam == team)
            {
                if (Multipliers[1 - team] > 0) target = 1 - team;
                else if (Multipliers[team] < 2) target = team;
                if (target >= 0) Multipliers[target] += target == team ? 1 : -1;
            }
            else if (Ball.LastTeam == 1 - team && Multipliers[team] > 0)
            {
                target = team;
                Multipliers[team]--;
            }
            if (target >= 0)
                Events.Add(new MatchEvent(MatchEventKind.Multiplier, Ball.Position, target));
        }

        /// <summary>
        /// Only a low ball (below 1.4) meets devices, tested as stars, then domes, warps, chargers;
        /// the first hit wins. A device fires on entering it with the device lock clear, which then
        /// holds for 0.28 s.
        /// </summary>
        private void CheckBallDevices()
        {
            if (Ball.Owner >= 0)
            {
                currentDevice = -1;
                Array.Clear(multiplierPassages, 0, multiplierPassages.Length);
                return;
            }
            int device = -1;
            if (Ball.Height < 1.4f)
            {
                for (int t = 0; t < 2 && device < 0; t++) for (int i = 0; i < 5; i++) if (Vector2.Distance(Ball.Position, ArenaRules.StarPosition(t, i)) < 0.55f) { device = t * 5 + i; break; }
                for (int i = 0; i < 2 && device < 0; i++) if (Vector2.Distance(Ball.Position, ArenaRules.Domes[i]) < 0.7f) device = 12 + i;
                for (int i = 0; i < ArenaRules.Warps.Length && device < 0; i++) if (Vector2.Distance(Ball.Position, ArenaRules.Warps[i]) < 0.5f) device = 14 + i;
                for (int i = 0; i < ArenaRules.Chargers.Length && device < 0; i++) if (Vector2.Distance(Ball.Position, ArenaRules.Chargers[i]) < 0.55f) device = 18 + i;
            }
            if (device < 0) { currentDevice = -1; return; }
            if (device == currentDevice || Ball.DeviceLock > 0) return;
            currentDevice = device; Ball.DeviceLock = 0.28f;
            if (device < 10)
            {
                int team = device / 5, star = device % 5;
                // A star taken by its own team gives 2 base points; a full set of five gives 10
                // more and clears them. An opponent hitting a taken star clears it and removes up
                // to 2 raw points, not scaled, never going below zero.
                if (Ball.LastTeam == team && !Stars[team, star])
                {
                    Stars[team, star] = true;
                    AddPoints(team, 2, MatchEventKind.Star, Ball.Position);
                    bool complete = true; for (int i = 0; i < 5; i++) complete &= Stars[team, i];
                    if (complete)
                    {
                        AddPoints(team, 10, MatchEventKind.Star, Ball.Position);
                        for (int i = 0; i < 5; i++) Stars[team, i] = false;
                    }
                }
                else if (Ball.LastTeam == 1 - team && Stars[team, star])
                {
                    Stars[team, star] = false;
                    int removed = Mathf.Min(2, Score[team]); Score[team] -= removed;
                    Events.Add(new MatchEvent(MatchEventKind.Star, Ball.Position, team, -removed));
                }
            }
            else if (device < 14)
            {
                // Each dome entry gives the last team 2 base points; a ball moving inward bounces
                // off at 92% speed.
                if (Ball.LastTeam >= 0) AddPoints(Ball.LastTeam, 2, MatchEventKind.Dome, Ball.Position);
                if (Ball.Owner < 0)
                {
                    Vector2 normal = Ball.Position - ArenaRules.Domes[device - 12];
                    if (normal.sqrMagnitude < 0.001f) normal = -Ball.Velocity;
                    normal.Normalize();
                    if (Vector2.Dot(Ball.Velocity, normal) < 0)
                    {
                        Ball.Velocity = Vector2.Reflect(Ball.Velocity, normal) * 0.92f;
                        Events.Add(new MatchEvent(MatchEventKind.Bounce, Ball.Position, -1));
                    }
                    // Placing the ball at 0.71, just outside the 0.7 detection radius, lets the
                    // dome fire again on the ball's next entry.
                    Ball.Position = ArenaRules.Domes[device - 12] + normal * 0.71f;
                }
            }
            else if (device < 18)
            {
                if (Ball.Owner >= 0) { Players[Ball.Owner].HasBall = false; Ball.Owner = -1; Ball.PickupLock = 0.25f; }
                // The ball jumps to the warp's point-mirror position; the 1 s lock keeps the warp
                // at the landing spot from firing straight away.
                Ball.Position = -ArenaRules.Warps[device - 14];
                Array.Clear(multiplierPassages, 0, multiplierPassages.Length);
                Ball.DeviceLock = 1;
                Events.Add(new MatchEvent(MatchEventKind.Warp, Ball.Position, Ball.LastTeam));
            }
            else
            {
                // The charge stays until TryCatch or Contact uses it up or the positions are
                // reset.
                Ball.Charge = 1;
                Events.Add(new MatchEvent(MatchEventKind.Charge, Ball.Position, Ball.LastTeam));
            }
        }

        /// <summary>
        /// Credits the goal and clears any team effect. In practice a 2 s pause leads to
        /// ResetPracticeBall; in a match the conceding team kicks off after 2 s.
        /// </summary>
        private void Goal(int team)
        {
            AddPoints(team, 10, MatchEventKind.Goal, Ball.Position);
            ClearTeamEffect();
            if (Practice)
            {
                Ball.Velocity = Vector2.zero;
                Phase = MatchPhase.GoalPause;
                phaseTime = 2;
                return;
            }
            kickoffTeam = 1 - team; Ball.Velocity = Vector2.zero; Phase = MatchPhase.GoalPause; phaseTime = 2;
        }

        private void ApplyTeamEffect(TeamEffectKind kind, int team)
        {
            EffectKind = kind;
            EffectTeam = team;
            // Sprint lasts 8 s and Slow 6 s; FixedTick counts the time down during play only.
            EffectRemaining = kind == TeamEffectKind.Sprint ? 8f : 6f;
        }

        private void ClearTeamEffect()
        {
            EffectKind = TeamEffectKind.None;
            EffectTeam = -1;
            EffectRemaining = 0;
        }

        private void AddPoints(int team, int basePoints, MatchEventKind kind, Vector2 where)
        {
            // Levels 0, 1 and 2 scale points by 1, 1.5 and 2. Example: a dome's 2 base points
            // become 3 at level 1, and a goal's 10 become 15.
            int points = Mathf.RoundToInt(basePoints * (1 + 0.5f * Multipliers[team]));
            Score[team] += points;
            Events.Add(new MatchEvent(kind, where, team, points));
        }

        private void DropBall(PlayerState p, Vector2 velocity, bool high, float pickupLock)
        {
            p.HasBall = false; Ball.Owner = -1;
            // The ball starts 0.45 ahead along its new velocity so the dropper is not overlapping
            // it.
            Ball.Position = p.Position + (velocity.sqrMagnitude > 0.01f ? velocity.normalized : p.Facing) * 0.45f;
            Ball.Velocity = velocity; Ball.High = high;
            // LastTeam becomes the dropper's team on every drop, steals included, which decides
            // star, dome and ring credit.
            Ball.Height = high ? 0.6f : 0.22f; Ball.FlightTime = 0; Ball.PickupLock = pickupLock; Ball.LastTeam = p.Team;
        }

        /// <summary>
        /// A team 0 carrier always becomes the human player. Otherwise the nearest able team 0
        /// player is picked, but the current one is kept while within 0.7 of that distance, so
        /// control does not flicker.
        /// </summary>
        private void SelectActive()
        {
            if (Ball.Owner >= 0 && Players[Ball.Owner].Team == 0) { ActivePlayer = Ball.Owner; return; }
            int best = 0; float bestSq = float.MaxValue;
            for (int i = 0; i < 9; i++) { var p = Players[i]; if (p.Action == PlayerAction.Injured || p.Action == PlayerAction.Stunned) continue; float d = (p.Position - Ball.Position).sqrMagnitude; if (d < bestSq) { bestSq = d; best = i; } }
            var active = Players[ActivePlayer];
            if (active.Action != PlayerAction.Injured && active.Action != PlayerAction.Stunned
                && Vector2.Distance(active.Position, Ball.Position) <= Mathf.Sqrt(bestSq) + 0.7f) return;
            ActivePlayer = best;
        }

        private void RecoverInjured(PlayerState p)
        {
            // Comes back at the role position with 60 health, 65 energy and no armor.
            p.Health = 60f; p.Energy = 65; p.Armor = 0;
            p.Position = RoleTarget(p); p.Velocity = Vector2.zero; SetAction(p, PlayerAction.Idle);
        }

        private void Kickoff(int team)
        {
            ResetPositions(fresh: false);
            // Role 5 takes the kickoff, or the first team member from role 1 on who is not
            // injured; it starts 0.6 on its own side of centre holding the ball.
            PlayerState striker = Players[team * 9 + 5];
            if (striker.Action == PlayerAction.Injured)
                for (int i = team * 9 + 1; i < team * 9 + 9; i++) if (Players[i].Action != PlayerAction.Injured) { striker = Players[i]; break; }
            striker.Position = new Vector2(0, team == 0 ? -0.6f : 0.6f);
            striker.HasBall = true; Ball.Owner = striker.Id; Ball.LastTeam = team;
            Ball.Position = striker.Position; Ball.Height = 1; Ball.PickupLock = 0;
            Phase = MatchPhase.Playing;
            Events.Add(new MatchEvent(MatchEventKind.Kickoff, striker.Position, team));
        }

        /// <summary>
        /// Lines both teams up in their own halves and clears the ball and device state. When not
        /// fresh, players whose injury recovery is still running stay injured. Only a fresh reset
        /// refills energy and health and clears armor and injury counts.
        /// </summary>
        private void ResetPositions(bool fresh)
        {
            for (int i = 0; i < 18; i++)
            {
                var p = Players[i];
                bool keepExistingRecovery = !fresh && p.Action == PlayerAction.Injured && p.Recovery > 0;
                int attack = p.Team == 0 ? 1 : -1;
                p.Position = p.IsKeeper ? new Vector2(0, -attack * 20.775f)
                    : new Vector2(((p.Role - 1) % 4 - 1.5f) * ArenaRules.HalfWidth * 0.3875f, attack * (p.Role <= 4 ? -11.374997f : -4.3875f));
                p.Velocity = Vector2.zero; p.Facing = new Vector2(0, attack); p.ThrowDirection = Vector2.zero;
                p.Action = keepExistingRecovery ? PlayerAction.Injured : PlayerAction.Idle;
                p.ActionTime = 0;
                if (!keepExistingRecovery) p.Recovery = 0;
                p.HasBall = false;
                if (fresh)
                {
                    p.Energy = p.Health = 100; p.Armor = 0; p.Injuries = 0;
                }
            }
            Ball.Owner = -1; Ball.Position = Ball.Velocity = Vector2.zero; Ball.Height = 0.16f; Ball.High = false;
            Ball.FlightTime = 0; Ball.PickupLock = Ball.DeviceLock = 0; Ball.Charge = 0; currentDevice = -1;
            Array.Clear(multiplierPassages, 0, multiplierPassages.Length);
            // Player 5, team 0's striker, starts as the human player.
            ActivePlayer = 5;
        }
        /// <summary>
        /// Covers every opponent, keepers and injured included; 99 is returned if none is nearer.
        /// </summary>
        private float NearestOpponentDistance(PlayerState p) { float d = 99; for (int i = (1 - p.Team) * 9; i < (2 - p.Team) * 9; i++) d = Mathf.Min(d, Vector2.Distance(p.Position, Players[i].Position)); return d; }
        private static int Attack(int team) => team == 0 ? 1 : -1;
        /// <summary>
        /// Keeps players 0.22 inside the walls where MoveBall bounces the ball.
        /// </summary>
        private static Vector2 ClampPlayer(Vector2 p) => new(
            Mathf.Clamp(p.x, -12.65f, 12.65f),
            Mathf.Clamp(p.y, -23.05f, 23.05f));

        /// <summary>
        /// Keepers are also held in their goal box: within 3.25 of centre across, and between the
        /// end and 15.6 from centre along the length.
        /// </summary>
        private static Vector2 ClampMovement(PlayerState p, Vector2 position)
        {
            position = ClampPlayer(position);
            if (!p.IsKeeper) return position;
            int attack = Attack(p.Team);
            return new Vector2(
                Mathf.Clamp(position.x, -3.25f, 3.25f),
                Mathf.Clamp(position.y, attack > 0 ? -23.05f : 15.6f,
                    attack > 0 ? -15.6f : 23.05f));
        }

        /// <summary>
        /// True for a loose ball below 1.5 within 3.5 of the keeper, moving toward the keeper's own
        /// end faster than 2 units/s.
        /// </summary>
        private bool IncomingKeeperBall(PlayerState p) => Ball.Owner < 0 && Ball.Velocity.y * Attack(p.Team) < -2
            && Ball.Height < 1.5f
            && Vector2.Distance(p.Position, Ball.Position) < 3.5f;
        private static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
        /// <summary>
        /// ActionTime restarts only when the action changes, so repeated calls with the same action
        /// keep timers such as the throw wind-up running.
        /// </summary>
        private static void SetAction(PlayerState p, PlayerAction action) { if (p.Action != action) { p.Action = action; p.ActionTime = 0; } }
    }
}
