/*
 * Declares the serializable data holders that the QA runs inside the partial GameApp component
 * fill in and record: per-scenario reports with pass and fail counts, sample lists, check lists
 * and capture names. The [Serializable] attribute and public fields let Unity's serializer write
 * them whole. Nested report types own their child lists and arrays, which are created by field
 * initializers, so a fresh report can be appended to without null checks. A few structs carry
 * geometry: PalmTriangle caches a triangle's bounds, and BootVertex reduces a skinned vertex's
 * four bone weights to the single strongest bone before copying into a MeshyFootExtremum.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// One snapshot of a handoff run, taken at a numbered step. The current and previous owner,
        /// active index and carrier action sit side by side, so a change is visible within a single
        /// sample. The rendered, raw, camera and screen positions are stored together so their
        /// error fields can be read against the values they came from.
        /// </summary>
        [Serializable] private sealed class HandoffSample { public int step, owner, previousOwner, active, previousActive, carrierAction, previousCarrierAction, receiverAction; public Vector2 receiverPosition; public float receiverActionTime, receiverRecovery; public bool jumpPressed; public Vector3 rendered, raw, cameraPosition, selectionPosition, ballScreen; public Quaternion cameraRotation; public bool high; public Vector2 simulation, velocity; public float height, jumpMeters, rawError, screenJump, locatorError, selectionError, pausedDrift, renderAlpha; public string aa; }
        [Serializable] private sealed class BallMotionReport { public int passed, failed; public float maximumTailLength; public bool complete, nativeInputTested; }
        /// <summary>
        /// The entries list and the failures count are separate fields, so any code that adds a
        /// failing entry must also raise the count itself.
        /// </summary>
        [Serializable] private sealed class ReadabilityReport { public List<ReadabilityEntry> entries = new List<ReadabilityEntry>(); public bool priorCue, complete, nativeInputTested; public int failures; }
        [Serializable] private sealed class ReadabilityEntry { public string state, aa; public int sample, ballOwner, shellMipCount; public float age, sphereDiameter, projectedDiameterPixels, locatorCenterErrorPixels, pausedMovement, ballHandDistance; public bool locatorVisible, selectionVisible; public Vector3 ballPosition, ballScreen, selectionScreen, cameraPosition; public Quaternion cameraRotation; }
        /// <summary>
        /// The saved fields sit beside the live round and coins values, so one report holds both
        /// the written save and the state read back when reload is set.
        /// </summary>
        [Serializable] private sealed class CareerQaReport { public int passed, failed, savedRound, savedCoins, savedSpeed, savedThrow, savedImpact, round, coins, scoreBlue, scoreAmber, matchCoins; public bool reload, matchCaptured, written, nativeInputTested; }
        /// <summary>
        /// Steps, checks and captures are created empty by their initializers, so a run that fails
        /// early still serializes empty lists rather than null.
        /// </summary>
        [Serializable] private sealed class CareerNavigationReport { public int passed, failed, stage, testCoins, finalCoins; public string careerPath, failure; public bool written, completed, ownerIsExclusive, nativeInputTested; public bool saveMatches; public List<CareerNavigationStep> steps = new List<CareerNavigationStep>(); public List<CareerNavigationCheck> checks = new List<CareerNavigationCheck>(); public List<string> captures = new List<string>(); }
        [Serializable] private sealed class CareerNavigationStep { public string stage, input, before, after; }
        [Serializable] private sealed class CareerNavigationCheck { public string name; public bool passed; }
        /// <summary>
        /// The initial and final wallet and save hash fields bracket the run. The summary sizes are
        /// kept both as actual and preferred values, together with the canvas size they were
        /// measured against.
        /// </summary>
        [Serializable] private sealed class ClubTacticsReport { public int passed, failed, stage, ticks, width, height, initialWallet, finalWallet; public float seconds, summaryWidth, summaryHeight, summaryPreferredWidth, summaryPreferredHeight, summaryCanvasWidth, summaryCanvasHeight; public bool written, completed; public string careerPath, initialSaveHash, finalSaveHash; public List<int> apiClubOverrides = new List<int>(); public List<string> captures = new List<string>(); public List<ClubTacticsCheckResult> checks = new List<ClubTacticsCheckResult>(); public List<ClubTacticsSample> samples = new List<ClubTacticsSample>(); public List<ClubTacticsState> states = new List<ClubTacticsState>(); }
        [Serializable] private sealed class ClubTacticsCheckResult { public string name; public bool passed; }
        /// <summary>
        /// One tick of a tactics run for a club. The measured amber secondary velocity is stored
        /// next to an expected magnitude and direction for comparison.
        /// </summary>
        [Serializable] private sealed class ClubTacticsSample { public string tacticName; public int club, tick, blueTactic, amberTactic; public float blueMagnitude, amberMagnitude, amberExpectedMagnitude, remaining; public Vector2 blueSecondaryVelocity, amberSecondaryVelocity, amberExpectedDirection; }
        [Serializable] private sealed class ClubTacticsState { public string name, phase; public int stage, tick, screenWidth, screenHeight, club, clubTactic0, clubTactic1, careerRound, coins; public Vector2 blueSecondaryVelocity, amberSecondaryVelocity, amberExpectedDirection; public bool practice, paused; }
        [Serializable] private sealed class ContactSkillsReport { public List<ContactSkillCase> cases = new List<ContactSkillCase>(); public bool complete, passed; public int failures, profileChecks, profileCaptures; }
        /// <summary>
        /// Each contact case owns its own sample list, created empty, so samples from different
        /// cases never share storage.
        /// </summary>
        [Serializable] private sealed class ContactSkillCase { public int team, attacker, target, profile, hits, ownerAtContact; public float damage, healthAtContact; public bool expectedDrop, captured; public List<ContactSkillSample> samples = new List<ContactSkillSample>(); }
        [Serializable] private sealed class ContactSkillSample { public int tick, owner; public string action; public float health; public Vector2 ball, target; }
        /// <summary>
        /// The limits list starts with two fixed statements, so every report carries them unless
        /// other code removes them. The stages, sound cases and hints lists start empty.
        /// </summary>
        [Serializable] private sealed class ControlConsistencyReport { public bool written, completed, nativeInputTested; public int passed, failed; public List<string> stages = new List<string>(), limits = new List<string> { "Synthetic audio events verify mapping; they are not real match events.", "Native controller input was not tested." }, soundCases = new List<string>(), hints = new List<string>(); }
        [Serializable] private sealed class FieldReviewReport { public int passed, failed; public float width, length; public bool written, nativeInputTested; }
        [Serializable] private sealed class HelpGuideReport { public int passed, failed, stage; public float preferredHeight, buttonGap; public bool nativeInputTested; }
        [Serializable] private sealed class HudMessageReport { public List<HudMessageSample> samples = new List<HudMessageSample>(); }
        [Serializable] private sealed class HudMessageSample { public float seconds, remaining, textAlpha, backdropAlpha, requiredWidth, width, height, scale, left, bottom, right, top; public string text; public bool hudActive, inputBlocked; }
        [Serializable] private sealed class KeeperShotsReport { public List<KeeperShotCase> cases = new List<KeeperShotCase>(); public bool complete, nativeInputTested; public int failures; }
        /// <summary>
        /// A keeper shot case records the initial carrier and keeper positions and separate event
        /// and sample lists. The captured flags mark which moments of the shot were reached.
        /// </summary>
        [Serializable] private sealed class KeeperShotCase { public int index, carrierId, carrierTeam, keeperId, keeperTeam, keeperProfile, keeperSource, initialActive, throws, keeperCatches, goals; public bool keeperIsKeeper, releaseCaptured, diveCaptured, catchCaptured, recoveryCaptured, highRelease; public Vector2 initialCarrier, initialKeeper; public List<KeeperShotEvent> events = new List<KeeperShotEvent>(); public List<KeeperShotSample> samples = new List<KeeperShotSample>(); }
        [Serializable] private sealed class KeeperShotEvent { public int step, team, owner; public string kind; public Vector2 position; }
        /// <summary>
        /// The rendered ball position sits beside the keeper catch target and the distance between
        /// them, with camera pose and field of view, so a frame can be rebuilt from one sample.
        /// </summary>
        [Serializable] private sealed class KeeperShotSample { public int step, owner, active; public string phase, carrierAction, keeperAction, aa, renderedBallSource; public Vector2 carrierPosition, carrierVelocity, keeperPosition, keeperVelocity, ballPosition, ballVelocity; public float carrierRecovery, keeperRecovery, ballHeight; public Vector3 renderedBall, keeperCatchTarget, cameraPosition; public float renderedToKeeperCatch, renderedStep, fieldOfView; public Vector3 ballViewport; public bool high; public Quaternion cameraRotation; }
        [Serializable] private sealed class LeagueOverviewState { public string name, leagueSummary, roundSummary; public string[] fixtureRows, fixtureResultLabels; }
        [Serializable] private sealed class LeagueOverviewReport { public List<LeagueOverviewState> states = new List<LeagueOverviewState>(); public int passed, failed, stage, coins, season, round; public bool written, nativeInputTested; }
        [Serializable] private sealed class LeagueTrainingReport { public int passed, failed, season, coins; public bool written, reload, nativeInputTested; }
        /// <summary>
        /// The final state starts null and is set only when a run assigns it, while the three state
        /// lists start empty. Phase transitions, samples and captures all reuse the MatchCycleState
        /// shape.
        /// </summary>
        [Serializable] private sealed class MatchCycleReport { public bool written, completed; public int passed, failed; public float seconds; public MatchCycleState finalState; public List<MatchCycleCheck> checks = new List<MatchCycleCheck>(); public List<MatchCycleState> phaseTransitions = new List<MatchCycleState>(), samples = new List<MatchCycleState>(), captures = new List<MatchCycleState>(); }
        [Serializable] private sealed class MatchCycleCheck { public string name; public bool passed; }
        /// <summary>
        /// The actor id defaults to -1 rather than 0. The score array is left null until assigned,
        /// so readers must allow for a state with no score.
        /// </summary>
        [Serializable] private sealed class MatchCycleState { public string kind, phase, hudTimer, eventMessage, resultText, resultButton, focusedButton, screenshot; public int frame, half, actorId = -1; public float seconds, remainingSeconds, elapsedSeconds, eventAlpha, backdropAlpha; public int[] score; public bool menu, hud, pause, result, paused, arenaActive, hasFootPositions; public Vector3 leftFoot, rightFoot; }
        /// <summary>
        /// Holds medic and injury scenario results: health and recovery for each side, the position
        /// recorded while paused, and flags for freezing, recovery, hiding and reuse.
        /// </summary>
        [Serializable] private sealed class MedicScenarioReport { public int contactInjuries, maximumActiveRigs; public bool pauseFrozen, recovered, hiddenAfterRecovery, reused, resetDuringTransport; public float blueHealth, amberHealth, blueRecovery, amberRecovery; public Vector3 pausePosition; }
        [Serializable] private sealed class MenuInputReport { public int passed, failed, trainingDebit, trainingLevels, coins; public bool written, nativeInputTested, ownerIsExclusive; }
        /// <summary>
        /// Pairs a point with a separate height value, which the PalmTriangle constructor drops
        /// when it copies only the points.
        /// </summary>
        private struct PalmVertex { public Vector3 point; public float height; public PalmVertex(Vector3 point, float height) { this.point = point; this.height = height; } }
        /// <summary>
        /// The constructor keeps the three points and caches their minimum and maximum Y and Z, but
        /// not X, so later range tests on those two axes need no recomputation. Vertex maps index 0
        /// to a and 1 to b, and every other value, including 3 or -1, to c.
        /// </summary>
        private struct PalmTriangle { public Vector3 a, b, c; public float minY, maxY, minZ, maxZ; public int id; public PalmTriangle(PalmVertex a, PalmVertex b, PalmVertex c, int id) { this.a = a.point; this.b = b.point; this.c = c.point; minY = Mathf.Min(this.a.y, Mathf.Min(this.b.y, this.c.y)); maxY = Mathf.Max(this.a.y, Mathf.Max(this.b.y, this.c.y)); minZ = Mathf.Min(this.a.z, Mathf.Min(this.b.z, this.c.z)); maxZ = Mathf.Max(this.a.z, Mathf.Max(this.b.z, this.c.z)); this.id = id; } public Vector3 Vertex(int index) { switch (index) { case 0: return a; case 1: return b; default: return c; } } }
        /// <summary>
        /// The three arrays are created at fixed lengths of 24, 192 and 24, but their elements are
        /// class references and start null until filled. cheerCloseupsStagedPerFan starts true, and
        /// the name arrays start null.
        /// </summary>
        [Serializable] private sealed class CrowdReport { public bool enabled, goalPauseObserved; public int seats, uniqueSources, skinnedRenderers, deformingSources, visibleGoalDeformingSources, failures, beforeCaptures, cheerCaptures, motionFrames, profileCaptures, clapCaptures, hipSeatSamples, staticRendererCount, staticHiddenRenderers, staticRestoredRenderers, captureFilesExpected, captureFilesPresent; public bool cheerCloseupsStagedPerFan = true; public string[] staticRendererNames, missingCaptureFiles; public float minFootBelowSeat, maxFootAboveSeat, minSoleBelowSeat, maxSoleAboveSeat, minHipSeatGap, maxHipSeatGap, maxPelvisDrift, maxFootDrift, maxHandMovement, maxSkinVertexMovement, maxHandSideReach, minClapWristDistance, maxClapWristDistance, minClapSignedSeparation, minClapWristAboveChest, maxClapWristAboveChest; public LegPoseReport[] legPoses = new LegPoseReport[24]; public ClapPhaseReport[] clapPhases = new ClapPhaseReport[192]; public ClapTransitionReport[] clapTransitions = new ClapTransitionReport[24]; }
        /// <summary>
        /// Per-source clap transition figures: the largest hand, elbow and angle steps and the
        /// samples where they occurred, plus one nested worst pose.
        /// </summary>
        [Serializable] private sealed class ClapTransitionReport { public string source; public int samples, skinSamples, maxHandStepAt, maxHandAngleAt; public float maxHandStep, maxElbowStep, maxHandAngleStep, maxBoundaryHandStep, maxBoundaryElbowStep, maxBoundaryHandAngle, closedHoldSeconds, minMaturePalmGap; public ClapPhaseReport worstMaturePose; }
        [Serializable] private sealed class ClapPhaseReport { public string source; public int phase, comparablePalmSamples, leftPalmTriangleId, rightPalmTriangleId; public Vector3 leftElbow, rightElbow, leftWrist, rightWrist, leftInnerPoint, rightInnerPoint, palmSharedPoint; public float leftFingerUp, rightFingerUp, palmGap, projectedEnvelopeGap, seatSideClearance; }
        /// <summary>
        /// Per-source leg pose in degrees, with planned and actual thigh and shin values side by
        /// side, along with hip-to-seat and sole-to-deck gaps.
        /// </summary>
        [Serializable] private sealed class LegPoseReport { public string source; public float scaleMultiplier, leftThighDegrees, rightThighDegrees, leftShinForwardDegrees, rightShinForwardDegrees, leftActualThighDegrees, rightActualThighDegrees, leftKneeBendDegrees, rightKneeBendDegrees, leftActualShinDegrees, rightActualShinDegrees, hipSeatGap, leftSoleDeckGap, rightSoleDeckGap, soleFrontMin, soleFrontMax; }
        private struct BootVertex
        {
            /// <summary>
            /// Only the point is public and writable. The renderer, vertex, bone and status fields
            /// are readonly and reach other code only through the two properties and ToExtremum.
            /// </summary>
            public Vector3 point; private readonly string rendererName, weightStatus; private readonly int vertexIndex, boneIndex; private readonly string boneName; private readonly float boneWeight;
            public string RendererName { get { return rendererName; } } public int VertexIndex { get { return vertexIndex; } }
            /// <summary>
            /// Takes the whole weight and bone arrays of a renderer and reads only the entry for
            /// this vertex.
            /// </summary>
            public BootVertex(Vector3 point, string rendererName, int vertexIndex, BoneWeight[] weights, Transform[] bones, string weightStatus)
            {
                this.point = point; this.rendererName = rendererName; this.vertexIndex = vertexIndex;
                // A status of "available" becomes "vertexWeightMissing" when there is no weight
                // entry for the vertex; any other status passes through unchanged. For example,
                // with a weight array of length 100 and vertexIndex 120, "available" is stored as
                // "vertexWeightMissing".
                this.weightStatus = weightStatus == "available" && (weights == null || vertexIndex >= weights.Length) ? "vertexWeightMissing" : weightStatus;
                // Defaults are set before the early return because a struct constructor must
                // assign every field. A vertex without weights keeps bone index -1, an empty name
                // and weight 0.
                boneIndex = -1; boneName = ""; boneWeight = 0f;
                if (weights == null || vertexIndex >= weights.Length) return;
                // The scan starts from slot 0, and each later slot replaces it only when its
                // weight is strictly greater, so ties keep the earlier slot. With weights 0.4,
                // 0.4, 0.2 and 0, bone slot 0 wins with weight 0.4.
                BoneWeight w = weights[vertexIndex]; boneIndex = w.boneIndex0; boneWeight = w.weight0;
                if (w.weight1 > boneWeight) { boneIndex = w.boneIndex1; boneWeight = w.weight1; }
                if (w.weight2 > boneWeight) { boneIndex = w.boneIndex2; boneWeight = w.weight2; }
                if (w.weight3 > boneWeight) { boneIndex = w.boneIndex3; boneWeight = w.weight3; }
                // The bone name is filled only when the chosen index lies inside the bones array
                // and that transform is non-null; otherwise it stays empty.
                if (bones != null && boneIndex >= 0 && boneIndex < bones.Length && bones[boneIndex] != null) boneName = bones[boneIndex].name;
            }
            /// <summary>
            /// Copies every private field into the serializable extremum type, which is the form
            /// used in the foot region reports.
            /// </summary>
            public MeshyFootExtremum ToExtremum() { return new MeshyFootExtremum { position = point, renderer = rendererName, vertexIndex = vertexIndex, dominantBoneIndex = boneIndex, dominantBoneName = boneName, dominantBoneWeight = boneWeight, sourceWeightStatus = weightStatus }; }
        }
        /// <summary>
        /// Immutable record of one vertex found by renderer index and vertex index, with its point
        /// and a depth value.
        /// </summary>
        private struct NeutralBootVertex { public readonly int rendererIndex, vertexIndex; public readonly Vector3 point; public readonly float depth; public NeutralBootVertex(int rendererIndex, int vertexIndex, Vector3 point, float depth) { this.rendererIndex = rendererIndex; this.vertexIndex = vertexIndex; this.point = point; this.depth = depth; } }
        /// <summary>
        /// Identifies a vertex by its renderer index and vertex index rather than by position, so
        /// it can be looked up again on the same meshes.
        /// </summary>
        [Serializable] private sealed class SoleVertexId { public int rendererIndex, vertexIndex; public SoleVertexId(int rendererIndex, int vertexIndex) { this.rendererIndex = rendererIndex; this.vertexIndex = vertexIndex; } }
        /// <summary>
        /// The heel and toe arrays start empty rather than null, so an uncalibrated foot serializes
        /// as two empty lists.
        /// </summary>
        [Serializable] private sealed class MeshySoleFootIdentity { public string side, failureReason; public int neutralBootCount, neutralSoleCount; public float minimumY, neutralBootRear, neutralBootFront, neutralBootSpan, neutralSoleRear, neutralSoleFront, neutralSoleSpan; public bool calibrated; public SoleVertexId[] heel = new SoleVertexId[0], toe = new SoleVertexId[0]; }
        /// <summary>
        /// The renderer counts and names start as empty arrays, while the feet array stays null
        /// until assigned.
        /// </summary>
        [Serializable] private sealed class MeshySoleIdentity { public int sourceIndex, characterId; public string name, failureReason; public MeshySoleFootIdentity[] feet; public bool calibrated; public int[] rendererVertexCounts = new int[0]; public string[] rendererNames = new string[0]; }
        [Serializable] private sealed class MeshyFootExtremum { public Vector3 position; public string renderer, dominantBoneName, sourceWeightStatus; public int vertexIndex, dominantBoneIndex; public float dominantBoneWeight; }
        /// <summary>
        /// One foot of one sample. Live heel, toe and sole heights sit beside the fixed heel and
        /// toe values and their vertex counts, plus the three lowest-point extremums.
        /// </summary>
        [Serializable] private sealed class MeshyFootRegion { public string side; public int regionCount, heelCount, toeCount, fixedHeelCount, fixedToeCount; public float soleY, heelY, toeY, heelToeDifference, toeMinusHeel, fixedHeelY, fixedToeY, fixedHeelToeDifference; public Vector3 anklePosition, hipPosition; public Quaternion rotationRelativeActor; public MeshyFootExtremum soleMinimum, heelMinimum, toeMinimum; }
        [Serializable] private sealed class MeshyFootDiagnostic { public int playerIndex, team, characterId, sourceCharacterId, phase; public string action, sampleKind; public float actionTime, recovery, time, maximumHeelToeDifference; public MeshyFootRegion[] feet; }
        [Serializable] private sealed class MeshyFootDiagnosticReport { public List<MeshyFootDiagnostic> samples = new List<MeshyFootDiagnostic>(); public List<MeshyFeetImage> images = new List<MeshyFeetImage>(); }
        [Serializable] private sealed class MeshyFeetImage { public string file, action, view; public int team, playerIndex, phase; public float actionTime, recovery, time; public Vector3 cameraPosition; public Quaternion cameraRotation; }
        [Serializable] private sealed class MeshyBoundaryPoint { public string renderer; public int vertexIndex; public Vector3 worldPosition; public float depth; }
        [Serializable] private sealed class MeshyBoundaryBand { public float startDepth, endDepth, minimumY; public int count, lowCount; }
        /// <summary>
        /// Unlike most reports, the tracked points, bands and points list have no initializers and
        /// stay null until filled.
        /// </summary>
        [Serializable] private sealed class MeshyFootBoundarySample { public int team, phase; public Vector3 anklePosition, forward; public float rear, front, cutoff; public MeshyBoundaryPoint[] tracked; public MeshyBoundaryBand[] bands; public List<MeshyBoundaryPoint> points; }
        [Serializable] private sealed class MeshyFootBoundaryReport { public List<MeshyFootBoundarySample> samples = new List<MeshyFootBoundarySample>(); }
        /// <summary>
        /// Minimums start at 100 and maximums at -100, so a report with no samples shows inverted
        /// bounds. The six phase slots are built by a static helper, because a field initializer
        /// cannot call an instance method and a bare array of class type would hold nulls.
        /// </summary>
        [Serializable] private sealed class MeshyBootReport { public int characterId, samples, missingBootRegions, missingHeelToeRegions, fixedSoleSamples, missingFixedSoleRegions, missingFixedSoleVertices; public float minimumSoleY = 100f, maximumSoleY = -100f, maximumHeelToeDifference, minimumFixedHeelY = 100f, maximumFixedHeelY = -100f, minimumFixedToeY = 100f, maximumFixedToeY = -100f, maximumFixedSoleHeelToeDifference; public bool passed; public int[] phaseSamples = new int[6]; public MeshyFixedSolePhase[] fixedSolePhases = CreateFixedSolePhases(); private static MeshyFixedSolePhase[] CreateFixedSolePhases() { MeshyFixedSolePhase[] phases = new MeshyFixedSolePhase[6]; for (int i = 0; i < phases.Length; i++) phases[i] = new MeshyFixedSolePhase(); return phases; } }
        /// <summary>
        /// Each phase holds exactly two foot entries, both constructed up front.
        /// </summary>
        [Serializable] private sealed class MeshyFixedSolePhase { public MeshyFixedSoleFootPhase[] feet = new MeshyFixedSoleFootPhase[] { new MeshyFixedSoleFootPhase(), new MeshyFixedSoleFootPhase() }; }
        /// <summary>
        /// Uses the same 100 and -100 starting bounds as the player report, so an untouched phase
        /// is recognisable by its inverted range.
        /// </summary>
        [Serializable] private sealed class MeshyFixedSoleFootPhase { public int samples; public float minimumHeelY = 100f, maximumHeelY = -100f, minimumToeY = 100f, maximumToeY = -100f, maximumHeelToeDifference; }
        /// <summary>
        /// The method, metric note and numeric thresholds are fields with defaults, so they are
        /// serialized with the results. All 18 player slots are constructed at creation, while
        /// soleIdentities stays null until assigned.
        /// </summary>
        [Serializable] private sealed class MeshyFeetReport { public int stages, missingActors, nonFiniteVertices, failedPlayers; public bool nativeInputTested, stationaryTractionTested, physicalTractionTested, fullSkinweightMappingTested; public string method = "fixed_neutral_sole_vertices"; public string historicalMetric = "maximumHeelToeDifference: dynamic whole-region depth quartiles; not used by strict gate"; public float neutralSoleBandMeters = 0.012f, minimumSoleSpanRatio = 0.5f; public int minimumHeelOrToeVertexCount = 3; public MeshySoleIdentity[] soleIdentities; public List<MeshyCoordinateAudit> coordinateAudits = new List<MeshyCoordinateAudit>(); public MeshyBootReport[] players = CreatePlayers(); private static MeshyBootReport[] CreatePlayers() { MeshyBootReport[] players = new MeshyBootReport[18]; for (int i = 0; i < players.Length; i++) players[i] = new MeshyBootReport(); return players; } }
        [Serializable] private sealed class MeshyCoordinateAudit { public int actorIndex, vertexCount, nonFiniteVertices; public string renderer; public Vector3 actualScale; public float maximumWorldDelta; public bool passed; }
        /// <summary>
        /// All nine entries are constructed in the initializer, so indexing any of them never
        /// yields null until the array is replaced.
        /// </summary>
        [Serializable] private sealed class MeshyManagerReport { public bool meshyEnabled, acceptNewAtlas; public int captured, failures; public MeshyManagerEntry[] entries = new MeshyManagerEntry[]{new MeshyManagerEntry(),new MeshyManagerEntry(),new MeshyManagerEntry(),new MeshyManagerEntry(),new MeshyManagerEntry(),new MeshyManagerEntry(),new MeshyManagerEntry(),new MeshyManagerEntry(),new MeshyManagerEntry()}; }
    }
}
