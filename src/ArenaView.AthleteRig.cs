/*
 * Builds a procedural armored athlete out of primitive pieces and moves its legs with
 * foot-planting inverse kinematics. Rebuild clears the figure's children and scales the figure by
 * the character's silhouette. It then assembles hips, torso, helmet and four limbs through Limb,
 * which stores the elbow, knee and ankle transforms that the leg solver later moves. ResetMotion
 * clears the gait state and heading and sets motionReady, which Rebuild had cleared. UpdateFoot
 * turns the stride phase into a stance or swing target for one foot, SolveFoot bends hip, knee and
 * ankle toward it, and per-side fields carry each foot's lock, last sole and planted flag between
 * calls.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace RalbeLor
{
    public sealed partial class ArenaView : MonoBehaviour
    {
        private sealed partial class Athlete
        {
            private void Rebuild(int id)
            {
                // Cleared so the half-built rig is not treated as ready for motion; of the code
                // here, only ResetMotion sets it back to true.
                motionReady = false;

                // Children are walked from last to first and each is deactivated at once. Destroy
                // only takes effect at the end of the frame, so without this the old parts would
                // render alongside the new ones for that frame.
                for (int i = figure.childCount - 1; i >= 0; i--)
                {
                    figure.GetChild(i).gameObject.SetActive(false);
                    Destroy(figure.GetChild(i).gameObject);
                }
                characterId = id;
                CharacterProfile profile = CharacterRoster.Get(id);
                int silhouette = profile.Silhouette;
                int variant = profile.Variant;
                // Width and depth scale by silhouette, and height scales separately. Silhouette 2
                // gives 1.22 wide by 0.96 tall, a broad squat body, while 5 gives 0.84 by 1.0.
                // Silhouettes not listed fall back to 0.98 wide and 1.0 tall.
                float scale = silhouette == 2 ? 1.22f :
                              silhouette == 6 ? 1.1f :
                              silhouette == 3 ? 1.13f :
                              silhouette == 0 ? 0.87f :
                              silhouette == 5 ? 0.84f : 0.98f;
                float heightScale = silhouette == 1 || silhouette == 7 ? 1.07f :
                              silhouette == 2 ? 0.96f : 1f;
                figure.localScale = new Vector3(scale, heightScale, scale);
                // Trim follows the variant and teamLight follows the team, so a variant keeps the
                // same accents on either team except for the team-lit parts.
                Material trim = view.personalAccent[variant];
                Material teamLight = view.teamLight[Team];

                view.Sphere("Hip socket", figure, new Vector3(0f, 0.66f, 0f), new Vector3(0.34f, 0.19f, 0.24f), view.dark);
                view.Armor("Floating pelvic shell", figure, new Vector3(0f, 0.655f, 0.08f), new Vector3(0.33f, 0.15f, 0.23f), view.athleteSteel);
                // side takes only the values -1 and 1, mirroring each piece across the x axis; the
                // same loop recurs throughout the rig.
                for (int side = -1; side <= 1; side += 2)
                    view.Armor("Hip blade", figure, new Vector3(side * 0.18f, 0.64f, 0.02f), new Vector3(0.13f, 0.13f, 0.24f), trim);

                // Kept in a field and used as the parent of the helmet and shoulder joints, so
                // moving the torso carries the whole upper body.
                torso = view.Group("Spine and torso", figure);
                torso.localPosition = new Vector3(0f, 0.86f, 0f);
                view.Sphere("Carbon waist", torso, new Vector3(0f, -0.06f, 0f), new Vector3(0.28f, 0.3f, 0.22f), view.dark);
                view.Armor("Rib cage", torso, new Vector3(0f, 0.18f, 0f),
                    new Vector3(silhouette == 2 || silhouette == 6 ? 0.52f : 0.43f, 0.39f, 0.31f), view.teamBody[Team]);
                view.Armor("Lower overlapping sternum", torso, new Vector3(0f, 0.055f, 0.16f), new Vector3(0.24f, 0.13f, 0.12f), view.athleteSteel);
                for (int side = -1; side <= 1; side += 2)
                {
                    view.Armor("Swept pectoral plate", torso, new Vector3(side * 0.118f, 0.23f, 0.15f),
                        new Vector3(0.235f, 0.25f, 0.12f), view.athleteSteel).localRotation =
                        Quaternion.Euler(-8f, side * 13f, -side * 12f);
                    view.Armor("Chest edge", torso, new Vector3(side * 0.13f, 0.31f, 0.242f),
                        new Vector3(0.16f, 0.027f, 0.03f), view.brightSteel);
                    view.Armor("Abdominal overlapping scale", torso, new Vector3(side * 0.093f, -0.02f, 0.14f),
                        new Vector3(0.15f, 0.09f, 0.09f), variant % 2 == 0 ? trim : view.athleteSteel);
                }
                view.Armor("Central keel", torso, new Vector3(0f, 0.2f, 0.257f), new Vector3(0.048f, 0.21f, 0.055f), view.brightSteel);
                view.Armor("Team identity spine", torso, new Vector3(0f, 0.2f, 0.289f), new Vector3(0.022f, 0.14f, 0.02f), teamLight);
                view.Sphere("Flexible neck seal", torso, new Vector3(0f, 0.45f, 0f), new Vector3(0.15f, 0.13f, 0.15f), view.deep);

                // Broad silhouettes 2, 3 and 6 get a back pack and a team-lit back signal.
                if (silhouette == 2 || silhouette == 3 || silhouette == 6)
                {
                    view.Armor("Segmented back power pack", torso, new Vector3(0f, 0.15f, -0.2f), new Vector3(0.31f, 0.29f, 0.15f), view.athleteSteel);
                    view.Armor("Back signal", torso, new Vector3(0f, 0.16f, -0.294f), new Vector3(0.13f, 0.15f, 0.03f), teamLight);
                }

                if (silhouette == 4)
                    view.Armor("Inherited asymmetric cuirass", torso, new Vector3(-0.16f, 0.27f, 0.17f), new Vector3(0.29f, 0.32f, 0.15f), trim).localRotation = Quaternion.Euler(0f, -15f, -16f);
                if (silhouette == 7)
                    for (int side = -1; side <= 1; side += 2)
                        view.Armor("Aerial back fin", torso, new Vector3(side * 0.21f, 0.2f, -0.16f), new Vector3(0.09f, 0.33f, 0.09f), trim).localRotation = Quaternion.Euler(-15f, 0f, side * 25f);

                // Kept in a field and parented to the torso, so the helmet follows any torso pose.
                head = view.Group("Profile helmet", torso);
                head.localPosition = new Vector3(0f, 0.53f, 0.015f);
                view.Armor("Streamlined helmet shell", head, new Vector3(0f, 0f, -0.015f),
                    new Vector3(silhouette == 3 ? 0.33f : 0.29f, 0.3f, 0.31f), view.athleteSteel);
                view.Armor("Brow ridge", head, new Vector3(0f, 0.107f, 0.15f), new Vector3(0.285f, 0.06f, 0.095f), view.brightSteel);
                view.Armor("Dark faceplate", head, new Vector3(0f, -0.015f, 0.15f), new Vector3(0.26f, 0.15f, 0.08f), view.glass);
                view.Armor("Luminous visor", head, new Vector3(0f, 0.027f, 0.207f), new Vector3(0.225f, 0.018f, 0.02f), teamLight);
                view.Armor("Respirator point", head, new Vector3(0f, -0.095f, 0.182f), new Vector3(0.1f, 0.08f, 0.06f), view.athleteTrim);
                for (int side = -1; side <= 1; side += 2)
                {
                    view.Armor("Swept cheek", head, new Vector3(side * 0.128f, -0.077f, 0.092f), new Vector3(0.09f, 0.12f, 0.13f), trim);
                    view.Armor("Temple acoustic disk", head, new Vector3(side * 0.167f, 0.02f, -0.025f), new Vector3(0.052f, 0.095f, 0.095f), view.dark);
                }

                // Exactly one crest style is chosen per silhouette; silhouettes not named in the
                // earlier branches get the offset crown blade.
                if (silhouette == 0 || silhouette == 5)
                    view.Armor("Racing crest", head, new Vector3(0f, 0.185f, -0.035f), new Vector3(0.075f, 0.16f, 0.19f), trim).localRotation = Quaternion.Euler(-20f, 0f, 0f);
                else if (silhouette == 1 || silhouette == 7)
                    for (int side = -1; side <= 1; side += 2)
                        view.Armor("Lateral range fin", head, new Vector3(side * 0.19f, 0.13f, -0.06f), new Vector3(0.045f, 0.17f, 0.11f), trim).localRotation = Quaternion.Euler(0f, 0f, -side * 28f);
                else if (silhouette == 2 || silhouette == 3)
                    view.Armor("Protective helmet crown", head, new Vector3(0f, 0.16f, -0.025f), new Vector3(0.34f, 0.1f, 0.3f), trim);
                else
                    view.Armor("Offset crown blade", head, new Vector3(-0.095f, 0.17f, -0.03f), new Vector3(0.09f, 0.12f, 0.23f), trim);

                // Variants 0 to 5 each add one helmet feature; any other variant adds none here.
                switch (variant)
                {
                    case 0:
                        view.Armor("Double forehead slash", head, new Vector3(-0.07f, 0.14f, 0.165f), new Vector3(0.035f, 0.07f, 0.025f), trim);
                        view.Armor("Double forehead slash", head, new Vector3(0.07f, 0.14f, 0.165f), new Vector3(0.035f, 0.07f, 0.025f), trim);
                        break;
                    case 1:
                        view.Armor("Full lower jaw", head, new Vector3(0f, -0.128f, 0.14f), new Vector3(0.22f, 0.055f, 0.09f), trim);
                        break;
                    case 2:
                        view.Armor("Offset temple vane", head, new Vector3(0.19f, 0.08f, -0.12f), new Vector3(0.065f, 0.16f, 0.15f), trim);
                        break;
                    case 3:
                        view.Armor("Split crown", head, new Vector3(-0.075f, 0.207f, -0.04f), new Vector3(0.07f, 0.07f, 0.22f), trim);
                        view.Armor("Split crown", head, new Vector3(0.075f, 0.207f, -0.04f), new Vector3(0.07f, 0.07f, 0.22f), trim);
                        break;
                    case 4:
                        view.Armor("Single brow shield", head, new Vector3(0f, 0.137f, 0.15f), new Vector3(0.31f, 0.065f, 0.11f), trim);
                        break;
                    case 5:
                        view.Armor("Long rear helmet spine", head, new Vector3(0f, 0.157f, -0.16f), new Vector3(0.1f, 0.085f, 0.23f), trim);
                        break;
                }

                if (variant == 2 || variant == 5)
                    view.Armor("Personal chest badge", torso, new Vector3(0.16f, 0.23f, 0.259f), new Vector3(0.065f, 0.095f, 0.018f), trim);

                // The torso must already exist because the arm joints parent to it. Each call also
                // fills the elbow, or the knee and ankle, fields for its side.
                leftArm = Limb(-1, true, silhouette, variant, trim, teamLight);
                rightArm = Limb(1, true, silhouette, variant, trim, teamLight);
                leftLeg = Limb(-1, false, silhouette, variant, trim, teamLight);
                rightLeg = Limb(1, false, silhouette, variant, trim, teamLight);

                // The external model is created at most once per athlete, and only for a match
                // actor when a catalog exists; later rebuilds just switch its character.
                if (meshy == null && view.meshyCatalog != null && matchActor)
                    meshy = MeshyMatchAthlete.Create(root, Team, view.meshyCatalog);
                if (meshy != null) meshy.SetCharacter(id);
                // Once the model is ready, every renderer under the figure, including those on
                // inactive objects, is disabled. The procedural rig keeps its transforms but is
                // not drawn. This check runs only when Rebuild is called.
                if (meshy != null && meshy.Ready)
                    foreach (Renderer renderer in figure.GetComponentsInChildren<Renderer>(true))
                        renderer.enabled = false;
            }
            /// <summary>
            /// Builds one arm or leg under a new joint and returns that joint, with sign -1 for
            /// left and 1 for right. The leg nests hip, knee at -0.3 and ankle at a further -0.3,
            /// the two 0.3 bone lengths that SolveFoot assumes.
            /// </summary>
            private Transform Limb(int sign, bool arm, int silhouette, int variant, Material accent, Material teamLight)
            {
                Transform joint = view.Group(arm ? "Shoulder joint" : "Hip joint", arm ? torso : figure);
                // Arms attach at the torso's shoulders. Legs attach to the figure 0.145 to each
                // side, the same x offset that RestSole uses.
                joint.localPosition = arm ? new Vector3(sign * 0.305f, 0.31f, 0f) : new Vector3(sign * 0.145f, 0.6f, 0f);
                if (arm)
                {
                    view.Sphere("Shoulder articulation", joint, Vector3.zero, new Vector3(0.17f, 0.18f, 0.18f), view.dark);
                    // Heavy silhouettes 2 and 3 get 0.25 pauldrons and silhouette 5 gets slim
                    // 0.135 ones; the inset below scales with this size.
                    float pauldronSize = silhouette == 2 || silhouette == 3 ? 0.25f :
                                         silhouette == 5 ? 0.135f : 0.18f;
                    view.Armor("Layered pauldron", joint, new Vector3(sign * 0.06f, 0.02f, 0.012f),
                        new Vector3(pauldronSize, silhouette == 2 ? 0.2f : 0.14f, 0.28f), view.teamBody[Team]).localRotation = Quaternion.Euler(0f, 0f, sign * 16f);
                    view.Armor("Personal pauldron inset", joint, new Vector3(sign * 0.12f, 0.063f, 0.12f), new Vector3(pauldronSize * 0.62f, 0.045f, 0.12f), accent);
                    if (silhouette == 2 || silhouette == 3 || silhouette == 6)
                        view.Armor("Outer impact shield", joint, new Vector3(sign * 0.18f, -0.035f, 0.03f), new Vector3(0.1f, 0.19f, 0.24f), silhouette == 3 ? teamLight : view.athleteTrim);
                    // Only the left shoulder of silhouette 4 gets the trophy, matching its
                    // asymmetric cuirass.
                    if (silhouette == 4 && sign < 0)
                        view.Armor("Veteran shoulder trophy", joint, new Vector3(-0.17f, 0.09f, -0.08f), new Vector3(0.11f, 0.19f, 0.17f), accent);
                    view.Armor("Upper arm muscle", joint, new Vector3(sign * 0.035f, -0.16f, 0f), new Vector3(0.15f, 0.25f, 0.17f), view.dark);
                    view.Armor("Bicep shell", joint, new Vector3(sign * 0.035f, -0.15f, 0.09f), new Vector3(0.13f, 0.19f, 0.08f), view.athleteSteel);
                    Transform elbow = view.Group("Elbow articulation", joint);
                    elbow.localPosition = new Vector3(sign * 0.04f, -0.29f, 0f);
                    view.Sphere("Elbow seal", elbow, Vector3.zero, Vector3.one * 0.12f, view.dark);
                    view.Armor("Tapered forearm vambrace", elbow, new Vector3(0f, -0.09f, 0.035f), new Vector3(silhouette == 1 ? 0.19f : 0.15f, 0.23f, 0.19f), view.athleteSteel);
                    view.Armor("Forearm vein", elbow, new Vector3(0f, -0.075f, 0.137f), new Vector3(0.035f, 0.15f, 0.025f), teamLight);
                    if (silhouette == 1 || silhouette == 5)
                        view.Armor("Throwing wrist blade", elbow, new Vector3(sign * 0.11f, -0.16f, 0.04f), new Vector3(0.06f, 0.19f, 0.09f), accent);
                    view.Armor("Five-finger gauntlet", elbow, new Vector3(0f, -0.23f, 0.07f), new Vector3(0.15f, 0.12f, 0.19f), view.athleteTrim);
                    // The elbow is stored per side for posing code outside this method.
                    if (sign < 0) leftElbow = elbow; else rightElbow = elbow;
                }
                else
                {
                    view.Armor("Thigh muscle", joint, new Vector3(0f, -0.12f, 0f), new Vector3(0.18f, 0.32f, 0.22f), view.dark);
                    view.Armor("Long cuisse", joint, new Vector3(0f, -0.1f, 0.1f), new Vector3(silhouette == 2 ? 0.22f : 0.17f, 0.31f, 0.1f), view.athleteSteel);
                    view.Armor("Cuisse contour", joint, new Vector3(0f, -0.11f, 0.18f), new Vector3(0.045f, 0.21f, 0.023f), variant % 2 == 0 ? accent : view.brightSteel);
                    Transform knee = view.Group("Knee articulation", joint);
                    knee.localPosition = new Vector3(0f, -0.3f, 0f);
                    view.Sphere("Knee seal", knee, Vector3.zero, Vector3.one * 0.13f, view.dark);
                    view.Armor("Floating knee shield", knee, new Vector3(0f, -0.025f, 0.095f), new Vector3(0.18f, 0.13f, 0.14f), view.brightSteel);
                    view.Armor("Tapered calf", knee, new Vector3(0f, -0.14f, 0.005f), new Vector3(0.14f, 0.27f, 0.17f), view.dark);
                    view.Armor("Overlapping greave", knee, new Vector3(0f, -0.14f, 0.1f), new Vector3(0.14f, 0.25f, 0.09f), view.athleteSteel);
                    view.Armor("Greave keel", knee, new Vector3(0f, -0.15f, 0.16f), new Vector3(0.038f, 0.16f, 0.02f), accent);
                    Transform ankle = view.Group("Ankle articulation", knee);
                    ankle.localPosition = new Vector3(0f, -0.3f, 0f);
                    view.Armor("Grounded boot", ankle, new Vector3(0f, 0.025f, 0.105f), new Vector3(0.19f, 0.11f, 0.28f), view.athleteTrim);
                    view.Armor("Toe cap", ankle, new Vector3(0f, 0.03f, 0.23f), new Vector3(0.19f, 0.065f, 0.12f), view.athleteSteel);
                    if (sign < 0) { leftKnee = knee; leftAnkle = ankle; }
                    else { rightKnee = knee; rightAnkle = ankle; }
                }
                return joint;
            }
            /// <summary>
            /// Zeroes the gait accumulators and flags so the next foot update starts fresh. With
            /// wasStance false, each foot's first stance locks to its last recorded sole.
            /// </summary>
            public void ResetMotion(Vector2 position, Vector2 facing)
            {
                lastPosition = position;
                stridePhase = motionSpeed = previousSpeed = torsoLean = bank = throwFollow = 0f;
                wasThrow = false;
                upperPoseReady = false;
                feetReady = false;
                leftWasStance = false;
                rightWasStance = false;
                leftPlanted = false;
                rightPlanted = false;
                // Heading is in degrees measured from +y toward +x: facing (1,0) gives 90 and
                // (0,1) gives 0. A facing shorter than about 0.14 counts as having no direction
                // and gives 0.
                if (facing.sqrMagnitude > 0.02f)
                    heading = Mathf.Atan2(facing.x, facing.y) * Mathf.Rad2Deg;
                else
                    heading = 0f;
                motionReady = true;
                if (meshy != null) meshy.ResetMotion();
            }
            /// <summary>
            /// Neutral sole point under each hip, 0.105 forward like the boot, converted to world
            /// space and dropped to the floor height.
            /// </summary>
            private Vector3 RestSole(int sign)
            {
                Vector3 sole = figure.TransformPoint(new Vector3(sign * 0.145f, 0f, 0.105f));
                sole.y = FloorY;
                return sole;
            }
            // Two-bone inverse kinematics. SoleOffset measures from the ankle joint, not the foot.
            private bool SolveFoot(Transform hip, Transform knee, Transform ankle, Vector3 sole, bool stance)
            {
                // The target is shifted back by the sole offset, converted to a world vector, so
                // the solver aims the ankle joint and the sole lands on the target. The result is
                // in figure-local space, the same space as hip.localPosition.
                Vector3 soleLocal = figure.InverseTransformPoint(sole - figure.TransformVector(SoleOffset));
                Vector3 start = hip.localPosition;
                Vector3 toTarget = soleLocal - start;
                float rawDistance = toTarget.magnitude;
                // Thigh and shin are 0.3 each, so reach is clamped just under their 0.6 sum to
                // avoid a fully straight leg, and above 0.04 to avoid a collapsed one. reached
                // records whether clamping was needed.
                bool reached = rawDistance <= 0.595f && rawDistance >= 0.04f;
                // A near-zero offset has no direction, so the leg falls back to pointing straight
                // down.
                Vector3 direction = rawDistance > 0.001f ? toTarget / rawDistance : Vector3.down;
                float distance = Mathf.Clamp(rawDistance, 0.04f, 0.595f);
                soleLocal = start + direction * distance;
                // The bend direction is forward with its component along the leg removed, so knees
                // bend forward. When the leg points straight forward or back, that leaves nothing,
                // and right is used instead.
                Vector3 pole = Vector3.forward - direction * Vector3.Dot(Vector3.forward, direction);
                if (pole.sqrMagnitude < 0.0001f) pole = Vector3.right;
                pole.Normalize();
                // The knee sits at the midpoint plus the triangle height sqrt(0.3² - (d/2)²). For
                // d = 0.5 that is sqrt(0.0275), about 0.166 toward the pole; at d = 0.595 it is
                // about 0.039.
                Vector3 kneeTarget = start + direction * (distance * 0.5f) + pole * Mathf.Sqrt(0.09f - distance * distance * 0.25f);
                // The hip turns its rest direction, down, onto the thigh. Because the knee rests
                // 0.3 straight down from the hip, this places the knee on kneeTarget.
                hip.localRotation = Quaternion.FromToRotation(Vector3.down, (kneeTarget - start).normalized);
                // The shin direction is brought into the hip's frame first, because the knee's
                // local rotation is relative to the hip.
                knee.localRotation = Quaternion.FromToRotation(Vector3.down,
                    Quaternion.Inverse(hip.localRotation) * (soleLocal - kneeTarget).normalized);
                // Undoing both parent rotations keeps the boot level and aligned with the figure,
                // however the leg bends.
                ankle.localRotation = Quaternion.Inverse(hip.localRotation * knee.localRotation);
                // A foot counts as planted only in stance, within reach, and with its actual sole
                // within 0.015 of the floor.
                return stance && reached && Mathf.Abs(ankle.TransformPoint(SoleOffset).y - FloorY) < 0.015f;
            }
            /// <summary>
            /// Drives one foot for the current frame from stridePhase and run. A run value under
            /// 0.12 holds both feet in stance.
            /// </summary>
            private void UpdateFoot(bool left, float run)
            {
                // Phase is the stride angle as a fraction from 0 to 1, with the right foot half a
                // cycle behind so the feet alternate. The first 0.32 of each foot's cycle is
                // stance.
                float phase = Mathf.Repeat(stridePhase / (Mathf.PI * 2f) + (left ? 0f : 0.5f), 1f);
                bool stance = run < 0.12f || phase < 0.32f;
                int sign = left ? -1 : 1;
                Vector3 restSole = RestSole(sign);
                Vector3 stanceSole = left ? leftStanceSole : rightStanceSole;
                Vector3 lastSole = left ? leftLastSole : rightLastSole;
                bool wasStance = left ? leftWasStance : rightWasStance;
                Vector3 soleTarget;

                if (stance)
                {
                    // On entering stance the foot is locked where it last actually was, dropped to
                    // the floor, and then held there while the body moves over it.
                    if (!wasStance)
                    {
                        stanceSole = lastSole;
                        stanceSole.y = FloorY;
                    }
                    soleTarget = stanceSole;
                }
                else
                {
                    // Rescales phase 0.32 to 1 into 0 to 1; for example, phase 0.66 gives 0.5.
                    float swingTime = (phase - 0.32f) / 0.68f;
                    // Swing always advances forward, independent of shuffle or retreat velocity.
                    float travel = Mathf.SmoothStep(-0.18f, 0.18f, swingTime);
                    // At swing time 0.5 the travel is zero, so the target is the rest sole. Lift
                    // peaks there at 0.12 times run and is zero at both ends, so lift-off and
                    // landing meet the floor.
                    soleTarget = restSole + root.forward * travel;
                    soleTarget.y = FloorY + Mathf.Sin(swingTime * Mathf.PI) * 0.12f * run;
                }

                Transform leg = left ? leftLeg : rightLeg;
                Transform knee = left ? leftKnee : rightKnee;
                Transform ankle = left ? leftAnkle : rightAnkle;
                bool planted = SolveFoot(leg, knee, ankle, soleTarget, stance);
                Vector3 actualSole = ankle.TransformPoint(SoleOffset);
                // If the locked point could not be held, the lock moves to where the foot actually
                // ended up. The foot then slides along with the body instead of straining toward
                // an unreachable point.
                if (stance && !planted)
                {
                    stanceSole = actualSole;
                    stanceSole.y = FloorY;
                }
                // Results go back into the per-side fields, which carry the lock, the last sole
                // and the stance state into the next call.
                if (left)
                {
                    leftStanceSole = stanceSole;
                    leftLastSole = actualSole;
                    leftWasStance = stance;
                    leftPlanted = planted;
                }
                else
                {
                    rightStanceSole = stanceSole;
                    rightLastSole = actualSole;
                    rightWasStance = stance;
                    rightPlanted = planted;
                }
            }
        }

    }
}
