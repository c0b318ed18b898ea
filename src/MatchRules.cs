/*
 * Holds the shared data model for a match: enums for event kinds, player actions, match phases,
 * team effects and pickups, along with mutable state classes for players, the ball and pickups.
 * MatchEvent is a small value record of something that happened, where and for which team and
 * points. ArenaRules holds the field dimensions, gameplay constants and the fixed coordinates of
 * stars, multipliers, domes, warps and chargers, which are laid out mirror-symmetrically about the
 * field centre.
 */
using UnityEngine;

namespace RalbeLor
{
    public enum MatchEventKind { Throw, Catch, Bounce, Tackle, Goal, Star, Multiplier, Warp, Charge, Injury, Kickoff, End, Coin, Armor, Heal, Dome, Effect }
    public enum PlayerAction { Idle, Run, Throw, Jump, Dive, Slide, Strike, Stunned, Injured }
    public enum MatchPhase { Ready, Playing, GoalPause, HalfTime, Finished }
    public enum TeamEffectKind { None, Sprint, Slow }
    public enum PickupKind { Coin, Armor, Health, Sprint, Slow }
    /// <summary>
    /// Per-tick input: a movement vector plus the button's pressed, held and released flags.
    /// </summary>
    public struct PlayerCommand { public Vector2 Move; public bool Pressed, Held, Released; }

    public sealed class PlayerState
    {
        public int Id;
        public int Team;
        public int Role;
        public int CharacterId;
        public Vector2 Position;
        public Vector2 Velocity;
        public Vector2 Facing;
        public Vector2 ThrowDirection;
        public PlayerAction Action;
        public float ActionTime;
        public float Armor;
        /// <summary>
        /// Energy and Health start full at 100, and the three training factors start at the neutral
        /// value 1.
        /// </summary>
        public float Energy = 100f;
        public float Health = 100f;
        public float Recovery;
        public float ThinkTime;
        public float SpeedTraining = 1f;
        public float ThrowTraining = 1f;
        public float ImpactTraining = 1f;
        public bool HasBall;
        public bool IsKeeper;
        public int Injuries;
    }

    public sealed class BallState
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public float Height;
        public float FlightTime;
        public float FlightDuration;
        public float PickupLock;
        public float DeviceLock;
        public int Charge;
        /// <summary>
        /// Owner and LastTeam start at -1 rather than 0, so a fresh ball doesn't read as held by
        /// player 0 or last touched by team 0.
        /// </summary>
        public int Owner = -1;
        public int LastTeam = -1;
        public bool High;
    }

    public sealed class PickupState
    {
        public PickupKind Kind;
        public Vector2 Position;
        public float RemainingSeconds;
        public bool Active;
    }

    public struct MatchEvent
    {
        public MatchEventKind Kind;
        public Vector2 Position;
        public int Team;
        public int Points;
        /// <summary>
        /// Team defaults to -1 and Points to 0, so events with no team or score need only kind and
        /// position.
        /// </summary>
        public MatchEvent(MatchEventKind kind, Vector2 position, int team = -1, int points = 0)
        {
            Kind = kind;
            Position = position;
            Team = team;
            Points = points;
        }
    }

    public static class ArenaRules
    {
        public const float HalfWidth = 13f;
        public const float HalfLength = 23.4f;
        public const float GoalHalfWidth = 1.5f;
        public const int CoinValue = 1;
        public const float ArmorCapacity = 40f;
        public const float HealthPickupRestore = 35f;
        public const float InjuryRecoverySeconds = 12f;
        public const float PlayerRadius = 0.34f;
        public const float BallRadius = 0.13f;

        /// <summary>
        /// Team 0 sits just inside the negative side wall and any other team inside the positive
        /// one, at x = ±12.675. The y value steps by 3.042 from -6.084: index 0 gives -6.084, index
        /// 2 gives 0 and index 4 gives 6.084.
        /// </summary>
        public static Vector2 StarPosition(int team, int index)
        {
            return new Vector2(team == 0 ? -HalfWidth + .325f : HalfWidth - .325f,
                -HalfLength * .26f + index * HalfLength * .13f);
        }

        /// <summary>
        /// Team 0's multiplier is at (-11.78, 10.56) and the other team's at (11.78, -10.56),
        /// mirrored through the field centre.
        /// </summary>
        public static Vector2 MultiplierPosition(int team)
        {
            return new Vector2(team == 0 ? -11.78125f : 11.78125f,
                team == 0 ? 10.562503f : -10.562503f);
        }

        public static readonly Vector2[] Domes =
        {
            new Vector2(-5.525f, 0f), new Vector2(5.525f, 0f)
        };

        /// <summary>
        /// Four warps sit 0.375 inside each side wall at y = ±13, one in each quadrant.
        /// </summary>
        public static readonly Vector2[] Warps =
        {
            new Vector2(-HalfWidth + .375f, -13.0000105f),
            new Vector2(HalfWidth - .375f, -13.0000105f),
            new Vector2(-HalfWidth + .375f, 13.0000105f),
            new Vector2(HalfWidth - .375f, 13.0000105f)
        };

        public static readonly Vector2[] Chargers =
        {
            new Vector2(-10.2375f, -6.337492f), new Vector2(10.2375f, -6.337492f),
            new Vector2(-10.2375f, 6.337492f), new Vector2(10.2375f, 6.337492f)
        };
    }
}
