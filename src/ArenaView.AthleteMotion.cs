/*
 * Poses one athlete's jointed figure each frame from that player's state, and provides a small
 * particle used for bursts. Update first rebuilds or resets if needed, then turns the heading and
 * tracks speed and stride phase. From those it builds a running pose, then overwrites joints with
 * the pose for the current action. It then eases the upper body toward that result and passes the
 * final joints to the meshy renderer when it is ready. Motion state such as heading, speed, stride
 * phase, foot flags and the stored upper-body pose carries between calls, so Update expects to be
 * called once per frame with that frame's dt.
 */
using UnityEngine;

namespace RalbeLor
{
    public sealed partial class ArenaView : MonoBehaviour
    {
        /// <summary>
        /// World-space sole and ankle positions for one foot, plus whether that foot is planted.
        /// </summary>
        public struct FootSample
        {
            public Vector3 soleWorld;
            public Vector3 ankleWorld;
            public bool planted;
        }

        private sealed partial class Athlete
        {
            static readonly Vector3 SoleOffset = new Vector3(0f, -0.03f, 0.105f);

            public void Update(PlayerState p, Vector2 position, Vector2 facing, float time, float dt)
            {
                // A null state returns before any transform is touched, so the figure keeps last
                // frame's pose.
                if (p == null)
                    return;
                if (characterId != p.CharacterId) Rebuild(p.CharacterId);
                // A move of more than 2 units in one frame (squared length over 4) is treated as a
                // teleport and resets motion, so the jump is not read as speed or stride.
                if (!motionReady || (position - lastPosition).sqrMagnitude > 4f) ResetMotion(position, facing);
                bool throwing = p.Action == PlayerAction.Throw, moving = p.Action == PlayerAction.Run;
                // When a throw ends during a run with recovery left, follow-through time is the
                // recovery capped at 0.1 s: recovery 0.25 gives 0.1, and recovery 0.04 gives 0.04.
                if (wasThrow && !throwing) throwFollow = moving && p.Recovery > 0f ? Mathf.Min(0.1f, p.Recovery) : 0f;
                if (!throwing && !moving) throwFollow = 0f;
                wasThrow = throwing;
                // Displacement must be taken before lastPosition is overwritten, because speed and
                // stride below depend on it.
                Vector2 displacement = position - lastPosition; lastPosition = position; Position = position;
                // The figure's offset and rotation are cleared every frame, because the action
                // branches below tilt and shift it.
                root.position = At(position, FloorY); figure.localRotation = Quaternion.identity; figure.localPosition = Vector3.zero;
                // The marker drops to 0.9 while injured, because the figure lies down in that
                // state.
                bool injured = p.Action == PlayerAction.Injured; injuryMarker.localPosition = new Vector3(0f, injured ? 0.9f : 1.72f, 0f); injuryMarker.gameObject.SetActive(injured);
                // A throw faces the player's own facing, and otherwise the given facing is used if
                // its length exceeds about 0.22; velocity is the last fallback.
                Vector2 targetFacing = throwing ? p.Facing : facing.sqrMagnitude > 0.05f ? facing : p.Velocity;
                float angular = 0f;
                if (targetFacing.sqrMagnitude > 0.02f)
                {
                    // Atan2(x, y) measures yaw from +z toward +x, as Unity's Y rotation does;
                    // facing (1,0) gives 90.
                    float target = Mathf.Atan2(targetFacing.x, targetFacing.y) * Mathf.Rad2Deg;
                    float before = heading;
                    // Turning runs at 2200 deg/s during a throw and 900 deg/s otherwise, and the
                    // turn rate in deg/s is kept for banking.
                    heading = Mathf.MoveTowardsAngle(heading, target, dt * (throwing ? 2200f : 900f));
                    angular = dt > 0f ? Mathf.DeltaAngle(before, heading) / dt : 0f;
                }
                root.rotation = Quaternion.Euler(0f, heading, 0f);
                // The marker faces the camera while it is shown.
                if (injured) injuryMarker.rotation = Quaternion.LookRotation(-view.gameCameraTransform.forward, Vector3.up);
                float acceleration = 0f;
                if (dt > 0f)
                {
                    // Speed is capped at 11 units/s. For example, a 0.1 move in 0.02 s gives 5,
                    // and motionSpeed then approaches it by 22 per second.
                    float target = Mathf.Min(displacement.magnitude / dt, 11f);
                    previousSpeed = motionSpeed; motionSpeed = Mathf.MoveTowards(motionSpeed, target, dt * 22f); acceleration = Mathf.Clamp((motionSpeed - previousSpeed) / dt, -12f, 12f);
                    // The phase advances 1.5π radians per unit moved, so one full stride cycle
                    // covers 4/3 units. Below 0.12 units/s the phase freezes.
                    if (target > .12f) stridePhase = Mathf.Repeat(stridePhase + displacement.magnitude * Mathf.PI * 1.5f, Mathf.PI * 2f);
                    // Lean reaches 12 degrees at speed 5.8 and adds 0.65 degrees per unit of
                    // acceleration: speed 2.9 with acceleration 4 gives 6 + 2.6 = 8.6.
                    torsoLean = Mathf.Clamp01(motionSpeed / 5.8f) * 12f + acceleration * .65f;
                    // Banking leans against the turn by 0.018 degrees per deg/s, clamped to ±12
                    // and scaled by speed; a 900 deg/s turn at full speed gives -16.2, clamped to
                    // -12.
                    bank = Mathf.Clamp(angular * -.018f, -12f, 12f) * Mathf.Clamp01(motionSpeed / 5.8f);
                }
                float moveAmount = Mathf.Clamp01(motionSpeed / 5.8f);
                float stride = Mathf.Sin(stridePhase) * moveAmount;
                // The positive half of the stride bends the left knee and the negative half the
                // right, so only one knee lifts at a time.
                float leftLift = Mathf.Max(0f, stride), rightLift = Mathf.Max(0f, -stride);
                // The leg swinging forward rotates up to 37 degrees and the leg swinging back only
                // 16.
                leftLeg.localRotation = Quaternion.Euler(stride >= 0f ? -stride * 37f : -stride * 16f, 0f, -2f * moveAmount);
                rightLeg.localRotation = Quaternion.Euler(stride >= 0f ? stride * 16f : stride * 37f, 0f, 2f * moveAmount);
                leftKnee.localRotation = Quaternion.Euler(leftLift * 72f, 0f, 0f); rightKnee.localRotation = Quaternion.Euler(rightLift * 72f, 0f, 0f);
                leftAnkle.localRotation = rightAnkle.localRotation = Quaternion.identity;
                leftArm.localRotation = Quaternion.Euler(stride * 29f - moveAmount * 8f, 0f, -5f); rightArm.localRotation = Quaternion.Euler(-stride * 29f - moveAmount * 8f, 0f, 5f);
                leftElbow.localRotation = Quaternion.Euler(-20f - moveAmount * 23f, 0f, 0); rightElbow.localRotation = Quaternion.Euler(-20f - moveAmount * 23f, 0f, 0);
                torso.localRotation = Quaternion.Euler(torsoLean, -stride * 5f, bank - stride * 2f); torso.localPosition = new Vector3(0f, .86f + Mathf.Abs(stride) * .028f, 0f); figure.localPosition = new Vector3(0f, Mathf.Abs(stride) * .018f - (moving ? moveAmount * .04f : 0f), 0f);
                // Clearing feetReady makes the next run start with fresh foot positions rather
                // than stale ones.
                if (!moving)
                {
                    feetReady = false; leftPlanted = rightPlanted = false;
                }
                else
                {
                    // The left foot starts ahead of rest by 0.18 times moveAmount, so the stride
                    // opens offset.
                    if (!feetReady) { leftStanceSole = leftLastSole = RestSole(-1) + root.forward * (.18f * moveAmount); rightStanceSole = rightLastSole = RestSole(1); feetReady = true; }
                    UpdateFoot(true, moveAmount); UpdateFoot(false, moveAmount);
                }
                head.localRotation = Quaternion.identity;
                // The ball-carrying arm pose applies outside a throw, and the action branches
                // below can still replace it.
                if (p.HasBall && p.Action != PlayerAction.Throw) { leftArm.localRotation = Quaternion.Euler(-54f, -12f, -19f); rightArm.localRotation = Quaternion.Euler(-54f, 12f, 19f); leftElbow.localRotation = rightElbow.localRotation = Quaternion.Euler(-57f, 0f, 0f); }
                if (p.Action == PlayerAction.Throw)
                {
                    // Over the first 0.1 s of the throw the arm sweeps from -105 to 72 degrees of
                    // pitch while the torso twists through.
                    float reveal = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.ActionTime / .1f));
                    rightArm.localRotation = Quaternion.Euler(Mathf.Lerp(-105f, 72f, reveal), 0f, 12f); leftArm.localRotation = Quaternion.Euler(-38f, 0f, -20f); torso.localRotation = Quaternion.Euler(-9f + reveal * 19f, -22f + reveal * 40f, -12f);
                }
                else if (p.Action == PlayerAction.Slide || p.Action == PlayerAction.Strike)
                {
                    float extend = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.ActionTime / .09f));
                    float recover = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.Recovery / .11f));
                    // Tuck ramps in over 0.09 s of action time and out over the last 0.11 s of
                    // recovery. For example, ActionTime 0.2 and Recovery 0.05 give extend 1 and
                    // recover ≈0.43, so tuck ≈0.43.
                    float tuck = extend * recover;
                    figure.localPosition = new Vector3(0f, -.045f * tuck, .035f * tuck); torso.localRotation = Quaternion.Euler(32f * tuck, 0f, -9f * tuck); torso.localPosition = new Vector3(0f, .86f - .1f * tuck, .1f * tuck); leftArm.localRotation = Quaternion.Euler(-54f * tuck, 0f, -12f * tuck); rightArm.localRotation = Quaternion.Euler(-76f * tuck, 0f, 12f * tuck);
                    Vector3 leftSole = RestSole(-1) + root.forward * .19f * tuck, rightSole = RestSole(1) + root.forward * -.15f * tuck;
                    // The planted flags here come from SolveFoot rather than from the running foot
                    // update.
                    leftPlanted = SolveFoot(leftLeg, leftKnee, leftAnkle, leftSole, true); rightPlanted = SolveFoot(rightLeg, rightKnee, rightAnkle, rightSole, true);
                }
                else if (p.Action == PlayerAction.Dive)
                {
                    // Impact is the smaller of a 0.04 s ramp-in and a ramp-out over the last 0.08
                    // s of recovery, and it scales an 85-degree forward pitch.
                    float impact = Mathf.Min(Mathf.Clamp01(p.ActionTime / .04f), Mathf.Clamp01(p.Recovery / .08f));
                    figure.localRotation = Quaternion.Euler(85f * impact, 0f, 0f); figure.localPosition = new Vector3(0f, .24f * impact, 0f); torso.localRotation = Quaternion.identity;
                    leftLeg.localRotation = Quaternion.Euler(-8f, 0f, -7f); rightLeg.localRotation = Quaternion.Euler(12f, 0f, 7f); leftKnee.localRotation = rightKnee.localRotation = Quaternion.Euler(15f, 0f, 0f);
                    leftArm.localRotation = Quaternion.Euler(-165f, 0f, -8f); rightArm.localRotation = Quaternion.Euler(-165f, 0f, 8f); leftElbow.localRotation = rightElbow.localRotation = Quaternion.Euler(-10f, 0f, 0f);
                }
                else if (p.Action == PlayerAction.Jump)
                {
                    // The hop rises on a sine arc to 0.45 at ActionTime 1/6 s and is back to 0 by
                    // 1/3 s. It is added after root.position was set.
                    float jump = Mathf.Sin(Mathf.Clamp01(p.ActionTime * 3f) * Mathf.PI) * .45f; root.position += Vector3.up * jump;
                    leftArm.localRotation = Quaternion.Euler(-125f, 0f, -14f); rightArm.localRotation = Quaternion.Euler(-125f, 0f, 14f);
                }
                else if (p.Action == PlayerAction.Stunned || p.Action == PlayerAction.Injured)
                {
                    // Injured lies fully down. Stunned eases in over 0.14 s and eases out over the
                    // last 0.3 s of recovery, because SmoothStep clamps its input.
                    float weight = p.Action == PlayerAction.Injured ? 1f : Mathf.Min(Mathf.SmoothStep(0f, 1f, p.ActionTime / .14f), Mathf.SmoothStep(0f, 1f, p.Recovery / .3f));
                    figure.localRotation = Quaternion.Euler(-90f * weight, 0f, 0f); figure.localPosition = new Vector3(0f, .22f * weight, .65f * weight);
                    torso.localRotation = Quaternion.identity; torso.localPosition = new Vector3(0f, .86f, 0f); head.localRotation = Quaternion.identity; leftLeg.localRotation = Quaternion.Euler(-8f * weight, 0f, -7f * weight); rightLeg.localRotation = Quaternion.Euler(12f * weight, 0f, 7f * weight);
                    leftKnee.localRotation = rightKnee.localRotation = Quaternion.Euler(15f * weight, 0f, 0f); leftArm.localRotation = Quaternion.Euler(0f, 0f, -24f * weight); rightArm.localRotation = Quaternion.Euler(0f, 0f, 24f * weight); leftElbow.localRotation = rightElbow.localRotation = Quaternion.Euler(-12f, 0f, 0f);
                    // In the last 0.3 s of a stun, a get-up sequence replaces the lying pose as
                    // rise runs 0 to 1.
                    if (p.Action == PlayerAction.Stunned && p.Recovery < .3f)
                    {
                        float rise = Mathf.Clamp01(1f - p.Recovery / .3f);
                        // The catch phase spans rise 0.12 to 0.52, and the tuck spans 0.62 to 1.
                        float catchAmount = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((rise - .12f) / .4f)), tuck = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((rise - .62f) / .38f));
                        // Pitch ends at 0 at full rise (-90 + 38 + 52). The knees bend most
                        // mid-rise.
                        float pitch = -90f + 38f * catchAmount + 52f * tuck, kneeBend = 15f * (1f - rise) + 90f * Mathf.Sin(Mathf.PI * rise);
                        // For example, Recovery 0.15 gives rise 0.5, catch ≈0.99 and tuck 0, so
                        // pitch ≈-52 and knee bend = 7.5 + 90 = 97.5.
                        figure.localRotation = Quaternion.Euler(pitch, 0f, 0f); figure.localPosition = new Vector3(0f, .22f * (1f - rise), .65f * (1f - rise)); torso.localRotation = Quaternion.Euler(-18f * Mathf.Sin(Mathf.PI * rise), 0f, 0f);
                        leftLeg.localRotation = Quaternion.Euler(-8f * (1f - catchAmount), 0f, -7f * (1f - rise)); rightLeg.localRotation = Quaternion.Euler(12f * (1f - catchAmount), 0f, 7f * (1f - rise));
                        leftKnee.localRotation = rightKnee.localRotation = Quaternion.Euler(kneeBend, 0f, 0f); leftArm.localRotation = Quaternion.Euler(68f * catchAmount * (1f - tuck), 0f, -24f * (1f - rise)); rightArm.localRotation = Quaternion.Euler(68f * catchAmount * (1f - tuck), 0f, 24f * (1f - rise));
                        leftElbow.localRotation = rightElbow.localRotation = Quaternion.Euler(-12f - 18f * catchAmount * (1f - tuck) - 8f * tuck, 0f, 0f);
                    }
                    // Injured replaces the weighted pose above with a fixed flat pose with
                    // straight legs.
                    if (p.Action == PlayerAction.Injured) { figure.localRotation = Quaternion.Euler(-90f, 0f, 0f); figure.localPosition = new Vector3(0f, .22f, .65f); torso.localRotation = Quaternion.identity; torso.localPosition = new Vector3(0f, .86f, 0f); head.localRotation = Quaternion.identity; leftLeg.localRotation = rightLeg.localRotation = Quaternion.identity; leftKnee.localRotation = rightKnee.localRotation = Quaternion.identity; leftArm.localRotation = Quaternion.Euler(0f, 0f, -12f); rightArm.localRotation = Quaternion.Euler(0f, 0f, 12f); leftElbow.localRotation = rightElbow.localRotation = Quaternion.Euler(-12f, 0f, 0f); }
                }
                else if (moving && throwFollow > 0f && p.Recovery > 0f)
                {
                    // Follow-through blends fully at 0.1 s remaining and fades as throwFollow
                    // decays at the end of Update.
                    float amount = Mathf.Clamp01(throwFollow / .1f);
                    rightArm.localRotation = Quaternion.Slerp(rightArm.localRotation, Quaternion.Euler(72f, 0f, 12f), amount);
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(10f, 18f, -12f), amount);
                }
                // For run, throw, slide and strike, the upper body is eased toward the computed
                // pose. Other states snap to it, and so does the first frame.
                bool poseOwnsUpperBody = moving || throwing || p.Action == PlayerAction.Slide || p.Action == PlayerAction.Strike;
                if (!upperPoseReady || !poseOwnsUpperBody)
                {
                    leftShoulderPose = leftArm.localRotation; rightShoulderPose = rightArm.localRotation;
                    leftElbowPose = leftElbow.localRotation; rightElbowPose = rightElbow.localRotation;
                    torsoPose = torso.localRotation; torsoPositionPose = torso.localPosition;
                    upperPoseReady = true;
                }
                else if (dt > 0f)
                {
                    // The frame-rate-independent blend is 1 - e^(-32·dt); at dt = 1/60 that is
                    // about 0.41 per frame.
                    float blend = 1f - Mathf.Exp(-dt * 32f);
                    leftShoulderPose = Quaternion.Slerp(leftShoulderPose, leftArm.localRotation, blend);
                    rightShoulderPose = Quaternion.Slerp(rightShoulderPose, rightArm.localRotation, blend);
                    leftElbowPose = Quaternion.Slerp(leftElbowPose, leftElbow.localRotation, blend);
                    rightElbowPose = Quaternion.Slerp(rightElbowPose, rightElbow.localRotation, blend);
                    torsoPose = Quaternion.Slerp(torsoPose, torso.localRotation, blend);
                    torsoPositionPose = Vector3.Lerp(torsoPositionPose, torso.localPosition, blend);
                }
                // The stored pose is written back over the raw computed joints, so the easing is
                // what is shown.
                leftArm.localRotation = leftShoulderPose; rightArm.localRotation = rightShoulderPose;
                leftElbow.localRotation = leftElbowPose; rightElbow.localRotation = rightElbowPose;
                torso.localRotation = torsoPose; torso.localPosition = torsoPositionPose;
                // throwFollow counts down in real time, so follow-through lasts at most 0.1 s
                // after a throw.
                if (!throwing && dt > 0f) throwFollow = Mathf.Max(0f, throwFollow - dt);
                footprint.localScale = new Vector3(.48f, .01f, .48f);
                // The meshy renderer receives every joint after all overrides and smoothing have
                // been applied.
                if (meshy != null && meshy.Ready) meshy.UpdatePose(p, position, dt, figure, torso, leftArm, leftElbow, rightArm, rightElbow, leftLeg, leftKnee, leftAnkle, rightLeg, rightKnee, rightAnkle);
            }
        }

        /// <summary>
        /// Single pooled particle: it is flung from a point, falls under gravity and hides itself
        /// when its life ends.
        /// </summary>
        private sealed class Burst
        {
            readonly GameObject obj; readonly Renderer renderer; Vector3 velocity; float life;
            public bool Active => life > 0f;
            public Burst(GameObject obj) { this.obj = obj; renderer = obj.GetComponent<Renderer>(); obj.SetActive(false); }
            /// <summary>
            /// The direction is random, but the upward part is forced to at least 0.5, so particles
            /// always rise first. Life is 0.28–0.62 s, and faster launches use a larger scale.
            /// </summary>
            public void Launch(Vector3 position, Material material, float speed) { obj.SetActive(true); obj.transform.position = position; renderer.sharedMaterial = material; velocity = Random.onUnitSphere * speed; velocity.y = Mathf.Abs(velocity.y) + .5f; life = Random.Range(.28f, .62f); obj.transform.localScale = Vector3.one * (speed > 2f ? .11f : .075f); }
            /// <summary>
            /// Gravity is 5 units/s², and the object deactivates on the frame its life reaches
            /// zero.
            /// </summary>
            public void Update(float dt) { if (life <= 0f) return; life -= dt; velocity += Vector3.down * (5f * dt); obj.transform.position += velocity * dt; if (life <= 0f) obj.SetActive(false); }
        }
    }
}
