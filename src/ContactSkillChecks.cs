/*
 * Runs a self-contained set of contact-skill checks against MatchSimulation and returns a failure
 * message for each broken expectation. Every check builds a fresh scene with ContactScene, which
 * places one sliding attacker right beside one target and freezes everyone else. The check then
 * advances exactly one frame and compares the target's health, possession, action and ball charge
 * against ExpectedDamage or fixed outcomes. No state is shared between checks apart from the
 * errors list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalbeLor
{
    public static class ContactSkillChecks
    {
        /// <summary>
        /// One frame at 60 Hz; each check advances the simulation by exactly this step.
        /// </summary>
        const float TickStep = 1f / 60f;

        /// <summary>
        /// Returns an empty array when every check passes; each failing condition adds one message,
        /// so several can appear at once.
        /// </summary>
        public static string[] Run()
        {
            List<string> errors = new List<string>();
            // Runs twice with the ids swapped, so both players 1 and 10 are tested as attacker.
            // Both runs get the same seed, 410 + 1 + 10.
            CheckStealAndDamage(errors, 1, 10);
            CheckStealAndDamage(errors, 10, 1);
            CheckIndependentContactSkills(errors);
            CheckArmorAndHealth(errors);
            CheckForcedRelease(errors);
            CheckChargeAndNoBall(errors);
            CheckContactLockAndTrainingReset(errors);
            return errors.ToArray();
        }

        /// <summary>
        /// Health starts at 100 in ContactScene, so 100 minus the health after one tick is the
        /// damage dealt. That damage must match ExpectedDamage within 0.02.
        /// </summary>
        static void CheckStealAndDamage(List<string> errors, int attackerId, int targetId)
        {
            MatchSimulation simulation = ContactScene(attackerId, targetId, 30, 36, true);
            PlayerState attacker = simulation.Players[attackerId];
            PlayerState target = simulation.Players[targetId];
            float expectedDamage = ExpectedDamage(attacker, target);
            simulation.Tick(TickStep, default(PlayerCommand), true);
            if (simulation.Ball.Owner != -1 || target.HasBall || target.Action != PlayerAction.Stunned || Mathf.Abs(100f - target.Health - expectedDamage) > 0.02f)
            {
                errors.Add("Nyra did not steal from Otis while applying resistance-adjusted contact damage.");
            }

            MatchSimulation miraSimulation = ContactScene(attackerId, targetId, 0, 36, true);
            PlayerState miraAttacker = miraSimulation.Players[attackerId];
            PlayerState miraTarget = miraSimulation.Players[targetId];
            float miraDamage = ExpectedDamage(miraAttacker, miraTarget);
            miraSimulation.Tick(TickStep, default(PlayerCommand), true);
            // Beyond the same release and damage checks, this scene fails if its damage comes
            // within 0.1 of the first scene's. The scenes differ only in the attacker's character
            // id.
            if (miraSimulation.Ball.Owner != -1 || miraTarget.HasBall || miraTarget.Action != PlayerAction.Stunned || Mathf.Abs(100f - miraTarget.Health - miraDamage) > 0.02f || Mathf.Abs(miraDamage - expectedDamage) < 0.1f)
            {
                errors.Add("Mira's knockdown did not release possession while impact damage remained distinct.");
            }
        }

        static void CheckArmorAndHealth(List<string> errors)
        {
            // Armour does not prevent a successful steal; damage is
            // absorbed by armour before health.
            MatchSimulation armour = ContactScene(1, 10, 30, 36, true);
            PlayerState oneShield = armour.Players[10];
            // Armor must drop to exactly 0, so the hit has to deal at least 5 damage for this
            // check to pass.
            oneShield.Armor = 5f;
            armour.Tick(TickStep, default(PlayerCommand), true);
            if (armour.Ball.Owner != -1 || oneShield.HasBall || oneShield.Armor != 0f)
            {
                errors.Add("Armor changed a successful steal or failed to absorb damage first.");
            }

            MatchSimulation healthOnly = ContactScene(1, 10, 30, 36, true);
            PlayerState low = healthOnly.Players[10];
            low.Health = 50f;
            float lowExpected = ExpectedDamage(healthOnly.Players[1], low);
            healthOnly.Tick(TickStep, default(PlayerCommand), true);
            // Measured from the lowered starting health of 50, the loss must still equal
            // ExpectedDamage, so damage does not scale with current health.
            if (Mathf.Abs(50f - low.Health - lowExpected) > 0.02f)
            {
                errors.Add("Low health changed the target's resistance-adjusted contact damage.");
            }
        }

        static void CheckIndependentContactSkills(List<string> errors)
        {
            // Both scenes use the same attacker character and no ball; only the target's character
            // differs. The first target must lose strictly more health.
            MatchSimulation attackSimulation = ContactScene(1, 10, 30, 0, false);
            MatchSimulation defenceSimulation = ContactScene(1, 10, 30, 12, false);
            attackSimulation.Tick(TickStep, default(PlayerCommand), true);
            defenceSimulation.Tick(TickStep, default(PlayerCommand), true);
            if (100f - attackSimulation.Players[10].Health <= 100f - defenceSimulation.Players[10].Health)
            {
                errors.Add("Bela's greater damage resistance did not reduce damage from the same attacker.");
            }

            MatchSimulation strongAttacker = ContactScene(1, 10, 30, 36, true);
            MatchSimulation balancedAttacker = ContactScene(1, 10, 0, 36, true);
            // The two attackers have different characters, yet the check demands equal damage
            // within 0.02. This fractional training value must therefore offset the difference in
            // ImpactMultiplier between them.
            strongAttacker.Players[1].ImpactTraining = 270f / 276f;
            strongAttacker.Tick(TickStep, default(PlayerCommand), true);
            balancedAttacker.Tick(TickStep, default(PlayerCommand), true);
            if (Mathf.Abs(strongAttacker.Players[10].Health - balancedAttacker.Players[10].Health) > 0.02f
                || strongAttacker.Ball.Owner != -1 || balancedAttacker.Ball.Owner != -1
                || strongAttacker.Players[10].HasBall || balancedAttacker.Players[10].HasBall)
            {
                errors.Add("Equal impact damage did not release both knocked-down carriers.");
            }
        }

        static void CheckForcedRelease(List<string> errors)
        {
            MatchSimulation simulation = ContactScene(1, 10, 0, 36, true);
            PlayerState target = simulation.Players[10];
            // At 1 health, the contact hit is expected to injure rather than stun the carrier.
            target.Health = 1f;
            simulation.Tick(TickStep, default(PlayerCommand), true);
            bool hasInjury = false;
            // The tick's Events are scanned for at least one Injury entry; the action state alone
            // is not enough to pass.
            foreach (MatchEvent contactEvent in simulation.Events)
            {
                if (contactEvent.Kind == MatchEventKind.Injury) hasInjury = true;
            }
            if (target.Action != PlayerAction.Injured || target.HasBall || simulation.Ball.Owner != -1 || !hasInjury)
            {
                errors.Add("An injury did not force ball release after a failed steal.");
            }
        }

        static void CheckChargeAndNoBall(List<string> errors)
        {
            MatchSimulation shielded = ContactScene(1, 10, 30, 36, true);
            PlayerState attacker = shielded.Players[1];
            PlayerState carrier = shielded.Players[10];
            // A ball charge of 1 must absorb the whole contact. Health stays at exactly 100, the
            // ball stays with the carrier, the charge is used up, and the attacker is stunned
            // instead.
            shielded.Ball.Charge = 1;
            shielded.Tick(TickStep, default(PlayerCommand), true);
            if (carrier.Health != 100f || !carrier.HasBall || shielded.Ball.Owner != carrier.Id || shielded.Ball.Charge != 0 || attacker.Action != PlayerAction.Stunned)
            {
                errors.Add("A charged carrier did not shield possession and health while stunning the attacker.");
            }

            // Without a carrier the hit must still deal damage, while the ball stays unowned and
            // uncharged.
            MatchSimulation empty = ContactScene(1, 10, 30, 36, false);
            PlayerState emptyTarget = empty.Players[10];
            empty.Tick(TickStep, default(PlayerCommand), true);
            if (empty.Ball.Owner != -1 || emptyTarget.HasBall || emptyTarget.Health >= 100f || empty.Ball.Charge != 0)
            {
                errors.Add("A contact without a carrier changed possession or skipped its ordinary damage.");
            }
        }

        static void CheckContactLockAndTrainingReset(List<string> errors)
        {
            MatchSimulation simulation = ContactScene(1, 10, 0, 36, true);
            PlayerState attacker = simulation.Players[1];
            PlayerState target = simulation.Players[10];
            attacker.ImpactTraining = 1.5f;
            // Training of 1.5 scales ExpectedDamage by 1.5. If the multiplier and resistance were
            // both 1, the expected damage would be 26 × 1.5 = 39.
            float damage = ExpectedDamage(attacker, target);
            simulation.Tick(TickStep, default(PlayerCommand), true);
            float afterContact = target.Health;
            // These lines restore the original contact setup after the first hit. The second tick
            // must leave health unchanged, showing the pair cannot hit again right away.
            target.Position = new Vector2(0.69f, 0f);
            target.Action = PlayerAction.Idle;
            target.Recovery = 5f;
            attacker.Action = PlayerAction.Slide;
            attacker.Recovery = 5f;
            simulation.Tick(TickStep, default(PlayerCommand), true);
            if (Mathf.Abs(100f - afterContact - damage) > 0.02f || target.Health != afterContact)
            {
                errors.Add("Impact training or the immediate contact lock changed damage unexpectedly.");
            }

            // Training is raised again just before StartMatch, so the reset to 1 is really
            // observed.
            attacker.ImpactTraining = 1.5f;
            simulation.StartMatch(1);
            if (attacker.ImpactTraining != 1f)
            {
                errors.Add("A new match did not reset contact impact training.");
            }
        }

        static MatchSimulation ContactScene(int attackerId, int targetId, int attackerCharacter, int targetCharacter, bool carriesBall)
        {
            // The seed depends only on the sum of the two ids, so swapping attacker and target
            // keeps the same seed.
            MatchSimulation simulation = new MatchSimulation(410 + attackerId + targetId);
            simulation.StartMatch(1);
            simulation.Tick(TickStep, default(PlayerCommand), true);
            // The ball is detached and parked away from the contact point. The huge PickupLock
            // stops anyone collecting it during the check.
            simulation.Ball.Owner = -1;
            simulation.Ball.Position = new Vector2(8f, 13f);
            simulation.Ball.Velocity = Vector2.zero;
            simulation.Ball.PickupLock = 10000f;
            foreach (PlayerState player in simulation.Players)
            {
                // Spreads players on a grid of six per row, 3 apart horizontally and 10.5 between
                // rows. For example, id 10 lands at (-7.5 + 4×3, -11 + 1×10.5) = (4.5, -0.5).
                player.Position = new Vector2(-7.5f + player.Id % 6 * 3f, -11f + player.Id / 6 * 10.5f);
                player.Velocity = Vector2.zero;
                player.HasBall = false;
                // Marking everyone Injured with a huge Recovery keeps bystanders inert. The
                // attacker and target are then overridden below.
                player.Action = PlayerAction.Injured;
                player.Recovery = 10000f;
            }
            PlayerState attacker = simulation.Players[attackerId];
            PlayerState target = simulation.Players[targetId];
            attacker.CharacterId = attackerCharacter;
            // The attacker sits at the origin facing right in a slide, with the target 0.69 units
            // to its right, so contact happens within the first tick.
            attacker.Position = Vector2.zero;
            attacker.Facing = Vector2.right;
            attacker.Action = PlayerAction.Slide;
            attacker.Recovery = 5f;
            target.CharacterId = targetCharacter;
            target.Position = new Vector2(0.69f, 0f);
            target.Action = PlayerAction.Idle;
            target.Recovery = 5f;
            target.Health = 100f;
            target.Armor = 0f;
            // When carrying, ownership is set on both the player and the ball, with the ball moved
            // onto the target. This keeps HasBall, Ball.Owner and the ball position consistent.
            if (carriesBall)
            {
                target.HasBall = true;
                simulation.Ball.Owner = target.Id;
                simulation.Ball.LastTeam = target.Team;
                simulation.Ball.Position = target.Position;
            }
            return simulation;
        }

        /// <summary>
        /// Gives the expected damage as 26 × the attacker's ImpactMultiplier × its ImpactTraining ÷
        /// the target's DamageResistance. Armor, charge and current health do not enter the
        /// formula.
        /// </summary>
        static float ExpectedDamage(PlayerState attacker, PlayerState target)
        {
            return 26f * CharacterRoster.Get(attacker.CharacterId).ImpactMultiplier
                * attacker.ImpactTraining
                / CharacterRoster.Get(target.CharacterId).DamageResistance;
        }
    }
}
